/*
 * Drives the program's main window through the App harness in two ways. Some tests fill private
 * fields and call a private method directly to check the state code or card type it works out.
 * Others insert virtual cards with Card, wait for the state the worker settles on, then check
 * labels or the card's JSON image. Every image gets the same PINs from Card (user and role3 1234
 * with 5 tries, PUK 12345678 with 3 tries). The expected tries, messages and stored values below
 * follow from those.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRABEZO.Tests
{
    public class CardTests
    {
        /// <summary>
        /// Reads the certificate from the same cards folder that Card copies images from. Expected
        /// owner, expiry and thumbprint therefore come from the card's own certificate, not from
        /// fixed text.
        /// </summary>
        private static X509Certificate2 Cert(string id)
        {
            return new X509Certificate2(Path.Combine(Card.Work, "cards", id + ".cer"));
        }

        /// <summary>
        /// Traced by row: a 930 SSCD gives 01 with PIN tries 5 or N/A and 02 with 0, and its PUK is
        /// left empty. A 940 QSCD with a 4096 key and PIN 5 gives 03, 04 or 05 for PUK 3, 1 or 0;
        /// with PIN 0 it gives 06 to 08. With a 2048 key and PIN 5 it gives 26 or 27, but PIN 0 and
        /// PUK 3 still give 06.
        /// </summary>
        [Theory]
        [InlineData("IDPrime 930 SSCD", "5", "", "2048", "01")]
        [InlineData("IDPrime 930 SSCD", "N/A", "", "2048", "01")]
        [InlineData("IDPrime 930 SSCD", "0", "", "2048", "02")]
        [InlineData("IDPrime 940 QSCD", "5", "3", "4096", "03")]
        [InlineData("IDPrime 940 QSCD", "5", "1", "4096", "04")]
        [InlineData("IDPrime 940 QSCD", "5", "0", "4096", "05")]
        [InlineData("IDPrime 940 QSCD", "0", "3", "4096", "06")]
        [InlineData("IDPrime 940 QSCD", "0", "1", "4096", "07")]
        [InlineData("IDPrime 940 QSCD", "0", "0", "4096", "08")]
        [InlineData("IDPrime 940 QSCD", "N/A", "3", "4096", "09")]
        [InlineData("IDPrime 940 QSCD", "5", "3", "2048", "26")]
        [InlineData("IDPrime 940 QSCD", "5", "1", "2048", "27")]
        [InlineData("IDPrime 940 QSCD", "0", "3", "2048", "06")]
        public void CalculateStateFollowsTheCardKindTriesAndKeySize(string name, string pin, string puk, string keySize, string state)
        {
            // The form is built but not shown, so the test sets the selection fields by hand and
            // calls CalculateState on the UI thread instead of inserting a card.
            using (var app = new App(show: false))
            {
                // Reader, serial, owner and type hold placeholders here; only the name, the two
                // tries counts and the key size change between rows.
                app["ActiveCards"] = 1;
                app["SelCardName"] = name;
                app["SelCardType"] = "t";
                app["SelReader"] = "r";
                app["SelSerialNumber"] = "s";
                app["SelOwner"] = "o";
                app["SelRemainPIN"] = pin;
                app["SelRemainPUK"] = puk;
                app["SelKeySize"] = keySize;
                app.Call("CalculateState");
                Assert.Equal(state, (string)app["State"]);
            }
        }

        /// <summary>
        /// The last row is the 940 ATR with its 94 byte changed to 99, which must give an empty
        /// type and the name N/A. The 830 row checks that the type string and the display name are
        /// looked up separately.
        /// </summary>
        [Theory]
        [InlineData("3B8A0180318065B0940112017891", "IDPrime 940", "IDPrime 940 QSCD")]
        [InlineData("3B0A80318065B08302120178", "IDPrime 830-revB", "IDPrime 830 SSCD")]
        [InlineData("3BFF9680318065B0930112017896", "IDPrime 930", "IDPrime 930 SSCD")]
        [InlineData("3B8A0180318065B0990112017891", "", "N/A")]
        public void CheckCardTypeMatchesTheAtrWholeOrFromTheSeventhCharacter(string atr, string type, string name)
        {
            using (var app = new App(show: false))
            {
                app["NewAtrCode"] = atr;
                app.Call("CheckCardType");
                Assert.Equal(type, (string)app["NewCardType"]);
                Assert.Equal(name, (string)app["NewCardName"]);
            }
        }

        [Fact]
        public void AfterResetInsertedCardsAreReadAndRemovingThemRefreshesTheScreen()
        {
            X509Certificate2 cert = Cert("qscd4096");
            using (var app = new App())
            {
                app.WaitState("09");
                // After the reset the screen must be back at 09 with no card present, before any
                // card is inserted.
                app.Click("btnResetuj");
                app.WaitState("09");
                // Slot 1 is why the selected reader ends in 01.
                using (new Card("qscd4096", 1))
                {
                    app.WaitState("03");
                    Assert.Equal("Virtual PCD 00 01", (string)app["SelReader"]);
                    Assert.Equal("IDPrime 940 QSCD", app.Text("lblTip"));
                    Assert.Equal(cert.GetNameInfo(X509NameType.SimpleName, false), app.Text("lblVlasnik"));
                    Assert.Equal(cert.NotAfter.ToString("dd.MM.yyyy"), app.Text("lblVdo"));
                    // 5 and 3 are the tries Card writes into every image, not values of this card
                    // file.
                    Assert.Equal("5", app.Text("lblBrPIN"));
                    Assert.Equal("3", app.Text("lblBrPUK"));
                    using (new Card("sscd", 0))
                    {
                        app.WaitState("10");
                    }
                    app.WaitState("03");
                }
                app.WaitState("09");
            }
        }

        [Fact]
        public void AnUpdatePassStaysInProgressUntilItHasShownItsState()
        {
            using (var app = new App())
            {
                app.WaitState("09");
                // With no card inserted, a pass must change 03 to 09, so the state shows whether
                // the pass has run.
                app["State"] = "03";
                // The pass waits to show its state while the UI thread is busy.
                app.Form.BeginInvoke((Action)(() =>
                {
                    app.Call("UpdateUIUponEvent");
                    Thread.Sleep(3000);
                }));
                var sw = Stopwatch.StartNew();
                // The wait is capped at 2.5 s, below the 3 s sleep. So the asserts run while the
                // UI thread is still blocked: the new state is set, yet WorkInProgress must still
                // be true.
                while ((string)app["State"] != "09" && sw.ElapsedMilliseconds < 2500)
                {
                    Thread.Sleep(20);
                }
                Assert.Equal("09", (string)app["State"]);
                Assert.True((bool)app["WorkInProgress"]);
                // Lets the pass finish once the UI thread is free, so that Dispose does not meet a
                // pass still running.
                app.WaitState("09");
            }
        }

        [Fact]
        public void WhenThePcscServiceStopsTheScreenShowsNoDeviceUntilItIsBack()
        {
            using (var app = new App())
            {
                using (new Card("qscd4096"))
                {
                    app.WaitState("03");
                    // Stopping the PC/SC daemon must make the screen drop to 09 even though the
                    // card is still inserted.
                    Card.Sh("pkill", "-x pcscd");
                    try
                    {
                        app.WaitState("09");
                    }
                    finally
                    {
                        // Runs in finally so that the service comes back even if the wait above
                        // times out. It starts pcscd again only once pgrep finds no process of
                        // that name.
                        Card.Sh("sh", "-c \"while pgrep -x pcscd >/dev/null; do sleep 0.2; done; pcscd\"");
                    }
                }
                // Waits until the program lists two readers again before it checks that the screen
                // has settled on 09 with the card gone.
                app.WaitFor(() => ((List<string>)app["Readers"]).Count == 2);
                app.WaitState("09");
            }
        }

        /// <summary>
        /// Each card's state is checked first, then the selected thumbprint must equal that of the
        /// card's own .cer file.
        /// </summary>
        [Theory]
        [InlineData("qscd2048", "26")]
        [InlineData("sscd", "01")]
        public void TheCertificateIsReadFromTheFirstOrTheLastContainer(string id, string state)
        {
            using (var app = new App())
            using (new Card(id))
            {
                app.WaitState(state);
                Assert.Equal(Cert(id).Thumbprint, (string)app["SelThumbprint"]);
            }
        }

        /// <summary>
        /// Type leaves each box as a user would, so any leave handlers run before the confirm
        /// button is clicked.
        /// </summary>
        private static void ChangeOnCard(App app, string current, string next)
        {
            app.Type("tbTrenutniPin", current);
            app.Type("tbNoviPin", next);
            app.Type("tbPotvrdaPin", next);
            app.Click("btnPotvrdi");
        }

        [Theory]
        [InlineData("IDPrime 940 QSCD")]
        [InlineData("QSCD IDPrime 940")]
        public void ChangingThePinCountsAWrongPinThenSetsTheNewOne(string name)
        {
            // Runs before the window is shown and replaces the common name kept for IDPrime 940,
            // so both name forms must lead to the same PIN change flow.
            using (var app = new App(a => ((JObject)a["jCardData"])["CommonNames"]["IDPrime 940"] = name))
            using (var card = new Card("qscd4096"))
            {
                app.WaitState("03");
                app.Click("btnPromeniPIN");
                // A wrong current PIN takes one of the 5 tries: state 16, and the error label
                // shows 4.
                ChangeOnCard(app, "9999", "24681357");
                app.WaitState("16");
                Assert.Equal("Погрешан PIN. Преостало покушаја: 4", app.Text("lblErrorPINPUK"));

                ChangeOnCard(app, "1234", "24681357");
                app.WaitState("17");
                Assert.Equal("PIN је успешно промењен.", app.Text("lblPorukaRezultat"));
                JObject img = card.Read();
                // The new PIN must be stored both as the role3 PIN and as the user PIN.
                Assert.Equal("24681357", (string)img["pins"]["role3"]["value"]);
                Assert.Equal("24681357", (string)img["pins"]["user"]["value"]);
                // Back at 5: the wrong try took one, and the right PIN restored the maximum.
                Assert.Equal(5, (int)img["pins"]["role3"]["tries"]);

                app.Click("btnOK");
                app.WaitState("03");
            }
        }

        [Fact]
        public void UnlockingWithThePukCountsAWrongPukThenSetsTheNewPin()
        {
            using (var app = new App())
            using (var card = new Card("qscd4096", 0, i => i["pins"]["role3"]["tries"] = 0))
            {
                app.WaitState("06");
                app.Click("btnOtkljucajUredjaj");
                ChangeOnCard(app, "00000000", "86427531");
                app.WaitState("23");
                // A wrong PUK takes one of its 3 tries: state 23, and the label shows 2.
                Assert.Equal("Погрешан PUK. Преостало покушаја: 2", app.Text("lblErrorPINPUK"));

                ChangeOnCard(app, "12345678", "86427531");
                app.WaitState("24");
                JObject img = card.Read();
                Assert.Equal("86427531", (string)img["pins"]["role3"]["value"]);
                // The unblock sets the new PIN and resets its tries to 5, and the right PUK puts
                // the PUK's own tries back to 3.
                Assert.Equal(5, (int)img["pins"]["role3"]["tries"]);
                Assert.Equal(3, (int)img["pins"]["puk"]["tries"]);
            }
        }

        [Theory]
        [InlineData("1234", "5", false)]
        [InlineData("0000", "4", true)]
        public void IdPrime830RevBReadsTheTriesWithThePinTheUserEnters(string pin, string tries, bool warning)
        {
            using (var app = new App())
            using (new Card("idprime830b"))
            {
                // For this card the program asks for the PIN before it shows tries. The test waits
                // for that panel and checks its cancel button's text.
                app.WaitFor(() => app.Ctl("UnosPINZaVerif").Visible);
                Assert.Equal("Одустани", app.Text("btnOdustaniPIN"));
                app.Type("tbVerifPIN", pin);
                app.Click("btnEnterPINforCheck");
                app.WaitState("01");
                Assert.Equal(tries, app.Text("lblBrPIN"));
                // The right PIN (1234) shows 5 tries and no warning. A wrong one (0000) spends a
                // try, shows 4 and raises the warning; both rows end at 01 with the PIN panel
                // hidden.
                Assert.Equal(warning, app.Shown("lblWrongPIN840"));
                Assert.False(app.Shown("UnosPINZaVerif"));
            }
        }
    }
}
