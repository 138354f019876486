using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;

namespace ExchangeSDK.Snippets.CSharp
{
    /// <summary>
    /// Classe pour télécharger des fichiers via WebAPI sécurisé avec JWT
    /// </summary>
    public class myWebApiDownload : IDisposable
    {
        #region Champs privés
        private bool _disposed = false;
        private readonly NewWebApiWrapper _apiWrapper;
        private readonly string _baseApiUrl;

        // Gestion des threads et événements
        private ManualResetEvent _downloadCompletedEvent;
        /// <summary>
        /// A new source is created on each DownloadFile call. CancelDownload and Dispose act only
        /// when it is non-null.
        /// </summary>
        private CancellationTokenSource _cts;

        // Propriétés de suivi
        private string _localFilePath;
        private string _tempFilePath;
        private string _remoteFilePath;
        private FileInfoResponse _fileInfo;
        private string _logFile;
        private DateTime _startTime;
        private int _progressPercent;
        private long _totalBytes;
        private long _downloadedBytes;
        private int _downloadSpeed;
        private int _status; // 0=En cours, 1=Terminé, 2=Annulé, 3=Erreur

        // Constante pour l'espace disque minimal (15MB)
        private const long MIN_SPACE_REQUIRED_MB = 15;
        // Constante pour vérification d'espace disque (tous les 50MB téléchargés)
        private const long SPACE_CHECK_INTERVAL_BYTES = 50 * 1024 * 1024;
        #endregion

        // Handle de la fenêtre parent pour les messages
        private IntPtr _hwnd;

        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        // Taille du buffer de lecture/écriture (256KB)
        private readonly int _bufferSize = 262144;
        private readonly object _lockObject = new object();

        // Limites de timeout
        private readonly TimeSpan _minTimeout = TimeSpan.FromSeconds(30);
        private readonly TimeSpan _maxTimeout = TimeSpan.FromHours(2);

        /// <summary>
        /// Constructeur avec configuration API
        /// </summary>
        public myWebApiDownload(NewWebApiWrapper apiWrapper, IntPtr hwnd, string logfile)
        {
            _apiWrapper = apiWrapper;
            // The base URL is fixed at construction. The token, by contrast, is read from the
            // wrapper at each request.
            _baseApiUrl = apiWrapper._serviceUrl;
            _hwnd = hwnd;
            _downloadCompletedEvent = new ManualResetEvent(false);
            _startTime = DateTime.Now;
            _logFile = logfile;

            AjouteDebug($"WebAPI Downloader initialisé");
        }

        /// <summary>
        /// Libère les ressources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implémentation du pattern Dispose
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Cancels only a run that is still live. A source already cancelled by
                        // CancelDownload is not cancelled again.
                        if (_cts != null && !_cts.IsCancellationRequested)
                        {
                            _cts.Cancel();
                        }
                        // Gives the worker up to 3 seconds to signal after the cancel. A worker
                        // still running keeps its source and event, left to the collector.
                        bool workerEnded = _cts == null || _downloadCompletedEvent.WaitOne(3000);

                        if (_cts != null && workerEnded)
                        {
                            _cts.Dispose();
                            _cts = null;
                        }

                        if (_downloadCompletedEvent != null && workerEnded)
                        {
                            _downloadCompletedEvent.Dispose();
                            _downloadCompletedEvent = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug($"Erreur lors de la libération des ressources: {ex.Message}");
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Télécharge un fichier depuis l'API REST avec sécurité JWT
        /// Conserve la date de modification du fichier distant
        /// </summary>
        public bool DownloadFile(string url, string destFile)
        {
            // Returns before any window message is posted, so the parent gets no completion notice
            // in this case.
            if (_disposed)
            {
                AjouteDebug("Tentative d'utilisation d'un objet disposé");
                return false;
            }

            try
            {
                AjouteDebug($"Téléchargement de {url} vers {destFile}");

                // Création du répertoire de destination si nécessaire
                creeTousDirectory(destFile);

                // Stockage du chemin du fichier local
                _localFilePath = destFile;
                _remoteFilePath = url;

                // Création d'un fichier temporaire pour le téléchargement
                string extension = Path.GetExtension(destFile);
                // The temp file sits in the same directory as the target, so the later File.Move
                // stays on one volume. Example: C:\data\a.pdf downloads to C:\data\a_temp.pdf.
                _tempFilePath = Path.Combine(Path.GetDirectoryName(destFile),
                               Path.GetFileNameWithoutExtension(destFile) + "_temp" + extension);

                // Nettoyer si le fichier temporaire existe déjà
                try
                {
                    // Removes any partial file left by an earlier cancelled or failed run, since
                    // those paths leave the temp file on disk.
                    if (File.Exists(_tempFilePath))
                    {
                        File.Delete(_tempFilePath);
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebug($"Impossible de supprimer le fichier temporaire existant: {ex.Message}");
                }

                // Réinitialisation des compteurs de progression
                _progressPercent = 0;
                _downloadedBytes = 0;
                _totalBytes = 0;
                _startTime = DateTime.Now;
                _status = 0; // En cours

                // Créer un nouveau CancellationTokenSource
                _cts = new CancellationTokenSource();

                // Réinitialiser l'état du téléchargement
                _downloadCompletedEvent.Reset();

                // S'assurer que le token est valide avant de commencer
                if (!_apiWrapper.EnsureTokenValid())
                {
                    AjouteDebug("Impossible de rafraîchir le token JWT, le téléchargement peut échouer");
                }

                // Lancer un thread dédié pour le téléchargement
                Thread downloadThread = new Thread(new ThreadStart(DownloadThread));
                // A thread created this way is a foreground thread, so it keeps the process alive
                // until it finishes.
                downloadThread.Start();

                // Attente de la fin avec vérification périodique de la progression
                while (_status == 0)
                {
                    if(_hwnd != IntPtr.Zero)
                    {
                        // PostMessage queues and returns without waiting on the window, so the
                        // poll keeps a steady 200 ms pace.
                        PostMessage(_hwnd, 1140, (IntPtr)63, (IntPtr)_progressPercent);
                    }
                    Thread.Sleep(200);
                }

                AjouteDebug($"Téléchargement terminé avec status: {_status}");

                if(_status == 1)
                {
                    if(_hwnd != IntPtr.Zero)
                    {
                        // The final notification carries 1 on success and 2 on any other outcome.
                        // The catch below sends the same 2.
                        PostMessage(_hwnd, 1138, (IntPtr)12, (IntPtr)1);
                    }
                    return true;
                }
                else
                {
                    if (_hwnd != IntPtr.Zero)
                    {
                        PostMessage(_hwnd, 1138, (IntPtr)12, (IntPtr)2);
                    }
                    return false;                    
                }
                               
            }
            catch (Exception ex)
            {
                AjouteDebug($"Erreur lors du téléchargement: {ex.Message}");
                _status = 3; // Erreur

                if (_hwnd != IntPtr.Zero)
                {
                    PostMessage(_hwnd, 1138, (IntPtr)12, (IntPtr)2);
                }
                return false;
            }
        }



        /// <summary>
        /// Annule le téléchargement en cours
        /// </summary>
        public void CancelDownload()
        {
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                AjouteDebug("Annulation du téléchargement en cours");
                _cts.Cancel();
                // A status other than 0 ends the polling loop in DownloadFile.
                _status = 2; // Annulé
            }
        }

        /// <summary>
        /// Retourne le pourcentage de progression actuel
        /// </summary>
        public int GetProgressPercentage()
        {
            return _progressPercent;
        }

        /// <summary>
        /// Retourne l'état actuel du téléchargement
        /// </summary>
        public string GetStatus()
        {
            switch (_status)
            {
                case 0: return "En cours";
                case 1: return "Terminé";
                case 2: return "Annulé";
                case 3: return "Erreur";
                default: return "Inconnu";
            }
        }

        #region Méthodes privées

        /// <summary>
        /// Méthode principale du thread de téléchargement
        /// </summary>
        private void DownloadThread()
        {
            try
            {
                // Obtenir les informations du fichier pour la taille et les métadonnées
                var (needsDownload, totalBytes, errorMessage) = CheckFileInfo(_remoteFilePath, _localFilePath);

                // An error message takes precedence over needsDownload. CheckFileInfo returns
                // needsDownload = false both when the local copy is current and on every failure,
                // so this check must come before the up-to-date test at the next branch.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    AjouteDebug($"Erreur lors de la vérification du fichier: {errorMessage}");
                    _status = 3;
                    _downloadCompletedEvent.Set();
                    return;
                }

                // Si needsDownload est false, le fichier local est déjà à jour
                if (!needsDownload)
                {
                    AjouteDebug("Téléchargement non nécessaire - fichier déjà à jour");
                    _status = 1;
                    _downloadCompletedEvent.Set();
                    return;
                }

                // Kept for the timeout calculation, the progress percentage and the final size
                // check.
                _totalBytes = totalBytes;


                // Vérifier la taille du fichier
                if (_totalBytes <= 0)
                {
                    AjouteDebug("Impossible de déterminer la taille du fichier ou fichier vide");
                    _status = 3;
                    _downloadCompletedEvent.Set();
                    return;
                }

                // Vérifier l'espace disque disponible
                if (!CheckDiskSpace(Path.GetDirectoryName(_localFilePath), _totalBytes))
                {
                    AjouteDebug("Espace disque insuffisant pour télécharger le fichier");
                    _status = 3;
                    _downloadCompletedEvent.Set();
                    return;
                }

                // Téléchargement du fichier
                if (DownloadFileCore())
                {
                    if (File.Exists(_tempFilePath))
                    {
                        // Suppression du fichier cible s'il existe
                        if (File.Exists(_localFilePath))
                        {
                            // File.Move on .NET Framework throws if the destination exists, so the
                            // old copy is deleted first. Between the delete and the move there is
                            // briefly no file at the destination.
                            File.Delete(_localFilePath);
                        }

                        // Déplacement du fichier temporaire vers la destination finale
                        File.Move(_tempFilePath, _localFilePath);
                        AjouteDebug($"Fichier déplacé avec succès vers {_localFilePath}");

                        // Définir la date de modification du fichier local pour correspondre à celle du fichier distant
                        if (_fileInfo != null && _fileInfo.LastModified != default(DateTime))
                        {
                            try
                            {
                                // La LastModified de l'API est en UTC, convertir en heure locale
                                DateTime lastModifiedLocal = _fileInfo.LastModified.ToLocalTime();
                                // This write time is what the comparison in CheckFileInfo reads
                                // back on the next call. If this step fails, the file stays
                                // downloaded but its date will not match next time, so it gets
                                // downloaded again.
                                File.SetLastWriteTime(_localFilePath, lastModifiedLocal);
                                AjouteDebug($"Date appliquée - UTC: {_fileInfo.LastModified}, Local: {lastModifiedLocal}");
                            }
                            catch (Exception ex)
                            {
                                AjouteDebug($"Erreur lors de l'application de la date au fichier: {ex.Message}");
                            }
                        }

                        _status = 1; // Terminé avec succès
                    }
                    else
                    {
                        AjouteDebug("Le fichier temporaire n'existe pas après téléchargement");
                        _status = 3; // Erreur
                    }
                }
                else
                {
                    _status = _cts.IsCancellationRequested ? 2 : 3; // Annulé ou Erreur
                }
            }
            catch (Exception ex)
            {
                AjouteDebug($"Erreur dans le thread de téléchargement: {ex.Message}");
                _status = 3; // Erreur
            }
            finally
            {
                // Signals on every path, including the early returns that already set it. Dispose
                // waits on this event.
                _downloadCompletedEvent.Set();
            }
        }

        /// <summary>
        /// Méthode principale de téléchargement via API REST avec JWT
        /// </summary>
        private bool DownloadFileCore()
        {
            // The remote path is escaped as a single query value. Example: dir/a b.pdf becomes
            // dir%2Fa%20b.pdf.
            string downloadUrl = $"{_baseApiUrl}/download?fileName={Uri.EscapeDataString(_remoteFilePath)}";
            AjouteDebug($"URL de téléchargement: {downloadUrl}");

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // Configuration des headers HTTP
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));

                    // Ajout du header Authorization avec JWT Bearer
                    if (_apiWrapper._authConfig != null && !string.IsNullOrEmpty(_apiWrapper._authConfig.AccessToken))
                    {
                        // The token is read at request time, so a refresh made during
                        // CheckFileInfo is used. Without a token the request is sent with no
                        // Authorization header.
                        client.DefaultRequestHeaders.Authorization =
                            new AuthenticationHeaderValue("Bearer", _apiWrapper._authConfig.AccessToken);
                    }

                    // Ajustement du timeout en fonction de la taille attendue
                    client.Timeout = CalculateTimeout(_totalBytes);

                    // Requête avec streaming
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, downloadUrl);

                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // to disk rather than buffered in memory. .Result blocks this worker thread,
                    // not the caller.
                    using (HttpResponseMessage response = client.SendAsync(requestMessage,
                        HttpCompletionOption.ResponseHeadersRead, _cts.Token).Result)
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            AjouteDebug($"Erreur HTTP: {(int)response.StatusCode} {response.ReasonPhrase}");
                            return false;
                        }

                        // Initialisation des références pour la mesure de progression
                        Stopwatch watch = Stopwatch.StartNew();

                        using (Stream responseStream = response.Content.ReadAsStreamAsync().Result)
                        {
                            // FileMode.Create truncates any existing temp file. FileShare.None
                            // keeps other readers out until the stream closes.
                            using (FileStream fileStream = new FileStream(_tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None, _bufferSize))
                            {
                                // Buffer pour la lecture d'octets
                                byte[] buffer = new byte[_bufferSize];
                                _downloadedBytes = 0;
                                int bytesRead;

                                // Variables pour la progression
                                long lastProgressUpdateTime = 0;
                                long lastStatusUpdateTime = 0;
                                int lastReportedPercentage = -1;

                                AjouteDebug($"Début téléchargement - Taille: {_totalBytes / (1024.0 * 1024.0):F2} MB");

                                // The token is checked only after each completed Read. A cancel
                                // takes effect at the next chunk, and that chunk is not written.
                                while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    // Vérifier si l'utilisateur a annulé
                                    if (_cts.IsCancellationRequested)
                                    {
                                        AjouteDebug("Téléchargement annulé");
                                        return false;
                                    }

                                    // Écrire le buffer dans le fichier
                                    fileStream.Write(buffer, 0, bytesRead);
                                    _downloadedBytes += bytesRead;

                                    // Mise à jour de la progression
                                    if (watch.ElapsedMilliseconds - lastProgressUpdateTime > 100)
                                    {
                                        if (_totalBytes > 0)
                                        {
                                            // Integer percentage. Example: 30 MB of 120 MB gives
                                            // 25.
                                            _progressPercent = (int)((_downloadedBytes * 100) / _totalBytes);
                                        }

                                        // Calcul de la vitesse
                                        _downloadSpeed = (int)(_downloadedBytes / Math.Max(1, watch.Elapsed.TotalSeconds));

                                        lastProgressUpdateTime = watch.ElapsedMilliseconds;
                                    }

                                    // Journalisation périodique
                                    long currentTime = watch.ElapsedMilliseconds;
                                    // Logs at most every 30 seconds, and only when the percentage
                                    // has changed. Example ETA: 40 of 100 MB after 20 s is 2 MB/s,
                                    // so 30 s remain. The 0.1 MB/s floor bounds the estimate when
                                    // nothing has arrived.
                                    if (currentTime - lastStatusUpdateTime >= 30000 && _progressPercent != lastReportedPercentage)
                                    {
                                        double elapsedSeconds = currentTime / 1000.0;
                                        double mb_downloaded = _downloadedBytes / (1024.0 * 1024.0);
                                        double mb_total = _totalBytes / (1024.0 * 1024.0);
                                        double mb_per_second = mb_downloaded / elapsedSeconds;
                                        double eta_seconds = (mb_total - mb_downloaded) / Math.Max(0.1, mb_per_second);
                                        string eta = FormatDuration(TimeSpan.FromSeconds(eta_seconds));

                                        AjouteDebug($"Progression: {_progressPercent}% - " +
                                                  $"{mb_downloaded:F1}/{mb_total:F1} MB - " +
                                                  $"{mb_per_second:F2} MB/s - " +
                                                  $"ETA: {eta}");

                                        lastStatusUpdateTime = currentTime;
                                        lastReportedPercentage = _progressPercent;
                                    }
                                }

                                // Vider le buffer final
                                fileStream.Flush();
                            }
                        }

                        // Vérifier que tout a été téléchargé
                        if (_downloadedBytes == _totalBytes)
                        {
                            TimeSpan totalTime = watch.Elapsed;
                            double totalMB = _totalBytes / (1024.0 * 1024.0);
                            double avgSpeed = totalMB / totalTime.TotalSeconds;

                            AjouteDebug($"Téléchargement terminé: {_downloadedBytes} octets " +
                                      $"({totalMB:F2} MB) en {FormatDuration(totalTime)} " +
                                      $"- Vitesse moyenne: {avgSpeed:F2} MB/s");

                            return true;
                        }
                        else
                        {
                            AjouteDebug($"Taille incorrecte: {_downloadedBytes} vs {_totalBytes} attendus");
                            return false;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    AjouteDebug("Téléchargement annulé");
                    return false;
                }
                catch (Exception ex)
                {
                    AjouteDebug($"Erreur lors du téléchargement: {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Formate une durée en texte lisible (ajours heures minutes secondes)
        /// </summary>
        private string FormatDuration(TimeSpan duration)
        {
            // From one day upward, seconds are dropped. Example: 90061 s prints as "1j 1h 1m".
            // Anything under one second prints "0s".
            if (duration.TotalDays >= 1)
            {
                return $"{duration.Days}j {duration.Hours}h {duration.Minutes}m";
            }
            else if (duration.TotalHours >= 1)
            {
                return $"{duration.Hours}h {duration.Minutes}m {duration.Seconds}s";
            }
            else if (duration.TotalMinutes >= 1)
            {
                return $"{duration.Minutes}m {duration.Seconds}s";
            }
            else
            {
                return $"{duration.Seconds}s";
            }
        }

        /// <summary>
        /// Vérifie les informations d'un fichier
        /// </summary>
        private (bool needsDownload, long fileSize, string errorMessage) CheckFileInfo(string remoteFilePath, string localFilePath, bool retried = false)
        {
            try
            {
                string infoUrl = $"{_baseApiUrl}/info?fileName={Uri.EscapeDataString(remoteFilePath)}";
                AjouteDebug($"Vérification des informations du fichier via {infoUrl}");

                using (HttpClient client = new HttpClient())
                {
                    // Headers JWT pour l'authentification
                    if (_apiWrapper._authConfig != null && !string.IsNullOrEmpty(_apiWrapper._authConfig.AccessToken))
                    {
                        client.DefaultRequestHeaders.Authorization =
                            new AuthenticationHeaderValue("Bearer", _apiWrapper._authConfig.AccessToken);
                    }

                    var response = client.GetAsync(infoUrl).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync().Result;
                        // A body that deserializes to null skips this block and ends in the error
                        // return below, even with a success status code.
                        _fileInfo = JsonConvert.DeserializeObject<FileInfoResponse>(content);

                        if (_fileInfo != null)
                        {
                            // Vérifier si le fichier existe sur le serveur
                            if (!_fileInfo.Exists)
                            {
                                string notFoundMessage = $"Le fichier demandé n'existe pas sur le serveur: {remoteFilePath}";
                                AjouteDebug(notFoundMessage);
                                return (false, -1, notFoundMessage);
                            }

                            AjouteDebug($"Fichier distant - Taille: {_fileInfo.Size}, Date: {_fileInfo.LastModified}");

                            // Vérifier si le fichier local existe déjà et compare les métadonnées
                            if (File.Exists(localFilePath))
                            {
                                FileInfo localFileInfo = new System.IO.FileInfo(localFilePath);

                                bool sameSize = localFileInfo.Length == _fileInfo.Size;
                                bool dateMatches = false;
                                if (_fileInfo.LastModified != default(DateTime))
                                {
                                    // Compares the local write time in UTC with LastModified and
                                    // accepts up to 2 seconds of difference either way. For the
                                    // next call to skip the download, the time applied after the
                                    // move must round-trip to within that window.
                                    TimeSpan difference = localFileInfo.LastWriteTimeUtc - _fileInfo.LastModified;
                                    dateMatches = Math.Abs(difference.TotalSeconds) < 2;

                                    AjouteDebug($"Fichier local - Date UTC: {localFileInfo.LastWriteTimeUtc}");
                                    AjouteDebug($"Fichier local - Date locale: {localFileInfo.LastWriteTime}");
                                    AjouteDebug($"Différence UTC: {difference.TotalSeconds} secondes");
                                }

                                AjouteDebug($"Fichier local - Taille: {localFileInfo.Length}, Date: {localFileInfo.LastWriteTime}");
                                AjouteDebug($"Comparaison - Taille: {(sameSize ? "identique" : "différente")}, " +
                                          $"Date: {(dateMatches ? "identique" : "différente")}");

                                // Retourner needsDownload = false si le fichier est identique
                                if (sameSize && (dateMatches || _fileInfo.LastModified == default(DateTime)))
                                {
                                    AjouteDebug("Le fichier local est identique au fichier distant - pas de téléchargement nécessaire");
                                    return (false, _fileInfo.Size, null);
                                }
                                else
                                {
                                    AjouteDebug("Le fichier local diffère du fichier distant - téléchargement nécessaire");
                                }
                            }
                            else
                            {
                                AjouteDebug("Le fichier local n'existe pas - téléchargement nécessaire");
                            }

                            // Retourner les informations du fichier pour le téléchargement
                            return (true, _fileInfo.Size, null);
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // Token expiré, tenter un rafraîchissement
                        if (!retried && _apiWrapper.EnsureTokenValid())
                        {
                            AjouteDebug("Token rafraîchi, nouvelle tentative de récupération des infos");
                            // Retries with a fresh call once the token is refreshed. If the
                            // refresh fails, control falls through to the error return below.
                            return CheckFileInfo(remoteFilePath, localFilePath, true);
                        }
                    }

                    string errorMessage = $"Impossible de récupérer les informations du fichier: {response.StatusCode}";
                    AjouteDebug(errorMessage);
                    return (false, -1, errorMessage);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = $"Erreur lors de la récupération des informations du fichier: {ex.Message}";
                AjouteDebug(errorMessage);
                return (false, -1, errorMessage);
            }
        }

        /// <summary>
        /// Vérifie si l'espace disque est suffisant pour le téléchargement
        /// </summary>
        private bool CheckDiskSpace(string directoryPath, long requiredSpace)
        {
            try
            {
                // Si la taille est faible, ne pas vérifier
                if (requiredSpace < (MIN_SPACE_REQUIRED_MB + 5) * 1024 * 1024)
                {
                    return true; // On vérifie si c'est plus de 20MB (15 + 5 de marge)
                }

                // Obtenir les informations du lecteur
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(directoryPath));

                // Calculer l'espace nécessaire, avec marge de sécurité
                long availableFreeSpace = drive.AvailableFreeSpace;

                // Vérification avec marge de sécurité (au moins 15MB libre après téléchargement)
                if (availableFreeSpace < requiredSpace + (MIN_SPACE_REQUIRED_MB * 1024 * 1024))
                {
                    AjouteDebug($"Espace disque insuffisant: {availableFreeSpace / (1024 * 1024)}MB disponible, " +
                              $"{requiredSpace / (1024 * 1024)}MB requis plus marge de sécurité");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                AjouteDebug($"Erreur lors de la vérification de l'espace disque: {ex.Message}");
                // En cas d'erreur de vérification, on continue quand même
                return true;
            }
        }

        /// <summary>
        /// Calcule un timeout adapté à la taille du fichier
        /// </summary>
        private TimeSpan CalculateTimeout(long fileSize)
        {
            // Timeout de base: 30 secondes + temps estimé par MB
            // (supposant un débit moyen de 1 MB/s)
            TimeSpan timeout = TimeSpan.FromSeconds(30 + (fileSize / (1024 * 1024)));

            // Limites de timeout
            if (timeout < _minTimeout)
                return _minTimeout;
            if (timeout > _maxTimeout)
                return _maxTimeout;

            return timeout;
        }

        /// <summary>
        /// Crée les répertoires nécessaires pour un chemin de fichier
        /// </summary>
        private void creeTousDirectory(string filename)
        {
            try
            {
                string directory = Path.GetDirectoryName(filename);
                // A bare file name has no directory part and needs nothing created.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                    AjouteDebug($"Répertoire créé: {directory}");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug($"Erreur lors de la création du répertoire: {ex.Message}");
            }
        }

        /// <summary>
        /// Ajoute un message de debug avec timestamp
        /// </summary>
        private void AjouteDebug(string message)
        {
            try
            {
                // Opens and closes the log for each message, so the file is not held between
                // writes. Any failure, including a null path, is swallowed.
                using (StreamWriter w = File.AppendText(_logFile))
                {
                    w.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss}:Downloader:{message}");
                }
            }
            catch
            {
                // Ignore les erreurs de logging
            }
        }

        #endregion
    }

    /// <summary>
    /// Informations sur un fichier
    /// </summary>
    public class FileInfoResponse
    {
        public string FileName { get; set; }
        public string FullPath { get; set; }
        /// <summary>
        /// Of these properties, only Exists, Size and LastModified are used by the downloader.
        /// </summary>
        public bool Exists { get; set; }
        public long Size { get; set; }
        public string SizeFormatted { get; set; }
        public DateTime LastModified { get; set; }
        public string MimeType { get; set; }
        public string Extension { get; set; }
        public string ETag { get; set; }
        public bool IsValidExtension { get; set; }
        public bool IsValidMimeType { get; set; }
    }
}
