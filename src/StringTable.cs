/*
 * Resolves integer ids to strings from an embedded resource, caching each result under a lock. The
 * first lookup calls OpenTable, which reads how record keys are supplied and the assembly's public
 * key token. Each record is then found from its id, decrypted by Cipher.Decrypt, optionally
 * unmasked and decompressed, and decoded. Once every entry is cached, the reader and key material
 * are released.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringTable
{
    private const string ResourceName = "\u2006\u2002\u2002\u2006\u2009\u2002\u2001\u2009\u2002\u2006\u2002";
    private const int EntryCount = 167;

    private static BinaryReader reader;
    private static byte[] sharedKey;
    private static short fixedKeyLength;
    private static byte[] publicKeyToken;
    private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(EntryCount);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string ResolveString(int id)
    {
        lock (cache)
        {
            string value;
            if (cache.TryGetValue(id, out value))
            {
                return value;
            }

            if (reader == null)
            {
                OpenTable();
            }

            // XORing the id with a constant gives the record's byte offset, which also masks the
            // key length and the header.
            int offset = id ^ 488858395;
            reader.BaseStream.Position = offset;

            byte[] key;
            if (sharedKey != null)
            {
                key = sharedKey;
            }
            else
            {
                short keyLength;
                // A fixedKeyLength of -1 means each record carries its own masked key-length
                // prefix.
                if (fixedKeyLength == -1)
                {
                    keyLength = (short)(reader.ReadInt16() ^ 12807 ^ offset);
                }
                else
                {
                    keyLength = fixedKeyLength;
                }
                key = keyLength == 0 ? null : reader.ReadBytes(keyLength);
            }

            int header = reader.ReadInt32() ^ offset ^ 80516983;
            // Top bit marks one byte per character, the next bit compression, and the low 30 bits
            // the stored length; 0xC0000010 means narrow, compressed, 16 bytes.
            bool narrow = (header & int.MinValue) != 0;
            bool compressed = (header & 0x40000000) != 0;
            int length = header & 0x3FFFFFFF;

            byte[] data = Cipher.Decrypt(key, reader.ReadBytes(length));
            if (publicKeyToken != null)
            {
                for (int i = 0; i < length; i++)
                {
                    // Token bytes cycle every eight, each rotated left 3 bits, so 0x81 becomes
                    // 0x0C.
                    byte mask = publicKeyToken[i & 7];
                    mask = (byte)(mask << 3 | mask >> 5);
                    data[i] = (byte)(data[i] ^ mask);
                }
            }

            byte[] text;
            int textLength;
            if (!compressed)
            {
                text = data;
                textLength = length;
            }
            else
            {
                // Decoded length comes from bytes 1, 0, 3, 2, most to least significant;
                // decompression starts after them.
                textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                text = new byte[textLength];
                Decompress(data, 4, text);
            }

            if (narrow)
            {
                char[] chars = new char[textLength];
                for (int i = 0; i < textLength; i++)
                {
                    chars[i] = (char)text[i];
                }
                value = new string(chars);
            }
            else
            {
                // Wide text is UTF-16 little-endian.
                value = Encoding.Unicode.GetString(text, 0, text.Length);
            }

            value = string.Intern(value);
            cache.Add(id, value);
            // After all 167 ids are cached the stream closes; a later uncached id would reopen it
            // through OpenTable.
            if (cache.Count == EntryCount)
            {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                sharedKey = null;
            }
            return value;
        }
    }

    private static void OpenTable()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        Stream stream = assembly.GetManifestResourceStream(ResourceName);
        reader = new BinaryReader(stream);

        // A nonzero value is the length of a key shared by every record; zero means a second value
        // gives the per-record key length.
        short keyLength = (short)(reader.ReadInt16() ^ -13500);
        if (keyLength == 0)
        {
            fixedKeyLength = (short)(reader.ReadInt16() ^ -13006);
        }
        else
        {
            sharedKey = reader.ReadBytes(keyLength);
        }

        publicKeyToken = assembly.GetName().GetPublicKeyToken();
        if (publicKeyToken != null && publicKeyToken.Length == 0)
        {
            publicKeyToken = null;
        }
    }

    /// <summary>
    /// Expands an LZ-style stream until target is full: a flag byte, read LSB first, covers each
    /// eight items, where a clear bit copies a literal and a set bit a back-reference.
    /// </summary>
    private static int Decompress(byte[] source, int index, byte[] target)
    {
        int written = 0;
        int flags = 0;
        int flagMask = 128;
        int total = target.Length;
        while (written < total)
        {
            flagMask <<= 1;
            if (flagMask == 256)
            {
                flagMask = 1;
                flags = source[index++];
            }

            if ((flags & flagMask) != 0)
            {
                // Count is the first byte's top six bits plus 3, and distance the pair's low 10
                // bits; 0x0C 0x05 copies 6 bytes from 5 back, byte by byte, so overlaps repeat.
                int count = (source[index] >> 2) + 3;
                int distance = (source[index] << 8 | source[index + 1]) & 1023;
                index += 2;
                int from = written - distance;
                if (from < 0)
                {
                    return -1;
                }
                while (--count >= 0 && written < total)
                {
                    target[written++] = target[from++];
                }
            }
            else
            {
                target[written++] = source[index++];
            }
        }
        return 0;
    }
}
