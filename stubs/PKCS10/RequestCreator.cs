// Stand-in for the PKCS10 assembly's RequestCreator: builds a PKCS#10 request with BouncyCastle,
// signed with the named key container of the card image (MinidriverInteropLib.CardImage).
using System;
using System.Collections;
using System.Text;
using MinidriverInteropLib;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace PKCS10
{
    public class RequestCreator
    {
        public enum keySpec
        {
            ExchangeKeyType,
            SignatureKeyType
        }

        public enum keyLength
        {
            kl_1024,
            kl_2048,
            kl_4096
        }

        /// <summary>
        /// Returns the base64 DER request, or null with errStr set. PhoneNumber, the cert type strings
        /// and OIDIstecaString are not used.
        /// </summary>
        public static string createQCAPKCS10request(bool isRequestForSmartCard, string keyContainerName, string keyContainerPassword,
            string sSubject, string deviceName, string providerName, keySpec keySpec, keyLength selKeyLength, string replaceSubstring,
            string SmartCardLogonOid, string PhoneNumber, string CertTypeReviveString, string CertTypeIdentityString,
            string BusinessCertTypeReviveString, string userEmail, string OIDIstecaString, ref string errStr)
        {
            try
            {
                var container = CardImage.Load(deviceName).FindContainer(c => (string)c["name"] == keyContainerName);
                if (container == null)
                {
                    throw new Exception("Key container not found: " + keyContainerName);
                }
                var key = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String((string)container["key"]));

                X509ExtensionsGenerator extensions = new X509ExtensionsGenerator();
                if (replaceSubstring != null)
                {
                    extensions.AddExtension(X509Extensions.KeyUsage, true, Convert.FromBase64String(replaceSubstring));
                }
                if (SmartCardLogonOid != null)
                {
                    extensions.AddExtension(X509Extensions.ExtendedKeyUsage, false, Convert.FromBase64String(SmartCardLogonOid));
                }
                if (!string.IsNullOrEmpty(userEmail))
                {
                    extensions.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.Rfc822Name, userEmail)));
                }
                Asn1Set attributes = new DerSet();
                if (!extensions.IsEmpty)
                {
                    attributes = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate())));
                }

                Pkcs10CertificationRequest request = new Pkcs10CertificationRequest(new Asn1SignatureFactory("SHA256WITHRSA", key),
                    ParseSubject(sSubject), new RsaKeyParameters(false, key.Modulus, key.PublicExponent), attributes);
                return Convert.ToBase64String(request.GetEncoded());
            }
            catch (Exception ex)
            {
                errStr = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Parses a subject as X500DistinguishedName.Name prints it (last RDN first, .NET attribute
        /// names, "quoted" values) into a name in certificate order.
        /// </summary>
        private static X509Name ParseSubject(string subject)
        {
            ArrayList oids = new ArrayList();
            ArrayList values = new ArrayList();
            StringBuilder part = new StringBuilder();
            bool quoted = false;
            foreach (char ch in subject + ",")
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                }
                if (ch != ',' || quoted)
                {
                    part.Append(ch);
                    continue;
                }
                string text = part.ToString();
                part.Clear();
                int eq = text.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string name = text.Substring(0, eq).Trim().ToUpperInvariant();
                string value = text.Substring(eq + 1).Trim();
                if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
                {
                    value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
                }
                oids.Insert(0, NameOid(name));
                values.Insert(0, value);
            }
            return new X509Name(oids, values);
        }

        private static DerObjectIdentifier NameOid(string name)
        {
            switch (name)
            {
                case "G": return X509Name.GivenName;
                case "SN": return X509Name.Surname;
                case "S": return X509Name.ST;
                case "T": return X509Name.T;
                case "E": return X509Name.EmailAddress;
            }
            if (char.IsDigit(name[0]))
            {
                return new DerObjectIdentifier(name);
            }
            DerObjectIdentifier oid = (DerObjectIdentifier)X509Name.DefaultLookup[name.ToLowerInvariant()];
            if (oid == null)
            {
                throw new Exception("Unknown subject attribute: " + name);
            }
            return oid;
        }
    }
}
