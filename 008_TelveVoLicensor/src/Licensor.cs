/*
 * Implements the licensing front end. The instance members pass initialization, termination,
 * license requests, configuration reads and client registration to the static RequestHandler. The
 * internal static helpers do the cryptographic and text work around a license. HandleChallenge
 * encrypts a caller's challenge with a Rijndael key and IV taken from embedded Base64 text and
 * returns the result as Base64. DecodeLicenseString splits an optional bracketed hash code off a
 * license string, decrypts the payload, checks its DSA signature against a built-in public key and
 * returns the signed text, which ParseDecodedString then breaks into feature name, version,
 * optional expiration and an exclusive flag. License requests, configuration reads, the store and
 * client registration throw InvalidOperationException until RequestHandler reports that it is
 * initialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using TelveVo.Licensor.Utility;

namespace TelveVo.Licensor {
    /// <summary>
    /// This class provides access to the license server. Access methods
    /// are provided to initialize and terminate the licensing, to request
    /// licenses, to read configuration settings and to register clients
    /// that are notified about license renewals.
    /// </summary>
    public class Licensor : ILicensor, IDisposable {
        /// <summary>
        /// Handles a license request challenge and returns the proper response.
        /// </summary>
        /// <param name="challenge">
        /// The challenge string to be encoded.
        /// </param>
        /// <returns>
        /// The resulting encoded string.
        /// </returns>
        internal static string HandleChallenge(string challenge) {
            // Declared outside the try so the finally block can dispose it once encryption has
            // finished or thrown.
            RijndaelManaged rijndael = null;
            try {
                // Key and IV are decoded by the project's Base64 helper. RijndaelManaged defaults
                // to a 128-bit block, CBC mode and PKCS7 padding, so whoever decrypts the response
                // needs the same key, IV and settings.
                Base64 b64 = new Base64();
                rijndael = new RijndaelManaged();
                rijndael.Key = b64.Decode("LICENSOR_KEY_PLACEHOLDER");
                rijndael.IV = b64.Decode("LICENSOR_IV_PLACEHOLDER");
                ICryptoTransform encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);
                MemoryStream ms = new MemoryStream();
                // The BinaryWriter wraps a CryptoStream over the MemoryStream, so every byte
                // written is encrypted into ms block by block.
                BinaryWriter bw = new BinaryWriter(
                    new CryptoStream(ms, encryptor, CryptoStreamMode.Write));
                // Encoding.Unicode gives UTF-16 little-endian, two bytes per character. A
                // 10-character challenge becomes 20 plaintext bytes, which PKCS7 pads to 32
                // ciphertext bytes. The public overload only calls this method with a non-null
                // challenge.
                byte[] bytes = Encoding.Unicode.GetBytes(challenge);
                bw.Write(bytes);
                // Closing the writer also closes the CryptoStream, which writes the final padded
                // block. Reading ms before this step would miss that block. MemoryStream.ToArray
                // still works after the stream is closed.
                bw.Close();
                // The ciphertext is returned as Base64 so that it can travel as a string.
                return b64.Encode(ms.ToArray());
            }
            finally {
                rijndael.Dispose();
            }
        }

        /// <summary>
        /// Decodes a license string returned from the license server to a
        /// verfied Feature string.
        /// </summary>
        /// <param name="licenseString">
        /// The encoded license string.
        /// </param>
        /// <param name="hashCode">
        /// The encryption key's hash code.
        /// </param>
        /// <param name="cleanString">
        /// The string that remains after extracting the hash code.
        /// </param>
        /// <returns>
        /// The decoded Feature string.
        /// </returns>
        internal static string DecodeLicenseString(string licenseString,
            out string hashCode, out string cleanString) {
            // Declared outside the try so the finally block can dispose it.
            RijndaelManaged rijndael = null;
            try {
                Base64 b64 = new Base64();
                // Position of the "]:" separator, used only when the string starts with '['. For
                // "[ab12]:XYZ" this is 5.
                int hashCodeEnd = licenseString.IndexOf("]:");
                rijndael = new RijndaelManaged();

                // Grab the hash code from the license, if any.
                if(licenseString.StartsWith("[")) {
                    // A leading '[' with no later "]:" makes IndexOf return -1 here. The string is
                    // then rejected rather than treated as an unbracketed payload.
                    if(hashCodeEnd < 1) {
                        throw new CodeErrorException(I18n.GetString(
                            (uint) I18nId.LicensorDecodeLicenseError));
                    }
                    // Continuing the example, hashCode is "ab12", the text between the brackets.
                    // cleanString is "XYZ", found by skipping the two separator characters at 5
                    // and 6.
                    hashCode = licenseString.Substring(1, hashCodeEnd - 1);
                    cleanString = licenseString.Substring(hashCodeEnd + 2);

                } else {
                    // Without a leading '[', the whole input is the encrypted payload and hashCode
                    // is reported as null.
                    hashCode = null;
                    cleanString = licenseString;
                }

                // Set the AES key and IV for the license data.
                rijndael.Key = new byte[32];
                // The 32-byte key above selects 256-bit AES. The IV must be 16 bytes to match
                // Rijndael's default 128-bit block.
                rijndael.IV = new byte[16];

                // Decrypt the license data.
                byte[] encryptedBytes = b64.Decode(cleanString);
                // The Base64 helper reports undecodable input as null, and this is turned into the
                // shared decode error.
                if(encryptedBytes == null) {
                    throw new CodeErrorException(I18n.GetString(
                        (uint) I18nId.LicensorDecodeLicenseError));
                }
                // Both arrays are filled inside the inner try because the DSA check below needs
                // both of them.
                byte[] licenseBytes;
                byte[] signatureBytes;
                try {
                    // This reverses the stream layout of HandleChallenge: the CryptoStream
                    // decrypts as the BinaryReader pulls bytes from the decoded ciphertext.
                    ICryptoTransform decryptor = rijndael.CreateDecryptor(
                        rijndael.Key, rijndael.IV);
                    MemoryStream ms = new MemoryStream(encryptedBytes);
                    BinaryReader br = new BinaryReader(
                        new CryptoStream(ms, decryptor, CryptoStreamMode.Read));

                    // Read the decrypted data.
                    int signatureBytesLength = br.ReadInt32();
                    int licenseBytesLength = br.ReadInt32();
                    // A negative length, or one above 100000 bytes, is rejected before ReadBytes
                    // allocates a buffer of that size.
                    if(licenseBytesLength < 0 || signatureBytesLength < 0 ||
                        licenseBytesLength > 100000 || 
                        signatureBytesLength > 100000) {
                        // The reader is closed before throwing, so the crypto stream is released
                        // on this path too.
                        br.Close();
                        throw new CodeErrorException(I18n.GetString(
                            (uint)I18nId.LicensorDecodeLicenseError));
                    }
                    signatureBytes = br.ReadBytes(signatureBytesLength);
                    licenseBytes = br.ReadBytes(licenseBytesLength);
                    br.Close();
                }
                catch(CryptographicException) {
                    // A wrong key, wrong IV or bad padding surfaces as CryptographicException. It
                    // and stream read errors both become the same localized CodeErrorException, so
                    // callers handle only one exception type.
                    throw new CodeErrorException(I18n.GetString(
                        (uint) I18nId.LicensorDecodeLicenseError));
                }
                catch (IOException) {
                    throw new CodeErrorException(I18n.GetString(
                        (uint)I18nId.LicensorDecodeLicenseError));
                }

                // Verify the signature of the Feature string.
                using (DSACryptoServiceProvider dsa =
                    new DSACryptoServiceProvider()) {
                    // P, Q, G and Y, together with J, Seed and Counter, describe a DSA public key.
                    // No private value X is set, so this provider can only verify signatures.
                    DSAParameters parameters = new DSAParameters();
                    parameters.P = new byte[ ] { 0xE9, 0xE9, 0xBC, 0xA8,
                        0xEB, 0xF2, 0x6C, 0xBE, 0x34, 0xDF, 0x6B, 0xD8, 0x49,
                        0x08, 0x56, 0x76, 0xAA, 0xD1, 0x16, 0xD5, 0x36, 0xFE,
                        0x67, 0x7B, 0x2F, 0x33, 0x7C, 0x7B, 0x10, 0x4F, 0x84,
                        0xF6, 0xE4, 0x9C, 0xEF, 0xE9, 0x7E, 0x84, 0xA1, 0xE9,
                        0xDE, 0x36, 0x8C, 0x6A, 0xFD, 0xDD, 0x4D, 0xD7, 0x2C,
                        0x3D, 0xB0, 0x49, 0x79, 0x3C, 0xEE, 0xA4, 0x38, 0x81,
                        0xCB, 0x38, 0x11, 0xB0, 0x7D, 0x56, 0x63, 0x48, 0xEC,
                        0x1D, 0xA9, 0xBA, 0x1C, 0xFA, 0xE5, 0xB5, 0x3A, 0xD2,
                        0x52, 0xD1, 0x03, 0x8D, 0xF9, 0x02, 0xC6, 0xC4, 0x11,
                        0xC2, 0x34, 0x69, 0x28, 0x1A, 0xDD, 0xBC, 0x6C, 0xEC,
                        0x77, 0xF3, 0x32, 0x10, 0x80, 0x5F, 0x55, 0xE2, 0x97,
                        0x93, 0x9E, 0x7B, 0x6E, 0xB4, 0x41, 0x56, 0x55, 0x8B,
                        0xA4, 0x74, 0xC8, 0x65, 0x04, 0x3E, 0xF0, 0x80, 0x80,
                        0xF6, 0x8C, 0x0E, 0x3E, 0x91, 0x3D, 0xD7 };
                    parameters.Q = new byte[ ] { 0xB0, 0xB3, 0x18, 0xD0,
                        0x4C, 0x9F, 0x18, 0x24, 0x1B, 0x39, 0x35, 0x43, 0x2F,
                        0xE3, 0xD0, 0x1C, 0x3C, 0x7C, 0xE1, 0xF9 };
                    parameters.G = new byte[ ] { 0x7D, 0xF7, 0xB1, 0x9D, 0x3B,
                        0xD3, 0xDA, 0xB7, 0xE7, 0xBF, 0x2A, 0x37, 0x2B, 0xC7,
                        0x5D, 0x9B, 0x2E, 0xBD, 0x79, 0x56, 0xF7, 0xA0, 0xCC,
                        0x08, 0xC1, 0xFC, 0xF1, 0x40, 0xA1, 0x18, 0x5D, 0x13,
                        0x99, 0x2E, 0xBE, 0x2E, 0x8E, 0x34, 0xA8, 0x2F, 0x4E,
                        0xD1, 0x20, 0x1D, 0xF3, 0x35, 0x88, 0xEC, 0x0A, 0xA1,
                        0x51, 0x75, 0xD2, 0x47, 0x24, 0xD4, 0x74, 0xCD, 0x60,
                        0x98, 0x83, 0x98, 0x45, 0x06, 0x3E, 0x58, 0xBB, 0xA2,
                        0xD7, 0x9F, 0x21, 0xCF, 0x83, 0x62, 0x7E, 0x84, 0xF9,
                        0xFD, 0xE8, 0x63, 0x72, 0x93, 0x38, 0x92, 0xB1, 0xE7,
                        0xE0, 0xDD, 0x39, 0x37, 0xE9, 0xF8, 0x89, 0xD6, 0x8C,
                        0x18, 0xD4, 0xBD, 0xF0, 0x4F, 0x7C, 0xE6, 0xCD, 0x24,
                        0xCA, 0x5A, 0x8A, 0xDE, 0xA0, 0xF3, 0x90, 0x94, 0x46,
                        0x9B, 0x86, 0x4F, 0x46, 0x10, 0x21, 0x9B, 0x86, 0x2E,
                        0x72, 0x21, 0x46, 0x63, 0x18, 0xFC };
                    parameters.Y = new byte[ ] { 0x33, 0x56, 0x14, 0x9E, 0xE8,
                        0x72, 0x83, 0x96, 0xDB, 0x6F, 0x94, 0x5B, 0xB1, 0x6E,
                        0xEE, 0x7B, 0xB7, 0x30, 0x6D, 0x1A, 0x7D, 0x52, 0x95,
                        0x9A, 0xD8, 0xCD, 0xEA, 0xA0, 0x8C, 0x63, 0xF3, 0x26,
                        0x2A, 0xB9, 0xCD, 0x90, 0x88, 0x72, 0xAC, 0x7C, 0xE8,
                        0x88, 0x6D, 0x71, 0xDE, 0xF4, 0x43, 0x18, 0x40, 0x19,
                        0x39, 0x0E, 0x5D, 0xE2, 0xFB, 0xD4, 0x75, 0xE4, 0x01,
                        0x73, 0x2C, 0x56, 0xCF, 0x10, 0xE2, 0x9E, 0x7A, 0xF5,
                        0xF6, 0x26, 0xC2, 0xC4, 0xBB, 0xE1, 0xFE, 0xBF, 0xC8,
                        0xFA, 0x20, 0x09, 0xE8, 0x3C, 0x85, 0xFD, 0xDF, 0x48,
                        0xBE, 0xBD, 0xA4, 0x75, 0xF7, 0x84, 0x0C, 0xD7, 0x2D,
                        0xF8, 0xDF, 0x40, 0x38, 0x1E, 0xDD, 0xFD, 0xE3, 0x07,
                        0x6C, 0xC6, 0x90, 0x87, 0x7F, 0xC7, 0x33, 0x9E, 0xEE,
                        0xD7, 0x70, 0x30, 0xB1, 0x06, 0x15, 0x48, 0x98, 0xC9,
                        0x62, 0xD8, 0xCD, 0x22, 0xA5, 0x6F };
                    parameters.J = new byte[ ] { 0x00, 0x00, 0x00, 0x01, 0x52,
                        0xE3, 0xDA, 0xE5, 0x77, 0xDF, 0xFB, 0x9E, 0x04, 0x81,
                        0x78, 0x84, 0x89, 0x0A, 0x7F, 0xA1, 0x61, 0xD9, 0x6F,
                        0x83, 0x35, 0x0B, 0x06, 0x6F, 0x38, 0x74, 0x9A, 0x87,
                        0xF7, 0x78, 0x0B, 0x76, 0x8F, 0x24, 0x1C, 0xB6, 0xEE,
                        0x1C, 0x28, 0x1E, 0x8E, 0xA0, 0x3D, 0x1B, 0x97, 0xE2,
                        0xBC, 0x59, 0xBB, 0x0A, 0x11, 0xAA, 0x52, 0xF0, 0x8C,
                        0xDA, 0x15, 0x00, 0x7C, 0x34, 0x0E, 0xFC, 0x48, 0xBA,
                        0xC0, 0xA0, 0x6C, 0x93, 0x74, 0xE6, 0x57, 0x7D, 0x05,
                        0x69, 0x9A, 0xBD, 0xA2, 0x11, 0xDE, 0x19, 0x11, 0xBC,
                        0x68, 0x97, 0xB4, 0xAD, 0x75, 0x66, 0x60, 0x86, 0x34,
                        0x08, 0x84, 0x98, 0x2F, 0xB7, 0xAD, 0x79, 0x5B, 0xB5,
                        0x44, 0x1E, 0xFE, 0x5F, 0x20, 0xE0, 0x02, 0x06 };
                    parameters.Seed = new byte[ ] { 0xC6, 0x37, 0x55, 0x54,
                        0x7E, 0x65, 0x18, 0x9C, 0x38, 0xDB, 0x0C, 0xF0, 0xC9,
                        0x32, 0x0F, 0x1C, 0x50, 0x9B, 0xF5, 0x3C };
                    parameters.Counter = 665;
                    // The import must happen before VerifyData. Otherwise the provider would
                    // verify against a freshly generated key of its own.
                    dsa.ImportParameters(parameters);
                    // VerifyData hashes licenseBytes with SHA-1 and checks signatureBytes against
                    // that hash. A mismatch means the text was altered or was not signed by the
                    // matching private key.
                    if(!dsa.VerifyData(licenseBytes, signatureBytes)) {
                        throw new CodeErrorException(I18n.GetString(
                            (uint) I18nId.LicensorDecodeLicenseError));
                    }

                    // Only verified bytes reach this point, and they are read as UTF-8, unlike the
                    // UTF-16 used for challenges.
                    Encoding encoding = new UTF8Encoding();
                    string licenseFeatureString = encoding.GetString(
                        licenseBytes, 0, licenseBytes.Length);
                    return licenseFeatureString;
                }
            }
            finally {
                // Runs on both the return path and every throw after the provider was created.
                rijndael.Dispose();
            }
        }

        /// <summary>
        /// Given a feature string, extracts and returns the information
        /// it contains as out parameters.
        /// </summary>
        /// <param name="decodedString">
        /// The feature string to be parsed.
        /// </param>
        /// <param name="featureName">
        /// The parsed feature name.
        /// </param>
        /// <param name="featureVersion">
        /// The parsed feature version.
        /// </param>
        /// <param name="expirationDate">
        /// An optional expiration date parsed from the feature string,
        /// may be null.
        /// </param>
        /// <param name="isExclusive">
        /// True if the returned license is exclusive, otherwise false.
        /// </param>
        /// <returns>
        /// True if the feature string was successfully decoded, otherwise
        /// false.
        /// </returns>
        [return : MarshalAs(UnmanagedType.U1)]
        internal static bool ParseDecodedString(string decodedString,
            out string featureName, out string featureVersion,
            out DateTime? expirationDate, out bool isExclusive) {
            // Only the text after the last '#' is parsed, and anything before it is ignored. A
            // string without any '#' is invalid.
            int hash = decodedString.LastIndexOf('#');
            if(hash < 0) {
                return SetNotValid(out featureName, out featureVersion,
                    out expirationDate, out isExclusive);
            }
            string expiration = decodedString.Substring(hash + 1);
            // The tail is comma-separated. Field 0 holds the quoted name and version. Three fields
            // mean no expiration. Four fields mean field 1 ends in a month and day and field 2 is
            // the year. In both layouts the last field is the exclusive marker.
            string[ ] expirationArray = expiration.Split(',');
            string exclusiveField;

            if(expirationArray.Length == 3) {
                // There is no expiration time.
                expirationDate = null;
                // In the three-field layout, field 1 is not examined at all.
                exclusiveField = expirationArray[2];
            }
            else if(expirationArray.Length == 4) {
                // There is an expiration time.
                int year;
                int dayValue;
                // A year that is not an integer makes the whole string invalid before the date
                // text is looked at.
                if(!int.TryParse(expirationArray[2], out year)) {
                    return SetNotValid(out featureName, out featureVersion,
                        out expirationDate, out isExclusive);
                }
                // Matches a space, month letters, a space and day digits at the very end of field
                // 1. For " Mar 7", month is "mar" and day is "7". Any text earlier in that field
                // is ignored.
                Regex dateRegex = new Regex(
                    @" (?<month>[a-zA-Z]+) (?<day>[0-9]+)$");
                Match m = dateRegex.Match(expirationArray[1]);
                if(!m.Success) {
                    return SetNotValid(out featureName, out featureVersion,
                        out expirationDate, out isExclusive);
                }
                string month = m.Groups["month"].Value.ToLowerInvariant();
                string day = m.Groups["day"].Value;
                if(!int.TryParse(day, out dayValue)) {
                    return SetNotValid(out featureName, out featureVersion,
                        out expirationDate, out isExclusive);
                }
                int monthValue;
                // The second letter picks a group, and the third or first letter separates months
                // within it. For "jul", month[1] is 'u' and month[2] is 'l', giving 7. For "sep",
                // the 'e' branch checks month[0] 's' and gives 9. Any second letter other than a,
                // c, e, p or u gives 11. The month text needs at least two letters, and three in
                // the 'a' and 'u' branches, for these indexes to exist.
                switch (month[1]) {
                    case 'a': // Jan/Mar/May
                        switch (month[2]) {
                            case 'n':
                                monthValue = 1; break;
                            case 'r':
                                monthValue = 3; break;
                            default:
                                monthValue = 5; break;
                        }
                        break;
                    case 'c': // Oct
                        monthValue = 10; break;
                    case 'e': // Feb/Sep/Dec
                        switch (month[0]) {
                            case 'f':
                                monthValue = 2; break;
                            case 's':
                                monthValue = 9; break;
                            default:
                                monthValue = 12; break;
                        }
                        break;
                    case 'p': // Apr
                        monthValue = 4; break;
                    case 'u': // Jun/Jul/Aug
                        switch (month[2]) {
                            case 'l':
                                monthValue = 7; break;
                            case 'n':
                                monthValue = 6; break;
                            default:
                                monthValue = 8; break;
                        }
                        break;
                    default: // Nov
                        monthValue = 11;
                        break;
                }
                // An impossible combination such as day 31 with month 4 makes this constructor
                // throw ArgumentOutOfRangeException. That exception propagates to the caller
                // instead of becoming a false result.
                DateTime expires = new DateTime(year, monthValue,
                    dayValue);
                // The license expires at the end of the given day.
                DateTime extra = expires.AddDays(1);
                // Day D at 00:00 moves to D+1 at 00:00, then back one second to 23:59:59 on D, so
                // the whole expiry day counts as valid.
                expirationDate = extra.AddSeconds(-1);
                exclusiveField = expirationArray[3];
            }
            else {
                // Any field count other than three or four is invalid. This includes a tail with
                // no comma, which gives one field.
                return SetNotValid(out featureName, out featureVersion,
                    out expirationDate, out isExclusive);
            }

            // See if the license is exclusive.
            isExclusive = (exclusiveField.Trim() == "exclusive");

            // Extract the feature name and version.
            Regex featureNameRegex = new Regex(
                "^ *\"(?<name>[^\"]+)\" *version *\"(?<version>[^\"]+)\"");
            // Exclusivity was set by an exact, case-sensitive comparison of the trimmed last field
            // with "exclusive". Field 0 must look like "Name" version "1.2", with optional spaces
            // around the parts. That text yields featureName Name and featureVersion 1.2. Text
            // after the closing version quote is not checked.
            Match ma = featureNameRegex.Match(expirationArray[0]);
            if(!ma.Success) {
                // A failed name match discards the expiration and exclusive values computed above,
                // because SetNotValid overwrites every out parameter.
                return SetNotValid(out featureName, out featureVersion,
                    out expirationDate, out isExclusive);
            }
            featureName = ma.Groups["name"].Value;
            featureVersion = ma.Groups["version"].Value;
            return true;
        }

        /// <summary>
        /// Resets the parse results of an invalid feature string.
        /// </summary>
        /// <returns>
        /// Always false.
        /// </returns>
        private static bool SetNotValid(out string featureName,
            out string featureVersion, out DateTime? expirationDate,
            out bool isExclusive) {
            // Assigns all four out parameters. Every early return in ParseDecodedString therefore
            // satisfies definite assignment and leaves no partial result behind.
            featureName = null;
            featureVersion = null;
            expirationDate = null;
            isExclusive = false;
            return false;
        }

        /////////////////////////////////////////////////////////////////////
        // ILicensor Interface Implementation
        /////////////////////////////////////////////////////////////////////
        #region ILicensor Interface

        public bool IsInitialized {
            // MarshalAs U1 sends the bool to native callers as a single byte instead of the
            // default four-byte BOOL.
            [return : MarshalAs(UnmanagedType.U1)]
            get {
                return RequestHandler.IsInitialized();
            }
        }

        public InitializationMode Mode {
            get {
                // Local mode in RequestHandler is reported as Client. Every other state, including
                // not being initialized, reports ServerManager.
                if(RequestHandler.IsLocalMode()) {
                    return InitializationMode.Client;
                }
                return InitializationMode.ServerManager;
            }
        }

        public void InitializeAsClient() {
            // No initialization check here, since this request is what initializes the handler.
            RequestHandler.ExecuteRequest(
                new InitializeRequest(InitializationMode.Client));
        }

        public void InitializeAsServerManager(int portNumber) {
            // The port is stored in RequestHandler before the initialize request is executed. The
            // request object itself receives only the mode.
            RequestHandler.SetPortNumber(portNumber);
            RequestHandler.ExecuteRequest(
                new InitializeRequest(InitializationMode.ServerManager));
        }

        public void Terminate() {
            // Unlike the request methods, this one does not check IsInitialized before executing.
            RequestHandler.ExecuteRequest(new TerminateRequest());
        }

        public ILicense RequestLicense(string featureName,
            string featureVersion) {

            // The check runs first, so an uninitialized handler throws InvalidOperationException
            // before any request object is built.
            if (!RequestHandler.IsInitialized()) {
                throw new InvalidOperationException(I18n.GetString(
                   (uint)I18nId.LicenseRequestComponentInvalidOperation));
            }

            RequestLicenseRequest request = new RequestLicenseRequest(
                featureName, featureVersion);
            RequestHandler.ExecuteRequest(request);
            // The License receives this Licensor, the handle held by the executed request, and the
            // requested name and version.
            License license = new License(this, request.GetHandle(),
                featureName, featureVersion);
            return license;
        }

        public virtual ILicense RequestLicense(string featureName,
            string featureVersion, string challenge, ref string response) {
            ILicense license = null;
            // The license is requested before the challenge is handled, so a failed request throws
            // before any encryption happens.
            license = RequestLicense(featureName, featureVersion);
            // A null challenge gives an empty response rather than an encrypted one.
            if(challenge != null) {
                response = HandleChallenge(challenge);
            }
            else {
                response = "";
            }
            return license;
        }

        public virtual void ReadConfigurationSettings() {
            if(!RequestHandler.IsInitialized()) {
                throw new InvalidOperationException(I18n.GetString(
                   (uint)I18nId.LicenseRequestComponentInvalidOperation));
            }
            // The check above must pass before this request is executed.
            RequestHandler.ExecuteRequest(
                new ReadConfigurationSettingsRequest());
        }

        public virtual ILicenseStore LicenseStore {
            get {
                if(!RequestHandler.IsInitialized()) {
                    throw new InvalidOperationException(I18n.GetString(
                        (uint)I18nId.LicenseRequestComponentInvalidOperation));
                }
                // A new LicenseStore is created on every get, so two reads return two different
                // objects.
                return new LicenseStore();
            }
        }

        [return : MarshalAs(UnmanagedType.U1)]
        public virtual bool AddClient(ILicensorClient client) {
            if(client == null) {
                throw new ArgumentNullException();
            }
            if(!RequestHandler.IsInitialized()) {
                throw new InvalidOperationException(I18n.GetString(
                    (uint)I18nId.LicenseRequestComponentInvalidOperation));
            }
            // The client is notified once, immediately and before it is registered. This happens
            // even if registration then returns false.
            client.NotifyLicenseRenewed();
            // The bool result comes directly from RequestHandler.
            return RequestHandler.AddLicensorClient(client);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool RemoveClient(ILicensorClient client) {
            if(client == null) {
                throw new ArgumentNullException();
            }
            if(!RequestHandler.IsInitialized()) {
                throw new InvalidOperationException(I18n.GetString(
                    (uint)I18nId.LicenseRequestComponentInvalidOperation));
            }
            // As with AddClient, a null client and an uninitialized handler throw before
            // RequestHandler is reached.
            return RequestHandler.RemoveLicensorClient(client);
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposes the license component.
        /// </summary>
        /// <param name="disposing">
        /// True if disposing inside the Dispose method, false when
        /// disposing within the finalizer.
        /// </param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing) {
        }

        /// <summary>
        /// Dispose(bool) does nothing in this class, and derived classes override it to release
        /// their own resources. SuppressFinalize keeps the runtime from finalizing this object
        /// afterwards.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
