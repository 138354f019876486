/*
 * Runs as a tray-resident helper that a host window drives through Windows messages, and it
 * carries out the host's requests against the TVTools web service. The constructor reads the XML
 * settings and sets up the service proxy (client certificate, credentials, HTTP proxy). It then
 * starts a background ping; timer1 picks up the ping's outcome and hands success to
 * ProcessCommands, while timer3 closes the form 30 seconds after a failure. From then on WndProc
 * takes WM_COPYDATA requests from the host, keeps their text in myEtat and reposts them to itself
 * as COMAIN commands. Those commands start chunked uploads or downloads, device commands, database
 * commands or a directory rebuild, and their results, progress and errors go back to the host as
 * 0x472 posts or as WM_COPYDATA through SendMessageWithData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Net;
using TVToolsWSClient.TVToolsWS;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using BraraZo;

namespace CalvoRix
{
    /// <summary>
    /// Description résumée de Form1.
    /// </summary>
    public class TVToolsWebServiceClientForm2 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label windLabel;
        private int myDelay1 = 30;
        /// <summary>
        /// Outcome of the connection ping, written by workerConnectToService_RunWorkerCompleted and
        /// polled by timer1_Tick: 0 while pending, 1 on success, 2 on error; timer1_Tick puts it
        /// back to 0 once it has acted on it.
        /// </summary>
        private int myFirstTime;
        /// <summary>
        /// Animation counter for the progress bar while the ping runs, cycling from 0 to 100 on
        /// each 20 ms tick of timer1.
        /// </summary>
        private int Tick;
        private System.Windows.Forms.Label StateLabel;
        private System.Windows.Forms.Label URLLabel;
        /// <summary>
        /// Service credentials from the settings; the constructor applies them only when a
        /// certificate file is configured and both this and servicePassword are non-empty.
        /// </summary>
        private string serviceUser = "";
        private string servicePassword = "";
        private string myURL = "";
        private string myName = "";
        private string myCertif = "";
        private string myPassword = "";
        /// <summary>
        /// Settings file opened by LoadSettings; it is "register.xml" when the constructor receives
        /// null or an empty name, and a relative name is resolved against the current directory.
        /// </summary>
        private string mySettingsName;
        private string myCode = "";
        /// <summary>
        /// Text of the last WM_COPYDATA payload from the host. Each COMAIN handler parses it and
        /// may rewrite it, so a newer payload that arrives before a queued handler runs becomes
        /// that handler's input.
        /// </summary>
        private string myEtat = "";
        private string myCompany = "";
        private string proxyName = "";
        private string proxyPort = "";
        private string proxyUser = "";
        private string proxyPassword = "";
        private string tvtoolsPath = "";
        private string scheduleLevel = "";
        /// <summary>
        /// Session ID passed to every service call of a transfer or command; ProcessCommands sets
        /// it either from StartAdminSession or from numID in the settings.
        /// </summary>
        private int myNumID;
        private int myNumIDPlayer;
        /// <summary>
        /// Company ID returned by Ping1; 0 means the ping did not identify a company.
        /// </summary>
        private int myCompanyID = 0;
        private System.ComponentModel.BackgroundWorker workerConnectToService;
        private System.ComponentModel.BackgroundWorker worker1;
        private System.ComponentModel.BackgroundWorker workerSendCommandPPC;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
        private MG.Controls.BarLib.iBar iBar1;
        /// <summary>
        /// Web service proxy shared by the UI thread and the workers; its Url, certificate,
        /// credentials and proxy are set in the constructor, and the handlers change its Timeout
        /// around long calls.
        /// </summary>
        private TVToolsWSClient.TVToolsWS.TVToolsService1 oservice;
        private System.Drawing.Icon IconRed;
        private System.Drawing.Icon IconGreen;
        private System.Drawing.Icon IconYellow;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        /// <summary>
        /// Becomes 1 once ProcessCommands has run, otherwise 0; COMAIN 4 starts a transfer only
        /// when it is 1, and COMAIN 5 reports it to the host as connected + 1.
        /// </summary>
        private int connected = 0;
        /// <summary>
        /// Host window handle given to the constructor; every 0x472 post and every WM_COPYDATA
        /// reply sent by SendMessageWithData goes to it.
        /// </summary>
        private IntPtr myHwnd = (IntPtr)0;
        /// <summary>
        /// Seconds elapsed in the close countdown run by timer3; it is set back to 0 each time the
        /// countdown starts.
        /// </summary>
        private int timer3Count = 0;
        private int timer3Max = 30; //30s max sans réponse de TVTools
        /// <summary>
        /// Set to 1 by COMAIN 6 from the host and polled by myUpload, myDownload and the command
        /// poll loop so they stop early; it goes back to 0 when a transfer is accepted or a poll
        /// starts.
        /// </summary>
        private int stopCondition = 0; //indicateur d'arret
        /// <summary>
        /// 0 means no transfer is running. COMAIN 4 stores its LParam here (1 for upload, 2 for
        /// download), and worker1_RunWorkerCompleted sets it back to 0, which is what lets the next
        /// COMAIN 4 start.
        /// </summary>
        private int uploadFL = 0; //1 si upload sinon c'est un download
        private int PPCSessionID = 0; //ID de session
        /// <summary>
        /// Seconds to wait for a host request: dwData / 256 of the WM_COPYDATA message, with a
        /// floor of 30. COMAIN 7 uses it to decide whether to poll, and COMAIN 8 turns it into the
        /// service timeout.
        /// </summary>
        private int delaiAtt = 0; //max attente d'une commande appSend.. PPC
        private int messageID = 0; //1::PPC OK + delai:message;2::PPC erreur:message;3::fin,message
        private string messageIDMes = "";
        /// <summary>
        /// Windows message number used both to receive host requests and to send replies.
        /// </summary>
        private const int WM_COPYDATA = 0x4A;
        private System.Windows.Forms.Timer timer3;
        /// <summary>
        /// Private message number posted by this form to itself and by the host; its wParam selects
        /// the action WndProc takes.
        /// </summary>
        private const int COMAIN = 0x3056; //hello
        /// <summary>
        /// Queues a message without waiting, so a post made from a worker thread is handled later
        /// on the thread that owns the target window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private extern static Int32 PostMessage(IntPtr hWnd, Int32 wMsg,
           IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private extern static Int32 SendMessage(IntPtr hWnd, Int32 wMsg,
           IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Used by SendMessageWithData so that a reply to the host blocks this thread for at most
        /// 5000 ms and gives up at once if the host window is hung.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageTimeout", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private extern static Int32 SendMessageTimeout(IntPtr hWnd, Int32 wMsg, IntPtr wParam, IntPtr lParam, Int32 fuFlags, Int32 uTimeOut, IntPtr res);
        [DllImport("winmm.dll", EntryPoint = "timeGetTime")]
        protected extern static Int32 timeGetTime();
        private const int SMTO_BLOCK = 0x0001;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label lastConnexion;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private const int SMTO_ABORTIFHUNG = 0x0002;
        public bool myAutoChunkSize = false;
        public string myPathName;
        private System.Windows.Forms.Timer timer4;
        /// <summary>
        /// Hash string of the client certificate file, set in the constructor and compared with the
        /// server certificate by ValidateServerCertificate when mustValidateCertif is true; it is
        /// static because that callback is static.
        /// </summary>
        public static string certifHash = "";
        /// <summary>
        /// Chosen in the constructor: true only when there is a certificate file and both service
        /// credentials are set.
        /// </summary>
        public static bool mustValidateCertif = false;
        /// <summary>
        /// When 0, ProcessCommands opens an admin session on the service; any other value makes it
        /// reuse numID from the settings as the session.
        /// </summary>
        public int modeIPServer;
        public WebClient myWebClient;
        /// <summary>
        /// Installed process-wide on ServicePointManager, so it decides every HTTPS connection the
        /// process makes. Without mustValidateCertif it accepts a certificate only when there are
        /// no SSL policy errors. With mustValidateCertif, the server certificate's hash string must
        /// also equal certifHash, which comes from the client certificate file.
        /// </summary>
        public static bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (!mustValidateCertif)
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            }
            if (sslPolicyErrors == SslPolicyErrors.None && certifHash == certificate.GetCertHashString())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Last response of the command poll. workerSendCommandPPC_DoWork writes it and the
        /// RunWorkerCompleted handler reads it, and that handler only runs after DoWork has
        /// returned.
        /// </summary>
        private TVToolsResponseSendCommandPPC tvtrPPC;
        /// <summary>
        /// Managed mirror of the native copy-data structure. Its field order and types must stay as
        /// they are, because Marshal.StructureToPtr and Message.GetLParam map it field by field
        /// onto the native layout.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;	// can be any value //actually a iPreMess
            public int cbData;	// size of lpData buffer //strUTF8
            public IntPtr lpData;	// pointer to data //strUTF8
        }
        /////////////
        protected int NumRetries = 0;
        /// <summary>
        /// Manual chunk size in kilobytes, used when myAutoChunkSize is false; 30 gives ChunkSize
        /// 30 * 1024 = 30720 bytes.
        /// </summary>
        public int myChunkSize = 30;
        public bool myHash = true;
        public string errorMess = "";
        /// <summary>
        /// Copied from myAutoChunkSize at the start of each transfer; when true,
        /// CalcAndSetChunkSize re-measures the chunk size during the transfer.
        /// </summary>
        public bool AutoSetChunkSize = true;
        public int ChunkSize = 0x4000; // 16k default chunk size
        /// <summary>
        /// Byte position reached in the file; both transfers reset it to 0, so each one starts from
        /// the beginning.
        /// </summary>
        protected long Offset = 0;
        protected DateTime StartTime;
        /// <summary>
        /// Failed chunk calls allowed per transfer. NumRetries counts failures across the whole
        /// file, so with 10 the eleventh failure aborts.
        /// </summary>
        public int MaxRetries = 10;
        /// <summary>
        /// Sampling period for the chunk size: timing starts on chunk numbers divisible by 15, and
        /// the size is recomputed on the following chunk.
        /// </summary>
        public int ChunkSizeSampleInterval = 15;
        public bool IncludeHashVerification = true;
        /// <summary>
        /// Target duration of one chunk call; CalcAndSetChunkSize scales ChunkSize toward it.
        /// </summary>
        public int PreferredTransferDuration = 800; // in ms
        /// <summary>
        /// Caps ChunkSize in CalcAndSetChunkSize. myUpload replaces it with a byte count from
        /// GetMaxRequestLength; until then the cap is 4096.
        /// </summary>
        public long MaxRequestLength = 4 * 1024; // this is the default maxRequestLength for Sharepoint according to Microsoft (4096 KB)
        /// <summary>
        /// Thread that runs CheckLocalFileHash while the service computes the remote hash.
        /// </summary>
        protected System.Threading.Thread HashThread;
        /// <summary>
        /// Written by CheckLocalFileHash on HashThread and read only after Join, so the comparison
        /// sees the finished value.
        /// </summary>
        public string LocalFileHash;
        public string RemoteFileHash;
        public string LocalFilePath;
        /// <summary>
        /// Local file that is written or hashed. myUpload sets it equal to LocalFilePath; for
        /// downloads, COMAIN 4 builds it by inserting "_temp" before the extension.
        /// </summary>
        public string LocalFilePathTemp;
        public string RemoteFileName;
        /// <summary>
        /// Remote name that upload chunks are appended to and whose hash the upload checks; COMAIN
        /// 4 derives it from RemoteFileName.
        /// </summary>
        public string RemoteFileNameTemp;
        public string LocalSaveFolder = @"c:\";
        private CookieContainer cookies = new CookieContainer();
        //////////
        //////////

        public TVToolsWebServiceClientForm2(string settingsName, IntPtr hwnd, int modeIPServer1)
        {
            myHwnd = hwnd;
            connected = 0;
            myEtat = "ok";
            myCompanyID = 0;
            modeIPServer = modeIPServer1;
            proxyName = "";
            proxyPort = "";
            proxyUser = "";
            proxyPassword = "";
            tvtoolsPath = "";
            // 30 ticks of timer3's 1000 ms interval, that is 30 seconds before closing after a
            // failure.
            timer3Max = 30;
            //
            //
            if (settingsName == null || settingsName == "")
            {
                mySettingsName = "register.xml";
            }
            else
            {
                mySettingsName = settingsName;
            }
            //läsa in inställningarna
            //
            // Requis pour la prise en charge du Concepteur Windows Forms
            //
            InitializeComponent();
            // Runs after InitializeComponent and before anything that reads the settings fields;
            // the URL label, certificate, credentials and proxy below all depend on it.
            LoadSettings();
            // Icons are loaded from paths relative to the current directory, so a missing file
            // makes the constructor throw.
            IconRed = new Icon("res\\red.ico");
            IconGreen = new Icon("res\\green.ico");
            IconYellow = new Icon("res\\l_init.ico");
            URLLabel.Text = "URL: " + myURL;
            //
            //connexion au service
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            oservice = new TVToolsService1();

            // A configured certificate file is attached as the client certificate, and its hash is
            // kept as the hash the server certificate must match.
            if (myCertif != "")
            {
                oservice.ClientCertificates.Add(X509Certificate.CreateFromCertFile(myCertif));
                certifHash = X509Certificate.CreateFromCertFile(myCertif).GetCertHashString();
                // Only when both service credentials are present does this switch to TLS 1.2, send
                // the credentials with each call and turn on hash matching; otherwise matching
                // stays off.
                if (serviceUser!="" && servicePassword != "")
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    oservice.Credentials = new System.Net.NetworkCredential(serviceUser, servicePassword);
                    mustValidateCertif = true;
                }else
                {
                    mustValidateCertif = false;
                }
            }
            oservice.Url = myURL;
            // The port is appended when present, so host "h" and port "8080" become "h:8080". The
            // second WebProxy argument bypasses the proxy for local addresses.
            if (proxyName != "")
            {
                string proxyName1 = proxyName;
                if (proxyPort != "")
                {
                    proxyName1 = proxyName1 + ":" + proxyPort;
                }
                AjouteDebug("Set proxy:" + proxyName1);
                WebProxy proxy = new WebProxy(proxyName1, true);
                if (proxyUser != "")
                {
                    AjouteDebug("Set user:" + proxyUser + " for proxy");
                    NetworkCredential nc = new NetworkCredential(proxyUser, proxyPassword);
                    proxy.Credentials = nc;
                }
                oservice.Proxy = proxy;
            }
            //
            PostMessage(myHwnd, 0x472, (IntPtr)11, this.Handle);
            // From here on timer4 posts a keep-alive to the host every 60000 ms, whether or not
            // the connection succeeds.
            timer4.Start();
            // Starts the ping and returns without waiting; timer1_Tick acts on the result.
            connectToService();
        }
        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form
        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TVToolsWebServiceClientForm2));
            this.windLabel = new System.Windows.Forms.Label();
            this.StateLabel = new System.Windows.Forms.Label();
            this.URLLabel = new System.Windows.Forms.Label();
            this.workerConnectToService = new System.ComponentModel.BackgroundWorker();
            this.worker1 = new System.ComponentModel.BackgroundWorker();
            this.workerSendCommandPPC = new System.ComponentModel.BackgroundWorker();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.iBar1 = new MG.Controls.BarLib.iBar();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.timer3 = new System.Windows.Forms.Timer(this.components);
            this.labelMessage = new System.Windows.Forms.Label();
            this.lastConnexion = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.timer4 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // windLabel
            // 
            this.windLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.windLabel.Location = new System.Drawing.Point(16, 62);
            this.windLabel.Name = "windLabel";
            this.windLabel.Size = new System.Drawing.Size(711, 13);
            this.windLabel.TabIndex = 4;
            // 
            // StateLabel
            // 
            this.StateLabel.Location = new System.Drawing.Point(12, 35);
            this.StateLabel.Name = "StateLabel";
            this.StateLabel.Size = new System.Drawing.Size(715, 13);
            this.StateLabel.TabIndex = 15;
            this.StateLabel.Text = "State";
            // 
            // URLLabel
            // 
            this.URLLabel.Location = new System.Drawing.Point(12, 9);
            this.URLLabel.Name = "URLLabel";
            this.URLLabel.Size = new System.Drawing.Size(715, 13);
            this.URLLabel.TabIndex = 16;
            this.URLLabel.Text = "label1";
            // 
            // workerConnectToService
            // 
            this.workerConnectToService.WorkerSupportsCancellation = true;
            this.workerConnectToService.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerConnectToService_DoWork);
            this.workerConnectToService.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerConnectToService_RunWorkerCompleted);
            // 
            // worker1
            // 
            this.worker1.WorkerSupportsCancellation = true;
            this.worker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker1_DoWork);
            this.worker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker1_RunWorkerCompleted);
            // 
            // workerSendCommandPPC
            // 
            this.workerSendCommandPPC.WorkerSupportsCancellation = true;
            this.workerSendCommandPPC.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerSendCommandPPC_DoWork);
            this.workerSendCommandPPC.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerSendCommandPPC_RunWorkerCompleted);
            // 
            // timer1
            // 
            this.timer1.Interval = 20;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // iBar1
            // 
            this.iBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iBar1.BarBackgroundDark = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(200)))), ((int)(((byte)(201)))));
            this.iBar1.BarBackgroundLight = System.Drawing.Color.WhiteSmoke;
            this.iBar1.BarBorderColor = System.Drawing.Color.Gray;
            this.iBar1.BarBorderWidth = 1.25F;
            this.iBar1.BarDark = System.Drawing.Color.DarkGreen;
            this.iBar1.BarDividersCount = 15;
            this.iBar1.BarFillProcent = 82F;
            this.iBar1.BarLight = System.Drawing.Color.Lime;
            this.iBar1.BarMirrorOpacity = 65F;
            this.iBar1.BarType = MG.Controls.BarLib.BarType.Horizontal;
            this.iBar1.Location = new System.Drawing.Point(15, 123);
            this.iBar1.Name = "iBar1";
            this.iBar1.Size = new System.Drawing.Size(712, 19);
            this.iBar1.StepInterval = 100;
            this.iBar1.StepSize = 0F;
            this.iBar1.TabIndex = 17;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "TVTools WebService Client";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // timer3
            // 
            this.timer3.Interval = 1000;
            this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
            // 
            // labelMessage
            // 
            this.labelMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point(14, 78);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(0, 13);
            this.labelMessage.TabIndex = 19;
            // 
            // lastConnexion
            // 
            this.lastConnexion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lastConnexion.Location = new System.Drawing.Point(15, 96);
            this.lastConnexion.Name = "lastConnexion";
            this.lastConnexion.Size = new System.Drawing.Size(712, 13);
            this.lastConnexion.TabIndex = 20;
            this.lastConnexion.Text = "lastConnexion";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Multiselect = true;
            // 
            // timer4
            // 
            this.timer4.Interval = 60000;
            this.timer4.Tick += new System.EventHandler(this.timer4_Tick);
            // 
            // TVToolsWebServiceClientForm2
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(739, 153);
            this.Controls.Add(this.lastConnexion);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.iBar1);
            this.Controls.Add(this.URLLabel);
            this.Controls.Add(this.StateLabel);
            this.Controls.Add(this.windLabel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(352, 100);
            this.Name = "TVToolsWebServiceClientForm2";
            this.Text = "TVtoolsWebServiceClient Uploader";
            this.Load += new System.EventHandler(this.TVToolsWebServiceClientForm2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// The form starts minimized and hidden, so only the tray icon is visible until it is
        /// double-clicked.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.WindowState = FormWindowState.Minimized;
            Hide();
            return;
        }
        /// <summary>
        /// Each time the window is minimized it is hidden again and the tray icon is shown.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                Hide();
                notifyIcon1.Visible = true;
            }

            base.OnResize(e);
        }
        /// <summary>
        /// Hides the tray icon so it does not linger once the form closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            notifyIcon1.Visible = false;
        }

        /// <summary>
        /// Shows the window and hides the tray icon; OnResize reverses this on the next minimize.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, EventArgs e)
        {
            Show();
            this.WindowState = FormWindowState.Normal;
            notifyIcon1.Visible = false;
        }
        /// <summary>
        /// Reads the settings by remembering the last element name and assigning the next text node
        /// to the matching field. Nesting is ignored, so only the element name counts, and a later
        /// element overrides an earlier one that sets the same field (PASSWORD1 after PASSWORD, for
        /// example). Any exception, such as a missing file or a non-numeric DELAY or numID, ends
        /// the reading and leaves the fields not yet reached at their defaults.
        /// </summary>
        void LoadSettings()
        {
            myName = "Unknown";
            XmlTextReader xmlReader = null;
            //lire fichier en xml
            try
            {
                //fichier en xml
                xmlReader = new XmlTextReader(mySettingsName);
                // With no resolver, the reader does not fetch external resources referenced by the
                // XML.
                xmlReader.XmlResolver = null;
                xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                string current = null;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        current = xmlReader.Name;
                    }
                    else if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        switch (current)
                        {
                            case "DELAY":
                                // int.Parse throws on non-numeric text, which leaves the loop
                                // through the catch below.
                                myDelay1 = int.Parse(xmlReader.Value);
                                break;
                            case "URL":
                                myURL = xmlReader.Value;
                                break;
                            case "CERTIFICATE":
                                myCertif = xmlReader.Value;
                                break;
                            case "PASSWORD":
                                myPassword = xmlReader.Value;
                                break;
                            case "CODE":
                                myCode = xmlReader.Value;
                                break;
                            case "numID":
                                myNumIDPlayer = int.Parse(xmlReader.Value);
                                break;
                            case "name":
                                myName = xmlReader.Value;
                                break;
                            case "company":
                                myCompany = xmlReader.Value;
                               break;
                            case "proxyName":
                                proxyName = xmlReader.Value;
                                break;
                           case "proxyPort":
                                proxyPort = xmlReader.Value;
                                break;
                            case "proxyUser":
                                proxyUser = xmlReader.Value;
                                break;
                            case "proxyPassword":
                                proxyPassword = xmlReader.Value;
                                break;
                            case "TVToolsPath":
                                tvtoolsPath = xmlReader.Value;
                                break;
                            // The element names ending in 1, and serviceUser and servicePassword,
                            // hold encoded values that are passed through decryptString; the plain
                            // names are stored exactly as read.
                            case "PASSWORD1":
                                myPassword = xmlReader.Value;
                                myPassword = chilKatUtilities.decryptString(myPassword);
                                break;
                            case "proxyName1":
                                proxyName = xmlReader.Value;
                                proxyName = chilKatUtilities.decryptString(proxyName);
                                break;
                            case "proxyPort1":
                                proxyPort = xmlReader.Value;
                                proxyPort = chilKatUtilities.decryptString(proxyPort);
                                break;
                            case "proxyUser1":
                                proxyUser = xmlReader.Value;
                                proxyUser = chilKatUtilities.decryptString(proxyUser);
                                break;
                            case "proxyPassword1":
                                proxyPassword = xmlReader.Value;
                                proxyPassword = chilKatUtilities.decryptString(proxyPassword);
                                break;
                            case "serviceUser":
                                serviceUser = xmlReader.Value;
                                serviceUser = chilKatUtilities.decryptString(serviceUser);
                                break;
                            case "servicePassword":
                                servicePassword = xmlReader.Value;
                                servicePassword = chilKatUtilities.decryptString(servicePassword);
                                break;
                            case "ScheduleLevel":
                                scheduleLevel = xmlReader.Value;
                                break;
                        }
                    }
                }
            }
            catch (System.Exception error)
            {
                string errorMess = error.Message;
            }
            // Reached after both success and a caught exception, so the file is closed in either
            // case.
            if (xmlReader != null)
            {
                xmlReader.Close();
            }
        }//LoadSettings

        private void TVToolsWebServiceClientForm2_Load(object sender, System.EventArgs e)
        {
        }
        /// <summary>
        /// Runs on the UI thread after the ping. It only records the outcome in myFirstTime and
        /// updates the icon and label; timer1_Tick takes the next step.
        /// </summary>
        private void workerConnectToService_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                myFirstTime = 2; //erreur lors de la connexion
                notifyIcon1.Icon = IconRed;
                StateLabel.Text = "ERROR(1): " + e.Error.Message;
            }
            else
            {
                // DoWork sets Result to either "ok" or an error text, so anything other than "ok"
                // is shown as an error.
                string res = e.Result.ToString();
                if (res != "ok")
                {
                    myFirstTime = 2;
                    notifyIcon1.Icon = IconRed;
                    StateLabel.Text = "ERROR: " + res;
                }
                else
                {
                    StateLabel.Text = "TVTools WebService connected!";
                    notifyIcon1.Icon = IconGreen;
                    myFirstTime = 1;
                }
            }

        }

        /// <summary>
        /// Pings the service with the password and company from the settings; the response text is
        /// parsed as the company ID. Failures are handed back as Result text instead of being
        /// thrown.
        /// </summary>
        private void workerConnectToService_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                TVToolsResponse res = oservice.Ping1(myPassword,myCompany);
                if (res.error == null)
                {
                    // Non-numeric response text makes int.Parse throw, and the catch below turns
                    // that into the Result text.
                    myCompanyID = int.Parse(res.res);
                    // A reply without an error but with ID 0 is still treated as a failed login.
                    if (myCompanyID == 0)
                    {
                        e.Result = "Company not found or incorrect password!";
                    }
                    else
                    {
                        e.Result = "ok";
                    }
                }
                else
                {
                    e.Result = res.error;
                }
            }
            catch (System.Exception error)
            {
                e.Result = error.Message;
            }
        }//workerConnectToService_DoWork

        /// <summary>
        /// Runs every 20 ms on the UI thread. Tick climbs to 100 and wraps to 0, so the bar fills
        /// and restarts about every two seconds until myFirstTime changes.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            Tick++;
            if (Tick > 100) Tick = 0;
            iBar1.BarFillProcent = Tick;
            // Once the outcome is known, the timer stops and the flag goes back to 0, so each
            // outcome is handled once: success calls ProcessCommands, failure starts the close
            // countdown.
            if (myFirstTime != 0)
            {
                timer1.Stop();
                iBar1.BarFillProcent = 100;
                if (myFirstTime == 1)
                {
                    myFirstTime = 0;
                    ProcessCommands();
                }
                else
                {
                    myFirstTime = 0;
                    // connection erreur , on ferme au bout de 30s
                    notifyIcon1.Icon = IconRed;
                    timer3Count = 0;
                    iBar1.BarFillProcent = 0;
                    timer3.Start();
                }
            }
        }//timer1_Tick

        /// <summary>
        /// Resets the connection state and starts the ping. If an earlier ping worker is still
        /// running, it requests cancellation, waits one second while pumping messages, and gives up
        /// with a message if the worker is still busy. In that case timer1 keeps running and acts
        /// when the earlier worker's completion sets myFirstTime.
        /// </summary>
        private void connectToService()
        {
            notifyIcon1.Icon = IconYellow;
            connected = 0;
            iBar1.BarFillProcent = 0;
            Tick = 0;
            myFirstTime = 0;
            timer1.Stop();
            if (workerConnectToService.IsBusy == true)
            {
                workerConnectToService.CancelAsync();
                // wait for the background thread to stop before attempting to launch another task
                System.Threading.Thread.Sleep(1000);
                System.Windows.Forms.Application.DoEvents();
                if (workerConnectToService.IsBusy == true)
                {
                    StateLabel.Text = "Worker thread is busy and did not respond to a cancel, try again in a few seconds.";
                    timer1.Start();
                    return;
                }
            }
            StateLabel.Text = "State: " + "Connecting to TVTools WebService.";
            workerConnectToService.RunWorkerAsync();
            timer1.Start();
        }
        //////////////////

        private void ProcessCommands()
        {
            // Called by timer1_Tick after a successful ping. Marks the client as connected and
            // picks the session ID: an admin session from the service when modeIPServer is 0,
            // posted to the host as 0x472/16 when non-zero, or otherwise numID from the settings.
            // A service exception starts the same 30-second close countdown as a failed ping.
            try
            {
                //connexion serveur OK
                connected = 1;
                notifyIcon1.Icon = IconGreen;
                StateLabel.Text = "Connected to service";
                WindowState = FormWindowState.Minimized;
                Hide();
                //ouvrir une session player si pas déjà ouverte
                if (modeIPServer == 0)
                {
                    myNumID = oservice.StartAdminSession(myCompanyID);
                    if (myNumID == 0)
                    {
                        // An ID of 0 only shows a message box; connected stays 1 and myNumID stays
                        // 0.
                        System.Windows.Forms.MessageBox.Show("admin session ID is null! Cannot start service");
                    }
                    else
                    {
                        PostMessage(myHwnd, 0x472, (IntPtr)16, (IntPtr)myNumID); //envoyer ID session à la form principale
                    }
                }
                else
                {
                    myNumID = myNumIDPlayer;
                }
            }
            catch (System.Exception e)
            {
                notifyIcon1.Icon = IconRed;
                StateLabel.Text = "Error:" + e.Message;
                // connection erreur , on ferme au bout de 30s
                timer3Count = 0;
                iBar1.BarFillProcent = 0;
                timer3.Start();
            }
        }
        /// <summary>
        /// Ticks once per second. With timer3Max 30, the 30th tick stops the timer, posts 0x472/7
        /// to the host and closes the form.
        /// </summary>
        private void timer3_Tick(object sender, System.EventArgs e)
        {
            timer3Count++;
            if (timer3Count >= timer3Max)
            {
                timer3.Stop();
                //pas connecté -> Noconnect
                PostMessage(myHwnd, 0x472, (IntPtr)7, (IntPtr)0);
                this.Close();
                return;
            }
            // Seconds left shown to the user: after tick 1 it reads 30 - 1 + 1 = 30, and after
            // tick 29 it reads 2.
            int left = timer3Max - timer3Count+1;
            if (left < 0) left = 1;
            windLabel.Text = "try connect to TVTools WebService in " + left.ToString() + " s...";
        }

        /// <summary>
        /// Runs every 60000 ms from the constructor onward, independent of the connection state.
        /// </summary>
        private void timer4_Tick(object sender, System.EventArgs e)
        {
            //envoie un ping toutes les minutes à la form principale
            PostMessage(myHwnd, 0x472, (IntPtr)8, (IntPtr)0);
        }


        /// <summary>
        /// Sends text to the host as WM_COPYDATA with com in dwData, blocking for at most 5
        /// seconds. All three unmanaged blocks are freed once SendMessageTimeout returns, which
        /// fits the WM_COPYDATA rule that the data is only valid during the call.
        /// </summary>
        public void SendMessageWithData(int com, string str) 
        {
            COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)com;
            str = str + "\0";
            // For "ok" the string becomes "ok\0" (3 chars). StringToCoTaskMemUni adds its own
            // terminator, giving 4 UTF-16 chars, and cbData = (3 + 1) * 2 = 8 bytes covers all of
            // them.
            cds.cbData = (str.Length + 1) * 2;
            cds.lpData = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(str);
            // The structure itself is copied to unmanaged memory because the receiver gets its
            // address in lParam.
            IntPtr ptrCopyData = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(cds));
            System.Runtime.InteropServices.Marshal.StructureToPtr(cds, ptrCopyData, true);
            // 32-byte buffer that SendMessageTimeout writes its result into; the result is never
            // read.
            IntPtr pres = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(32);
            SendMessageTimeout(myHwnd, WM_COPYDATA, this.Handle, ptrCopyData, SMTO_BLOCK | SMTO_ABORTIFHUNG, 5000, pres);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pres);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(cds.lpData);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptrCopyData);
        }
        /// <summary>
        /// Handles two kinds of message from the host or from this form: COMAIN, whose wParam picks
        /// an action, and WM_COPYDATA, which carries the request text. Anything else goes to the
        /// default processing at the end.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == COMAIN)
            {
                Int32 val = (Int32)m.WParam;
                switch (val)
                {
                    case 1: //close
                        this.Close();
                        break;
                    // Progress is posted here by myUpload and myDownload from the worker thread,
                    // so the label is only changed on the thread that owns it; uploadFL picks the
                    // word shown.
                    case 3://pourcentage upload ou download
                        Int32 pc = (Int32)m.LParam;
                        if (uploadFL == 1)
                        {
                            windLabel.Text = "upload " + pc.ToString() + "%";
                        }
                        else
                        {
                            windLabel.Text = "download " + pc.ToString() + "%";
                        }
                        break;
                    // Starts a transfer requested through WM_COPYDATA codes 1 and 2, but only when
                    // connected and no transfer is running. myEtat must read
                    // "session!local!remote": "12!C:\d\a.mp4!\m\a.mp4" gives PPCSessionID 12,
                    // LocalFilePath C:\d\a.mp4 and RemoteFileName \m\a.mp4. An empty or missing
                    // session or local part leaves the request ignored.
                    case 4://PPC OK
                        if (connected == 1 && uploadFL == 0)
                        {
                            stopCondition = 0;
                            errorMess = "";
                            int ind = myEtat.IndexOf('!');
                            if (ind != -1 && ind != 0)
                            {
                                string smMySessionId = myEtat.Substring(0, ind);
                                PPCSessionID = Int32.Parse(smMySessionId);
                                myEtat = myEtat.Substring(ind + 1);
                                ind = myEtat.IndexOf('!');
                                if (ind != -1 && ind != 0)
                                {
                                    LocalFilePath = myEtat.Substring(0, ind);
                                    // Temp names insert "_temp" before the extension in the same
                                    // folder, so C:\d\a.mp4 becomes C:\d\a_temp.mp4.
                                    LocalFilePathTemp = Path.GetDirectoryName(LocalFilePath) + @"\" + Path.GetFileNameWithoutExtension(LocalFilePath) + "_temp" + Path.GetExtension(LocalFilePath);
                                    RemoteFileName = myEtat.Substring(ind + 1);
                                    RemoteFileNameTemp = Path.GetDirectoryName(RemoteFileName) + @"\" + Path.GetFileNameWithoutExtension(RemoteFileName) + "_temp" + Path.GetExtension(RemoteFileName);
                                    // LParam sets the direction and also marks a transfer as
                                    // running until worker1_RunWorkerCompleted clears it.
                                    uploadFL = (Int32)m.LParam;
                                    if (uploadFL == 1)
                                    {
                                        StateLabel.Text = "upload1:" + LocalFilePath + " to:" + RemoteFileName + "  (ID=" + PPCSessionID.ToString() + ")";
                                    }
                                    else
                                    {
                                        StateLabel.Text = "download1:" + RemoteFileName + " to:" + LocalFilePath + "   (ID=" + PPCSessionID.ToString() + ")";
                                    }
                                    worker1.RunWorkerAsync();
                                }
                            }
                        }
                        break;
                    // Reports the connection state to the host: 1 when not connected, 2 when
                    // connected.
                    case 5:
                        PostMessage(myHwnd, 0x472, (IntPtr)15, (IntPtr)(connected+1)); //etat de connexion
                        break;
                    // Only raises the flag; the running worker notices it at its next check.
                    case 6://user cancel
                        stopCondition = 1;
                        break;
                    // Sends a command to devices. myEtat may start with a colon-separated ID list
                    // before the first '!': "3:5:9!text" gives the IDs [3, 5, 9] and the command
                    // "text". Without a leading list the ID array is empty and the whole text is
                    // the command. The command is then prefixed with "1!" and the session ID
                    // before sendCommandPPCDebut is called.
                    case 7://send command
                        labelMessage.Text = "command to send:" + myEtat + " wait:" + delaiAtt + "s";
                        try
                        {
                            var lstInts = new List<int>();
                            int ind = myEtat.IndexOf('!');
                            if (ind != -1 && ind != 0)
                            {
                                string strIds=myEtat.Substring(0,ind);
                                myEtat = myEtat.Substring(ind + 1);
                                int j = 0;
                                // j walks strIds: each ':' ends one ID and the last ID runs to the
                                // end. A non-numeric ID makes int.Parse throw, and the catch below
                                // shows the error.
                                while(j<strIds.Length)
                                {
                                    int k = strIds.IndexOf(':',j);
                                    if(k!=-1)
                                    {
                                        string strp = strIds.Substring(j,k-j);
                                        lstInts.Add(int.Parse(strp));
                                        j = k + 1;
                                    }else
                                    {
                                        string strp = strIds.Substring(j);
                                        lstInts.Add(int.Parse(strp));
                                        j = strIds.Length;
                                    }
                                }
                            }
                            myEtat =  "1!" + myNumID.ToString() + "!" + myEtat;
                            int res = oservice.sendCommandPPCDebut(lstInts.ToArray(), myEtat, myNumID);
                            // A positive result with a non-zero wait starts the polling worker; a
                            // zero wait only updates the label; any other result does nothing
                            // further.
                            if (res > 0 && delaiAtt != 0)
                            {
                                workerSendCommandPPC.RunWorkerAsync();
                            }else if (delaiAtt == 0)
                            {
                                StateLabel.Text = "command sent, don't wait result";
                            }
                        }
                        catch (System.Exception error)
                        {
                            StateLabel.Text = "ERROR: " + error.Message.ToString();
                        }
                        break;
                            // Runs a database command with the timeout raised to delaiAtt seconds
                            // (45 gives 45000 ms) and then set back to 30000; the response text
                            // goes to the host as copy-data code 8.
                            case 8://send command sendCommadeDatabase
                        try
                         {
                            oservice.Timeout = 1000 * delaiAtt;
                            TVToolsResponse res = oservice.sendCommandDatabase(myEtat);
                            oservice.Timeout = 30000;
                            if (res == null) {
                                StateLabel.Text = "result from sendCommandDatabase null!!!";
                            }
                            else
                            {
                                if (res.res == null) {
                                    StateLabel.Text = "return from sendCommandDatabase null!!!";
                                }else
                                {
                                    SendMessageWithData(8, res.res);
                                }
                            }
                        }
                        catch (System.Exception error)
                        {
                            StateLabel.Text = "ERROR: " + error.Message.ToString();
                        }
                        break;
                    // Asks the service to build a sync file and replies "ok" with code 8 on
                    // success; on error only the label and the log are updated, and the host gets
                    // no reply.
                    case 9://send MakeSynchroFile
                        labelMessage.Text = "send MakeSynchroFile command";
                        try
                        {
                            oservice.MakeSynchroFile();
                            SendMessageWithData(8, "ok");
                        }
                        catch (System.Exception error)
                        {
                            StateLabel.Text = "ERROR: " + error.Message.ToString();
                            AjouteDebug("send MakeSynchroFile command ERROR:" + error.Message.ToString());
                        }
                        break;
                    // Rebuilds a remote site's directory tree under DistantsF\<myEtat>\c--tvtools
                    // as empty files carrying the listed timestamps. It extracts temp\files.zip
                    // into temp and then reads temp\files.txt. The host gets "ok" or the error
                    // text as code 8.
                    case 10://synchroniser les directorys depuis le TVTK
                        labelMessage.Text = "Synchronizing directories";
                        try
                        {
                            //recuperer le sous répertoire prive
                            string myDestPath;
                            string strDossierPrive;
                            string strFile;
                            string strDestPathRoot;
                            if (tvtoolsPath != null && tvtoolsPath != "")
                            {
                                myDestPath = tvtoolsPath + @"\prive";
                            }
                            else
                            {
                                // Without TVToolsPath, the root is the part of the assembly folder
                                // before "\dotNET\TVToolsWSClient". If that text is absent,
                                // LastIndexOf returns -1, Substring throws, and the outer catch
                                // reports the error.
                                myDestPath = Assembly.GetExecutingAssembly().Location;
                                myDestPath = System.IO.Path.GetDirectoryName(myDestPath);
                                int ii = myDestPath.LastIndexOf(@"\dotNET\TVToolsWSClient");
                                myDestPath = myDestPath.Substring(0, ii);
                            }
                            strDossierPrive = myDestPath + @"\DistantsF\" + myEtat + @"\c--tvtools";
                            // The folder name comes from the host; a name such as "..\x" that
                            // resolves outside DistantsF is rejected before anything is deleted.
                            if (!IsUnderFolder(strDossierPrive, myDestPath + @"\DistantsF"))
                            {
                                throw new ArgumentException("invalid folder name: " + myEtat);
                            }
                            //si dossier existe alors supprimer tout le contenu
                            if (Directory.Exists(strDossierPrive))
                            {
                                // Earlier contents are removed so that files no longer listed do
                                // not remain; failures to delete or create are ignored here.
                                try { Directory.Delete(strDossierPrive,true); }
                                catch { }
                            }
                            //creer les repertoires seulement
                            try { Directory.CreateDirectory(strDossierPrive); }
                            catch { }
                            //decompresser le fichier des repertoire dans temp
                            strFile = myDestPath + @"\temp\files.zip";
                            strDestPathRoot = myDestPath + @"\temp";
                            AjouteDebug("Uncompress " + strFile + " in directory "+ strDestPathRoot);
                            FastZip myZip = new FastZip();
                            myZip.ExtractZip(strFile, strDestPathRoot, "");
                            //recree le contenu
                            strFile = myDestPath + @"\temp\files.txt";
                            string[] lines = File.ReadAllLines(strFile);
                            foreach (string line1 in lines)
                            {
                                // Each line is "date,path", and lines of 10 characters or fewer
                                // are skipped. A longer line with no comma makes IndexOf return -1
                                // and Substring throw, which ends the whole rebuild through the
                                // outer catch.
                                if (line1.Length > 10)
                                {
                                    int kk = line1.IndexOf(',');
                                    string strDate = line1.Substring(0, kk);
                                    string strFilePath = line1.Substring(kk + 1);
                                    if (strFilePath.StartsWith(@"c:\tvtools", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // "c:\tvtools" is 10 characters long, so
                                        // "c:\tvtools\m\a.jpg" becomes strDossierPrive +
                                        // "\m\a.jpg"; paths under any other root are ignored.
                                        strFilePath = strDossierPrive + strFilePath.Substring(10);
                                        // Skips entries whose ".." segments would lead out of the
                                        // private folder.
                                        if (!IsUnderFolder(strFilePath, strDossierPrive))
                                        {
                                            continue; //on passe
                                        }
                                        //si le sous repertoire n'existe pas on le crée
                                        string myFolder = Path.GetDirectoryName(strFilePath);
                                        if (!Directory.Exists(myFolder))
                                        {
                                            try { Directory.CreateDirectory(myFolder); }
                                            catch { }
                                        }
                                        try
                                        {
                                            // Creates or empties the file and then sets its time.
                                            // If the date does not parse, the empty file keeps the
                                            // current time and the loop moves on.
                                            File.CreateText(strFilePath).Close();//crée le fichier
                                            DateTime dt = DateTime.Parse(strDate);
                                            var fileInfo = new FileInfo(strFilePath);
                                            fileInfo.LastWriteTime = dt;//change la date 
                                        }
                                        catch
                                        { } //on passe
                                    }
                                }
                            }
                            SendMessageWithData(8, "ok");
                        }
                        catch (System.Exception error)
                        {
                            AjouteDebug("error: " + error.Message.ToString());
                            SendMessageWithData(8, error.Message.ToString());
                        }
                        break;

                }
            }
            else if (m.Msg == WM_COPYDATA)
            {
                // dwData packs the wait in seconds above the low byte and the request code in the
                // low byte.
                COPYDATASTRUCT mystr = new COPYDATASTRUCT();
                Type mytype = mystr.GetType();
                mystr = (COPYDATASTRUCT)m.GetLParam(mytype);
                if (mystr.cbData > 0)
                {
                    // The data pointer is only valid while this message is handled, so the bytes
                    // are copied out and decoded as UTF-16 into myEtat before anything else.
                    byte[] strbyte = new byte[mystr.cbData];
                    System.Runtime.InteropServices.Marshal.Copy(mystr.lpData,strbyte,0, mystr.cbData); 
                    Encoding decode = Encoding.Unicode;
                    int iPreMess = (Int32)mystr.dwData;
                    myEtat = new string(decode.GetChars(strbyte));
                    // dwData 2563 gives delaiAtt 2563 / 256 = 10, which is raised to 30, and code
                    // 2563 % 256 = 3, which posts COMAIN 7.
                    delaiAtt = iPreMess / 256;
                    if (delaiAtt < 30) delaiAtt = 30;
                    iPreMess = iPreMess % 256;
                    // Codes 1 to 5 map to upload, download, device command, database command and
                    // directory sync; any other code only stores the text. Work is reposted to
                    // this window so the handler returns at once and the action runs later from
                    // the message queue.
                    switch (iPreMess)
                    {
                        case 1:
                              PostMessage(this.Handle, COMAIN, (IntPtr)4, (IntPtr)1); //démarrer l'upload
                            break;
                        case 2:
                              PostMessage(this.Handle, COMAIN, (IntPtr)4, (IntPtr)2); //demarrer le download
                            break;
                        case 3://commande à envoyer
                              PostMessage(this.Handle, COMAIN, (IntPtr)7, (IntPtr)0); //demander l'envoie de la commande a/des appareil(s)
                            break;
                        case 4://sendCommandDatabase
                              PostMessage(this.Handle, COMAIN, (IntPtr)8, (IntPtr)0);
                            break;
                        case 5://synchroniser les directorys depuis le TVTK
                            PostMessage(this.Handle, COMAIN, (IntPtr)10, (IntPtr)0);
                            break;
                    }
                    // Result 1 is returned for every payload with data, including unknown codes;
                    // an empty payload falls through to the default processing.
                    m.Result = (IntPtr)1;
                    return;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// On cancel, the server is told to stop and the host gets 0x472/17 with no per-device
        /// results. On an error the host gets its text as copy-data code 6, then 0x472/17.
        /// Otherwise the results go back as copy-data code 3.
        /// </summary>
        private void workerSendCommandPPC_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after the poll loop. The cancel flag is checked first, so a
            // cancel wins over any response. A null response only sets the label, and the host is
            // not told.
            AjouteDebug("workerSendCommandPPC_RunWorkerCompleted enter");
            if (stopCondition == 1)
            {
                oservice.breakCommandPPC2(myNumID);
                PostMessage(myHwnd, 0x472, (IntPtr)17, (IntPtr)0); //envoyer message de fin d'envoi de commande mais ne realle pas les appareil(s) envoyé, renvoy la main à la form
            }
            else
            {
                    if (tvtrPPC == null) {
                        StateLabel.Text = "result from sendCommandPPC null!!!";
                    }
                    else if (tvtrPPC.error != null || tvtrPPC.res == null || tvtrPPC.resMess == null)
                    {
                        StateLabel.Text = "ERROR: " + (tvtrPPC.error ?? "no result from sendCommandPPC");
                        SendMessageWithData(6, StateLabel.Text);
                        PostMessage(myHwnd, 0x472, (IntPtr)17, (IntPtr)0);
                    }
                    else
                    {
                        messageID = 3;
                        messageIDMes = "";
                        // When the lengths differ, only the label changes and nothing is sent to
                        // the host.
                        if (tvtrPPC.res.GetLength(0) != tvtrPPC.resMess.GetLength(0))
                        {
                            StateLabel.Text = "not the same length!";
                        }else
                        {
                            int k = tvtrPPC.res.GetLength(0);
                            for (int j=0;j<k;j++)
                            {
                                string ss = tvtrPPC.resMess[j].ToString();
                                // Each device adds "!" + code + "!" + length + "!" + text: codes
                                // [5, 7] with texts ["ok", "a!b"] give "!5!2!ok!7!3!a!b". The
                                // length lets the receiver take exactly the text even when it
                                // contains '!'.
                                messageIDMes = messageIDMes + "!" + tvtrPPC.res[j].ToString() + "!" + ss.Length.ToString() + "!" + ss;
                            }
                            SendMessageWithData(messageID, messageIDMes);
                        }
                    }
            }
            AjouteDebug("workerSendCommandPPC_RunWorkerCompleted quit");
        }

        /// <summary>
        /// Polls sendCommandPPCLoop every 2.5 s on a worker thread. It stops when the response's
        /// mess is "finished", the response carries an error, a call throws, or stopCondition is
        /// raised; a cancel leaves through break and skips the last sleep.
        /// </summary>
        private void workerSendCommandPPC_DoWork(object sender, DoWorkEventArgs e)
        {
            AjouteDebug("workerSendCommandPPC_DoWork enter");
            int ilopLoop = 0;
            stopCondition = 0;
            // Cleared so the completed handler never sees the response of an earlier command.
            tvtrPPC = null;
            while (ilopLoop==0)
            {
                try
                {
                    AjouteDebug("workerSendCommandPPC_DoWork send command");
                    tvtrPPC = oservice.sendCommandPPCLoop(myNumID);
                    AjouteDebug("workerSendCommandPPC_DoWork receive response");
                    if (tvtrPPC != null)
                    {
                        if (tvtrPPC.mess == "finished" || tvtrPPC.error != null)
                        {
                            AjouteDebug("workerSendCommandPPC_DoWork finished or error");
                            ilopLoop = 1;
                        }
                    }
                    // Checked after every call, so a cancel ends the loop as soon as the current
                    // call returns.
                    if (stopCondition == 1) break;
                }
                catch (System.Exception error)
                {
                    // The exception text is kept as the poll's error, even on a first-call failure.
                    if (tvtrPPC == null) tvtrPPC = new TVToolsResponseSendCommandPPC();
                    tvtrPPC.error = error.Message.ToString();
                    ilopLoop = 1;
                }
                System.Threading.Thread.Sleep(2500);
            }
            AjouteDebug("workerSendCommandPPC_DoWork quit");
        }

        /// <summary>
        /// Runs on the UI thread after a transfer. e.Error is set when myUpload or myDownload
        /// throws out, for example from GetFileSize or CheckFileHash in myDownload; errorMess holds
        /// the errors they record themselves. Both are sent as copy-data 6 followed by 0x472/12
        /// with LParam 2; success posts LParam 1.
        /// </summary>
        private void worker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first so that the next COMAIN 4 is accepted again.
            uploadFL = 0;
            if (e.Error != null)
            {
                StateLabel.Text = e.Error.Message;
                errorMess = e.Error.Message;
                SendMessageWithData(6, errorMess);
                PostMessage(myHwnd, 0x472, (IntPtr)12, (IntPtr)2); //envoyer message d'erreur
            }
            else
            {
                if (errorMess != "")
                {
                    StateLabel.Text = errorMess;
                    SendMessageWithData(6, errorMess);
                    PostMessage(myHwnd, 0x472, (IntPtr)12, (IntPtr)2); //envoyer message d'erreur
                }
                else
                {
                    PostMessage(myHwnd, 0x472, (IntPtr)12, (IntPtr)1); //envoyer message OK
                    StateLabel.Text = "upload ok:";
                }
            }
        }

        /// <summary>
        /// The direction comes from uploadFL, which COMAIN 4 sets before starting this worker.
        /// </summary>
        private void worker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (uploadFL == 1) myUpload();
            if (uploadFL == 2) this.myDownload();
        }

        /// <summary>
        /// Compares resolved full paths, ignoring case. A trailing separator is added to the folder
        /// so that "C:\r\DistantsF" does not accept "C:\r\DistantsFx\a", and ".." segments are
        /// resolved before the check. Any path exception counts as outside.
        /// </summary>
        private static bool IsUnderFolder(string path, string folder)
        {
            try
            {
                string full = Path.GetFullPath(path);
                string baseFull = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public bool isFileExist(string filename)
        {
              FileInfo myInfo = new FileInfo(filename);
              if (!myInfo.Exists) return false;
            return true;
        }

        /// <summary>
        /// Appends a timestamped line to TVToolsWSClientU.txt in the current directory. It is
        /// called from both the UI thread and the workers, and any failure is swallowed so logging
        /// never stops the caller.
        /// </summary>
        public void AjouteDebug(string mes)
        {
            try
            {
                StreamWriter file;
                string fullname = "TVToolsWSClientU.txt";
                if (isFileExist(fullname))
                {
                    file = File.AppendText(fullname);
                }
                else
                {
                    file = File.CreateText(fullname);
                }
                file.WriteLine(DateTime.Now.ToString() + ":" + mes);
                file.Flush();
                file.Close();
            }
            catch { }
        }

        ///start upload functions.
        public event EventHandler ChunkSizeChanged;
        /// <summary>
        /// Uploads LocalFilePath in chunks appended to RemoteFileNameTemp and posts progress. It
        /// then optionally compares MD5 hashes and sets the remote file time. Failure is reported
        /// only through errorMess, which COMAIN 4 cleared before the start and
        /// worker1_RunWorkerCompleted reads afterwards.
        /// </summary>
        public void myUpload()
        {
            // CheckLocalFileHash hashes LocalFilePathTemp, so this makes it hash the file being
            // sent.
            LocalFilePathTemp = LocalFilePath;
            if(myAutoChunkSize){
                AutoSetChunkSize = true;
            }
            else {
                AutoSetChunkSize = false;
                ChunkSize = myChunkSize * 1024;
            }
            IncludeHashVerification = myHash;
            //Get the largest chunk size supported on the server
            try
            {
                // The reply is in kilobytes: 4096 gives 4096 * 1024 - 2048 = 4192256 bytes, which
                // caps the automatic chunk size.
                long result = oservice.GetMaxRequestLength();
                // we aren't allowed to send the full 1024*X so we lower it a bit
                MaxRequestLength = Math.Max(1, result * 1024 - 2048); //Never less than one
            }
            catch (System.Exception error1)
            {
                errorMess="error1:" + error1.Message.ToString();
                return;
            }
            //Initialize
            NumRetries = 0;
            Offset = 0;
            int num = 0;

            //If we are going to start sampling speed, start off a fresh set of statistics
            if (AutoSetChunkSize == true)
            {
                // In automatic mode every upload starts again from 16384 bytes.
                ChunkSize = 16384;
            }
            if (!System.IO.File.Exists(LocalFilePath))
            {
                errorMess = String.Format("error2:Could not find file {0}", LocalFilePath);
                return;
            }
            if (stopCondition == 1) { errorMess = "canceled by user"; return; }
            long filesize = new System.IO.FileInfo(LocalFilePath).Length;
            // The buffer is sized to ChunkSize here and is replaced only after a recompute or a
            // short final read.
            byte[] array = new byte[ChunkSize]; // create a temporary buffer to hold bytes as we read them
            using(Stream inStream = new FileStream(LocalFilePath, FileMode.Open, FileAccess.Read))
            {
                inStream.Position = Offset;
                int nCount;
                do{
                    if (stopCondition == 1)
                    {
                        inStream.Close();
                        errorMess = "canceled by user";
                        return;
                    }
                    nCount = inStream.Read(array, 0, ChunkSize);
                    // the last block will probably not contain the full ChunkSize // NW - this is accounter for on the server
                    if (nCount != array.Length)
                    {
                        // A short read means the end of the file. With a fixed 16384 size, a
                        // 40000-byte file reads 16384, 16384 and 7232 bytes; the third read
                        // shrinks the array and ChunkSize to 7232, the next read returns 0, and
                        // the empty array ends the loop.
                        ChunkSize = nCount;
                        byte[] shrinkage = new Byte[nCount];
                        Array.Copy(array, shrinkage, nCount);
                        array = shrinkage;
                    }
                    if (array.Length == 0)
                    {
                        break; // we have uploaded the last chunk, so exit this loop
                    }
                    try
                    {
                        // Offset tells the service where the chunk goes; a non-empty return string
                        // is error text and ends the upload.
                        string records = oservice.AppendChunk(RemoteFileNameTemp,array,Offset,myNumID);
                        if (!String.IsNullOrEmpty(records)) //no xml-string info for progress info and no empty string for error message
                        {
                            inStream.Close();
                            errorMess = records;
                            return;
                        }
                        {
                            if (AutoSetChunkSize == true)
                            {
                                // Chunks 0, 15 and 30 start timing, and chunks 1, 16 and 31
                                // recompute the size, so each sample times one read plus one
                                // AppendChunk call.
                                int currentMod = num % this.ChunkSizeSampleInterval;
                                if (currentMod == 0) //figure out what the progress is in bytes and then start the timer
                                {
                                    StartTime = System.DateTime.Now;
                                }
                                else if (currentMod == 1) //figure out what the progress is in bytes and stop the timer
                                {
                                    CalcAndSetChunkSize();
                                    // A new buffer so the next Read fills the new size.
                                    array = new byte[ChunkSize];
                                }
                            }
                        }
                        Offset += nCount;
                        // Integer percentage: 5000 of 20000 bytes gives 25. It is posted both to
                        // this form for the label and to the host as 0x472/14.
                        int pc = (int)((decimal)Offset / (decimal)filesize * 100);
                            PostMessage(this.Handle, COMAIN, (IntPtr)3, (IntPtr)pc);//envoyer la position en pourcentage du upload
                            PostMessage(myHwnd, 0x472, (IntPtr)14, (IntPtr)pc);//envoyer le pourcentage du upload
                    }
                    catch (System.Exception error)
                    {
                        //move the stream position back
                        inStream.Position -= nCount;//upload never added
                        // The stream is rewound by the bytes just read, so the same chunk is read
                        // again and resent at the same Offset.
                        if (NumRetries++ >= MaxRetries)
                        {
                            inStream.Close();

                            errorMess = String.Format("Error occurred during upload, too many retries. {0}", error.ToString());
                            return;
                        }
                    }
                    num++;
                }
                while (nCount > 0);
            }
            //verify the file's hash
            if (IncludeHashVerification)
            {
                try
                {
                    //send thread to calculate local Hash
                    HashThread = new System.Threading.Thread(CheckLocalFileHash);
                    // The local hash is computed in parallel while the service computes the remote
                    // one, and Join waits for it before the comparison.
                    HashThread.Start();
                    //server may timeout before it receive response from check file hash, so just up timeout. 10 minutes
                    oservice.Timeout = 600000;
                    //Get Remote File hash
                    RemoteFileHash = oservice.CheckFileHash(RemoteFileNameTemp, myNumID);
                    oservice.Timeout = 30000;
                    //Give back a second for the other thread to wrap things up
                    HashThread.Join();
                    // Exact string comparison, so both hashes must use the same text format.
                    if (LocalFileHash != RemoteFileHash)
                    {
                        errorMess = String.Format("Error occurred during upload: corrupted uploaded file");
                    }
                }
                catch (System.Exception error)
                {
                    errorMess = String.Format("Error occurred during Hash matching. {0}", error.ToString());
                }
            }
            // When an exception skips the Join, the hash thread may still be running; it is
            // aborted here.
            if (HashThread != null)
            {
                if (HashThread.IsAlive) HashThread.Abort();
            }
            // After a cancel the remote timestamp is left untouched and the cancel is reported.
            if (stopCondition == 1)//ne pas faire SetFileTime si stop utilisateur
            {
                errorMess = "canceled by user";
                return;
            }
            //set the file's timestamp
            try
            {
                FileInfo fileInfo = new FileInfo(LocalFilePath);
                // The time is set on RemoteFileName, not on the temp name the chunks went to,
                // using the local last write time. This runs even after a hash mismatch, and a
                // failure here overwrites errorMess.
                oservice.SetFileTime(RemoteFileName, myNumID, fileInfo.LastWriteTime);
            }
            catch (System.Exception error)
            {
                errorMess = String.Format("Error occurred during SetFileTime. {0}", error.ToString());
            }

        }//myUpload
        ///end upload functions

        /// <summary>
        /// start download functions.
        /// </summary>
        public void myDownload()
        {
            // Downloads RemoteFileName into LocalFilePathTemp, after creating the missing folder
            // and emptying any existing temp file. When the hash check passes or is disabled, it
            // copies the temp file over LocalFilePath, deletes the temp file and restores the
            // remote timestamp. GetFileSize and CheckFileHash are not wrapped in try, so their
            // exceptions reach worker1_RunWorkerCompleted as e.Error.
            if (myAutoChunkSize)
            {
                AutoSetChunkSize = true;
            }
            else
            {
                AutoSetChunkSize = false;
                ChunkSize = myChunkSize * 1024;
            }
            IncludeHashVerification = myHash;
            //Initialize
            NumRetries = 0;
            Offset = 0;
            int iNum = 0; //iterative step count
            int returnVal = 0; //Signal to return (0 Error, 1 Completed Successfully)

            //Create dir if not exist
            if (Offset == 0)
            {
                string dirname = Path.GetDirectoryName(LocalFilePath);
                if (!Directory.Exists(dirname))
                {
                    try
                    { Directory.CreateDirectory(dirname); }
                    catch (System.Exception error)
                    {
                        errorMess = "Error creating directory:" + dirname + " (" + error.Message + ")";
                        return;
                    }
                }
            }
            // Otherwise we create a new file if it is a new transfer, i.e. there is no temp file on the client
            if (Offset == 0 && System.IO.File.Exists(LocalFilePathTemp))
            {
                // Otherwise just make sure that we create a new empty local file
                try
                { System.IO.File.Create(LocalFilePathTemp).Close(); }
                catch (System.Exception error)
                {
                    errorMess = "Error creating file:" + LocalFilePathTemp + " (" + error.Message + ")";
                    return;
                }
            }
            // Each cancel check deletes the temp file; if the delete fails, its exception text is
            // added to errorMess.
            if (stopCondition == 1)
            {
                try { System.IO.File.Delete(LocalFilePathTemp); }
                catch (System.Exception error)
                {
                    errorMess = "canceled by user." + error.ToString();
                    return;
                }
                errorMess = "canceled by user";
                return;
            }
            //Get file size
            TVToolsResponseLong res = oservice.GetFileSize(RemoteFileName, myNumID);
            // Size and last write time come from one call; a size of 0 skips the chunk loop.
            long filesize = res.res;
            DateTime fileLastWriteTime = res.dt;
            if (stopCondition == 1)
            {
                try { System.IO.File.Delete(LocalFilePathTemp); }
                catch (System.Exception error)
                {
                    errorMess = "canceled by user." + error.ToString();
                    return;
                }
                errorMess = "canceled by user";
                return;
            }
            // OpenOrCreate with a seek to Offset 0 writes from the start of the emptied or new
            // temp file.
            using (FileStream fs = new FileStream(LocalFilePathTemp, FileMode.OpenOrCreate, FileAccess.Write))
            {
                //position
                fs.Seek(Offset, SeekOrigin.Begin);
                while (Offset < filesize)
                {
                    // The cap here is MaxRequestLength, which only myUpload sets; before any
                    // upload it is 4096, which equals the floor, so recomputed chunks are 4096
                    // bytes.
                    if (AutoSetChunkSize == true)
                    {
                        int currentMod = iNum % this.ChunkSizeSampleInterval;
                        if (currentMod == 0) //Start timer
                        {
                            StartTime = System.DateTime.Now;
                        }
                        else if (currentMod == 1) //Stop timer and update Chunk size.
                        {
                            CalcAndSetChunkSize();
                        }
                    }
                    try
                    {
                        TVToolsResponseByte resp = oservice.DownloadChunk(RemoteFileName, Offset, ChunkSize, myNumID);
                        fs.Write(resp.res, 0, resp.res.Length);
                        // Advances by the bytes actually returned, not by ChunkSize; the loop ends
                        // when Offset reaches filesize.
                        Offset += resp.res.Length;
                    }
                    catch (System.Exception error)
                    {
                        // A failed call leaves Offset unchanged, so the next round asks for the
                        // same chunk.
                        if (NumRetries++ >= MaxRetries)
                        {
                            fs.Close();
                            try { System.IO.File.Delete(LocalFilePathTemp); }
                            catch (System.Exception error1)
                            {
                                errorMess = "Error occurred during download, too many retries." + error.Message + "(" + error1.ToString() + ")";
                                return;
                            }
                            errorMess = "Error occurred during download, too many retries." + error.Message;
                            return;
                        }
                    }
                    if (stopCondition == 1)
                    {
                        fs.Close();
                        try { System.IO.File.Delete(LocalFilePathTemp); }
                        catch (System.Exception error)
                        {
                            errorMess = "canceled by user (" + error.ToString() + ")";
                            return;
                        }
                        errorMess = "canceled by user";
                        return;
                    }
                    int pc = (int)((decimal)Offset / (decimal)filesize * 100);
                    PostMessage(this.Handle, COMAIN, (IntPtr)3, (IntPtr)pc);//envoyer la position en pourcentage du download
                    PostMessage(myHwnd, 0x472, (IntPtr)14, (IntPtr)pc);//envoyer le pourcentage du download
                    iNum++;
                }
            }
            if (stopCondition == 1)
            {
                try { System.IO.File.Delete(LocalFilePathTemp); }
                catch (System.Exception error)
                {
                    errorMess = "canceled by user (" + error.ToString() + ")";
                    return;
                }             
                errorMess = "canceled by user";
                return;
            }
            // With a localhost URL the two hashes are computed one after the other; otherwise the
            // local hash runs on HashThread while the service computes the remote one under a
            // 600000 ms timeout.
            if (IncludeHashVerification)
            {
                //verify the file's hash
                //1. Get Remote File Hash
                if (oservice.Url.ToLower().Contains("localhost"))
                {
                    CheckLocalFileHash();
                    RemoteFileHash = oservice.CheckFileHash(RemoteFileName, myNumID);
                }
                else
                {
                    HashThread = new System.Threading.Thread(CheckLocalFileHash);
                    HashThread.Start();
                    //server may timeout before it receive response from check file hash, so just up timeout. 10 minutes
                    oservice.Timeout = 600000;
                    RemoteFileHash = oservice.CheckFileHash(RemoteFileName, myNumID);
                    oservice.Timeout = 30000;

                    //Give back a second for the other thread to wrap things up
                    HashThread.Join();
                }
                // On a hash mismatch returnVal stays 0, so the temp file is kept, LocalFilePath
                // is not replaced and the error is reported.
                if (LocalFileHash == RemoteFileHash)
                {
                    returnVal = 1; //File was downloaded completely and successfully
                }
                else errorMess = "Error occurred during download: corrupted downloaded file";

            }
            else
            {
                returnVal = 1;
            }
            // Copy with overwrite replaces any existing LocalFilePath before the temp file is
            // deleted.
            if (returnVal == 1)
            {
                // move the file in place
                try
                {
                    System.IO.File.Copy(LocalFilePathTemp, LocalFilePath, true);
                    System.IO.File.Delete(LocalFilePathTemp);
                }
                catch (System.Exception error)
                {
                    errorMess = error.Message;
                    return;
                }
                // save the original timestamp if possible
                if (System.IO.File.Exists(LocalFilePath))
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(LocalFilePath);
                        // Gives the local file the remote last write time read before the
                        // transfer.
                        fileInfo.LastWriteTime = fileLastWriteTime;
                    }
                    catch (System.Exception error)
                    {
                        errorMess = error.Message;
                    }
                }
            }              

        }//myDownload
        //end download functions // api -> oservice.DownloadChunk
        /// <summary>
        /// Format the File Size.
        /// </summary>
        /// <param name="numBytes"></param>
        /// <returns></returns>
        public static string CalcFileSize(long numBytes)
        {
            // Picks the unit by threshold: above 1073741824 bytes Gb, above 1048576 bytes Mb,
            // otherwise whole Kb. 3145728 gives "3.00 Mb", and 300 gives "0 Kb", which becomes "1
            // Kb". The decimal separator follows the current culture.
            string retVal = "";
            if (numBytes > (double)(1024 * 1024 * 1024))
            {
                retVal = string.Format("{0:0.00} Gb", numBytes / 1.073741824E9); //Gigabytes
            }
            else if (numBytes > 1024 * 1024)
            {
                retVal = string.Format("{0:0.00} Mb", numBytes / 1048576.0); //Megabytes
            }
            else
            {
                retVal = string.Format("{0:0} Kb", numBytes / 1024.0); //kilobytes
            }

            if (retVal == "0 Kb")
            {
                retVal = "1 Kb";
            }
            return retVal;
        }
        /// <summary>
        /// Calculate File Hash
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static string CalcFileHash(string FilePath)
        {
            // MD5 over the whole file, opened with shared read so other readers are not blocked.
            var md5 = new MD5CryptoServiceProvider();
            byte[] rawHash;
            using (var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096))//want .Net Framework 3.5 compatible
            {
                rawHash = md5.ComputeHash(stream);
            }
            // BitConverter.ToString writes uppercase hex pairs joined by hyphens; this text is
            // compared as-is with the service's hash.
            string returnVal = BitConverter.ToString(rawHash);
            return returnVal;
        }
        /// <summary>
        /// Hashes LocalFilePathTemp: the source file in myUpload and the downloaded temp file in
        /// myDownload.
        /// </summary>
        protected void CheckLocalFileHash()
        {
            LocalFileHash = CalcFileHash(LocalFilePathTemp);
        }

        /// <summary>
        /// Sets ChunkSize so that one chunk would take PreferredTransferDuration at the measured
        /// speed: 16384 bytes in 400 ms with an 800 ms target gives 32768. The result is clamped
        /// between 4096 and MaxRequestLength, and ChunkSizeChanged is raised with a text
        /// description as the sender.
        /// </summary>
        protected void CalcAndSetChunkSize()
        {
            // Measured from StartTime, set one chunk earlier by the caller's sampling step.
            double milliseconds = System.DateTime.Now.Subtract(StartTime).TotalMilliseconds;
            double rawNewChunkSize = (ChunkSize / milliseconds) * PreferredTransferDuration;
            ChunkSize = (int)Math.Min(MaxRequestLength, Math.Max(4 * 1024, rawNewChunkSize));
            string fileStats = string.Format("Chunk size: {0}{1}", CalcFileSize(ChunkSize), ChunkSize == MaxRequestLength ? " (max)" : "");
            if (this.ChunkSizeChanged != null)
                this.ChunkSizeChanged(fileStats, System.EventArgs.Empty);
        }
        ////////////////////////////////////////////////////////////////////////////////
        public void myDownloadFile(String strRemoteAddress, String strLocalFile)
        {
            // initialisation,
            // memory to save data
            byte[] data = new byte[4096];
            // counter save current position
            int current;
            // output stream to save to file
            // input stream ino internet

            HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(strRemoteAddress);
            // Downloads a URL straight to a file, sending the configured client certificate;
            // myCertif must name a readable certificate file or CreateFromCertFile throws.
            // FileMode.CreateNew throws if the file already exists, and the response is copied in
            // 4096-byte blocks until Read returns 0.
            Req.ClientCertificates.Add(X509Certificate.CreateFromCertFile(myCertif));
            // open output and input stream, closed even when a read or write fails
            using (HttpWebResponse res = (HttpWebResponse)Req.GetResponse())
            using (FileStream out1 = new FileStream(strLocalFile, FileMode.CreateNew))
            using (Stream in1 = res.GetResponseStream())
            {
                while (true)
                {
                    // read data
                    current = in1.Read(data, 0, 4096);
                    if (current == 0)
                        break;
                    // write to fle
                    out1.Write(data, 0, current);
                }
            }
        }

    }
}
