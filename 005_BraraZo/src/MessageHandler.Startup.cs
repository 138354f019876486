using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using TVToolsWSClient.TVToolsWS;
using TVTScheduler.sources;

namespace BraraZo
{
    /// <summary>
    /// Démarrage du client: lecture des réglages, connexion au service, cycle d'état et arrêt.
    /// </summary>
    public partial class MessageHandler : NativeWindow
    {
        const int COMAIN = 0x3056;
        const int WM_COPYDATA = 0x4A;
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal extern static Int32 PostMessage(IntPtr hWnd, Int32 wMsg,
           IntPtr wParam, IntPtr lParam);
        [DllImport("winmm.dll", EntryPoint = "timeGetTime")]
        protected extern static Int32 timeGetTime();

        TVToolsService1 oservice;
        BackgroundWorker workerConnectToService;
        BackgroundWorker worker1;
        System.Threading.Timer timer1;
        System.Threading.Timer timer2;
        System.Threading.Timer timer3;
        System.Threading.Timer timer4;
        System.Threading.Timer timer7;

        /// <summary>quit arrête la boucle de Main; mustRestart demande au lanceur de relancer.</summary>
        public bool quit = false;
        public bool mustRestart = false;

        string myURL = "";
        string myPassword = "";
        string myCompany = "";
        int myNumIDPlayer = 0;
        string braralinPath = "";
        string tvtoolsPath = "";
        string mediasPath = "";
        string myEtat = "ok";
        string myEtat1 = "";
        string myEtat2 = "";
        string messageIDMes = "";
        string cleodeString = "";
        public string LocalFilePath = "";
        public string LocalFilePathTemp = "";
        public string RemoteFileName = "";
        public string RemoteFileNameTemp = "";

        int myNumID = 0;
        int myCompanyID = 0;
        /// <summary>0 pas connecté, 1 connecté, 2 ignoré (le cycle d'état continue).</summary>
        int connected = 0;
        /// <summary>0 en attente, 1 connexion réussie, 2 échec; timer1_Tick le remet à 0.</summary>
        int myFirstTime = 0;
        int Tick = 0;
        /// <summary>0: sendState2, sinon sendState3 (avec les blf et l'IPX).</summary>
        int numVersionWS = 1;
        int myDelay = 0;
        /// <summary>Secondes au moins entre deux envois d'état (DELAY).</summary>
        int myDelay1 = 30;
        int tdWS = 0;
        int sendStateNbError = 0;
        int timer2Interval = 1000;
        int timer3Count = 0;
        int timer3Max = 30;
        int maxModeMultiPlayer = 0;
        int modeMultiPlayer = 0;
        int messageID = 0;
        int delaiAtt = 0;
        int uploadFL = 0;
        int stopCondition = 0;
        int CALTETIASessionID = 0;
        int cleodeBat = 0;
        int chilkatFlag = 0;
        int chilkatPC = 0;

        bool debugVDL = false;
        bool specialModeIPX = false;
        bool modeTVTCapture = false;
        bool uBeeStarted = false;
        bool downloadFromMedias = false;

        List<string> cleodeFiles = new List<string>();
        DateTime lastSavedCleodeSauv = new DateTime(1900, 1, 1);
        Process myProcessCleode;
        TVTCleodeSauv cleodeSauv;
        domoticServerExchangeBat domBat;
        FileDownloader2 syncDownload;

        /// <summary>
        /// Sous Mono la fenêtre cachée doit avoir un titre, sinon la création lève une exception.
        /// </summary>
        public override void CreateHandle(CreateParams cp)
        {
            if (cp.Caption == null)
            {
                cp.Caption = "";
            }
            base.CreateHandle(cp);
        }

        /// <summary>
        /// Lancé par le message 0x0476/1: lit les réglages, crée le service et les timers, annonce
        /// la fenêtre à l'hôte (0x472/11) et lance la connexion.
        /// </summary>
        public void Init()
        {
            if (settingsName == null || settingsName == "")
            {
                settingsName = "register.xml";
            }
            AjouteDebug("Init " + settingsName);
            LoadSettings();
            oservice = new TVToolsService1();
            oservice.Url = myURL;
            timer1 = new System.Threading.Timer(timer1_Tick, null, -1, -1);
            timer2 = new System.Threading.Timer(timer2_Tick, null, -1, -1);
            timer3 = new System.Threading.Timer(timer3_Tick, null, -1, -1);
            timer7 = new System.Threading.Timer(timer7_Tick, null, -1, -1);
            PostMessage(myHwnd, 0x472, (IntPtr)11, this.Handle);
            timer4 = new System.Threading.Timer(timer4_Tick, null, 1000, 60000);
            connectToService();
        }

        /// <summary>
        /// Une erreur de lecture arrête la lecture: les valeurs déjà lues restent, les autres
        /// gardent leur défaut.
        /// </summary>
        void LoadSettings()
        {
            XmlTextReader xmlReader = null;
            try
            {
                xmlReader = new XmlTextReader(settingsName);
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
                                myDelay1 = int.Parse(xmlReader.Value);
                                break;
                            case "URL":
                                myURL = xmlReader.Value;
                                break;
                            case "PASSWORD":
                                myPassword = xmlReader.Value;
                                break;
                            case "numID":
                                myNumIDPlayer = int.Parse(xmlReader.Value);
                                break;
                            case "company":
                                myCompany = xmlReader.Value;
                                break;
                            case "TVToolsPath":
                                tvtoolsPath = xmlReader.Value;
                                braralinPath = tvtoolsPath;
                                mediasPath = tvtoolsPath;
                                break;
                            case "numVersionWS":
                                numVersionWS = int.Parse(xmlReader.Value);
                                break;
                            case "webApiURL":
                                webApiURL = xmlReader.Value;
                                break;
                            case "webApiToken":
                                webApiToken = xmlReader.Value;
                                break;
                            case "webSocketServerPort":
                                webSocketServerPort = int.Parse(xmlReader.Value);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("LoadSettings error:" + e.Message);
            }
            if (xmlReader != null)
            {
                xmlReader.Close();
            }
        }

        private void connectToService()
        {
            connected = 0;
            Tick = 0;
            myFirstTime = 0;
            workerConnectToService = new BackgroundWorker();
            workerConnectToService.DoWork += new DoWorkEventHandler(workerConnectToService_DoWork);
            workerConnectToService.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerConnectToService_RunWorkerCompleted);
            workerConnectToService.RunWorkerAsync();
            timer1.Change(100, 100);
        }

        /// <summary>
        /// Ping1 rend l'ID de la société; 0 veut dire société inconnue ou mot de passe faux.
        /// </summary>
        private void workerConnectToService_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                lock (oservice)
                {
                    TVToolsResponse res = oservice.Ping1(myPassword, myCompany);
                    if (res.error == null)
                    {
                        myCompanyID = int.Parse(res.res);
                        e.Result = myCompanyID == 0 ? "Company not found or incorrect password!" : "ok";
                    }
                    else
                    {
                        e.Result = res.error;
                    }
                }
            }
            catch (Exception error)
            {
                e.Result = error.Message;
            }
        }

        private void workerConnectToService_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string res = e.Error != null ? e.Error.Message : e.Result.ToString();
            AjouteDebug("connexion au service: " + res);
            myFirstTime = res == "ok" ? 1 : 2;
        }

        /// <summary>
        /// Connecté: la session est le numID des réglages; le cycle d'état (timer2) démarre.
        /// </summary>
        private void ProcessCommands()
        {
            connected = 1;
            sendStateNbError = 0;
            myNumID = myNumIDPlayer;
            // Les dossiers à synchroniser de ce lecteur (nv\ftpParameters.xml, venu en blf).
            if (System.IO.File.Exists(braralinPath + "\\nv\\ftpParameters.xml"))
            {
                gereFTPParameters(System.IO.File.ReadAllText(braralinPath + "\\nv\\ftpParameters.xml"));
            }
            writeState(1, "connected, session " + myNumID.ToString());
            timer2.Change(0, timer2Interval);
        }

        /// <summary>
        /// Arrête les timers, la websocket et le contrôleur Cleode.
        /// </summary>
        public void cleanUp()
        {
            AjouteDebug("cleanUp");
            connected = 0;
            foreach (System.Threading.Timer t in new System.Threading.Timer[] { timer1, timer2, timer3, timer4, timer7 })
            {
                if (t != null)
                {
                    t.Change(-1, -1);
                }
            }
            endWebSocket();
            stopTVTCleode(false);
        }

        /// <summary>
        /// Note l'état du client (1 info, 2 erreur) dans le journal.
        /// </summary>
        public void writeState(int level, string text)
        {
            AjouteDebug("state " + level.ToString() + ": " + text);
        }
    }
}
