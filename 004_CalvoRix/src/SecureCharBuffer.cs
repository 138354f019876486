/// <summary>
/// Keeps bytes inside a SecureString, one char per byte, adding one on write and subtracting one on
/// read. Writing past the end pads the gap with stored zeros. Each read copies the whole string
/// into unmanaged memory just long enough to fetch one char.
/// </summary>
internal sealed class SecureCharBuffer : IRowReader, System.IDisposable
{
    private System.Security.SecureString storage = new System.Security.SecureString();
    public SecureCharBuffer()
    {
    }
    public int GetLength()
    {
        return storage.Length;
    }
    public IRowReader CreateEmpty()
    {
        return new SecureCharBuffer();
    }
    public void GetByte(int index, out byte value)
    {
        if (index < 0 || index >= GetLength())
        {
            throw new System.ArgumentOutOfRangeException();
        }
        System.IntPtr pointer = System.IntPtr.Zero;
        char character = '\0';
        try
        {
            pointer = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(storage);
            // Each UTF-16 char takes two bytes, so index 3 is read at byte offset 6.
            character = (char)System.Runtime.InteropServices.Marshal.ReadInt16(pointer, index * 2);
            value = FromStoredChar(character, index);
        }
        finally
        {
            VolatileHelper.ReadVolatile(ref character);
            if (pointer != System.IntPtr.Zero)
            {
                // Zeroes the unmanaged copy before freeing it, so the plain chars are not left in
                // memory.
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
    public void ReplaceByte(int index, ref byte value)
    {
        int length = storage.Length;
        while (true)
        {
            if (length > index)
            {
                storage.SetAt(index, ToStoredChar(value, index));
                return;
            }
            if (length == index)
            {
                storage.AppendChar(ToStoredChar(value, length));
                return;
            }
            // Writing index 5 into a buffer of length 2 appends stored zeros at 2, 3 and 4, then
            // appends the value at 5.
            storage.AppendChar(ToStoredChar((byte)0, length));
            length++;
        }
    }
    private static char ToStoredChar(byte value, int index)
    {
        // Byte 0 is stored as char 1 and byte 255 as char 256; the index argument is ignored.
        return (char)(value + 1);
    }
    private static byte FromStoredChar(char value, int index)
    {
        return (byte)(value - 1);
    }
    public void Clear()
    {
        storage.Clear();
    }
    public void Dispose()
    {
        storage.Dispose();
        // Once the field is null, any later call throws NullReferenceException.
        storage = null;
    }
}
