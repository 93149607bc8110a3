/*
 * Drives the renewal screen end to end, then checks the HTTP client and the error texts on their
 * own. The main test clears the saved CA state and the opened-URL log, opens both help links, and
 * files a renewal request directly through HttpRenewalClient. It then reopens the screen and walks
 * it through the pending message, a wrong and a right OTP, issue, and PIN entry. Renew is the
 * shared step: from state 26 it presses the renew button and waits until the state-30 phase
 * matches. The other tests need no card; they provoke network, HTTP and non-JSON failures, or call
 * form methods on a hidden window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRABEZO.Tests
{
    /// <summary>
    /// Renewal against the CA web service stand-in (stubs/ca), with the 2048-bit card in the user's store
    /// (tests/run.sh propagates it).
    /// </summary>
    public class RenewalTests
    {
        /// <summary>
        /// Blocks on the asynchronous client so the synchronous facts can assert straight on the
        /// returned JObject, whose Result field names the outcome.
        /// </summary>
        private static JObject Post(string host, string endpoint, JObject payload)
        {
            return HttpRenewalClient.PostJsonAsync(host, endpoint, payload).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Each attempt must start from state 26, so callers go back there with btnNazadZan2 before
        /// calling again; the wait ends only when State30Phase equals the expected phase.
        /// </summary>
        private static void Renew(App app, string phase)
        {
            app.WaitState("26");
            app.Click("btnZanoviURokuTrajanja");
            app.WaitFor(() => (string)app["State30Phase"] == phase);
        }

        [Fact]
        public void RenewalFollowsTheRequestTheCaHasThroughOtpAndIssue()
        {
            // Starting with no saved CA state and no URL log keeps earlier runs from changing
            // which phase appears or how many links are counted.
            File.Delete(Path.Combine(Card.Work, "ca-state.json"));
            string urls = Path.Combine(Card.Work, "opened-urls.txt");
            File.Delete(urls);
            using (var app = new App())
            using (var card = new Card("qscd2048"))
            {
                app.WaitState("26");
                // The link handler and the help button each add one opened URL, so exactly two
                // lines in this order confirms that both fired.
                app.Call("lnkZanoviPoruka_LinkClicked", null, null);
                app.Click("btnPomocZan");
                app.WaitFor(() => File.Exists(urls) && File.ReadAllLines(urls).Length == 2);
                Assert.Equal(new[] { "https://help.example/repo/ObnovaSertifikata.pdf", "https://docs.cardvendor.example/repo/AplikacijaZaPromenuPina.pdf" },
                    File.ReadAllLines(urls));

                // With nothing filed yet, the screen opens in Intro, lists the subject with the
                // owner's CN and offers the confirm button.
                Renew(app, "Intro");
                Assert.Contains("CN=" + (string)app["SelOwner"], app.Text("lblZanavljanjeAtributi"));
                Assert.True(app.Shown("btnPotvrdiReizdavanje"));

                // The request that SendRenewRequest sends on Windows; under Mono it stops at the key's container name.
                X509Certificate2 old = ContainerNameHelper.LoadFromUserStore((string)app["SelThumbprint"]);
                string err = "";
                // The serial read from the card, prefixed with CERT, and the reader name feed the
                // request, and err receives any failure text by reference.
                string csr = PKCS10.RequestCreator.createQCAPKCS10request(true, "CERT" + card.Read()["serial"], null, (string)app["SelSubject"],
                    "Virtual PCD 00 00", null, PKCS10.RequestCreator.keySpec.SignatureKeyType, PKCS10.RequestCreator.keyLength.kl_2048,
                    "AwIGwA==", null, null, null, null, null, (string)app["SelEmail"], null, ref err);
                // The request is signed with the old certificate and identified by its serial
                // number; RequestId is kept for the later otp and issue commands.
                JObject added = Post("localhost", "AddCertificateRequestRenewPKCS10KESOTP", new JObject
                {
                    { "SignedMessage", SignedMessageBuilder.BuildSignedMessage(old) }, { "SerijskiBrojSertifikata", old.SerialNumber }, { "PKCS10", csr }
                });
                Assert.Equal("OK", (string)added["Result"]);
                string id = (string)added["RequestId"];

                // Going back to state 26 lets Renew query the CA again, which now reports the
                // filed request as pending.
                app.Click("btnNazadZan2");
                Renew(app, "PendingMessage");
                Assert.Equal("Захтев за обнову је у обради. Покушајте поново касније.", app.Text("lblZanavljanjeUspeh"));

                // 000000 is rejected, and the label shows the CA's remaining-attempt count of 2.
                Ui.Run(() => app.Ctl("tbOTPKod").Text = "000000");
                app.Call("btnVerifikujOTP_Click", null, EventArgs.Empty);
                app.WaitFor(() => app.Ctl("lblZanavljanjeGreska").Visible);
                Assert.Equal("Погрешан код. Преостало покушаја: 2", app.Text("lblZanavljanjeGreska"));
                // The correct code comes from the CA script's otp command for this request id and
                // moves the phase to Success.
                Ui.Run(() => app.Ctl("tbOTPKod").Text = Card.Sh("python3", "stubs/ca/ca_service.py otp " + id));
                app.Call("btnVerifikujOTP_Click", null, EventArgs.Empty);
                app.WaitFor(() => (string)app["State30Phase"] == "Success");

                // Issuing completes the request on the CA side, so the next Renew finds an issued
                // certificate, whose subject must match the old one, and shows the PIN panel.
                Card.Sh("python3", "stubs/ca/ca_service.py issue " + id);
                app.Click("btnNazadZan2");
                Renew(app, "IssuedMessage");
                Assert.True(app.Shown("UnosPINZaVerif"));
                var issued = new X509Certificate2(Convert.FromBase64String((string)app["SelIzdatiCertB64"]));
                Assert.Equal(old.Subject, issued.Subject);

                // The PIN step then ends in Greska with the ClientError text about the old key's
                // container name, the Mono limit noted above.
                app.Type("tbVerifPIN", "1234");
                app.Click("btnEnterPINforCheck");
                app.WaitFor(() => (string)app["State30Phase"] == "Greska" && app.Ctl("lblZanavljanjeGreska").Visible);
                Assert.Equal("Грешка: ClientError — Ne mogu da procitam naziv kontejnera privatnog kljuca starog sertifikata.", app.Text("lblZanavljanjeGreska"));
            }
        }

        [Fact]
        public void HttpRenewalClientTurnsEveryFailureIntoAResult()
        {
            // An empty host and a closed port 1 both fail before any HTTP exchange and come back
            // as NetworkError instead of an exception.
            Assert.Equal("NetworkError", (string)Post("", "CheckOTPCodeForRenewPKCS10KES", new JObject())["Result"]);
            Assert.Equal("NetworkError", (string)Post("localhost:1", "CheckOTPCodeForRenewPKCS10KES", new JObject())["Result"]);

            // An unknown endpoint does reach the server, so the 404 is reported as HttpError
            // together with its StatusCode.
            JObject http = Post("localhost", "NoSuchEndpoint", new JObject());
            Assert.Equal("HttpError", (string)http["Result"]);
            Assert.Equal(404, (int)http["StatusCode"]);

            // A one-shot TLS server on port 8443 answers a single POST with status 200 and a
            // plain-text body, loading tls.crt and tls.key from the folder passed as its argument.
            string py = "import http.server as h,ssl,sys\n" +
                "class H(h.BaseHTTPRequestHandler):\n" +
                " def do_POST(s):\n  s.rfile.read(int(s.headers['Content-Length'])); s.send_response(200); s.end_headers(); s.wfile.write(b'no json')\n" +
                "v=h.HTTPServer(('127.0.0.1',8443),H); c=ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)\n" +
                "c.load_cert_chain(sys.argv[1]+'/tls.crt',sys.argv[1]+'/tls.key'); v.socket=c.wrap_socket(v.socket,server_side=True); v.handle_request()\n";
            File.WriteAllText(Path.Combine(Card.Work, "nojson.py"), py);
            var start = new ProcessStartInfo("python3", "\"" + Path.Combine(Card.Work, "nojson.py") + "\" " + Card.Work) { UseShellExecute = false };
            using (Process p = Process.Start(start))
            {
                // The fixed one-second pause gives the script time to bind before the client
                // connects.
                System.Threading.Thread.Sleep(1000);
                // A 200 reply that is not JSON maps to InvalidServerResponse, and the raw body is
                // passed back in Body.
                JObject bad = Post("localhost:8443", "CheckOTPCodeForRenewPKCS10KES", new JObject());
                Assert.Equal("InvalidServerResponse", (string)bad["Result"]);
                Assert.Equal("no json", (string)bad["Body"]);
                // handle_request serves one request, so the script exits after this call.
                p.WaitForExit(5000);
            }
        }

        /// <summary>
        /// Each case passes a result code and an optional response object; unknown codes fall back
        /// to the Error: prefix, and HttpError text includes the status and Detail.
        /// </summary>
        [Theory]
        [InlineData("DuplicateRequest", null, "A renewal request for this certificate already exists.")]
        [InlineData("WrongOTP", "{'AttemptsRemaining':1}", "Wrong code. Tries left: 1")]
        [InlineData("HttpError", "{'StatusCode':500,'Detail':'down'}", "The server cannot be reached (HttpError — HTTP 500 — down). Check the connection and try again.")]
        [InlineData("Odd", null, "Error: Odd")]
        public void ErrorResultsAreShownTranslated(string code, string response, string text)
        {
            using (var app = new App(show: false))
            {
                // ENG selects the English texts that the cases expect.
                app["SelJezik"] = "ENG";
                app.Call("ShowErrorTexts", code, response == null ? null : JObject.Parse(response));
                Assert.Equal(text, app.Text("lblZanavljanjeGreska"));
            }
        }

        [Fact]
        public void TheRenewalScreenListsTheSubjectAttributes()
        {
            using (var app = new App(show: false))
            {
                // The quoted O value contains a comma, yet the expected list keeps it as one
                // attribute without quotes, and the OID attribute keeps its numeric name.
                app["SelSubject"] = "SERIALNUMBER=PNORS-0101990710012, G=Petar, CN=Petar Petrovic, O=\"Firma, d.o.o.\", 2.5.4.97=VATRS-100000001, C=RS";
                app["SelEmail"] = "p@x.rs";
                // Setting State to 30 and running ProcessState fills the label without a card,
                // with the e-mail appended last under its own label.
                app["State"] = "30";
                app.Call("ProcessState");
                // Carriage returns are dropped so the comparison holds whichever line ending the
                // label uses.
                Assert.Equal("SERIALNUMBER=PNORS-0101990710012\nG=Petar\nCN=Petar Petrovic\nO=Firma, d.o.o.\n2.5.4.97=VATRS-100000001\nC=RS\nЕ-пошта=p@x.rs\n",
                    app.Text("lblZanavljanjeAtributi").Replace("\r", ""));
            }
        }
    }
}
