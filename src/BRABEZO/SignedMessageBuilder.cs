/*
 * Signs the text "CN=<cn>, SNCer=<serial>, <UTC time>" with the given certificate as a CMS signed
 * message and returns it base64-encoded. Returns null if signing throws CryptographicException.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace BRABEZO
{
    public static class SignedMessageBuilder
    {
        /// <summary>
        /// Captures the text after the first CN= up to the next comma.
        /// </summary>
        private static readonly Regex CnRegex = new Regex("CN=(?<cn>[^,]+)", RegexOptions.IgnoreCase);

        public static string BuildSignedMessage(X509Certificate2 oldCert)
        {
            if (oldCert == null)
            {
                throw new ArgumentNullException("oldCert");
            }

            string cn = ExtractCN(oldCert.SubjectName.Name);
            string serial = oldCert.SerialNumber;
            // The "o" format gives an ISO 8601 round-trip timestamp.
            string timestamp = DateTime.UtcNow.ToString("o");
            string plainText = "CN=" + cn + ", SNCer=" + serial + ", " + timestamp;

            ContentInfo content = new ContentInfo(Encoding.UTF8.GetBytes(plainText));
            // false makes the message attached, so the plain text is embedded in it.
            SignedCms cms = new SignedCms(content, false);
            CmsSigner signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, oldCert);
            // Only the signer's own certificate is embedded, not its chain.
            signer.IncludeOption = X509IncludeOption.EndCertOnly;

            try
            {
                cms.ComputeSignature(signer);
            }
            catch (CryptographicException)
            {
                return null;
            }

            byte[] encoded = cms.Encode();
            return Convert.ToBase64String(encoded);
        }

        private static string ExtractCN(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return "";
            }

            Match m = CnRegex.Match(subject);
            if (!m.Success)
            {
                return "";
            }

            return m.Groups["cn"].Value.Trim();
        }
    }
}
