/*
 * Declares four states with explicit values 0 to 3, so reordering members keeps each number.
 */
namespace Speaker.Enums
{
    public enum State
    {
        Waiting = 0,
        Paused = 1,
        Speaking = 2,
        Error = 3
    }
}
