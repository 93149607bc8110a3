using System.Drawing;
using System.Windows.Forms;

namespace BRABEZO
{
    partial class WQSCDMAN
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the controls of the form; every control is named as its field, since the states find them by name.
        /// </summary>
        private void InitializeComponent()
        {
            this.UnosPINZaVerif = new Panel();
            this.lblUnosPin830 = new Label();
            this.label8 = new Label();
            this.tbVerifPIN = new TextBox();
            this.btnShowVerifPIN = new Button();
            this.lblErrorPINVerif = new Label();
            this.btnEnterPINforCheck = new Button();
            this.btnOdustaniPIN = new Button();
            this.tlpMain = new TableLayoutPanel();
            this.pnlHeader = new Panel();
            this.pbLogo = new PictureBox();
            this.cmbJezici = new ComboBox();
            this.pnlContainer = new Panel();
            this.pnlWait = new Panel();
            this.pctLoading = new PictureBox();
            this.lblWaitMessage = new Label();
            this.pnlProgressBar = new Panel();
            this.lblProgressIntro = new Label();
            this.pctProgressLoading = new PictureBox();
            this.pbProgress = new ProgressBar();
            this.lblProgressStatus = new Label();
            this.pnlIntro = new Panel();
            this.pnlInfoQSCD = new Panel();
            this.imgStatusSign = new PictureBox();
            this.lblTipL = new Label();
            this.lblTip = new Label();
            this.label4 = new Label();
            this.pnlInfoCert = new Panel();
            this.lblVlasnikL = new Label();
            this.lblVlasnik = new Label();
            this.label1 = new Label();
            this.lblVodL = new Label();
            this.lblVod = new Label();
            this.label2 = new Label();
            this.lblVdoL = new Label();
            this.lblVdo = new Label();
            this.label3 = new Label();
            this.lblStatusVeze = new Label();
            this.panel1 = new Panel();
            this.lblPIN = new Label();
            this.lblBrPIN = new Label();
            this.lblUPIN = new Label();
            this.lblWrongPIN840 = new Label();
            this.lblPUK = new Label();
            this.lblBrPUK = new Label();
            this.lblUPUK = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.btnPromeniPIN = new Button();
            this.btnOtkljucajUredjaj = new Button();
            this.btnPomoc = new Button();
            this.pnlIntroNOK = new Panel();
            this.panel3 = new Panel();
            this.imgStatusConnNok = new PictureBox();
            this.lblNOkPoruka = new Label();
            this.btnResetuj = new Button();
            this.lblResetujUputstvo = new Label();
            this.pnlIntroZanavljanje = new Panel();
            this.pnlInfoQSCDZan = new Panel();
            this.imgStatusSignZan = new PictureBox();
            this.lblTipLZan = new Label();
            this.lblTipZan = new Label();
            this.label4Zan = new Label();
            this.pnlInfoCertZan = new Panel();
            this.lblVlasnikLZan = new Label();
            this.lblVlasnikZan = new Label();
            this.label1Zan = new Label();
            this.lblVodLZan = new Label();
            this.lblVodZan = new Label();
            this.label2Zan = new Label();
            this.lblVdoLZan = new Label();
            this.lblVdoZan = new Label();
            this.label3Zan = new Label();
            this.lblStatusVezeZan = new Label();
            this.lnkZanoviPoruka = new LinkLabel();
            this.panel1Zan = new Panel();
            this.lblPINZan = new Label();
            this.lblBrPINZan = new Label();
            this.lblUPINZan = new Label();
            this.lblWrongPIN840Zan = new Label();
            this.lblPUKZan = new Label();
            this.lblBrPUKZan = new Label();
            this.lblUPUKZan = new Label();
            this.btnPromeniPINZan = new Button();
            this.btnOtkljucajUredjajZan = new Button();
            this.btnPomocZan = new Button();
            this.btnZanoviURokuTrajanja = new Button();
            this.pnlChangePIN = new Panel();
            this.pnlInfoPIN = new Panel();
            this.lblPin1 = new Label();
            this.lblPin5 = new Label();
            this.lblPin2 = new Label();
            this.tbTrenutniPin = new TextBox();
            this.btnShowTrenutniPin = new Button();
            this.lblErrorPINPUK = new Label();
            this.lblPin3 = new Label();
            this.tbNoviPin = new TextBox();
            this.btnShowNoviPin = new Button();
            this.lblErrorNewPIN = new Label();
            this.lblPin4 = new Label();
            this.tbPotvrdaPin = new TextBox();
            this.btnShowPotvrdaPin = new Button();
            this.lblErrorPINConfirm = new Label();
            this.btnPotvrdi = new Button();
            this.btnNazad = new Button();
            this.pnlUspesnaPotvrda = new Panel();
            this.lblPorukaRezultat = new Label();
            this.btnOK = new Button();
            this.pnlPotvrdaZanavljanja = new Panel();
            this.lblZanavljanjeUvod = new Label();
            this.pnlAtributiContainer = new Panel();
            this.lblZanavljanjeAtributi = new Label();
            this.lblSepZan2_1 = new Label();
            this.lblZanavljanjeOTPInstrukcija = new Label();
            this.lblSepZan2_2 = new Label();
            this.btnPotvrdiReizdavanje = new Button();
            this.lblSepZan2_3 = new Label();
            this.lblOTPKod = new Label();
            this.tbOTPKod = new TextBox();
            this.btnVerifikujOTP = new Button();
            this.lblSepZan2_4 = new Label();
            this.lblZanavljanjeUspeh = new Label();
            this.lblZanavljanjeGreska = new Label();
            this.btnNazadZan2 = new Button();
            this.UnosPINZaVerif.SuspendLayout();
            this.tlpMain.SuspendLayout();
            this.pnlHeader.SuspendLayout();
            this.pnlContainer.SuspendLayout();
            this.pnlWait.SuspendLayout();
            this.pnlProgressBar.SuspendLayout();
            this.pnlIntro.SuspendLayout();
            this.pnlInfoQSCD.SuspendLayout();
            this.pnlInfoCert.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pnlIntroNOK.SuspendLayout();
            this.panel3.SuspendLayout();
            this.pnlIntroZanavljanje.SuspendLayout();
            this.pnlInfoQSCDZan.SuspendLayout();
            this.pnlInfoCertZan.SuspendLayout();
            this.panel1Zan.SuspendLayout();
            this.pnlChangePIN.SuspendLayout();
            this.pnlInfoPIN.SuspendLayout();
            this.pnlUspesnaPotvrda.SuspendLayout();
            this.pnlPotvrdaZanavljanja.SuspendLayout();
            this.pnlAtributiContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // UnosPINZaVerif
            // 
            this.UnosPINZaVerif.Controls.Add(this.lblUnosPin830);
            this.UnosPINZaVerif.Controls.Add(this.label8);
            this.UnosPINZaVerif.Controls.Add(this.tbVerifPIN);
            this.UnosPINZaVerif.Controls.Add(this.btnShowVerifPIN);
            this.UnosPINZaVerif.Controls.Add(this.lblErrorPINVerif);
            this.UnosPINZaVerif.Controls.Add(this.btnEnterPINforCheck);
            this.UnosPINZaVerif.Controls.Add(this.btnOdustaniPIN);
            this.UnosPINZaVerif.BorderStyle = BorderStyle.FixedSingle;
            this.UnosPINZaVerif.Visible = false;
            this.UnosPINZaVerif.Location = new Point(150, 220);
            this.UnosPINZaVerif.Name = "UnosPINZaVerif";
            this.UnosPINZaVerif.Size = new Size(300, 190);
            // 
            // lblUnosPin830
            // 
            this.lblUnosPin830.Location = new Point(10, 10);
            this.lblUnosPin830.Name = "lblUnosPin830";
            this.lblUnosPin830.Size = new Size(280, 40);
            // 
            // label8
            // 
            this.label8.Text = "PIN:";
            this.label8.Location = new Point(10, 56);
            this.label8.Name = "label8";
            this.label8.Size = new Size(50, 20);
            // 
            // tbVerifPIN
            // 
            this.tbVerifPIN.PasswordChar = '*';
            this.tbVerifPIN.Location = new Point(60, 53);
            this.tbVerifPIN.Name = "tbVerifPIN";
            this.tbVerifPIN.Size = new Size(190, 24);
            // 
            // btnShowVerifPIN
            // 
            this.btnShowVerifPIN.Image = Properties.Resources.oko;
            this.btnShowVerifPIN.Location = new Point(255, 51);
            this.btnShowVerifPIN.Name = "btnShowVerifPIN";
            this.btnShowVerifPIN.Size = new Size(30, 28);
            this.btnShowVerifPIN.MouseDown += new MouseEventHandler(this.Prikazi_Password);
            this.btnShowVerifPIN.MouseUp += new MouseEventHandler(this.Sakrij_Password);
            // 
            // lblErrorPINVerif
            // 
            this.lblErrorPINVerif.ForeColor = Color.FromArgb(192, 0, 0);
            this.lblErrorPINVerif.Visible = false;
            this.lblErrorPINVerif.Location = new Point(10, 85);
            this.lblErrorPINVerif.Name = "lblErrorPINVerif";
            this.lblErrorPINVerif.Size = new Size(280, 40);
            // 
            // btnEnterPINforCheck
            // 
            this.btnEnterPINforCheck.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnEnterPINforCheck.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnEnterPINforCheck.Location = new Point(10, 135);
            this.btnEnterPINforCheck.Name = "btnEnterPINforCheck";
            this.btnEnterPINforCheck.Size = new Size(135, 40);
            this.btnEnterPINforCheck.Click += new System.EventHandler(this.btnEnterPINforCheck_Click);
            this.btnEnterPINforCheck.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnEnterPINforCheck.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // btnOdustaniPIN
            // 
            this.btnOdustaniPIN.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnOdustaniPIN.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnOdustaniPIN.Location = new Point(155, 135);
            this.btnOdustaniPIN.Name = "btnOdustaniPIN";
            this.btnOdustaniPIN.Size = new Size(135, 40);
            this.btnOdustaniPIN.Click += new System.EventHandler(this.btnOdustaniPIN_Click);
            this.btnOdustaniPIN.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnOdustaniPIN.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // tlpMain
            // 
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.pnlHeader, 0, 0);
            this.tlpMain.Controls.Add(this.pnlContainer, 0, 1);
            this.tlpMain.RowCount = 2;
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tlpMain.Dock = DockStyle.Fill;
            this.tlpMain.Name = "tlpMain";
            // 
            // pnlHeader
            // 
            this.pnlHeader.Controls.Add(this.pbLogo);
            this.pnlHeader.Controls.Add(this.cmbJezici);
            this.pnlHeader.Dock = DockStyle.Fill;
            this.pnlHeader.Name = "pnlHeader";
            // 
            // pbLogo
            // 
            this.pbLogo.Image = Properties.Resources.qca_logo;
            this.pbLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.pbLogo.Location = new Point(10, 10);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new Size(160, 50);
            // 
            // cmbJezici
            // 
            this.cmbJezici.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbJezici.Location = new Point(470, 22);
            this.cmbJezici.Name = "cmbJezici";
            this.cmbJezici.Size = new Size(120, 24);
            this.cmbJezici.SelectedIndexChanged += new System.EventHandler(this.cmbJezici_SelectedIndexChanged);
            // 
            // pnlContainer
            // 
            this.pnlContainer.Controls.Add(this.pnlWait);
            this.pnlContainer.Controls.Add(this.pnlProgressBar);
            this.pnlContainer.Controls.Add(this.pnlIntro);
            this.pnlContainer.Controls.Add(this.pnlIntroNOK);
            this.pnlContainer.Controls.Add(this.pnlIntroZanavljanje);
            this.pnlContainer.Controls.Add(this.pnlChangePIN);
            this.pnlContainer.Controls.Add(this.pnlUspesnaPotvrda);
            this.pnlContainer.Controls.Add(this.pnlPotvrdaZanavljanja);
            this.pnlContainer.Dock = DockStyle.Fill;
            this.pnlContainer.Name = "pnlContainer";
            // 
            // pnlWait
            // 
            this.pnlWait.Controls.Add(this.pctLoading);
            this.pnlWait.Controls.Add(this.lblWaitMessage);
            this.pnlWait.Dock = DockStyle.Fill;
            this.pnlWait.Name = "pnlWait";
            // 
            // pctLoading
            // 
            this.pctLoading.Image = Properties.Resources.animkocka;
            this.pctLoading.Location = new Point(268, 120);
            this.pctLoading.Name = "pctLoading";
            this.pctLoading.Size = new Size(64, 64);
            // 
            // lblWaitMessage
            // 
            this.lblWaitMessage.TextAlign = ContentAlignment.MiddleCenter;
            this.lblWaitMessage.Location = new Point(10, 200);
            this.lblWaitMessage.Name = "lblWaitMessage";
            this.lblWaitMessage.Size = new Size(580, 40);
            // 
            // pnlProgressBar
            // 
            this.pnlProgressBar.Controls.Add(this.lblProgressIntro);
            this.pnlProgressBar.Controls.Add(this.pctProgressLoading);
            this.pnlProgressBar.Controls.Add(this.pbProgress);
            this.pnlProgressBar.Controls.Add(this.lblProgressStatus);
            this.pnlProgressBar.Dock = DockStyle.Fill;
            this.pnlProgressBar.Visible = false;
            this.pnlProgressBar.Name = "pnlProgressBar";
            // 
            // lblProgressIntro
            // 
            this.lblProgressIntro.TextAlign = ContentAlignment.MiddleCenter;
            this.lblProgressIntro.Location = new Point(10, 60);
            this.lblProgressIntro.Name = "lblProgressIntro";
            this.lblProgressIntro.Size = new Size(580, 40);
            // 
            // pctProgressLoading
            // 
            this.pctProgressLoading.Image = Properties.Resources.animkocka;
            this.pctProgressLoading.Location = new Point(268, 110);
            this.pctProgressLoading.Name = "pctProgressLoading";
            this.pctProgressLoading.Size = new Size(64, 64);
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new Point(50, 190);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new Size(500, 25);
            // 
            // lblProgressStatus
            // 
            this.lblProgressStatus.TextAlign = ContentAlignment.MiddleCenter;
            this.lblProgressStatus.Location = new Point(10, 225);
            this.lblProgressStatus.Name = "lblProgressStatus";
            this.lblProgressStatus.Size = new Size(580, 40);
            // 
            // pnlIntro
            // 
            this.pnlIntro.Controls.Add(this.pnlInfoQSCD);
            this.pnlIntro.Controls.Add(this.pnlInfoCert);
            this.pnlIntro.Controls.Add(this.lblStatusVeze);
            this.pnlIntro.Controls.Add(this.panel1);
            this.pnlIntro.Controls.Add(this.btnPromeniPIN);
            this.pnlIntro.Controls.Add(this.btnOtkljucajUredjaj);
            this.pnlIntro.Controls.Add(this.btnPomoc);
            this.pnlIntro.Dock = DockStyle.Fill;
            this.pnlIntro.Name = "pnlIntro";
            // 
            // pnlInfoQSCD
            // 
            this.pnlInfoQSCD.Controls.Add(this.imgStatusSign);
            this.pnlInfoQSCD.Controls.Add(this.lblTipL);
            this.pnlInfoQSCD.Controls.Add(this.lblTip);
            this.pnlInfoQSCD.Controls.Add(this.label4);
            this.pnlInfoQSCD.Location = new Point(10, 10);
            this.pnlInfoQSCD.Name = "pnlInfoQSCD";
            this.pnlInfoQSCD.Size = new Size(580, 70);
            // 
            // imgStatusSign
            // 
            this.imgStatusSign.SizeMode = PictureBoxSizeMode.Zoom;
            this.imgStatusSign.Location = new Point(10, 10);
            this.imgStatusSign.Name = "imgStatusSign";
            this.imgStatusSign.Size = new Size(48, 48);
            // 
            // lblTipL
            // 
            this.lblTipL.Location = new Point(70, 12);
            this.lblTipL.Name = "lblTipL";
            this.lblTipL.Size = new Size(150, 20);
            // 
            // lblTip
            // 
            this.lblTip.Location = new Point(220, 12);
            this.lblTip.Name = "lblTip";
            this.lblTip.Size = new Size(340, 20);
            // 
            // label4
            // 
            this.label4.BorderStyle = BorderStyle.Fixed3D;
            this.label4.Location = new Point(70, 45);
            this.label4.Name = "label4";
            this.label4.Size = new Size(490, 2);
            // 
            // pnlInfoCert
            // 
            this.pnlInfoCert.Controls.Add(this.lblVlasnikL);
            this.pnlInfoCert.Controls.Add(this.lblVlasnik);
            this.pnlInfoCert.Controls.Add(this.label1);
            this.pnlInfoCert.Controls.Add(this.lblVodL);
            this.pnlInfoCert.Controls.Add(this.lblVod);
            this.pnlInfoCert.Controls.Add(this.label2);
            this.pnlInfoCert.Controls.Add(this.lblVdoL);
            this.pnlInfoCert.Controls.Add(this.lblVdo);
            this.pnlInfoCert.Controls.Add(this.label3);
            this.pnlInfoCert.Location = new Point(10, 85);
            this.pnlInfoCert.Name = "pnlInfoCert";
            this.pnlInfoCert.Size = new Size(580, 100);
            // 
            // lblVlasnikL
            // 
            this.lblVlasnikL.Location = new Point(10, 8);
            this.lblVlasnikL.Name = "lblVlasnikL";
            this.lblVlasnikL.Size = new Size(150, 20);
            // 
            // lblVlasnik
            // 
            this.lblVlasnik.Location = new Point(160, 8);
            this.lblVlasnik.Name = "lblVlasnik";
            this.lblVlasnik.Size = new Size(410, 20);
            // 
            // label1
            // 
            this.label1.BorderStyle = BorderStyle.Fixed3D;
            this.label1.Location = new Point(10, 32);
            this.label1.Name = "label1";
            this.label1.Size = new Size(560, 2);
            // 
            // lblVodL
            // 
            this.lblVodL.Location = new Point(10, 40);
            this.lblVodL.Name = "lblVodL";
            this.lblVodL.Size = new Size(150, 20);
            // 
            // lblVod
            // 
            this.lblVod.Location = new Point(160, 40);
            this.lblVod.Name = "lblVod";
            this.lblVod.Size = new Size(410, 20);
            // 
            // label2
            // 
            this.label2.BorderStyle = BorderStyle.Fixed3D;
            this.label2.Location = new Point(10, 64);
            this.label2.Name = "label2";
            this.label2.Size = new Size(560, 2);
            // 
            // lblVdoL
            // 
            this.lblVdoL.Location = new Point(10, 72);
            this.lblVdoL.Name = "lblVdoL";
            this.lblVdoL.Size = new Size(150, 20);
            // 
            // lblVdo
            // 
            this.lblVdo.Location = new Point(160, 72);
            this.lblVdo.Name = "lblVdo";
            this.lblVdo.Size = new Size(410, 20);
            // 
            // label3
            // 
            this.label3.BorderStyle = BorderStyle.Fixed3D;
            this.label3.Location = new Point(10, 96);
            this.label3.Name = "label3";
            this.label3.Size = new Size(560, 2);
            // 
            // lblStatusVeze
            // 
            this.lblStatusVeze.Location = new Point(10, 190);
            this.lblStatusVeze.Name = "lblStatusVeze";
            this.lblStatusVeze.Size = new Size(580, 38);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblPIN);
            this.panel1.Controls.Add(this.lblBrPIN);
            this.panel1.Controls.Add(this.lblUPIN);
            this.panel1.Controls.Add(this.lblWrongPIN840);
            this.panel1.Controls.Add(this.lblPUK);
            this.panel1.Controls.Add(this.lblBrPUK);
            this.panel1.Controls.Add(this.lblUPUK);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.label7);
            this.panel1.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel1.Location = new Point(10, 235);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(580, 80);
            // 
            // lblPIN
            // 
            this.lblPIN.Location = new Point(10, 10);
            this.lblPIN.Name = "lblPIN";
            this.lblPIN.Size = new Size(60, 20);
            // 
            // lblBrPIN
            // 
            this.lblBrPIN.Location = new Point(70, 10);
            this.lblBrPIN.Name = "lblBrPIN";
            this.lblBrPIN.Size = new Size(40, 20);
            // 
            // lblUPIN
            // 
            this.lblUPIN.Location = new Point(110, 10);
            this.lblUPIN.Name = "lblUPIN";
            this.lblUPIN.Size = new Size(200, 20);
            // 
            // lblWrongPIN840
            // 
            this.lblWrongPIN840.ForeColor = Color.FromArgb(192, 0, 0);
            this.lblWrongPIN840.Location = new Point(320, 5);
            this.lblWrongPIN840.Name = "lblWrongPIN840";
            this.lblWrongPIN840.Size = new Size(250, 40);
            // 
            // lblPUK
            // 
            this.lblPUK.Location = new Point(10, 50);
            this.lblPUK.Name = "lblPUK";
            this.lblPUK.Size = new Size(60, 20);
            // 
            // lblBrPUK
            // 
            this.lblBrPUK.Location = new Point(70, 50);
            this.lblBrPUK.Name = "lblBrPUK";
            this.lblBrPUK.Size = new Size(40, 20);
            // 
            // lblUPUK
            // 
            this.lblUPUK.Location = new Point(110, 50);
            this.lblUPUK.Name = "lblUPUK";
            this.lblUPUK.Size = new Size(200, 20);
            // 
            // label5
            // 
            this.label5.BorderStyle = BorderStyle.Fixed3D;
            this.label5.Location = new Point(10, 40);
            this.label5.Name = "label5";
            this.label5.Size = new Size(560, 2);
            // 
            // label6
            // 
            this.label6.BorderStyle = BorderStyle.Fixed3D;
            this.label6.Location = new Point(10, 78);
            this.label6.Name = "label6";
            this.label6.Size = new Size(560, 2);
            // 
            // label7
            // 
            this.label7.BorderStyle = BorderStyle.Fixed3D;
            this.label7.Location = new Point(312, 5);
            this.label7.Name = "label7";
            this.label7.Size = new Size(2, 70);
            // 
            // btnPromeniPIN
            // 
            this.btnPromeniPIN.BackgroundImage = Properties.Resources.dugmic_veliki_active;
            this.btnPromeniPIN.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnPromeniPIN.Location = new Point(10, 330);
            this.btnPromeniPIN.Name = "btnPromeniPIN";
            this.btnPromeniPIN.Size = new Size(180, 40);
            this.btnPromeniPIN.Click += new System.EventHandler(this.btnPromeniPIN_Click);
            this.btnPromeniPIN.MouseEnter += new System.EventHandler(this.Active_Veliki_Button_hover);
            this.btnPromeniPIN.MouseLeave += new System.EventHandler(this.Active_Veliki_Button_leave);
            // 
            // btnOtkljucajUredjaj
            // 
            this.btnOtkljucajUredjaj.BackgroundImage = Properties.Resources.dugmic_veliki_active;
            this.btnOtkljucajUredjaj.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnOtkljucajUredjaj.Location = new Point(200, 330);
            this.btnOtkljucajUredjaj.Name = "btnOtkljucajUredjaj";
            this.btnOtkljucajUredjaj.Size = new Size(180, 40);
            this.btnOtkljucajUredjaj.Click += new System.EventHandler(this.btnOtkljucajUredjaj_Click);
            this.btnOtkljucajUredjaj.MouseEnter += new System.EventHandler(this.Active_Veliki_Button_hover);
            this.btnOtkljucajUredjaj.MouseLeave += new System.EventHandler(this.Active_Veliki_Button_leave);
            // 
            // btnPomoc
            // 
            this.btnPomoc.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnPomoc.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnPomoc.Location = new Point(470, 330);
            this.btnPomoc.Name = "btnPomoc";
            this.btnPomoc.Size = new Size(120, 40);
            this.btnPomoc.Click += new System.EventHandler(this.btnPomoc_Click);
            this.btnPomoc.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnPomoc.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // pnlIntroNOK
            // 
            this.pnlIntroNOK.Controls.Add(this.panel3);
            this.pnlIntroNOK.Controls.Add(this.btnResetuj);
            this.pnlIntroNOK.Controls.Add(this.lblResetujUputstvo);
            this.pnlIntroNOK.Dock = DockStyle.Fill;
            this.pnlIntroNOK.Name = "pnlIntroNOK";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.imgStatusConnNok);
            this.panel3.Controls.Add(this.lblNOkPoruka);
            this.panel3.Location = new Point(10, 10);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(580, 200);
            // 
            // imgStatusConnNok
            // 
            this.imgStatusConnNok.SizeMode = PictureBoxSizeMode.Zoom;
            this.imgStatusConnNok.Location = new Point(10, 10);
            this.imgStatusConnNok.Name = "imgStatusConnNok";
            this.imgStatusConnNok.Size = new Size(64, 64);
            // 
            // lblNOkPoruka
            // 
            this.lblNOkPoruka.Location = new Point(90, 10);
            this.lblNOkPoruka.Name = "lblNOkPoruka";
            this.lblNOkPoruka.Size = new Size(480, 180);
            // 
            // btnResetuj
            // 
            this.btnResetuj.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnResetuj.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnResetuj.Location = new Point(10, 230);
            this.btnResetuj.Name = "btnResetuj";
            this.btnResetuj.Size = new Size(150, 40);
            this.btnResetuj.Click += new System.EventHandler(this.btnResetuj_Click);
            this.btnResetuj.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnResetuj.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // lblResetujUputstvo
            // 
            this.lblResetujUputstvo.Location = new Point(10, 280);
            this.lblResetujUputstvo.Name = "lblResetujUputstvo";
            this.lblResetujUputstvo.Size = new Size(580, 60);
            // 
            // pnlIntroZanavljanje
            // 
            this.pnlIntroZanavljanje.Controls.Add(this.pnlInfoQSCDZan);
            this.pnlIntroZanavljanje.Controls.Add(this.pnlInfoCertZan);
            this.pnlIntroZanavljanje.Controls.Add(this.lblStatusVezeZan);
            this.pnlIntroZanavljanje.Controls.Add(this.lnkZanoviPoruka);
            this.pnlIntroZanavljanje.Controls.Add(this.panel1Zan);
            this.pnlIntroZanavljanje.Controls.Add(this.btnPromeniPINZan);
            this.pnlIntroZanavljanje.Controls.Add(this.btnOtkljucajUredjajZan);
            this.pnlIntroZanavljanje.Controls.Add(this.btnPomocZan);
            this.pnlIntroZanavljanje.Controls.Add(this.btnZanoviURokuTrajanja);
            this.pnlIntroZanavljanje.Dock = DockStyle.Fill;
            this.pnlIntroZanavljanje.Name = "pnlIntroZanavljanje";
            // 
            // pnlInfoQSCDZan
            // 
            this.pnlInfoQSCDZan.Controls.Add(this.imgStatusSignZan);
            this.pnlInfoQSCDZan.Controls.Add(this.lblTipLZan);
            this.pnlInfoQSCDZan.Controls.Add(this.lblTipZan);
            this.pnlInfoQSCDZan.Controls.Add(this.label4Zan);
            this.pnlInfoQSCDZan.Location = new Point(10, 10);
            this.pnlInfoQSCDZan.Name = "pnlInfoQSCDZan";
            this.pnlInfoQSCDZan.Size = new Size(580, 70);
            // 
            // imgStatusSignZan
            // 
            this.imgStatusSignZan.SizeMode = PictureBoxSizeMode.Zoom;
            this.imgStatusSignZan.Location = new Point(10, 10);
            this.imgStatusSignZan.Name = "imgStatusSignZan";
            this.imgStatusSignZan.Size = new Size(48, 48);
            // 
            // lblTipLZan
            // 
            this.lblTipLZan.Location = new Point(70, 12);
            this.lblTipLZan.Name = "lblTipLZan";
            this.lblTipLZan.Size = new Size(150, 20);
            // 
            // lblTipZan
            // 
            this.lblTipZan.Location = new Point(220, 12);
            this.lblTipZan.Name = "lblTipZan";
            this.lblTipZan.Size = new Size(340, 20);
            // 
            // label4Zan
            // 
            this.label4Zan.BorderStyle = BorderStyle.Fixed3D;
            this.label4Zan.Location = new Point(70, 45);
            this.label4Zan.Name = "label4Zan";
            this.label4Zan.Size = new Size(490, 2);
            // 
            // pnlInfoCertZan
            // 
            this.pnlInfoCertZan.Controls.Add(this.lblVlasnikLZan);
            this.pnlInfoCertZan.Controls.Add(this.lblVlasnikZan);
            this.pnlInfoCertZan.Controls.Add(this.label1Zan);
            this.pnlInfoCertZan.Controls.Add(this.lblVodLZan);
            this.pnlInfoCertZan.Controls.Add(this.lblVodZan);
            this.pnlInfoCertZan.Controls.Add(this.label2Zan);
            this.pnlInfoCertZan.Controls.Add(this.lblVdoLZan);
            this.pnlInfoCertZan.Controls.Add(this.lblVdoZan);
            this.pnlInfoCertZan.Controls.Add(this.label3Zan);
            this.pnlInfoCertZan.Location = new Point(10, 85);
            this.pnlInfoCertZan.Name = "pnlInfoCertZan";
            this.pnlInfoCertZan.Size = new Size(580, 100);
            // 
            // lblVlasnikLZan
            // 
            this.lblVlasnikLZan.Location = new Point(10, 8);
            this.lblVlasnikLZan.Name = "lblVlasnikLZan";
            this.lblVlasnikLZan.Size = new Size(150, 20);
            // 
            // lblVlasnikZan
            // 
            this.lblVlasnikZan.Location = new Point(160, 8);
            this.lblVlasnikZan.Name = "lblVlasnikZan";
            this.lblVlasnikZan.Size = new Size(410, 20);
            // 
            // label1Zan
            // 
            this.label1Zan.BorderStyle = BorderStyle.Fixed3D;
            this.label1Zan.Location = new Point(10, 32);
            this.label1Zan.Name = "label1Zan";
            this.label1Zan.Size = new Size(560, 2);
            // 
            // lblVodLZan
            // 
            this.lblVodLZan.Location = new Point(10, 40);
            this.lblVodLZan.Name = "lblVodLZan";
            this.lblVodLZan.Size = new Size(150, 20);
            // 
            // lblVodZan
            // 
            this.lblVodZan.Location = new Point(160, 40);
            this.lblVodZan.Name = "lblVodZan";
            this.lblVodZan.Size = new Size(410, 20);
            // 
            // label2Zan
            // 
            this.label2Zan.BorderStyle = BorderStyle.Fixed3D;
            this.label2Zan.Location = new Point(10, 64);
            this.label2Zan.Name = "label2Zan";
            this.label2Zan.Size = new Size(560, 2);
            // 
            // lblVdoLZan
            // 
            this.lblVdoLZan.Location = new Point(10, 72);
            this.lblVdoLZan.Name = "lblVdoLZan";
            this.lblVdoLZan.Size = new Size(150, 20);
            // 
            // lblVdoZan
            // 
            this.lblVdoZan.Location = new Point(160, 72);
            this.lblVdoZan.Name = "lblVdoZan";
            this.lblVdoZan.Size = new Size(410, 20);
            // 
            // label3Zan
            // 
            this.label3Zan.BorderStyle = BorderStyle.Fixed3D;
            this.label3Zan.Location = new Point(10, 96);
            this.label3Zan.Name = "label3Zan";
            this.label3Zan.Size = new Size(560, 2);
            // 
            // lblStatusVezeZan
            // 
            this.lblStatusVezeZan.Location = new Point(10, 190);
            this.lblStatusVezeZan.Name = "lblStatusVezeZan";
            this.lblStatusVezeZan.Size = new Size(580, 30);
            // 
            // lnkZanoviPoruka
            // 
            this.lnkZanoviPoruka.Location = new Point(10, 222);
            this.lnkZanoviPoruka.Name = "lnkZanoviPoruka";
            this.lnkZanoviPoruka.Size = new Size(580, 36);
            this.lnkZanoviPoruka.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkZanoviPoruka_LinkClicked);
            // 
            // panel1Zan
            // 
            this.panel1Zan.Controls.Add(this.lblPINZan);
            this.panel1Zan.Controls.Add(this.lblBrPINZan);
            this.panel1Zan.Controls.Add(this.lblUPINZan);
            this.panel1Zan.Controls.Add(this.lblWrongPIN840Zan);
            this.panel1Zan.Controls.Add(this.lblPUKZan);
            this.panel1Zan.Controls.Add(this.lblBrPUKZan);
            this.panel1Zan.Controls.Add(this.lblUPUKZan);
            this.panel1Zan.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel1Zan.Location = new Point(10, 262);
            this.panel1Zan.Name = "panel1Zan";
            this.panel1Zan.Size = new Size(580, 80);
            // 
            // lblPINZan
            // 
            this.lblPINZan.Location = new Point(10, 10);
            this.lblPINZan.Name = "lblPINZan";
            this.lblPINZan.Size = new Size(60, 20);
            // 
            // lblBrPINZan
            // 
            this.lblBrPINZan.Location = new Point(70, 10);
            this.lblBrPINZan.Name = "lblBrPINZan";
            this.lblBrPINZan.Size = new Size(40, 20);
            // 
            // lblUPINZan
            // 
            this.lblUPINZan.Location = new Point(110, 10);
            this.lblUPINZan.Name = "lblUPINZan";
            this.lblUPINZan.Size = new Size(200, 20);
            // 
            // lblWrongPIN840Zan
            // 
            this.lblWrongPIN840Zan.ForeColor = Color.FromArgb(192, 0, 0);
            this.lblWrongPIN840Zan.Location = new Point(320, 5);
            this.lblWrongPIN840Zan.Name = "lblWrongPIN840Zan";
            this.lblWrongPIN840Zan.Size = new Size(250, 40);
            // 
            // lblPUKZan
            // 
            this.lblPUKZan.Location = new Point(10, 50);
            this.lblPUKZan.Name = "lblPUKZan";
            this.lblPUKZan.Size = new Size(60, 20);
            // 
            // lblBrPUKZan
            // 
            this.lblBrPUKZan.Location = new Point(70, 50);
            this.lblBrPUKZan.Name = "lblBrPUKZan";
            this.lblBrPUKZan.Size = new Size(40, 20);
            // 
            // lblUPUKZan
            // 
            this.lblUPUKZan.Location = new Point(110, 50);
            this.lblUPUKZan.Name = "lblUPUKZan";
            this.lblUPUKZan.Size = new Size(200, 20);
            // 
            // btnPromeniPINZan
            // 
            this.btnPromeniPINZan.BackgroundImage = Properties.Resources.dugmic_veliki_active;
            this.btnPromeniPINZan.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnPromeniPINZan.Location = new Point(10, 350);
            this.btnPromeniPINZan.Name = "btnPromeniPINZan";
            this.btnPromeniPINZan.Size = new Size(180, 40);
            this.btnPromeniPINZan.Click += new System.EventHandler(this.btnPromeniPINZan_Click);
            this.btnPromeniPINZan.MouseEnter += new System.EventHandler(this.Active_Veliki_Button_hover);
            this.btnPromeniPINZan.MouseLeave += new System.EventHandler(this.Active_Veliki_Button_leave);
            // 
            // btnOtkljucajUredjajZan
            // 
            this.btnOtkljucajUredjajZan.BackgroundImage = Properties.Resources.dugmic_veliki_active;
            this.btnOtkljucajUredjajZan.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnOtkljucajUredjajZan.Location = new Point(200, 350);
            this.btnOtkljucajUredjajZan.Name = "btnOtkljucajUredjajZan";
            this.btnOtkljucajUredjajZan.Size = new Size(180, 40);
            this.btnOtkljucajUredjajZan.Click += new System.EventHandler(this.btnOtkljucajUredjajZan_Click);
            this.btnOtkljucajUredjajZan.MouseEnter += new System.EventHandler(this.Active_Veliki_Button_hover);
            this.btnOtkljucajUredjajZan.MouseLeave += new System.EventHandler(this.Active_Veliki_Button_leave);
            // 
            // btnPomocZan
            // 
            this.btnPomocZan.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnPomocZan.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnPomocZan.Location = new Point(470, 350);
            this.btnPomocZan.Name = "btnPomocZan";
            this.btnPomocZan.Size = new Size(120, 40);
            this.btnPomocZan.Click += new System.EventHandler(this.btnPomocZan_Click);
            this.btnPomocZan.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnPomocZan.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // btnZanoviURokuTrajanja
            // 
            this.btnZanoviURokuTrajanja.BackgroundImage = Properties.Resources.dugmic_veliki_active;
            this.btnZanoviURokuTrajanja.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnZanoviURokuTrajanja.Location = new Point(10, 400);
            this.btnZanoviURokuTrajanja.Name = "btnZanoviURokuTrajanja";
            this.btnZanoviURokuTrajanja.Size = new Size(370, 40);
            this.btnZanoviURokuTrajanja.Click += new System.EventHandler(this.btnZanoviURokuTrajanja_Click);
            this.btnZanoviURokuTrajanja.MouseEnter += new System.EventHandler(this.Active_Veliki_Button_hover);
            this.btnZanoviURokuTrajanja.MouseLeave += new System.EventHandler(this.Active_Veliki_Button_leave);
            // 
            // pnlChangePIN
            // 
            this.pnlChangePIN.Controls.Add(this.pnlInfoPIN);
            this.pnlChangePIN.Controls.Add(this.lblPin2);
            this.pnlChangePIN.Controls.Add(this.tbTrenutniPin);
            this.pnlChangePIN.Controls.Add(this.btnShowTrenutniPin);
            this.pnlChangePIN.Controls.Add(this.lblErrorPINPUK);
            this.pnlChangePIN.Controls.Add(this.lblPin3);
            this.pnlChangePIN.Controls.Add(this.tbNoviPin);
            this.pnlChangePIN.Controls.Add(this.btnShowNoviPin);
            this.pnlChangePIN.Controls.Add(this.lblErrorNewPIN);
            this.pnlChangePIN.Controls.Add(this.lblPin4);
            this.pnlChangePIN.Controls.Add(this.tbPotvrdaPin);
            this.pnlChangePIN.Controls.Add(this.btnShowPotvrdaPin);
            this.pnlChangePIN.Controls.Add(this.lblErrorPINConfirm);
            this.pnlChangePIN.Controls.Add(this.btnPotvrdi);
            this.pnlChangePIN.Controls.Add(this.btnNazad);
            this.pnlChangePIN.Dock = DockStyle.Fill;
            this.pnlChangePIN.Name = "pnlChangePIN";
            // 
            // pnlInfoPIN
            // 
            this.pnlInfoPIN.Controls.Add(this.lblPin1);
            this.pnlInfoPIN.Controls.Add(this.lblPin5);
            this.pnlInfoPIN.Location = new Point(10, 10);
            this.pnlInfoPIN.Name = "pnlInfoPIN";
            this.pnlInfoPIN.Size = new Size(580, 120);
            // 
            // lblPin1
            // 
            this.lblPin1.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold);
            this.lblPin1.Location = new Point(10, 5);
            this.lblPin1.Name = "lblPin1";
            this.lblPin1.Size = new Size(560, 25);
            // 
            // lblPin5
            // 
            this.lblPin5.Location = new Point(10, 35);
            this.lblPin5.Name = "lblPin5";
            this.lblPin5.Size = new Size(560, 80);
            // 
            // lblPin2
            // 
            this.lblPin2.Location = new Point(10, 140);
            this.lblPin2.Name = "lblPin2";
            this.lblPin2.Size = new Size(200, 20);
            // 
            // tbTrenutniPin
            // 
            this.tbTrenutniPin.PasswordChar = '*';
            this.tbTrenutniPin.Location = new Point(220, 138);
            this.tbTrenutniPin.Name = "tbTrenutniPin";
            this.tbTrenutniPin.Size = new Size(250, 24);
            this.tbTrenutniPin.TextChanged += new System.EventHandler(this.Check_Pin_Typing);
            this.tbTrenutniPin.Leave += new System.EventHandler(this.Check_Pin_Changes);
            // 
            // btnShowTrenutniPin
            // 
            this.btnShowTrenutniPin.Image = Properties.Resources.oko;
            this.btnShowTrenutniPin.Location = new Point(475, 136);
            this.btnShowTrenutniPin.Name = "btnShowTrenutniPin";
            this.btnShowTrenutniPin.Size = new Size(30, 28);
            this.btnShowTrenutniPin.MouseDown += new MouseEventHandler(this.Prikazi_Password);
            this.btnShowTrenutniPin.MouseUp += new MouseEventHandler(this.Sakrij_Password);
            // 
            // lblErrorPINPUK
            // 
            this.lblErrorPINPUK.ForeColor = Color.FromArgb(192, 0, 0);
            this.lblErrorPINPUK.Location = new Point(220, 165);
            this.lblErrorPINPUK.Name = "lblErrorPINPUK";
            this.lblErrorPINPUK.Size = new Size(360, 20);
            // 
            // lblPin3
            // 
            this.lblPin3.Location = new Point(10, 195);
            this.lblPin3.Name = "lblPin3";
            this.lblPin3.Size = new Size(200, 20);
            // 
            // tbNoviPin
            // 
            this.tbNoviPin.PasswordChar = '*';
            this.tbNoviPin.Location = new Point(220, 193);
            this.tbNoviPin.Name = "tbNoviPin";
            this.tbNoviPin.Size = new Size(250, 24);
            this.tbNoviPin.TextChanged += new System.EventHandler(this.Check_Pin_Typing);
            this.tbNoviPin.Leave += new System.EventHandler(this.Check_Pin_Changes);
            // 
            // btnShowNoviPin
            // 
            this.btnShowNoviPin.Image = Properties.Resources.oko;
            this.btnShowNoviPin.Location = new Point(475, 191);
            this.btnShowNoviPin.Name = "btnShowNoviPin";
            this.btnShowNoviPin.Size = new Size(30, 28);
            this.btnShowNoviPin.MouseDown += new MouseEventHandler(this.Prikazi_Password);
            this.btnShowNoviPin.MouseUp += new MouseEventHandler(this.Sakrij_Password);
            // 
            // lblErrorNewPIN
            // 
            this.lblErrorNewPIN.ForeColor = Color.FromArgb(192, 0, 0);
            this.lblErrorNewPIN.Location = new Point(220, 220);
            this.lblErrorNewPIN.Name = "lblErrorNewPIN";
            this.lblErrorNewPIN.Size = new Size(360, 20);
            // 
            // lblPin4
            // 
            this.lblPin4.Location = new Point(10, 250);
            this.lblPin4.Name = "lblPin4";
            this.lblPin4.Size = new Size(200, 20);
            // 
            // tbPotvrdaPin
            // 
            this.tbPotvrdaPin.PasswordChar = '*';
            this.tbPotvrdaPin.Location = new Point(220, 248);
            this.tbPotvrdaPin.Name = "tbPotvrdaPin";
            this.tbPotvrdaPin.Size = new Size(250, 24);
            this.tbPotvrdaPin.TextChanged += new System.EventHandler(this.Check_Pin_Typing);
            this.tbPotvrdaPin.Leave += new System.EventHandler(this.Check_Pin_Changes);
            // 
            // btnShowPotvrdaPin
            // 
            this.btnShowPotvrdaPin.Image = Properties.Resources.oko;
            this.btnShowPotvrdaPin.Location = new Point(475, 246);
            this.btnShowPotvrdaPin.Name = "btnShowPotvrdaPin";
            this.btnShowPotvrdaPin.Size = new Size(30, 28);
            this.btnShowPotvrdaPin.MouseDown += new MouseEventHandler(this.Prikazi_Password);
            this.btnShowPotvrdaPin.MouseUp += new MouseEventHandler(this.Sakrij_Password);
            // 
            // lblErrorPINConfirm
            // 
            this.lblErrorPINConfirm.ForeColor = Color.FromArgb(192, 0, 0);
            this.lblErrorPINConfirm.Location = new Point(220, 275);
            this.lblErrorPINConfirm.Name = "lblErrorPINConfirm";
            this.lblErrorPINConfirm.Size = new Size(360, 20);
            // 
            // btnPotvrdi
            // 
            this.btnPotvrdi.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnPotvrdi.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnPotvrdi.Location = new Point(220, 310);
            this.btnPotvrdi.Name = "btnPotvrdi";
            this.btnPotvrdi.Size = new Size(120, 40);
            this.btnPotvrdi.Click += new System.EventHandler(this.btnPotvrdi_Click);
            this.btnPotvrdi.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnPotvrdi.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // btnNazad
            // 
            this.btnNazad.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnNazad.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnNazad.Location = new Point(350, 310);
            this.btnNazad.Name = "btnNazad";
            this.btnNazad.Size = new Size(120, 40);
            this.btnNazad.Click += new System.EventHandler(this.btnNazad_Click);
            this.btnNazad.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnNazad.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // pnlUspesnaPotvrda
            // 
            this.pnlUspesnaPotvrda.Controls.Add(this.lblPorukaRezultat);
            this.pnlUspesnaPotvrda.Controls.Add(this.btnOK);
            this.pnlUspesnaPotvrda.Dock = DockStyle.Fill;
            this.pnlUspesnaPotvrda.Name = "pnlUspesnaPotvrda";
            // 
            // lblPorukaRezultat
            // 
            this.lblPorukaRezultat.TextAlign = ContentAlignment.MiddleCenter;
            this.lblPorukaRezultat.Location = new Point(10, 40);
            this.lblPorukaRezultat.Name = "lblPorukaRezultat";
            this.lblPorukaRezultat.Size = new Size(580, 80);
            // 
            // btnOK
            // 
            this.btnOK.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnOK.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnOK.Location = new Point(240, 150);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(120, 40);
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnOK.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnOK.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // pnlPotvrdaZanavljanja
            // 
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblZanavljanjeUvod);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.pnlAtributiContainer);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblSepZan2_1);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblZanavljanjeOTPInstrukcija);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblSepZan2_2);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.btnPotvrdiReizdavanje);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblSepZan2_3);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblOTPKod);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.tbOTPKod);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.btnVerifikujOTP);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblSepZan2_4);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblZanavljanjeUspeh);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.lblZanavljanjeGreska);
            this.pnlPotvrdaZanavljanja.Controls.Add(this.btnNazadZan2);
            this.pnlPotvrdaZanavljanja.Dock = DockStyle.Fill;
            this.pnlPotvrdaZanavljanja.Name = "pnlPotvrdaZanavljanja";
            // 
            // lblZanavljanjeUvod
            // 
            this.lblZanavljanjeUvod.Location = new Point(10, 10);
            this.lblZanavljanjeUvod.Name = "lblZanavljanjeUvod";
            this.lblZanavljanjeUvod.Size = new Size(580, 40);
            // 
            // pnlAtributiContainer
            // 
            this.pnlAtributiContainer.Controls.Add(this.lblZanavljanjeAtributi);
            this.pnlAtributiContainer.AutoScroll = true;
            this.pnlAtributiContainer.BorderStyle = BorderStyle.FixedSingle;
            this.pnlAtributiContainer.Location = new Point(10, 55);
            this.pnlAtributiContainer.Name = "pnlAtributiContainer";
            this.pnlAtributiContainer.Size = new Size(580, 150);
            // 
            // lblZanavljanjeAtributi
            // 
            this.lblZanavljanjeAtributi.AutoSize = true;
            this.lblZanavljanjeAtributi.Location = new Point(5, 5);
            this.lblZanavljanjeAtributi.Name = "lblZanavljanjeAtributi";
            this.lblZanavljanjeAtributi.Size = new Size(100, 20);
            // 
            // lblSepZan2_1
            // 
            this.lblSepZan2_1.BorderStyle = BorderStyle.Fixed3D;
            this.lblSepZan2_1.Location = new Point(10, 210);
            this.lblSepZan2_1.Name = "lblSepZan2_1";
            this.lblSepZan2_1.Size = new Size(580, 2);
            // 
            // lblZanavljanjeOTPInstrukcija
            // 
            this.lblZanavljanjeOTPInstrukcija.Location = new Point(10, 218);
            this.lblZanavljanjeOTPInstrukcija.Name = "lblZanavljanjeOTPInstrukcija";
            this.lblZanavljanjeOTPInstrukcija.Size = new Size(580, 60);
            // 
            // lblSepZan2_2
            // 
            this.lblSepZan2_2.BorderStyle = BorderStyle.Fixed3D;
            this.lblSepZan2_2.Location = new Point(10, 282);
            this.lblSepZan2_2.Name = "lblSepZan2_2";
            this.lblSepZan2_2.Size = new Size(580, 2);
            // 
            // btnPotvrdiReizdavanje
            // 
            this.btnPotvrdiReizdavanje.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnPotvrdiReizdavanje.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnPotvrdiReizdavanje.Location = new Point(10, 290);
            this.btnPotvrdiReizdavanje.Name = "btnPotvrdiReizdavanje";
            this.btnPotvrdiReizdavanje.Size = new Size(180, 40);
            this.btnPotvrdiReizdavanje.Click += new System.EventHandler(this.btnPotvrdiReizdavanje_Click);
            this.btnPotvrdiReizdavanje.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnPotvrdiReizdavanje.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // lblSepZan2_3
            // 
            this.lblSepZan2_3.BorderStyle = BorderStyle.Fixed3D;
            this.lblSepZan2_3.Location = new Point(10, 336);
            this.lblSepZan2_3.Name = "lblSepZan2_3";
            this.lblSepZan2_3.Size = new Size(580, 2);
            // 
            // lblOTPKod
            // 
            this.lblOTPKod.Location = new Point(10, 346);
            this.lblOTPKod.Name = "lblOTPKod";
            this.lblOTPKod.Size = new Size(200, 20);
            // 
            // tbOTPKod
            // 
            this.tbOTPKod.Location = new Point(220, 344);
            this.tbOTPKod.Name = "tbOTPKod";
            this.tbOTPKod.Size = new Size(150, 24);
            // 
            // btnVerifikujOTP
            // 
            this.btnVerifikujOTP.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnVerifikujOTP.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnVerifikujOTP.Location = new Point(380, 340);
            this.btnVerifikujOTP.Name = "btnVerifikujOTP";
            this.btnVerifikujOTP.Size = new Size(150, 32);
            this.btnVerifikujOTP.Click += new System.EventHandler(this.btnVerifikujOTP_Click);
            this.btnVerifikujOTP.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnVerifikujOTP.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // lblSepZan2_4
            // 
            this.lblSepZan2_4.BorderStyle = BorderStyle.Fixed3D;
            this.lblSepZan2_4.Location = new Point(10, 380);
            this.lblSepZan2_4.Name = "lblSepZan2_4";
            this.lblSepZan2_4.Size = new Size(580, 2);
            // 
            // lblZanavljanjeUspeh
            // 
            this.lblZanavljanjeUspeh.Location = new Point(10, 388);
            this.lblZanavljanjeUspeh.Name = "lblZanavljanjeUspeh";
            this.lblZanavljanjeUspeh.Size = new Size(580, 50);
            // 
            // lblZanavljanjeGreska
            // 
            this.lblZanavljanjeGreska.ForeColor = Color.FromArgb(192, 0, 0);
            this.lblZanavljanjeGreska.Location = new Point(10, 438);
            this.lblZanavljanjeGreska.Name = "lblZanavljanjeGreska";
            this.lblZanavljanjeGreska.Size = new Size(580, 40);
            // 
            // btnNazadZan2
            // 
            this.btnNazadZan2.BackgroundImage = Properties.Resources.dugmic_active;
            this.btnNazadZan2.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnNazadZan2.Location = new Point(470, 482);
            this.btnNazadZan2.Name = "btnNazadZan2";
            this.btnNazadZan2.Size = new Size(120, 40);
            this.btnNazadZan2.Click += new System.EventHandler(this.btnNazadZan2_Click);
            this.btnNazadZan2.MouseEnter += new System.EventHandler(this.Active_Button_hover);
            this.btnNazadZan2.MouseLeave += new System.EventHandler(this.Active_Button_leave);
            // 
            // WQSCDMAN
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(600, 600);
            this.Controls.Add(this.UnosPINZaVerif);
            this.Controls.Add(this.tlpMain);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = Properties.Resources.QCA_ico32;
            this.MaximizeBox = false;
            this.Name = "WQSCDMAN";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "QSCD Manager";
            this.FormClosed += new FormClosedEventHandler(this.WQSCDMAN_FormClosed);
            this.Load += new System.EventHandler(this.wQSCDMAN_Load);
            this.pnlAtributiContainer.ResumeLayout(false);
            this.pnlPotvrdaZanavljanja.ResumeLayout(false);
            this.pnlUspesnaPotvrda.ResumeLayout(false);
            this.pnlInfoPIN.ResumeLayout(false);
            this.pnlChangePIN.ResumeLayout(false);
            this.panel1Zan.ResumeLayout(false);
            this.pnlInfoCertZan.ResumeLayout(false);
            this.pnlInfoQSCDZan.ResumeLayout(false);
            this.pnlIntroZanavljanje.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.pnlIntroNOK.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.pnlInfoCert.ResumeLayout(false);
            this.pnlInfoQSCD.ResumeLayout(false);
            this.pnlIntro.ResumeLayout(false);
            this.pnlProgressBar.ResumeLayout(false);
            this.pnlWait.ResumeLayout(false);
            this.pnlContainer.ResumeLayout(false);
            this.pnlHeader.ResumeLayout(false);
            this.tlpMain.ResumeLayout(false);
            this.UnosPINZaVerif.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
