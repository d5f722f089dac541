/// <summary>
/// Decrypts a byte array in place and returns it, mixing each byte with a key byte, the previous
/// ciphertext byte and a generator keystream.
/// </summary>
internal static class Cipher
{
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        byte seed = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ seed + 7);
        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;
        for (int i = 0; i < length; i++)
        {
            // Each generator step yields 16 bits: the low byte serves an even index and the high
            // byte the odd index after it.
            if ((i & 1) == 0)
            {
                state = state * 214013u + 2531011u;
                bits = (ushort)(state >> 16);
            }
            byte mix = (byte)bits;
            bits >>= 8;
            byte encrypted = data[i];
            data[i] = (byte)(encrypted ^ seed ^ previous + 3 ^ mix);
            previous = encrypted;
        }
        return data;
    }
}
