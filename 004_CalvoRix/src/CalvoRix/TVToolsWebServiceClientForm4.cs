/*
 * Runs the form's periodic exchange with the web service and acts on what comes back. timer2_Tick
 * calls sendStateEtTraiteCommande, which uploads the state string (and, on the newer protocol,
 * zipped XML with busLuxFile entries) and receives a command string, files to write and database
 * ids. traiteCommandeVenantDeEveryWhere splits each command and either forwards it or hands
 * decoded GeneralParams to traiteCommandeMedia, which writes flag files, restarts helper processes
 * or relays the request. Too many send errors switch to timer3, which counts down and then posts a
 * restart message and closes the form. The Cleode methods pass data through command.txt/answer.txt
 * and keep an Events.xml store cached in cleodeSauv.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;
using TVToolsWSClient.TVToolsWS;
using WebSocketSharp;

namespace CalvoRix
{
	public partial class TVToolsWebServiceClientForm4 : Form
	{
		/// <summary>
		/// Downloads fontface.xml only when the server timestamp string differs from the one saved
		/// in LastModifiedFontFace.txt, or when that file is absent. An empty res skips the whole
		/// check. Any exception is only logged.
		/// </summary>
		public void gereLastModifiedFontFace(string res)
		{
			try
			{
				AjouteDebug("gereLastModifiedFontFace res=" + res);
				if (res != "")
				{
					string path = tvtoolsPath + "\\prive\\LastModifiedFontFace.txt";
					bool mustDownload = true;
					if (File.Exists(path))
					{
						StreamReader streamReader = new StreamReader(path);
						string storedDate = streamReader.ReadToEnd();
						streamReader.Close();
						streamReader.Dispose();
						AjouteDebug("gereLastModifiedFontFace compare with " + storedDate);
						// Plain string equality: any difference, not only a newer value, triggers
						// a download.
						if (storedDate == res)
						{
							mustDownload = false;
							AjouteDebug("gereLastModifiedFontFace same date");
						}
					}
					if (mustDownload)
					{
						AjouteDebug("gereLastModifiedFontFace get fontface.xml");
						TVToolsResponseByte1 tVToolsResponseByte = new TVToolsResponseByte1();
						initTVToolsResponseByte1(ref tVToolsResponseByte);
						tVToolsResponseByte.v1 = myNumID;
						TVToolsResponseByte1 reply = oservice.genericMethod1(40, tVToolsResponseByte);
						// Returning before any write keeps the old stored date, so the next call
						// tries the download again.
						if (reply.error != null)
						{
							AjouteDebug("!!!! gereLastModifiedFontFace error=" + reply.error);
							return;
						}
						AjouteDebug("gereLastModifiedFontFace fontface.xml received");
						string data = unzipString(reply.res);
						string fontFacePath = mediasPath + "\\misc\\webaccessFontFiles\\fontface.xml";
						creeTousDirectory(fontFacePath);
						StreamWriter streamWriter = new StreamWriter(fontFacePath, append: false, Encoding.UTF8);
						streamWriter.Write(data);
						streamWriter.Close();
						streamWriter.Dispose();
						// The date is written after the XML, so if the XML write throws, the catch
						// skips this step and the download is retried next time.
						StreamWriter dateWriter = new StreamWriter(path, append: false, Encoding.UTF8);
						dateWriter.Write(res);
						dateWriter.Close();
						dateWriter.Dispose();
						AjouteDebug("gereLastModifiedFontFace procedure done");
					}
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("gereLastModifiedFontFace catch error1:" + ex.Message);
			}
		}

		/// <summary>
		/// Deserializes res into everyWhereFTPParameters and logs and returns if that yields null.
		/// It then runs the font-face check and copies downloadFromMedias. Finally it looks for the
		/// first directory entry whose pcID equals myNumID, stores its dir and requests the list of
		/// files to synchronize; later matches are ignored.
		/// </summary>
		public void gereFTPParameters(string res)
		{
			try
			{
				everyWhereFTPParameters everyWhereFTPParameters = new everyWhereFTPParameters();
				everyWhereFTPParameters = (everyWhereFTPParameters)DeserializeObjectString(res, everyWhereFTPParameters);
				if (everyWhereFTPParameters == null)
				{
					AjouteDebug("cannot serialize from nv\u000CtpParameters.xml! string=" + res);
					return;
				}
				AjouteDebug("gereFTPParameters1");
				gereLastModifiedFontFace(everyWhereFTPParameters.lastModifiedFontFace);
				downloadFromMedias = everyWhereFTPParameters.downloadFromMedias;
				// With no directory entries, dirToSynchronize keeps whatever value it had before.
				if (everyWhereFTPParameters.evWSynchoDirectories == null || everyWhereFTPParameters.evWSynchoDirectories.Count <= 0)
				{
					return;
				}
				AjouteDebug("gereFTPParameters count=" + everyWhereFTPParameters.evWSynchoDirectories.Count);
				for (int i = 0; i < everyWhereFTPParameters.evWSynchoDirectories.Count; i++)
				{
					if (everyWhereFTPParameters.evWSynchoDirectories[i].pcID == myNumID)
					{
						dirToSynchronize = everyWhereFTPParameters.evWSynchoDirectories[i].dir;
						AjouteDebug("gereFTPParameters dirToSynchronize=" + dirToSynchronize);
						demandeListeFichiersASynchroniser();
						break;
					}
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("gereFTPParameters catch error1:" + ex.Message);
			}
		}

		/// <summary>
		/// Returns the index of the nth occurrence of value at or after startIndex, or -1. Example:
		/// in "x¤y¤z" the 2nd "¤" is at 3. Because each search restarts one character after the
		/// previous hit, overlapping matches count: the 2nd "aa" in "aaa" is at 1.
		/// </summary>
		public int IndexOfNth(string input, string value, int startIndex, int nth)
		{
			if (nth < 1)
			{
				return -1;
			}
			if (nth == 1)
			{
				return input.IndexOf(value, startIndex);
			}
			// Each recursive step searches again just past the previous hit and decrements nth.
			// For example, with nth = 3 the method finds the 1st hit, then the 2nd, and returns
			// the index of the 3rd; with fewer hits it returns -1.
			int pos = input.IndexOf(value, startIndex);
			return (pos == -1) ? (-1) : IndexOfNth(input, value, pos + 1, --nth);
		}

		/// <summary>
		/// Copies dt from b into the first blf entry with the same name; other fields are left
		/// unchanged. An empty or null list, or a name with no match, changes nothing.
		/// </summary>
		public void updateBlfINfo(busLuxFile b)
		{
			if (blf != null && blf.Count != 0)
			{
				int i = 0;
				while (true)
				{
					// The loop exits with break on a match and returns once i passes the end, so
					// the update below runs only for a found index.
					if (i < blf.Count)
					{
						if (blf[i].name == b.name)
						{
							break;
						}
						i++;
						continue;
					}
					return;
				}
				AjouteDebug("updateBlfINfo updated");
				blf[i].dt = b.dt;
			}
		}

		/// <summary>
		/// Both paths go through Path.GetFullPath, so ".." segments are resolved before the prefix
		/// test. Example: with tvtoolsPath "C:\t", "C:\t\..\x.xml" becomes "C:\x.xml" and the
		/// result is false.
		/// </summary>
		private bool isInsideTvtoolsPath(string path)
		{
			string basePath = Path.GetFullPath(tvtoolsPath + "\\");
			// The trailing backslash keeps a sibling folder such as "C:\t2" from matching the base
			// "C:\t".
			if (!basePath.EndsWith("\\"))
			{
				basePath += "\\";
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Writes each received .xml busLuxFile under tvtoolsPath, stamps it with the sender's date
		/// and then updates the matching local blf entry, so the next send reports the new date.
		/// Each entry runs in its own try, so one failure does not stop the rest. If the local blf
		/// is null, nothing is written.
		/// </summary>
		public void gereBlf(List<busLuxFile> blfS)
		{
			if (blf == null)
			{
				return;
			}
			for (int i = 0; i < blfS.Count; i++)
			{
				try
				{
					AjouteDebug("gereBlf blfS[" + i + "]=" + blfS[i].name + " date=" + blfS[i].dt.ToShortDateString());
					string text = tvtoolsPath + "\\" + blfS[i].name;
					AjouteDebug("gereBlf file=" + text);
					// Names that resolve outside tvtoolsPath are logged and skipped.
					if (!isInsideTvtoolsPath(text))
					{
						AjouteDebug("gereBlf file outside tvtools folder, ignored");
						continue;
					}
					// The extension test is case-sensitive, so ".XML" is skipped. Entries without
					// res are only logged.
					if (Path.GetExtension(text) == ".xml" && blfS[i].res != null)
					{
						string text2 = unzipString(blfS[i].res);
						creeTousDirectory(text);
						StreamWriter streamWriter = new StreamWriter(text, append: false, Encoding.UTF8);
						streamWriter.Write(text2);
						streamWriter.Close();
						streamWriter.Dispose();
						// The timestamp is set only after the writer is closed, so no later flush
						// can replace it.
						FileInfo fileInfo = new FileInfo(text);
						fileInfo.LastWriteTime = blfS[i].dt;
						if (debugVDL)
						{
							try
							{
								DateTime now = DateTime.Now;
								// Backups go to one folder per file name, with a second-resolution
								// timestamp as the name. Two writes of the same file within one
								// second overwrite each other.
								string text3 = tvtoolsPath + "\\misc\\backup\\" + Path.GetFileNameWithoutExtension(text) + "\\" + now.ToString("yyyy-MM-dd-HHmmss") + ".xml";
								creeTousDirectory(text3);
								StreamWriter streamWriter2 = new StreamWriter(text3, append: false, Encoding.UTF8);
								streamWriter2.Write(text2);
								streamWriter2.Close();
								streamWriter2.Dispose();
								FileInfo fileInfo2 = new FileInfo(text3);
								fileInfo2.LastWriteTime = blfS[i].dt;
							}
							catch (Exception ex)
							{
								AjouteDebug("gereBlf catch error1:" + ex.Message);
							}
						}
						AjouteDebug("gereBlf updated");
						updateBlfINfo(blfS[i]);
					}
				}
				catch (Exception ex2)
				{
					AjouteDebug("gereBlf catch error:" + ex2.Message);
				}
			}
		}

		/// <summary>
		/// Runs only while the booking window handle is known. It reads a booking file name from
		/// ...Res.txt, uploads that file with call 32 when the path or its LastWriteTime differs
		/// from the last one seen, and separately uploads log.txt with call 33 at most every 15
		/// minutes.
		/// </summary>
		public void gereSurveillanceBooking()
		{
			if (hwndTVTBooking == IntPtr.Zero)
			{
				return;
			}
			string path = tvtoolsPath + "\\prive\\mustStartTVTBookingFromTVToolsWSClientRes.txt";
			if (!File.Exists(path))
			{
				return;
			}
			StreamReader streamReader = new StreamReader(path);
			string bookingFilename = streamReader.ReadToEnd();
			streamReader.Close();
			streamReader.Dispose();
			AjouteDebug("!!!! bookingFilename=" + bookingFilename);
			path = tvtoolsPath + "\\misc\\booking\\" + bookingFilename;
			AjouteDebug("!!!! must look at " + path);
			if (File.Exists(path))
			{
				AjouteDebug("!!!! file exist");
				bool toSend = false;
				FileInfo fileInfo = new FileInfo(path);
				// A new path is recorded and sent at once. The same path is sent again only when
				// its write time changes. The stored time is updated before the upload, so a
				// failed upload is not repeated until the file changes again.
				if (gereSurveillanceBookingFilename != path)
				{
					gereSurveillanceBookingFilename = path;
					gereSurveillanceBookingDT = fileInfo.LastWriteTime;
					toSend = true;
				}
				else if (fileInfo.LastWriteTime != gereSurveillanceBookingDT)
				{
					gereSurveillanceBookingDT = fileInfo.LastWriteTime;
					toSend = true;
				}
				if (toSend)
				{
					AjouteDebug("!!!! must upload file!");
					lock (oservice)
					{
						try
						{
							TVToolsResponseByte1 tVToolsResponseByte = new TVToolsResponseByte1();
							initTVToolsResponseByte1(ref tVToolsResponseByte);
							StreamReader streamReader2 = new StreamReader(path, Encoding.UTF8);
							string xmlString = streamReader2.ReadToEnd();
							streamReader2.Close();
							streamReader2.Dispose();
							tVToolsResponseByte.res = zipString(xmlString);
							tVToolsResponseByte.v1 = myNumID;
							tVToolsResponseByte.s1 = bookingFilename;
							TVToolsResponseByte1 reply = oservice.genericMethod1(32, tVToolsResponseByte);
							if (reply.error != null)
							{
								AjouteDebug("!!!! upload failed!");
							}
							else
							{
								AjouteDebug("!!!! upload succeded.");
							}
						}
						catch (Exception ex)
						{
							AjouteDebug("!!!! upload catch error=" + ex.Message);
						}
					}
				}
			}
			// The date 1900-01-01 means no log has been sent yet. Backdating by 13 minutes delays
			// the first log upload by about 2 minutes: a first call at T stores T-13m, and the
			// 15-minute test first passes at T+2m.
			if (gereSurveillanceLogBookingDT == new DateTime(1900, 1, 1))
			{
				gereSurveillanceLogBookingDT = DateTime.Now;
				TimeSpan timeSpan = new TimeSpan(0, 13, 0);
				gereSurveillanceLogBookingDT = gereSurveillanceLogBookingDT.Subtract(timeSpan);
			}
			DateTime now = DateTime.Now;
			TimeSpan sinceLastLog = now.Subtract(gereSurveillanceLogBookingDT);
			if (!(sinceLastLog.TotalMinutes >= 15.0))
			{
				return;
			}
			// The time is taken before the upload, so a failure or a missing log.txt still waits
			// another 15 minutes.
			gereSurveillanceLogBookingDT = now;
			lock (oservice)
			{
				try
				{
					TVToolsResponseByte1 tVToolsResponseByte3 = new TVToolsResponseByte1();
					initTVToolsResponseByte1(ref tVToolsResponseByte3);
					path = tvtoolsPath + "\\prive\\dotnet\\TVTBooking\\log.txt";
					if (File.Exists(path))
					{
						StreamReader streamReader3 = new StreamReader(path, Encoding.UTF8);
						string xmlString2 = streamReader3.ReadToEnd();
						streamReader3.Close();
						streamReader3.Dispose();
						tVToolsResponseByte3.res = zipString(xmlString2);
						tVToolsResponseByte3.v1 = myNumID;
						TVToolsResponseByte1 reply = oservice.genericMethod1(33, tVToolsResponseByte3);
						if (reply.error != null)
						{
							AjouteDebug("!!!! upload log failed!");
						}
						else
						{
							AjouteDebug("!!!! upload log succeded.");
						}
					}
				}
				catch (Exception ex2)
				{
					AjouteDebug("!!!! upload log catch error=" + ex2.Message);
				}
			}
		}

		/// <summary>
		/// Returns whether timer2 should run again. When connected is 1, it checks the booking
		/// files, throttles, sends the states and acts on the reply inside lock(oservice). When
		/// connected is 2, it returns true without sending. Any other value, and any caught error,
		/// returns false.
		/// </summary>
		private bool sendStateEtTraiteCommande()
		{
			bool result = false;
			bool generateError = false;
			if (connected == 1)
			{
				gereSurveillanceBooking();
				int num = timeGetTime();
				// tdWS is 0 until the first successful send. Example: myDelay1 = 5, last send at
				// 10000 ms, now 13000 ms: 3000 < 5000, so the method returns true and the timer
				// keeps ticking without sending.
				if (tdWS != 0)
				{
					int num2 = num - tdWS;
					if (num2 < myDelay1 * 1000)
					{
						return true;
					}
				}
				lock (oservice)
				{
					try
					{
						if (maxModeMultiPlayer != 0)
						{
							// Extra players report under ids myNumID+1 through
							// myNumID+maxModeMultiPlayer, and their replies are discarded.
							for (int i = 0; i < maxModeMultiPlayer; i++)
							{
								oservice.sendState2(myNumID + i + 1, myEtatMulti[i], 0, myCompanyID);
							}
						}
						string sMessageSended = myEtat;
						string syncDirsStr = "";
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
						// Replaces the field between the 8th and 9th "¤" with myEtat2 plus the
						// sync suffix. Example: in "a¤b¤c¤d¤e¤f¤g¤h¤old¤z" the field "old" becomes
						// myEtat2 + syncDirsStr. With fewer than nine separators, myEtat is sent
						// unchanged.
						if (myEtat2 != "" || syncDirsStr != "")
						{
							int pos2pp = IndexOfNth(myEtat, "¤", 0, 8);
							int pos3pp = IndexOfNth(myEtat, "¤", 0, 9);
							if (pos2pp != -1 && pos3pp != -1)
							{
								sMessageSended = myEtat.Substring(0, pos2pp + 1) + myEtat2 + syncDirsStr + myEtat.Substring(pos3pp);
							}
						}
						string command = "";
						if (numVersionWS == 0)
						{
							AjouteDebug("sendState2: " + sMessageSended);
							command = oservice.sendState2(myNumID, sMessageSended, 0, myCompanyID);
						}
						else
						{
							// Newer protocol: v1, s1 and v3 carry the id, the state and the
							// company. s5 carries the master DB ids, and res carries zipped XML of
							// a fourreTout holding only blf.
							TVToolsResponseByte1 tVToolsResponseByte = new TVToolsResponseByte1();
							TVToolsResponseByte1 reply = new TVToolsResponseByte1();
							tVToolsResponseByte.v1 = myNumID;
							tVToolsResponseByte.s1 = sMessageSended;
							tVToolsResponseByte.v2 = 0;
							tVToolsResponseByte.v3 = myCompanyID;
							if (listeMasterDBs.Count > 0)
							{
								tVToolsResponseByte.s5 = putListeMasterDBsIds();
							}
							fourreTout fourreToutSent = null;
							// gereJobsBusLux runs on every sendState3 cycle, before blf is
							// attached.
							gereJobsBusLux();
							if (blf != null && blf.Count > 0)
							{
								if (fourreToutSent == null)
								{
									fourreToutSent = new fourreTout();
								}
								fourreToutSent.blf = blf;
							}
							if (fourreToutSent != null)
							{
								string xmlString = SerializeObject(fourreToutSent);
								tVToolsResponseByte.res = zipString(xmlString);
							}
							reply = oservice.sendState3(tVToolsResponseByte);
							if (reply != null)
							{
								if (reply.res != null)
								{
									string dezipstr = unzipString(reply.res);
									if (dezipstr != null)
									{
										fourreTout fourreToutReceived = new fourreTout();
										fourreToutReceived = (fourreTout)DeserializeObjectString(dezipstr, fourreToutReceived);
										// A reply that cannot be deserialized is only logged; the
										// command in s1 is still used.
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
								command = reply.s1;
								// s5 holds "id,value" pairs separated by ";". A missing or
								// non-numeric value becomes 0, and ids that are not positive or
								// not numeric are skipped. Example: "12,3;7" writes "3" to
								// DatabaseId_12.txt and "0" to DatabaseId_7.txt.
								if (reply.s5 != null && reply.s5 != "")
								{
									try
									{
										List<string> entries = reply.s5.Split(';').ToList();
										if (entries != null && entries.Count > 0)
										{
											for (int j = 0; j < entries.Count; j++)
											{
												List<string> fields = entries[j].Split(',').ToList();
												if (fields != null && fields.Count > 0)
												{
													int dbId = 0;
													int dbValue = 0;
													try
													{
														dbId = int.Parse(fields[0]);
													}
													catch
													{
													}
													try
													{
														dbValue = int.Parse(fields[1]);
													}
													catch
													{
													}
													if (dbId > 0)
													{
														StreamWriter streamWriter = new StreamWriter(tvtoolsPath + "\\prive\\temp\\DatabaseId_" + dbId + ".txt", append: false, Encoding.ASCII);
														streamWriter.Write(dbValue.ToString());
														streamWriter.Close();
														streamWriter.Dispose();
													}
												}
											}
										}
									}
									catch (Exception ex)
									{
										AjouteDebug("Error in sendstate3 receive s5:" + ex.Message);
									}
								}
							}
						}
						// A pull-mode command identical to the last one handled is skipped; every
						// other command runs each time. An empty reply clears oldCommand, so the
						// next pull-mode command runs again.
						if (command != null && command != "")
						{
							bool gereCommand = true;
							if (command.StartsWith("1!98000000!200¤"))
							{
								AjouteDebug("reçoit commande de pullmode!");
								if (oldCommand == command)
								{
									AjouteDebug("ne fait pas pullmode!");
									gereCommand = false;
								}
							}
							if (gereCommand)
							{
								traiteCommandeVenantDeEveryWhere(command);
								oldCommand = command;
							}
						}
						else
						{
							oldCommand = "";
						}
						// tdWS is updated only when no exception occurred, so after an error the
						// throttle does not delay the next send.
						tdWS = timeGetTime();
						if (File.Exists("TVTProjectorTokens.xml"))
						{
							chercheRights();
						}
						result = true;
					}
					catch (Exception ex2)
					{
						generateError = true;
						AjouteDebug("Error in sendStateEtTraiteCommande:" + ex2.Message);
						writeState(2, "Error in sendStateEtTraiteCommande:" + ex2.Message);
					}
				}
			}
			else if (connected == 2)
			{
				result = true;
			}
			// Every error leaves result false, so timer2_Tick does not restart timer2. Once the
			// count passes 2, the icon turns red, connected drops to 0 and the timer3 countdown
			// starts from zero. The count is not reset in this method.
			if (generateError)
			{
				sendStateNbError++;
				if (sendStateNbError > 2)
				{
					AjouteDebug("sendStateNbError=" + sendStateNbError + " too much errorsError!");
					mySetIcon(IconRed);
					connected = 0;
					timer3Count = 0;
					iBar1.BarFillProcent = 0f;
					timer3.Start();
				}
			}
			return result;
		}

		private void timer2_Tick(object sender, EventArgs e)
		{
			// Stopping first keeps another tick from starting while a slow service call is still
			// running.
			timer2.Stop();
			if (sendStateEtTraiteCommande())
			{
				timer2.Start();
			}
		}

		/// <summary>
		/// Counts ticks. Once timer3Count reaches timer3Max, it posts message 1138 with wParam 3 to
		/// its own window and closes the form. Otherwise it logs the ticks remaining, e.g.
		/// timer3Max 10 and count 4 gives 7.
		/// </summary>
		private void timer3_Tick(object sender, EventArgs e)
		{
			timer3Count++;
			if (timer3Count >= timer3Max)
			{
				AjouteDebug("must Restart the service!!!");
				timer3.Stop();
				PostMessage(myHwnd, 1138, (IntPtr)3, (IntPtr)0);
				Close();
				return;
			}
			int num = timer3Max - timer3Count + 1;
			if (num < 0)
			{
				num = 1;
			}
			AjouteDebug("try connect to TVTools WebService in " + num + " s...");
		}

		private void timer4_Tick(object sender, EventArgs e)
		{
			PostMessage(myHwnd, 1138, (IntPtr)9, (IntPtr)0);
		}

		/// <summary>
		/// Reads fixed positions of "dd?MM?yyyy?HH?mm?ss" (offsets 0, 3, 6, 11, 14, 17) without
		/// checking the separators. Any field that does not parse gives DateTime.Now. Input shorter
		/// than 19 characters makes Substring throw, and out-of-range values make the DateTime
		/// constructor throw; the caller catches both.
		/// </summary>
		public DateTime convertiDate(string madate)
		{
			int j = -1;
			int m = -1;
			int a = -1;
			int h = -1;
			int mi = -1;
			int s = -1;
			DateTime result;
			string mystr = madate;
			string mynb = mystr.Substring(0, 2);
			try
			{
				j = int.Parse(mynb);
			}
			catch
			{
			}
			mynb = mystr.Substring(3, 2);
			try
			{
				m = int.Parse(mynb);
			}
			catch
			{
			}
			mynb = mystr.Substring(6, 4);
			try
			{
				a = int.Parse(mynb);
			}
			catch
			{
			}
			mynb = mystr.Substring(11, 2);
			try
			{
				h = int.Parse(mynb);
			}
			catch
			{
			}
			mynb = mystr.Substring(14, 2);
			try
			{
				mi = int.Parse(mynb);
			}
			catch
			{
			}
			mynb = mystr.Substring(17, 2);
			try
			{
				s = int.Parse(mynb);
			}
			catch
			{
			}
			if (j == -1 || m == -1 || a == -1 || h == -1 || mi == -1 || s == -1)
			{
				result = DateTime.Now;
			}
			else
			{
				DateTime dateTime = new DateTime(a, m, j, h, mi, s);
				result = dateTime;
			}
			return result;
		}

		/// <summary>
		/// Null input is ignored. A "no entry for session" reply triggers the same restart as the
		/// timer3 countdown. Cancel errors and the exact reply "ok" are dropped.
		/// </summary>
		private void traiteCommandeVenantDeEveryWhere(string sr)
		{
			if (sr == null)
			{
				return;
			}
			if (sr.Contains("no entry for session"))
			{
				try
				{
					AjouteDebug("GAC:no entry for session, must Restart the service!");
					timer3.Stop();
					PostMessage(myHwnd, 1138, (IntPtr)3, (IntPtr)0);
					Close();
					return;
				}
				catch
				{
					return;
				}
			}
			// !(sr != "ok") is true only when sr equals "ok".
			if (sr.Contains("error in cancel command:") || !(sr != "ok"))
			{
				return;
			}
			string mystr = sr;
			// A command is expected as "verNum!gac_id!type¤payload". The first field must be numeric,
			// otherwise int.Parse throws inside the caller's try, and that counts as a send error.
			// Only verNum == 1 forwards the text after the first "!" through SendMessageWithData.
			int posSeparateur = mystr.IndexOf('!');
			if (posSeparateur == -1 || posSeparateur == 0)
			{
				return;
			}
			string versionNumString = mystr.Substring(0, posSeparateur);
			mystr = mystr.Substring(posSeparateur + 1);
			int verNum = int.Parse(versionNumString);
			bool sendCommAck = true;
			string rest = mystr;
			posSeparateur = rest.IndexOf('!');
			// gac_id and type matter only for code 68. For other types, verNum 1 forwards
			// everything after the first "!". Example: "1!42!7¤abc" shows "received command:7" and
			// sends "42!7¤abc" with code 33.
			if (posSeparateur != -1 && posSeparateur != 0)
			{
				string gac_id = rest.Substring(0, posSeparateur);
				rest = rest.Substring(posSeparateur + 1);
				posSeparateur = rest.IndexOf('¤');
				if (posSeparateur != -1 && posSeparateur != 0)
				{
					string typeString = rest.Substring(0, posSeparateur);
					rest = rest.Substring(posSeparateur + 1);
					int type = 0;
					try
					{
						type = int.Parse(typeString);
					}
					catch
					{
					}
					if (type != 201)
					{
						afficheMessage("received command:" + type);
					}
					// For code 68, the payload is base64 text in UTF-8 that holds GeneralParams.
					// verNum is zeroed and sendCommAck is cleared so that the raw command is not also
					// forwarded below. gac_id is passed on as the server identifier.
					if (type == 68)
					{
						verNum = 0;
						byte[] base64string = Convert.FromBase64String(rest);
						rest = Encoding.UTF8.GetString(base64string);
						GeneralParams generalParams = new GeneralParams();
						generalParams = generalParams.loadFromString(rest);
						if (generalParams == null)
						{
							AjouteDebug("gpp null!");
							return;
						}
						generalParams.command10 = gac_id;
						sendCommAck = false;
						traiteCommandeMedia(generalParams, gac_id);
					}
				}
			}
			if (sendCommAck && verNum == 1)
			{
				AjouteDebug("Command from EVWS:" + mystr);
				windLabel.Text = "Command from EVWS:" + mystr;
				SendMessageWithData(33, mystr);
			}
		}

		/// <summary>
		/// Dispatches on gpp.com. Codes not listed fall through to envoieCommandeToIPServer, as
		/// codes 1, 10 and 11 also do.
		/// </summary>
		private void traiteCommandeMedia(GeneralParams gpp, string numServer)
		{
			switch (gpp.com)
			{
			case 1:
			case 10:
			case 11:
			{
				// For play commands, the date parse and the file-date comparison only produce log
				// lines; the command is forwarded either way.
				string filename = mediasPath + "\\videos\\" + gpp.command2;
				string dateString = gpp.command3;
				DateTime dateTime = DateTime.Now;
				try
				{
					dateTime = convertiDate(dateString);
				}
				catch (Exception ex)
				{
					AjouteDebug("DateTime.ParseExact error:" + ex.Message);
				}
				AjouteDebug("Play File Command: url:" + gpp.command1 + " filename:" + filename + " date:" + dateString + " dt:" + dateTime);
				try
				{
					if (isFileExist(filename))
					{
						FileInfo fileInfo = new FileInfo(filename);
						// The comparison builds the string with the machine's current culture, so
						// it matches only when the sender used the same short-date and long-time
						// format.
						if (fileInfo.LastWriteTime.ToShortDateString() + " " + fileInfo.LastWriteTime.ToLongTimeString() == dateString)
						{
							AjouteDebug("same date file is OK");
						}
					}
				}
				catch (Exception ex2)
				{
					AjouteDebug("FileInfo error:" + ex2.Message);
				}
				envoieCommandeToIPServer(gpp);
				break;
			}
			case 3:
				AjouteDebug("Must reload rights!");
				chercheRights();
				break;
			case 4:
				gereDownloadMedias(numServer, gpp.command3);
				break;
			case 5:
			{
				// The parameters are written before the message is posted, so the file already
				// exists when that message is handled.
				string text2 = tvtoolsPath + "\\prive\\temp\\videoWallCommand.xml";
				gpp.write(text2);
				PostMessage(myHwnd, 1138, (IntPtr)33, (IntPtr)0);
				break;
			}
			case 6:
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
			case 20:
				AjouteDebug("!!!! cacheExchange command received !!!!");
				try
				{
					// startTVTBooking runs only if this flag file exists, so the file must be
					// written before the restart.
					StreamWriter streamWriter = new StreamWriter(tvtoolsPath + "\\prive\\mustStartTVTBookingFromTVToolsWSClient.txt", append: false, Encoding.UTF8);
					streamWriter.Write(myNumID.ToString());
					streamWriter.Close();
					streamWriter.Dispose();
					stopTVTBooking();
					startTVTBooking();
				}
				catch
				{
				}
				break;
			case 21:
				AjouteDebug("!!!! delete cacheExchange command received !!!!");
				try
				{
					// With the flag removed, later startTVTBooking calls do nothing until code 20
					// recreates it.
					File.Delete(tvtoolsPath + "\\prive\\mustStartTVTBookingFromTVToolsWSClient.txt");
				}
				catch
				{
				}
				stopTVTBooking();
				break;
			case 22:
				AjouteDebug("!!!! cleodeServer command received !!!!");
				try
				{
					StreamWriter streamWriter2 = new StreamWriter(tvtoolsPath + "\\prive\\mustStartCleodeFromTVToolsWSClient.txt", append: false, Encoding.UTF8);
					string value = gpp.var1.ToString();
					streamWriter2.Write(value);
					streamWriter2.Close();
					streamWriter2.Dispose();
					// The web socket and the process are stopped before var1's new value takes
					// effect through the restart; any failure is silently ignored.
					endWebSocket();
					stopTVTCleode(true);
					startWebSocket("");
					startTVTCleode();
				}
				catch
				{
				}
				break;
			case 23:
				AjouteDebug("!!!! delete cleodeServer command received !!!!");
				try
				{
					File.Delete(tvtoolsPath + "\\prive\\mustStartCleodeFromTVToolsWSClient.txt");
				}
				catch
				{
				}
				endWebSocket();
				stopTVTCleode(true);
				break;
			case 24:
				AjouteDebug("!!!! lum parameters command received !!!! " + gpp.command1);
				try
				{
					string path = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\horaires.txt";
					creeTousDirectory(path);
					StreamWriter streamWriter3 = new StreamWriter(path, append: false, Encoding.UTF8);
					streamWriter3.Write(gpp.command1);
					streamWriter3.Close();
					streamWriter3.Dispose();
					// The new schedule is saved first, then the fixed command string is queued
					// through command.txt.
					writeMessageCleode("11,0,FF");
				}
				catch
				{
				}
				break;
			case 25:
				AjouteDebug("!!!! IPX command for Valvonia received !!!! " + gpp.command1);
				break;
			default:
				envoieCommandeToIPServer(gpp);
				break;
			}
		}

		/// <summary>
		/// Posts message 1110 to the booking window, then waits up to 100 × 100 ms = 10 s for
		/// hwndTVTBooking to become zero. DoEvents lets this form handle messages during the wait.
		/// The process is killed whether or not the window went away.
		/// </summary>
		public void stopTVTBooking()
		{
			try
			{
				if (hwndTVTBooking != IntPtr.Zero)
				{
					AjouteDebug("send closed message to TVTVooking");
					PostMessage(hwndTVTBooking, 1110, (IntPtr)1, (IntPtr)0);
					for (int i = 0; i < 100; i++)
					{
						Thread.Sleep(100);
						Application.DoEvents();
						if (hwndTVTBooking == IntPtr.Zero)
						{
							break;
						}
					}
					AjouteDebug("afeter hwndTVTBooking=" + hwndTVTBooking);
				}
				kill("TVTBooking.exe");
			}
			catch (Exception ex)
			{
				AjouteDebug("stopTVTBooking exception=" + ex.Message);
			}
		}

		/// <summary>
		/// Does nothing without the flag file. Otherwise it fetches the configuration with call 31,
		/// writes config.xml and starts the booking process. A service error returns before
		/// anything is written or started.
		/// </summary>
		public void startTVTBooking()
		{
			try
			{
				if (File.Exists(tvtoolsPath + "\\prive\\mustStartTVTBookingFromTVToolsWSClient.txt"))
				{
					TVToolsResponseByte1 tVToolsResponseByte = new TVToolsResponseByte1();
					initTVToolsResponseByte1(ref tVToolsResponseByte);
					tVToolsResponseByte.v1 = myNumID;
					TVToolsResponseByte1 reply = oservice.genericMethod1(31, tVToolsResponseByte);
					if (reply.error != null)
					{
						AjouteDebug("!!!! cacheExchange error=" + reply.error);
						return;
					}
					string data = unzipString(reply.res);
					StreamWriter streamWriter = new StreamWriter(tvtoolsPath + "\\prive\\dotnet\\TVTBooking\\config.xml", append: false, Encoding.UTF8);
					streamWriter.Write(data);
					streamWriter.Close();
					streamWriter.Dispose();
					startBooking();
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("startTVTBooking exception=" + ex.Message);
			}
		}

		/// <summary>
		/// Removes both exchange files, ignoring failures such as missing files, and always returns
		/// true.
		/// </summary>
		public bool deleteMessageCleode()
		{
			string path = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\command.txt";
			try
			{
				File.Delete(path);
			}
			catch
			{
			}
			path = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\answer.txt";
			try
			{
				File.Delete(path);
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Clearing answer.txt first keeps waitAnswerCleode from reading a stale answer as the
		/// reply to this command. Returns true even if the write failed.
		/// </summary>
		public bool writeMessageCleode(string message)
		{
			deleteMessageCleode();
			string path = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\command.txt";
			try
			{
				StreamWriter streamWriter = new StreamWriter(path, append: false);
				streamWriter.Write(message);
				streamWriter.Close();
				streamWriter.Dispose();
			}
			catch (Exception ex)
			{
				AjouteDebug("writeMessageCleode exception=" + ex.Message);
			}
			return true;
		}

		/// <summary>
		/// delai is in seconds: it is polled delai×10 times at 100 ms, so 3 gives about 3 s.
		/// Returns "" on timeout, on error, or at once when delai is 0 or negative.
		/// </summary>
		public string waitAnswerCleode(int delai)
		{
			try
			{
				string path = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\answer.txt";
				delai *= 10;
				for (int i = 0; i < delai; i++)
				{
					if (File.Exists(path))
					{
						StreamReader streamReader = new StreamReader(path);
						string result = streamReader.ReadToEnd();
						streamReader.Close();
						streamReader.Dispose();
						return result;
					}
					Thread.Sleep(100);
					Application.DoEvents();
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("waitAnswerCleode exception=" + ex.Message);
			}
			return "";
		}

		/// <summary>
		/// Expects "bat,dd/MM/yyyy HH:mm:ss,com,param,text" with exactly five comma fields, so a
		/// text containing a comma is rejected. Only com 2 or 3 is kept. Entries are keyed by com
		/// and param: existing ones are overwritten, new ones appended, and Events.xml is rewritten
		/// on each call. A date that does not match the pattern throws and is caught below.
		/// </summary>
		public void sauveCleodeFile(string name)
		{
			try
			{
				AjouteDebugCleode(name);
				List<string> list = name.Split(',').ToList();
				if (list.Count != 5)
				{
					return;
				}
				int batId = 0;
				try
				{
					batId = int.Parse(list[0]);
				}
				catch
				{
				}
				CultureInfo cultureInfo = new CultureInfo("fr-FR");
				DateTime time = DateTime.ParseExact(list[1], "dd/MM/yyyy HH:mm:ss", cultureInfo);
				int numCom = 0;
				try
				{
					numCom = int.Parse(list[2]);
				}
				catch
				{
				}
				int numParam = 0;
				try
				{
					numParam = int.Parse(list[3]);
				}
				catch
				{
				}
				string lastCommand = list[4];
				AjouteDebug("sauveCleodeFile batID=" + batId + " date=" + time.ToString("yyyy-MM-dd HH:mm:ss", cultureInfo) + " com=" + numCom + " numParam=" + numParam + " string=" + lastCommand);
				if (numCom != 2 && numCom != 3)
				{
					return;
				}
				string eventsFile = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\Events.xml";
				// The store is loaded from Events.xml on first use; if loading fails, it starts
				// empty.
				if (cleodeSauv == null)
				{
					cleodeSauv = new TVTCleodeSauv();
					cleodeSauv = cleodeSauv.load(eventsFile);
					if (cleodeSauv == null)
					{
						cleodeSauv = new TVTCleodeSauv();
					}
				}
				lock (cleodeSauv)
				{
					bool flAdd = true;
					if (cleodeSauv.Elts.Count > 0)
					{
						for (int i = 0; i < cleodeSauv.Elts.Count; i++)
						{
							// Every matching entry is overwritten, not only the first, so
							// duplicate keys already in the file all receive the new text.
							if (cleodeSauv.Elts[i].numCom == numCom && cleodeSauv.Elts[i].numParam == numParam.ToString())
							{
								flAdd = false;
								cleodeSauv.Elts[i].com = name;
							}
						}
					}
					if (flAdd)
					{
						TVTCleodeSauvElt tVTCleodeSauvElt = new TVTCleodeSauvElt();
						tVTCleodeSauvElt.numCom = numCom;
						tVTCleodeSauvElt.numParam = numParam.ToString();
						tVTCleodeSauvElt.com = name;
						cleodeSauv.Elts.Add(tVTCleodeSauvElt);
					}
					cleodeSauv.write(eventsFile);
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("sauveCleodeFile exception=" + ex.Message);
			}
		}

		/// <summary>
		/// Uploads the whole cached store with call 35, at most once per 60 seconds. The 1900-01-01
		/// sentinel means nothing has been sent yet. A service error still updates the send time,
		/// so the next attempt waits 60 s; an exception skips that update, so the next call
		/// retries.
		/// </summary>
		public void envoieCleodeFile()
		{
			try
			{
				string eventsFile = tvtoolsPath + "\\prive\\dotnet\\TVToolsWSClient\\Cleode\\Events.xml";
				if (!File.Exists(eventsFile))
				{
					return;
				}
				bool flEnvoie = false;
				if (lastSavedCleodeSauv != new DateTime(1900, 1, 1))
				{
					if (DateTime.Now.Subtract(lastSavedCleodeSauv).TotalSeconds > 60.0)
					{
						flEnvoie = true;
					}
				}
				else
				{
					flEnvoie = true;
				}
				if (!flEnvoie)
				{
					return;
				}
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
					TVToolsResponseByte1 tVToolsResponseByte = new TVToolsResponseByte1();
					initTVToolsResponseByte1(ref tVToolsResponseByte);
					string xmlString = SerializeObject(cleodeSauv);
					tVToolsResponseByte.res = zipString(xmlString);
					tVToolsResponseByte.v1 = myNumID;
					TVToolsResponseByte1 reply = oservice.genericMethod1(35, tVToolsResponseByte);
					if (reply.error != null)
					{
						AjouteDebug("envoieCleodeFile service error:" + reply.error);
					}
				}
				lastSavedCleodeSauv = DateTime.Now;
			}
			catch (Exception ex)
			{
				AjouteDebug("envoieCleodeFile exception=" + ex.Message);
			}
		}

		/// <summary>
		/// Builds "cleodeBat,write time,content" and passes it to sauveCleodeFile. It also appends
		/// the same text to cleodeString, joined with "!": "" becomes "b,t,x", then "b,t,x!b,t2,y".
		/// The date pattern matches the ParseExact pattern in sauveCleodeFile, so the two stay
		/// compatible.
		/// </summary>
		public void cleodeTraiteFile(string name)
		{
			AjouteDebug("cleodeTraiteFile: " + name);
			try
			{
				CultureInfo provider = new CultureInfo("fr-FR");
				FileInfo fileInfo = new FileInfo(name);
				string text = cleodeBat + "," + fileInfo.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", provider);
				StreamReader streamReader = new StreamReader(name);
				string text2 = streamReader.ReadToEnd();
				streamReader.Close();
				streamReader.Dispose();
				sauveCleodeFile(text + "," + text2);
				if (cleodeString == "")
				{
					cleodeString = text + "," + text2;
					return;
				}
				string str = cleodeString;
				cleodeString = str + "!" + text + "," + text2;
			}
			catch (Exception ex)
			{
				AjouteDebug("cleodeTraiteFile exception=" + ex.Message);
			}
		}
	}
}
