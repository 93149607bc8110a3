// Stand-in for the card behind the minidriver: a card image file (JSON) found by reader name,
// <MINIDRIVER_CARDS>/<reader>.json, usually a symlink to the image in the work folder.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MinidriverInteropLib
{
    /// <summary>
    /// A card image: loaded by reader name, changed as JSON, saved back in one rename.
    /// </summary>
    public class CardImage
    {
        public string FilePath;
        public JObject Data;

        public static string CardsDir()
        {
            string dir = Environment.GetEnvironmentVariable("MINIDRIVER_CARDS");
            return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "minidriver-cards") : dir;
        }

        /// <summary>Loads the image of the card in the reader; throws when there is none.</summary>
        public static CardImage Load(string reader)
        {
            string path = Path.Combine(CardsDir(), reader + ".json");
            if (!File.Exists(path))
            {
                throw new Exception("No card in reader " + reader);
            }
            return new CardImage { FilePath = path, Data = JObject.Parse(File.ReadAllText(path)) };
        }

        public JToken FindContainer(Func<JToken, bool> match)
        {
            return this.Data["containers"].FirstOrDefault(match);
        }

        /// <summary>Writes a temp file beside the symlink's target and renames it over the target.</summary>
        public void Save()
        {
            string target = RealPath(this.FilePath);
            string tmp = target + ".tmp";
            File.WriteAllText(tmp, this.Data.ToString(Formatting.Indented));
            File.Replace(tmp, target, null);
        }

        [DllImport("libc")]
        private static extern IntPtr realpath(string path, StringBuilder resolved);

        private static string RealPath(string path)
        {
            try
            {
                StringBuilder resolved = new StringBuilder(4096);
                return realpath(path, resolved) != IntPtr.Zero ? resolved.ToString() : path;
            }
            catch (Exception)
            {
                // No libc (Windows): no symlinks to follow.
                return path;
            }
        }
    }
}
