using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRABEZO.Tests
{
    /// <summary>
    /// One UI thread with a message loop for all tests; the program's forms live on it.
    /// </summary>
    public static class Ui
    {
        private static readonly Control marshal = Start();

        private static Control Start()
        {
            Control c = null;
            var ready = new ManualResetEvent(false);
            var t = new Thread(() =>
            {
                c = new Control();
                c.CreateControl();
                ready.Set();
                Application.Run();
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            ready.WaitOne();
            return c;
        }

        public static T Run<T>(Func<T> f)
        {
            return (T)marshal.Invoke(f);
        }

        public static void Run(Action a)
        {
            marshal.Invoke(a);
        }
    }

    /// <summary>
    /// The program's main window, shown as the program shows it, with its private members reached by name.
    /// </summary>
    public sealed class App : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        public readonly WQSCDMAN Form;

        public App(Action<App> beforeShow = null, bool show = true)
        {
            Form = Ui.Run(() => new WQSCDMAN());
            if (beforeShow != null)
            {
                beforeShow(this);
            }
            if (show)
            {
                Ui.Run(() => Form.Show());
            }
        }

        public object this[string field]
        {
            get { return typeof(WQSCDMAN).GetField(field, Any).GetValue(Form); }
            set { typeof(WQSCDMAN).GetField(field, Any).SetValue(Form, value); }
        }

        public object Call(string method, params object[] args)
        {
            return Ui.Run(() => typeof(WQSCDMAN).GetMethod(method, Any).Invoke(Form, args));
        }

        public Control Ctl(string name)
        {
            return Form.Controls.Find(name, true)[0];
        }

        public string Text(string name)
        {
            return Ui.Run(() => Ctl(name).Text);
        }

        public bool Shown(string name)
        {
            return Ui.Run(() => Ctl(name).Visible);
        }

        /// <summary>Types into a text box and, unless told otherwise, leaves it, as a user does.</summary>
        public void Type(string box, string text, bool leave = true)
        {
            Ui.Run(() =>
            {
                Ctl(box).Text = text;
                if (leave)
                {
                    typeof(Control).GetMethod("OnLeave", Any).Invoke(Ctl(box), new object[] { EventArgs.Empty });
                }
            });
        }

        public void Click(string button)
        {
            Ui.Run(() => ((Button)Ctl(button)).PerformClick());
        }

        /// <summary>Waits until the worker has settled on the state and the state's panel is in front.</summary>
        public void WaitState(string state, int ms = 20000)
        {
            var sw = Stopwatch.StartNew();
            int calm = 0;
            while (sw.ElapsedMilliseconds < ms)
            {
                // State 25 starts no worker, so its first update stays pending.
                bool settled = (string)this["State"] == state && (state == "25" || !(bool)this["NeedToUpdate"]) && !(bool)this["WorkInProgress"]
                    && Ui.Run(() => InFront(state));
                calm = settled ? calm + 1 : 0;
                if (calm == 5)
                {
                    return;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("state " + this["State"] + ", expected " + state);
        }

        /// <summary>Whether the panel that the state names is the one in front.</summary>
        private bool InFront(string state)
        {
            JToken d = ((JArray)this["jStatesTransitions"]).First(x => (string)x["stateName"] == state);
            Control panel = Ctl((string)d["activePanel"]);
            return panel.Parent.Controls.GetChildIndex(panel) == 0;
        }

        /// <summary>Waits for a condition read on the UI thread.</summary>
        public void WaitFor(Func<bool> ok, int ms = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (!Ui.Run(ok))
            {
                if (sw.ElapsedMilliseconds > ms)
                {
                    throw new TimeoutException("condition not met in state " + this["State"]);
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Ends the worker and its last pass, then hides the window and runs its closing handler (the process
        /// would end here). The window is not destroyed: Mono's X11 driver stumbles over destroyed windows of
        /// earlier forms while it creates new ones.
        /// </summary>
        public void Dispose()
        {
            var worker = (System.ComponentModel.BackgroundWorker)this["bkgW"];
            this["bkgW"] = null;
            // A pass that the worker has just handed on raises WorkInProgress on its own task.
            Thread.Sleep(1000);
            var sw = Stopwatch.StartNew();
            while ((worker.IsBusy || (bool)this["WorkInProgress"]) && sw.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(100);
            }
            Ui.Run(() => Form.Hide());
            Call("WQSCDMAN_FormClosed", null, null);
        }
    }

    /// <summary>
    /// A copy of a test card's image (stubs/card/mkcards.py), inserted in a virtual reader by the card stand-in.
    /// </summary>
    public sealed class Card : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string Work = Environment.GetEnvironmentVariable("BRABEZO_WORK") ?? "/tmp/brabezo";
        public readonly string Image;
        private Process vcard;

        public Card(string id, int slot = 0, Action<JObject> edit = null)
        {
            Directory.CreateDirectory(Path.Combine(Work, "test"));
            Image = Path.Combine(Work, "test", id + "-" + slot + ".json");
            JObject img = JObject.Parse(File.ReadAllText(Path.Combine(Work, "cards", id + ".json")));
            // The made cards' PINs, whatever a manual run has done to the originals.
            img["pins"] = JObject.Parse("{'user':{'value':'1234','tries':5,'max':5},'role3':{'value':'1234','tries':5,'max':5},'puk':{'value':'12345678','tries':3,'max':3}}");
            if (edit != null)
            {
                edit(img);
            }
            File.WriteAllText(Image, img.ToString());
            vcard = Process.Start(new ProcessStartInfo("python3", "stubs/card/vcard.py \"" + Image + "\" " + slot)
            {
                WorkingDirectory = Root,
                UseShellExecute = false
            });
        }

        public JObject Read()
        {
            return JObject.Parse(File.ReadAllText(Image));
        }

        public static string Sh(string cmd, string args)
        {
            var p = Process.Start(new ProcessStartInfo(cmd, args) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true });
            string o = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return o.Trim();
        }

        /// <summary>Removes the card: the stand-in unlinks it on SIGTERM.</summary>
        public void Dispose()
        {
            if (vcard != null)
            {
                Sh("kill", "-TERM " + vcard.Id);
                vcard.WaitForExit(5000);
                vcard = null;
            }
        }

        private static string FindRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(d, "stubs")))
            {
                d = Path.GetDirectoryName(d.TrimEnd('/'));
            }
            return d;
        }
    }
}
