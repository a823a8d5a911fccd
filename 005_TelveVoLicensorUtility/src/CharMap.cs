/*
 * Builds character lookups for the encoders and, with one, turns bytes into dash-grouped strings
 * of a 32-character alphabet. CharMap turns an alphabet string into an index-to-character table
 * and a character-to-index table. PKey32 packs data five bits per character and appends one
 * weighted check character. Decode reverses the packing and returns null for an unknown character
 * or a check character that does not match. Encode and Decode must share the same Map, CheckMask
 * and bit order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TelveVo.Licensor.Utility
{
    /// <summary>
    /// An alphabet position is the encoded value; decodeMap is indexed by character code and holds
    /// -1 for codes below its length that are not in the alphabet.
    /// </summary>
    internal class CharMap
    {
        private readonly string encodeMap;
        private int[] decodeMap;

        public CharMap(string encodeMap)
        {
            this.encodeMap = encodeMap;

            // Create reverse map
            List<int> indexMap = new List<int>();
            for (int index = 0; index < encodeMap.Length; ++index)
            {
                int thechar = encodeMap[index];

                // Grows the table up to this character's code, filling gaps with -1, so the table
                // ends at the highest character code in the alphabet.
                while (thechar >= indexMap.Count)
                {
                    indexMap.Add(-1);
                }

                // A character repeated in the alphabet keeps its last position.
                indexMap[thechar] = index;
            }

            this.decodeMap = indexMap.ToArray();
        }

        public char Encode(int index)
        {
            // Index must lie within the alphabet; callers keep it there by masking or taking a
            // remainder.
            return encodeMap[index];
        }

        public int Decode(char character)
        {
            int index = (int)character;
            // Characters above the highest mapped code return -1 instead of indexing past the
            // table.
            if (index >= decodeMap.Length)
            {
                return -1;
            }

            return decodeMap[index];
        }
    }

    /// <summary>
    /// Base32 encoding.
    /// 
    /// <seealso cref="K30"/>
    /// </summary>
    public class PKey32 : BinaryStringEncoding
    {
        static readonly CharMap Map = new CharMap("0123456789ACDEFGHJKLMNPQRSTUVWXY");

        /// <summary>
        /// Checksum weights, cycling every eight characters; Encode and Decode advance the weight
        /// index in step.
        /// </summary>
        static readonly int[] CheckMask = new int[] { 1, 3, 5, 7, 1, 3, 5, 7 };
        /// <summary>
        /// Right shifts that take each 5-bit group from a 16-bit window over two bytes; eight
        /// groups use exactly five bytes (40 bits), then the pattern repeats.
        /// </summary>
        static readonly int[] ShiftMask = new int[] { 11, 6, 9, 4, 7, 10, 5, 0 };

        static int GetSeed(string code)
        {
            return Map.Decode(code[code.Length - 2]);
        }

        /// <summary>
        /// Encodes a byte array into a Base32 string.
        /// </summary>
        /// <param name="data">Content of the byte array.</param>
        /// <returns>String presentation of the byte array.</returns>
        public override string Encode(byte[] data)
        {
            if (data.Length == 0)
            {
                return "";
            }

            // Capacity only: ceil(bits / 5) characters plus one dash per five, e.g. 5 bytes give 8
            // + 1.
            int groups = ((data.Length << 3) + 4) / 5;
            groups += groups / 5;

            StringBuilder result = new StringBuilder(groups + 1);

            int bitCount = data.Length * 8;
            int bitIndex = 0;
            int shiftIndex = 0;
            int shift = 0;
            int group = 0;
            int check = 0;
            int dataIndex;
            uint stream;

            // next bytes
            dataIndex = 0;
            unchecked
            {
                stream = (uint)(data[dataIndex] << 8 | (dataIndex >= (data.Length - 1) ? 0 : data[dataIndex + 1]));
            }

            shiftIndex = bitIndex = 0;
            while (bitIndex < bitCount)
            {
                shift = ShiftMask[shiftIndex];
                // A dash goes before every sixth, eleventh, ... character, i.e. every 25 bits; the
                // check character follows with no dash.
                if (bitIndex != 0 && bitIndex % 25 == 0)
                {
                    result.Append('-');
                }

                group = (int)(stream >> shift) & 0x1F;
                result.Append(Map.Encode(group));
                check += group * CheckMask[shiftIndex];

                // The window moves on after groups 1, 3, 4 and 7; group 7 closes a five-byte
                // cycle, so it skips two bytes. Bytes past the end read as 0, padding the last
                // group with zero bits.
                if ((shiftIndex & 0x05) == 1 || shiftIndex == 4 || shiftIndex == 7)
                {
                    dataIndex++;
                    if (shiftIndex == 7)
                        dataIndex++;

                    unchecked
                    {
                        stream = (uint)(((dataIndex >= data.Length) ? 0 : (data[dataIndex])) << 8 | (dataIndex >= (data.Length - 1) ? 0 : data[dataIndex + 1]));
                    }
                }

                bitIndex += 5;
                shiftIndex = (shiftIndex + 1) & 7;
            }

            result.Append(Map.Encode(check % 32));

            return result.ToString();
        }

        /// <summary>
        /// Decodes a byte array from a string.
        /// </summary>
        /// <param name="data">String presentation of the byte array.</param>
        /// <returns>Byte array or null if the string wasn't of a correct format.</returns>
        public override byte[] Decode(string data)
        {
            if (data.Length == 0)
            {
                return new byte[0];
            }

            // Case and dashes are ignored, so formatted and lowercase input both decode.
            string upper = data.ToUpperInvariant();
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("-");
            string modified = regex.Replace(upper, "");

            int chars = modified.Length - 1;
            int check = 0;
            // Only whole bytes are kept, dropping the zero padding bits: one byte encodes as two
            // characters plus check, giving 10 bits and one byte.
            byte[] result = new byte[(chars * 5) >> 3];
            int index = 0;

            ushort stream = 0;
            // mask is the bit position where the next 5-bit value lands in the 16-bit window,
            // starting at bits 15..11.
            int mask = 11;
            int point = 0;
            int shiftIndex = 0;
            while (point < chars)
            {
                int key = Map.Decode(modified[point++]);
                if (key < 0)
                    return null;

                check += key * CheckMask[shiftIndex];
                shiftIndex = (shiftIndex + 1) & 7;

                stream |= (ushort)(key << mask);

                // At a mask of 8 or below the top byte is full, so it is written and shifted out,
                // and mask moves up by 8.
                if (mask < 9)
                {
                    result[index++] = (byte)((stream & 0xFF00) >> 8);
                    stream <<= 8;
                    mask += 8;
                }

                mask -= 5;
            }

            int compare = Map.Decode(modified[chars]);
            if (compare < 0 || compare != (check & 0x1f))
                return null;

            return result;
        }
    }
}
