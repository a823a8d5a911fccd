/*
 * Tests the licensing library's text codecs by round-tripping one shared set of byte arrays and
 * checking that corrupted input is rejected. Samples feeds every codec test. Base64 is also
 * compared with the framework encoder. PKey32 and K30 must accept lowercase input and return null
 * when a character is changed or dropped. The string filter's escaping and map format, K30's
 * filtering, grouping and weighted checksum, and the Unix-seconds conversion are pinned to fixed
 * expected strings and numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace TelveVo.Licensor.Utility.Tests
{
    public class EncodingTests
    {
        static IEnumerable<byte[]> Samples()
        {
            // The fixed seed 7 makes the sample set identical on each run, so any failure
            // reproduces.
            var random = new Random(7);
            // 41 lengths (0 to 40) times 25 rounds give 1025 random arrays, including the empty
            // array and every remainder a block-based codec has to handle.
            for (int length = 0; length <= 40; ++length)
            {
                for (int round = 0; round < 25; ++round)
                {
                    var data = new byte[length];
                    random.NextBytes(data);
                    yield return data;
                }
            }
            // Two hand-picked arrays are added after the random ones: all-0xFF bytes, and leading
            // zero bytes mixed with 0xFF.
            yield return new byte[] { 0xFF, 0xFF, 0xFF };
            yield return new byte[] { 0x00, 0x00, 0xFF, 0x12, 0x34, 0xFF };
        }

        [Fact]
        public void Base64MatchesTheRfcAlphabetWithoutPadding()
        {
            var codec = new Base64();
            foreach (byte[] data in Samples())
            {
                string code = codec.Encode(data);
                // The expected text is the framework's Base64 with the trailing '=' padding
                // removed, so the codec must use the standard alphabet and emit no padding.
                Assert.Equal(Convert.ToBase64String(data).TrimEnd('='), code);
                Assert.Equal(data, codec.Decode(code));
            }
            // Five characters leave one character over a group of four, which no byte count
            // produces, so Decode must return null rather than throw.
            Assert.Null(codec.Decode("QUJDR"));
        }

        [Fact]
        public void PKey32RoundTripsEveryLengthAndChecksItsChecksum()
        {
            var codec = new PKey32();
            foreach (byte[] data in Samples())
                Assert.Equal(data, codec.Decode(codec.Encode(data)));

            // Seven bytes give a code long enough to contain a dash separator.
            string code = codec.Encode(new byte[] { 1, 2, 3, 4, 5, 6, 7 });
            Assert.Contains("-", code);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, codec.Decode(code.ToLowerInvariant()));
            // The first character is swapped for a different digit, '8' when it is already '9', so
            // the checksum must fail and Decode must return null.
            char wrong = code[0] == '9' ? '8' : '9';
            Assert.Null(codec.Decode(wrong + code.Substring(1)));
            Assert.Null(codec.Decode("B" + code.Substring(1)));
        }

        [Fact]
        public void K30RoundTripsEveryBlockAndChecksItsChecksum()
        {
            var codec = new K30();
            foreach (byte[] data in Samples())
                Assert.Equal(data, codec.Decode(codec.Encode(data)));

            string code = codec.Encode(new byte[] { 10, 20, 30, 40 });
            // Decoding ignores case and accepts spaces where the encoder put dashes.
            Assert.Equal(new byte[] { 10, 20, 30, 40 }, codec.Decode(code.ToLowerInvariant().Replace("-", " ")));
            char wrong = code[0] == '9' ? '8' : '9';
            Assert.Null(codec.Decode(wrong + code.Substring(1)));
            // Dropping the first character must also make Decode return null.
            Assert.Null(codec.Decode(code.Substring(1)));
        }

        [Fact]
        public void K30FiltersLookAlikesAndFormatsInGroupsOfFive()
        {
            // Worked: i and j map to 1, o to 0, z to 2, s to 5, g to 6, letters are uppercased,
            // and '-', space and '!' are removed, so "ijozsg-0a b!" becomes "1102560AB".
            Assert.Equal("1102560AB", K30.FilterKey("ijozsg-0a b!"));
            Assert.Equal('6', K30.FilterChar('g'));
            // Separators are dropped and the rest is split into groups of five joined by '-':
            // "ABCDEFGH12" becomes "ABCDE-FGH12".
            Assert.Equal("ABCDE-FGH12", K30.FormatKey("abcde fgh-12"));
            Assert.Equal("", K30.FormatKey(""));

            var sum = new K30.Checksum();
            foreach (char c in "12345")
                sum.AddChar(c);
            // The dash adds nothing, so the sum covers only the five digits.
            sum.AddChar('-');
            // The digits are weighted 1, 3, 5, 7 and 11 by position: 1 + 6 + 15 + 28 + 55 = 105.
            Assert.Equal(1 * 1 + 2 * 3 + 3 * 5 + 4 * 7 + 5 * 11, sum.Sum);
            // The check character is the K30 symbol for Sum mod 30, here 105 mod 30 = 15.
            Assert.Equal(K30.Map.Encode((int)(sum.Sum % 30)), sum.ChecksumChar);
        }

        [Fact]
        public void SfntStringFilterEscapesUnsafeBytesAndMaps()
        {
            var filter = new SfntStringFilter();
            // A space becomes '+', '%' is doubled, and ',', '=' and newline become %XX in
            // uppercase hex. DecodeString also accepts lowercase hex.
            Assert.Equal("a+b%%c%2C%3D%0A", filter.EncodeString("a b%c,=\n"));
            Assert.Equal("a b%c,=\n", filter.DecodeString("a+b%%c%2c%3D%0A"));
            // 'N' is escaped as %4E while 'i' is kept as it is.
            Assert.Equal("%4Ei", filter.EncodeString("Ni"));
            Assert.Equal("Ni", filter.DecodeString("%4Ei"));
            // A bare comma and a non-hex digit after '%' both make Decode return null.
            Assert.Null(filter.Decode("a,b"));
            Assert.Null(filter.Decode("%G0"));

            var map = new Dictionary<string, string> { { "user", "Jane Doe, Ltd=1" }, { "flag", "" } };
            string encoded = filter.EncodeStringMap(map);
            // Pairs are joined by ',' and written as key=value with their values escaped. An empty
            // value leaves only the key.
            Assert.Equal("user=Jane+Doe%2C+Ltd%3D1,flag", encoded);
            Assert.Equal(map, filter.DecodeStringMap(encoded));

            Assert.True(filter.IsStringSafe("abc-1.2_x"));
            Assert.False(filter.IsStringSafe("a b"));
        }

        [Fact]
        public void UnixDateTimeCountsSecondsFromTheEpoch()
        {
            var date = new DateTime(2009, 2, 13, 23, 31, 30, DateTimeKind.Utc);
            // The chosen UTC instant is 1234567890 seconds after the Unix epoch. Decode is checked
            // through both its int and long overloads.
            Assert.Equal(1234567890L, UnixDateTime.Encode(date));
            Assert.Equal(date, UnixDateTime.Decode(1234567890));
            Assert.Equal(date, UnixDateTime.Decode(1234567890L));
        }
    }
}
