/*
 * Represents a machine identity string of the form [host:]id:secret:checksum, where the id is
 * PKey32-encoded, the secret Base64-encoded, and the checksum is the K30-encoded SHA-1 of the raw
 * id bytes followed by the raw secret bytes. Generate builds one from raw bytes, Parse and
 * TryParse split a string, ToString joins it back, and IsValid recomputes the checksum. Instances
 * are not changed after construction; AddSecret and RemoveSecret return new objects. LockCode asks
 * RequestHandler to derive the lock code from the id part.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using TelveVo.Licensor.Utility;

namespace TelveVo.Licensor
{
    public class MachineId
    {
        private string hostName;
        private string idPart;
        private string secret;

        private string checksum;

        /*****************************************
         * Static methods
         *****************************************/
        private static string generateChecksum(byte[] idPart, byte[] secretPart)
        {
            byte[] mixedPart = null;
            byte[] checkSumHash;
            HashAlgorithm sha;
            K30 k30 = null;
            string checksumReturn;

            sha = null;
            checkSumHash = null;

            // The hash input is the id bytes and then the secret bytes, e.g. a 4-byte id and a
            // 2-byte secret give a 6-byte buffer with the secret at offset 4; swapping the order
            // changes every checksum.
            mixedPart = new byte[idPart.Length + secretPart.Length];
            idPart.CopyTo(mixedPart, 0);
            secretPart.CopyTo(mixedPart, idPart.Length);
            k30 = new K30();
            sha = SHA1.Create();
            checkSumHash = sha.ComputeHash(mixedPart);

            checksumReturn = k30.Encode(checkSumHash);
            return checksumReturn;
        }

        public static MachineId Generate(string hostName, byte[] machineId, byte[] secret)
        {
            Base64 b64;
            PKey32 id = null;

            b64 = null;
            id = new PKey32();
            b64 = new Base64();
            // The checksum is computed from the raw bytes, not from the encoded strings the object
            // stores.
            MachineId newId = new MachineId(hostName, id.Encode(machineId), b64.Encode(secret), generateChecksum(machineId, secret));

            return newId;
        }

        public static bool TryParse(string idString, out MachineId dest)
        {
            string[] parts;
            char[] splitSymbols = null;

            parts = null;
            splitSymbols = new char[1];
            splitSymbols[0] = ':';

            // Three parts mean no host name and four mean the host comes first, e.g. 'a:b:c' gives
            // id a, secret b and checksum c; any other count, as from a host containing ':',
            // fails.
            parts = idString.Split(splitSymbols);
            bool returnValue;
            if ((parts.Length != 3) && (parts.Length != 4))
            {
                dest = null;
                returnValue = false;
            }
            else
            {
                if (parts.Length == 3)
                {
                    dest = new MachineId(null, parts[0], parts[1], parts[2]);
                }
                else
                {
                    dest = new MachineId(parts[0], parts[1], parts[2], parts[3]);
                }
                returnValue = true;
            }

            return returnValue;
        }

        public static MachineId Parse(string idString)
        {
            MachineId returnValue;
            MachineId id = null;

            if (TryParse(idString, out id) == false)
            {
                // Parse reports a malformed string with InvalidCastException.
                throw new InvalidCastException();
            }
            returnValue = id;

            return returnValue;
        }
        /* End of static methods */

        /*****************************************
         * Non static methods
         *****************************************/
        public MachineId(string hostName, string idPart, string secret, string checksum)
        {
            this.hostName = hostName;
            this.idPart = idPart;
            // An empty secret is stored as null, so 'id::checksum' parses to an id without a
            // secret.
            if (secret != null)
            {
                if (secret.Length == 0)
                {
                    secret = null;
                }
            }
            this.secret = secret;
            this.checksum = checksum;
        }

        public bool IsValid
        {
            get
            {
                bool returnValue;
                string calcChecksum;
                byte[] idPart;
                byte[] secret;
                Base64 b64;
                PKey32 pKey = null;

                b64 = null;
                idPart = null;
                secret = null;
                calcChecksum = null;

                // Without a secret the checksum cannot be recomputed, so such an id counts as
                // valid whatever checksum it carries.
                if (this.secret == null)
                {
                    returnValue = true;
                }
                else
                {
                    pKey = new PKey32();
                    b64 = new Base64();
                    idPart = pKey.Decode(this.idPart);
                    secret = b64.Decode(this.secret);
                    // A part that does not decode (e.g. a changed character that breaks the id's
                    // own check character) makes the id invalid.
                    if (idPart == null || secret == null)
                        return false;
                    calcChecksum = generateChecksum(idPart, secret);
                    // Compared as strings, so the stored checksum must match the K30 encoding
                    // exactly.
                    returnValue = calcChecksum == this.checksum;
                }

                return returnValue;
            }
        }

        public bool HasSecret
        {
            get
            {
                bool returnValue = this.secret != null;
                return returnValue;
            }
        }

        public string HostName
        {
            get { return this.hostName; }
        }

        public string IdPart
        {
            get { return this.idPart; }
        }

        public string Secret
        {
            get { return this.secret; }
        }

        public string LockCode
        {
            get
            {
                // Each read runs a request through RequestHandler; the lock code is not cached.
                GetLockCodeFromMachineIdRequest request = null;

                request = new GetLockCodeFromMachineIdRequest(idPart);

                RequestHandler.ExecuteRequest(request);

                string lockCode = request.GetLockCode();

                return lockCode;
            }
        }

        public string Checksum
        {
            get { return this.checksum; }
        }

        public MachineId AddSecret(byte[] secret)
        {
            Base64 b64 = null;
            b64 = new Base64();
            // The checksum is copied unchanged, so adding a secret other than the one used in
            // Generate gives an id whose IsValid is false.
            MachineId idObject = new MachineId(this.hostName, this.idPart, b64.Encode(secret), this.checksum);

            return idObject;
        }

        public MachineId AddSecret(string secret)
        {
            // The string is taken as already Base64-encoded; an empty string gives no secret.
            MachineId idObject = new MachineId(this.hostName, this.idPart, secret, this.checksum);
            return idObject;
        }

        public MachineId RemoveSecret()
        {
            // Keeps the checksum, so adding the same secret back later makes the id validate
            // again.
            MachineId idObject = new MachineId(this.hostName, this.idPart, null, this.checksum);
            return idObject;
        }

        public override string ToString()
        {
            StringBuilder returnValue;

            // The host is omitted when absent, but both colons around the secret are always
            // written, so the output splits back into the same three or four parts, e.g.
            // 'id::checksum' with no host and no secret.
            returnValue = new StringBuilder();
            if (this.hostName != null)
            {
                returnValue.Append(this.hostName);
                returnValue.Append(":");
            }
            returnValue.Append(this.idPart);
            returnValue.Append(":");
            if (this.secret != null)
            {
                returnValue.Append(this.secret);
            }
            returnValue.Append(":");
            returnValue.Append(this.checksum);
            return returnValue.ToString();
        }
        /* End of non static methods */

        private static MachineId thisMachine = null;
    }
}
