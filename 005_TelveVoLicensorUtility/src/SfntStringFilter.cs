using System;
using System.Collections.Generic;
using System.Text;

namespace TelveVo.Licensor.Utility
{
    /// <summary>
    /// Utility to convert between arbitrary byte streams and <c>sfnt-string</c> readable text.
    /// </summary>
    public class SfntStringFilter : BinaryStringEncoding
    {
        // Safe characters: all but (IETF URI Spec v1.0 Section 2.2- Reserved charactes)
        static readonly CharMap SafeChars = new CharMap("()*-./0123456789:;<>@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_abcdefghijklmnopqrstuvwxyz{|}~");
        /// <summary>
        /// Only uppercase hex is listed; Decode uppercases each digit before lookup.
        /// </summary>
        static readonly CharMap HexChars = new CharMap("0123456789ABCDEF");

        /// <summary>
        /// Encodes a byte array into a HTML-compliant string.
        /// </summary>
        /// <param name="data">Content of the byte array.</param>
        /// <returns>Escaped string presentation of the byte array.</returns>
        public override string Encode(byte[] data)
        {
            StringBuilder result = new StringBuilder();

            foreach (byte rawch in data)
            {
                // Each byte is read as char 0 to 255. Bytes of 128 and up are never in SafeChars
                // and are always escaped.
                char ch = (char)rawch;
                if (SafeChars.Decode(ch) > -1)
                {
                    result.Append(ch);
                }
                else if (ch == ' ')
                {
                    // '+' itself is not a safe character and gets escaped as %2B, so a '+' in the
                    // output always means a space.
                    result.Append('+');
                }
                else if (ch == '%')
                {
                    // '%' is written as "%%"; Decode accepts both this and "%25".
                    result.Append("%%");
                }
                else
                {
                    result.AppendFormat("%{0:X2}", rawch);
                }
            }

            // Make sure not to output "magic bytes";
            string str = result.ToString();
            // An output of exactly "Ni" or "NiL" gets its 'N' escaped. Decode still returns the
            // same bytes.
            switch (str)
            {
                case "Ni": return "%4Ei";
                case "NiL": return "%4EiL";
                default: return str;
            }
        }

        /// <summary>
        /// Decodes a byte array from a string.
        /// </summary>
        /// <param name="data">String presentation of the byte array.</param>
        /// <returns>Byte array or null if the string wasn't of a correct format.</returns>
        public override byte[] Decode(string data)
        {
            List<byte> codes = new List<byte>();
            // States: 0 is plain text, 1 follows '%', and 2 follows the first hex digit.
            int state = 0;
            int code = 0;
            
            foreach (char ch in data)
            {
                if (state == 0)
                {
                    if (ch == '+')
                    {
                        codes.Add(0x20);
                        continue;
                    }
                    if (ch == '%')
                    {
                        state = 1;
                        code = 0;
                        continue;
                    }
                    if (SafeChars.Decode(ch) > -1)
                    {
                        codes.Add((byte)ch);
                        continue;
                    }

                    // Any other character, such as an unescaped reserved one, rejects the whole
                    // input.
                    return null;
                }
                else if (state == 1)
                {
                    if (ch == '%')
                    {
                        codes.Add(37);
                        state = 0;
                    }
                    else
                    {
                        char c = char.ToUpperInvariant(ch);
                        int n = HexChars.Decode(c);
                        if (n < 0)
                            return null;

                        code = n << 4;
                        state = 2;
                    }
                }
                else
                {
                    char c = char.ToUpperInvariant(ch);
                    int n = HexChars.Decode(c);
                    if (n < 0)
                        return null;

                    code |= n;
                    codes.Add((byte)code);
                    state = 0;
                }
            }

            // An input ending inside an escape returns the bytes before it without an error.
            return codes.ToArray();
        }

        /// <summary>
        /// Decodes a comma-, equal- and percent-delimited list into a map of strings.
        /// </summary>
        /// <param name="data">Encoded string.</param>
        /// <returns>List of key-value pairs.</returns>
        public Dictionary<string, string> DecodeStringMap(string data)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Keys are trimmed but not decoded. A missing '=' gives an empty value, a malformed
            // value gives null, and a repeated key keeps its last value. Empty input gives one
            // entry with an empty key.
            foreach (string item in data.Split(','))
            {
                string[] pair = item.Split(new char[] { '=' }, 2);
                string key = pair[0].Trim();
                string value = "";
                if (pair.Length == 2)
                    value = DecodeString(pair[1].Trim());

                result[key] = value;
            }

            return result;
        }

        /// <summary>
        /// Encodes a comma-, equal- and percent-delimited list from a map of strings.
        /// </summary>
        /// <param name="data">Key-value pair list.</param>
        /// <returns>Encoded string.</returns>
        public string EncodeStringMap(Dictionary<string, string> data)
        {
            StringBuilder result = new StringBuilder();
            foreach (KeyValuePair<string, string> value in data)
            {
                // Keys are written as given. ',' and '=' are not safe characters, so Encode
                // escapes them inside values.
                result.Append(',');
                result.Append(value.Key);

                // Empty values omit '=' and read back as "".
                if (value.Value.Length > 0)
                {
                    result.Append('=');
                    result.Append(EncodeString(value.Value));
                }
            }

            if (result.Length > 0)
            {
                // Removes the comma written before the first entry.
                result.Remove(0, 1);
            }

            return result.ToString();
        }

        /// <summary>
        /// Tests wheter or not a string is in a format this utility can properly encode and decode. 
        /// </summary>
        /// <param name="str">String to test.</param>
        /// <returns>True if s is safe for encoding, false otherwise.</returns>
        public bool IsStringSafe(string str)
        {
            foreach (char ch in str)
            {
                // Spaces and '%' count as unsafe here even though Encode escapes them.
                if (SafeChars.Decode(ch) < 0)
                    return false;
            }

            return true;
        }
    }
}
