/// <summary>
/// Reads a variable behind a full memory barrier, so the read is neither moved nor dropped.
/// </summary>
internal static class VolatileHelper
{
    public static char ReadVolatile(ref char value)
    {
        System.Threading.Thread.MemoryBarrier();
        return value;
    }
}
