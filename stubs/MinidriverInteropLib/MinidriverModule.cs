// Stand-in for the card minidriver's interop assembly (MinidriverInteropLib): the members the program
// calls, working on the card image of the reader (CardImage) instead of the card.
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace MinidriverInteropLib
{
    public enum USER_PIN_ID
    {
        PIN_ID_USER = 1,
        PIN_ID_ROLE_3 = 3,
        PIN_ID_ROLE_4 = 4
    }

    public enum RSA_KEY_TYPE
    {
        AT_KEYEXC = 1,
        AT_KEYSIG = 2
    }

    /// <summary>
    /// Opens the card in a reader. Methods return 0 on success, otherwise an SCARD error code
    /// with its text in the ref string.
    /// </summary>
    public class MinidriverModule : IDisposable
    {
        private const int InvalidParameter = unchecked((int)0x80100004);
        private const int FileNotFound = unchecked((int)0x80100024);
        private const int WrongPin = unchecked((int)0x8010006B);
        private const int PinBlocked = unchecked((int)0x8010006C);

        // Image key of each PIN, by role number.
        private static readonly string[] PinNames = { null, "user", null, "role3", "puk" };

        private readonly string reader;

        public MinidriverModule(string dll, string reader, ref string atr, ref string serial, bool b)
        {
            this.reader = reader;
            CardImage img = CardImage.Load(reader);
            atr = ((string)img.Data["atr"]).ToUpperInvariant();
            serial = (string)img.Data["serial"];
        }

        public MinidriverModule(string dll, string reader, bool b)
        {
            this.reader = reader;
            CardImage.Load(reader);
        }

        public void Dispose()
        {
        }

        public int ReadCardFile(string pin, string dir, string file, ref byte[] data, ref string error)
        {
            JToken content = CardImage.Load(this.reader).Data["files"][FileKey(dir, file)];
            if (content == null)
            {
                error = "File not found: " + FileKey(dir, file);
                return FileNotFound;
            }
            data = Convert.FromBase64String((string)content);
            return 0;
        }

        public int WriteCardFile(string pin, string dir, string file, byte[] data, ref string error)
        {
            CardImage img;
            int result = this.OpenWithUserPin(pin, out img, ref error);
            if (result == 0)
            {
                img.Data["files"][FileKey(dir, file)] = Convert.ToBase64String(data);
                img.Save();
            }
            return result;
        }

        /// <summary>On a wrong or blocked PIN, error gets the tries left ("0" when blocked).</summary>
        public int VerifyRolePIN(int role, string pin, ref string error)
        {
            int left;
            int result = CheckPin(CardImage.Load(this.reader), role, pin, out left);
            if (result != 0)
            {
                error = left.ToString();
            }
            return result;
        }

        /// <summary>Mode 2 changes targetRole's PIN, mode 1 unblocks it (authRole is the PUK).</summary>
        public int ChangeRolePinByRoleEx(USER_PIN_ID authRole, byte[] authPin, int mode, USER_PIN_ID targetRole, byte[] newPin, ref int retriesLeft, ref string error)
        {
            if (mode != 1 && mode != 2)
            {
                error = "Unsupported mode " + mode;
                return InvalidParameter;
            }
            CardImage img = CardImage.Load(this.reader);
            int result = CheckPin(img, (int)authRole, Encoding.ASCII.GetString(authPin), out retriesLeft);
            if (result != 0)
            {
                error = PinError(retriesLeft);
                return result;
            }
            JToken target = img.Data["pins"][PinNames[(int)targetRole]];
            target["value"] = Encoding.ASCII.GetString(newPin);
            if (mode == 1)
            {
                target["tries"] = target["max"];
            }
            img.Save();
            return 0;
        }

        public int GenerateRSAKeyPair(int index, string containerName, int bits, RSA_KEY_TYPE type, bool b, string pin, string pin2, int totalContainers, ref string error)
        {
            CardImage img;
            int result = this.OpenContainer(index, totalContainers, pin, out img, ref error);
            if (result != 0)
            {
                return result;
            }
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), bits, 100));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            byte[] pkcs8 = PrivateKeyInfoFactory.CreatePrivateKeyInfo(pair.Private).GetDerEncoded();
            RemoveContainer(img, index);
            ((JArray)img.Data["containers"]).Add(new JObject
            {
                { "index", index },
                { "name", containerName },
                { "keySpec", type.ToString() },
                { "key", Convert.ToBase64String(pkcs8) }
            });
            img.Save();
            return 0;
        }

        public int SetDefaultAndValidContainerEx(int index, string pin, int totalContainers, ref string error)
        {
            CardImage img;
            int result = this.OpenContainer(index, totalContainers, pin, out img, ref error);
            if (result != 0)
            {
                return result;
            }
            if (img.FindContainer(c => (int)c["index"] == index) == null)
            {
                error = "No key in container " + index;
                return FileNotFound;
            }
            img.Data["defaultContainer"] = index;
            img.Save();
            return 0;
        }

        /// <summary>Removes the container's keys and the named certificate files under "mscp".</summary>
        public int DeleteContainer(int index, string signCertFile, string cryptCertFile, string pin, int totalContainers, ref string error)
        {
            CardImage img;
            int result = this.OpenContainer(index, totalContainers, pin, out img, ref error);
            if (result != 0)
            {
                return result;
            }
            RemoveContainer(img, index);
            JObject files = (JObject)img.Data["files"];
            foreach (string file in new[] { signCertFile, cryptCertFile })
            {
                if (file != null)
                {
                    files.Remove(FileKey("mscp", file));
                }
            }
            img.Save();
            return 0;
        }

        private static string FileKey(string dir, string file)
        {
            return string.IsNullOrEmpty(dir) ? file : dir + "/" + file;
        }

        private static string PinError(int left)
        {
            return left > 0 ? "Wrong PIN, " + left + " tries left" : "PIN blocked";
        }

        private static void RemoveContainer(CardImage img, int index)
        {
            JToken old = img.FindContainer(c => (int)c["index"] == index);
            if (old != null)
            {
                old.Remove();
            }
        }

        /// <summary>
        /// A blocked PIN refuses; the right one restores its tries, a wrong one takes a try.
        /// </summary>
        private static int CheckPin(CardImage img, int role, string pin, out int left)
        {
            JToken p = img.Data["pins"][PinNames[role]];
            left = (int)p["tries"];
            if (left <= 0)
            {
                return PinBlocked;
            }
            bool ok = pin == (string)p["value"];
            left = ok ? (int)p["max"] : left - 1;
            p["tries"] = left;
            img.Save();
            return ok ? 0 : (left > 0 ? WrongPin : PinBlocked);
        }

        private int OpenWithUserPin(string pin, out CardImage img, ref string error)
        {
            img = CardImage.Load(this.reader);
            int left;
            int result = CheckPin(img, 1, pin, out left);
            if (result != 0)
            {
                error = PinError(left);
            }
            return result;
        }

        private int OpenContainer(int index, int totalContainers, string pin, out CardImage img, ref string error)
        {
            if (index < 0 || index >= totalContainers)
            {
                img = null;
                error = "Container index " + index + " out of 0.." + (totalContainers - 1);
                return InvalidParameter;
            }
            return this.OpenWithUserPin(pin, out img, ref error);
        }
    }
}
