using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ExchangeSDK.Snippets.CSharp;
using TVToolsWSClient.TVToolsWS;
using WebSocketSharp.Server;

namespace BraraZo
{
    /// <summary>
    /// Les transferts demandés par l'hôte (COMAIN/4): envoi et réception par morceaux du service web
    /// (worker1, modes 1 et 2), téléchargement HTTP (mode 3) et par la WebAPI (mode 4); le serveur
    /// websocket local (COMAIN/16 et 17). L'avancement va à l'hôte en 0x472/14, la fin en 0x472/12
    /// (1 OK, 2 erreur).
    /// </summary>
    public partial class MessageHandler : NativeWindow
    {
        int NumRetries = 0;
        long Offset = 0;
        string LocalFileHash = "";
        string RemoteFileHash = "";
        string webApiURL = "";
        string webApiToken = "";
        int webSocketServerPort = 8085;
        myWebApiDownload webApiDownload;
        bool finDownloadDemande = false;
        WebSocketServer wssv;

        void worker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (uploadFL == 1) myUpload();
            if (uploadFL == 2) myDownload();
        }

        /// <summary>
        /// Libère le transfert, sinon COMAIN/4 resterait bloqué; une erreur va aussi à l'hôte en
        /// code 6 (sendMessage01.xml).
        /// </summary>
        void worker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            uploadFL = 0;
            if (e.Error != null)
            {
                errorMess = e.Error.Message;
            }
            AjouteDebug("transfert fini: " + (errorMess == "" ? "ok" : errorMess));
            if (errorMess != "")
            {
                SendMessageWithData(6, errorMess);
            }
            PostMessage(myHwnd, 0x472, (IntPtr)12, (IntPtr)(errorMess == "" ? 1 : 2));
        }

        void envoiePourcentage(long fait, long total)
        {
            int pc = total == 0 ? 100 : (int)((decimal)fait / (decimal)total * 100);
            PostMessage(this.Handle, COMAIN, (IntPtr)3, (IntPtr)pc);
            PostMessage(myHwnd, 0x472, (IntPtr)14, (IntPtr)pc);
        }

        /// <summary>
        /// Vrai quand le MD5 du fichier local diffère de celui que le service calcule.
        /// </summary>
        bool md5Different(string localFile, string remoteName)
        {
            LocalFileHash = CalvoRix.TVToolsWebServiceClientForm2.CalcFileHash(localFile);
            lock (oservice)
            {
                RemoteFileHash = oservice.CheckFileHash(remoteName, myNumID);
            }
            return LocalFileHash != RemoteFileHash;
        }

        /// <summary>
        /// Envoie LocalFilePath par morceaux de myChunkSize Ko sous le nom temporaire distant,
        /// compare les MD5 puis met la date du fichier local sur RemoteFileName.
        /// </summary>
        void myUpload()
        {
            ChunkSize = myChunkSize * 1024;
            NumRetries = 0;
            Offset = 0;
            if (!File.Exists(LocalFilePath))
            {
                errorMess = "error2:Could not find file " + LocalFilePath;
                return;
            }
            long filesize = new FileInfo(LocalFilePath).Length;
            byte[] array = new byte[ChunkSize];
            using (Stream inStream = new FileStream(LocalFilePath, FileMode.Open, FileAccess.Read))
            {
                int nCount;
                while ((nCount = inStream.Read(array, 0, ChunkSize)) > 0)
                {
                    if (stopCondition == 1)
                    {
                        errorMess = "canceled by user";
                        return;
                    }
                    byte[] morceau = new byte[nCount];
                    Array.Copy(array, morceau, nCount);
                    try
                    {
                        string records;
                        lock (oservice)
                        {
                            records = oservice.AppendChunk(RemoteFileNameTemp, morceau, Offset, myNumID);
                        }
                        if (!String.IsNullOrEmpty(records))
                        {
                            errorMess = records;
                            return;
                        }
                        Offset += nCount;
                        envoiePourcentage(Offset, filesize);
                    }
                    catch (Exception error)
                    {
                        inStream.Position -= nCount;
                        if (NumRetries++ >= MaxRetries)
                        {
                            errorMess = "Error occurred during upload, too many retries. " + error.Message;
                            return;
                        }
                    }
                }
            }
            try
            {
                if (myHash && md5Different(LocalFilePath, RemoteFileNameTemp))
                {
                    errorMess = "Error occurred during upload: corrupted uploaded file";
                    return;
                }
                lock (oservice)
                {
                    oservice.SetFileTime(RemoteFileName, myNumID, new FileInfo(LocalFilePath).LastWriteTime);
                }
            }
            catch (Exception error)
            {
                errorMess = "Error occurred during hash or SetFileTime. " + error.Message;
            }
        }

        /// <summary>
        /// Reçoit RemoteFileName par morceaux dans LocalFilePathTemp, compare les MD5, puis le
        /// copie sur LocalFilePath avec la date du serveur. Un arrêt efface le fichier temporaire.
        /// </summary>
        void myDownload()
        {
            ChunkSize = myChunkSize * 1024;
            NumRetries = 0;
            Offset = 0;
            creeTousDirectory(LocalFilePath);
            TVToolsResponseLong res;
            lock (oservice)
            {
                res = oservice.GetFileSize(RemoteFileName, myNumID);
            }
            if (res.error != null)
            {
                errorMess = res.error;
                return;
            }
            using (FileStream fs = new FileStream(LocalFilePathTemp, FileMode.Create, FileAccess.Write))
            {
                while (Offset < res.res && stopCondition == 0)
                {
                    try
                    {
                        TVToolsResponseByte resp;
                        lock (oservice)
                        {
                            resp = oservice.DownloadChunk(RemoteFileName, Offset, ChunkSize, myNumID);
                        }
                        fs.Write(resp.res, 0, resp.res.Length);
                        Offset += resp.res.Length;
                        envoiePourcentage(Offset, res.res);
                    }
                    catch (Exception error)
                    {
                        if (NumRetries++ >= MaxRetries)
                        {
                            errorMess = "Error occurred during download, too many retries." + error.Message;
                            break;
                        }
                    }
                }
            }
            if (stopCondition == 1 || errorMess != "")
            {
                File.Delete(LocalFilePathTemp);
                if (errorMess == "")
                {
                    errorMess = "canceled by user";
                }
                return;
            }
            if (myHash && md5Different(LocalFilePathTemp, RemoteFileName))
            {
                errorMess = "Error occurred during download: corrupted downloaded file";
                return;
            }
            File.Copy(LocalFilePathTemp, LocalFilePath, true);
            File.Delete(LocalFilePathTemp);
            File.SetLastWriteTime(LocalFilePath, res.dt);
        }

        /// <summary>
        /// Mode 3: télécharge l'adresse RemoteFileName (HTTP) dans LocalFilePath, en arrière-plan;
        /// fd2 garde le nom, le pourcentage et l'état. COMAIN/6 et 24 l'arrêtent.
        /// </summary>
        void downloadFile2()
        {
            finDownloadDemande = false;
            lock (fd2)
            {
                fd2.filename = LocalFilePath;
                fd2.pc = 0;
                fd2.myEtat = "download";
            }
            DownloadTask t = new DownloadTask(RemoteFileName, LocalFilePath, Path.GetFileName(LocalFilePath), new DateTime(1900, 1, 1), null);
            t.BufferSize = myChunkSize * 1024;
            new Thread(() =>
            {
                finTransfert(fd2, telecharge(t, fd2, true) ? "ok" : t.Comment);
            }).Start();
        }

        /// <summary>
        /// Mode 4: télécharge RemoteFileName par la WebAPI (webApiURL, webApiToken des réglages)
        /// avec myWebApiDownload, qui envoie lui-même l'avancement et la fin à l'hôte.
        /// </summary>
        void downloadFile3()
        {
            finDownloadDemande = false;
            webApiDownload = new myWebApiDownload(new NewWebApiWrapper(webApiURL, webApiToken), myHwnd, downloadLogFileName);
            new Thread(() =>
            {
                bool ok = webApiDownload.DownloadFile(RemoteFileName, LocalFilePath);
                AjouteDebug("downloadFile3 " + RemoteFileName + ": " + webApiDownload.GetStatus());
                webApiDownload.Dispose();
                uploadFL = 0;
            }).Start();
        }

        void finTransfert(FileDownloader2 f, string etat)
        {
            lock (f)
            {
                f.myEtat = etat;
            }
            AjouteDebug("download " + f.filename + ": " + etat);
            if (etat != "ok")
            {
                SendMessageWithData(6, etat);
            }
            PostMessage(myHwnd, 0x472, (IntPtr)12, (IntPtr)(etat == "ok" ? 1 : 2));
            uploadFL = 0;
        }

        /// <summary>
        /// COMAIN/24: arrête le téléchargement des modes 3 et 4 en cours.
        /// </summary>
        void finDownload()
        {
            AjouteDebug("finDownload");
            finDownloadDemande = true;
            if (webApiDownload != null)
            {
                webApiDownload.CancelDownload();
            }
        }

        /// <summary>
        /// Le serveur websocket local (port webSocketServerPort des réglages): chaque commande
        /// JSON reçue est notée dans le journal.
        /// </summary>
        void startWebsocketServer()
        {
            try
            {
                stopWebsocketServer();
                wssv = new WebSocketServer(System.Net.IPAddress.Loopback, webSocketServerPort);
                wssv.AddWebSocketService<CommandeWebSocket>("/");
                wssv.Start();
                AjouteDebug("serveur websocket démarré sur le port " + webSocketServerPort.ToString());
            }
            catch (Exception e)
            {
                AjouteDebug("startWebsocketServer error:" + e.Message);
            }
        }

        void stopWebsocketServer()
        {
            if (wssv != null)
            {
                wssv.Stop();
                wssv = null;
                AjouteDebug("serveur websocket arrêté");
            }
        }
    }

    public class CommandeWebSocket : WebSocketBehavior
    {
        protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
        {
            MessageHandler.AjouteDebug("websocket reçu: " + e.Data);
        }
    }
}
