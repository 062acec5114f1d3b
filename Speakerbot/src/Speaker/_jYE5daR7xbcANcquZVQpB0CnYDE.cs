/// <summary>
/// Hashes a string with 32-bit FNV-1a over its UTF-16 chars; null or empty returns 2166136261.
/// </summary>
internal sealed class Fnv1aHash
{
    internal static uint ParseId(string b)
    {
        uint x = 2166136261u;
        if (b != null)
        {
            for (int y = 0; y < b.Length; y++)
            {
                x = (((uint)b[y] ^ x) * 16777619u);
            }
        }
        return x;
    }
}
