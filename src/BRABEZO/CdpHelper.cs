using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;

namespace BRABEZO
{
    public static class CdpHelper
    {
        // OID Cert Distribution Points extension-a (2.5.29.31).
        private const string CdpOid = "2.5.29.31";
        private static readonly Regex UrlRegex = new Regex(@"https?://[^\s,)\]]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Čita CDP URL iz serta i vraća host. Vraća null
        /// ako CDP extension ne postoji ili URL ne može da se izdvoji.
        /// </summary>
        public static string ExtractHostFromCdp(X509Certificate2 cert)
        {
            if (cert == null) return null;

            X509Extension cdpExt = cert.Extensions.Cast<X509Extension>()
                .FirstOrDefault(e => e.Oid != null && e.Oid.Value == CdpOid);
            if (cdpExt == null) return null;

            string formatted = cdpExt.Format(true);
            if (string.IsNullOrEmpty(formatted)) return null;

            Match m = UrlRegex.Match(formatted);
            // Mono formats this extension as hex only; the URI's IA5String stands in the raw bytes.
            if (!m.Success) m = UrlRegex.Match(System.Text.Encoding.ASCII.GetString(cdpExt.RawData));
            if (!m.Success) return null;

            try
            {
                Uri u = new Uri(m.Value.TrimEnd('.', ',', ';'));
                return u.Host;
            }
            catch
            {
                return null;
            }
        }
    }
}
