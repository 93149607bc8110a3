/*
 * Starts the Windows Forms application on the WQSCDMAN form after hooking assembly resolution, so
 * that the libraries it references are supplied from resources embedded in the executing assembly.
 * Requested names are matched by prefix. ICSharpCode is loaded straight from bytes in memory.
 * MinidriverInteropLib, PKCS10 and Interop.CERTENROLLLib are written into a GARSAZA folder under
 * the user's roaming application data and loaded from that path, with chaindes.dll written next to
 * MinidriverInteropLib. Any other name gets null, which tells the runtime this handler did not
 * resolve it.
 */
using System;
using System.Windows.Forms;

namespace BRABEZO
{
    static class Program
    {

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for COM-based features such as dialogs
        /// and the clipboard.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created; false selects GDI-based TextRenderer drawing.
            Application.SetCompatibleTextRenderingDefault(false);
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Registered before Application.Run so it is in place by the time the form first
            // touches these types; the event is raised only after normal probing fails.
            currentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            Application.Run(new WQSCDMAN());
        }
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            System.Reflection.Assembly DLL = null;
            // args.Name is the full display name, for example "ICSharpCode.SharpZipLib,
            // Version=..., PublicKeyToken=...", so a match at index 0 accepts any version and any
            // ICSharpCode assembly.
            if (args.Name.IndexOf("ICSharpCode") == 0)
            {
                using (System.IO.Stream resFilestream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("BRABEZO.Resources.ICSharpCode.SharpZipLib.dll"))
                {
                    byte[] ba = new byte[resFilestream.Length];
                    resFilestream.Read(ba, 0, ba.Length);
                    // Loaded from a byte array, so this assembly has no file on disk.
                    DLL = System.Reflection.Assembly.Load(ba);
                }
                
            }
            else if (args.Name.IndexOf("MinidriverInteropLib") == 0)
            {

                using (System.IO.Stream resFilestream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("BRABEZO.Resources.MinidriverInteropLib.dll"))
                {
                    byte[] ba = new byte[resFilestream.Length];
                    resFilestream.Read(ba, 0, ba.Length);
                    if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA"))
                    {
                        System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA");
                    }
                    // If deleting fails, for example because another running instance holds the
                    // file, the error is swallowed and the existing copy is kept and loaded below.
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA\\MinidriverInteropLib.dll"))
                    {
                        try
                        {
                            System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA\\MinidriverInteropLib.dll");
                        }
                        catch { }
                    }
                    if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA\\MinidriverInteropLib.dll"))
                    {
                        System.IO.File.WriteAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA\\MinidriverInteropLib.dll", ba);
                        // chaindes.dll is refreshed only when MinidriverInteropLib was rewritten,
                        // and this code never loads it itself.
                        using (System.IO.Stream chaindesStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("BRABEZO.Resources.chaindes.dll"))
                        {
                            byte[] chaindesBytes = new byte[chaindesStream.Length];
                            chaindesStream.Read(chaindesBytes, 0, chaindesBytes.Length);
                            System.IO.File.WriteAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA\\chaindes.dll", chaindesBytes);
                        }
                    }
                    DLL = System.Reflection.Assembly.LoadFile(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA\\MinidriverInteropLib.dll");
                }
            }
            else if (args.Name.IndexOf("PKCS10") == 0)
            {
                DLL = ExtractAndLoad("BRABEZO.Resources.PKCS10.dll", "PKCS10.dll");
            }
            else if (args.Name.IndexOf("Interop.CERTENROLLLib") == 0)
            {
                DLL = ExtractAndLoad("BRABEZO.Resources.Interop.CERTENROLLLib.dll", "Interop.CERTENROLLLib.dll");
            }
            return DLL;
        }

        /// <summary>
        /// Writes the named resource to folder\fileName, replacing any copy it can delete, and
        /// loads the assembly from that path, returning null when the resource is absent.
        /// </summary>
        private static System.Reflection.Assembly ExtractAndLoad(string resourceName, string fileName)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GARSAZA";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            string filePath = folder + "\\" + fileName;
            using (System.IO.Stream resFilestream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // A missing resource name yields a null stream; returning null avoids an exception
                // inside the resolve handler.
                if (resFilestream == null)
                {
                    return null;
                }
                byte[] ba = new byte[resFilestream.Length];
                resFilestream.Read(ba, 0, ba.Length);
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        System.IO.File.Delete(filePath);
                    }
                    catch { }
                }
                if (!System.IO.File.Exists(filePath))
                {
                    System.IO.File.WriteAllBytes(filePath, ba);
                }
            }
            // Runs even when the delete failed and the write was skipped, so an older file left in
            // place is what gets loaded.
            return System.Reflection.Assembly.LoadFile(filePath);
        }

    }
}
