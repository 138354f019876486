/*
 * Runs a background file scan, starts and stops an external controller process, answers a remote
 * server's media-directory and download requests, and dispatches window messages that other
 * programs post to this form. Scanned files and start-up status are zipped and sent through
 * oservice.genericMethod1 with code 34. Directory listings and download replies go back through
 * oservice.sendCommand1 as "!68!" strings. Calls on oservice run inside lock(oservice) almost
 * everywhere. In WndProc, several commands store data in shared fields (messageID, messageIDMes,
 * myEtat1) and then post another COMAIN message to the form. That second step runs on a later pass
 * of the message loop. startTVTCleode starts timer7, whose ticks drive the scan.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using WebSocketSharp;

namespace CalvoRix
{

    public partial class BraraLinWebServiceClientForm4 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Does nothing unless connected is 1 and myNumID is non-zero. Each file in the Cleode
        /// "files" folder goes through cleodeTraiteFile, and the text left in cleodeString decides
        /// whether anything is sent. Files are deleted only after the service answers without an
        /// error. On an error they stay on disk and are read again on the next tick. Exceptions are
        /// logged and not rethrown, so the caller keeps running.
        /// </summary>
        public void cleodeScanneFiles()
        {
            try
            {
                if(connected == 1 && myNumID != 0)
                {
                    cleodeString = "";
                    // The list is rebuilt on every scan, so the deletions below only touch files
                    // seen in this pass. A file that arrives during the upload is left for the
                    // next tick.
                    cleodeFiles = new System.Collections.Generic.List<string>();
                    // Throws if the folder does not exist, and the outer catch then logs it.
                    // startTVTCleode creates this folder before starting timer7.
                    string[] files = System.IO.Directory.GetFiles(braralinPath + "\\prive\\dotnet\\QuasaBex\\Cleode\\files");
                    foreach (string file in files)
                    {
                        cleodeFiles.Add(file);
                        cleodeTraiteFile(file);
                    }
                    // When nothing was accumulated no call is made and no file is deleted.
                    if(cleodeString != "")
                    {
                        AjouteDebug("cleodeString final=" + cleodeString);
                        // The same object is locked in startTVTCleode and in WndProc cases 2, 8
                        // and 10, so calls through the service proxy do not overlap.
                        lock (oservice)
                        {
                            QuasaBex.BraraLinWS.BraraLinResponseByte1 response = new QuasaBex.BraraLinWS.BraraLinResponseByte1();
                            initBraraLinResponseByte1(ref response);
                            // The accumulated text is zipped before sending, and v1 carries this
                            // client's id. Method code 34 is also used for the start log in
                            // startTVTCleode.
                            response.res = zipString(cleodeString);
                            response.v1 = myNumID;
                            QuasaBex.BraraLinWS.BraraLinResponseByte1 resp = oservice.genericMethod1(34, response);
                            if (resp.error != null)
                                AjouteDebug("cleodeScanneFiles service error:" + resp.error);
                            else
                            {
                                AjouteDebug("cleodeScanneFiles string sent to server");
                                // Each delete has its own empty catch, so one locked file does not
                                // stop the others. A file that cannot be deleted is scanned and
                                // sent again on the next tick.
                                if (cleodeFiles.Count > 0)
                                {
                                    for (int i = 0; i < cleodeFiles.Count; i++)
                                    {
                                        try
                                        {
                                            System.IO.File.Delete(cleodeFiles[i]);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                        }    
                    }
                    // Runs after every scan made under the connected precondition, whether or not
                    // text was sent above.
                    envoieCleodeFile();
                }
                else
                {
                    AjouteDebug("cleodeScanneFiles cannot scan files: connected=" + connected.ToString() + " myNumID=" + myNumID.ToString());
                }
            }
            catch (Exception e)
            {
                AjouteDebug("cleodeScanneFiles exception=" + e.Message);
            }
            
        }

        /// <summary>
        /// Stops timer7 first, so no scan starts while the process is shutting down. If the process
        /// is alive, it receives "2,0,0". With flWait, the method waits through
        /// waitAnswerCleode(10) and a further 4 seconds, then kills the process if it is still
        /// alive. Without flWait, the process is only released. Process.Close frees the handle and
        /// does not end the process.
        /// </summary>
        public void stopTVTCleode(bool flWait)
        {
            try
            {
                timer7.Stop();
                if (myProcessCleode != null && !myProcessCleode.HasExited)
                {
                    AjouteDebug("stopTVTBooking must stop");
                    writeMessageCleode("2,0,0");
                    if (flWait == true)
                    {
                        waitAnswerCleode(10);
                        System.Threading.Thread.Sleep(4000);
                        // Lets queued window messages run during the blocking wait, before the
                        // final exit check.
                        Application.DoEvents();
                        if (!myProcessCleode.HasExited)
                            myProcessCleode.Kill();
                    }
                }
                // The handle is released and the field cleared in every path, so a later
                // startTVTCleode starts from a null myProcessCleode.
                if (myProcessCleode != null)
                {
                    myProcessCleode.Close();
                    myProcessCleode.Dispose();
                    myProcessCleode = null;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("stopTVTBooking exception=" + e.Message);
            }
        }
        /// <summary>
        /// Returns "99,1,domotic server started" or "99,0,&lt;reason&gt;". If an exception is
        /// thrown, it returns "starting TVTUbeeController Exception:&lt;message&gt;". The status
        /// line is also reported to the server. timer7 starts only when the whole body completes
        /// without an exception.
        /// </summary>
        public string startTVTCleode()
        {
            string retString = "";
            AjouteDebug("starting TVTUbeeController");

            try
            {
                // A missing file or text that int.Parse rejects jumps to the catch. The method
                // then returns the exception text, and timer7 stays stopped.
                System.IO.StreamReader myFile1 = new System.IO.StreamReader(braralinPath + "\\prive\\mustStartCleodeFromQuasaBex.txt", System.Text.Encoding.Default);
                string mystring1 = myFile1.ReadToEnd();
                myFile1.Close();
                myFile1.Dispose();
                // Within this method, cleodeBat is only written into the start log line and the
                // debug output.
                cleodeBat = int.Parse(mystring1);

                string fileName = braralinPath + "\\prive\\dotnet\\QuasaBex\\Cleode\\files";

                // The "files" folder is the one cleodeScanneFiles reads on each tick.
                TVTCreateDirectory(fileName);

                fileName = braralinPath + "\\prive\\dotnet\\QuasaBex\\Cleode\\states";
                TVTCreateDirectory(fileName);
              
                fileName = braralinPath + "\\prive\\dotnet\\QuasaBex\\Cleode\\ubeeState.txt";
                // Removing the old state file means the poll below only reacts to a state written
                // after this start. Any delete exception is ignored.
                try { System.IO.File.Delete(fileName); } catch { };
                
                fileName = braralinPath + "\\prive\\dotnet\\QuasaBex\\Cleode";
                AjouteDebug("bat=" + cleodeBat.ToString() + " dir=" + fileName);
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "TVTUbeeController.exe";
                startInfo.WorkingDirectory = fileName;
                myProcessCleode = System.Diagnostics.Process.Start(startInfo);
                // After one second, a process that is still alive is set to Idle priority. If
                // Start returned null or the process already exited, the method waits another
                // second and starts it once more. That second process is not checked, and its
                // priority is not lowered.
                System.Threading.Thread.Sleep(1000);
                if (myProcessCleode != null && !myProcessCleode.HasExited)
                {
                    myProcessCleode.PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                    if (myProcessCleode != null) myProcessCleode.Dispose();
                    myProcessCleode = System.Diagnostics.Process.Start(startInfo);
                    AjouteDebug("try to start a second time TVTUbeeController");
                }
 
                fileName = braralinPath + "\\prive\\dotnet\\QuasaBex\\Cleode\\ubeeState.txt";
                // Polls up to 50 times, 200 ms apart, so it gives the process about 10 seconds to
                // write ubeeState.txt. A value of 0 gives the "cannot find Ubee" status, and any
                // other integer counts as started.
                for (int i = 0; i < 50; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    if (System.IO.File.Exists(fileName))
                    {

                        System.IO.StreamReader myFile2 = new System.IO.StreamReader(fileName, System.Text.Encoding.Default);
                        string mystring2 = myFile2.ReadToEnd();
                        myFile2.Close();
                        myFile2.Dispose();
                        AjouteDebug("ubeeState exist! state=" + mystring2);
                        // A state file still being written, not an integer yet, is read again
                        // at the next poll.
                        int etat;
                        if (!int.TryParse(mystring2, out etat))
                            continue;
                        if(etat == 0)
                            retString = "99,0,cannot find Ubee !!!";
                        else
                            retString = "99,1,domotic server started";
                        break;
                    }
                }
                // An empty result means the state file never held an integer during the 50 polls.
                if (retString == "")
                {
                    retString = "99,0,cannot start TVTUbeeController !!!";
                    AjouteDebug(retString);
                }

                // The log line is "<cleodeBat>,<dd/MM/yyyy HH:mm:ss>,<status>". For example, with
                // cleodeBat 1 and a successful start it is "1,<time>,99,1,domotic server started".
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                string myLog1 = cleodeBat.ToString() + "," + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", culture) + "," + retString;

                // Sent zipped with method code 34 under the same lock as the file scan. The debug
                // texts reuse the wording of cleodeScanneFiles.
                lock (oservice)
                {
                    QuasaBex.BraraLinWS.BraraLinResponseByte1 response = new QuasaBex.BraraLinWS.BraraLinResponseByte1();
                    initBraraLinResponseByte1(ref response);
                    response.res = zipString(myLog1);
                    response.v1 = myNumID;
                    QuasaBex.BraraLinWS.BraraLinResponseByte1 resp = oservice.genericMethod1(34, response);
                    if (resp.error != null)
                        AjouteDebug("cleodeScanneFiles service error:" + resp.error);
                    else
                    {
                        AjouteDebug("cleodeScanneFiles string sent to server");
                    }
                }

                // Reached only when no exception was thrown above. From here, timer7_Tick drives
                // either the capture handling or the file scan.
                timer7.Start();
                
                
            }
            catch(Exception e)
            {
                retString = "starting TVTUbeeController Exception:" + e.Message;
                AjouteDebug(retString);
            }
            return retString;
        }

        /// <summary>
        /// Stops timer7 while the work runs, so a long scan or upload cannot overlap the next tick.
        /// modeTVTCapture selects traiteTVTCapture instead of the file scan. The timer restarts
        /// only after the chosen call returns.
        /// </summary>
        private void timer7_Tick(object sender, EventArgs e)
        {
            timer7.Stop();
            if (modeTVTCapture)
                traiteTVTCapture();
            else
                cleodeScanneFiles();
            timer7.Start();
        }

        /// <summary>
        /// Builds one line per media file, as "lastWriteTime,c:\braralin\relative\path". Racine
        /// must be a prefix of every path found, because the relative part is cut at Racine.Length
        /// + 1.
        /// </summary>
        private void DirSearch(string Racine, string sDir, ref StringBuilder sb)
        {
            bool fl;
            try
            {
                // Subfolders are walked first. The name check uses only the last path segment, so
                // a skipped name such as "prive" is excluded at any depth together with everything
                // beneath it.
                foreach (string d in System.IO.Directory.GetDirectories(sDir))
                {
                    fl = true;
                    string toCompare = d.Substring(d.LastIndexOf('\\') + 1);
                    // The StartsWith checks exclude any folder whose name begins with these words,
                    // ignoring case. For example, "Transfers" and "temp2" are both skipped. "IDs"
                    // and "RECYCLER" are excluded only on an exact match.
                    if (toCompare.StartsWith("pattern", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.StartsWith("prive", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.StartsWith("trans", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.StartsWith("logfiles", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.StartsWith("pullmode", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.StartsWith("temp", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.Equals("temp", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.Equals("IDs", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.Equals("RECYCLER", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (fl == true) DirSearch(Racine, d, ref sb);
                }
                // A folder's own files are listed after all of its nested folders' contents.
                foreach (string f in System.IO.Directory.GetFiles(sDir))
                {
                    fl = true;
                    string toCompare = f.Substring(f.LastIndexOf('\\') + 1);
                    // This check tests the full path, not just the name. It skips the "_temp"
                    // working copies that WndProc case 4 names for transfers in progress.
                    if (f.Contains("_temp.") == true) fl = false;
                    if (toCompare.Equals("thumbs.db", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.Equals(".DS_Store", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (toCompare.Equals(".index", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    // A fixed list of side-file extensions is excluded, many of them subtitle
                    // formats such as .srt or .ass. Any extension beginning with ".cos" is also
                    // excluded.
                    string extension = Path.GetExtension(f);
                    if (extension.StartsWith(".cos", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".idx", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".srt", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".cdg", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".sub", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".utf", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".ass", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".ssa", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".aqt", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".jss", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".psb", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".rt", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".smi", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".smil", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".usf", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".dks", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".pjs", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".mpl2", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (extension.Equals(".mks", StringComparison.InvariantCultureIgnoreCase) == true) fl = false;
                    if (fl == true)
                    {
                        System.IO.FileInfo f1 = new System.IO.FileInfo(f);
                        // Example: with Racine "d:\m" and file "d:\m\videos\a\b.mp4", the line is
                        // "<time>,c:\braralin\videos\a\b.mp4". The time uses the current culture's
                        // default format. The "c:\braralin\" prefix is fixed and does not depend
                        // on Racine.
                        sb.AppendLine(f1.LastWriteTime.ToString() + ",c:\\braralin\\" + f.Substring(Racine.Length + 1));
                    }
                }
            }
            catch (System.Exception excpt)
            {
                // Each recursion level has its own catch. An unreadable folder ends only its own
                // listing, and the caller carries on with the remaining sibling folders.
                AjouteDebug(excpt.Message);
            }
        }
        /// <summary>
        /// An empty source falls back to dirToSynchronize. If source is still null or empty, the
        /// method returns without replying. The listing root is mediasPath, so every line holds a
        /// path starting with "videos\". The reply is
        /// "&lt;myNumID&gt;!68!6!&lt;pc&gt;,&lt;filename&gt;¤&lt;list&gt;". Example: myNumID 12
        /// with no syncDownload gives "12!68!6!¤" followed by the lines.
        /// </summary>
        public void getDirectoryList(string numServeur, string source)
        {
            if(source == "")source = dirToSynchronize;
            AjouteDebug("getDirectoryList: " + source);
            if (source == null || source == "")
                return;
            try
            {
                string mediasSrc = mediasPath + "\\videos\\" + source;
                // Any source that resolves outside mediasPath\videos, for example through "..", is
                // refused without a reply.
                if (!isInVideosFolder(mediasSrc))
                {
                    AjouteDebug("getDirectoryList: directory outside videos folder: " + source);
                    return;
                }

                // The initial capacity only reserves space, and the builder still grows if the
                // listing is longer.
                System.Text.StringBuilder list = new System.Text.StringBuilder(10485760);
                DirSearch(mediasPath, mediasSrc, ref list);
                string s1 = "";
                if (syncDownload != null)
                {
                    // The lock keeps the progress value and the file name consistent with each
                    // other. getDirectoryListLog locks the same object.
                    lock (syncDownload)
                    {
                        s1 = syncDownload.getPC().ToString();
                        s1 = s1 + "," + syncDownload.filename;
                    }
                }
                string str = myNumID.ToString() + "!68!6!" + s1 + "¤" + list.ToString();
                // A non-numeric numServeur throws here, after the listing has been built. The
                // catch then logs it and no reply is sent.
                int idServeur = int.Parse(numServeur);
                AjouteDebug("gereDownloadMedias message de retour:" + str);
                oservice.sendCommand1(idServeur, str, myNumID);
            }
            catch (System.Exception excp)
            {
                AjouteDebug("getDirectoryList error:" + excp.Message.ToString());
            }
            AjouteDebug("getDirectoryList fin");
        }

        /// <summary>
        /// Sends a readable status report as "&lt;myNumID&gt;!68!8!¤&lt;text&gt;". The part before
        /// "¤" stays empty because s1 is never filled here. The text names the synchronized folder
        /// and the current download, then lists one line per dml entry.
        /// </summary>
        public void getDirectoryListLog(string numServeur)
        {
            AjouteDebug("getDirectoryListLog");
            try
            {
               
                string s = "";
                if(dirToSynchronize != "")
                {
                    s = "synchronize directory:" + dirToSynchronize + "\r\n";
                }
                else
                {
                    s = "there is no directory to synchronize!";
                }
                string s1 = "";
                if (syncDownload != null)
                {
                    lock (syncDownload)
                    {
                        s = s + "downloading file:" + syncDownload.filename+ " status:" + syncDownload.getEtat() + "\r\n";
                    }
                }
                else
                    s += "there is no downloading file\r\n";
                lock(dml)
                {
                    if(dml.Count>0)
                    {
                        for(int i=0;i<dml.Count;i++)
                        {
                            if (dml[i].status == 0)
                                s += "   todo";
                            if (dml[i].status == 1)
                                s += "    OK";
                            if (dml[i].status == 2)
                                s += "not OK";
                            s = s + " "+dml[i].filename + " status=" + dml[i].etat+ "\r\n";
                        }
                    }
                }
                string str = myNumID.ToString() + "!68!8!" + s1 + "¤" + s;
                int idServeur = int.Parse(numServeur);
                AjouteDebug("gereDownloadMedias message de retour:" + str);
                oservice.sendCommand1(idServeur, str, myNumID);
            }
            catch (System.Exception excp)
            {
                AjouteDebug("getDirectoryList error:" + excp.Message.ToString());
            }
            AjouteDebug("getDirectoryList fin");
        }

        /// <summary>
        /// source holds entries separated by "¤", each written as "&lt;cpnum&gt;,&lt;name&gt;" with
        /// an optional "µ&lt;time&gt;" after the name. Files that are missing or out of date are
        /// joined into one command for the other window. The numbers of files already present go
        /// back to the server. Example: "3,film\a.mp4µ&lt;time&gt;¤4,clip.avi" gives entry 3 with a
        /// time and entry 4 with none. Entry 4 is the last, since no "¤" remains after it.
        /// </summary>
        public void gereDownloadMedias(string numServeur, string source)
        {
            if (source == null || source == "") return;
            string cmd = "";
            string filesAlreadyDone = "";
            try
            {
                int a, b;
                bool fl = true;
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                while (fl)
                {
                    string name1;
                    // An entry without a comma returns from the whole method. No command file is
                    // written and no reply is sent, even for entries handled earlier.
                    a = source.IndexOf(',');
                    if (a == -1)
                        return;
                    string cpnum = source.Substring(0, a);
                    string lwtime = "";
                    source = source.Substring(a + 1);
                    b = source.IndexOf('¤');
                    // With no further "¤", this entry is the last, and fl ends the loop after it.
                    if (b == -1)
                    {
                        name1 = source;
                        fl = false;
                    }
                    else
                    {
                        name1 = source.Substring(0, b);
                        source = source.Substring(b + 1);
                    }
                    if (name1.Contains('µ'))
                    {
                        b = name1.IndexOf('µ');
                        if (b != -1)
                        {
                            lwtime = name1.Substring(b + 1);
                            name1 = name1.Substring(0, b);
                        }
                    }
                    bool fltodo = true;
                    string med = mediasPath + "\\videos\\" + name1;
                    // The skip comes after fl is set, so skipping the last entry still ends the
                    // loop.
                    if (!isInVideosFolder(med))
                    {
                        AjouteDebug("gereDownloadMedias: file outside videos folder: " + name1);
                        continue;
                    }
                    // A file that exists and either has no time given or has exactly the given
                    // time counts as up to date. Its number is added to filesAlreadyDone for the reply and it
                    // is not downloaded.
                    if (System.IO.File.Exists(med))
                    {
                        if (lwtime != "")
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(med);
                            // The comparison uses the exact fr-FR "dd/MM/yyyy HH:mm:ss" text. Any
                            // difference, even a single second, makes the file count as out of
                            // date.
                            string toCompare1 = fi.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", culture);
                            if (toCompare1 == lwtime)
                            {
                                fltodo = false;
                                if (filesAlreadyDone == "")
                                    filesAlreadyDone = cpnum;
                                else
                                    filesAlreadyDone = filesAlreadyDone + "," + cpnum;
                            }
                        }
                        else
                        {
                            fltodo = false;
                            if (filesAlreadyDone == "")
                                filesAlreadyDone = cpnum;
                            else
                                filesAlreadyDone = filesAlreadyDone + "," + cpnum;
                        }
                    }
                    // Once cmd reaches 63 × 1024 = 64512 characters, later files are left out.
                    // They appear neither in cmd nor in filesAlreadyDone, so a later request can
                    // ask for them again. The entry that crosses the limit is still appended.
                    if (fltodo == true && cmd.Length < (1024 * 63))
                    {
                        if (cmd == "") cmd = "videos\\" + name1;
                        else
                            cmd = cmd + "¤" + "videos\\" + name1;
                    }
                }
                // The command file is written before the message is posted, so the window at
                // myHwnd finds it when it handles wParam 32.
                if (cmd != "")
                {
                    GeneralParams genParam = new GeneralParams();
                    genParam.com = 1;
                    genParam.command1 = cmd;
                    string filename = braralinPath;
                    filename += "\\prive\\temp\\TVTProjectorCommand.xml";
                    genParam.write(filename);
                    PostMessage(myHwnd, 1138, (IntPtr)32, (IntPtr)0);
                }
                string cmd2 = "";
                if (chilkatFlag != 0)
                {
                    cmd2 = chilkatPC.ToString();
                    cmd2 = cmd2 + "," + System.IO.Path.GetFileName(LocalFilePath);
                }
                string str = myNumID.ToString() + "!68!4!" + cmd2 + "¤" + filesAlreadyDone;
                int idServeur = int.Parse(numServeur);
                oservice.sendCommand1(idServeur, str, myNumID);
            }
            catch (System.Exception excp)
            {
                AjouteDebug("gereDownloadMedias error:" + excp.Message.ToString());
            }
        }
        /// <summary>
        /// Both paths are made absolute and stripped of a trailing backslash, then compared
        /// ignoring case. The check accepts the videos folder itself or anything below it. The
        /// added "\" stops a sibling such as "videos2" from matching. Example: with mediasPath
        /// "d:\m", "d:\m\videos\..\x" becomes "d:\m\x" and is rejected. A path that GetFullPath
        /// cannot handle also yields false.
        /// </summary>
        private bool isInVideosFolder(string path)
        {
            try
            {
                string baseDir = Path.GetFullPath(mediasPath + "\\videos").TrimEnd('\\');
                string full = Path.GetFullPath(path).TrimEnd('\\');
                return full.Equals(baseDir, StringComparison.OrdinalIgnoreCase)
                    || full.StartsWith(baseDir + "\\", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the text on lastConnexion with an "HH:mm:ss " prefix. It sets a control, so it
        /// belongs on the form's own thread.
        /// </summary>
        public void afficheMessage(string s)
        {
            DateTime rightNow = DateTime.Now;
            string myText = rightNow.ToString("HH:mm:ss") + " " + s;
            lastConnexion.Text = myText;
        }

        // send message to TVTProjector
        public void SendMessageWithData(int com, string str)
        {
            // The relative file name resolves against the process's current directory. The file is
            // written before the post, so the receiver can read it when it handles wParam 21.
            GeneralParams genParam = new GeneralParams();
            genParam.com = com;
            genParam.command1 = str;
            genParam.write("sendMessage01.xml");
            PostMessage(myHwnd, 1138, (IntPtr)21, (IntPtr)0);
        }

        /// <summary>
        /// When the path holds "trans\trans_" or "trans/trans_", the method skips CMD_FORCESYNC
        /// characters from the start of that match. It then drops everything up to the next
        /// separator and rebuilds the path as prefix + "trans" + rest. For example, when the skip
        /// ends inside the "trans_" folder name, "x\trans\trans_abc\f.mp4" becomes "x\trans\f.mp4".
        /// The name is returned unchanged if there is no match, no later separator, or an
        /// exception.
        /// </summary>
        private string changeLocalPath(string name)
        {
            try
            {
                if (name.Contains("trans\\trans_") || name.Contains("trans/trans_"))
                {
                    AjouteDebug("changeLocalPath source=" + name);
                    int n1 = name.IndexOf("trans\\trans_");
                    if (n1 == -1)
                        n1 = name.IndexOf("trans/trans_");
                    string s1 = "";
                    string s2 = "";
                    if (n1 != -1)
                    {
                        AjouteDebug("changeLocalPath d!=-1");
                        if (n1 != 0)
                            s1 = name.Substring(0, n1);
                        s2 = name.Substring(n1 + CMD_FORCESYNC);
                        int n2 = s2.IndexOf("\\");
                        if (n2 == -1)
                            n2 = s2.IndexOf("/");
                        if (n2 != -1)
                        {
                            s2 = s2.Substring(n2);
                            string retString = s1 + "trans" + s2;
                            AjouteDebug("changeLocalPath return=" + retString);
                            return retString;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("changeLocalPath exception:" + e.Message.ToString());
            }
            return name;
        }
       
        /// <summary>
        /// Message 1142 carries the TVTBooking window handle (25) and its closing (26). COMAIN
        /// carries commands in WParam. Several commands fill messageID, messageIDMes or myEtat1 and
        /// then post COMAIN 2 or 4 to this form, so the send or transfer runs on a later pass of
        /// the message loop. Other commands answer the window at myHwnd.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Set only by case 20 subcommand 1. It delays sendStateEtTraiteCommande until
            // base.WndProc has run.
            int fl = 0;

            if(m.Msg == 1142)
            {
                int command = (int)m.WParam;
                switch (command)
                {
                    case 25: // hwnd for TVTBooking
                        hwndTVTBooking = (IntPtr)m.LParam;
                        AjouteDebug("receive handle from TVTBooking " + m.LParam.ToString());
                        break;
                    case 26: // TVTBooking close
                        hwndTVTBooking = (IntPtr)0;
                        AjouteDebug("receive close from TVTBooking " + m.LParam.ToString());
                        break;

                }
            }
            
            if (m.Msg == COMAIN)
            {
                  
                int command = (int)m.WParam;
                
                switch (command)
                {
                    case 1:
                        AjouteDebug("Message received:Close");
                        Close();
                        break;
                    // Needs messageID and messageIDMes filled by case 9 or case 20 subcommand 2.
                    // When the second "!" field is 60, the certificate status is appended.
                    // Example: "12!60!abc" becomes "12!60!abc\r\n\r\nno https certificate error"
                    // when certificateError is empty. A parse failure is swallowed and the message
                    // is sent unchanged. While disconnected, the message is only logged and is not
                    // kept.
                    case 2: // send command (thread)
                         AjouteDebug("Message received: command");
                        if (connected == 1)
                        {
                            lock (oservice)
                            {
                                try
                                {
                                    try
                                    {
                                        int findInd = messageIDMes.IndexOf('!');
                                        if (findInd != -1 && findInd != 0)
                                        {
                                            string s1 = messageIDMes.Substring(0, findInd);
                                            string s2 = messageIDMes.Substring(findInd + 1);
                                            int v1 = int.Parse(s1);
                                            findInd = s2.IndexOf('!');
                                            if (findInd != -1 && findInd != 0)
                                            {
                                                string s3 = s2.Substring(0, findInd);
                                                s2 = s2.Substring(findInd + 1);
                                                int v2 = int.Parse(s3);
                                                if (v2 == 60)
                                                {
                                                    string s = "\r\n\r\n";
                                                    if (certificateError != "")
                                                        s += certificateError;
                                                    else
                                                        s += "no https certificate error";
                                                    messageIDMes = v1.ToString() + "!" + v2.ToString()
                                                        + "!" + s2 + s;
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                    AjouteDebug("send command start (" + messageID.ToString() + ":" + messageIDMes + ":" + myNumID.ToString() + ")");
                                    oservice.sendCommand1(messageID, messageIDMes, myNumID);
                                    AjouteDebug("send command end");
                                }
                                catch (System.Exception excp)
                                {
                                    AjouteDebug("send command error:" + excp.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("ERROR: service not connected. Cannot send " + messageIDMes);
                        }
                        break;
                    // LParam is the percentage. uploadFL 1 labels it as an upload, and any other
                    // value labels it as a download.
                    case 3:
                        int uploadProgress = (int)m.LParam;
                        
                        if (uploadFL == 1)
                        {
                            windLabel.Text = "upload " + uploadProgress.ToString() + "%";
                        }
                        else
                        {
                            windLabel.Text = "download " + uploadProgress.ToString() + "%";
                        }
                        break;
                    // Starts a transfer only when connected and no transfer is running, that is,
                    // when uploadFL is 0. myEtat1 must be "<session>!<local path>!<remote name>".
                    // A malformed value breaks out before uploadFL changes. stopCondition is reset
                    // here, and case 6 sets it to 1.
                    case 4:
                        if (connected == 1 && uploadFL == 0)
                        {
                            stopCondition = 0;
                            errorMess = "";
                            int sepIndex = myEtat1.IndexOf('!');
                            if (sepIndex == -1 || sepIndex == 0)
                                break;
                            string sessionStr = myEtat1.Substring(0, sepIndex);
                            PPCSessionID = int.Parse(sessionStr);
                            myEtat1 = myEtat1.Substring(sepIndex + 1);
                            sepIndex = myEtat1.IndexOf('!');
                            if (sepIndex == -1 || sepIndex == 0)
                                break;
                            LocalFilePath = myEtat1.Substring(0, sepIndex);
                            LocalFilePath = LocalFilePath.Replace('/', '\\');
                            LocalFilePath = changeLocalPath(LocalFilePath);
                            // The "_temp" text is inserted before the extension. For example,
                            // "d:\v\a.mp4" becomes "d:\v\a_temp.mp4". DirSearch leaves such names
                            // out of listings.
                            LocalFilePathTemp = Path.GetDirectoryName(LocalFilePath) + '\\' + Path.GetFileNameWithoutExtension(LocalFilePath) + "_temp" + Path.GetExtension(LocalFilePath);
                            RemoteFileName = myEtat1.Substring(sepIndex + 1);
                            RemoteFileNameTemp = Path.GetDirectoryName(RemoteFileName) + '\\' + Path.GetFileNameWithoutExtension(RemoteFileName) + "_temp" + Path.GetExtension(RemoteFileName);
                            uploadFL = (int)m.LParam;
                            // When onlyWebService.txt exists in the current directory, modes 3 and
                            // 4 become 2 and run on worker1 instead.
                            if (File.Exists("onlyWebService.txt"))
                            {
                                AjouteDebug("onlyWebService.tx detected");
                                if (uploadFL == 3 || uploadFL == 4)
                                    uploadFL = 2;
                            }

                            AjouteDebug("uploadFL=" + uploadFL.ToString() + " LocalFilePathTemp=" + LocalFilePathTemp + " RemoteFileName=" + RemoteFileName);

                            // LParam selects the path: 1 and 2 run worker1 in the background, 3
                            // calls downloadFile2 and 4 calls downloadFile3. Any other value is
                            // stored in uploadFL but starts nothing.
                            switch (uploadFL)
                            {
                                case 1:
                                case 2:
                                    worker1.RunWorkerAsync();
                                    break;
                                case 3:
                                    downloadFile2();
                                    break;
                                case 4:
                                    downloadFile3();
                                    break;
                            }
                        }
                        break;
                    // Reports the connection state to myHwnd offset by one. For example, connected
                    // 1 is posted as 2.
                    case 5:
                        PostMessage(myHwnd, 1138, (IntPtr)15, (IntPtr)(connected + 1));
                        break;
                    case 6:
                        stopCondition = 1;
                        break;
                    // Sends code 16 with the LParam value, under the service lock, only while
                    // connected.
                    case 8:
                        AjouteDebug("case 8 envoie generic(16," + myNumID.ToString() + ")");
                        if (connected == 1)
                        {
                            lock (oservice)
                            {
                                try
                                {
                                    oservice.genericMethod(16, myNumID, (int)m.LParam, "", "");
                                }
                                catch (System.Exception excp)
                                {
                                    AjouteDebug("send command error:" + excp.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("ERROR: service not connected. Cannot send " + messageIDMes);
                        }
                        break;
                    // Loads roomBooking.xml from the current directory, targets id 0 and posts
                    // command 2 to itself. The actual send then happens on a later message, under
                    // the lock in case 2.
                    case 9:
                        try
                        {
                            AjouteDebug("roombooking command");
                            GeneralParams genParam = new GeneralParams();
                            genParam = genParam.load("roomBooking.xml");
                            if (genParam != null)
                            {
                                AjouteDebug("must send " + genParam.command1);
                                StateLabel.Text = "roombooking command: " + genParam.command1;
                                messageID = 0;
                                messageIDMes = genParam.command1;
                                AjouteDebug("must send after " + messageIDMes);
                                PostMessage(this.Handle, COMAIN,
                                               (IntPtr)2, (IntPtr)0);
                            }
                            else
                            {
                                StateLabel.Text = "case 9 error: gp null!";
                                AjouteDebug("case 9 error: gp null!");
                            }
                        }
                        catch (System.Exception excp)
                        {
                            StateLabel.Text = "case 20 error: " + excp.Message.ToString();
                            AjouteDebug("case 20 error:" + excp.Message.ToString());
                        }
                        break;
                    // Sends code 26 with LParam. A non-empty reply is parsed as an integer, with 0
                    // used when parsing fails. The value is posted to myHwnd as COMAIN command 17,
                    // and then chercheRights runs.
                    case 10:
                        AjouteDebug("case 10 envoie generic(16," + myNumID.ToString() + ",26," + m.LParam.ToString() + ")");
                        if (connected == 1)
                        {
                            lock (oservice)
                            {
                                try
                                {
                                    QuasaBex.BraraLinWS.BraraLinResponse res1 = oservice.genericMethod(26, myNumID, (int)m.LParam, "", "");
                                    if (res1.res != "")
                                    {
                                        try
                                        {
                                            int rbo = 0;
                                            try
                                            {
                                                rbo = int.Parse(res1.res);
                                            }
                                            catch { }

                                            AjouteDebug("case 10 received: " + rbo.ToString());
                                            PostMessage(myHwnd, COMAIN,
                                                (IntPtr)17, (IntPtr)rbo);
                                            chercheRights();
                                        }
                                        catch { }
                                    }
                                }
                                catch (System.Exception excp)
                                {
                                    AjouteDebug("send command error:" + excp.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("ERROR: service not connected. Cannot send " + messageIDMes);
                        }
                        break;
                    case 11:
                        AjouteDebug("case 11 envoie generic(16," + myNumID.ToString() + ",27)");
                        chercheRights();
                        break;
                    case 16:
                        AjouteDebug("startWebSocketServer received");
                        startWebsocketServer();
                        break;
                    case 17:
                        AjouteDebug("stopWebSocketServer received");
                        stopWebsocketServer();
                        break;
                    case 18:
                        AjouteDebug("send mail command received");
                        mySendMail();
                        break;
                    case 19:
                        gereMapBox();
                        break;
                    // The com value from sendMessage0.xml packs two numbers: delaiAtt = com / 256,
                    // raised to at least 30, and the subcommand = com % 256. Example: 2562 gives
                    // delay 10, raised to 30, and subcommand 2. An acknowledgement (1138, wParam
                    // 20) goes to myHwnd before the subcommand runs.
                    case 20:
                        try
                        {
                            GeneralParams genParam = new GeneralParams();
                            genParam = genParam.load("sendMessage0.xml");
                            if (genParam != null)
                            {
                                int ge;
                                ge = genParam.com;
                                delaiAtt = ge / 256;
                                if (delaiAtt < 30) delaiAtt = 30;
                                ge = ge % 256;
                                PostMessage(myHwnd, 1138,
                                               (IntPtr)20, (IntPtr)0);
                                switch (ge)
                                {
                                    // A null command becomes "not ok" and an empty one becomes
                                    // "not ok1". fl makes sendStateEtTraiteCommande run after
                                    // base.WndProc.
                                    case 1: // communication
                                        myEtat = genParam.command1;
                                        if (myEtat == null)
                                            myEtat = "not ok";
                                        if (myEtat == "")
                                            myEtat = "not ok1";
                                        fl = 1;
                                        break;
                                    // command1 must be "<target id>!<rest>". Example: with myNumID
                                    // 12, "5!60!x" gives messageID 5 and messageIDMes "12!60!x".
                                    // Case 2 then sends it with the certificate text appended.
                                    case 2:
                                        myEtat1 = genParam.command1;
                                        int si = myEtat1.IndexOf('!');
                                        if (si == -1 || si == 0)
                                            break;
                                        string sno = myEtat1.Substring(0, si);
                                        myEtat1 = myEtat1.Substring(si + 1);
                                        int numid = int.Parse(sno);
                                        messageID = numid;
                                        messageIDMes = myNumID.ToString() + "!" + myEtat1;
                                        PostMessage(this.Handle, COMAIN,
                                                       (IntPtr)2, (IntPtr)0);
                                        break;
                                    // Subcommands 6 to 9 store the raw text in myEtat1 and post
                                    // command 4 with LParam 1 to 4. Subcommand 6 maps to 1 and 9
                                    // maps to 4, which picks the transfer path in case 4.
                                    case 6:
                                        myEtat1 = genParam.command1;
                                        PostMessage(this.Handle, COMAIN,
                                                       (IntPtr)4, (IntPtr)1);
                                        break;
                                    case 7:
                                        myEtat1 = genParam.command1;
                                        PostMessage(this.Handle, COMAIN,
                                                       (IntPtr)4, (IntPtr)2);
                                        break;
                                    case 8:
                                        myEtat1 = genParam.command1;
                                        PostMessage(this.Handle, COMAIN,
                                                       (IntPtr)4, (IntPtr)3);
                                        break;
                                    case 9:
                                        myEtat1 = genParam.command1;
                                        PostMessage(this.Handle, COMAIN,
                                                       (IntPtr)4, (IntPtr)4);
                                        break;
                                    // Subcommands 10 to 14 give slots 1 to 5, stored at index slot
                                    // − 1 of myEtatMulti. For example, 12 gives slot 3 and index
                                    // 2. maxModeMultiPlayer keeps the highest slot seen. Unlike
                                    // subcommand 1, fl is not set here.
                                    case 10:
                                        modeMultiPlayer = ge - 9;
                                        if (modeMultiPlayer > 6) break;
                                        if (maxModeMultiPlayer < modeMultiPlayer)
                                            maxModeMultiPlayer = modeMultiPlayer;
                                        myEtatMulti[modeMultiPlayer - 1] = genParam.command1;
                                        if (myEtatMulti[modeMultiPlayer - 1] == null)
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok";
                                        if (myEtatMulti[modeMultiPlayer - 1] == "")
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok1";
                                        break;
                                    case 11:
                                        modeMultiPlayer = ge - 9;
                                        if (modeMultiPlayer > 6) break;
                                        if (maxModeMultiPlayer < modeMultiPlayer)
                                            maxModeMultiPlayer = modeMultiPlayer;
                                        myEtatMulti[modeMultiPlayer - 1] = genParam.command1;
                                        if (myEtatMulti[modeMultiPlayer - 1] == null)
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok";
                                        if (myEtatMulti[modeMultiPlayer - 1] == "")
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok1";
                                        break;
                                    case 12:
                                        modeMultiPlayer = ge - 9;
                                        if (modeMultiPlayer > 6) break;
                                        if (maxModeMultiPlayer < modeMultiPlayer)
                                            maxModeMultiPlayer = modeMultiPlayer;
                                        myEtatMulti[modeMultiPlayer - 1] = genParam.command1;
                                        if (myEtatMulti[modeMultiPlayer - 1] == null)
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok";
                                        if (myEtatMulti[modeMultiPlayer - 1] == "")
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok1";
                                        break;
                                    case 13:
                                        modeMultiPlayer = ge - 9;
                                        if (modeMultiPlayer > 6) break;
                                        if (maxModeMultiPlayer < modeMultiPlayer)
                                            maxModeMultiPlayer = modeMultiPlayer;
                                        myEtatMulti[modeMultiPlayer - 1] = genParam.command1;
                                        if (myEtatMulti[modeMultiPlayer - 1] == null)
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok";
                                        if (myEtatMulti[modeMultiPlayer - 1] == "")
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok1";
                                        break;
                                    case 14:
                                        modeMultiPlayer = ge - 9;
                                        if (modeMultiPlayer > 6) break;
                                        if (maxModeMultiPlayer < modeMultiPlayer)
                                            maxModeMultiPlayer = modeMultiPlayer;
                                        myEtatMulti[modeMultiPlayer - 1] = genParam.command1;
                                        if (myEtatMulti[modeMultiPlayer - 1] == null)
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok";
                                        if (myEtatMulti[modeMultiPlayer - 1] == "")
                                            myEtatMulti[modeMultiPlayer - 1] = "not ok1";
                                        break;
                                    default:
                                        break;
                                }

                            }
                            else
                            {
                                StateLabel.Text = "case 20 error: gp null!";
                                AjouteDebug("case 20 error: gp null!");
                            }
                        }
                        catch (System.Exception excp)
                        {
                            StateLabel.Text = "case 20 error: " + excp.Message.ToString();
                            AjouteDebug("case 20 error:" + excp.Message.ToString());
                        }
                        break;
                    // The command1 text from sendStats.xml is sent with code 21, prefixed by the
                    // current time. The "/" in the format prints the current culture's date
                    // separator.
                    case 21:
                        try
                        {
                            GeneralParams genParam = new GeneralParams();
                            genParam = genParam.load("sendStats.xml");
                            if (genParam != null)
                            {
                                DateTime rightNow = DateTime.Now;
                                string cmd1 = rightNow.ToString("yyyy/MM/dd HH:mm:ss") + "," + genParam.command1;
                                StateLabel.Text = "sendStats " + genParam.command1;
                                oservice.genericMethod(21, myNumID, 0, cmd1, "");
                            }
                            else
                            {
                                AjouteDebug("cannot load sendStats.xml!!");
                            }
                        }
                        catch (System.Exception excp)
                        {
                            StateLabel.Text = "case 21 error: " + excp.Message.ToString();
                            AjouteDebug("case 21 error:" + excp.Message.ToString());
                        }
                        break;
                    // Brings the form back from the tray: it is shown, restored to normal size,
                    // and the tray icon is hidden.
                    case 22:
                        AjouteDebug("Message showWindow received");
                        Show();
                        this.WindowState = FormWindowState.Normal;
                        notifyIcon1.Visible = false;
                        break;
                    case 23:
                        AjouteDebug("hwndMasterReceive handle received");
                        hwndMasterReceive = (IntPtr)m.LParam;
                        break;
                    case 24:
                        finDownload();
                        break;
                    // Case 25 must arrive before case 26, because 26 reads the masterDBId stored
                    // here.
                    case 25:
                        masterDBId = (int)m.LParam;
                        break;
                    case 26:
                        int longu = (int)m.LParam;
                        AjouteDebug("masterDBId=" + masterDBId.ToString() + " countId = " + longu.ToString() + " received");
                        ajouteAlisteMasterDBs(masterDBId, longu);
                        break;

                }
            }
            // Runs for every message, handled or not, before the deferred state send.
            base.WndProc(ref m);
            if (fl == 1)
            {
                sendStateEtTraiteCommande();
            }
            
        }
    }
}
