using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WebSocketSharp;

namespace BraraZo
{
    /// <summary>
    /// Téléchargements des commandes du serveur (lecture 1/10/11, synchronisation 7), passage des
    /// commandes au serveur IP du lecteur et websocket.
    /// </summary>
    public partial class MessageHandler : NativeWindow
    {
        WebSocket ws;

        /// <summary>
        /// Télécharge url dans localFile à part, lui met la date de la commande puis passe la
        /// commande au serveur IP.
        /// </summary>
        void downloadFile(string url, string localFile, DateTime dt, GeneralParams gpp)
        {
            DownloadTask t = new DownloadTask(url, localFile, Path.GetFileName(localFile), dt, gpp);
            new Thread(() =>
            {
                if (telecharge(t, null))
                {
                    envoieCommandeToIPServer(gpp);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Prend le prochain fichier à faire de dml (status 0) et le télécharge depuis le dossier
        /// medias du service; syncDownload porte sa progression dans l'état et redevient null
        /// quand tout est fait.
        /// </summary>
        void downloadNextFile()
        {
            downloadMedia dm;
            lock (dml)
            {
                dm = dml.Find(x => x.status == 0);
                if (dm == null)
                {
                    syncDownload = null;
                    AjouteDebug("downloadNextFile: plus rien à télécharger");
                    return;
                }
                syncDownload = new FileDownloader2();
                syncDownload.filename = dm.filename;
                syncDownload.myEtat = "0% " + dm.filename;
            }
            FileDownloader2 fd = syncDownload;
            string url = myURL.Substring(0, myURL.LastIndexOf('/') + 1) + "medias/" + dm.filename.Replace('\\', '/');
            DownloadTask t = new DownloadTask(url, mediasPath + "\\" + dm.filename, dm.filename, new DateTime(1900, 1, 1), null);
            new Thread(() =>
            {
                bool ok = telecharge(t, fd);
                lock (dml)
                {
                    dm.status = ok ? 1 : 2;
                    dm.etat = ok ? "OK" : t.Comment;
                }
                downloadNextFile();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Fichier temporaire "_temp" à côté du fichier, renommé à la fin; la date est celle de la
        /// tâche, sinon celle que le serveur donne (Last-Modified). Pour un transfert demandé par
        /// l'hôte (pourHote), l'avancement lui est envoyé et COMAIN/6 ou 24 l'arrête.
        /// </summary>
        bool telecharge(DownloadTask t, FileDownloader2 fd, bool pourHote = false)
        {
            string temp = Path.ChangeExtension(t.Path, null) + "_temp" + Path.GetExtension(t.Path);
            t.IsActive = true;
            try
            {
                AjouteDebug("téléchargement de " + t.Url + " vers " + t.Path);
                creeTousDirectory(t.Path);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(t.Url);
                try
                {
                    req.Proxy = t.ResolveProxy();
                }
                catch
                {
                    req.Proxy = null;
                }
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (Stream s = resp.GetResponseStream())
                {
                    if (t.Timestamp == new DateTime(1900, 1, 1))
                    {
                        t.Timestamp = resp.LastModified;
                    }
                    long total = resp.ContentLength;
                    long recu = 0;
                    byte[] buffer = new byte[t.BufferSize];
                    int n;
                    using (t.OutputStream = new FileStream(temp, FileMode.Create))
                    {
                        while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (pourHote && (stopCondition == 1 || finDownloadDemande))
                            {
                                throw new OperationCanceledException("canceled by user");
                            }
                            t.OutputStream.Write(buffer, 0, n);
                            recu += n;
                            if (fd != null && total > 0)
                            {
                                lock (fd)
                                {
                                    fd.pc = (int)(recu * 100 / total);
                                    fd.myEtat = fd.pc.ToString() + "% " + fd.filename;
                                }
                            }
                            if (pourHote)
                            {
                                envoiePourcentage(recu, total > 0 ? total : recu);
                            }
                        }
                    }
                }
                if (File.Exists(t.Path))
                {
                    File.Delete(t.Path);
                }
                File.Move(temp, t.Path);
                File.SetLastWriteTime(t.Path, t.Timestamp);
                AjouteDebug("téléchargement OK: " + t.Path);
                return true;
            }
            catch (Exception e)
            {
                t.Errors++;
                t.Comment = e.Message;
                AjouteDebug("téléchargement de " + t.Url + " error:" + e.Message);
                try
                {
                    File.Delete(temp);
                }
                catch
                {
                }
                return false;
            }
            finally
            {
                t.IsActive = false;
            }
        }

        /// <summary>
        /// Le serveur IP est le lecteur: la commande lui est passée dans sendMessage01.xml avec
        /// 0x472/21, comme les autres commandes.
        /// </summary>
        void envoieCommandeToIPServer(GeneralParams gpp)
        {
            AjouteDebug("envoieCommandeToIPServer com=" + gpp.com.ToString());
            gpp.write("sendMessage01.xml");
            PostMessage(myHwnd, 1138, (IntPtr)21, (IntPtr)0);
        }

        /// <summary>
        /// Ouvre la websocket (url, sinon webSocketURL); chaque Commande reçue est notée.
        /// </summary>
        void startWebSocket(string url)
        {
            if (url == "")
            {
                url = webSocketURL;
            }
            if (url == "")
            {
                AjouteDebug("startWebSocket: pas d'url");
                return;
            }
            try
            {
                ws = new WebSocket(url);
                ws.OnMessage += (s, e) =>
                {
                    Commande c = (Commande)JsonSerializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(e.Data)));
                    AjouteDebug("websocket commande reçue: " + e.Data);
                };
                ws.ConnectAsync();
            }
            catch (Exception e)
            {
                AjouteDebug("startWebSocket error:" + e.Message);
            }
        }

        void endWebSocket()
        {
            if (ws != null)
            {
                ws.CloseAsync();
                ws = null;
            }
        }

        /// <summary>Rien ne met modeTVTCapture: corps vide.</summary>
        void traiteTVTCapture()
        {
        }
    }
}
