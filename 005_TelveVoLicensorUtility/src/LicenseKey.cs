using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TelveVo.Licensor.Utility
{
    /// <summary>
    /// Utility for the creation, use and validation of License keys.
    /// </summary>
    public static class LicenseKey
    {
        /// <summary>
        /// Generate an authentication handshake token.
        /// </summary>
        /// <param name="session">Session id.</param>
        /// <param name="nonce">Fills the nonce buffer with random data.</param>
        /// <returns>K30 encoded nonce and session id value.</returns>
        static public string GenerateToken(int session, out byte[] nonce)
        {
            // Random nonce
            nonce = new byte[8];
            // The nonce is filled from the cryptographic random number generator.
            RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            provider.GetBytes(nonce);

            return MakeToken(session, nonce);
        }
        
        /// <summary>
        /// Generate an authentication handshake token.
        /// </summary>
        /// <param name="session">Session id.</param>
        /// <returns>K30 encoded nonce and session id value.</returns>
        static public string GenerateToken(int session)
        {
            byte[] nonce;
            return GenerateToken(session, out nonce);
        }

        /// <summary>
        /// Encode an authorization token.
        /// </summary>
        /// <param name="session">Session id.</param>
        /// <param name="nonce">Nonce from the server.</param>
        /// <returns>Client side authorization token.</returns>
        static public string MakeToken(int session, byte[] nonce)
        {
            // Token layout is 8 nonce bytes followed by the session id, lowest byte first. 12
            // bytes encode as four whole K30 blocks.
            byte[] data = new byte[12];
            K30 encoding = new K30();

            for (int index = 0; index < 8; ++index)
            {
                // The nonce must hold at least 8 bytes; any extra bytes are ignored.
                data[index] = nonce[index];
            }

            data[8] = (byte)(session & 0x000000FF);
            data[9] = (byte)((session & 0x0000FF00) >> 8);
            data[10] = (byte)((session & 0x00FF0000) >> 16);
            // The mask is a uint literal, so this is computed as long and the shift yields the top
            // byte as 0 to 255.
            data[11] = (byte)((session & 0xFF000000) >> 24);

            return encoding.Encode(data);
        }

        /// <summary>
        /// Read an authorization token.
        /// </summary>
        /// <param name="token">Token encoded with K30.</param>
        /// <param name="nonce">Nonce from the encoded token.</param>
        /// <returns>The session id.</returns>
        static public int ReadToken(string token, out byte[] nonce)
        {
            K30 encoding = new K30();
            byte[] data = encoding.Decode(token);

            // A failed read returns session 0 with a null nonce. Callers can only tell failure
            // apart by the nonce.
            if (data == null || data.Length != 12)
            {
                nonce = null;
                return 0;
            }

            int session = data[8] | (data[9] << 8) | (data[10] << 16) | (data[11] << 24);

            nonce = new byte[8];
            for (int index = 0; index < 8; ++index)
            {
                nonce[index] = data[index];
            }

            return session;
        }

        /// <summary>
        /// Generates a license key from an unsigned integer.
        /// </summary>
        /// <param name="n">Unsigned integer.</param>
        /// <returns>License key.</returns>
        static public string MakeKey(uint n)
        {
            ulong v = n ^ (ulong)K30.I32; // XOR with some big number to avoid having all zero or too small numbers in the start

            byte[] key = new byte[8];
            // Spreads the bits of v over 64 bits. Masks used twice place the same bits in two
            // positions. Changing any mask or shift changes every key produced.
            ulong pv =
                ((v & 0x08211058) << 32) |
                (v & 0x00A000) |
                ((v & 0x82110404) << 1) |
                ((v & 0x90022080) << 26) |
                ((v & 0x008AA907) >> 3) |
                ((v & 0x008AA907) << 61) |
                ((v & 0x67000308) >> 2) |
                ((v & 0x40440000) >> 30) |
                ((v & 0x40440000) << 34) |
                ((v & 0x0C304E20) << 20) |
                ((v & 0x01C48400) << 27) |
                ((v & 0x30085052) >> 10) |
                ((v & 0x30085052) << 54);
            

            // The bytes go lowest first; 8 bytes encode as two K30 blocks plus a two-byte tail.
            for (int i = 0; i < 8; ++i)
            {
                key[i] = (byte)(pv & 0xFF);
                pv >>= 8;
            }

            K30 encoder = new K30();
            return encoder.Encode(key);
        }

        /// <summary>
        /// Makes a K30 encoded hash of a password.
        /// </summary>
        /// <param name="passwd">Password to hash.</param>
        /// <returns>K30 encoded hash.</returns>
        static public string MakePasswordHash(string passwd)
        {
            HashAlgorithm hash = MD5.Create();
            System.Text.UTF8Encoding converter = new System.Text.UTF8Encoding();
            K30 encoder = new K30();
            byte[] data = converter.GetBytes(passwd);

            // The 16-byte MD5 digest encodes as five K30 blocks plus a one-byte tail.
            return encoder.Encode(hash.ComputeHash(data));
        }

        /// <summary>
        /// Generates a license key (with the given seed) using a template of how the license key should look like.
        /// </summary>
        /// <param name="template">Template of how license key should look like.</param>
        /// <param name="seed">Seed value for different license keys from the same template.</param>
        /// <returns>License key.</returns>
        static public string GenerateKey(string template, int seed)
        {
            // Lowercase 'n', 'x' and 'c' are specifiers for a numeric digit, a random digit and
            // the checksum. Every other character is a literal that passes through FilterChar.
            int numericCount = 0;
            int numericInChars = 0;
            int randomCount = 0;
            long value = 0;
            long n = 0;
            
            RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            System.Text.StringBuilder result = new System.Text.StringBuilder();

            // Analyze the template        
            if (!template.EndsWith("c"))
            {
                throw new ArgumentException("Template must contain a checksum specifier as the last character.");
            }

            // First pass: counts the specifiers and reads literal characters as base-30 digits
            // into value.
            foreach (char specifier in template)
            {
                int code = K30.Map.Decode(K30.FilterChar(specifier));
                if (specifier == 'n')
                {
                    numericCount++;
                    if (numericCount > 12)
                    {
                        throw new ArgumentException("Template numeric specifier is too large (maximum is 12).");
                    }
                }
                else if (specifier == 'x')
                {
                    ++randomCount;
                }
                else if (specifier == 'c')
                {
                    // Checksum value is generated at the end.
                    continue;
                }
                else if (code != -1)
                {
                    // Only the first 13 literal characters contribute to value; later ones are
                    // output but ignored here.
                    if (numericInChars < 13)
                    {
                        numericInChars++;
                        value *= 30;
                        value += code;
                    }
                }
                else
                {
                    if (templateChars.Decode(specifier) == -1)
                    {
                        throw new ArgumentException("Invalid character in template string.");
                    }
                }
            }
                       
            // Now set the n as the end value that explains the numbers on the right side in the end of the template
            if (numericCount == numericInChars)
            {
                n = value;
            }
            else
            {
                // Example: 2 literals and 5 'n' specifiers give value * 30^3.
                n = (long)(value * Math.Pow(30, numericCount - numericInChars));
            }

            // Make sure n is ok
            long number = 0;
            long key = 1;
            long s = value;
            // The budget is 256 per 'n'. Each step lowers index to the highest entry whose
            // primeLog still fits the budget. It then picks an entry from 'from' upward, using s
            // as a mixed-radix digit, and multiplies its prime into key. 'from' never decreases,
            // and the loop stops when no entry above it fits.
            int rest = numericCount * 256;
            int index = primeLog.Length - 1;
            int from = 0;
            byte[] numberBuffer = new byte[8];
            while (rest > 0)
            {
                while (index > from && rest - primeLog[index] < 0)
                {
                    index--;
                }

                if (index > from)
                {
                    int range = (index - from) / 2 + 1;
                    int fill = (int)((from) + (s % range));

                    s = s / range;
                    rest -= primeLog[fill];
                    key *= primes[fill];
                    from = fill;
                }
                else
                {
                    break;
                }
            }

            // Different seeds move n by multiples of key.
            n += key * seed;

            // Generate the system part of the key
            number = 0;
            randomCount = 0;
            K30.Checksum sum = new K30.Checksum();
            foreach (char specifier in template)
            {
                char fill;
                // Here we go through the template again and generate the actual chars
                if (specifier == 'c')
                {
                    // A 'c' emits the checksum of every character emitted before it.
                    fill = sum.ChecksumChar;
                }
                else if (specifier == 'n')
                {
                    // 'n' characters take the base-30 digits of n, lowest first.
                    fill = K30.Map.Encode((int)(n % 30));
                    n = n / 30;
                }
                else if (specifier == 'x')
                {
                    // One 64-bit random number supplies six 'x' digits before a new one is drawn.
                    if (randomCount == 0)
                    {
                        provider.GetBytes(numberBuffer);
                        number = BitConverter.ToInt64(numberBuffer, 0);
                        if (number < 0)
                        {
                            number = -number;
                        }
                        randomCount = 6;
                    }
                    fill = K30.Map.Encode((int)(number % 30));
                    number = number / 30;
                    randomCount--;
                }
                else
                {
                    fill = K30.FilterChar(specifier);
                }

                // Literals count toward the checksum too. Spaces, dashes and colons are skipped
                // because AddChar ignores them.
                sum.AddChar(fill);
                result.Append(fill);
            }

            return result.ToString();
        }

        private static readonly int[] primes = new int[]
        {
            11, 17, 37, 59, 101, 211, 577, 1087, 2081, 3251, 6653, 21871, 41507, 83047, 145391, 200807, 476507, 1076501, 1566739, 5264449, 11741357, 19935287, 36658129, 68394817, 98178607, 286890277, 532232453, 1202396947
        };

        private static readonly int[] primeLog = new int[]
        {
            181, 214, 272, 307, 348, 403, 479, 527, 576, 609, 663, 753, 801, 853, 895, 920, 985, 1046, 1074, 1165, 1226, 1266, 1311, 1358, 1386, 1466, 1513, 1574
        };

        /// <summary>
        /// Template characters allowed besides the K30 alphabet and its look-alikes.
        /// </summary>
        static private CharMap templateChars = new CharMap("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ -:ncx");

        /// <summary>
        /// Make a product tag from a product name.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="length">Length the generated tag should be.</param>
        /// <returns>Tag representation of <c>productName</c>.</returns>
        static public string MakeProductTag(string productName, int length)
        {
            // A word is a run of digits or capitals followed by lowercase letters. A four-digit
            // 20xx word counts as a year.
            var regex = new System.Text.RegularExpressions.Regex("[0-9A-Z]+[a-z]*", 
                System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            var yearRegex = new System.Text.RegularExpressions.Regex("^20[0-9][0-9]$",
                System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            
            var matches = regex.Matches(productName);
            
            List<CharEntry> priority = new List<CharEntry>();

            int index = 0;
            int wordCount = matches.Count;
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                int length2 = match.Value.Length;
                int subs = 0;
                bool isYear = yearRegex.IsMatch(match.Value);
                foreach (char ch in match.Value)
                {
                    CharEntry entry;

                    entry.Char = ch;
                    entry.SourceIndex = index;
                    entry.SourceSize = length2;
                    entry.Index = subs;
                    entry.IsYear = isYear;
                    
                    priority.Add(entry);
                    ++subs;
                }

                ++index;
            }

            // Sort chararacters by relevance
            priority.Sort();
            
            // Pick tag
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int[] preference = new int[wordCount];
            int picklength = length;
            for (int index2 = 0; index2 < picklength; ++index2)
            {
                if (priority.Count > index2)
                {
                    int from = priority[index2].SourceIndex;
                    // preference[from] is where word 'from' inserts its next character, and later
                    // words shift right. The tag therefore keeps the word order. A year inserts
                    // each digit at the same spot: "2019" is picked 9, 1, 0, 2 and still reads
                    // "2019".
                    builder.Insert(preference[from], priority[index2].Char);

                    if (!priority[index2].IsYear)
                    {
                        preference[from]++;
                    }
                    
                    for (int step = from + 1; step < wordCount; ++step)
                    {
                        preference[step]++;
                    }
                }
                else
                {
                    // Names with fewer characters than length are padded with '0'.
                    builder.Append('0');
                }
            }

            // FilterKey drops or replaces characters, so the tag can come out shorter than length.
            return K30.FilterKey(builder.ToString());
        }

        // Helper struct
        struct CharEntry : IComparable<CharEntry>
        {
            public int SourceSize;
            public int SourceIndex;
            public int Index;
            public char Char;
            public bool IsYear;

            /// <summary>
            /// Cross-multiplying compares Index / SourceSize without division, and years count from
            /// their last digit. Example: position 1 of a 4-letter word gives 1 * 2 = 2 against 1 *
            /// 4 = 4 for position 1 of a 2-letter word, so it sorts first. Ties go to digits, then
            /// capitals, then the earlier word.
            /// </summary>
            public int CompareTo(CharEntry other)
            {
                int order0;
                if (IsYear)
                    order0 = (SourceSize - Index - 1) * other.SourceSize;
                else
                    order0 = Index * other.SourceSize;

                int order1;
                if (other.IsYear)
                    order1 = (other.SourceSize - other.Index - 1) * SourceSize;
                else
                    order1 = other.Index * SourceSize;

                if (order0 < order1)
                    return -1;
                
                if (order0 > order1)
                    return 1;

                if (char.IsDigit(Char))
                {
                    if (!char.IsDigit(other.Char))
                        return -1;
                }
                else if (char.IsUpper(Char))
                {
                    if (char.IsDigit(other.Char))
                        return 1;
                    if (!char.IsUpper(other.Char))
                        return -1;
                }
                else if (char.IsDigit(other.Char) || char.IsUpper(other.Char))
                {
                    return 1;
                }

                return SourceIndex - other.SourceIndex;
            }
        }
    }
}
