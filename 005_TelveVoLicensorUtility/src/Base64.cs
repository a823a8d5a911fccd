using System;
using System.Text;

namespace TelveVo.Licensor.Utility
{
    /// <summary>
    /// Utility to convert between binary data and a Base64 string presentation.
    /// </summary>
    /// <remarks>
    /// This is an implementation of RFC 2045.
    /// </remarks>
    public class Base64 : BinaryStringEncoding
    {
        static readonly CharMap Map = new CharMap("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/");

        /// <summary>
        /// Encodes a byte array into a Base64 string.
        /// </summary>
        /// <param name="data">Content of the byte array.</param>
        /// <returns>String presentation of the byte array.</returns>
        public override String Encode(byte[] data)
        {
            // Empty input gives an empty string. No '=' padding is added, so a one-byte tail gives
            // two characters and a two-byte tail gives three.
            if (data.Length == 0)
            {
                return "";
            }

            // 3 bytes of data yields 4 bytes of data
            int codes = data.Length / 3;
            // The capacity is four characters per whole three-byte group plus up to three for the
            // tail.
            StringBuilder code = new StringBuilder(codes * 4 + 3);

            int datIndex = 0;
            int index, stream, point;

            for (index = 0; index < codes; ++index)
            {
                stream = (int)data[datIndex++];
                int next = (int)data[datIndex++];
                int last = (int)data[datIndex++];

                // Three bytes become four 6-bit indexes. These are the top six bits of the first
                // byte, then its low two bits with the next byte's top four, and so on.
                point = (stream & 0xFC) >> 2;
                code.Append(Map.Encode(point));

                point = (stream & 0x03) << 4 | (next & 0xF0) >> 4;
                code.Append(Map.Encode(point));

                point = (next & 0x0F) << 2 | (last & 0xC0) >> 6;
                code.Append(Map.Encode(point));

                point = last & 0x3F;
                code.Append(Map.Encode(point));
            }

            int remain = data.Length - datIndex;
            if (remain > 0)
            {
                stream = (int)data[datIndex];
                code.Append(Map.Encode(stream >> 2));
                if (remain > 1)
                {
                    int far = (int)data[datIndex + 1];
                    code.Append(Map.Encode((stream & 0x03) << 4 | far >> 4));
                    code.Append(Map.Encode((far & 0x0F) << 2));
                }
                else
                {
                    code.Append(Map.Encode((stream & 0x03) << 4));
                }
            }

            return code.ToString();
        }

        /// <summary>
        /// Decodes a byte array from a string.
        /// </summary>
        /// <param name="data">String presentation of the byte array.</param>
        /// <returns>Byte array or null if the string wasn't of a correct format.</returns>
        public override Byte[] Decode(String data)
        {
            if (data.Length == 0)
            {
                return new Byte[0];
            }

            // The length mod 4 decides the tail. 0 means none, 2 yields one byte and 3 yields two;
            // 1 never comes from Encode.
            int quads = data.Length >> 2;
            int triads = data.Length & 0x03;
            if (triads == 1)
            {
                // Incomplete input is impossible
                return null;
            }

            int datIndex = 0;
            int codIndex = 0;
            Byte[] result2;

            if (triads == 0)
            {
                result2 = new Byte[3 * quads];
            }
            else
            {
                // Example: 10 characters give 2 quads with 2 left over, so 6 + 2 - 1 = 7 bytes.
                result2 = new Byte[(3 * quads) + triads - 1];
            }

            for (int quadIndex = 0; quadIndex < quads; ++quadIndex)
            {
                int a = Map.Decode(data[datIndex++]);
                int b = Map.Decode(data[datIndex++]);
                int c = Map.Decode(data[datIndex++]);
                int d = Map.Decode(data[datIndex++]);

                result2[codIndex++] = (byte)((a << 2) | (b >> 4));
                result2[codIndex++] = (byte)(((b & 0x0F) << 4) | (c >> 2));
                result2[codIndex++] = (byte)(((c & 0x03) << 6) | d);
            }

            if (triads > 0)
            {
                int a = Map.Decode(data[datIndex++]);
                int b = Map.Decode(data[datIndex++]);
                // The low bits of the last tail character carry no data and are dropped.
                result2[codIndex++] = (byte)((a << 2) | (b >> 4));

                if (triads > 2)
                {
                    int c = Map.Decode(data[datIndex++]);
                    result2[codIndex++] = (byte)(((b & 0x0F) << 4) | (c >> 2));
                }
            }

            return result2;
        }
    }
}
