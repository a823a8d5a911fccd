/*
 * Tests LicenseKey's token, key, hash and tag helpers. Tokens must round-trip a session number and
 * an 8-byte nonce. Keys and password hashes must decode with K30. Template keys must keep their
 * literal text and end in a K30 checksum character. Product tags are pinned to expected strings.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace TelveVo.Licensor.Utility.Tests
{
    public class LicenseKeyTests
    {
        [Fact]
        public void TokensCarryTheSessionAndNonce()
        {
            // Seed 3 over 500 rounds covers negative and positive sessions with random nonces.
            var random = new Random(3);
            for (int round = 0; round < 500; ++round)
            {
                var nonce = new byte[8];
                random.NextBytes(nonce);
                int session = random.Next(int.MinValue, int.MaxValue);
                byte[] read;
                Assert.Equal(session, LicenseKey.ReadToken(LicenseKey.MakeToken(session, nonce), out read));
                Assert.Equal(nonce, read);
            }

            byte[] generated, back;
            // GenerateToken picks its own nonce and returns it, so it can be compared with the
            // nonce ReadToken recovers.
            string token = LicenseKey.GenerateToken(42, out generated);
            Assert.Equal(42, LicenseKey.ReadToken(token, out back));
            Assert.Equal(generated, back);

            // An unreadable token yields session 0 and a null nonce instead of an exception.
            Assert.Equal(0, LicenseKey.ReadToken("ABC", out back));
            Assert.Null(back);
        }

        [Fact]
        public void KeysAndHashesAreK30Encoded()
        {
            var codec = new K30();
            // MakeKey's text decodes to 8 bytes. It is the same for the same number and differs
            // for different numbers.
            Assert.Equal(8, codec.Decode(LicenseKey.MakeKey(12345)).Length);
            Assert.NotEqual(LicenseKey.MakeKey(1), LicenseKey.MakeKey(2));
            Assert.Equal(LicenseKey.MakeKey(99), LicenseKey.MakeKey(99));

            byte[] md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("secret"));
            // The password hash is the MD5 of the UTF-8 bytes, written in K30.
            Assert.Equal(md5, codec.Decode(LicenseKey.MakePasswordHash("secret")));
        }

        [Fact]
        public void GeneratedKeysFollowTheTemplateAndCarryAChecksum()
        {
            // Literal text and dashes are kept, the key has the template's 14 characters, and the
            // final 'c' becomes the checksum.
            string key = LicenseKey.GenerateKey("AB-nnnn-xxxx-c", 5);
            Assert.Equal(14, key.Length);
            Assert.StartsWith("AB-", key);
            Assert.Equal('-', key[7]);

            var sum = new K30.Checksum();
            // The checksum over every character but the last, including "AB" and the dashes, must
            // equal the last character.
            foreach (char c in key.Substring(0, key.Length - 1))
                sum.AddChar(c);
            Assert.Equal(sum.ChecksumChar, key[key.Length - 1]);

            // Three templates must throw ArgumentException: one without a final 'c', one holding
            // '#', and one with thirteen 'n' in a row.
            Assert.Throws<ArgumentException>(() => LicenseKey.GenerateKey("AB-nnnn", 5));
            Assert.Throws<ArgumentException>(() => LicenseKey.GenerateKey("AB-n#n-c", 5));
            Assert.Throws<ArgumentException>(() => LicenseKey.GenerateKey("nnnnnnnnnnnnn-c", 5));
        }

        [Fact]
        public void GeneratedKeysFromOneTemplateAndSeedDifferInTheRandomPart()
        {
            var keys = Enumerable.Range(0, 20).Select(i => LicenseKey.GenerateKey("TV-nnnnn-xxxxx-c", 7)).ToList();
            Assert.True(keys.Distinct().Count() > 1);
            // The first nine characters, "TV-" plus the n part, match across all keys for seed 7,
            // while at least two keys differ elsewhere.
            Assert.All(keys, key => Assert.Equal(keys[0].Substring(0, 9), key.Substring(0, 9)));
        }

        [Fact]
        public void ProductTagsPickWordInitialsThenTheEarliestLetters()
        {
            // Word initials come first, so a two-letter tag is "MC" and a three-letter tag adds
            // 'A'.
            Assert.Equal("MC", LicenseKey.MakeProductTag("Model Catalogue", 2));
            Assert.Equal("MCA", LicenseKey.MakeProductTag("Model Catalogue", 3));
            // "V C" has only two letters, so the tag is padded with '0' to length four.
            Assert.Equal("VC00", LicenseKey.MakeProductTag("V C", 4));
        }
    }
}
