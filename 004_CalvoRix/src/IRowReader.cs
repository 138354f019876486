/// <summary>
/// A buffer of bytes read and replaced one index at a time.
/// </summary>
internal interface IRowReader
{
    int GetLength();
    IRowReader CreateEmpty();
    void GetByte(int index, out byte value);
    void ReplaceByte(int index, ref byte value);
    void Clear();
}
