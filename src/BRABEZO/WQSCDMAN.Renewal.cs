/*
 * Runs the certificate-renewal confirmation screen, switching one panel between intro, OTP-entry,
 * pending, issued, success and error layouts. The Apply* and ShowError methods re-enter themselves
 * through Invoke, so background code can call them. Renewal is confirmed in three steps: the
 * confirm button opens the PIN overlay and subscribes onSendRenewRequest to
 * ActionUponPINEnterAndVerified, btnEnterPINforCheck verifies the PIN and raises that event, and
 * the handler starts SendRenewRequest on a task bound to cancelUponEvent. OTP verification signs a
 * message with the old certificate, posts it to the host named in that certificate's CDP, and
 * records the outcome in the State30 fields. The rest covers button hover images, shutdown and
 * reset cleanup, and checks of the installed framework and minidriver.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MinidriverInteropLib;
using PKCS10;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;
using System.Net.Http;
using System.Dynamic;
using System.Net.Http.Headers;
using ICSharpCode.SharpZipLib.Zip;
using System.Drawing;
using PCSC;
using PCSC.Monitoring;
using SCARDCONTEXT = System.UIntPtr;
using SCARDHANDLE = System.UIntPtr;

namespace BRABEZO
{
    public partial class WQSCDMAN : Form
    {
        /// <summary>
        /// Shows the OTP-entry layout: intro, attributes, first separator, OTP instruction, code
        /// box and verify button. The InvokeRequired check re-runs the method on the UI thread when
        /// it is called from a worker thread.
        /// </summary>
        private void ApplyOTPSentUI()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => ApplyOTPSentUI()));
                return;
            }

            // Starting from a fully hidden panel keeps labels left over from an earlier phase,
            // such as an error or success text, from appearing next to the OTP form.
            HideAllPotvrdaZanavljanjaControls();
            // UVOD
            lblZanavljanjeUvod.Visible = true;
            // ATRIBUTI
            pnlAtributiContainer.Visible = true;
            lblZanavljanjeAtributi.Visible = true;
            // The attribute text is rebuilt on every call rather than reused from the intro
            // layout.
            lblZanavljanjeAtributi.Text = BuildZanavljanjeAtributiText();
            // SEPARATOR
            lblSepZan2_1.Visible = true;
            // INSTRUKCIJA + OTP FORMA
            lblZanavljanjeOTPInstrukcija.Visible = true;
            lblZanavljanjeOTPInstrukcija.Text = Translate("ZanavljanjeOTPPoslat");
            tbOTPKod.Visible = true;
            lblOTPKod.Visible = true;
            btnVerifikujOTP.Visible = true;
        }

        /// <summary>
        /// This method and the issued, success and card-write variants below share one shape: hide
        /// every control, then put one translated key into lblZanavljanjeUspeh. Only the key
        /// differs.
        /// </summary>
        private void ApplyPendingMessageUI()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => ApplyPendingMessageUI()));
                return;
            }

            HideAllPotvrdaZanavljanjaControls();
            lblZanavljanjeUspeh.Text = Translate("ZanavljanjeUToku");
            lblZanavljanjeUspeh.Visible = true;
        }

        private void ApplyIssuedMessageUI()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => ApplyIssuedMessageUI()));
                return;
            }

            HideAllPotvrdaZanavljanjaControls();
            lblZanavljanjeUspeh.Text = Translate("ZanavljanjeUpisUToku");
            lblZanavljanjeUspeh.Visible = true;
        }

        void ApplySuccessUI()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => ApplySuccessUI()));
                return;
            }

            // Reached from btnVerifikujOTP_Click after the server returns Result "OK".
            HideAllPotvrdaZanavljanjaControls();
            lblZanavljanjeUspeh.Text = Translate("ZanavljanjeUspeh");
            lblZanavljanjeUspeh.Visible = true;
        }

        void ApplyCardWriteSuccessUI()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => ApplyCardWriteSuccessUI()));
                return;
            }

            HideAllPotvrdaZanavljanjaControls();
            lblZanavljanjeUspeh.Text = Translate("ZanavljanjeSertifikatPreuzet");
            lblZanavljanjeUspeh.Visible = true;
        }

        /// <summary>
        /// Every Apply* method calls this first. Any control a layout needs must be listed here, or
        /// it can stay visible from an earlier layout.
        /// </summary>
        private void HideAllPotvrdaZanavljanjaControls()
        {
            lblZanavljanjeUvod.Visible = false;
            pnlAtributiContainer.Visible = false;
            lblZanavljanjeAtributi.Visible = false;
            lblZanavljanjeOTPInstrukcija.Visible = false;
            lblSepZan2_1.Visible = false;
            lblSepZan2_2.Visible = false;
            lblSepZan2_3.Visible = false;
            lblSepZan2_4.Visible = false;
            btnPotvrdiReizdavanje.Visible = false;
            tbOTPKod.Visible = false;
            lblOTPKod.Visible = false;
            btnVerifikujOTP.Visible = false;
            lblZanavljanjeUspeh.Visible = false;
            lblZanavljanjeGreska.Visible = false;
        }

        /// <summary>
        /// Unlike the Apply* methods, this neither hides other controls nor marshals to the UI
        /// thread, so callers must run on the UI thread and clear stale controls themselves.
        /// </summary>
        private void ShowPotvrdaZanavljanjaIntroControls()
        {
            lblZanavljanjeUvod.Visible = true;
            pnlAtributiContainer.Visible = true;
            lblZanavljanjeAtributi.Visible = true;
            lblZanavljanjeOTPInstrukcija.Visible = true;
            lblSepZan2_1.Visible = true;
            btnPotvrdiReizdavanje.Visible = true;
        }

        private void btnPromeniPINZan_Click(object sender, EventArgs e)
        {
            // The state being left is kept in LastState. MainPinState and State are set to the
            // same code before ProcessState acts on it.
            LastState = State;
            MainPinState = "11";
            State = "11";
            ProcessState();
        }

        private void btnOtkljucajUredjajZan_Click(object sender, EventArgs e)
        {
            LastState = State;
            MainPinState = "18";
            State = "18";
            ProcessState();
        }

        private void btnPomocZan_Click(object sender, EventArgs e)
        {
            // Opens the help PDF through the shell's default handler for that address.
            Process.Start("https://docs.cardvendor.example/repo/AplikacijaZaPromenuPina.pdf");
        }

        private void btnNazadZan2_Click(object sender, EventArgs e)
        {
            // Clears the three State30 fields that ShowError and the OTP handler set, then has
            // UpdateUIUponEvent redraw without them.
            State30Phase = null;
            State30LastErrorKey = null;
            State30LastErrorResponse = null;
            UpdateUIUponEvent();
        }

        /// <summary>
        /// Opens the PIN overlay with fresh texts and an empty box. Nothing is sent yet: the
        /// request starts only after btnEnterPINforCheck_Click verifies the PIN and raises
        /// ActionUponPINEnterAndVerified.
        /// </summary>
        private void btnPotvrdiReizdavanje_Click(object sender, EventArgs e)
        {
            lblUnosPin830.Text = Translate("UnosPIN");
            btnEnterPINforCheck.Text = Translate("Potvrdi");
            btnOdustaniPIN.Text = Translate("Odustani");
            lblErrorPINVerif.Visible = false;
            tbVerifPIN.Text = "";
            UnosPINZaVerif.BringToFront();
            UnosPINZaVerif.Visible = true;
            tbVerifPIN.Focus();
            // onSendRenewRequest detaches itself on its first run, and cancelling the overlay sets
            // the event to null. Either way, a finished or abandoned prompt leaves no handler
            // attached.
            ActionUponPINEnterAndVerified += onSendRenewRequest;
        }

        private void onSendRenewRequest(object sender, EventArgs e)
        {
            // Detaching happens before the Invoke re-entry. On the second pass the removal finds
            // nothing, and removing an absent handler is a no-op.
            ActionUponPINEnterAndVerified -= onSendRenewRequest;
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => onSendRenewRequest(sender, e)));
                return;
            }

            // Resets the progress bar to step 0 of 5. The background work can then advance it
            // through UpdateProgress.
            SetProgressIntro("WaitZanavljanjeFormiranjeZahteva", 5);
            pnlProgressBar.BringToFront();
            pnlProgressBar.Dock = DockStyle.Fill;
            pnlProgressBar.Visible = true;
            pnlProgressBar.Refresh();
            lblZanavljanjeGreska.Visible = false;
            // SendRenewRequest runs on a pool thread. If cancelUponEvent is already cancelled by
            // form close or reset, StartNew does not run it.
            Task.Factory.StartNew(() => SendRenewRequest(sender, e), cancelUponEvent);
        }

        /// <summary>
        /// The method is async void, so every failure is caught inside it. Each missing
        /// precondition throws, and the catch turns the throw into a ClientError whose Detail is
        /// the exception message.
        /// </summary>
        private async void btnVerifikujOTP_Click(object sender, EventArgs e)
        {
            pnlWait.BringToFront();
            pnlWait.Dock = DockStyle.Fill;
            pnlWait.Refresh();
            lblZanavljanjeGreska.Visible = false;
            try
            {
                X509Certificate2 oldCert = ContainerNameHelper.LoadFromUserStore(SelThumbprint);
                if (oldCert == null)
                    throw new Exception("Stari sertifikat nije pronadjen u UserStore-u.");

                // Signing runs off the UI thread so the form stays responsive. A null result is
                // treated as the PIN dialog being dismissed.
                string signedMessage = await Task.Run(() => SignedMessageBuilder.BuildSignedMessage(oldCert));
                if (signedMessage == null)
                    throw new Exception("Korisnik je odustao od PIN dijaloga.");

                // The server host comes from the old certificate's CDP, not from configuration, so
                // a certificate without one cannot be verified.
                string host = CdpHelper.ExtractHostFromCdp(oldCert);
                if (string.IsNullOrEmpty(host))
                    throw new Exception("CDP nije pronadjen u sertifikatu.");

                // The body pairs the signed message with SelRequestId and the OTP as typed,
                // trimmed of surrounding spaces.
                JObject request = new JObject
                {
                    { "SignedMessage", signedMessage },
                    { "RequestId", SelRequestId },
                    { "OTP", tbOTPKod.Text.Trim() }
                };
                JObject response = await HttpRenewalClient.PostJsonAsync(host, "CheckOTPCodeForRenewPKCS10KES", request);
                string result = response["Result"]?.ToString();
                // Only the exact string "OK" counts as success. Any other value, including a
                // missing Result (null), goes to ShowError, whose switch sends unknown and null
                // codes to GreskaClientError.
                if (result == "OK")
                {
                    // The success phase is recorded and earlier error fields are cleared, so code
                    // reading the State30 fields sees a clean success.
                    State30Phase = "Success";
                    State30LastErrorKey = null;
                    State30LastErrorResponse = null;
                    ApplySuccessUI();
                    return;
                }
                ShowError(result, response);
            }
            catch (Exception ex)
            {
                ShowError("ClientError", new JObject { { "Detail", ex.Message } });
            }
            finally
            {
                // The finally block also runs after the early return on success, so every outcome
                // clears the wait label and brings the confirmation panel back over pnlWait.
                SetWaitMessage(null);
                pnlPotvrdaZanavljanja.BringToFront();
                pnlPotvrdaZanavljanja.Dock = DockStyle.Fill;
                pnlPotvrdaZanavljanja.ResumeLayout();
            }
        }

        /// <summary>
        /// Stores the dictionary key, not the translated text, in LastWaitMessageKey.
        /// SetWaitMessage takes literal text and sets the field to null, so it only ever holds a
        /// key. A null or empty key hides the label.
        /// </summary>
        private void SetWaitMessageKey(string dictKey)
        {
            LastWaitMessageKey = dictKey;
            if (string.IsNullOrEmpty(dictKey))
            {
                lblWaitMessage.Visible = false;
                lblWaitMessage.Text = "";
                return;
            }
            lblWaitMessage.Text = Translate(dictKey);
            lblWaitMessage.Visible = true;
        }

        /// <summary>
        /// Records the intro key and step count in the Last* fields and clears the status. This
        /// method does not marshal, so it must be called on the UI thread, as onSendRenewRequest
        /// does.
        /// </summary>
        private void SetProgressIntro(string introKey, int totalSteps)
        {
            LastProgressIntroKey = introKey;
            LastProgressTotalSteps = totalSteps;
            LastProgressStep = 0;
            LastProgressStatusKey = null;
            lblProgressIntro.Text = Translate(introKey);
            lblProgressStatus.Text = "";
            pbProgress.Maximum = totalSteps;
            pbProgress.Value = 0;
        }

        /// <summary>
        /// Mirrors the step into the Last* fields and the bar. currentStep must lie between the
        /// bar's minimum and totalSteps: for example (3, 5, key) shows 3 of 5, while (6, 5, key)
        /// makes the Value setter throw.
        /// </summary>
        private void UpdateProgress(int currentStep, int totalSteps, string messageKey)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => UpdateProgress(currentStep, totalSteps, messageKey)));
                return;
            }

            LastProgressStep = currentStep;
            LastProgressTotalSteps = totalSteps;
            LastProgressStatusKey = messageKey;
            lblProgressStatus.Text = Translate(messageKey);
            pbProgress.Maximum = totalSteps;
            pbProgress.Value = currentStep;
        }

        /// <summary>
        /// Takes already-final text rather than a key, and clears LastWaitMessageKey. Null or empty
        /// hides the label, which is how the OTP handler's finally block clears it.
        /// </summary>
        private void SetWaitMessage(string message)
        {
            LastWaitMessageKey = null;
            if (string.IsNullOrEmpty(message))
            {
                lblWaitMessage.Visible = false;
                lblWaitMessage.Text = "";
                return;
            }
            lblWaitMessage.Text = message;
            lblWaitMessage.Visible = true;
        }

        /// <summary>
        /// Stores the code and response in State30LastErrorKey and State30LastErrorResponse, then
        /// renders them. ShowErrorTexts only renders and leaves the stored fields alone.
        /// </summary>
        private void ShowError(string resultCode, JObject response)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => ShowError(resultCode, response)));
                return;
            }

            State30LastErrorKey = resultCode;
            State30LastErrorResponse = response;
            ShowErrorTexts(resultCode, response);
        }

        private void ShowErrorTexts(string resultCode, JObject response)
        {
            string key;
            // Nine server codes map to their own keys. The four transport failures share
            // GreskaNetwork, and everything else, including ClientError and null, falls to
            // GreskaClientError.
            switch (resultCode)
            {
                case "CertificateNotEligible": key = "GreskaCertificateNotEligible"; break;
                case "DuplicateRequest":       key = "GreskaDuplicateRequest"; break;
                case "InvalidPKCS10":          key = "GreskaInvalidPKCS10"; break;
                case "Unauthorized":           key = "GreskaUnauthorized"; break;
                case "WrongOTP":               key = "GreskaWrongOTP"; break;
                case "Expired":                key = "GreskaExpired"; break;
                case "TooManyAttempts":        key = "GreskaTooManyAttempts"; break;
                case "NotFound":               key = "GreskaNotFound"; break;
                case "AlreadyVerified":        key = "GreskaAlreadyVerified"; break;
                case "NetworkError":
                case "Timeout":
                case "HttpError":
                case "InvalidServerResponse":
                    key = "GreskaNetwork";
                    break;
                default:
                    key = "GreskaClientError";
                    break;
            }

            string text = Translate(key);
            // A template containing #ATT# gets AttemptsRemaining from the response. For example,
            // {"AttemptsRemaining":2} yields "2", while a missing field or null response yields
            // "?".
            if (text.Contains("#ATT#"))
            {
                string attempts = response?["AttemptsRemaining"]?.ToString() ?? "?";
                text = text.Replace("#ATT#", attempts);
            }
            if (text.Contains("#DETAIL#"))
            {
                // #DETAIL# is replaced only when the translated text contains it, so templates
                // without the placeholder never show the technical detail.
                text = text.Replace("#DETAIL#", BuildErrorDetail(resultCode, response));
            }
            lblZanavljanjeGreska.Text = text;
            lblZanavljanjeGreska.Visible = true;
        }

        /// <summary>
        /// Joins the non-empty parts in a fixed order (code, "HTTP " plus status, Reason, Detail)
        /// with an em dash. For example, ("ClientError", {"Detail":"X"}) gives "ClientError — X",
        /// and nothing at all gives "(nepoznata greska)".
        /// </summary>
        private static string BuildErrorDetail(string resultCode, JObject response)
        {
            List<string> parts = new List<string>();
            if (!string.IsNullOrEmpty(resultCode))
                parts.Add(resultCode);

            string statusCode = response?["StatusCode"]?.ToString();
            if (!string.IsNullOrEmpty(statusCode))
                parts.Add("HTTP " + statusCode);

            string reason = response?["Reason"]?.ToString();
            if (!string.IsNullOrEmpty(reason))
                parts.Add(reason);

            string detail = response?["Detail"]?.ToString();
            if (!string.IsNullOrEmpty(detail))
                parts.Add(detail);

            if (parts.Count <= 0)
                return "(nepoznata greska)";

            return string.Join(" — ", parts);
        }

        /// <summary>
        /// Replaces each OidPrefixRegex match with its first capture group followed by "=". Null
        /// and empty input come back unchanged.
        /// </summary>
        static string SanitizeSubjectOIDs(string subject)
        {
            if (string.IsNullOrEmpty(subject)) return subject;
            return OidPrefixRegex.Replace(subject, "$1=");
        }

        /// <summary>
        /// Each Extract* method matches its regex against the subject's distinguished name and
        /// returns the trimmed "v" group. On no match, given name, surname and Jik return "", while
        /// Jmbg, MaticniBroj and Pib return null, so callers must handle both.
        /// </summary>
        string ExtractGivenName(X509Certificate2 cert)
        {
            Match m = GnRegex.Match(cert.SubjectName.Name);
            return m.Success ? m.Groups["v"].Value.Trim() : "";
        }

        string ExtractSurname(X509Certificate2 cert)
        {
            Match m = SnRegex.Match(cert.SubjectName.Name);
            return m.Success ? m.Groups["v"].Value.Trim() : "";
        }

        /// <summary>
        /// Returns null, not "", when the subject has no match.
        /// </summary>
        string ExtractJmbg(X509Certificate2 cert)
        {
            Match m = JmbgRegex.Match(cert.SubjectName.Name);
            return m.Success ? m.Groups["v"].Value.Trim() : null;
        }

        string ExtractJik(X509Certificate2 cert)
        {
            Match m = JikRegex.Match(cert.SubjectName.Name);
            return m.Success ? m.Groups["v"].Value.Trim() : "";
        }

        /// <summary>
        /// Returns null on no match, like ExtractJmbg and ExtractPib.
        /// </summary>
        string ExtractMaticniBroj(X509Certificate2 cert)
        {
            Match m = MaticniBrojRegex.Match(cert.SubjectName.Name);
            return m.Success ? m.Groups["v"].Value.Trim() : null;
        }

        string ExtractPib(X509Certificate2 cert)
        {
            Match m = PibRegex.Match(cert.SubjectName.Name);
            return m.Success ? m.Groups["v"].Value.Trim() : null;
        }

        private void WQSCDMAN_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancelling first stops tasks queued with cancelUponEvent from starting while the
            // form shuts down.
            cancelUponEventSource.Cancel();
            stopMonitor();  // Obvezno zaustavi PC/SC monitor pre ugasenja app-a
            if (deviceMonitor != null)
            {
                try
                {
                    // Handlers are detached before Dispose so no monitor event reaches the closed
                    // form. Errors during disposal are swallowed, and the field is nulled either
                    // way.
                    deviceMonitor.StatusChanged -= DeviceMonitor_StatusChanged;
                    deviceMonitor.MonitorException -= DeviceMonitor_MonitorException;
                    deviceMonitor.Dispose();
                }
                catch { }
                deviceMonitor = null;
            }
        }

        /// <summary>
        /// Cleanup failures are logged, not rethrown, so the reset always goes on to rebuild the
        /// token, flags and background worker, then returns to state "09".
        /// </summary>
        private void btnResetuj_Click(object sender, EventArgs e)
        {
            DiagnosticLogger.Log("RESET", "User triggered subsystem reset from State=" + State);
            try
            {
                if (cancelUponEventSource != null) cancelUponEventSource.Cancel();
                stopMonitor();
            }
            catch (Exception ex)
            {
                DiagnosticLogger.Log("ERROR", "Reset cleanup: " + ex.Message);
            }

            // A cancelled CancellationTokenSource cannot be reset. Without a new one, every later
            // StartNew with cancelUponEvent would be cancelled before running.
            cancelUponEventSource = new CancellationTokenSource();
            cancelUponEvent = cancelUponEventSource.Token;

            NeedToUpdate = true;
            WorkInProgress = false;

            if (bkgW != null)
            {
                try { bkgW.Dispose(); } catch { }
            }
            // A new worker is created and started with BkgW_DoWork after the old one is disposed,
            // so exactly one DoWork subscription exists on the live worker.
            bkgW = new BackgroundWorker();
            bkgW.DoWork += BkgW_DoWork;
            bkgW.RunWorkerAsync();

            State = "09";
            ProcessState();
        }

        /// <summary>
        /// Disabled buttons keep their image. The previous image is disposed only after the
        /// replacement is assigned, so the button never holds a disposed bitmap.
        /// </summary>
        private void Active_Button_hover(object sender, EventArgs e)
        {
            if (((Button)sender).Enabled)
            {
                var rm = BRABEZO.Properties.Resources.ResourceManager;
                Image old = (sender as Button).BackgroundImage;
                (sender as Button).BackgroundImage = (Bitmap)rm.GetObject("dugmic_hover");
                old?.Dispose();
            }
        }

        /// <summary>
        /// Same swap as the hover handler, restoring the active image.
        /// </summary>
        private void Active_Button_leave(object sender, EventArgs e)
        {
            if (((Button)sender).Enabled)
            {
                var rm = BRABEZO.Properties.Resources.ResourceManager;
                Image old = (sender as Button).BackgroundImage;
                (sender as Button).BackgroundImage = (Bitmap)rm.GetObject("dugmic_active");
                old?.Dispose();
            }
        }

        /// <summary>
        /// Same pattern for large buttons, using their own hover resource.
        /// </summary>
        private void Active_Veliki_Button_hover(object sender, EventArgs e)
        {
            if (((Button)sender).Enabled)
            {
                var rm = BRABEZO.Properties.Resources.ResourceManager;
                Image old = (sender as Button).BackgroundImage;
                (sender as Button).BackgroundImage = (Bitmap)rm.GetObject("dugmic_veliki_hover");
                old?.Dispose();
            }
        }

        /// <summary>
        /// Restores the large-button active image, again disposing the one it replaces.
        /// </summary>
        private void Active_Veliki_Button_leave(object sender, EventArgs e)
        {
            if (((Button)sender).Enabled)
            {
                var rm = BRABEZO.Properties.Resources.ResourceManager;
                Image old = (sender as Button).BackgroundImage;
                (sender as Button).BackgroundImage = (Bitmap)rm.GetObject("dugmic_veliki_active");
                old?.Dispose();
            }
        }

        /// <summary>
        /// The PIN box works in two modes. With a subscriber, the PIN is checked against role 1 on
        /// SelReader, and only a zero result caches it, hides the overlay and raises the event.
        /// Without one, nothing is verified and PinCached becomes card type + serial + "|" + PIN;
        /// for example, "A", "77" and "1234" give "A77|1234".
        /// </summary>
        private void btnEnterPINforCheck_Click(object sender, EventArgs e)
        {
            if (ActionUponPINEnterAndVerified != null)
            {
                string RetryCount = "";
                MinidriverModule Mod = new MinidriverModule("axaltocm.dll", SelReader, true);
                int result = Mod.VerifyRolePIN(1, tbVerifPIN.Text, ref RetryCount);
                // The module is released right after the single check, whatever the result.
                try { Mod.Dispose(); } catch { }
                // A non-zero result keeps the overlay open with its text intact and the subscriber
                // still attached, so the user can retry.
                if (result != 0)
                {
                    lblErrorPINVerif.Text = Translate("UnetPogresanPIN");
                    lblErrorPINVerif.Visible = true;
                    return;
                }
                UserPINCached = tbVerifPIN.Text;
                tbVerifPIN.Text = "";
                lblErrorPINVerif.Visible = false;
                UnosPINZaVerif.Visible = false;
                ActionUponPINEnterAndVerified.Invoke(this, EventArgs.Empty);
            }
            else
            {
                UnosPINZaVerif.Visible = false;
                PinCached = SelCardType + SelSerialNumber + "|" + tbVerifPIN.Text;
                tbVerifPIN.Text = "";
            }
        }

        private void btnOdustaniPIN_Click(object sender, EventArgs e)
        {
            UnosPINZaVerif.Visible = false;
            tbVerifPIN.Text = "";
            lblErrorPINVerif.Visible = false;
            // Setting the event to null drops every subscriber, so a cancelled renewal cannot fire
            // later from another PIN entry.
            ActionUponPINEnterAndVerified = null;
        }
        
        /// <summary>
        /// Reads Release from the 32-bit registry view. Every branch sets true, so the result
        /// equals releaseKey &gt;= 378389. A missing key throws inside the try, and a missing value
        /// converts to 0; both give false.
        /// </summary>
        bool Check45IsPresent()
        { 
            bool sDotNetFound = false;
            try
            {
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    int releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));

                    if (releaseKey >= 461808) sDotNetFound = true;        // .NET Framework 4.7.2 or later
                    else if (releaseKey >= 461308) sDotNetFound = true;   // .NET Framework 4.7.1 on Windows 10 April 2017 Creators Update or later
                    else if (releaseKey >= 460798) sDotNetFound = true;   // .NET Framework 4.7 on Windows 10 April 2017 Creators Update or later
                    else if (releaseKey >= 394802) sDotNetFound = true;   // .NET Framework 4.6.2 on Windows 10 August 2016 Anniversary Update
                    else if (releaseKey >= 394254) sDotNetFound = true;   // .NET Framework 4.6.1 on Windows 10 November Update or later
                    else if (releaseKey >= 393295) sDotNetFound = true;
                    else if (releaseKey >= 393273) sDotNetFound = true;
                    else if (releaseKey >= 379893) sDotNetFound = true;
                    else if (releaseKey >= 378675) sDotNetFound = true;
                    else if (releaseKey >= 378389) sDotNetFound = true;
                }
            }
            catch (Exception)
            {
            }
            
            return sDotNetFound;
        }

        /// <summary>
        /// Compares the version required in jCardData["MinidriverVersion"] with the ProductVersion
        /// of the minidriver DLL in the system directory, and returns true when installed &gt;=
        /// required. Missing parts count as 0 and parts beyond four are ignored; any parse or file
        /// error gives false.
        /// </summary>
        bool CheckMinidriver()
        {
            bool ret = false;

            try
            {
                //Local minidriver version
                string[] miniVersion = this.jCardData["MinidriverVersion"].ToString().Split('.');
                int maj = miniVersion.Length > 0 ? int.Parse(miniVersion[0]) : 0;
                int min = miniVersion.Length > 1 ? int.Parse(miniVersion[1]) : 0;
                int extra = miniVersion.Length > 2 ? int.Parse(miniVersion[2]) : 0;
                int build = miniVersion.Length > 3 ? int.Parse(miniVersion[3]) : 0;
                Version local = new Version(maj, min, extra, build);

                //Installed minidriver version
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + "/axaltocm.dll");
                string[] installed = new string[] { "0", "0", "0", "0" };

                if (myFileVersionInfo.ProductVersion.IndexOf(",") > 0)
                    installed = myFileVersionInfo.ProductVersion.Split(',');
                else if (myFileVersionInfo.ProductVersion.IndexOf(".") > 0)
                    installed = myFileVersionInfo.ProductVersion.Split('.');

                maj = installed.Length > 0 ? int.Parse(installed[0]) : 0;
                min = installed.Length > 1 ? int.Parse(installed[1]) : 0;
                extra = installed.Length > 2 ? int.Parse(installed[2]) : 0;
                build = installed.Length > 3 ? int.Parse(installed[3]) : 0;
                Version instver = new Version(maj, min, extra, build);

                if (instver >= local)
                    ret = true;

            }
            catch (System.Exception)
            {
            }

            return ret;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer's component container when called from Dispose(), then lets the
        /// base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
