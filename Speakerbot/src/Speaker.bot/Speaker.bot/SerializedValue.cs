/// <summary>
/// A value that the start puts into Sentry's scope as a context (missing from the first commit; written from its caller,
/// Program.Main): Sentry writes a context as an object, so the value is wrapped in one.
/// </summary>
public class SerializedValue<T>
{
    public SerializedValue(T value)
    {
        Value = value;
    }

    public T Value { get; }
}
