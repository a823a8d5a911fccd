using System;
using System.Text;

namespace TelveVo.Licensor.Utility
{
    /// <summary>
    /// Base class for functionality to convert between byte arrays and encoded strings.
    /// </summary>
    public abstract class BinaryStringEncoding
    {
        /// <summary>
        /// Encodes a byte array into a string.
        /// </summary>
        /// <param name="data">Content of the byte array.</param>
        /// <returns>String presentation of the byte array.</returns>
        public abstract string Encode(byte[] data);

        /// <summary>
        /// Decodes a byte array from a string.
        /// </summary>
        /// <param name="data">String presentation of the byte array.</param>
        /// <returns>Byte array or null if the string wasn't of a correct format.</returns>
        public abstract byte[] Decode(string data);

        /// <summary>
        /// Encodes a string into a string.
        /// </summary>
        /// <param name="dataString">String to encode.</param>
        /// <returns>UTF-8 UNICODE representation into a string.</returns>
        public string EncodeString(string dataString)
        {
            // Text becomes UTF-8 bytes before encoding, so DecodeString must read the bytes back
            // as UTF-8 too.
            UTF8Encoding converter = new UTF8Encoding();
            byte[] data = converter.GetBytes(dataString);

            return Encode(data);
        }

        /// <summary>
        /// Decodes a string from a string.
        /// </summary>
        /// <param name="codeString">String presentation of a UTF-8 encoded strin.</param>
        /// <returns>Decoded string or null if the content wasn't a correct format.</returns>
        public string DecodeString(string codeString)
        {
            UTF8Encoding converter = new UTF8Encoding();
            byte[] data = Decode(codeString);

            // A null from Decode marks malformed input and is passed on as null instead of being
            // converted.
            if (data == null)
                return null;

            // With the default constructor, invalid byte sequences are replaced rather than
            // throwing.
            return converter.GetString(data);
        }
    }
}
