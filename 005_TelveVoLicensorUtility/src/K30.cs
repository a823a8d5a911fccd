/*
 * Encodes bytes as dash-separated five-digit groups in a 30-character alphabet with a trailing
 * checksum digit, and cleans and formats user-typed keys. Each three bytes, or the one- or
 * two-byte tail, become one number that also records the byte count. That number is masked and
 * written as five base-30 digits. Decode runs FilterKey first, rebuilds each number, unmasks it
 * and rechecks the weighted digit sum. The Checksum class reproduces the same weighting for keys
 * built one character at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TelveVo.Licensor.Utility
{
    /// <summary>
    /// Base30 encoding (alphanumeric).
    /// 
    /// <seealso cref="PKey32"/>
    /// </summary>
    public class K30 : BinaryStringEncoding
    {
        /// <summary>
        /// Used by LicenseKey.MakeKey as an XOR mask; I24 masks packed points here.
        /// </summary>
        internal const int I32 = 0x06A61043;
        internal const int I24 = 0x00F326E5;

        internal static readonly CharMap Map = new CharMap("0123456789ABCDEFHKLMNPQRTUVWXY");
        /// <summary>
        /// Digit weights for the checksum, cycling every five digits.
        /// </summary>
        internal static readonly int[] P35 = new int[] { 1, 3, 5, 7, 11 };

        /// <summary>
        /// Maps a value and its byte count to one integer so leading zero bytes survive: values
        /// under 256 with lengths 1–3 take 0..767, under 65536 with lengths 2–3 take 768..131327,
        /// larger ones with length 3 start at 131328. E.g. bytes {5,0,0} give 5*3+2 = 17.
        /// </summary>
        static bool PackCodePoint(int code, int length, out int point)
        {
            if (code < 256)
            {
                if (length < 1 || length > 3)
                {
                    point = 0;
                    return false;
                }

                point = (code * 3) + (length - 1);
            }
            else if (code < 65536)
            {
                if (length < 2 || length > 3)
                {
                    point = 0;
                    return false;
                }

                point = 768 + ((code - 256) * 2) + (length - 2);
            }
            else
            {
                if (length != 3)
                {
                    point = 0;
                    return false;
                }

                point = 131328 + (code - 65536);
            }

            return true;
        }

        /// <summary>
        /// Inverse of PackCodePoint: 17 gives code 5 and length 3, which Decode writes back as
        /// bytes 5, 0, 0.
        /// </summary>
        static bool UnpackCodePoint(int point, out int code, out int length)
        {
            if (point < 768)
            {
                code = point / 3;
                length = (point % 3) + 1;
                return true;
            }

            if (point < 131328)
            {
                int p = point - 768;
                code = (p / 2) + 256;
                length = (p % 2) + 2;
                return true;
            }

            // 16843008 is one past the largest packed 24-bit value, 131328 + 16777215 - 65536.
            if (point < 16843008)
            {
                code = point - 131328 + 65536;
                length = 3;
                return true;
            }

            code = 0;
            length = 0;
            return false;
        }

        /// <summary>
        /// Encodes a byte array into a Base30 string.
        /// </summary>
        /// <param name="data">Content of the byte array.</param>
        /// <returns>String presentation of the byte array.</returns>
        public override string Encode(byte[] data)
        {
            if (data.Length == 0)
            {
                return "";
            }

            // Unpacked whole blocks 
            StringBuilder builder = new StringBuilder();

            int sindex = 0;
            int stream = 0;
            int point = 0;
            int check = 0;
            // Bytes are combined little-endian, so the first byte is the lowest eight bits.
            for (int block = data.Length / 3; block > 0; --block)
            {
                stream = data[sindex++];
                stream |= data[sindex++] << 8;
                stream |= data[sindex++] << 16;

                PackCodePoint(stream, 3, out point);
                // Points of 2^24 and above fit five Base30 digits only unmasked.
                if (point < (1 << 24))
                    point ^= I24;

                // Least significant digit first; five digits hold up to 30^5 - 1 = 24299999, above
                // every packed point.
                for (int index = 0; index < 5; ++index)
                {
                    int key;
                    key = point % 30;
                    builder.Append(Map.Encode(key));
                    check += key * P35[index];
                    point /= 30;
                }

                // Every group, the last one too, is followed by a dash, before the checksum digit.
                builder.Append('-');
            }

            int tail = data.Length - sindex;
            if (tail > 0)
            {
                stream = data[sindex++];
                if (tail > 1)
                    stream |= data[sindex++] << 8;

                // Tail points stay below 131328, so they always fall under 2^24 and are always
                // masked, which keeps Decode's test consistent.
                PackCodePoint(stream, tail, out point);
                point ^= I24;

                for (int count = 5; count > 0; --count)
                {
                    int key;
                    key = point % 30;
                    builder.Append(Map.Encode(key));
                    check += key * P35[5 - count];
                    point /= 30;
                }

                builder.Append('-');
            }

            // E.g. four bytes give one full group, one tail group and the checksum: 13 characters
            // with dashes.
            builder.Append(Map.Encode(check % 30));

            return builder.ToString();
        }

        /// <summary>
        /// Decodes a byte array from a string.
        /// </summary>
        /// <param name="data">String presentation of the byte array.</param>
        /// <returns>Byte array or null if the string wasn't of a correct format.</returns>
        public override byte[] Decode(string data)
        {
            // Lookalike letters are mapped and dashes and unknown characters removed before any
            // length check.
            string modified = FilterKey(data);

            if (modified.Length == 0)
            {
                return new byte[0];
            }

            int block = (modified.Length - 1) / 5;
            List<byte> result = new List<byte>(block * 3);
            int sindex = 0;
            int group = 0;
            int check = 0;

            // After removing the checksum digit, only whole five-digit groups are accepted.
            if ((modified.Length - 1) % 5 != 0)
            {
                return null;
            }

            for (int index = 0; index < block; ++index)
            {
                int key;

                // Digits are read from the fifth back to the first, so multiplying by 30 each step
                // rebuilds the number written least significant first.
                key = Map.Decode(modified[sindex + 4]);
                if (key < 0)
                    return null;

                group = key;
                group *= 30;
                check += key * P35[4];

                key = Map.Decode(modified[sindex + 3]);
                if (key < 0)
                    return null;

                group += key;
                group *= 30;
                check += key * P35[3];

                key = Map.Decode(modified[sindex + 2]);
                if (key < 0)
                    return null;

                group += key;
                group *= 30;
                check += key * P35[2];

                key = Map.Decode(modified[sindex + 1]);
                if (key < 0)
                    return null;

                group += key;
                group *= 30;
                check += key * P35[1];

                key = Map.Decode(modified[sindex]);
                if (key < 0)
                    return null;

                group += key;
                check += key * P35[0];

                // XOR with a value below 2^24 keeps a number below 2^24, so this test picks the
                // same case Encode did.
                if (group < (1 << 24))
                    group ^= I24;

                int value;
                int length;
                UnpackCodePoint(group, out value, out length);

                result.Add((byte)((value & 0x0000FF)));
                if (length > 1)
                {
                    result.Add((byte)((value & 0x00FF00) >> 8));
                    if (length > 2)
                    {
                        result.Add((byte)((value & 0xFF0000) >> 16));
                    }
                }

                sindex += 5;
            }

            // Every digit counted with its P35 weight must match the last character mod 30.
            if (check % 30 != Map.Decode(modified[modified.Length - 1]))
                return null;

            return result.ToArray();
        }

        /// <summary>
        /// Utility to make sure all understandable, alphanumeric and reliable only those into key.
        /// </summary>
        /// <param name="key">The key string to filter.</param>
        /// <returns>Filtered string.</returns>
        public static string FilterKey(string key)
        {
            // Lookalike letters are replaced and any character outside the alphabet, such as '-'
            // or a space, is dropped, so the result can go straight to Decode.
            StringBuilder builder = new StringBuilder(key.Length);
            string upperKey = key.ToUpperInvariant();

            for (int index = 0; index < key.Length; ++index)
            {
                char ch = upperKey[index];
                if (ch == 'I' || ch == 'J')
                {
                    builder.Append('1');
                }
                else if (ch == 'O')
                {
                    builder.Append('0');
                }
                else if (ch == 'Z')
                {
                    builder.Append('2');
                }
                else if (ch == 'S')
                {
                    builder.Append('5');
                }
                else if (ch == 'G')
                {
                    builder.Append('6');
                }
                else if (Map.Decode(ch) >= 0)
                {
                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Utility to make sure all understandable, alphanumeric and reliable only characters into key.
        /// </summary>
        /// <param name="c">The key character to filter.</param>
        /// <returns>Filtered character.</returns>
        public static char FilterChar(char c)
        {
            char ch = char.ToUpperInvariant(c);
            if (ch == 'I' || ch == 'J')
            {
                return '1';
            }

            if (ch == 'O')
            {
                return '0';
            }
            
            if (ch == 'Z')
            {
                return '2';
            }
            
            if (ch == 'S')
            {
                return '5';
            }
            
            if (ch == 'G')
            {
                return '6';
            }
                        
            return ch;
        }

        /// <summary>
        /// Utility to create user presentable keys that are easily readable and followable.
        /// </summary>
        /// <param name="key">The key string to reformat.</param>
        /// <returns>Reformated key string.</returns>
        public static string FormatKey(string key)
        {
            if (key.Length == 0)
            {
                return "";
            }

            // Keeps alphabet characters and the lookalike letters unchanged and inserts a dash
            // before every sixth, eleventh, ... kept character: "abcdefghij" becomes
            // "ABCDE-FGHIJ".
            StringBuilder builder = new StringBuilder(key.Length);

            string upperKey = key.ToUpperInvariant();
            int count = 0;
            for (int index = 0; index < key.Length; ++index)
            {
                char ch = upperKey[index];
                if (Map.Decode(ch) >= 0 || ch == 'I' || ch == 'J' || ch == 'O' || ch == 'Z' || ch == 'S' || ch == 'G')
                {
                    if (count > 0 && count % 5 == 0)
                    {
                        builder.Append('-');
                    }

                    builder.Append(ch);

                    ++count;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Error-detection checksum for Base30.
        /// </summary>
        public class Checksum 
        {
            /// <summary>
            /// A long sum, so long keys do not overflow before the final mod 30.
            /// </summary>
            long sum;
            int index;

            /// <summary>
            /// Default constructor.
            /// </summary>
            public Checksum()
            {
                sum = 0;
                index = 0;
            }

            /// <summary>
            /// Add an encoded character to the checksum.
            /// </summary>
            /// <param name="code">Encoded Base30 value.</param>
            public void AddCode(int code)
            {
                // Weights cycle through P35 as Encode's do, so feeding a key's digits in order,
                // without dashes, gives its checksum.
                sum += code * P35[index];
                index = (index + 1) % P35.Length;
            }

            /// <summary>
            /// Add an encoded Base30 character.
            /// </summary>
            /// <param name="c">Encoded Base30 character.</param>
            public void AddChar(char c)
            {
                int code = K30.Map.Decode(c);
                // Characters outside the alphabet, such as dashes, are skipped without advancing
                // the weight index.
                if (code != -1)
                    AddCode(code);
            }

            /// <summary>
            /// Character presentation of the checksum.
            /// </summary>
            public char ChecksumChar
            {
                get { return K30.Map.Encode((int)(sum % 30)); }
            }

            /// <summary>
            /// Numeric value of the checksum.
            /// </summary>
            public long Sum
            {
                get { return sum; }
            }
        }
    } 
}
