/*
 * Checks the main screens of the card manager through the App harness: the reader list and
 * language switch at start, and the environment screen when the framework release value or the
 * minidriver version check fails. It also covers the PIN-change and unlock validation states, the
 * show-PIN button and the diagnostic log. Most tests wait for state 09, which reports that no
 * device is connected, before acting. States are two-digit strings, and typing in the PIN boxes
 * steps through consecutive states counted from the first. Two tests change inputs before start:
 * one removes a registry value, and one overrides card data through the App constructor callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRABEZO.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void StartListsTheReadersAndShowsNoDeviceInSerbianThenEnglish()
        {
            using (var app = new App())
            {
                app.WaitState("09");
                Assert.Contains("Virtual PCD 00 00", (System.Collections.Generic.List<string>)app["Readers"]);
                Assert.Contains("Virtual PCD 00 01", (System.Collections.Generic.List<string>)app["Readers"]);
                Assert.Equal("QSCD Manager 1.0", Ui.Run(() => app.Form.Text));
                Assert.Equal("Уређај није повезан.", app.Text("lblNOkPoruka"));
                Assert.True(app.Shown("btnResetuj"));

                // Changing the selected value retranslates the visible texts at once, so the
                // English assertions follow with no wait.
                Ui.Run(() => ((ComboBox)app.Ctl("cmbJezici")).SelectedValue = "ENG");
                Assert.Equal("No device is connected.", app.Text("lblNOkPoruka"));
                Assert.Equal("Reset", app.Text("btnResetuj"));
            }
        }

        [Fact]
        public void WithoutTheDotNetReleaseValueTheEnvironmentScreenShows()
        {
            // One handle deletes and restores the value, so no stale copy of the key is written back later.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", true))
            {
                // The old value is kept so the finally block can put it back even if the app or an
                // assertion fails.
                object release = k.GetValue("Release");
                k.DeleteValue("Release");
                k.Flush();
                try
                {
                    using (var app = new App())
                    {
                        // With Release missing, the app stops at state 25 instead of 09, and the
                        // reset button is hidden.
                        app.WaitState("25");
                        Assert.StartsWith("За рад апликације потребни су .NET Framework 4.5", app.Text("lblNOkPoruka"));
                        Assert.False(app.Shown("btnResetuj"));
                    }
                }
                finally
                {
                    k.SetValue("Release", release);
                    k.Flush();
                }
            }
        }

        [Fact]
        public void AMinidriverOlderThanTheCardDataNeedsShowsTheEnvironmentScreen()
        {
            using (var app = new App(a => ((JObject)a["jCardData"])["MinidriverVersion"] = "8.0.0.1"))
            {
                app.WaitState("25");
            }
        }

        [Fact]
        public void AnOlderMinidriverVersionWithAPartAbove255PassesTheCheck()
        {
            // 7.4000 is older than the installed 8.0.0.0.
            using (var app = new App(a => ((JObject)a["jCardData"])["MinidriverVersion"] = "7.4000.0.0"))
            {
                // Reaching 09 shows that a part above 255 does not break the comparison, since 7
                // against 8 decides it.
                app.WaitState("09");
            }
        }

        /// <summary>
        /// first is the state the button opens, 11 for changing the PIN and 18 for unlocking, and
        /// each step below must land a fixed offset from it, formatted with two digits.
        /// </summary>
        [Theory]
        [InlineData("btnPromeniPIN_Click", 11)]
        [InlineData("btnOtkljucajUredjaj_Click", 18)]
        public void TypingThePinsWalksTheValidationStates(string opens, int first)
        {
            using (var app = new App())
            {
                app.WaitState("09");
                app.Call(opens, null, EventArgs.Empty);
                Assert.Equal(first.ToString("00"), (string)app["State"]);
                Assert.False(Ui.Run(() => app.Ctl("btnPotvrdi").Enabled));

                // A new PIN entered while the current PIN is still empty gives first+1 and a
                // non-empty PIN/PUK error.
                app.Type("tbNoviPin", "11111111", false);
                Assert.Equal((first + 1).ToString("00"), (string)app["State"]);
                Assert.NotEqual("", app.Text("lblErrorPINPUK"));

                // With a current PIN given, 11111111 is long enough but has one distinct
                // character, so the rule text appears at first+2.
                app.Type("tbTrenutniPin", "1234");
                app.Type("tbNoviPin", "11111111");
                Assert.Equal((first + 2).ToString("00"), (string)app["State"]);
                Assert.Equal("Најмање 8 знакова, бар 3 различита.", app.Text("lblErrorNewPIN"));

                // A valid new PIN with a different confirmation clears the rule text but stays at
                // first+3 with confirm disabled.
                app.Type("tbNoviPin", "12345678");
                app.Type("tbPotvrdaPin", "12345670");
                Assert.Equal((first + 3).ToString("00"), (string)app["State"]);
                Assert.Equal("", app.Text("lblErrorNewPIN"));
                Assert.False(Ui.Run(() => app.Ctl("btnPotvrdi").Enabled));

                // A matching confirmation reaches first+4 and enables confirm.
                app.Type("tbPotvrdaPin", "12345678");
                Assert.Equal((first + 4).ToString("00"), (string)app["State"]);
                Assert.True(Ui.Run(() => app.Ctl("btnPotvrdi").Enabled));

                // Back returns to 09 from either flow.
                app.Click("btnNazad");
                app.WaitState("09");
            }
        }

        [Fact]
        public void TheEyeButtonShowsTheTypedPinWhileItIsHeld()
        {
            using (var app = new App())
            {
                app.WaitState("09");
                app.Call("btnPromeniPIN_Click", null, EventArgs.Empty);
                Control eye = app.Ctl("btnShowNoviPin");
                // OnMouseDown and OnMouseUp are protected, so reflection raises them directly with
                // a left click at 5,5 to press and release the eye button.
                var args = new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) };
                const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                Ui.Run(() => typeof(Control).GetMethod("OnMouseDown", flags).Invoke(eye, args));
                // While the button is held, PasswordChar is '\0' and the digits are visible;
                // releasing it restores '*'.
                Assert.Equal('\0', Ui.Run(() => ((TextBox)app.Ctl("tbNoviPin")).PasswordChar));
                Ui.Run(() => typeof(Control).GetMethod("OnMouseUp", flags).Invoke(eye, args));
                Assert.Equal('*', Ui.Run(() => ((TextBox)app.Ctl("tbNoviPin")).PasswordChar));
            }
        }

        [Fact]
        public void StateChangesGoToTheDiagnosticLogWhenTheConfigEnablesIt()
        {
            // The expected path is fixed before the app starts, from today's date in yyyy-MM-dd
            // form.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GARSAZA",
                "qscdman_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            using (var app = new App())
            {
                app.WaitState("09");
                app.Call("btnPromeniPIN_Click", null, EventArgs.Empty);
            }
            // The log is read after the app is disposed, and one line must end with the 09->11
            // change caused by opening the PIN-change screen.
            Assert.Contains(File.ReadAllLines(log), l => l.EndsWith("[STATE] 09->11"));
        }
    }
}
