using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Chilkat;
using System.ComponentModel;
using System.IO;
using System.Linq;

using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.Serialization.Json;
using System.Security.Policy;
using System.Text;
using System.Net;
using TVToolsWSClient.TVToolsWS;
using System.Reflection.Emit;
using WebSocketSharp;

namespace BraraZo
{
	public partial class MessageHandler : NativeWindow
	{
		string webSocketURL = "";
		DataContractJsonSerializer JsonSerializer = new DataContractJsonSerializer(typeof(Commande));
		public int numTVTCapture = 1;

		public System.DateTime lastTimer8DT = System.DateTime.Now;

		public List<downloadMedia> dml = new List<downloadMedia>();


		string dirToSynchronize = "";

		DateTime gereSurveillanceBookingDT = new DateTime(1900, 1, 1);
		DateTime gereSurveillanceLogBookingDT = new DateTime(1900, 1, 1);
		string gereSurveillanceBookingFilename = "";

		/// <summary>
		/// Each file in "jobs" adds at most one entry to blf, keyed by its command1. A file whose
		/// load or delete throws stays in place and is read again on the next call.
		/// </summary>
		public void gereJobsIxbeLio()
		{
			try
			{
				string jobsPath = "jobs";
				// A failed create is ignored here. GetFiles then throws and the outer catch logs
				// it.
				if (!Directory.Exists(jobsPath))
				{
					try
					{
						Directory.CreateDirectory(jobsPath);
					}
					catch
					{
					}
				}

				foreach (string f in Directory.GetFiles(jobsPath))
				{
					AjouteDebug("gereJobsIxbeLio find file " + f);
					try
					{
						GeneralParams gp = new GeneralParams();
						gp = gp.load(f);
						if (gp != null)
						{
							// Names already in blf are skipped, so blf holds one entry per media
							// name.
							ixbeLioFile b = blf.Find(x => x.name == gp.command1);
							if (b == null)
							{
								AjouteDebug("gereJobsIxbeLio add file " + gp.command1);
								ixbeLioFile n = new ixbeLioFile();
								n.name = gp.command1;
								string destFile = mediasPath + "\\" + gp.command1;
								// dt is the local copy's last write time, or 1900-01-01 when there
								// is no copy, so a missing file is older than any real one.
								if (File.Exists(destFile))
								{
									AjouteDebug("gereJobsIxbeLio destFile " + destFile + " exists!");
									FileInfo fi = new FileInfo(destFile);
									n.dt = fi.LastWriteTime;
								}
								else
								{
									AjouteDebug("gereJobsIxbeLio destFile " + destFile + " doesn't exist!");
									n.dt = new DateTime(1900, 1, 1);
								}
								blf.Add(n);
							}
						}
						else
						{
							AjouteDebug("gereJobsIxbeLio cannot load " + f);
						}
						// Runs whether or not the job loaded, so an unreadable job is dropped
						// rather than retried.
						File.Delete(f);
					}
					catch (Exception e)
					{
						if (e.Message != null)
						{
							AjouteDebug("gereJobsIxbeLio catch error1: " + e.Message);
						}
					}
				}
			}
			catch (Exception e)
			{
				if (e.Message != null)
				{
					AjouteDebug("gereJobsIxbeLio catch error: " + e.Message);
				}
			}
		}

		public string renteraString = "";
		public System.DateTime lastSavedRenteraSauv=new System.DateTime(1900,1,1);

		List<string> myEtatMulti = new List<string>(new string[6]);

		private FileDownloader2 fd = new FileDownloader2();
		private FileDownloader2 fd2 = new FileDownloader2();


		static string debugFileName = "TVToolsWSClient1.txt";

		static string downloadLogFileName = "downloaded.txt";
		public static string certifHash = "";
		public static bool mustValidateCertif = false;
		public static string certificateError = "";

		public static string myCertifStatic = "";

		/// <summary>
		/// Must keep the Win32 COPYDATASTRUCT field order and sequential layout, because
		/// PtrToStructure reads WM_COPYDATA's lParam with it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		static int WM_CLOSE = 0x0010;

		public Chilkat.Http ChilkatHttp = new Chilkat.Http();
		public string chilkatURL = "";
		public bool chilkatSuccess = true;

		IntPtr hwndTVTBooking = (IntPtr)0;
		string ipx800OldString = "";
		IntPtr hwndMasterReceive = (IntPtr)0;

		public string oldCommand = "";

		public int myChunkSize = 30;

		public string errorMess = "";
		public bool AutoSetChunkSize = true;
		public Int32 ChunkSize = 16384;
		public Int32 MaxRetries = 10;
		public Int32 ChunkSizeSampleInterval = 15;
		 
		public Boolean IncludeHashVerification = true;
		public Int32 PreferredTransferDuration = 800;


		// Note: Normally the max request length would be a config value, should you wish to adjust it.
		public Int64 MaxRequestLength = 4096L;
		public String LocalSaveFolder = "c:\\";




		public bool myHash = true;
		public string myCertif = "";

		public IntPtr myHwnd = (IntPtr)0;

		public String settingsName = "";

		CookieContainer cookies = new CookieContainer();

		System.DateTime dtDone = System.DateTime.Now;

		public List<ixbeLioFile> blf = new List<ixbeLioFile>();

		/// <summary>
		/// Creating a handle gives a hidden window that other programs can post to. Without it
		/// WndProc never runs.
		/// </summary>
		public MessageHandler()
		{
			// Create the actual window
			this.CreateHandle(new CreateParams());

		}

		DateTime specialModeIPXFois = new System.DateTime(2020, 1, 1);
		/// <summary>
		/// Commands are chosen by wParam. WM_COPYDATA returns before base.WndProc, and
		/// sendStateEtTraiteCommande runs only after base.WndProc when sub-command 1 of command 20
		/// stored a state.
		/// </summary>
		protected override void WndProc(ref Message msg)
		{
			int com = 0;
			int dataFound = 0;

			AjouteDebug("Message received: " + msg.Msg.ToString() + " wParam=" + msg.WParam.ToString() + " lParam=" + msg.LParam.ToString());

			switch (msg.Msg)
			{

				case 0x0476:
					{
						int p = (int)msg.WParam;
						switch (p)
						{
							case 1:
								Init();
								break;
							case 25:
								// 25 stores the booking window handle from lParam, and 26 clears
								// it.
								hwndTVTBooking = msg.LParam;
								AjouteDebug("receive handle from TVTBooking " + msg.LParam.ToString());
								break;
							case 26:
								hwndTVTBooking = (IntPtr)0;
								AjouteDebug("receive close from TVTBooking " + msg.LParam.ToString());
								break;
						}

					}
					break;


				case COMAIN:
					{
						int p = (int)msg.WParam;
						switch (p)
						{
							case 1:
								AjouteDebug("Message received:Close");
								cleanUp();
								quit = true;
								break;

							// Sends messageIDMes, which must be set before this message is posted,
							// as commands 9 and 20 do.
							case 2:
								AjouteDebug("Message received: command");

								if (connected == 1)
								{
									// Service calls are serialized on oservice with other users of
									// the same lock.
									lock (oservice)
									{
										try
										{
											try
											{
												// messageIDMes is "l!m!rest". When m is 60 the
												// certificate text is appended after two blank
												// lines, e.g. "5!60!x" becomes "5!60!x\r\n\r\nno
												// https certificate error". A parse failure sends
												// the message unchanged.
												int k = messageIDMes.IndexOf('!');
												if (k != -1 && k != 0)
												{
													string s1 = messageIDMes.Substring(0, k);
													string s2 = messageIDMes.Substring(k + 1);

													int l = int.Parse(s1);
													k = s2.IndexOf('!');
													if (k != -1 && k != 0)
													{
														string s3 = s2.Substring(0, k);
														s2 = s2.Substring(k + 1);

														int m = int.Parse(s3);


														if (m == 60)
														{
															string cc = "\r\n\r\n";
															if (certificateError != "")
															{
																cc += certificateError;
															}
															else
															{
																cc += "no https certificate error";
															}
															messageIDMes = l.ToString() + "!" + m.ToString() + "!" + s2 + cc;
														}
													}
												}
											}
											catch
											{
											}

											AjouteDebug("send command start (" + messageID.ToString() + ":" + messageIDMes + ":" + myNumID.ToString() + ")");
											oservice.sendCommand1(messageID, messageIDMes, myNumID);
											AjouteDebug("send command end");
										}
										catch (Exception e)
										{
											AjouteDebug("send command error:" + e.Message.ToString());

										}
									}
								}
								else
								{
									AjouteDebug("ERROR: service not connected. Cannot send " + messageIDMes);
								}

								break;
							case 3:
								break;

							case 4:
								{
									// One transfer at a time. The request is ignored while not
									// connected or while uploadFL is nonzero.
									if ((connected != 1) || (uploadFL != 0))
									{
										break;
									}

									stopCondition = 0;
									errorMess = "";

									// myEtat1 is "sessionId!localPath!remoteName" and is consumed
									// in place. An empty or missing part ends the request with
									// uploadFL still 0.
									int k = myEtat1.IndexOf('!');
									if ((k == -1) || (k == 0))
									{
										break;
									}

									string s1 = myEtat1.Substring(0, k);
									CALTETIASessionID = int.Parse(s1);
									myEtat1 = myEtat1.Substring(k + 1);
									k = myEtat1.IndexOf('!');
									if ((k == -1) || (k == 0))
									{
										break;
									}

									LocalFilePath = myEtat1.Substring(0, k);
									LocalFilePath = LocalFilePath.Replace('/', '\\');
									// For example, "C:\a\b.mp4" gives "C:\a\b_temp.mp4".
									LocalFilePathTemp = Path.GetDirectoryName(LocalFilePath) + "\\" + Path.GetFileNameWithoutExtension(LocalFilePath) + "_temp" + Path.GetExtension(LocalFilePath);
									RemoteFileName = myEtat1.Substring(k + 1);
									RemoteFileNameTemp = Path.GetDirectoryName(RemoteFileName) + "\\" + Path.GetFileNameWithoutExtension(RemoteFileName) + "_temp" + Path.GetExtension(RemoteFileName);

									// lParam picks the mode. Modes 1 and 2 run worker1 in the
									// background, and 3 and 4 run downloadFile2 or downloadFile3
									// on this thread.
									uploadFL = (int)msg.LParam;
									// onlyWebService.txt in the working directory turns modes 3
									// and 4 into mode 2.
									if (File.Exists("onlyWebService.txt"))
									{
										if ((uploadFL == 3) || (uploadFL == 4))
										{
											uploadFL = 2;
										}
									}

									switch (uploadFL)
									{
										case 1:
										case 2:
											worker1 = new BackgroundWorker();
											worker1.WorkerSupportsCancellation = true;
											worker1.DoWork += new DoWorkEventHandler(worker1_DoWork);
											worker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker1_RunWorkerCompleted);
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

							case 5:
								// lParam is connected + 1, e.g. 2 when connected is 1.
								PostMessage(myHwnd, 0x0472, (IntPtr)15, (IntPtr)(connected + 1));
								break;
							case 6:
								// stop condition
								stopCondition = 1;
								break;

							case 8:
								AjouteDebug("case 8 envoie generic(16," + myNumID.ToString() + ")");
								if (connected == 1)
								{
									lock (oservice)
									{
										try
										{
											oservice.genericMethod(16, myNumID, (int)msg.LParam, "", "");
										}
										catch (Exception e)
										{
											AjouteDebug("send command error:" + e.Message.ToString());
										}
									}
								}
								else
								{
									AjouteDebug("ERROR: service not connected. Cannot send " + messageIDMes);
								}
								break;

							case 9:
								{
									try
									{
										AjouteDebug("roombooking command");

										GeneralParams gp = new GeneralParams();
										gp = gp.load("roomBooking.xml");
										if (gp != null)
										{
											//send back the message
											AjouteDebug("must send " + gp.command1);
											// The message is resent as command 2 with messageID 0.
											// Because it is posted, the send happens on a later
											// WndProc pass.
											messageID = 0;
											messageIDMes = gp.command1;
											AjouteDebug("must send after " + messageIDMes);
											PostMessage(this.Handle, COMAIN, (IntPtr)2, (IntPtr)0);
										}
										else
										{
											AjouteDebug("case 9 error: gp null!");
										}
									}
									catch (Exception e)
									{
										AjouteDebug("case 20 error:" + e.Message.ToString());
									}

								}
								break;
							case 10:
								{
									AjouteDebug("case 10 envoie generic(16," + myNumID.ToString() + ",26," + msg.LParam.ToString() + ")");
									if (connected == 1)
									{
										lock (oservice)
										{
											try
											{
												TVToolsResponse r = oservice.genericMethod(26, myNumID, (int)msg.LParam, "", "");
												// A non-numeric reply leaves k at 0, which is still
												// posted as code 17.
												if (r.res != "")
												{
													try
													{
														int k = 0;
														try
														{
															k = int.Parse(r.res);
														}
														catch
														{
														}
														AjouteDebug("case 10 received: " + k.ToString());
														PostMessage(myHwnd, COMAIN, (IntPtr)17, (IntPtr)k);
														chercheRights();
													}
													catch
													{

													}
												}
											}
											catch (Exception e)
											{
												AjouteDebug("send command error:" + e.Message.ToString());

											}
										}
									}
									else
									{
										AjouteDebug("ERROR: service not connected. Cannot send " + messageIDMes);
									}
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


							case 20:
								try
								{
									GeneralParams gp = new GeneralParams();
									gp = gp.load("sendMessage0.xml");
									if (gp != null)
									{
										// com packs two values: com / 256 is the wait delay (at
										// least 30) and com % 256 is the sub-command. For example,
										// 7937 gives delay 31 and sub-command 1, and 513 gives
										// delay 2, raised to 30, and sub-command 1.
										int p1 = gp.com;
										delaiAtt = p1 / 256;
										if (delaiAtt < 30)
										{
											delaiAtt = 30;
										}
										p1 = p1 % 256;
										// myHwnd gets code 20 before the sub-command runs, even
										// when the sub-command is unknown.
										PostMessage(myHwnd, 0x0472, (IntPtr)20, (IntPtr)0);
										switch (p1)
										{
											case 1:
												myEtat = gp.command1;
												// Null or empty states become marker texts, so a
												// non-empty state is always sent.
												if (myEtat == null)
												{
													myEtat = "not ok";
												}
												if (myEtat == "")
												{
													myEtat = "not ok1";
												}
												dataFound = 1;
												break;
											case 2:
												// "sessionId!text" becomes messageID = sessionId and
												// messageIDMes = "myNumID!text", then goes out
												// through command 2. A missing or leading '!' drops
												// it.
												myEtat1 = gp.command1;

												int k1 = myEtat1.IndexOf('!');
												if ((k1 == -1) || (k1 == 0))
												{
													break;
												}
												string s1 = myEtat1.Substring(0, k1);
												myEtat1 = myEtat1.Substring(k1 + 1);
												int sessionId = int.Parse(s1);
												messageID = sessionId;
												messageIDMes = myNumID.ToString() + "!" + myEtat1;
												PostMessage(this.Handle, COMAIN, (IntPtr)2, (IntPtr)0);

		
											break;
											case 6:
												// Sub-commands 6 to 9 map to transfer modes 1 to 4
												// through command 4.
												myEtat1 = gp.command1;
												//send file
												PostMessage(this.Handle, COMAIN, (IntPtr)4, (IntPtr)1);
												break;
											case 7:
												myEtat1 = gp.command1;
												//restore file
												PostMessage(this.Handle, COMAIN, (IntPtr)4, (IntPtr)2);
												break;
											case 8:
												myEtat1 = gp.command1;
												PostMessage(this.Handle, COMAIN, (IntPtr)4, (IntPtr)3);
												break;
											case 9:
												myEtat1 = gp.command1;
												PostMessage(this.Handle, COMAIN, (IntPtr)4, (IntPtr)4);
												break;
											case 10:
											case 11:
											case 12:
											case 13:
											case 14:
												//multi player
												modeMultiPlayer = p1 - 9;
												if (modeMultiPlayer <= 6)
												{
													if (maxModeMultiPlayer < modeMultiPlayer)
													{
														maxModeMultiPlayer = modeMultiPlayer;
													}
													myEtatMulti[modeMultiPlayer - 1] = gp.command1;
													if (myEtatMulti[modeMultiPlayer - 1] == null)
													{
														myEtatMulti[modeMultiPlayer - 1] = "not ok";
													}
													if (myEtatMulti[modeMultiPlayer - 1] == "")
													{
														myEtatMulti[modeMultiPlayer - 1] = "not ok1";
													}
												}
												break;

										}
									}
									else
									{
										AjouteDebug("case 20 error: gp null!");
									}
								}
								catch (Exception e)
								{
									AjouteDebug("case 20 error:" + e.Message.ToString());
								}



								break;

							case 21:
								try
								{
									GeneralParams gp = new GeneralParams();
									gp = gp.load("sendStats.xml");
									if (gp != null)
									{
										//send the message.
										{
											System.DateTime dt = System.DateTime.Now;
											string dtStr = dt.ToString("yyyy/MM/dd HH:mm:ss");
											// The stats line is the local time as yyyy/MM/dd
											// HH:mm:ss, a comma, then command1.
											string m1 = dtStr + "," + gp.command1;
											oservice.genericMethod(21, myNumID, 0, m1, "");
										}
									}
									else
									{
										AjouteDebug("cannot load sendStats.xml!!");
									}
								}
								catch (Exception e)
								{
									AjouteDebug("case 21 error:" + e.Message.ToString());
								}

								break;

							case 22:
								AjouteDebug("Message showWindow received");
								break;

							case 23:
								AjouteDebug("hwndMasterReceive handle received");
								hwndMasterReceive = msg.LParam;
								break;

							case 24:
								finDownload();
								break;

							default:
								break;
						}
					}

					break;

			}

			// The payload is UTF-16 text and dwData is the command code. A zero-length payload is
			// ignored.
			if (msg.Msg == WM_COPYDATA)
			{
				AjouteDebug("receive message");
				try
				{
					//Get the COPYDATASTRUCT struct from lParam
					COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(
										msg.LParam, typeof(COPYDATASTRUCT));

					if (cds.cbData > 0)
					{
						// The sender's buffer is valid only during this call, so it is copied
						// before use.
						byte[] data = new byte[cds.cbData];
						Marshal.Copy(cds.lpData, data, 0, cds.cbData);

						System.Text.Encoding enc = System.Text.Encoding.Unicode;
						com = (int)cds.dwData;
						string fileName = new string(enc.GetChars(data));
						AjouteDebug("com=" + com.ToString() + " fileName=" + fileName);

						traiteMessage(com, fileName);

					}
				}
				catch (Exception e)
				{
					AjouteDebug("Exception=" + e.Message);
				}

				msg.Result = System.IntPtr.Zero;
				return;
			}

			// Always call base class WndProc
			base.WndProc(ref msg);

			if (dataFound == 1)
			{
				sendStateEtTraiteCommande();
			}

		}

		private void traiteMessage(int com, string fileName)
		{
			try
			{
				AjouteDebug("fin com");
			}
			catch (Exception e)
			{
				AjouteDebug("error:" + e.Message);
			}
		}

		/// <summary>
		/// An invalid path returns false instead of throwing.
		/// </summary>
		public static bool isFileExist(string filename)
		{
			try
			{
				FileInfo fileExist = new FileInfo(filename);
				if (fileExist.Exists)
				{
					return true;
				}
			}
			catch
			{

			}
			return false;
		}

		/// <summary>
		/// Appends a timestamped line to logService.txt in the working directory, opening and
		/// closing it each call. All errors are swallowed, so logging never throws into the caller.
		/// </summary>
		public static void AjouteDebug(string mes)
		{
			try
			{

				StreamWriter myFile;
				string logPath = "logService.txt";
				if (isFileExist(logPath))
				{
					myFile = File.AppendText(logPath);
				}
				else
				{
					myFile = File.CreateText(logPath);
				}

				myFile.WriteLine(DateTime.Now.ToString() + ":" + mes);
				myFile.Flush();
				myFile.Close();
			}
			catch
			{

			}
		}
	}
}
