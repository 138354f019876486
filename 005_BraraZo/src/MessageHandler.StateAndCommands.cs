/*
 * Polls a remote web service on timers, reports this client's state, and carries out the commands
 * and files that come back. Each timer2 tick calls sendStateEtTraiteCommande, which uploads the
 * watched booking file and log when due, then sends the state string through sendState2 or
 * sendState3. sendState3 also carries the zipped blf list and, in IPX mode, packed IPX800
 * input/output bitmasks. The reply's blf entries are written to disk by gereBlf, and its command
 * string goes through traiteCommandeVenantDeEveryWhere to traiteCommandeMedia or to the window via
 * SendMessageWithData. Server file lists are compared with local last-write times, missing or
 * changed files are queued in dml, and every server-supplied relative path is checked with
 * isInsideFolder before use. Three failures in a row set connected to 0 and start timer3, whose
 * count ends in a posted restart; several service calls run under a lock on oservice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using CalvoRix;
using System.Security.Cryptography;
using System.Threading;
using TVTScheduler.sources;
using IPX800cs.Contracts;
using IPX800cs;

namespace BraraZo
{
    public partial class MessageHandler : NativeWindow
    {

        #region DownloadMedias
        /// <summary>
        /// Each line of source is "timestamp,path", where the timestamp is the server's last-write
        /// time as "dd/MM/yyyy HH:mm:ss". A line is queued when the file is missing locally or its
        /// local time text differs. If the file exists and the timestamp part is empty, the file is
        /// kept as is. When no synchronisation download is running, the first queued file is
        /// started afterwards.
        /// </summary>
        public void gereDownloadMedias1(string source)
        {
            AjouteDebug("");
            AjouteDebug("gereDownloadMedias1");
            // A null or empty list returns before dml is locked, so no download is started either.
            if (source == null || source == "")
            {
                return;
            }

            // dml stays locked while lines are parsed and queued. The check and the
            // downloadNextFile call further down run after the lock is released.
            lock (dml)
            {
                try
                {
                    int posSeparateur = 0;
                    // In a custom format string, "/" and ":" are culture separators, so a fixed
                    // fr-FR provider keeps the local text from depending on the machine's culture
                    // settings.
                    System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                    string line;
                    StringReader mymsr = new StringReader(source);
                    while ((line = mymsr.ReadLine()) != null)
                    {
                        string filename = "";
                        // Only the first comma splits the line. The timestamp cannot contain a
                        // comma, but the path after it may.
                        posSeparateur = line.IndexOf(',');
                        if (posSeparateur == -1)
                        {
                            // A line without a comma is skipped; the lines after it are still read.
                            continue;
                        }
                        string dateServer = line.Substring(0, posSeparateur);
                        // Replace removes every occurrence of that exact, case-sensitive text,
                        // which turns the server's absolute path into one relative to mediasPath,
                        // e.g. "c:\tvtools\videos\a.mp4" becomes "videos\a.mp4".
                        filename = line.Substring(posSeparateur + 1);
                        //remplace chemin total par relatif
                        filename = filename.Replace(@"c:\tvtools\", "");
                        bool dwnload = true;

                        string filenameLoc = mediasPath + @"\" + filename;
                        // A relative name such as "..\other\x" resolves outside mediasPath and is
                        // skipped, so nothing is ever queued for writing outside the media root.
                        if (!isInsideFolder(mediasPath, filename))
                        {
                            AjouteDebug("gereDownloadMedias1 ignored filename outside medias folder: " + filename);
                            continue;
                        }
                        // Decision traced: no local file means download; local file plus empty
                        // server timestamp means keep; local text equal to the server text means
                        // keep; any other text means download. Equality is plain string comparison
                        // at one-second resolution, so milliseconds never matter.
                        if (File.Exists(filenameLoc))
                        {
                            if (dateServer != "")
                            {
                                FileInfo fi = new FileInfo(filenameLoc);
                                // LastWriteTime is local time, so the server text has to be in the
                                // same time zone to match.
                                string locDatePathDate = fi.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                if (locDatePathDate == dateServer)
                                {
                                    //pas de téléchargement alors
                                    dwnload = false;
                                }
                                else
                                {
                                    AjouteDebug("not the same dateT=" + dateServer + " current Date=" + locDatePathDate);
                                }
                            }
                            else
                            {
                                dwnload = false;
                            }
                        }
                        if (dwnload == true)
                        {
                            AjouteDebug("gereDownloadMedias: must add filename = " + filename + " local = " + filenameLoc + " dateT = " + dateServer);
                            // Only the relative filename is set on the queued entry; the local
                            // path is rebuilt from it wherever it is consumed.
                            downloadMedia dm = new downloadMedia();
                            dm.filename = filename;
                            ajouteADml(dm);
                        }
                    }
                    // The reader is only closed here, after the whole list is read without an
                    // exception.
                    mymsr.Close();
                    mymsr.Dispose();
                }
                catch (Exception e)
                {
                    // An exception stops reading the rest of the list, but the entries already
                    // added to dml stay queued.
                    AjouteDebug("gereDownloadMedias1 error:" + e.Message.ToString());
                }
            }
            // If syncDownload is already set, nothing new is started here and the added entries
            // just wait in dml.
            if (syncDownload == null && dml.Count > 0)
            {
                downloadNextFile();
            }
        }
        /// <summary>
        /// Asks the service, through genericMethod1 request code 30 with s1 set to
        /// dirToSynchronize, for the list of files in that folder. The zipped text reply is
        /// unpacked and passed to gereDownloadMedias1. Nothing is sent while no folder has been
        /// assigned.
        /// </summary>
        public void demandeListeFichiersASynchroniser()
        {
            try
            {
                if (dirToSynchronize == "")
                    return;
                AjouteDebug("demandeListeFichiersASynchroniser must get list for " + dirToSynchronize);
                TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 res = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                // The request object is initialised before s1 is set, so the initialiser cannot
                // overwrite the folder name.
                initTVToolsResponseByte1(ref res);
                res.s1 = dirToSynchronize;
                // This call is made without the lock on oservice that sendStateEtTraiteCommande
                // takes.
                TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 dest = oservice.genericMethod1(30, res);
                // A non-null error means the call failed, and res is not looked at.
                if (dest.error != null)
                {
                    AjouteDebug("demandeListeFichiersASynchroniser service error:" + dest.error);
                }
                else
                {
                    if (dest.res != null)
                    {
                        string s = unzipString(dest.res);
                        AjouteDebug("demandeListeFichiersASynchroniser procedure succeeded. length of file=" + s.Length);
                        gereDownloadMedias1(s);
                    }
                    else
                    {
                        AjouteDebug("demandeListeFichiersASynchroniser res is null");
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("demandeListeFichiersASynchroniser catch error1:" + e.Message);
            }
        }
        /// <summary>
        /// res holds a serialized everyWhereFTPParameters object. downloadFromMedias is copied from
        /// it, and the first directory entry whose pcID equals myNumID becomes dirToSynchronize,
        /// which immediately triggers a file-list request. With no matching entry, dirToSynchronize
        /// keeps its previous value and no request is made.
        /// </summary>
        public void gereFTPParameters(string res)
        {
            try
            {
                AjouteDebug("gereFTPParameters res=" + res);
                everyWhereFTPParameters evwftpp = new everyWhereFTPParameters();
                // A null result ends the method before downloadFromMedias or dirToSynchronize is
                // touched.
                evwftpp = (everyWhereFTPParameters)DeserializeObjectString(res, evwftpp); if (evwftpp == null)
                {
                    AjouteDebug("cannot serialize from nv\ftpParameters.xml! string=" + res);
                    return;
                }
                AjouteDebug("gereFTPParameters1");
                downloadFromMedias = evwftpp.downloadFromMedias;
                if (evwftpp.evWSynchoDirectories != null && evwftpp.evWSynchoDirectories.Count > 0)
                {
                    AjouteDebug("gereFTPParameters count=" + evwftpp.evWSynchoDirectories.Count);
                    // The break means only the first entry for this client is used, even if
                    // several match.
                    for (int i = 0; i < evwftpp.evWSynchoDirectories.Count; i++)
                    {
                        if (evwftpp.evWSynchoDirectories[i].pcID == myNumID)
                        {
                            dirToSynchronize = evwftpp.evWSynchoDirectories[i].dir;
                            AjouteDebug("gereFTPParameters dirToSynchronize=" + dirToSynchronize);
                            demandeListeFichiersASynchroniser();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("gereFTPParameters catch error1:" + e.Message);
            }
        }
        /// <summary>
        /// The root gets exactly one trailing separator, so "C:\m" does not pass as a prefix of
        /// "C:\media". The comparison ignores case to match Windows paths.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string name)
        {
            try
            {
                // Trace: baseFolder "C:\m" gives root "C:\m\". The name "videos\a.mp4" resolves to
                // "C:\m\videos\a.mp4", which passes. The name "..\media\x" resolves to
                // "C:\media\x", which fails even though it shares the letters "C:\m".
                string root = Path.GetFullPath(baseFolder + "\\").TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(baseFolder + "\\" + name);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the index of the nth occurrence of value, or -1. Example: for "a¤b¤c", nth=2
        /// gives 3. If there are fewer occurrences, it gives -1.
        /// </summary>
        public int IndexOfNth(string input, string value, int startIndex, int nth)
        {
            // Each recursive call searches from just after the previous hit, so the recursion
            // depth equals nth and overlapping matches of value are counted.
            if (nth < 1)
                return -1;
            if (nth == 1)
                return input.IndexOf(value, startIndex);
            int pos = input.IndexOf(value, startIndex);
            return pos == -1 ? -1 : IndexOfNth(input, value, pos + 1, --nth);
        }
        /// <summary>
        /// Copies the server timestamp into the first local blf entry with the same name, using
        /// case-sensitive name equality. A name not already in blf is ignored and never added.
        /// </summary>
        public void updateBlfINfo(ixbeLioFile b)
        {
            if (blf == null || blf.Count == 0)
            {
                return;
            }
            for (int i = 0; i < blf.Count; i++)
            {
                if (blf[i].name == b.name)
                {
                    AjouteDebug("updateBlfINfo updated");
                    blf[i].dt = b.dt;
                    break;
                }
            }
        }
        /// <summary>
        /// For each received entry with a name inside braralinPath, the ".xml" extension and
        /// non-null zipped content: the content is unpacked, written as UTF-8, stamped with the
        /// server timestamp, optionally backed up, and its timestamp is copied into blf. Each entry
        /// has its own try, so one failure is logged and the loop goes on with the next entry.
        /// </summary>
        public void gereBlf(List<ixbeLioFile> blfS)
        {
            // The local list blf must exist; while it is null, no received file is written.
            if (blf == null)
            {
                return;
            }
            for (int i = 0; i < blfS.Count; i++)
            {
                try
                {
                    AjouteDebug("gereBlf blfS[" + i.ToString() + "]=" + blfS[i].name + " date=" + blfS[i].dt.ToShortDateString());
                    string s = braralinPath + "\\" + blfS[i].name;
                    AjouteDebug("gereBlf file=" + s);
                    if (!isInsideFolder(braralinPath, blfS[i].name))
                    {
                        AjouteDebug("gereBlf ignored file outside braralin folder");
                        continue;
                    }
                    // Path.GetExtension keeps the original case, so only a lowercase ".xml"
                    // passes; other entries are silently left alone.
                    if (Path.GetExtension(s) == ".xml")
                    {
                        if (blfS[i].res != null)
                        {
                            string st = unzipString(blfS[i].res);
                            // The full file path is passed before the writer is created, so the
                            // folders of the target exist when the StreamWriter opens it.
                            creeTousDirectory(s);
                            // Passing false to the StreamWriter overwrites any existing file
                            // completely.
                            StreamWriter sw = new StreamWriter(s, false, Encoding.UTF8);
                            sw.Write(st);
                            sw.Close();
                            sw.Dispose();
                            FileInfo p = new FileInfo(s);
                            // Stamping the file with the server's dt keeps the local time equal to
                            // the server's, and updateBlfINfo records the same dt in blf, which is
                            // sent back with each sendState3 call.
                            p.LastWriteTime = blfS[i].dt;
                            if (debugVDL)
                            {
                                try
                                {
                                    DateTime dtt = DateTime.Now;
                                    // "HH" is the 24-hour clock, so backups taken at 01:00 and
                                    // 13:00 on the same day keep names of their own.
                                    string s1 = braralinPath + "\\misc\\backup\\" + Path.GetFileNameWithoutExtension(s) + "\\" + dtt.ToString("yyyy-MM-dd-HHmmss") + ".xml";
                                    creeTousDirectory(s1);
                                    sw = new StreamWriter(s1, false, Encoding.UTF8);
                                    sw.Write(st);
                                    sw.Close();
                                    sw.Dispose();
                                    p = new FileInfo(s1);
                                    p.LastWriteTime = blfS[i].dt;
                                }
                                catch (Exception e)
                                {
                                    AjouteDebug("gereBlf catch error1:" + e.Message);
                                }
                            }
                            AjouteDebug("gereBlf updated");
                            updateBlfINfo(blfS[i]);
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("gereBlf catch error:" + e.Message);
                }
            }

        }
        /// <summary>
        /// Runs only while hwndTVTBooking is set and the control file under prive exists. The
        /// control file names a booking file in misc\booking, which is uploaded with request code
        /// 32 when the name changes or its last-write time changes. Roughly every 15 minutes the
        /// booking log is uploaded with code 33. gereSurveillanceBookingFilename and
        /// gereSurveillanceBookingDT remember what was last seen.
        /// </summary>
        public void gereSurveillanceBooking()
        {
            if (hwndTVTBooking == IntPtr.Zero)
            {
                return;
            }
            string filename = braralinPath + "\\prive\\mustStartTVTBookingFromBraraLinWSClientRes.txt";
            if (System.IO.File.Exists(filename))
            {
                //get name of TVTbooking file
                StreamReader sr = new StreamReader(filename);
                // The whole file content, unchanged, becomes the booking file name.
                string bookingFilename = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                AjouteDebug("!!!! bookingFilename=" + bookingFilename);

                filename = braralinPath + "\\misc\\booking\\" + bookingFilename;
                AjouteDebug("!!!! must look at " + filename);
                if (System.IO.File.Exists(filename))
                {
                    AjouteDebug("!!!! file exist");
                    //may upload file?
                    bool toSend = false;
                    FileInfo fi = new FileInfo(filename);
                    // The first time a name is seen, or when it differs from the last one, it is
                    // uploaded. For the same name, only a new last-write time triggers an upload.
                    if (gereSurveillanceBookingFilename != filename)
                    {
                        gereSurveillanceBookingFilename = filename;
                        // The remembered time is updated before the upload, so a failed upload is
                        // not retried until the file changes again.
                        gereSurveillanceBookingDT = fi.LastWriteTime;
                        toSend = true;
                    }
                    else
                    {
                        if (fi.LastWriteTime != gereSurveillanceBookingDT)
                        {
                            gereSurveillanceBookingDT = fi.LastWriteTime;
                            toSend = true;
                        }
                    }
                    if (toSend == true)
                    {
                        AjouteDebug("!!!! must upload file!");
                        // Locking oservice keeps this upload from running at the same time as
                        // other code that locks the same client.
                        lock (oservice)
                        {
                            try
                            {
                                TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 receive = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                                initTVToolsResponseByte1(ref receive);
                                StreamReader str = new StreamReader(filename, System.Text.Encoding.UTF8);
                                string s1 = str.ReadToEnd();
                                str.Close();
                                str.Dispose();
                                // The body is zipped; v1 identifies this client and s1 carries the
                                // booking file name.
                                receive.res = zipString(s1);
                                receive.v1 = myNumID;
                                receive.s1 = bookingFilename;
                                var res = oservice.genericMethod1(32, receive);
                                if (res.error != null)
                                {
                                    AjouteDebug("!!!! upload failed!");
                                }
                                else
                                {
                                    AjouteDebug("!!!! upload succeded.");
                                }
                            }
                            catch (Exception e)
                            {
                                AjouteDebug("!!!! upload catch error=" + e.Message);
                            }
                        }
                    }
                }

                //envoie aussi un log régulierement
                if (gereSurveillanceLogBookingDT == new DateTime(1900, 1, 1))
                {
                    // On the first pass, while the field still has its initial value, the last-log
                    // time is set to now minus 13 minutes, so the first log goes out about 2
                    // minutes later and then every 15 minutes.
                    gereSurveillanceLogBookingDT = DateTime.Now;
                    var ts = new TimeSpan(0, 13, 0);
                    gereSurveillanceLogBookingDT = gereSurveillanceLogBookingDT.Subtract(ts);
                }
                DateTime dtn = DateTime.Now;
                TimeSpan sinceLastLog = dtn.Subtract(gereSurveillanceLogBookingDT);
                // Example: last log at minute 0, now at minute 14 means nothing is sent; at minute
                // 15 the log is uploaded.
                if (sinceLastLog.TotalMinutes >= 15)
                {
                    // The time is recorded before the upload, so a failure or a missing log file
                    // still waits a full 15 minutes before the next try.
                    gereSurveillanceLogBookingDT = dtn;
                    lock (oservice)
                    {
                        try
                        {
                            TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 receive = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                            initTVToolsResponseByte1(ref receive);
                            // A missing log file sends nothing, but the 15-minute wait has already
                            // restarted.
                            filename = braralinPath + "\\prive\\dotnet\\TVTBooking\\log.txt";
                            if (System.IO.File.Exists(filename))
                            {
                                StreamReader str = new StreamReader(filename, System.Text.Encoding.UTF8);
                                string s1 = str.ReadToEnd();
                                str.Close();
                                str.Dispose();
                                receive.res = zipString(s1);
                                receive.v1 = myNumID;
                                var res = oservice.genericMethod1(33, receive);
                                if (res.error != null)
                                {
                                    AjouteDebug("!!!! upload log failed!");
                                }
                                else
                                {
                                    AjouteDebug("!!!! upload log succeded.");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            AjouteDebug("!!!! upload log catch error=" + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls every IPX800 in domBat that has a URL, a non-zero port and an API key, and adds
        /// each successful reading to ns.ipxs. When ns comes in null and no device answers, null is
        /// returned, which the caller reads as "nothing to send".
        /// </summary>
        private nsDataExchange gereIPX(nsDataExchange ns)
        {
            if (domBat != null && domBat.ipx800s != null && domBat.ipx800s.Count > 0)
            {
                for (int i = 0; i < domBat.ipx800s.Count; i++)
                {
                    if (domBat.ipx800s[i].IPXUrl != "" && domBat.ipx800s[i].IPXPort != 0 && domBat.ipx800s[i].IPXApiKey != "")
                    {
                        nsDataExchangeIPX nsi = gereIPX1(domBat.ipx800s[i]);
                        if (nsi != null)
                        {
                            if (ns == null)
                            {
                                // ns and its list are created only on the first successful
                                // reading.
                                ns = new nsDataExchange();
                                ns.ipxs = new List<nsDataExchangeIPX>();
                            }
                            ns.ipxs.Add(nsi);
                        }
                    }
                }
            }
            return ns;
        }

        /// <summary>
        /// Forces bit numBit of val to match bit, whatever it held before. Example: val=5,
        /// numBit=1, bit=true gives 7, and val=7, numBit=1, bit=false gives 5. numBit must be in
        /// 0-30 so the shift stays inside a positive int.
        /// </summary>
        public int setValueFromBit(int val,int numBit, bool bit)
        {
            // Example: numBit 3 gives mask 8.
            int mask = 1 << numBit;
            if ((val & mask) != 0)
            {
                val = val - (mask);
            }
            if (bit == true)
            {
                val = val + (mask);
            }
            return val;
        }

        /// <summary>
        /// Reads one device through the v4 API over HTTPS and packs its states into bitmasks.
        /// Channels 1 to 31 go to O1/I1 at bit key-1, and channels 32 to 60 go to O2/I2 at bit
        /// key-32. ip.state holds the last status sent to the server, 2 after a good read and 1
        /// after a failure. The "98,&lt;state&gt;,&lt;id&gt;" message is sent only when that status
        /// changes, so each change is reported once.
        /// </summary>
        private nsDataExchangeIPX gereIPX1(TVTScheduler.sources.IPX800 ip)
        {
            // The four masks start at zero, so only channels that are On have to set a bit.
            nsDataExchangeIPX nsi = new nsDataExchangeIPX();
            Dictionary<int, IPX800cs.IO.OutputState> currentStateOutput = null;
            Dictionary<int, IPX800cs.IO.InputState> currentStateInput = null;


            IIPX800v4 ipx800;
            try
            {
                // A fresh client instance is created on every poll; an exception from connecting
                // or reading goes to the catch below.
                ipx800 = IPX800cs.IPX800Factory.GetIPX800v4Instance(ip.IPXUrl, ip.IPXPort, IPX800cs.IPX800Protocol.IPX800v4API_HTTPS, "", ip.IPXApiKey);
                currentStateOutput = ipx800.GetOutputs();
                currentStateInput = ipx800.GetInputs();
                nsi.ipxId = ip.id;
                nsi.ipxBatId = ip.batimentId;
                // Example: output 3 On sets bit 2 of O1, giving 4; output 33 On sets bit 1 of O2,
                // giving 2. Channels numbered 0 or above 60 are ignored.
                foreach (int key in currentStateOutput.Keys)
                {
                    if (key >= 1 && key <= 31)
                    {
                        if (currentStateOutput[key] == IPX800cs.IO.OutputState.On)
                        {
                            nsi.O1 = setValueFromBit(nsi.O1, key - 1, true);
                        }
                    }
                    // key > 31 covers 32 to 60, so bit numbers stay between 0 and 28 in the second
                    // mask.
                    if (key > 31 && key <= 60)
                    {
                        if (currentStateOutput[key] == IPX800cs.IO.OutputState.On)
                        {
                            nsi.O2 = setValueFromBit(nsi.O2, key - 32, true);
                        }
                    }
                }
                foreach (int key in currentStateInput.Keys)
                {
                    if (key >= 1 && key <= 31)
                    {
                        if (currentStateInput[key] == IPX800cs.IO.InputState.On)
                        {
                            nsi.I1 = setValueFromBit(nsi.I1, key - 1, true);
                        }
                    }
                    if (key > 31 && key <= 60)
                    {
                        if (currentStateInput[key] == IPX800cs.IO.InputState.On)
                        {
                            nsi.I2 = setValueFromBit(nsi.I2, key - 32, true);
                        }
                    }
                }
                // Once state is 2, later good reads send nothing to the server.
                if (ip.state != 2)
                {
                    ip.state = 2;
                    AjouteDebug("IPX800 send OK to server");
                    //envoie l'info au serveur
                    string commandeEnvoyee = "98,2," + ip.id.ToString();
                    envoieMessageEtatCleode(commandeEnvoyee);
                }
            
                return nsi;
            }
            catch (System.Exception eip)
            {
                AjouteDebug("IPX800 " + ip.IPXUrl + " error:" + eip.Message.ToString());
                // Repeated failures only log; the server is told once, when the state first
                // becomes 1.
                if (ip.state != 1)
                {
                    ip.state = 1;
                    string commandeEnvoyee = "98,1," + ip.id.ToString(); 
                    AjouteDebug("IPX800 send not OK to server");
                    //envoie info au serveur
                    envoieMessageEtatCleode(commandeEnvoyee);
                }
            }
            // Null tells gereIPX that this device gave no reading this time.
            return null;
        }



        /// <summary>
        /// Called on every timer2 tick. A true result restarts timer2 and a false one leaves it
        /// stopped. When connected is 1, it may skip the send because of throttling, or it sends
        /// the state, handles the reply's blf files and command, and records the send time. The
        /// first two errors in a row still return true; the third sets connected to 0 and starts
        /// the timer3 reconnect countdown.
        /// </summary>
        private bool sendStateEtTraiteCommande()
        {
            bool returnValue = false;
            bool generateError = false;
            try
            {
                // While connected is 1, the booking watch runs on every tick, even when the send
                // below is skipped by throttling.
                if (connected == 1)
                {
                    //dans tous les cas on regarde si le fichier existe!
                    gereSurveillanceBooking();
                    //est ce le bon delais avant le send?
                    if (specialModeIPX == false)
                    {
                        // timeGetTime is in milliseconds and tdWS is the time of the last
                        // completed send; 0 means none yet. Example: myDelay1 = 10, last send at
                        // 50000, now 57000: 7000 < 10000, so the tick returns true without
                        // sending. In IPX mode this check is skipped and the 30-second rule
                        // further down applies.
                        int t1 = timeGetTime();
                        if (tdWS != 0)
                        {
                            int t1c = t1 - tdWS;
                            AjouteDebug("sendStateEtTraiteCommande t=" + t1c.ToString() + " myDelay1=" + myDelay1.ToString() );
                            if (t1c < myDelay1 * 1000)
                            {
                                //pas assez de sec depuis dernier send
                                t1c /= 1000;
                                AjouteDebug("sendStateEtTraiteCommande return");
                                return true;
                            }
                        }
                    }
                    lock (oservice)
                    {
                        try
                        {
                            // Multi-display mode first sends each extra display's state under IDs
                            // myNumID+1 up to myNumID+maxModeMultiPlayer; those replies are not
                            // read.
                            if (maxModeMultiPlayer != 0)
                            {
                                //is a multi deskpersonnal display special etat
                                for (int i = 0; i < maxModeMultiPlayer; i++)
                                {
                                    // Example: myNumID 100 and maxModeMultiPlayer 2 send
                                    // myEtatMulti[0] as 101 and myEtatMulti[1] as 102.
                                    oservice.sendState2(myNumID + (i + 1), myEtatMulti[i], 0,myCompanyID);
                                }
                            }
                            // The state string is sent as is, unless the field below is replaced.
                            String sMessageSended = myEtat;
                            string syncDirsStr = "";
                            // Any exception while reading syncDownload.myEtat only leaves the
                            // synchronisation suffix empty; the send goes on.
                            try
                            {
                                if (syncDownload != null)
                                {
                                    syncDirsStr = " (synchronize " + syncDownload.myEtat + ")";
                                }
                            }
                            catch
                            {
                            }
                            if (myEtat2 != "" || syncDirsStr != "")
                            {
                                //rajouter la playlist actuelle
                                int pos2pp = IndexOfNth(myEtat, "¤", 0, 8);
                                // The text between the 8th and 9th "¤" is replaced by myEtat2 plus
                                // the suffix. Example: "a¤b¤c¤d¤e¤f¤g¤h¤old¤z" becomes
                                // "a¤b¤c¤d¤e¤f¤g¤h¤" + new + "¤z". With fewer than nine
                                // separators, the state goes unchanged.
                                int pos3pp = IndexOfNth(myEtat, "¤", 0, 9);
                                if (pos2pp != -1 && pos3pp != -1)
                                {
                                    sMessageSended = myEtat.Substring(0, pos2pp + 1) + myEtat2 + syncDirsStr + myEtat.Substring(pos3pp);
                                }
                            }
                            //appelle le service
                            string s = "";
                            // With numVersionWS at 0, sendState2 returns the command string
                            // directly; any other value uses sendState3, whose reply can also
                            // carry files.
                            if (numVersionWS == 0)
                            {
                                AjouteDebug("sendState2: " + sMessageSended); 
                                s = oservice.sendState2(myNumID, sMessageSended, 0, myCompanyID);
                            }
                            else
                            {
                                //send a part of the blf file list
                                TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 sendRece = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                                // The request fields are set one by one here;
                                // initTVToolsResponseByte1 is not called for this object.
                                TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 reply = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                                sendRece.v1 = myNumID;
                                sendRece.s1 = sMessageSended;
                                sendRece.v2 = 0;
                                sendRece.v3 = myCompanyID;
                                // res is filled only when there is a blf list to send; otherwise
                                // it keeps its default.
                                fourreTout fourreToutSent = null;
                                // gereJobsIxbeLio runs before blf is read, so the list sent
                                // already reflects what it did.
                                gereJobsIxbeLio();
                                if (blf != null && blf.Count > 0)
                                {
                                    if (fourreToutSent == null)
                                        fourreToutSent = new fourreTout();
                                    // The whole blf list is serialized and zipped into res on each
                                    // send.
                                    fourreToutSent.blf = blf;
                                }
                                if (fourreToutSent != null)
                                {
                                    string ser = SerializeObject(fourreToutSent);
                                    sendRece.res = zipString(ser);
                                }
                                //send ipx
                                string ipxerString = "";
                                // In IPX mode, s4 carries the serialized readings only when they
                                // differ from the last snapshot sent. When nothing changed or no
                                // device answered, the call is made at most once every 30 seconds,
                                // to keep the session and commands going; in between, the tick
                                // returns true without calling the service.
                                if (specialModeIPX == true)
                                {
                                    nsDataExchange ns = null;
                                    ns = gereIPX(ns);
                                    if (ns != null)
                                    {
                                        ipxerString = SerializeObject(ns);
                                        // ipxerString is cleared when the snapshot is unchanged,
                                        // so the check below treats it like "no readings".
                                        if (ipx800OldString != ipxerString)
                                        {
                                            sendRece.s4 = ipxerString;
                                            AjouteDebug("sendState3 IPX string=" + sendRece.s4);
                                        }
                                        else
                                        {
                                            ipxerString = "";
                                        }
                                    }
                                    if(ipxerString == "" )
                                    {
                                        //peut etre la premiere fois!
                                        DateTime dtipx = DateTime.Now;
                                        // Example: readings unchanged and the last forced send 12
                                        // s ago returns at once; after 31 s, the time is recorded
                                        // and the state goes out without s4.
                                        if (dtipx.Subtract(specialModeIPXFois).TotalSeconds < 30)
                                        {
                                            AjouteDebug("do no send sendState3");
                                            return true;
                                        }
                                        else
                                        {
                                            specialModeIPXFois = dtipx;
                                            AjouteDebug("!!!!! sendState3");
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebug("!!!!! ipxs != ipx800OldString");

                                    }
                                }

                                // sendState3 runs while the lock on oservice is held; an exception
                                // here goes to the catch below and counts as an error.
                                reply = oservice.sendState3(sendRece);
                                // The snapshot is remembered only after sendState3 returns, so
                                // readings from a failed call are sent again next time.
                                if (ipxerString != "")
                                {
                                    //sauve l'état
                                    ipx800OldString = ipxerString;
                                }
                                
                                // reply.res, when present, is a zipped fourreTout whose blf
                                // entries are files to write locally; reply.s1 is the command
                                // string handled below.
                                if (reply != null)
                                {
                                    if(reply.res != null)
                                    {
                                        // A zip or deserialize failure is only logged; the command
                                        // in s1 is still handled.
                                        string dezipstr = unzipString(reply.res);
                                        if (dezipstr != null)
                                        {
                                            fourreTout fourreToutReceived = new fourreTout();
                                            fourreToutReceived = (fourreTout)DeserializeObjectString(dezipstr, fourreToutReceived);
                                            if (fourreToutReceived == null)
                                            {
                                                AjouteDebug("sendstate3 cannot unzip res");
                                            }
                                            else
                                            {
                                                if (fourreToutReceived.blf != null && fourreToutReceived.blf.Count > 0)
                                                {
                                                    gereBlf(fourreToutReceived.blf);
                                                }
                                            }
                                        }
                                    }
                                    else
                                        AjouteDebug("sendState3 dest.res is null");
                                    // A null reply leaves s empty, so no command runs and
                                    // oldCommand is cleared.
                                    s = reply.s1;
                                }
                                else
                                {
                                    AjouteDebug("sendState3 dest is null");
                                }
                            }
                            // Every non-empty reply is handled except one case: a reply that
                            // starts with "1!98000000!200¤" and equals oldCommand exactly is
                            // skipped, so that same reply is not run twice in a row.
                            if (s != null && s != "")
                            {
                                bool gereCommand = true;
                                if (s.StartsWith("1!98000000!200¤"))
                                {
                                    AjouteDebug("reçoit commande de pullmode!");
                                    if (oldCommand == s)
                                    {
                                        AjouteDebug("ne fait pas pullmode!");
                                        gereCommand = false;
                                    }
                                }
                                if (gereCommand)
                                {
                                    traiteCommandeVenantDeEveryWhere(s);
                                    oldCommand = s;
                                }
                            }
                            else
                            {
                                // An empty reply clears oldCommand, so the next matching reply is
                                // handled even if it repeats the earlier one.
                                oldCommand = "";
                            }
                            // tdWS is updated only here, after a complete send, so the early
                            // returns above do not reset the throttle.
                            tdWS = timeGetTime();
                            //si une fichier de palette pour biblio on la récupère
                            if (System.IO.File.Exists("TVTProjectorTokens.xml"))
                            {
                                // The relative path "TVTProjectorTokens.xml" is resolved against
                                // the process's current directory; when that file exists, rights
                                // are reloaded after every send.
                                chercheRights();
                            }
                            returnValue = true;
                            AjouteDebug("state sent");
                        }

                        catch (Exception e)
                        {
                            // A failure inside the lock is shown through writeState and counted in
                            // the error logic below.
                            generateError = true;
                            AjouteDebug("Error in sendStateEtTraiteCommande:" + e.Message);
                            writeState(2,"Error in sendStateEtTraiteCommande:" + e.Message);
                        }
                    }
                }
                else
                {
                    AjouteDebug("cannot send state to service because not connected");
                    //peut etre est en tsignore = 2
                    if (connected == 2)
                    {
                        // connected at 2 sends nothing but keeps timer2 running.
                        returnValue = true;//continue le timer
                    }
                    else
                    {
                        //pour faire un try reconnect
                        sendStateNbError = 3;
                        // Any other not-connected value sets the counter to 3, and the increment
                        // below makes it 4, so the reconnect starts on this very tick.
                        generateError = true;
                    }
                }
                // Example with the counter at 0: the first error makes it 1 and returns true, the
                // second makes it 2 and returns true, the third makes it 3 and starts reconnecting
                // with a false result, which stops timer2.
                if (generateError)
                {
                    sendStateNbError += 1;
                    if (sendStateNbError > 2)
                    {
                        AjouteDebug("sendStateNbError=" + sendStateNbError + " too much errorsError!");
                        connected = 0;
                        timer3Count = 0;
                        // timer3 then ticks once per second from a count of zero, to the restart
                        // at timer3Max.
                        timer3.Change(1000, 1000);
                    
                    }
                    else
                    {
                        returnValue = true;
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("sendStateEtTraiteCommande error=" + e.Message);
            }
            return returnValue;
        }
        

        /// <summary>
        /// Tick runs from 0 to 100 and wraps. A non-zero myFirstTime makes this a one-shot: timer1
        /// is stopped, and then either ProcessCommands runs (value 1) or the timer3 reconnect
        /// countdown starts (any other value).
        /// </summary>
        private void timer1_Tick(object sender)
        {
            Tick++;
            if(Tick > 100)
            {
                Tick = 0;
            }
            if (myFirstTime != 0)
            {
                if (timer1 != null)
                {
                    // Change(-1, -1) sets both due time and period to Timeout.Infinite, which
                    // stops the System.Threading timer.
                    timer1.Change(-1, -1);
                }
                if (myFirstTime == 1)
                {//set firstTime mais déja connecté le processcommande se lance à part
                    myFirstTime = 0;
                    ProcessCommands();
                    return;
                }
                else
                {
                    myFirstTime = 0;
                    timer3Count = 0;
                    timer3.Change(1000, 1000);
                    writeState(2, "try to connect");
                }
            }
        }

        //en fait send state
        private void timer2_Tick(Object state)
        {
            // timer2 is stopped while a send is in progress, so ticks never overlap. It is
            // restarted with timer2Interval only when sendStateEtTraiteCommande returns true;
            // otherwise it stays off until other code restarts it.
            if (timer2 != null)
            {
                timer2.Change(-1, -1);
            }
            bool ret = sendStateEtTraiteCommande();
            if (ret)
            {
                //relance timer
                if (timer2 != null)
                {
                    timer2.Change(timer2Interval, timer2Interval);
                }
            }
        }
        /// <summary>
        /// Counts the seconds of the reconnect countdown. At timer3Max it stops itself, posts
        /// COMAIN with wParam 1 to this window, and sets quit and mustRestart. Before that it only
        /// logs the time left.
        /// </summary>
        private void timer3_Tick(object sender)
        {
            timer3Count++;
            if (timer3Count >= timer3Max)
            {
                AjouteDebug("must Restart the service!!!");
                if (timer3 != null)
                {
                    timer3.Change(-1, -1);
                }
                PostMessage(Handle, COMAIN, (IntPtr)1, (IntPtr)0);
                quit = true;
                mustRestart = true;
            }
            else
            {
                // Example: timer3Max 30 and timer3Count 5 log "in 26 s". In this branch count is
                // below max, so val is at least 2.
                int val = (timer3Max - timer3Count) + 1;
                if (val < 0)
                {
                    val = 1;
                }
                AjouteDebug("try connect to BraraLin WebService in " + val.ToString() + " s...");
            }
        }

        private void timer4_Tick(object sender)
        {
            // Message 1138 with wParam 9 hands the work to the thread that processes myHwnd's
            // messages, instead of running it on the timer thread.
            PostMessage(myHwnd, 1138, (IntPtr)9, (IntPtr)0);
        }

        /// <summary>
        /// Reads a "dd/MM/yyyy HH:mm:ss" text by fixed positions: characters 0-1, 3-4, 6-9, 11-12,
        /// 14-15 and 17-18; the separators are not checked. If any part does not parse, the current
        /// time is returned.
        /// </summary>
        public DateTime convertiDate(string madate)
        {
            int j = -1;
            int m = -1;
            int a = -1;
            int h = -1;
            int mi = -1;
            int s = -1;
            DateTime dt;
            string mystr = madate;
            // Substring is outside the try blocks, so text shorter than 19 characters throws
            // ArgumentOutOfRangeException to the caller; traiteCommandeMedia catches it and keeps
            // DateTime.Now.
            string mynb = mystr.Substring(0, 2);
            try
            {
                j = Int32.Parse(mynb);
            }
            catch { }
            mynb = mystr.Substring(3, 2);
            try
            {
                m = Int32.Parse(mynb);
            }
            catch { }
            mynb = mystr.Substring(6, 4);
            try
            {
                a = Int32.Parse(mynb);
            }
            catch { }
            mynb = mystr.Substring(11, 2);
            try
            {
                h = Int32.Parse(mynb);
            }
            catch { }
            mynb = mystr.Substring(14, 2);
            try
            {
                mi = Int32.Parse(mynb);
            }
            catch { }
            mynb = mystr.Substring(17, 2);
            try
            {
                s = Int32.Parse(mynb);
            }
            catch { }
            // -1 marks a part that failed to parse. Values that parse but are out of range, such
            // as month 13, make the DateTime constructor throw instead.
            if (j == -1 || m == -1 || a == -1 || h == -1 || mi == -1 || s == -1)
            {
                dt = DateTime.Now;
            }
            else
            {
                dt = new DateTime(a, m, j, h, mi, s);
            }
            return dt;
        }

        /// <summary>
        /// Handles the command text of a service reply, in the form "version!id!type¤payload". A
        /// text containing "no entry for session" stops timer3, posts 1138 with wParam 3 and sets
        /// quit. "ok" and cancel errors are ignored. Type 68 carries a base64 GeneralParams for
        /// traiteCommandeMedia. Other version-1 commands are passed on through
        /// SendMessageWithData(33, "id!type¤payload").
        /// </summary>
        private void traiteCommandeVenantDeEveryWhere(string sr)
        {
            if (sr != null)
            {
                // This check comes before any parsing, so the text matches wherever it appears in
                // the reply.
                if (sr.Contains("no entry for session"))
                {
                    try
                    {
                        AjouteDebug("GAC:no entry for session, must Restart the service!");
                        timer3.Change(-1, -1);
                        PostMessage(myHwnd, 1138, (IntPtr)3, (IntPtr)0);
                        quit = true;
                    }
                    catch
                    {
                    }
                    return;
                }
                // The colon belongs to the matched text, so only that exact cancel-error wording
                // is ignored.
                if (!sr.Contains("error in cancel command:") && sr != "ok")
                {
                    //nouvelle commande format:
                    // version!id!command1¤command2¤command3...
                    string mystr = sr;
                    // A "!" at position 0 means an empty version, and the reply is dropped.
                    int posSeparateur = mystr.IndexOf('!');
                    if (posSeparateur != -1 && posSeparateur != 0)
                    {
                        string versionNumString = mystr.Substring(0, posSeparateur);
                        mystr = mystr.Substring(posSeparateur + 1);
                        // Int32.Parse is not wrapped here; a non-numeric version throws
                        // FormatException to the caller, whose catch counts it as a send error.
                        int verNum = Int32.Parse(versionNumString);
                        bool sendCommAck = true;
                        // From here on, versionNumString holds the rest after the version, not a
                        // version.
                        versionNumString = mystr;
                        //users command
                        posSeparateur = versionNumString.IndexOf('!');
                        if (posSeparateur != -1 && posSeparateur != 0)
                        {
                            // Example: "1!42!201¤x" gives version 1, gac_id "42" and type 201; no
                            // message is shown, and "42!201¤x" is passed on to the window.
                            string gac_id = versionNumString.Substring(0, posSeparateur);
                            versionNumString = versionNumString.Substring(posSeparateur + 1);
                            posSeparateur = versionNumString.IndexOf('¤');
                            if (posSeparateur != -1 && posSeparateur != 0)
                            {
                                string typeString = versionNumString.Substring(0, posSeparateur);
                                versionNumString = versionNumString.Substring(posSeparateur + 1);
                                int type = 0;
                                try
                                {
                                    // A type that does not parse stays 0 and is handled like any
                                    // other non-68 type.
                                    type = Int32.Parse(typeString);
                                }
                                catch
                                {
                                }
                                // Type 201 is the only one that skips the on-screen notice.
                                if (type != 201)
                                    afficheMessage("received command:" + type);
                                //peut etre un fichier media ?
                                if (type == 68)
                                {
                                    // Setting verNum to -1 keeps a type-68 command from being
                                    // passed on, even when its GeneralParams fail to load.
                                    verNum = -1;
                                    // The payload is base64 of UTF-8 text; invalid base64 throws
                                    // FormatException to the caller.
                                    byte[] base64string = Convert.FromBase64String(versionNumString);
                                    versionNumString = Encoding.UTF8.GetString(base64string);
                                    GeneralParams gpp = new GeneralParams();
                                    gpp = gpp.loadFromString(versionNumString);
                                    if (gpp == null)
                                    {
                                        AjouteDebug("gpp null!");
                                    }
                                    else
                                    {
                                        //not an order... just gestion media
                                        gpp.command10 = gac_id;
                                        // The media command carries the server id in command10 and
                                        // is handled locally without the forwarding step.
                                        sendCommAck = false;
                                        traiteCommandeMedia(gpp, gac_id);
                                    }
                                }
                            }
                        }
                        if (sendCommAck == true && verNum == 1)
                        {
                            AjouteDebug("Command from EVWS:" + mystr);
                            // mystr is the reply without its version prefix, so the window
                            // receives "id!type¤payload".
                            SendMessageWithData(33, mystr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries out a media command by gpp.com. Codes 1, 10 and 11 download a video unless the
        /// local copy's timestamp text matches command3, then pass the command on. Codes 3 to 8
        /// reload rights, send lists or synchronise. Codes 20 to 24 control the booking and Cleode
        /// helpers through marker files. Unknown codes go straight to the IP server.
        /// </summary>
        private void traiteCommandeMedia(GeneralParams gpp, string numServer)
        {
            switch (gpp.com)
            {
                case 1:
                case 10:
                case 11:
                    // command1 is the source URL, command2 the file name under mediasPath\videos,
                    // and command3 the server's timestamp text.
                    string filename = mediasPath + "\\videos\\" + gpp.command2;
                    // A name that resolves outside the videos folder ends the command: no download
                    // and no forwarding to the IP server.
                    if (!isInsideFolder(mediasPath + "\\videos", gpp.command2))
                    {
                        AjouteDebug("Play File Command ignored filename outside videos folder: " + gpp.command2);
                        break;
                    }
                    string dateString = gpp.command3;
                    // dt stays at the current time when command3 cannot be read, so the download
                    // still runs with that time.
                    DateTime dt = DateTime.Now;
                    try
                    {
                        dt = convertiDate(dateString);
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("DateTime.ParseExact error:" + e.Message.ToString());
                    }
                    AjouteDebug("Play File Command: url:" + gpp.command1 + " filename:" + filename + " date:" + dateString + " dt:" + dt.ToString());
                    bool download = true;

                    //demande la date de création du fichier en local
                    try
                    {
                        if (isFileExist(filename))
                        {
                            System.IO.FileInfo fInfo = new System.IO.FileInfo(filename);
                            // The local text uses the machine's short-date and long-time formats,
                            // while convertiDate expects fixed positions. The file counts as
                            // current only when those formats give exactly the command3 text; any
                            // other result downloads again.
                            if (fInfo.LastWriteTime.ToShortDateString() + " " + fInfo.LastWriteTime.ToLongTimeString() == dateString)
                            {
                                AjouteDebug("same date file is OK");
                                download = false;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("FileInfo error:" + e.Message.ToString());
                    }
                    // After a download, forwarding the command to the IP server is left to
                    // downloadFile; an up-to-date file is forwarded at once.
                    if (download)
                    {
                        downloadFile(gpp.command1, filename, dt, gpp);
                    }
                    else
                    {
                        //on envoie la commande au serveur IP
                        envoieCommandeToIPServer(gpp);
                    }
                    break;
                // Rights are reloaded directly, without going through the IP server.
                case 3://reload des droits !
                    AjouteDebug("Must reload rights!");
                    chercheRights();
                    break;
                case 4:
                    //cherche le fichier de liste en local
                    gereDownloadMedias(numServer, gpp.command3);
                    // numServer is the command's server id (gac_id), passed on so the reply can
                    // refer to it.
                    break;
                case 5:
                    //envoi de la commande ou fonction
                    string pp = braralinPath + "\\prive\\temp\\videoWallCommand.xml";
                    // The file is written before the message is posted, so the handler of 1138/33
                    // finds the new command in videoWallCommand.xml.
                    gpp.write(pp);
                    PostMessage(myHwnd, 1138, (IntPtr)33, (IntPtr)0);
                    break;
                // Like code 4, this hands numServer and command3 to the listing step.
                case 6:
                    //on envoie la liste des directory sur le serveur
                    //cherche le fichier de liste en local
                    getDirectoryList(numServer, gpp.command3);
                    break;
                case 7:
                    AjouteDebug("Must demandeListeFichiersASynchronise!");
                    demandeListeFichiersASynchroniser();
                    break;
                case 8:
                    AjouteDebug("Must getDirectoryListLog!");
                    getDirectoryListLog(numServer);
                    break;
                // The marker file is written before the restart because startTVTBooking does
                // nothing unless it exists. An exception while writing skips the restart and is
                // not logged.
                case 20:
                    AjouteDebug("!!!! cacheExchange command received !!!!");
                    try
                    {
                        StreamWriter sw = new StreamWriter(braralinPath + "\\prive\\mustStartTVTBookingFromBraraLinWSClient.txt", false, Encoding.UTF8);
                        sw.Write(myNumID.ToString());
                        sw.Close();
                        sw.Dispose();
                        stopTVTBooking();
                        startTVTBooking();
                    }
                    catch { }
                    
                    break;
                // The marker is removed first, so later startTVTBooking calls do nothing; the stop
                // runs even if the delete fails.
                case 21:
                    AjouteDebug("!!!! delete cacheExchange command received !!!!");
                    try
                    {
                        System.IO.File.Delete(braralinPath + "\\prive\\mustStartTVTBookingFromBraraLinWSClient.txt");

                    }
                    catch { }
                    stopTVTBooking();
                    break;
                case 22:
                    AjouteDebug("!!!! cleodeServer command received !!!!");
                    try
                    {
                        // gpp.var1 is stored in the Cleode marker file, then the web socket and
                        // the Cleode helper are stopped and restarted in that order. A failure at
                        // any step skips the rest, without a log.
                        StreamWriter sw = new StreamWriter(braralinPath + "\\prive\\mustStartCleodeFromTVToolsWSClient.txt", false, Encoding.UTF8);
                        sw.Write(gpp.var1.ToString());
                        sw.Close();
                        sw.Dispose();
                        endWebSocket();
                        stopTVTCleode(true);
                        startWebSocket("");
                        startTVTCleode();
                    }
                    catch { }
                    break;
                // Removing the marker and stopping both links without restarting them turns the
                // Cleode link off.
                case 23:
                    AjouteDebug("!!!! delete cleodeServer command received !!!!");
                    try
                    {
                        System.IO.File.Delete(braralinPath + "\\prive\\mustStartCleodeFromTVToolsWSClient.txt");

                    }
                    catch { }
                    endWebSocket();
                    stopTVTCleode(true);
                    break;
                case 24:
                    AjouteDebug("!!!! lum parameters command received !!!! " + gpp.command1);
                    try
                    {
                        // The folders are created before the schedule in command1 is written to
                        // horaires.txt, and then "11,0,FF" is handed to the helper through
                        // command.txt.
                        creeTousDirectory(braralinPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\horaires.txt");
                        StreamWriter sw = new StreamWriter(braralinPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\horaires.txt", false, Encoding.UTF8);
                        sw.Write(gpp.command1);
                        sw.Close();
                        sw.Dispose();
                        writeMessageCleode("11,0,FF");
                    }
                    catch { }
                    break;
                
                // Any other code, 2 and 9 included, goes to the IP server unchanged.
                default:
                    envoieCommandeToIPServer(gpp);
                    break;
            }
        }

        /// <summary>
        /// Posts message 1110 with wParam 1 to the booking window, then waits up to 100 × 100 ms =
        /// 10 s for hwndTVTBooking to become zero. TVTBooking.exe is killed by name afterwards
        /// whether or not it closed; with no window handle, only the kill runs.
        /// </summary>
        public void stopTVTBooking()
        {
            try
            {
                if (hwndTVTBooking != IntPtr.Zero)
                {
                    AjouteDebug("send closed message to TVTVooking");
                    PostMessage(hwndTVTBooking, 1110, (IntPtr)1, (IntPtr)0);
                    //attend fin de process
                    for (int i = 0; i < 100; i++)
                    {
                        Thread.Sleep(100);
                        // DoEvents lets this thread handle incoming messages during the wait, so
                        // code that clears hwndTVTBooking on this thread can run.
                        Application.DoEvents();
                        if (hwndTVTBooking == IntPtr.Zero)
                            break;
                    }
                    AjouteDebug("afeter hwndTVTBooking=" + hwndTVTBooking.ToString());
                }
                kill("TVTBooking.exe");
            }
            catch (Exception e)
            {
                AjouteDebug("stopTVTBooking exception=" + e.Message);
            }
        }
        /// <summary>
        /// Starts the booking helper only while its marker file exists. Request code 31 with v1 =
        /// myNumID returns zipped text that is unpacked into TVTBooking\config.xml before
        /// startBooking runs. A service error leaves the old config and starts nothing.
        /// </summary>
        public void startTVTBooking()
        {
            //on récupère le numsdt ws sur ws
            try
            {
                if (System.IO.File.Exists(braralinPath + "\\prive\\mustStartTVTBookingFromBraraLinWSClient.txt"))
                {
                    TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 sendRece = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                    initTVToolsResponseByte1(ref sendRece);
                    sendRece.v1 = myNumID;
                    // This call is made without locking oservice.
                    var res = oservice.genericMethod1(31, sendRece);
                    if (res.error != null)
                    {
                        AjouteDebug("!!!! cacheExchange error=" + res.error);
                    }
                    else
                    {
                        // config.xml is fully overwritten with the unpacked reply before
                        // startBooking runs.
                        string numsdt = unzipString(res.res);
                        StreamWriter sw = new StreamWriter(braralinPath + "\\prive\\dotnet\\TVTBooking\\config.xml", false, Encoding.UTF8);
                        sw.Write(numsdt);
                        sw.Close();
                        sw.Dispose();
                        startBooking();
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("startTVTBooking exception=" + e.Message);
            }
        }

        /// <summary>
        /// Removes command.txt and answer.txt from the Cleode exchange folder and ignores every
        /// error, so a missing file is fine; the result is always true.
        /// </summary>
        public bool deleteMessageCleode()
        {
            string command = braralinPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\command.txt";
            try
            {
                System.IO.File.Delete(command);
            }
            catch
            { }
            command = braralinPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\answer.txt";
            try
            {
                System.IO.File.Delete(command);
            }
            catch
            { }
            return true;
        }
        /// <summary>
        /// Clears both exchange files and then writes message as the new command.txt. Any
        /// answer.txt found afterwards was therefore created after this command was written. The
        /// result is true even when the write fails.
        /// </summary>
        public bool writeMessageCleode(string message)
        {
            deleteMessageCleode();
            string command = braralinPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\command.txt";
            try
            {
                // This StreamWriter overload uses UTF-8 without a byte-order mark and overwrites
                // any existing file.
                StreamWriter sw = new StreamWriter(command, false);
                sw.Write(message);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception e)
            {
                AjouteDebug("writeMessageCleode exception=" + e.Message);
            }
            return true;
        }
        #endregion
    }
}
