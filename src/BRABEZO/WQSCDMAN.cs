/*
 * Watches PC/SC readers and cards, reads certificate and PIN-retry details from each inserted card
 * through a minidriver module, and refreshes the form. A global device monitor and one card
 * monitor per reader only record the event time, cancel the current token source and raise
 * NeedToUpdate. A BackgroundWorker loop polls that flag, waits out the debounce window, makes a
 * fresh token and calls UpdateUIUponEvent. That method shows the wait panel on the UI thread, then
 * runs FillStateVariables, CalculateState, ProcessState and RestartAllMonitors on a task. These
 * fields are shared without locks between the monitor threads, the worker thread, the task and the
 * UI thread.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MinidriverInteropLib;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using PCSC;
using PCSC.Monitoring;
using PCSC.Iso7816;
using System.ComponentModel;
using System.IO.Compression;
using BRABEZO.Properties;
using System.Net.Http;

#endregion

namespace BRABEZO {
    public partial class WQSCDMAN : Form {
        #region Declaring Variables

        // UI state variables
        private List<string> Readers;
        /// <summary>
        /// Counts readers in the last pass whose card yielded a certificate owner.
        /// ResetStateVariables sets it back to 0.
        /// </summary>
        private int ActiveCards;
        /// <summary>
        /// Only reset to 0 here, together with SelTotalContainers, at the start of each pass.
        /// </summary>
        private int SelRequestId;
        private int SelTotalContainers;
        private string State30Phase;
        private string State30LastErrorKey;
        private Newtonsoft.Json.Linq.JObject State30LastErrorResponse = null;
        private string LastWaitMessageKey;
        private string LastProgressIntroKey;
        private string LastProgressStatusKey;
        private int LastProgressStep;
        private int LastProgressTotalSteps;

        // Cancellation of the current update pass; cancelled on every device or card event.
        private CancellationTokenSource cancelUponEventSource;
        /// <summary>
        /// Copied from cancelUponEventSource and replaced together with it at the start of each
        /// pass. It is also passed to Task.Factory.StartNew, so a pass cancelled before its task
        /// starts never runs.
        /// </summary>
        private CancellationToken cancelUponEvent;

        // validity state
        private string State = "09";
        /// <summary>
        /// State codes are kept as strings. wQSCDMAN_Load sets State to "25" when a prerequisite
        /// check fails.
        /// </summary>
        private string LastState = "09";
        private string MainPinState = "11";
        /// <summary>
        /// Holds the language list loaded from resources in the constructor. It becomes the data
        /// source of cmbJezici.
        /// </summary>
        private JArray jJezici = new JArray();
        private JArray jState = new JArray();
        /// <summary>
        /// Card data resource. GetTotalContainers reads its "Containers" object, which maps a card
        /// type to its container count.
        /// </summary>
        private JObject jCardData = new JObject();
        private JArray jStatesTransitions = new JArray();
        private JArray jDictionary = new JArray();

        // selected cached values
        private string SelJezik = "CPB";
        /// <summary>
        /// Sel* values are copied from the New* values only after an owner was read from a card.
        /// With several readers, the last reader that succeeds in a pass overwrites the earlier
        /// ones.
        /// </summary>
        private string SelReader = "";
        private string SelCardName = "";
        private string SelCardType = "";
        private string SelAtrCode = "";
        private string SelSerialNumber = "";
        private string SelOwner = "";
        private string SelValidFrom = "";
        private string SelValidTo = "";
        private string SelRemainPIN = "";
        private string SelRemainPIN1 = "";
        private string SelRemainPIN3 = "";
        private string SelRemainPUK = "";
        private string SelPreostaloPokusaja = "";
        private string SelPreostaloPokusajaPuk = "";
        // new cached values
        private string NewReader = "";
        private string NewAtrCode = "";
        private string NewSerialNumber = "";
        private string NewCardName = "";
        private string NewCardType = "";
        private string NewOwner = "";
        private string NewValidFrom = "";
        private string NewValidTo = "";
        private string NewKeySize = "";
        private string SelKeySize = "";
        private string NewSubject = "";
        private string SelSubject = "";
        private string NewEmail = "";
        private string SelEmail = "";
        private string NewThumbprint = "";
        private string SelThumbprint = "";
        private string UserPINCached = "";

        private string SelIzdatiCertB64 = "";
        /// <summary>
        /// For the one card type handled specially in readPINRetriesCount, a pass waits until this
        /// is non-empty. The card type, serial number and "|" prefix is stripped before the PIN is
        /// verified, and the field is cleared when verification fails.
        /// </summary>
        private string PinCached = "";
        /// <summary>
        /// Starts true so the worker runs a first pass as soon as it starts.
        /// </summary>
        private bool NeedToUpdate = true;

        // Timestamp of the most recent PC/SC device or card event. Used by the background worker
        // to wait until (now - lastEventTime) >= DebounceWindowMs before re-reading the card.
        private DateTime lastEventTime = DateTime.MinValue;
        /// <summary>
        /// Worked example: events at t=0 and t=300 ms push the first read to at least t=800 ms,
        /// because every event moves lastEventTime.
        /// </summary>
        private const int DebounceWindowMs = 500;

        // Event handling
        private PCSC.Monitoring.DeviceMonitor deviceMonitor;
        /// <summary>
        /// An entry may hold null after a failed start. startMonitor treats a null entry like a
        /// missing one and creates a new monitor.
        /// </summary>
        private Dictionary<string, SCardMonitor> DcardMonitor = new Dictionary<string, SCardMonitor>() { };
        // BackgroundWorker for event handling
        private BackgroundWorker bkgW;
        // Flag to indicate if work is in progress
        private bool WorkInProgress = false;

        private event EventHandler ActionUponPINEnterAndVerified;
        #endregion

        #region Controls

        private IContainer components;
        private PictureBox imgStatusSign;
        private Label lblStatusVeze;
        private Panel pnlInfoQSCD;
        private Label lblTip;
        private Panel pnlInfoCert;
        private Label lblPUK;
        private Label lblPIN;
        private Label lblVdo;
        private Label lblVod;
        private Label lblVlasnik;
        private Button btnPromeniPIN;
        private Button btnOtkljucajUredjaj;
        private Button btnPomoc;
        private Panel pnlIntro;
        private Panel pnlChangePIN;
        private Button btnPotvrdi;
        private Button btnNazad;
        private TextBox tbPotvrdaPin;
        private TextBox tbNoviPin;
        private TextBox tbTrenutniPin;
        private Panel pnlInfoPIN;
        private Label lblPin1;
        private Label lblPin2;
        private Label lblPin3;
        private Label lblPin4;
        private Label lblPin5;
        private Button btnShowPotvrdaPin;
        private Button btnShowNoviPin;
        private Button btnShowTrenutniPin;
        private Panel pnlUspesnaPotvrda;
        private Button btnOK;
        private Label lblPorukaRezultat;
        private TableLayoutPanel tlpMain;
        private ComboBox cmbJezici;
        private Panel pnlContainer;
        private Panel pnlWait;
        private PictureBox pctLoading;
        private Panel pnlHeader;
        private PictureBox pbLogo;
        private Label lblTipL;
        private Label lblVlasnikL;
        private Label lblVdoL;
        private Label lblVodL;
        private Label label1;
        private Label label4;
        private Label label3;
        private Label label2;
        private Panel panel1;
        private Label lblBrPIN;
        private Label lblUPUK;
        private Label lblUPIN;
        private Label lblBrPUK;
        private Label label7;
        private Label label6;
        private Label label5;
        private Panel pnlIntroNOK;
        private Panel panel3;
        private Label lblNOkPoruka;
        private PictureBox imgStatusConnNok;
        private Button btnResetuj;
        private Label lblResetujUputstvo;
        private Label lblErrorPINConfirm;
        private Label lblErrorNewPIN;
        private Label lblErrorPINPUK;
        private Panel UnosPINZaVerif;
        private Label lblUnosPin830;
        private Button btnEnterPINforCheck;
        private Button btnOdustaniPIN;
        private Label lblErrorPINVerif;
        private Label label8;
        private Button btnShowVerifPIN;
        private TextBox tbVerifPIN;
        private Label lblWrongPIN840;
        private Panel pnlIntroZanavljanje;
        private Panel pnlInfoQSCDZan;
        private PictureBox imgStatusSignZan;
        private Label lblTipLZan;
        private Label lblTipZan;
        private Label label4Zan;
        private Panel pnlInfoCertZan;
        private Label lblVlasnikLZan;
        private Label lblVlasnikZan;
        private Label label1Zan;
        private Label lblVodLZan;
        private Label lblVodZan;
        private Label label2Zan;
        private Label lblVdoLZan;
        private Label lblVdoZan;
        private Label label3Zan;
        private Label lblStatusVezeZan;
        private LinkLabel lnkZanoviPoruka;
        private Button btnZanoviURokuTrajanja;
        private Panel panel1Zan;
        private Label lblPINZan;
        private Label lblBrPINZan;
        private Label lblUPINZan;
        private Label lblWrongPIN840Zan;
        private Label lblPUKZan;
        private Label lblBrPUKZan;
        private Label lblUPUKZan;
        private Button btnPromeniPINZan;
        private Button btnOtkljucajUredjajZan;
        private Button btnPomocZan;
        private Panel pnlPotvrdaZanavljanja;
        private Label lblZanavljanjeUvod;
        private Label lblZanavljanjeAtributi;
        private Panel pnlAtributiContainer;
        private Panel pnlProgressBar;
        private Label lblProgressIntro;
        private Label lblProgressStatus;
        private ProgressBar pbProgress;
        private PictureBox pctProgressLoading;
        private Label lblSepZan2_1;
        private Label lblZanavljanjeOTPInstrukcija;
        private Label lblSepZan2_2;
        private Button btnPotvrdiReizdavanje;
        private Label lblSepZan2_3;
        private TextBox tbOTPKod;
        private Label lblOTPKod;
        private Label lblSepZan2_4;
        private Button btnNazadZan2;
        private Button btnVerifikujOTP;
        private Label lblZanavljanjeUspeh;
        private Label lblZanavljanjeGreska;
        private Label lblWaitMessage;

        #endregion

        private Color clrOK = Color.FromArgb(183, 213, 158);
        private Color clrNOK = Color.FromArgb(255, 230, 230);
        private Color clrBorderButton = Color.FromArgb(52, 113, 126);
        private Color clrButtonDisabled = Color.FromArgb(143, 173, 179);

        /// <summary>
        /// Konstruktor forme WQSCDMAN.
        /// </summary> 
        public WQSCDMAN()
        {
            // Ucitavanje resursa
            jCardData = JObject.Parse(Encoding.ASCII.GetString(Resources.SmartCardData));
            // SmartCardData and StatesTransitions are decoded as ASCII, and Dictionary and Jezici
            // as UTF-8. Each resource must hold valid JSON, or the constructor throws.
            jStatesTransitions = JArray.Parse(Encoding.ASCII.GetString(Resources.StatesTransitions));
            jDictionary = JArray.Parse(Encoding.UTF8.GetString(Resources.Dictionary));
            jJezici = JArray.Parse(Encoding.UTF8.GetString(Resources.Jezici));

            // The resources are loaded before InitializeComponent, so the JSON fields are ready
            // before any control handler can run.
            InitializeComponent();
            // Inicijalizacija jezika
            cmbJezici.DisplayMember = "value";
            cmbJezici.ValueMember = "key";
            // DisplayMember and ValueMember are set before DataSource so the combo binds each
            // Jezici item's "value" as text and its "key" as the selected value.
            cmbJezici.DataSource = jJezici.ToObject<List<Jezici>>();

            // An initial source exists so that monitor events arriving before the first pass can
            // call Cancel without a null source.
            cancelUponEventSource = new CancellationTokenSource();
            cancelUponEvent = cancelUponEventSource.Token;

            // The worker is only created here. Its DoWork handler is attached in wQSCDMAN_Load,
            // and only when the prerequisite checks pass.
            bkgW = new BackgroundWorker();
        }

        /// <summary>
        /// Converts a JSON array to a Dictionary.
        /// </summary>
        /// <param name="jarr">JSON array to convert.</param>
        /// <returns>Converted Dictionary.</returns>
        private Dictionary<string, string> JarrayToDictionary(JArray jarr)
        {
            // Every element must be an object with "key" and "value". A missing property throws
            // NullReferenceException from ToString, a non-object element throws
            // InvalidCastException in the foreach, and a duplicate key makes Dictionary.Add throw
            // ArgumentException.
            var dict = new Dictionary<string, string>();
            foreach (JObject item in jarr)
            {
                dict.Add(item["key"].ToString(), item["value"].ToString());
            }
            return dict;
        }
        /// <summary>
        /// Handles the loading of the main window.
        /// </summary>
        /// <param name="sender">Event sender.</param> 
        /// <param name="e">Event arguments.</param>        
        private void wQSCDMAN_Load(object sender, EventArgs e) {
            // Reads the language key bound in the constructor, so the combo must already have a
            // selected item.
            SelJezik = cmbJezici.SelectedValue.ToString();

            var v = Application.ProductVersion.Split('.');
            string version = v[0] + "." + v[1];
            this.Text += " " + version;

            // Provera da li je instaliran .NET Framework 4.5 ili novije i Minidriver
            if (!Check45IsPresent() || !CheckMinidriver()) {

                // Postavljanje stanja na kome ce se desiti akcija
                State = "25";
                // Obrada stanja
                ProcessState();
                // On this path no device monitor, card monitor or worker is started, so card
                // events are never processed.
                return;
            }

            // Global PC/SC device monitor — one instance regardless of reader count. Per-reader
            // card monitors are spawned/torn down by startMonitor/stopMonitor/RestartAllMonitors.
            deviceMonitor = new DeviceMonitor(ContextFactory.Instance, SCardScope.System);
            deviceMonitor.StatusChanged += DeviceMonitor_StatusChanged;
            deviceMonitor.MonitorException += DeviceMonitor_MonitorException;
            // Monitoring starts before the worker runs, so events that arrive during start-up
            // already set NeedToUpdate and cancel the initial token.
            deviceMonitor.Start();

            bkgW.DoWork += BkgW_DoWork;

            // The first pass begins almost at once: NeedToUpdate starts true and lastEventTime is
            // MinValue, so the debounce wait is skipped.
            bkgW.RunWorkerAsync();
        }

        /// <summary>
        /// BackgroundWorker DoWork. Läuft im Background Thread parallel zum UI Thread.
        /// </summary>
        /// <param name="sender">Argument Sender.</param>
        /// <param name="e">Argument e.</param>
        private void BkgW_DoWork(object sender, DoWorkEventArgs e)
        {
            // Ends once btnResetuj_Click has put a new worker in its place.
            while (sender == bkgW)
            {
                // Pruefen ob Aenderungen eingepflegt werden muessen UND ob die UI Arbeiter beschaeftigt sind
                if (NeedToUpdate && !WorkInProgress)
                {
                    // Auf Debounce-Fenster warten
                    while ((DateTime.UtcNow - lastEventTime).TotalMilliseconds < DebounceWindowMs)
                    {
                        // Polls in 100 ms steps. Each new event moves lastEventTime forward, so a
                        // burst of events is answered by one pass only.
                        Thread.Sleep(100);
                    }
                    // Flagge von Aenderungen wieder auf false zuruecksetzen
                    NeedToUpdate = false;

                    // Fresh cancellation token for this update pass.
                    cancelUponEventSource = new CancellationTokenSource();
                    // A cancelled CancellationTokenSource cannot be reset, so each pass gets a new
                    // one. Events that arrive during the pass cancel this source and set
                    // NeedToUpdate again, which causes a follow-up pass.
                    cancelUponEvent = cancelUponEventSource.Token;

                    // Startzustand protokollieren
                    DiagnosticLogger.Log("FILL_VARS", "Start State=" + State);

                    // Aender die UI nach Bedarf wenn etwas passierte
                    UpdateUIUponEvent();
                }

                // Idle poll interval of the loop, used whether or not a pass was started.
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Startet eine Karten Monitoring fuer einen bestimmten Kartenleser.
        /// </summary>
        /// <param name="citac">Kartenleser name.</param>
        public void startMonitor(string citac)
        {
            try
            {
                // Leaves a reader alone when a monitor object is already stored for it, so
                // repeated calls do not attach duplicate handlers.
                if (!DcardMonitor.ContainsKey(citac) || DcardMonitor[citac] == null)
                {
                    SCardMonitor monitor = new SCardMonitor(
                       ContextFactory.Instance,
                       SCardScope.System);

                    // Insertion and removal share one handler, because both only trigger a
                    // debounced re-read.
                    monitor.CardInserted += CardMonitor_CardRemovedInserted;
                    monitor.CardRemoved += CardMonitor_CardRemovedInserted;

                    monitor.Start(citac);
                    // The monitor is stored only after Start returns without throwing.
                    DcardMonitor[citac] = monitor;
                }
            }

            catch
            {
                SCardMonitor f;
                DcardMonitor.TryGetValue(citac, out f);
                if (f != null)
                {
                    if (f.Monitoring)
                    {
                        f.CardRemoved -= CardMonitor_CardRemovedInserted;
                        f.CardInserted -= CardMonitor_CardRemovedInserted;
                        f.Cancel();
                        f.Dispose();
                    }
                    // mark null so future starts recreate correctly
                    DcardMonitor[citac] = null;
                }
            }
        }

        /// <summary>
        /// Pausiert alle aktiven Karten Monitoring.
        /// </summary>
        private void stopMonitor()
        {
            // The loop only reads the dictionary. The entries are removed by Clear after the loop,
            // because changing the dictionary while enumerating it would throw.
            foreach(var m in DcardMonitor)
            {
                var f = DcardMonitor[m.Key];
                if (f != null)
                {
                    // Only monitors that are still running are unsubscribed and disposed. Every
                    // entry is then dropped by Clear.
                    if (f.Monitoring)
                    {
                        f.CardRemoved -= CardMonitor_CardRemovedInserted;
                        f.CardInserted -= CardMonitor_CardRemovedInserted;
                        f.Cancel();
                        f.Dispose();
                    }
                }
            }
            DcardMonitor.Clear();
        }

        /// <summary>
        /// Restarts card monitors for all known readers after an update pass, so that
        /// each reader gets a fresh monitor.
        /// </summary>
        private void RestartAllMonitors()
        {
            // Unlike stopMonitor, this unsubscribes and disposes every non-null monitor and
            // cancels only the running ones. A failure on one monitor does not stop cleanup of the
            // rest.
            foreach (var m in DcardMonitor)
            {
                var f = m.Value;
                if (f != null)
                {
                    try
                    {
                        f.CardRemoved -= CardMonitor_CardRemovedInserted;
                        f.CardInserted -= CardMonitor_CardRemovedInserted;
                        if (f.Monitoring)
                        {
                            f.Cancel();
                        }
                        f.Dispose();
                    }
                    catch
                    {
                        // best-effort cleanup; ignore handle-state exceptions
                    }
                }
            }
            DcardMonitor.Clear();

            // Readers is null only before the first pass. After a pass it is at least the empty
            // list set by ResetStateVariables.
            if (Readers != null)
            {
                // Monitors are recreated only for the readers found in the last pass. A reader
                // that has disappeared gets no new monitor until a device event and the next pass
                // list it again.
                foreach (var reader in Readers)
                {
                    startMonitor(reader);
                }
            }

            DiagnosticLogger.Log("MONITOR_RESTART", "All monitors restarted at State=" + State);
        }
        /// <summary>
        /// PC/SC global device change handler. One handler covers all reader attach/detach
        /// events — the per-reader card monitor (CardMonitor_CardRemovedInserted) handles
        /// card insertion / removal on its own SCardMonitor instance.
        /// </summary>
        private void DeviceMonitor_StatusChanged(object sender, DeviceChangeEventArgs e)
        {
            // The time is stamped first so the debounce window counts from this event.
            lastEventTime = DateTime.UtcNow;
            int attached = 0;
            int detached = 0;
            try
            {
                // The attach and detach counts only feed the log line. Errors while counting are
                // ignored so the event is still handled.
                if (e != null && e.AttachedReaders != null) attached = e.AttachedReaders.Count();
                if (e != null && e.DetachedReaders != null) detached = e.DetachedReaders.Count();
            }
            catch { }
            DiagnosticLogger.Log("DEVICE_CHANGE", "Attached=" + attached + " Detached=" + detached + " State=" + State);

            // Cancel the current update pass so the next one starts after this event.
            if (!cancelUponEventSource.IsCancellationRequested)
            {
                // A pass in progress checks this token between steps and leaves its reader loop.
                // Later events in the same pass find the source already cancelled.
                cancelUponEventSource.Cancel();
            }

            // Handled by BkgW_DoWork's polling loop, which starts the next pass after the debounce
            // window.
            NeedToUpdate = true;
        }

        /// <summary>
        /// PC/SC global monitor exception handler. Logs errors thrown by the monitoring loop.
        /// </summary>
        private void DeviceMonitor_MonitorException(object sender, DeviceMonitorExceptionEventArgs e)
        {
            string msg = "?";
            try { if (e != null && e.Exception != null) msg = e.Exception.Message; } catch { }
            // The error is only logged, so a failing device monitor is not restarted here.
            DiagnosticLogger.Log("ERROR", "DeviceMonitor exception: " + msg);
        }

        /// <summary>
        /// Per-reader card insert/remove handler. Each SCardMonitor instance is bound to one
        /// reader; the firing instance's reader name comes back via CardStatusEventArgs.
        /// </summary>
        private void CardMonitor_CardRemovedInserted(object sender, CardStatusEventArgs e)
        {
            // Same bookkeeping as DeviceMonitor_StatusChanged: stamp the time for the debounce,
            // log, cancel the current pass and request a new one.
            lastEventTime = DateTime.UtcNow;
            string rdrName = "?";
            try { if (e != null) rdrName = e.ReaderName ?? "?"; } catch { }
            DiagnosticLogger.Log("CARD_EVENT", "Reader='" + rdrName + "' State=" + State);
            // Same as DeviceMonitor_StatusChanged — cancel the current update pass.
            if (!cancelUponEventSource.IsCancellationRequested)
            {
                cancelUponEventSource.Cancel();
            }
            NeedToUpdate = true;
        }
        #region Update Activities
        /// <summary>
        /// Updates the UI upon event.
        /// </summary>  
        private void UpdateUIUponEvent() {
            // Called from the worker thread, so it re-enters itself on the UI thread through
            // Invoke before touching any control.
            if (this.InvokeRequired) {
                // Prebacivanje rada na UI Thread
                this.Invoke((MethodInvoker)(() => {
                    UpdateUIUponEvent();}));
                return;
            }
            SetWaitMessageKey("AzuriranjeStanjaKartice");

            // The wait panel is brought to the front and filled to the whole form, so it covers
            // the other panels while the card is read.
            pnlWait.BringToFront();

            pnlWait.Dock = DockStyle.Fill;
            pnlWait.ResumeLayout();

            // The card reading runs on a thread-pool task so the UI thread stays responsive during
            // the slow PC/SC and minidriver calls.
            Task.Factory.StartNew(() =>
            {
                WorkInProgress = true;
                try
                {
                    // Daten von den Kartenlesern einlesen
                    try
                    {
                        // A failure here is logged and the pass goes on. CalculateState then works
                        // with the reset values plus whatever readers were handled before the
                        // failure.
                        FillStateVariables();
                    }
                    catch (Exception ex)
                    {
                        // Ohne PC/SC Dienst oder Leserliste: Zustand ohne Karte anzeigen
                        DiagnosticLogger.Log("ERROR", "FillStateVariables: " + ex.Message);
                    }

                    // Den aktuellen Zustand ermitteln auf Basis von alles oben
                    CalculateState();

                    // Den aktuellen Zustand verarbeiten
                    ProcessState();

                    // Monitore nach dem Lesen neu starten
                    RestartAllMonitors();

                    WorkInProgress = false;
                }
                catch (Exception ex)
                {
                    // WorkInProgress is cleared here too, or the worker loop would never start
                    // another pass after an error.
                    DiagnosticLogger.Log("ERROR", "UpdateUIUponEvent: " + ex.Message);
                    WorkInProgress = false;
                }
            }, cancelUponEvent);
        }

        /// <summary>
        /// Resets state variables.
        /// </summary>
        private void ResetStateVariables() {

            // Readers becomes an empty list rather than null, so RestartAllMonitors can always
            // loop over it after a pass.
            Readers = new List<string>();
            ActiveCards = 0;

            SelReader = "";
            SelCardName = "";
            SelCardType = "";
            SelAtrCode = "";
            SelSerialNumber = "";
            SelOwner = "";
            SelValidFrom = "";
            SelValidTo = "";
            SelRemainPIN = "";
            SelRemainPIN1 = "";
            SelRemainPIN3 = "";
            SelRemainPUK = "";
            SelPreostaloPokusaja = "";
            // New cached values
            NewReader = "";
            NewAtrCode = "";
            NewSerialNumber = "";
            NewCardName = "";
            NewCardType = "";
            NewOwner = "";
            NewValidFrom = "";
            NewValidTo = "";
            NewKeySize = "";
            SelKeySize = "";
            NewSubject="";
            SelSubject = "";
            NewEmail = "";
            SelEmail = "";
            NewThumbprint = "";
            SelThumbprint = "";
            SelRequestId = 0;
            SelTotalContainers = 0;
        }

        /// <summary>
        /// Method used to read all values from the sc reader.
        /// </summary>       
        private void FillStateVariables() {
            //Resetovati state varijable
            ResetStateVariables();

            //Uzimanje svih uredjaja za sc, ako ih ima
            if (!cancelUponEvent.IsCancellationRequested)
            {
                // The context uses User scope, while the device and card monitors use System
                // scope. The context is disposed when the pass ends, even on break.
                using (var ctx = PCSC.ContextFactory.Instance.Establish(PCSC.SCardScope.User))
                {
                    if (!cancelUponEvent.IsCancellationRequested)
                    {
                        // An exception from GetReaders leaves Readers empty and goes up to
                        // UpdateUIUponEvent, which logs it.
                        Readers = ctx.GetReaders().ToList();
                        if (!cancelUponEvent.IsCancellationRequested)
                        {
                            foreach (var reader in Readers)
                            {
                                // Cancellation is checked before each step. A break leaves the
                                // Sel* values from readers already handled in this pass.
                                if (cancelUponEvent.IsCancellationRequested)
                                {
                                    break;
                                }
                                //Pokusaj da se iscita odgovarajuci sc -> izuzetak u slucaju da nema nijednog sc-a
                                // Vars that need to be defined before first possible abort.
                                NewReader = reader;
                                NewAtrCode = "";
                                NewSerialNumber = "";
                                NewCardName = "";
                                NewCardType = "";
                                NewOwner = "";
                                NewValidFrom = "";
                                NewValidTo = "";

                                // Starts as null so the finally block disposes a module only when
                                // one was created.
                                MinidriverInteropLib.MinidriverModule mdModule = null;

                                try
                                {
                                    if (cancelUponEvent.IsCancellationRequested)
                                    {
                                        break;
                                    }

                                    //Jedna mala Provera da proverimo status konekcije
                                    if (!ctx.ConnectReader(reader, PCSC.SCardShareMode.Shared, PCSC.SCardProtocol.Any).IsConnected)
                                    {
                                        // A reader that cannot be connected is skipped without any
                                        // further reads.
                                        continue;
                                    }
                                    // Connects again and disconnects with Leave, so the card is
                                    // not reset before the minidriver module opens it.
                                    ctx.ConnectReader(reader, PCSC.SCardShareMode.Shared, PCSC.SCardProtocol.Any).Disconnect(PCSC.SCardReaderDisposition.Leave);

                                    //inicijalizacija mdModule da procita vrednosti u mscp citaoca
                                    mdModule = new MinidriverInteropLib.MinidriverModule("axaltocm.dll", NewReader, ref NewAtrCode, ref NewSerialNumber, true);

                                    //preuzimanje tipa kartice 
                                    CheckCardType();

                                    if (cancelUponEvent.IsCancellationRequested)
                                    {
                                        break;
                                    }

                                    // Readers whose card name is "N/A" or whose card type is empty
                                    // get no certificate read and do not count as active cards.
                                    if (NewCardName != "N/A" && NewCardType != string.Empty)
                                    {
                                        if (cancelUponEvent.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        ReadCertificate(mdModule);

                                        if (cancelUponEvent.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        // NewOwner is non-empty only when a container's
                                        // certificate passed the issuer check in
                                        // TryReadAndPopulateFromContainer.
                                        if (NewOwner != String.Empty)
                                        {
                                            //Ako nema greske i ukoliko su procitani prethodna tri polja prebacuju se u staru promenljivu
                                            //za PIN se sufiksuje ime kartice i serijski broj
                                            //citanje preostalih pokusaja za PIN
                                            SelAtrCode = NewAtrCode;
                                            SelSerialNumber = NewSerialNumber;
                                            SelCardName = NewCardName;
                                            SelCardType = NewCardType;
                                            SelTotalContainers = GetTotalContainers(SelCardType);
                                            SelOwner = NewOwner;
                                            SelValidFrom = NewValidFrom;
                                            SelValidTo = NewValidTo;
                                            SelKeySize = NewKeySize;
                                            SelSubject = NewSubject;
                                            SelEmail = NewEmail;
                                            SelThumbprint = NewThumbprint;

                                            // SelCardType is assigned above before any PIN read,
                                            // because readPINRetriesCount branches on SelCardType
                                            // and not on NewCardType.
                                            Obezbedi_Unos_RevB();

                                            // Card names that contain "QSCD" query references 131
                                            // and 132 for PIN and PUK. Other cards query 17 and
                                            // fall back to 129 when the first query gives "N/A".
                                            if (SelCardName.IndexOf("QSCD") >= 0)
                                            {
                                                if (cancelUponEvent.IsCancellationRequested)
                                                {
                                                    break;
                                                }
                                                SelRemainPIN3 = readPINRetriesCount(NewReader, ctx, 131, mdModule);
                                                // SelRemainPIN always mirrors the counter of the
                                                // branch that was taken.
                                                SelRemainPIN=SelRemainPIN3;

                                                if (cancelUponEvent.IsCancellationRequested)
                                                {
                                                    break;
                                                }
                                                SelRemainPUK = readPINRetriesCount(NewReader, ctx, 132, mdModule);
                                            }
                                            else
                                            {
                                                if (cancelUponEvent.IsCancellationRequested)
                                                {
                                                    break;
                                                }
                                                SelRemainPIN1 = readPINRetriesCount(NewReader, ctx, 17, mdModule);

                                                if (cancelUponEvent.IsCancellationRequested)
                                                {
                                                    break;
                                                }
                                                if (SelRemainPIN1 == "N/A")
                                                    SelRemainPIN1 = readPINRetriesCount(NewReader, ctx, 129, mdModule);

                                                if (cancelUponEvent.IsCancellationRequested)
                                                {
                                                    break;
                                                }
                                                SelRemainPIN = SelRemainPIN1;
                                            }

                                            if (cancelUponEvent.IsCancellationRequested)
                                            {
                                                break;
                                            }

                                            // SelReader is set only at the end, so a read
                                            // cancelled halfway leaves the reader from an earlier
                                            // successful card, or "".
                                            SelReader = NewReader;

                                            ActiveCards += 1;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An error on one reader is logged and the loop moves on to
                                    // the next reader, unless the pass was cancelled.
                                    DiagnosticLogger.Log("ERROR", "FillStateVariables reader='" + (NewReader ?? "?") + "': " + ex.Message);
                                    if (cancelUponEvent.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                }
                                finally
                                {
                                    // The module is disposed on every path, including continue and
                                    // break. Errors while disposing are ignored so they cannot
                                    // hide the original one.
                                    try { if (mdModule != null) mdModule.Dispose(); }
                                    catch { }
                                }

                                if (cancelUponEvent.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of certificate containers for the card type, as listed
        /// under "Containers" in the card data resource; 0 when unknown.
        /// </summary>
        /// <param name="cardType">Card type.</param>
        private int GetTotalContainers(string cardType)
        {
            if (string.IsNullOrEmpty(cardType))
            {
                return 0;
            }

            // Returns 0 when the resource has no "Containers" object.
            JObject containers = jCardData["Containers"] as JObject;
            if (containers == null)
            {
                return 0;
            }

            JToken count = containers[cardType];
            if (count != null)
            {
                // The value must convert to int. Otherwise the cast throws and the caller's
                // handler deals with it.
                return (int)count;
            }

            foreach (JProperty prop in containers.Properties())
            {
                // Fallback match on trimmed names with an ordinal comparison. For example, a
                // resource key "X " matches the card type "X".
                if (string.Equals(prop.Name.Trim(), cardType.Trim(), StringComparison.Ordinal))
                {
                    return (int)prop.Value;
                }
            }
            return 0;
        }

        /// <summary>
        /// Method to Read Certificate from the card.
        /// </summary>
        /// <param name="mdModule">Instanca of the active module.</param>
        private void ReadCertificate(MinidriverInteropLib.MinidriverModule mdModule)
        {
            // Only the first and the last container are read. For example, with 4 containers it
            // tries index 0 and then index 3, and with 0 or 1 container it tries index 0 only.
            int totalContainers = GetTotalContainers(NewCardType);

            // Prvo prvi kontejner, zatim poslednji
            if (TryReadAndPopulateFromContainer(mdModule, 0))
            {
                return;
            }

            if (totalContainers > 1)
            {
                // The result is ignored because success shows up through the New* values that are
                // filled.
                TryReadAndPopulateFromContainer(mdModule, totalContainers - 1);
            }
        }

        /// <summary>
        /// Reads the compressed signing certificate from the given container and, if it was
        /// issued by the expected authority, fills the New* certificate values.
        /// </summary>
        /// <param name="mdModule">Instanca of the active module.</param>
        /// <param name="containerIndex">Index of the container.</param>
        /// <returns>True if the certificate was read and accepted.</returns>
        private bool TryReadAndPopulateFromContainer(MinidriverInteropLib.MinidriverModule mdModule, int containerIndex)
        {
            string error = "";
            try
            {
                if (cancelUponEvent.IsCancellationRequested)
                {
                    // Returning false on cancellation lets ReadCertificate stop without treating
                    // it as an error.
                    return false;
                }

                // A one-byte placeholder that ReadCardFile can replace through ref. The length is
                // checked after the call.
                byte[] fileData = new byte[1];
                string fileName = CardWriteHelper.GetSignCertFileName(containerIndex);
                // A non-zero return means the file could not be read, and the error text in error
                // is dropped.
                if (mdModule.ReadCardFile(null, "mscp", fileName, ref fileData, ref error) != 0)
                {
                    return false;
                }
                // At least one byte after the 4-byte header is needed, so a length of 4 or less is
                // rejected.
                if (fileData == null || fileData.Length <= 4)
                {
                    return false;
                }

                // Prva 4 bajta su zaglavlje, ostatak je kompresovan sertifikat
                byte[] compressed = new byte[fileData.Length - 4];
                Array.Copy(fileData, 4, compressed, 0, fileData.Length - 4);

                X509Certificate2 cert;
                using (var certStream = new MemoryStream())
                {
                    using (var input = new MemoryStream(compressed))
                    using (var inflater = new InflaterInputStream(input))
                    {
                        // InflaterInputStream expects a zlib stream by default, so the data after
                        // the header must start with a zlib header or the read throws.
                        inflater.CopyTo(certStream);
                        certStream.Position = 0;
                    }
                    // Built from the inflated bytes. An invalid encoding throws and leads to the
                    // false return below.
                    cert = new X509Certificate2(certStream.ToArray());
                }

                // "ESS" may appear anywhere in the issuer, but "IQCA" must not be at index 0. For
                // example, an issuer string starting with "IQCA" fails even if it also contains
                // "ESS".
                if (cert.Issuer.IndexOf("ESS") >= 0 && cert.Issuer.IndexOf("IQCA") > 0)
                {
                    NewOwner = cert.GetNameInfo(X509NameType.SimpleName, false);
                    // NotBefore and NotAfter are local times, so the displayed dates follow the
                    // machine's time zone.
                    NewValidFrom = cert.NotBefore.ToString("dd.MM.yyyy");
                    NewValidTo = cert.NotAfter.ToString("dd.MM.yyyy");
                    NewKeySize = cert.PublicKey.Key.KeySize.ToString();
                    NewSubject = SanitizeSubjectOIDs(cert.SubjectName.Name);
                    NewEmail = cert.GetNameInfo(X509NameType.EmailName, false);
                    NewThumbprint = cert.Thumbprint;
                    return true;
                }
                return false;
            }
            catch
            {
                // Any failure, such as a corrupt container or a bad certificate, only means this
                // container was not accepted, so ReadCertificate can try the last container.
                return false;
            }
        }

        /// <summary>
        /// Reads the remaining PIN tries for the given role. For IDPrime 830-revB the cached PIN
        /// is verified through the minidriver instead.
        /// </summary>
        /// <param name="imeCitaca">Reader name.</param>
        /// <param name="ctx">PC/SC context.</param>
        /// <param name="role">PIN reference.</param>
        /// <param name="mdModule">Instanca of the active module.</param>
        /// <returns>Remaining tries or "N/A".</returns>
        private string readPINRetriesCount(string imeCitaca, ISCardContext ctx, int role, MinidriverInteropLib.MinidriverModule mdModule)
        {
            // Stays "N/A" when the card gives no retry counter or the exchange fails. Every
            // exception is swallowed below.
            string result = "N/A";
            try
            {
                if (SelCardType != "IDPrime 830-revB")
                {
                    int retries = -1;
                    using (var isoReader = new IsoReader(ctx, imeCitaca, SCardShareMode.Shared, SCardProtocol.Any, false))
                    {
                        // Per ISO 7816-4, VERIFY without PIN data asks only for the retry status.
                        // P2 is the low byte of role, so 131 becomes 0x83 and 17 becomes 0x11.
                        var apdu = new CommandApdu(IsoCase.Case2Short, isoReader.ActiveProtocol)
                        {
                            CLA = 0,
                            Instruction = InstructionCode.Verify,
                            P1 = 0,
                            P2 = BitConverter.GetBytes(role)[0]
                        };
                        var response = isoReader.Transmit(apdu);
                        if (response.SW1 == 0x63)
                        {
                            // A status of 63 Cx carries the retry count in the low nibble: SW2
                            // 0xC3 gives 3. Any other SW1, such as 90 00, or an SW2 below 0xC0
                            // leaves the result "N/A".
                            retries = response.SW2 - 0xC0;
                        }
                        if (retries >= 0)
                        {
                            result = retries.ToString();
                        }
                    }
                }
                else
                {
                    // Cekanje da korisnik unese PIN
                    while (PinCached == "" && !cancelUponEvent.IsCancellationRequested)
                    {
                        // This waits with no time limit and stops only when a card or device event
                        // cancels the pass. Until then WorkInProgress stays true and no other pass
                        // starts.
                        Thread.Sleep(200);
                    }

                    if (!cancelUponEvent.IsCancellationRequested)
                    {
                        try
                        {
                            string error = "";
                            // Strips the card type, serial number and "|" prefix. For example,
                            // with type "T" and serial "12", the value "T12|1234" gives "1234".
                            string pin = PinCached.Replace(SelCardType + SelSerialNumber + "|", "");
                            if (mdModule.VerifyRolePIN(1, pin, ref error) != 0)
                            {
                                // On failure the result holds the minidriver's error text, and the
                                // cached PIN is cleared so the next pass waits for new input.
                                result = error;
                                PinCached = "";
                            }
                            else
                            {
                                // After a successful verification the fixed value "5" is returned
                                // instead of a count read from the card.
                                result = "5";
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        #endregion
    }
}
