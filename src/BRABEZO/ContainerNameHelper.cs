using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BRABEZO
{
    public static class ContainerNameHelper
    {
        public const int IDX_CERT  = 0;
        public const int IDX_CRYPT = 1;

        public class ContainerGroup
        {
            public string Prefix;                  // trenutni prefix (CERT za novi regular; CERTN za novi digital-sign)
            public string EncryptionPrefix;        // "CRYPT" ili "CRYPTN"
            public string SignContainer;           // Prefix + serijski broj
            public string CryptContainer;          // EncryptionPrefix + serijski broj
            public int SignContainerIndex;         // 0 ako Prefix == "CERT", inače broj kontejnera - 1
            public int CryptContainerIndex;        // 1 normalno, broj kontejnera - 2 za digital-sign
            public string OldSignContainer;        // suprotni Prefix + serijski broj (nestaje)
            public string OldCryptContainer;       // suprotni EncryptionPrefix + serijski broj (nestaje)
            public int OldSignContainerIndex;      // 0 ako je suprotni Prefix == "CERT", inače totalContainers - 1
            public int OldCryptContainerIndex;     // 1 normalno, totalContainers - 2 za digital-sign
        }

        /// <summary>
        /// Razrešava kontejnere za novi sertifikat na osnovu:
        ///   - thumbprint starog sertifikata (da se pročita naziv starog kontejnera iz UserStore-a)
        ///   - serijske kartice (suffix naziva kontejnera)
        ///   - ukupnog broja kontejnera kartice
        /// </summary>
        public static ContainerGroup ResolveNewGroup(string oldCertThumbprint, string serialNumberKartice, int totalContainers)
        {
            X509Certificate2 cert = LoadFromUserStore(oldCertThumbprint);
            if (cert == null)
                throw new Exception("Stari sertifikat nije pronadjen u UserStore-u (thumbprint=" + oldCertThumbprint + ").");

            string oldContainerName = ExtractKeyContainerName(cert);
            if (string.IsNullOrEmpty(oldContainerName))
                throw new Exception("Ne mogu da procitam naziv kontejnera privatnog kljuca starog sertifikata.");

            string newPrefix, newEncPrefix, oldPrefix, oldEncPrefix;
            int newSignIdx, newCryptIdx, oldSignIdx, oldCryptIdx;
            if (oldContainerName.StartsWith("CERTN", StringComparison.OrdinalIgnoreCase))
            {
                // digital-sign sertifikat: signing=CERTN, encryption=CRYPTN, na poslednjem i predposlednjem prostoru.
                newPrefix = "CERT"; newEncPrefix = "CRYPT";
                newSignIdx = IDX_CERT;  newCryptIdx = IDX_CRYPT;
                oldPrefix = "CERTN"; oldEncPrefix = "CRYPTN";
                oldSignIdx = totalContainers - 1; oldCryptIdx = totalContainers - 2;
            }
            else if (oldContainerName.StartsWith("CERT", StringComparison.OrdinalIgnoreCase))
            {
                // regular sertifikat: signing=CERT, encryption=CRYPT, na prvom i drugom prostoru.
                newPrefix = "CERTN"; newEncPrefix = "CRYPTN";
                newSignIdx = totalContainers - 1; newCryptIdx = totalContainers - 2;
                oldPrefix = "CERT"; oldEncPrefix = "CRYPT";
                oldSignIdx = IDX_CERT; oldCryptIdx = IDX_CRYPT;
            }
            else
            {
                throw new Exception("Neocekivan naziv kontejnera starog sertifikata: " + oldContainerName);
            }

            return new ContainerGroup
            {
                Prefix = newPrefix,
                EncryptionPrefix = newEncPrefix,
                SignContainer = newPrefix + serialNumberKartice,
                CryptContainer = newEncPrefix + serialNumberKartice,
                SignContainerIndex = newSignIdx,
                CryptContainerIndex = newCryptIdx,
                OldSignContainer = oldPrefix + serialNumberKartice,
                OldCryptContainer = oldEncPrefix + serialNumberKartice,
                OldSignContainerIndex = oldSignIdx,
                OldCryptContainerIndex = oldCryptIdx,
            };
        }

        /// <summary>Učitava sertifikat iz UserStore-a (CurrentUser, My) na osnovu thumbprint-a.</summary>
        public static X509Certificate2 LoadFromUserStore(string thumbprint)
        {
            if (string.IsNullOrEmpty(thumbprint)) return null;
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                return found.Count > 0 ? found[0] : null;
            }
        }

        // Čita naziv kontejnera privatnog ključa sertifikata (CERT* ili CERTN*).
        private static string ExtractKeyContainerName(X509Certificate2 cert)
        {
            try
            {
                using (RSA rsa = cert.GetRSAPrivateKey())
                {
                    RSACng cng = rsa as RSACng;
                    if (cng != null)
                        return cng.Key.KeyName;
                    RSACryptoServiceProvider csp = rsa as RSACryptoServiceProvider;
                    if (csp != null)
                        return csp.CspKeyContainerInfo.KeyContainerName;
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
