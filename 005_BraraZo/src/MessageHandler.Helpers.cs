using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace BraraZo
{
    /// <summary>
    /// Petites fonctions appelées par les autres parties: dossiers, file des fichiers à
    /// synchroniser, programmes lancés (téléchargements: MessageHandler.Downloads.cs, transferts et
    /// serveur websocket: MessageHandler.Transfers.cs).
    /// </summary>
    public partial class MessageHandler : NativeWindow
    {
        public void AjouteDebugCleode(string mes)
        {
            try
            {
                File.AppendAllText("logCleode.txt", DateTime.Now.ToString() + ":" + mes + "\r\n");
            }
            catch
            {
            }
        }

        public void TVTCreateDirectory(string dir)
        {
            try
            {
                Directory.CreateDirectory(dir);
            }
            catch (Exception e)
            {
                AjouteDebug("TVTCreateDirectory " + dir + " error:" + e.Message);
            }
        }

        /// <summary>
        /// Crée les dossiers parents d'un chemin de fichier.
        /// </summary>
        public void creeTousDirectory(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (dir != null && dir != "")
            {
                TVTCreateDirectory(dir);
            }
        }

        /// <summary>
        /// Appelé sous lock(dml); un fichier déjà dans la file n'est pas ajouté deux fois: fini (OK
        /// ou pas), il est remis à faire; à faire ou en cours, il y reste.
        /// </summary>
        void ajouteADml(downloadMedia dm)
        {
            downloadMedia deja = dml.Find(x => x.filename == dm.filename);
            if (deja == null)
            {
                dml.Add(dm);
            }
            else if (deja.status != 0)
            {
                deja.status = 0;
                deja.etat = "";
            }
        }

        public void kill(string exeName)
        {
            foreach (Process pr in Process.GetProcesses())
            {
                try
                {
                    // Sous Mono un programme .NET porte le nom de mono: son exe est sur sa ligne de commande.
                    string cmd = File.Exists("/proc/" + pr.Id + "/cmdline") ? File.ReadAllText("/proc/" + pr.Id + "/cmdline") : "";
                    if (pr.ProcessName == Path.GetFileNameWithoutExtension(exeName) || cmd.Contains("/" + exeName + "\0"))
                    {
                        pr.Kill();
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("kill " + exeName + " error:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Lance TVTBooking.exe dans son dossier (config.xml y est écrit avant).
        /// </summary>
        public void startBooking()
        {
            string dir = braralinPath + "\\prive\\dotnet\\TVTBooking";
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = Path.Combine(Path.GetFullPath(dir), "TVTBooking.exe");
            psi.WorkingDirectory = dir;
            Process.Start(psi);
        }
    }
}
