/*
 * Runs a helper controller process and relays the event files it drops into a local folder to a
 * web service, and also holds general helpers for media synchronization, rights exchange, XML
 * serialization and BZip2 packing. startTVTCleode reads the building id, resolves its
 * configuration from the service, launches the controller when sensors are configured and arms
 * timer7. Each tick then runs cleodeScanneFiles, which passes every file through cleodeTraiteFile
 * and sauveCleodeFile and ends with envoieCleodeFile. Shared state is cleodeSauv (the
 * latest-per-key event table, mirrored in Events.xml), cleodeString and cleodeFiles (rebuilt on
 * every scan), and oservice, which is locked around most service calls. Payloads sent through
 * genericMethod1 are packed by zipString as a 4-byte length followed by BZip2 data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.BZip2;
using System.Diagnostics;
using System.Xml;
using TVTScheduler.sources;
using System.Xml.Serialization;
using System.Globalization;

namespace BraraZo
{
    public partial class MessageHandler : NativeWindow
    {
        #region cleode
        /// <summary>
        /// Waits up to delai seconds for the controller's answer file and returns its whole text as
        /// soon as the file appears. It returns an empty string on timeout or on any exception. The
        /// file is not deleted here, so a file left over from an earlier exchange is returned at
        /// once.
        /// </summary>
        public String waitAnswerCleode(int delai)
        {
            try
            {
                String answerFile = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\answer.txt";
                // Turns seconds into 100 ms polls: delai 10 gives 100 polls, about 10 s plus the
                // time spent in DoEvents.
                delai *= 10;
                for (int i = 0; i < delai; i++)
                {
                    if (File.Exists(answerFile))
                    {
                        StreamReader reader = new StreamReader(answerFile);
                        String answer = reader.ReadToEnd();
                        reader.Close();
                        reader.Dispose();
                        return answer;
                    }
                    Thread.Sleep(100);
                    // Processes pending window messages on each poll, so handlers can run while
                    // this method waits.
                    Application.DoEvents();
                }
            }
            catch (Exception e)
            {
                AjouteDebug("waitAnswerCleode exception=" + e.Message);
            }
            return "";
        }
        /// <summary>
        /// Records one event line of the form "bat,dd/MM/yyyy HH:mm:ss,numCom,numParam,text" as
        /// built by cleodeTraiteFile. A bat, com or param that is not a number falls back to 0.
        /// Only commands 2 and 3 are written to Events.xml; the others are only logged.
        /// </summary>
        public void sauveCleodeFile(String name)
        {
            try
            {
				AjouteDebugCleode(name);
				// The split is on commas only, so a text part that itself holds a comma makes the
				// count differ from 5 and the line is ignored after the debug log.
				List<String> list = name.Split(',').ToList();
                if (list.Count == 5)
                {
                    int batId = 0;
                    try
                    {
                        batId = Int32.Parse(list[0]);
                    }
                    catch { }
                    // 05/12/2022 ,15:54:14,0,0,U
                    CultureInfo provider = new CultureInfo("fr-FR");
                    // ParseExact accepts only this exact layout; a mismatch throws into the outer
                    // catch, so the line is dropped with only the exception logged.
                    DateTime ladate = DateTime.ParseExact(list[1], "dd/MM/yyyy HH:mm:ss", provider);
                    int numCom = 0;
                    try
                    {
                        numCom = Int32.Parse(list[2]);
                    }
                    catch { }
                    int numParam = 0;
                    try
                    {
                        numParam = Int32.Parse(list[3]);
                    }
                    catch { }
                    String lastCommand = list[4];
                    AjouteDebug("sauveCleodeFile batID=" + batId.ToString() + " date=" + ladate.ToString("yyyy-MM-dd HH:mm:ss", provider) + " com=" + numCom.ToString() + " numParam=" + numParam.ToString() + " string=" + lastCommand);
                    if (numCom == 2 || numCom == 3)
                    {
                        String eventsFile = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\Events.xml";
                        // The table is loaded from disk lazily once and kept in cleodeSauv afterwards.
                        // If loading fails, it starts empty and overwrites the file on the next
                        // write.
                        if (cleodeSauv == null)
                        {
                            cleodeSauv = new TVTCleodeSauv();
                            cleodeSauv = cleodeSauv.load(eventsFile);
                            if (cleodeSauv == null)
                            {
                                cleodeSauv = new TVTCleodeSauv();
                            }
                        }
                        // The table instance is locked while it is searched, changed and written
                        // back, so two saves cannot interleave their list edits or file writes.
                        lock (cleodeSauv)
                        {
                            bool flAdd = true;
                            if (cleodeSauv.Elts.Count > 0)
                            {
                                // The loop does not stop at the first match, so every entry with
                                // the same key receives the new line.
                                for (int i = 0; i < cleodeSauv.Elts.Count; i++)
                                {
                                    // Entries are keyed by (numCom, numParam). A repeat replaces
                                    // the stored line, so the file keeps only the latest record
                                    // per key.
                                    if (cleodeSauv.Elts[i].numCom == numCom && cleodeSauv.Elts[i].numParam == numParam.ToString())
                                    {
                                        flAdd = false;
                                        // The whole incoming line, including bat and timestamp, is
                                        // stored, not only the text field.
                                        cleodeSauv.Elts[i].com = name;
                                    }
                                }
                            }
                            if (flAdd)
                            {
                                TVTCleodeSauvElt e = new TVTCleodeSauvElt();
                                e.numCom = numCom;
                                // numParam is kept as a string, which is why the match above
                                // compares against numParam.ToString().
                                e.numParam = numParam.ToString();
                                e.com = name;
                                cleodeSauv.Elts.Add(e);
                            }
                            // The file is rewritten on every saved event, whether an entry was
                            // replaced or added.
                            cleodeSauv.write(eventsFile);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("sauveCleodeFile exception=" + e.Message);
            }
        }
		/// <summary>
		/// Uploads the whole event table through service call 35, at most once every 60 seconds.
		/// Nothing happens when Events.xml does not exist. The sentinel DateTime checked below
		/// means nothing has been sent since start, so the first call after start sends at once.
		/// </summary>
		public void envoieCleodeFile()
		{
            try
            {
                String eventsFile = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\Events.xml";
                if (File.Exists(eventsFile))
                {
                    bool flEnvoie = false;
                    // Example: after an upload at time T, a call at T+30 s gives TotalSeconds 30
                    // and skips; a call at T+61 s sends.
                    if (lastSavedCleodeSauv != new DateTime(1900, 1, 1))
                    {
                        TimeSpan ts = DateTime.Now.Subtract(lastSavedCleodeSauv);
                        if (ts.TotalSeconds > 60)
                        {
							flEnvoie = true;
						}
                    }
                    else
                    {
						flEnvoie = true;
					}
					if (flEnvoie)
					{
						// The table may not be loaded yet if no command 2 or 3 arrived since
						// start, so it is read from disk here so the upload matches the file.
						if (cleodeSauv == null)
						{
							cleodeSauv = new TVTCleodeSauv();
							cleodeSauv = cleodeSauv.load(eventsFile);
							if (cleodeSauv == null)
							{
								cleodeSauv = new TVTCleodeSauv();
							}
						}
						lock (oservice)
						{
							TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 tv = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
							initTVToolsResponseByte1(ref tv);
							// The table is serialized to XML, packed by zipString, and sent tagged
							// with this client's id in v1.
							String xml = this.SerializeObject(cleodeSauv);
							tv.res = zipString(xml);
							tv.v1 = myNumID;
							TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 result = oservice.genericMethod1(35, tv);
							if (result.error != null)
							{
								AjouteDebug("envoieCleodeFile service error:" + result.error);
							}
						}
						// The time is stamped even when the service returned an error, so a retry
						// waits another 60 s; an exception inside the lock skips this line, so the
						// next scan tries again.
						lastSavedCleodeSauv = DateTime.Now;
					}
                }
            }
            catch (Exception e)
            {
                AjouteDebug("envoieCleodeFile exception=" + e.Message);
            }
        }
        /// <summary>
        /// Reads one event file and turns it into a line "bat,last write time,content". The line
        /// goes both to sauveCleodeFile and onto cleodeString, where lines are joined with '!'.
        /// Example: bat 8 and content "2,1,U" give "8,&lt;time&gt;,2,1,U"; a second file adds
        /// "!8,&lt;time&gt;,..." after it.
        /// </summary>
        public void cleodeTraiteFile(String name)
        {
            AjouteDebug("cleodeTraiteFile: " + name);
            try
            {
                // 8,05/12/2022 15:54:14,0,0
                CultureInfo provider = new CultureInfo("fr-FR");
                FileInfo fc = new FileInfo(name);
                // The file's last write time is used rather than the current time, so the
                // timestamp reflects when the controller wrote the event.
                String s1 = cleodeBat.ToString() + ',' + fc.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", provider);
                StreamReader reader = new StreamReader(name);
                String info = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
                // The content is appended as read, so a trailing line break in the file becomes
                // part of the last field.
                sauveCleodeFile(s1 + ',' + info);
                if (cleodeString == "")
                {
                    cleodeString = s1 + ',' + info;
                }
                else
                {
                    cleodeString = cleodeString + '!' + s1 + ',' + info;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("cleodeTraiteFile exception=" + e.Message);
            }
        }
        /// <summary>
        /// Runs only when connected is 1 and myNumID is non-zero. It rebuilds cleodeString and
        /// cleodeFiles from the files folder and sends the joined string through service call 34.
        /// The files are deleted only after the service accepts it; on a service error or an
        /// exception they stay and are read and sent again on the next tick, and saving them again
        /// only replaces their table entries.
        /// </summary>
        public void cleodeScanneFiles()
        {
            try
            {
                if (connected == 1 && myNumID != 0)
                {
                    cleodeString = "";
                    cleodeFiles = new List<string>();
                    // GetFiles throws if the folder is missing; the outer catch logs it.
                    // startTVTCleode creates this folder before arming the timer.
                    String[] files = Directory.GetFiles(tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\files");
                    foreach (String name in files)
                    {
                        cleodeFiles.Add(name);
                        cleodeTraiteFile(name);
                    }
                    if (cleodeString != "")
                    {
                        // 8,05/12/2022 15:54:14,0,0
							AjouteDebug("cleodeString final=" + cleodeString);
							// The lock on oservice keeps this call from overlapping the other
							// service calls that lock the same object.
							lock (oservice)
							{
								TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 tv = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
								initTVToolsResponseByte1(ref tv);
								tv.res = zipString(cleodeString);
								tv.v1 = myNumID;
								TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 result = oservice.genericMethod1(34, tv);
								if (result.error != null)
								{
									AjouteDebug("cleodeScanneFiles service error:" + result.error);
								}
								else
								{
									AjouteDebug("cleodeScanneFiles string sent to server");
									if (cleodeFiles.Count > 0)
									{
										for (int i2 = 0; i2 < cleodeFiles.Count; i2++)
										{
											try
											{
												// A file that cannot be deleted is skipped silently
												// and will be sent again on the next scan.
												File.Delete(cleodeFiles[i2]);
											}
											catch { }
										}
									}
								}
							}
					}
					// Called on every scan even when no file was found; its own 60-second check
					// decides whether anything is uploaded.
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
        /// Stops the timer first so no scan runs during shutdown, then asks a running controller to
        /// stop with the "2,0,0" message. With flWait it waits up to 10 s for the answer, then 4 s
        /// more, and kills the process if it is still alive. Without flWait the handle is released
        /// and the process is left running. uBeeStarted is cleared in all cases, even after an
        /// exception.
        /// </summary>
        public void stopTVTCleode(bool flWait)
        {
            try
            {
                if (timer7 != null)
                {
                    // A System.Threading timer given -1, -1 (Timeout.Infinite) stops firing until
                    // it is changed again.
                    timer7.Change(-1, -1);
                }
                if (myProcessCleode != null)
                {
                    if (!(myProcessCleode.HasExited))
                    {
                        AjouteDebug("stopTVTCleode must stop");
                        writeMessageCleode("2,0,0");
                        if (flWait)
                        {
                            waitAnswerCleode(10);
                            Thread.Sleep(4000);
                            Application.DoEvents();
                            if (!(myProcessCleode.HasExited))
                            {
                                myProcessCleode.Kill();
                            }
                        }
                    }
                    // Close and Dispose only release the process handle; they do not end the
                    // process.
                    myProcessCleode.Close();
                    myProcessCleode.Dispose();
                    myProcessCleode = null;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("stopTVTCleode exception=" + e.Message);
            }
            uBeeStarted = false;
            AjouteDebug("stopTVTCleode stopped");
        }
        /// <summary>
        /// Prepares and starts the domotic side and returns a status string "99,code,text". The
        /// building id comes from a text file and its configuration from service call 41; only the
        /// matching building is kept, IPX800 entries are normalized, the working folders are
        /// created, and the controller is launched when either zigbee sensor field is non-zero.
        /// Except when an exception occurs, the status is reported through envoieMessageEtatCleode
        /// and timer7 is armed, failure codes included. An exception, for example a non-numeric id
        /// file, returns the exception text and leaves the timer stopped.
        /// </summary>
        public string startTVTCleode()
        {
            domBat = null;
            uBeeStarted = false;
            specialModeIPX = false;
            String commandRes = "";
            AjouteDebug("starting domoticServer");
            try
            {
                StreamReader reader = new StreamReader(tvtoolsPath + "\\prive\\mustStartCleodeFromTVToolsWSClient.txt", System.Text.Encoding.Default);
                String info = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
                cleodeBat = Int32.Parse(info);
                if (cleodeBat == 0)
                {
                    commandRes = "99,4,cleodeBat is null!!!";
                    AjouteDebug(commandRes);
                }
                else
                {
                    TVToolsWSClient.TVToolsWS.TVToolsResponse result = oservice.genericMethod(41, 0, 0, "", ""); 
                    // 41 = get DomoticServerExchange
                    if (result.res != "" && result.res != null)
                    {
                        AjouteDebug("domoticServerExchange file downloaded");
                        domoticServerExchange dom = new domoticServerExchange();
                        dom = (domoticServerExchange)this.DeserializeObjectString(result.res, dom);
                        if (dom != null && dom.domBats != null && dom.domBats.Count > 0)
                        {
                            AjouteDebug("domoticServerExchange dom.domBats.Count=" + dom.domBats.Count.ToString());
                            // The walk is backwards so RemoveAt does not shift an entry that has
                            // not been checked yet.
                            for (int i = dom.domBats.Count - 1; i >= 0; i--)
                            {
                                if (dom.domBats[i].batId != cleodeBat) dom.domBats.RemoveAt(i);
                            }
                            // Exactly one entry must remain; zero or several entries for the same
                            // id leave domBat null and lead to code 5.
                            if (dom.domBats != null && dom.domBats.Count == 1 && dom.domBats[0].batId == cleodeBat)
                            {
                                AjouteDebug("domoticServerExchange found!");
                                domBat = dom.domBats[0];
                            }
                        }
                    }
                    if (domBat == null)
                    {
                        commandRes = "99,5,domoticServerExchangeBat not found!!";
                        AjouteDebug(commandRes);
                    }
                    else
                    {
                        if (domBat.ipx800s != null && domBat.ipx800s.Count > 0)
                        {
                            AjouteDebug("IPX800 count=" + domBat.ipx800s.Count.ToString());
                            for (int i = 0; i < domBat.ipx800s.Count; i++)
                            {
                                domBat.ipx800s[i].metArgument();
                                domBat.ipx800s[i].state = 0;
                                // A port of 0 is taken as 80.
                                if (domBat.ipx800s[i].IPXPort == 0) domBat.ipx800s[i].IPXPort = 80;
                                // Any single entry with both URL and API key switches on special
                                // mode and sets myDelay to 2; entries missing either only get
                                // their state reset.
                                if (domBat.ipx800s[i].IPXUrl != "" && domBat.ipx800s[i].IPXApiKey != "")
                                {
                                    myDelay = 2;
                                    specialModeIPX = true;
                                }
                            }
                            if(!specialModeIPX)
                            {
                                AjouteDebug("no valid IPX800");
                            }
                        }
                        else
                        {
                            AjouteDebug("no IPX800");
                        }
                        String StartPath1 = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\files";
                        TVTCreateDirectory(StartPath1);
                        StartPath1 = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\states";
                        TVTCreateDirectory(StartPath1);
                        StartPath1 = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\ubeeState.txt";
                        try
                        {
                            // The old state file is removed so the poll below cannot read a result
                            // from a previous run.
                            File.Delete(StartPath1);
                        }
                        catch { }
                        StartPath1 = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode";
                        AjouteDebug("domoticServer bat=" + cleodeBat.ToString() + " dir=" + StartPath1 + " zigbeeCapteur=" + domBat.zigbeeCapteur.ToString() + "  zigbeeCapteurLum=" + domBat.zigbeeCapteurLum.ToString());
                        if (domBat.zigbeeCapteur != 0 || domBat.zigbeeCapteurLum != 0)
                        {
                            ProcessStartInfo psi = new ProcessStartInfo();
                            psi.FileName = "TVTUbeeController.exe";
                            psi.WorkingDirectory = StartPath1;
                            myProcessCleode = System.Diagnostics.Process.Start(psi);
                            // The process gets 1 s to settle. If Start returned null or it has
                            // already exited, one more start is made after another second; the
                            // result of that second start is not checked, and the state poll
                            // decides the outcome.
                            Thread.Sleep(1000);
                            if (myProcessCleode != null && !(myProcessCleode.HasExited))
                            {
                                myProcessCleode.PriorityClass = ProcessPriorityClass.Idle;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(1000);
                                if (myProcessCleode != null) myProcessCleode.Dispose();
                                myProcessCleode = System.Diagnostics.Process.Start(psi);
                                AjouteDebug("try to start a second time TVTUbeeController");
                            }
                            StartPath1 = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\ubeeState.txt";
                            int i = 0;
                            // Polls every 200 ms, 50 times, for about 10 s in total. A file
                            // containing 0 means the device was not found; any other number means
                            // it started. A file still being written, not a number yet, is read
                            // again at the next poll.
                            for (i = 0; i < 50; i++)
                            {
                                Thread.Sleep(200);
                                if (File.Exists(StartPath1))
                                {
                                    StreamReader reader1 = new StreamReader(StartPath1, System.Text.Encoding.Default);
                                    info = reader1.ReadToEnd();
                                    reader1.Close();
                                    reader1.Dispose();
                                    AjouteDebug("ubeeState exist! state=" + info);
                                    int etatUbee;
                                    if (!Int32.TryParse(info, out etatUbee))
                                    {
                                        continue;
                                    }
                                    if (etatUbee == 0)
                                    {
                                        commandRes = "99,0,cannot find Ubee !!!";
                                        break;
                                    }
                                    else
                                    {
                                        commandRes = "99,1,domotic server started";
                                        uBeeStarted = true;
                                        break;
                                    }
                                }
                            }
                            // A break leaves i below 50, so only a loop that ran all 50 polls gets
                            // here, including one where the file existed but never held a number.
                            if (i >= 50)
                            {
                                commandRes = "99,2,cannot start TVTUbeeController !!!";
                                AjouteDebug(commandRes);
                            }
                        }
                        else
                        {
                            commandRes = "99,3,domotic server started without zigbee";
                        }
                    }
                }
                // Reached on every path that did not throw, so the server also receives the
                // failure codes 0, 2, 4 and 5.
                envoieMessageEtatCleode(commandRes);
                timer7.Change(1000, 1000);
            }
            catch (Exception e)
            {
                commandRes = "starting domoticServer Exception:" + e.Message;
                AjouteDebug(commandRes);
            }
            return commandRes;
        }
        /// <summary>
        /// Sends "bat,current time,reason" in the same line format as the event files, through the
        /// same service call 34 used for scanned events. Errors are only logged; the caller gets no
        /// result.
        /// </summary>
        private void envoieMessageEtatCleode(String reason)
        {
            try
            {
                CultureInfo provider = new CultureInfo("fr-FR");
                String s1 = cleodeBat.ToString() + ',' + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", provider) + ',' + reason;
                TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 tv = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                initTVToolsResponseByte1(ref tv);
                tv.res = zipString(s1);
                tv.v1 = myNumID;
                TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 result = oservice.genericMethod1(34, tv);
                if (result.error != null)
                {
                    AjouteDebug("envoieMessageEtatCleode service error:" + result.error);
                }
                else
                {
                    AjouteDebug("envoieMessageEtatCleode string sent to server: "+reason);
                }
            }
            catch (Exception e)
            {
                // The parameter is overwritten only to build the log text; the caller's string is
                // unchanged.
                reason = "envoieMessageEtatCleode Exception:" + e.Message;
                AjouteDebug(reason);
            }
        }
        /// <summary>
        /// The timer is stopped during the work so a slow scan or capture pass cannot overlap the
        /// next tick, then re-armed to fire 1 s later and every second. When modeTVTCapture is set,
        /// traiteTVTCapture runs instead of the file scan.
        /// </summary>
        private void timer7_Tick(object sender)
        {
            if (timer7 != null)
            {
                timer7.Change(-1, -1);
            }
            if(modeTVTCapture)
            {
                traiteTVTCapture();
            }
            else
            {
                cleodeScanneFiles();
            }
            timer7.Change(1000, 1000);
        }
        #endregion
        #region Fonctions diverses
        /// <summary>
        /// Recursively lists files under sDir into sb, one line per file as "last write
        /// time,c:\tvtools\relative path", where the path is taken relative to Racine. Example:
        /// Racine "D:\m" and file "D:\m\videos\a\b.mp4" give "...,c:\tvtools\videos\a\b.mp4". An
        /// exception is logged and ends the listing of that directory only; the parent carries on
        /// with its other entries.
        /// </summary>
        private void DirSearch(String Racine, String sDir, ref StringBuilder sb)
        {
            try
            {
                foreach (String d in Directory.GetDirectories(sDir))
                {
                    int todo = 1;
                    // Takes the last path segment so the filters below test the folder name, not
                    // the full path.
                    String dd = d.Substring(d.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }) + 1);
                    // Prefix tests also skip any folder whose name only begins with these words,
                    // such as "template".
                    if (dd.StartsWith("pattern", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (dd.StartsWith("prive", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (dd.StartsWith("trans", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (dd.StartsWith("logfiles", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (dd.StartsWith("pullmode", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (dd.StartsWith("temp", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (dd.Equals("temp", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (dd.Equals("IDs", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (dd.Equals("RECYCLER", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (todo == 1)
                    {
                        DirSearch(Racine, d, ref sb);
                    }
                }
                foreach (String f in Directory.GetFiles(sDir))
                {
                    int todo = 1;
                    String ff = f.Substring(f.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }) + 1);
                    // This test runs on the full path, so a folder name containing "_temp." also
                    // excludes the file.
                    if (f.Contains("_temp.")) todo = 0;
                    if (ff.Equals("thumbs.db", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ff.Equals(".DS_Store", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ff.Equals(".index", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    String ext = Path.GetExtension(f);
                    // A prefix test, so any extension beginning with ".cos" is skipped.
                    if (ext.StartsWith(".cos", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".idx", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".srt", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".cdg", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".sub", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".utf", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".ass", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".ssa", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".aqt", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".jss", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".psb", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".rt", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".smi", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".smil", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".usf", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".dks", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".pjs", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".mpl2", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (ext.Equals(".mks", StringComparison.InvariantCultureIgnoreCase)) todo = 0;
                    if (todo == 1)
                    {
                        FileInfo fi = new FileInfo(f);
                        // The time is formatted with the current culture, so the text format
                        // depends on the machine settings.
                        sb.AppendLine(fi.LastWriteTime.ToString() + ",c:\\tvtools\\" + f.Substring(Racine.Length + 1).Replace(Path.DirectorySeparatorChar, '\\'));
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug(e.Message);
            }
        }
        /// <summary>
        /// Sends the listing of a folder under videos to the server numServeur. An empty source
        /// falls back to dirToSynchronize, and a null or empty result stops here. The reply has the
        /// form "id!68!6!progress¤listing", where progress is the current download's percentage and
        /// file name when a download exists.
        /// </summary>
        public void getDirectoryList(String numServeur, String source)
        {
            if (source == "")
            {
                source = dirToSynchronize;
            }
            AjouteDebug("getDirectoryList: " + source);
            if (source == null || source == "") return;
            try
            {
                string Racine = mediasPath + "\\videos\\" + source;
                // The trailing backslash lets the videos folder itself pass the prefix test; a
                // source such as "..\x" resolves outside and is refused.
                if (!isInVideosFolder(Racine + "\\"))
                {
                    AjouteDebug("getDirectoryList directory outside videos folder: " + source);
                    return;
                }
                // 10 million characters is only the starting capacity; the builder grows if the
                // listing is larger.
                StringBuilder myLine = new StringBuilder(1024 * 1024 * 10);
                DirSearch(mediasPath, Racine, ref myLine);
                String message2 = "";
                if (syncDownload != null)
                {
                    lock (syncDownload)
                    {
                        message2 = syncDownload.getPC().ToString();
                        message2 = message2 + ',' + syncDownload.filename;
                    }
                }
                String s = myNumID.ToString() + '!' + 68.ToString() + '!' + 6.ToString() + '!' + message2 + '¤' + myLine.ToString();
                // A server id that is not a number throws here and is logged, and nothing is sent.
                Int32 idServeur = Int32.Parse(numServeur);
                AjouteDebug("gereDownloadMedias message de retour:" + s);
                oservice.sendCommand1(idServeur, s, myNumID);
            }
            catch (Exception e)
            {
                AjouteDebug("getDirectoryList error:" + e.Message.ToString());
            }
            AjouteDebug("getDirectoryList fin");
        }
        /// <summary>
        /// Sends a text status report: the folder being synchronized, the current download, then
        /// one line per entry of dml. The message has the same shape as getDirectoryList with
        /// sub-code 8, and its progress part stays empty.
        /// </summary>
        public void getDirectoryListLog(String numServeur)
        {
            AjouteDebug("getDirectoryListLog");
            try
            {
                String t1 = "";
                if (dirToSynchronize != "")
                {
                    t1 = "synchronize directory:" + dirToSynchronize + "\r\n";
                }
                else
                {
                    t1 = "there is no directory to synchronize!";
                }
                String message2 = "";
                if (syncDownload != null)
                {
                    lock (syncDownload)
                    {
                        t1 = t1 + "downloading file:" + syncDownload.filename + " status:" + syncDownload.getEtat() + "\r\n";
                    }
                }
                else
                {
                    t1 = t1 + "there is no downloading file\r\n";
                }
                lock (dml)
                {
                    if (dml.Count > 0)
                    {
                        for (int i = 0; i < dml.Count; i++)
                        {
                            // Status 0, 1 and 2 get a fixed-width label; any other status gets no
                            // label before the file name.
                            if (dml[i].status == 0) t1 = t1 + "   todo";
                            if (dml[i].status == 1) t1 = t1 + "    OK";
                            if (dml[i].status == 2) t1 = t1 + "not OK";
                            t1 = t1 + ' ' + dml[i].filename + " status=" + dml[i].etat + "\r\n";
                        }
                    }
                }
                String s = myNumID.ToString() + '!' + 68.ToString() + '!' + 8.ToString() + '!' + message2 + '¤' + t1;
                Int32 idServeur = Int32.Parse(numServeur);
                AjouteDebug("gereDownloadMedias message de retour:" + s);
                oservice.sendCommand1(idServeur, s, myNumID);
            }
            catch (Exception e)
            {
                AjouteDebug("getDirectoryList error:" + e.Message.ToString());
            }
            AjouteDebug("getDirectoryList fin");
        }
        /// <summary>
        /// Parses a request "status,filename[µdate]¤status,filename..." and sorts each file. A file
        /// that exists locally, with no date or with a last write time equal to the given date, has
        /// its status token added to filesAlreadyDone; any other file is queued for download.
        /// Example: "3,a\b.mp4¤4,c.mp4" with only videos\a\b.mp4 present gives filesAlreadyDone "3"
        /// and queues "videos\c.mp4". Names resolving outside the videos folder are skipped.
        /// </summary>
        public void gereDownloadMedias(String numServeur, String source)
        {
            if (source == null || source == "") return;
            String filesToUpload = "";
            String filesAlreadyDone = "";
            try
            {
                int i = 0;
                int i2 = 0;
                bool flRes = true;
                CultureInfo provider = new CultureInfo("fr-FR");
                while (flRes)
                {
                    String filename = "";
                    i = source.IndexOf(',');
                    // When no comma remains, the method returns at once, so neither the projector
                    // command nor the reply below is produced for this call.
                    if (i == -1) // At end
                    {
                        return;
                    }
                    String status1 = source.Substring(0, i);
                    String datestr = "";
                    source = source.Substring(i + 1);
                    i2 = source.IndexOf('¤');
                    // With no '¤' left this is the last entry, and the loop ends after it.
                    if (i2 == -1)
                    {
                        filename = source;
                        flRes = false;
                    }
                    else
                    {
                        filename = source.Substring(0, i2);
                        source = source.Substring(i2 + 1);
                    }
                    if (filename.Contains('µ'))
                    {
                        i2 = filename.IndexOf('µ');
                        if (i2 != -1)
                        {
                            datestr = filename.Substring(i2 + 1);
                            filename = filename.Substring(0, i2);
                        }
                    }
                    bool fltodo = true;
                    String mediaPath2 = mediasPath + "\\videos\\" + filename;
                    if (!isInVideosFolder(mediaPath2))
                    {
                        AjouteDebug("gereDownloadMedias file outside videos folder: " + filename);
                        continue;
                    }

                    if (File.Exists(mediaPath2))
                    {
                        if (datestr != "")
                        {
                            FileInfo fc2 = new FileInfo(mediaPath2);
                            // The comparison is on text formatted to the second, so the requested
                            // date must use exactly this layout to match.
                            if (fc2.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", provider) == datestr)
                            {
                                fltodo = false;
                                if (filesAlreadyDone == "")
                                {
                                    filesAlreadyDone = status1;
                                }
                                else
                                {
                                    filesAlreadyDone = filesAlreadyDone + ',' + status1;
                                }
                            }
                        }
                        else
                        {
                            fltodo = false;
                            if (filesAlreadyDone == "")
                            {
                                filesAlreadyDone = status1;
                            }
                            else
                            {
                                filesAlreadyDone = filesAlreadyDone + ',' + status1;
                            }
                        }
                    }
                    if (fltodo)
                    {
                        // The length is checked before appending, so the list can pass 64512
                        // characters by one name; later names are dropped, not kept for a later
                        // call.
                        if (filesToUpload.Length < 1024 * 63)
                        {
                            if (filesToUpload == "")
                            {
                                filesToUpload = "videos\\" + filename;
                            }
                            else
                            {
                                filesToUpload = filesToUpload + '¤' + "videos\\" + filename;
                            }
                        }
                    }
                }
                if (filesToUpload != "")
                {
                    GeneralParams projectorParams = new GeneralParams();
                    projectorParams.com = 1;
                    projectorParams.command1 = filesToUpload;
                    string filenameProj = tvtoolsPath + "\\prive\\temp\\TVTProjectorCommand.xml";
                    // The command file is written before the message is posted, so it is already
                    // on disk when the message is handled.
                    projectorParams.write(filenameProj);
                    PostMessage(myHwnd, 1138, (IntPtr)32, new System.IntPtr());
                }
                {
                    // The reply is sent whether or not anything was queued, carrying transfer
                    // progress when chilkatFlag is non-zero and the status tokens of the files
                    // already present.
                    String message2 = "";
                    if (chilkatFlag != 0)
                    {
                        message2 = chilkatPC.ToString();
                        message2 = message2 + ',' + Path.GetFileName(LocalFilePath);
                    }
                    String s = myNumID.ToString() + '!' + 68.ToString() + '!' + 4.ToString() + '!' + message2 + '¤' + filesAlreadyDone;
                    Int32 idServeur = Int32.Parse(numServeur);
                    oservice.sendCommand1(idServeur, s, myNumID);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("gereDownloadMedias error:" + e.Message.ToString());
            }
        }
        /// <summary>
        /// Returns true only if path resolves to a location inside mediasPath\videos. The base is
        /// rebuilt with exactly one trailing separator and GetFullPath resolves "..", so
        /// "D:\m\videos\..\s" becomes "D:\m\s" and fails, and a sibling such as "D:\m\videos2\x"
        /// does not match the prefix. The test ignores case; a path that GetFullPath rejects
        /// returns false.
        /// </summary>
        private bool isInVideosFolder(String path)
        {
            try
            {
                String basePath = Path.GetFullPath(mediasPath + "\\videos\\").TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                String fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        public void afficheMessage(String s)
        {
            String s1 = DateTime.Now.ToString("HH:mm:ss") + ' ' + s;
        }
        /// <summary>
        /// Hands a command and its text to the window by writing sendMessage01.xml before posting
        /// the message. The file name is relative, so it is written in the process's current
        /// directory.
        /// </summary>
        public void SendMessageWithData(int com, String str)
        {
            GeneralParams param = new GeneralParams();
            param.com = com;
            param.command1 = str;
            string filename = "sendMessage01.xml";
            param.write(filename);
            PostMessage(myHwnd, 1138, (IntPtr)21, new System.IntPtr());
        }
        /// <summary>
        /// Under the oservice lock, and only while connected, first sends any pending tokens file
        /// through service call 28 and deletes it once accepted. Then it requests the rights
        /// through call 27, unpacks them with unzipString, writes rights.xml in UTF-8 and posts
        /// COMAIN with code 18 to the window. Any exception is logged and ends the exchange.
        /// </summary>
        public void chercheRights()
        {
            if (connected == 1)
            {
                lock (oservice)
                {
                    try
                    {
                        // send command
                        TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 reponse1 = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                        // envoie tokens pour verif
                        string tokensFile = "TVTProjectorTokens.xml";
                        if (File.Exists(tokensFile))
                        {
                            Tokens tokens = new Tokens();
                            tokens = tokens.load(tokensFile);
                            if (tokens != null)
                            {
                                AjouteDebug("case 11 tokens are present");
                                reponse1 = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                                initTVToolsResponseByte1(ref reponse1);
                                String xml = this.SerializeObject(tokens);
                                reponse1.res = zipString(xml);
                                reponse1.v1 = myNumID;
                                TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 result2 = oservice.genericMethod1(28, reponse1);
                                if (result2.error != null)
                                {
                                    AjouteDebug("case 11a service error:" + result2.error);
                                }
                                else
                                {
                                    AjouteDebug("tokens sent to server");
                                    try
                                    {
                                        // The tokens file is kept when the service reports an
                                        // error, so it is sent again on the next call.
                                        File.Delete(tokensFile);
                                    }
                                    catch { }
                                }
                            }
                        }
                        reponse1 = new TVToolsWSClient.TVToolsWS.TVToolsResponseByte1();
                        initTVToolsResponseByte1(ref reponse1);
                        reponse1.v1 = myNumID;
                        TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 result1 = oservice.genericMethod1(27, reponse1);
                        if (result1.error != null)
                        {
                            AjouteDebug("case 11 service error:" + result1.error);
                        }
                        else
                        {
                            if (result1.res == null)
                            {
                                AjouteDebug("case 11 service error:" + result1.error);
                            }
                            else
                            {
                                AjouteDebug("case 11 before unzip");
                                String FullResString = unzipString(result1.res);
                                // The file is replaced, not appended to, on every successful
                                // request.
                                StreamWriter SW = new StreamWriter("rights.xml", false, System.Text.Encoding.UTF8);
                                SW.Write(FullResString);
                                SW.Close();
                                SW.Dispose();
                                PostMessage(myHwnd, COMAIN, (IntPtr)18, new System.IntPtr());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("send command error:" + e.Message.ToString());
                    }
                }
            }
        }
        // Converting methods
        public byte[] StringToUTF8ByteArray(string pXmlString)
        {
            // Encodes the whole string as UTF-8 bytes; GetBytes adds no byte-order mark.
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        // Converting methods
        // Convert a UTF8 byte array to string
        public String UTF8ByteArrayToString(Byte[] characters)
        {

            UTF8Encoding encoding = new UTF8Encoding();
            // Decodes the whole array as UTF-8; a null array throws.
            String constructedString = encoding.GetString(characters, 0, characters.Length);
            return (constructedString);
        }

        // Generic serializer
        public string SerializeObject(object pObject)
        {
            // Serializes any object to indented UTF-8 XML using its runtime type. An exception,
            // including a null argument, is logged and gives an empty string, which callers then
            // pack and send as is.
            string serializedObject = "";
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());

                System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;

                xs.Serialize(xmlTextWriter, pObject);
                // BaseStream is the memory stream given above; ToArray copies all its bytes
                // regardless of the current position.
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                serializedObject = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                AjouteDebug("ERROR2:" + e.Message.ToString());
            }
            return serializedObject;
        }

        // generic deserializer
        public object DeserializeObjectString(string xml, object pObject)
        {
            // Deserializes xml into the runtime type of pObject. On failure it logs and returns
            // the same blank pObject instead of null, so callers must check its contents, as
            // startTVTCleode does with domBats.
            try
            {
                XmlSerializer DeserializeSignal = new XmlSerializer(pObject.GetType());
                MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(xml));
                return DeserializeSignal.Deserialize(memoryStream);
            }
            catch (Exception e)
            {
                AjouteDebug("ERROR3:" + e.Message.ToString());
                return pObject;
            }
        }
        public void initTVToolsResponseByte1(ref TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 tvtr)
        {
            // Clears every field so a request built with new carries no leftover values; each call
            // site runs it before filling in res and v1.
            tvtr.res = null;
            tvtr.error = null;
            tvtr.s1 = null;
            tvtr.s2 = null;
            tvtr.s3 = null;
            tvtr.s4 = null;
            tvtr.s5 = null;
            tvtr.s6 = null;
            tvtr.s7 = null;
            tvtr.s8 = null;
            tvtr.v1 = 0;
            tvtr.v2 = 0;
            tvtr.v3 = 0;
            tvtr.v4 = 0;
            tvtr.v5 = 0;
            tvtr.v6 = 0;
            tvtr.v7 = 0;
            tvtr.v8 = 0;
        }
        public Byte[] zipString(String sBuffer)
        {
            // Packs a string as a 4-byte little-endian byte count of its UTF-8 form followed by
            // the BZip2-compressed bytes. Example: "abc" gives the header 03 00 00 00 and then the
            // compressed data; an empty string gives a zero header. unzipString reads this layout
            // back.
            MemoryStream mStream = new MemoryStream();
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            byte[] byteBuffer = encoding.GetBytes(sBuffer);
            int iBufferLength = byteBuffer.Length;
            BinaryWriter sw = new BinaryWriter(mStream, System.Text.Encoding.UTF8);
            sw.Write(iBufferLength);
            Stream bzipOStream = new BZip2OutputStream(mStream);
            bzipOStream.Write(byteBuffer, 0, iBufferLength);
            bzipOStream.Flush();
            // Closing the BZip2 stream writes the end of the compressed data; ToArray on a
            // MemoryStream still works after the stream has been closed.
            bzipOStream.Close();
            byteBuffer = mStream.ToArray();
            return byteBuffer;
        }
        public String unzipString(Byte[] compbytes)
        {
            MemoryStream msIn = new MemoryStream(compbytes);
            BinaryReader br = new BinaryReader(msIn, System.Text.Encoding.UTF8);
            // The header gives the original byte count, so the output buffer is allocated at that
            // exact size and the result is decoded from all of it.
            int bufferLen = br.ReadInt32(); //reads out the header
            System.IO.Stream bzipIn = new BZip2InputStream(msIn);
            byte[] tempBytes1 = new byte[bufferLen];
            bzipIn.Read(tempBytes1, 0, tempBytes1.Length);
            bzipIn.Close();
            msIn.Close();
            return System.Text.Encoding.UTF8.GetString(tempBytes1, 0, tempBytes1.Length);
        }
        #endregion     
    }
}
