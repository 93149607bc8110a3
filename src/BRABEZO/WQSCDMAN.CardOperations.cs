/*
 * Drives a smart card through a minidriver module and PC/SC for two jobs on this form: changing a
 * card PIN, and a certificate renewal made of two server requests. ChangePinOnCard picks the roles
 * to change from MainPinState and from whether SelCardName contains "QSCD". It then sets State and
 * calls ProcessState, or hands over to the card-removed/inserted handler when no retries are left.
 * SendRenewRequest generates two 4096-bit key pairs, builds a request from the signing key, posts
 * it and stores the returned SelRequestId. WriteCertificateToCard sends that SelRequestId back,
 * writes the issued certificate and, only after the server answers "OK", deletes the old
 * containers. Each card step opens its own MinidriverModule and disposes it before the next one
 * starts.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip.Compression;
using MinidriverInteropLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCSC;
using PCSC.Monitoring;
using PKCS10;

namespace BRABEZO
{
    public partial class WQSCDMAN : Form
    {
        private void RunChangePINPUK()
        {
            this.ChangePINPUK();
        }

        /// <summary>
        /// Runs an action of the renewal steps; its callers already run it on a worker task.
        /// </summary>
        private void ExecuteActionFromMenu(MethodInvoker action)
        {
            // The action runs synchronously on the calling thread. Both renewal delegates end in
            // their own catch and finally, so no exception escapes through here.
            action();
        }

        /// <summary>
        /// Changes the card PIN from tbTrenutniPin to tbNoviPin and turns the outcome into a new
        /// State. When cancelUponEvent is cancelled between steps, the method ends without setting
        /// any state.
        /// </summary>
        private void ChangePinOnCard()
        {
            // A result of 0 means success throughout; any nonzero value, from a minidriver call or
            // the catch block's 1, takes the failure path.
            int result = 0;
            string errorText = "";
            // The minidriver call fills retriesLeft, but it is read back only for cards whose
            // SelCardName lacks "QSCD"; QSCD cards re-read their counters from the card instead.
            int retriesLeft = 0;
            if (this.cancelUponEvent.IsCancellationRequested)
            {
                return;
            }
            MinidriverModule minidriverModule = null;
            try
            {
                minidriverModule = new MinidriverModule("axaltocm.dll", this.SelReader, true);
                if (this.MainPinState == "11")
                {
                    // On QSCD cards PIN_ID_ROLE_3 is changed first, and PIN_ID_USER is changed
                    // only if that call returned 0.
                    if (this.SelCardName.IndexOf("QSCD") >= 0)
                    {
                        result = minidriverModule.ChangeRolePinByRoleEx(
                     USER_PIN_ID.PIN_ID_ROLE_3,
                     System.Text.Encoding.ASCII.GetBytes(this.tbTrenutniPin.Text),
                     2,
                     USER_PIN_ID.PIN_ID_ROLE_3,
                     System.Text.Encoding.ASCII.GetBytes(this.tbNoviPin.Text),
                     ref retriesLeft,
                     ref errorText);
                        // A separate counter keeps retriesLeft holding the PIN_ID_ROLE_3 figure,
                        // while result is overwritten by the PIN_ID_USER call, so that call's
                        // outcome is what the rest of the method sees.
                        int userRetriesLeft = 0;
                        if (result == 0)
                        {
                            result = minidriverModule.ChangeRolePinByRoleEx(
                         USER_PIN_ID.PIN_ID_USER,
                         System.Text.Encoding.ASCII.GetBytes(this.tbTrenutniPin.Text),
                         2,
                         USER_PIN_ID.PIN_ID_USER,
                         System.Text.Encoding.ASCII.GetBytes(this.tbNoviPin.Text),
                         ref userRetriesLeft,
                         ref errorText);
                        }
                    }
                    // The module is disposed explicitly before returning, because the normal
                    // Dispose sits after the whole branch and the catch runs only on exceptions.
                    if (this.cancelUponEvent.IsCancellationRequested)
                    {
                        minidriverModule.Dispose();
                        return;
                    }
                    if (this.SelCardName.IndexOf("QSCD") < 0)
                    {
                        result = minidriverModule.ChangeRolePinByRoleEx(
                     USER_PIN_ID.PIN_ID_USER,
                     System.Text.Encoding.ASCII.GetBytes(this.tbTrenutniPin.Text),
                     2,
                     USER_PIN_ID.PIN_ID_USER,
                     System.Text.Encoding.ASCII.GetBytes(this.tbNoviPin.Text),
                     ref retriesLeft,
                     ref errorText);
                    }
                }
                else
                {
                    // Any MainPinState other than "11" checks tbTrenutniPin against PIN_ID_ROLE_4
                    // and sets PIN_ID_ROLE_3 to tbNoviPin.
                    result = minidriverModule.ChangeRolePinByRoleEx(
                     USER_PIN_ID.PIN_ID_ROLE_4,
                     System.Text.Encoding.ASCII.GetBytes(this.tbTrenutniPin.Text),
                     1,
                     USER_PIN_ID.PIN_ID_ROLE_3,
                     System.Text.Encoding.ASCII.GetBytes(this.tbNoviPin.Text),
                     ref retriesLeft,
                     ref errorText);
                }
                minidriverModule.Dispose();
            }
            catch (Exception exception)
            {
                // Any exception, including a failure to load the module, becomes result 1 with its
                // message in errorText. Dispose is retried in its own try so that a throwing
                // Dispose cannot escape.
                result = 1;
                errorText = exception.Message;
                try
                {
                    if (minidriverModule != null)
                    {
                        minidriverModule.Dispose();
                    }
                }
                catch
                {
                }
            }
            if (this.cancelUponEvent.IsCancellationRequested)
            {
                return;
            }
            // The reader is reconnected in a user-scope PC/SC context; if it is not connected, the
            // method ends with no state set. The using block releases the context on every return
            // below.
            using (ISCardContext ctx = ContextFactory.Instance.Establish(SCardScope.User))
            {
                if (ctx.ConnectReader(this.SelReader, SCardShareMode.Shared, SCardProtocol.Any).IsConnected)
                {
                    if (result == 0)
                    {
                        // On success, "11" moves to "17" and any other MainPinState moves to "24";
                        // ProcessState then acts on the new State.
                        if (this.MainPinState == "11")
                        {
                            this.State = "17";
                        }
                        else
                        {
                            this.State = "24";
                        }
                        if (this.cancelUponEvent.IsCancellationRequested)
                        {
                            return;
                        }
                        // For this one card type the new PIN is cached as type + serial + "|" +
                        // PIN; every other type leaves PinCached unchanged.
                        if (this.SelCardType == "IDPrime 830-revB")
                        {
                            this.PinCached = this.SelCardType + this.SelSerialNumber + "|" + this.tbNoviPin.Text;
                        }
                        this.ProcessState();
                        return;
                    }
                    // On failure, QSCD cards re-read both counters in a fresh module: 131 feeds
                    // SelPreostaloPokusaja and 132 feeds SelPreostaloPokusajaPuk. If either read
                    // throws, both become "N/A".
                    if (this.SelCardName.IndexOf("QSCD") >= 0)
                    {
                        ctx.ConnectReader(this.SelReader, SCardShareMode.Shared, SCardProtocol.Any);
                        try
                        {
                            minidriverModule = new MinidriverModule("axaltocm.dll", this.SelReader, true);
                            this.SelPreostaloPokusaja = this.readPINRetriesCount(this.SelReader, ctx, 131, minidriverModule);
                            this.SelPreostaloPokusajaPuk = this.readPINRetriesCount(this.SelReader, ctx, 132, minidriverModule);
                            minidriverModule.Dispose();
                        }
                        catch
                        {
                            this.SelPreostaloPokusaja = "N/A";
                            this.SelPreostaloPokusajaPuk = "N/A";
                            try { if (minidriverModule != null) minidriverModule.Dispose(); } catch { }
                        }
                    }
                    else
                    {
                        // Other cards refresh only the PIN counter, from retriesLeft;
                        // SelPreostaloPokusajaPuk keeps its earlier value.
                        this.SelPreostaloPokusaja = retriesLeft.ToString();
                    }
                    // Retries remain when "11" has a PIN count above 0, or "18" has a PUK count
                    // above 1. The "N/A" tests come first, so int.Parse never sees that text.
                    // Example: "11" on a non-QSCD card with retriesLeft 2 gives "2", so State
                    // becomes "16". With retriesLeft 0, or any other MainPinState, control falls
                    // through to the handler below.
                    if (((this.MainPinState == "11") && (this.SelPreostaloPokusaja != "N/A") && (int.Parse(this.SelPreostaloPokusaja) > 0)) || ((this.MainPinState == "18") && (this.SelPreostaloPokusajaPuk != "N/A") && (int.Parse(this.SelPreostaloPokusajaPuk) > 1)))
                    {
                        if (this.MainPinState == "11")
                        {
                            this.State = "16";
                        }
                        else
                        {
                            this.State = "23";
                        }
                        if (this.cancelUponEvent.IsCancellationRequested)
                        {
                            return;
                        }
                        this.ProcessState();
                        return;
                    }
                    // Control passes to CardMonitor_CardRemovedInserted with a blank
                    // CardStatusEventArgs instead of a State being set here.
                    this.CardMonitor_CardRemovedInserted(this, new CardStatusEventArgs());

                }
            }
        }

        /// <summary>
        /// Captures the value of a G= component that starts the string or follows a comma, up to
        /// the next comma, ignoring case and leading spaces. For "CN=X Y, G=X, SN=Y" group v is
        /// "X".
        /// </summary>
        private static readonly Regex GnRegex = new Regex(@"(?:^|,)\s*G=(?<v>[^,]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Same shape for SN=, so the example above gives "Y". SERIALNUMBER= does not match,
        /// because SN must directly follow the start, a comma or spaces.
        /// </summary>
        private static readonly Regex SnRegex = new Regex(@"(?:^|,)\s*SN=(?<v>[^,]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Takes exactly 13 digits after SERIALNUMBER=PNORS-, case-insensitively and with no
        /// anchor, so the first such run anywhere in the string wins.
        /// </summary>
        private static readonly Regex JmbgRegex = new Regex(@"SERIALNUMBER=PNORS-(?<v>\d{13})", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Unlike the other patterns this one is case-sensitive. It matches ESUFL or ESUPL followed
        /// by exactly 12 digits anywhere, and v holds the prefix together with the digits.
        /// </summary>
        private static readonly Regex JikRegex = new Regex(@"(?<v>(?:ESUFL|ESUPL)\d{12})", RegexOptions.Compiled);

        private static readonly Regex MaticniBrojRegex = new Regex(@"(?:OID\.)?2\.5\.4\.97=MB:RS-(?<v>\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Same attribute with a VATRS- value; since the two patterns differ only in that prefix,
        /// one attribute value can feed at most one of them.
        /// </summary>
        private static readonly Regex PibRegex = new Regex(@"(?:OID\.)?2\.5\.4\.97=VATRS-(?<v>\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Finds an OID.&lt;dotted number&gt;= prefix at a word boundary; in "OID.2.5.4.97=..."
        /// group 1 is 2.5.4.97.
        /// </summary>
        private static readonly Regex OidPrefixRegex = new Regex(@"\bOID\.(\d+(?:\.\d+)*)=", RegexOptions.Compiled);


        
    /// <summary>
    /// Writes the issued certificate from SelIzdatiCertB64 into the new signing container and makes
    /// that container the default. It then has the server accept the reissue and finally removes
    /// the old signing and encryption containers, reported as six progress steps. Any failure sets
    /// State30Phase to "Greska" and shows the error.
    /// </summary>
    private void WriteCertificateToCard(object sender, EventArgs e)
    {
        ExecuteActionFromMenu(new MethodInvoker(delegate
        {
            string error = "";
            try
            {
                // Every minidriver call below needs the container count, so a zero or negative
                // count stops here before the card is touched.
                int totalContainers = this.SelTotalContainers;
                if (totalContainers <= 0)
                {
                    throw new Exception("Broj kontejnera kartice nije definisan (SmartCardData.json) za tip: " + this.SelCardType);
                }

                // The group is resolved from the same SelThumbprint, SelSerialNumber and container
                // count as in SendRenewRequest. SignContainerIndex receives the certificate; the
                // Old indexes name the containers deleted at the end.
                var group = ContainerNameHelper.ResolveNewGroup(this.SelThumbprint, this.SelSerialNumber, totalContainers);

                // The Base64 text is decoded and then compressed. A malformed string throws here
                // and ends in the catch as a ClientError.
                byte[] izdatiCert = CardWriteHelper.CompressCertificate(Convert.FromBase64String(this.SelIzdatiCertB64));
                string certFile = CardWriteHelper.GetSignCertFileName(group.SignContainerIndex);

                UpdateProgress(1, 6, "ProgressUpisSert");
                MinidriverModule m = new MinidriverModule("axaltocm.dll", this.SelReader, true);
                // The finally disposes the module and swallows any Dispose failure, so the write
                // error, if there is one, is what reaches the catch.
                try
                {
                    // The file goes into "mscp" under the name derived from the signing container
                    // index, authenticated with UserPINCached. A nonzero return becomes an
                    // exception that carries the minidriver's error text.
                    if (m.WriteCardFile(this.UserPINCached, "mscp", certFile, izdatiCert, ref error) != 0)
                    {
                        throw new Exception("Greska pri upisu sertifikata na karticu: " + error);
                    }
                }
                finally
                {
                    try { m.Dispose(); } catch { }
                }

                UpdateProgress(2, 6, "ProgressSetDefault");
                // error is cleared before each call so that text from an earlier step cannot leak
                // into the next exception message.
                error = "";
                m = new MinidriverModule("axaltocm.dll", this.SelReader, true);
                try
                {
                    if (m.SetDefaultAndValidContainerEx(group.SignContainerIndex, this.UserPINCached, totalContainers, ref error) != 0)
                    {
                        throw new Exception("Greska pri postavljanju default kontejnera: " + error);
                    }
                }
                finally
                {
                    try { m.Dispose(); } catch { }
                }

                UpdateProgress(3, 6, "ProgressPotpisivanjePotvrde");
                // The old certificate, found by SelThumbprint, signs the confirmation and supplies
                // the serial number, the thumbprint and the server host.
                X509Certificate2 oldCert = ContainerNameHelper.LoadFromUserStore(this.SelThumbprint);
                if (oldCert == null)
                {
                    throw new Exception("Stari sertifikat nije pronadjen u UserStore-u.");
                }
                // A null signed message is treated as a failure before anything is sent.
                string signedMessage = SignedMessageBuilder.BuildSignedMessage(oldCert);
                if (signedMessage == null)
                {
                    throw new Exception("Korisnik je odustao od PIN dijaloga.");
                }

                // The server host comes from the old certificate via CdpHelper; an empty host ends
                // the run before any network call.
                string cdpHost = CdpHelper.ExtractHostFromCdp(oldCert);
                if (string.IsNullOrEmpty(cdpHost))
                {
                    throw new Exception("CDP nije pronadjen u sertifikatu.");
                }

                UpdateProgress(4, 6, "ProgressSlanjeServeru");
                // SelRequestId is the value SendRenewRequest stored from the server's answer, or 0
                // if that answer had none.
                JObject payload = new JObject
                {
                    { "SignedMessage", signedMessage },
                    { "RequestId", this.SelRequestId },
                    { "SerijskiBrojSertifikata", oldCert.SerialNumber },
                    { "ThumbprintSertifikata", oldCert.Thumbprint }
                };

                // The async POST is awaited by blocking this thread. A missing Result key gives
                // null, which also counts as a failure.
                JObject res = HttpRenewalClient.PostJsonAsync(cdpHost, "CertificateReissueRequestKESPKCS10Accepted", payload).GetAwaiter().GetResult();
                string result = (res["Result"] != null) ? res["Result"].ToString() : null;
                // Returning here skips both deletions, so the old containers stay on the card
                // whenever the answer is not "OK". The finally still restores the panels.
                if (result != "OK")
                {
                    this.State30Phase = "Greska";
                    this.ShowError(result, res);
                    ApplyGreskaUI();
                    return;
                }

                UpdateProgress(5, 6, "ProgressBrisanjeSign");
                // The old signing container is deleted together with its certificate file, whose
                // name comes from the same helper used for the new one.
                string oldSignCertFile = CardWriteHelper.GetSignCertFileName(group.OldSignContainerIndex);
                error = "";
                m = new MinidriverModule("axaltocm.dll", this.SelReader, true);
                try
                {
                    if (m.DeleteContainer(group.OldSignContainerIndex, oldSignCertFile, null, this.UserPINCached, totalContainers, ref error) != 0)
                    {
                        throw new Exception("Greska pri brisanju starog signing kontejnera: " + error);
                    }
                }
                finally
                {
                    try { m.Dispose(); } catch { }
                }

                UpdateProgress(6, 6, "ProgressBrisanjeCrypt");
                error = "";
                m = new MinidriverModule("axaltocm.dll", this.SelReader, true);
                try
                {
                    // The old encryption container is deleted with no file name, unlike the
                    // signing one.
                    if (m.DeleteContainer(group.OldCryptContainerIndex, null, null, this.UserPINCached, totalContainers, ref error) != 0)
                    {
                        throw new Exception("Greska pri brisanju starog encryption kontejnera: " + error);
                    }
                }
                finally
                {
                    try { m.Dispose(); } catch { }
                }

                // The stored error key and response are cleared so the success UI shows no stale
                // error.
                this.State30Phase = "SuccessCardWrite";
                this.State30LastErrorKey = null;
                this.State30LastErrorResponse = null;
                ApplyCardWriteSuccessUI();
            }
            catch (Exception ex)
            {
                // An exception from any step, the server call included, is shown as a ClientError
                // with its message under Detail.
                this.State30Phase = "Greska";
                this.ShowError("ClientError", new JObject { { "Detail", ex.Message } });
                ApplyGreskaUI();
            }
            finally
            {
                // Panels must change on the UI thread. Invoke is used when the delegate runs
                // elsewhere, and both branches do the same work.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        this.pnlProgressBar.Visible = false;
                        this.SetWaitMessageKey(null);
                        this.pnlPotvrdaZanavljanja.BringToFront();
                        this.pnlPotvrdaZanavljanja.Dock = DockStyle.Fill;
                        this.pnlPotvrdaZanavljanja.ResumeLayout();
                    }));
                }
                else
                {
                    this.pnlProgressBar.Visible = false;
                    this.SetWaitMessageKey(null);
                    this.pnlPotvrdaZanavljanja.BringToFront();
                    this.pnlPotvrdaZanavljanja.Dock = DockStyle.Fill;
                    this.pnlPotvrdaZanavljanja.ResumeLayout();
                }
            }
        }));
    }



        
    /// <summary>
    /// Generates new signing and encryption key pairs on the card and builds a request from the
    /// signing key. It then signs a message with the old certificate and posts it with subject data
    /// taken from that certificate. An "OK" answer stores RequestId for WriteCertificateToCard and
    /// sets "OTPSent"; anything else sets "Greska".
    /// </summary>
    private void SendRenewRequest(object sender, EventArgs e)
    {
        ExecuteActionFromMenu(new MethodInvoker(delegate
        {
            try
            {
                int totalContainers = this.SelTotalContainers;
                if (totalContainers <= 0)
                {
                    throw new Exception("Broj kontejnera kartice nije definisan (SmartCardData.json) za tip: " + this.SelCardType);
                }

                var group = ContainerNameHelper.ResolveNewGroup(this.SelThumbprint, this.SelSerialNumber, totalContainers);

                UpdateProgress(1, 5, "ProgressGenerisanjeSign");
                string error = "";
                MinidriverModule m = new MinidriverModule("axaltocm.dll", this.SelReader, true);
                try
                {
                    // The signing pair goes into group.SignContainer as AT_KEYSIG with a 4096-bit
                    // modulus, and UserPINCached is passed for both PIN arguments.
                    if (m.GenerateRSAKeyPair(group.SignContainerIndex, group.SignContainer, 4096, RSA_KEY_TYPE.AT_KEYSIG, false, this.UserPINCached, this.UserPINCached, totalContainers, ref error) != 0)
                    {
                        throw new Exception("Greska pri generisanju signing kljuca: " + error);
                    }
                }
                finally
                {
                    try { m.Dispose(); } catch { }
                }

                UpdateProgress(2, 5, "ProgressGenerisanjeEnc");
                error = "";
                m = new MinidriverModule("axaltocm.dll", this.SelReader, true);
                try
                {
                    // The encryption pair goes into group.CryptContainer as AT_KEYEXC, under the
                    // same index scheme.
                    if (m.GenerateRSAKeyPair(group.CryptContainerIndex, group.CryptContainer, 4096, RSA_KEY_TYPE.AT_KEYEXC, false, this.UserPINCached, this.UserPINCached, totalContainers, ref error) != 0)
                    {
                        throw new Exception("Greska pri generisanju encryption kljuca: " + error);
                    }
                }
                finally
                {
                    try { m.Dispose(); } catch { }
                }

                UpdateProgress(3, 5, "ProgressGenerisanjeCSR");
                string errStr = "";
                // The request is built from the signing container just created, using SelSubject,
                // SelEmail and the reader, and the fixed string arguments pass through unchanged.
                // A null or empty return is a failure, with details in errStr.
                string pkcs10 = RequestCreator.createQCAPKCS10request(
                    true,                                    // isRequestForSmartCard
                    group.SignContainer,                     // keyContainerName
                    null,                                    // keyContainerPassword
                    this.SelSubject,                         // sSubject
                    this.SelReader,                          // deviceName
                    "Microsoft Base Smart Card Crypto Provider", // providerName
                    RequestCreator.keySpec.SignatureKeyType,                // keySpec
                    RequestCreator.keyLength.kl_4096,                       // selKeyLength
                    "AwIGwA==",                              // replaceSubstring
                    "MBYGCisGAQQBgjcKAwwGCCsGAQUFBwMC",       // SmartCardLogonOid
                    null,                                    // PhoneNumber
                    null,                                    // CertTypeReviveString
                    null,                                    // CertTypeIdentityString
                    null,                                    // BusinessCertTypeReviveString
                    this.SelEmail,                           // userEmail
                    null,                                    // OIDIstecaString
                    ref errStr);

                if (string.IsNullOrEmpty(pkcs10))
                {
                    throw new Exception("Greska pri generisanju CSR-a: " + errStr);
                }

                X509Certificate2 oldCert = ContainerNameHelper.LoadFromUserStore(this.SelThumbprint);
                if (oldCert == null)
                {
                    throw new Exception("Stari sertifikat nije pronadjen u UserStore-u.");
                }

                UpdateProgress(4, 5, "ProgressPotpisivanjeZahteva");
                string signedMessage = SignedMessageBuilder.BuildSignedMessage(oldCert);
                if (signedMessage == null)
                {
                    throw new Exception("Korisnik je odustao od PIN dijaloga.");
                }

                string cdpHost = CdpHelper.ExtractHostFromCdp(oldCert);
                if (string.IsNullOrEmpty(cdpHost))
                {
                    throw new Exception("CDP nije pronadjen u sertifikatu — nije moguce odrediti server URL.");
                }

                UpdateProgress(5, 5, "ProgressSlanjeServeru");
                // Requested validity in whole years is the days left on the old certificate
                // divided by 365.25, rounded up, with a minimum of 1. Example: 400 days gives
                // 1.095, so 2; 100 days gives 1; an expired certificate gives 0 or less and is
                // raised to 1.
                int duzinaTrajanja = (int)Math.Ceiling((oldCert.NotAfter - DateTime.Now).TotalDays / 365.25);
                if (duzinaTrajanja < 1) duzinaTrajanja = 1;

                // Jezik is "EN" only when SelJezik is exactly "ENG"; every other value sends "SR".
                JObject payload = new JObject
                {
                    { "SignedMessage", signedMessage },
                    { "SerijskiBrojSertifikata", oldCert.SerialNumber },
                    { "PKCS10", pkcs10 },
                    { "Ime", this.ExtractGivenName(oldCert) },
                    { "Prezime", this.ExtractSurname(oldCert) },
                    { "JMBG", this.ExtractJmbg(oldCert) },
                    { "MaticniBroj", this.ExtractMaticniBroj(oldCert) },
                    { "PIB", this.ExtractPib(oldCert) },
                    { "Email", this.SelEmail },
                    { "JIK", this.ExtractJik(oldCert) },
                    { "DuzinaTrajanja", duzinaTrajanja },
                    { "SifraUredjaja", "A0" },
                    { "Jezik", (this.SelJezik == "ENG") ? "EN" : "SR" }
                };

                JObject res = HttpRenewalClient.PostJsonAsync(cdpHost, "AddCertificateRequestRenewPKCS10KESOTP", payload).GetAwaiter().GetResult();
                string result = (res["Result"] != null) ? res["Result"].ToString() : null;
                if (result == "OK")
                {
                    // The RequestId is kept for the confirmation request in
                    // WriteCertificateToCard; if the answer lacks it, 0 is stored.
                    this.SelRequestId = (res["RequestId"] != null) ? res["RequestId"].Value<int>() : 0;
                    this.State30Phase = "OTPSent";
                    this.State30LastErrorKey = null;
                    this.State30LastErrorResponse = null;
                    ApplyOTPSentUI();
                }
                else
                {
                    this.State30Phase = "Greska";
                    this.ShowError(result, res);
                    ApplyGreskaUI();
                }
            }
            catch (Exception ex)
            {
                this.State30Phase = "Greska";
                this.ShowError("ClientError", new JObject { { "Detail", ex.Message } });
                ApplyGreskaUI();
            }
            finally
            {
                // The confirmation panel is restored on the UI thread, through Invoke when called
                // from another thread.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        this.pnlProgressBar.Visible = false;
                        this.pnlPotvrdaZanavljanja.BringToFront();
                        this.pnlPotvrdaZanavljanja.Dock = DockStyle.Fill;
                        this.pnlPotvrdaZanavljanja.ResumeLayout();
                    }));
                }
                else
                {
                    this.pnlProgressBar.Visible = false;
                    this.pnlPotvrdaZanavljanja.BringToFront();
                    this.pnlPotvrdaZanavljanja.Dock = DockStyle.Fill;
                    this.pnlPotvrdaZanavljanja.ResumeLayout();
                }
            }
        }));
    }
    }
}
