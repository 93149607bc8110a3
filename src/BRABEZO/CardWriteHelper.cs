using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace BRABEZO
{
    /// <summary>
    /// Builds the byte layout and file names used for certificate files on the card.
    /// </summary>
    public static class CardWriteHelper
    {
        /// <summary>
        /// Kompresira certifikat (ASN.1 Certificate struktura)
        /// u format koji se upisuje u fajlove ksc<n> i kxc<n>.
        ///
        /// Format:
        ///   Bajt 0: 0x01  (format verzija 1 - DEFLATE)
        ///   Bajt 1: 0x00  (reserved)
        ///   Bajt 2: x &amp; 0xFF  (uncompressed length, low byte)
        ///   Bajt 3: x &gt;&gt; 8   (uncompressed length, high byte)
        ///   Bajt 4+: DEFLATE stream
        /// </summary>
        public static byte[] CompressCertificate(byte[] certBytes)
        {
            byte[] header = new byte[4];
            header[0] = 0x01;
            header[1] = 0x00;
            // The length is little-endian. Example: 1300 bytes gives byte 2 = 0x14 and byte 3 =
            // 0x05, since 1300 = 5 * 256 + 20.
            header[2] = (byte)(certBytes.Length % 256);
            header[3] = (byte)(certBytes.Length / 256);

            Deflater deflater = new Deflater();
            deflater.SetInput(certBytes);
            deflater.Finish();

            // This is only a scratch buffer. The loop drains the deflater in pieces, so its size
            // does not limit the output.
            byte[] compressed = new byte[certBytes.Length + 64];
            using (MemoryStream output = new MemoryStream())
            {
                output.Write(header, 0, 4);
                // Finish() was called, so the loop ends once all compressed data has been written.
                while (!deflater.IsFinished)
                {
                    int count = deflater.Deflate(compressed);
                    if (count > 0)
                    {
                        output.Write(compressed, 0, count);
                    }
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Vraća ime fajla na kartici za SIGN cert za dati indeks kontejnera
        /// (ksc + dvocifreni heksadecimalni indeks).
        /// </summary>
        public static string GetSignCertFileName(int signContainerIndex)
        {
            // x2 gives lowercase hex with at least two digits, so index 10 gives "ksc0a".
            return "ksc" + signContainerIndex.ToString("x2");
        }

        /// <summary>
        /// Same naming as the sign file, with the kxc prefix.
        /// </summary>
        public static string GetCryptCertFileName(int cryptContainerIndex)
        {
            return "kxc" + cryptContainerIndex.ToString("x2");
        }
    }
}
