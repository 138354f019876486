/*
 * Command-line tool that reads settings from an XML configuration file, sends one WebDAV SEARCH
 * request for the appointments of a calendar folder within a date range, and writes the items to
 * an XML output file while logging to calendriervcLog.txt. The configured parameters decide which
 * extra properties are selected and which response tags are read, and the resulting node lists are
 * walked in parallel by item index. An optional EXTRA expression is evaluated for each item, with
 * its parameters answered from that item's values; only items for which it yields false are
 * skipped. Errors in the request and output phase are logged and end the run, and both writers are
 * closed in finally.
 */
using System;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

using System.Net;

using Evaluant.Calculator;

using System.Globalization;
using MacGen.XmlSettings;

namespace ExchangeSDK.Snippets.CSharp
{
	class SearchingCalendarFoldersWebDAV
	{
		[STAThreadAttribute]
		static void Main(string[] args)
		{
			HttpWebRequest webRequest = null;
			WebResponse webResponse = null;

			//urn:schemas:calendar:
			string calWebDAV = "";

			//your credentials
			string user = "";
			string pwd = "";
			string domain = "";

			//number of params
			int inumber = 0;

			//output filename
			string outfile = "c:\\temp\\mytest.xml";

			//start and end date
			string start_time = "";
			string end_time = "";

			//extra
			string extra = "";

			//body of SEARCH
			string body = "";

			//parameters for webdav
			string[] param;

			//parameters for xml node
			string[] paramval;

			//parameters for datas
			string[] paramString;

			//node lists of the response: one per parameter, then the fixed properties
			XmlNodeList[] paramNodeList = new XmlNodeList[10];
			XmlNodeList dtstartNodeList;
			XmlNodeList dtendNodeList;
			XmlNodeList organizerNodeList;
			XmlNodeList hrefNodeList;

			string configFile = "";

			// Without an argument, a fixed fallback path is used and the run continues after a
			// warning is printed.
			if (args.Length == 0) {
				configFile = "f:\\braralin\\prive\\temp\\exchangeTemp_def.xml";
				System.Console.WriteLine("you need to specify config file!");
			} else {
				configFile = args[0];
			}

			AppSettings appSettings = new AppSettings(configFile);
			appSettings.Load(configFile);

			StreamWriter logFile = new StreamWriter("calendriervcLog.txt");
			// Each line reaches the file at once, even when a bad date or output path below stops the program.
			logFile.AutoFlush = true;


			// Settings are read from the CONFIG section; the URL then gets a slash appended
			// unconditionally, so a URL that already ends in / gets a second one.
			calWebDAV = (string)appSettings.GetVal("CONFIG", "URL", calWebDAV);

			//URL of the calendar end with "/"
			calWebDAV = calWebDAV + "/";
			System.Console.WriteLine("calendar: " + calWebDAV);
			logFile.WriteLine("calendar: " + calWebDAV);

			//user
			user = "";
			user = (string)appSettings.GetVal("CONFIG", "USER", user);
			System.Console.WriteLine("user: " + user);
			logFile.WriteLine("user: " + user);

			//password
			pwd = "";
			pwd = (string)appSettings.GetVal("CONFIG", "PASSWORD", pwd);

			//number of WebDAV parameters
			inumber = 0;
			// NUMBER sets how many PARAMn sections are read below; the parameter arrays have room
			// for ten.
			inumber = (int)appSettings.GetVal("CONFIG", "NUMBER", inumber);

			//start date
			start_time = "";
			end_time = "";

			start_time = (string)appSettings.GetVal("CONFIG", "STARTDATE", start_time);
			// The date is parsed in the current culture, cut to midnight, converted from local
			// time to UTC and formatted invariantly for the query; in a zone one hour ahead of
			// UTC, local midnight becomes 23:00:00 of the previous day.
			DateTime dt = Convert.ToDateTime(start_time);
			dt = dt.Date;
			//convert into UTC
			dt = dt.ToUniversalTime();
			start_time = dt.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			System.Console.WriteLine("UTC start_time: " + start_time);
			logFile.WriteLine("UTC start_time: " + start_time);

			end_time = (string)appSettings.GetVal("CONFIG", "ENDDATE", end_time);
			// The end date gets the same treatment, so it marks midnight at the start of that day,
			// not its end.
			dt = Convert.ToDateTime(end_time);
			dt = dt.Date;
			//convert into UTC
			dt = dt.ToUniversalTime();
			end_time = dt.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			System.Console.WriteLine("UTC end_time: " + end_time);
			logFile.WriteLine("UTC end_time: " + end_time);

			//output file
			outfile = "c:\\temp\\mytest.xml";
			outfile = (string)appSettings.GetVal("CONFIG", "FILENAME", outfile);
			System.Console.WriteLine("output File: " + outfile);
			logFile.WriteLine("output File: " + outfile);
			// The output file is created here, before the request is sent, so it exists even when
			// the search fails.
			XmlTextWriter XMLSettingOut = new XmlTextWriter(outfile, System.Text.Encoding.UTF8);

			//Extra parameters
			extra = "";
			extra = (string)appSettings.GetVal("CONFIG", "EXTRA", extra);
			System.Console.WriteLine("extraParameters: " + extra);
			logFile.WriteLine("extraParameters: " + extra);

			param = new string[10];
			paramval = new string[10];
			paramString = new string[10];
			// Each PARAMi section supplies the property URN to select, the response tag to read
			// and the element name to use in the output, for i from 0 to NUMBER - 1.
			for (int i = 0; i < inumber; i++) {
				param[i] = (string)appSettings.GetVal("PARAM" + i, "URN", " ");
				paramval[i] = (string)appSettings.GetVal("PARAM" + i, "TAG", " ");
				paramString[i] = (string)appSettings.GetVal("PARAM" + i, "NAME", " ");
			}

			System.Console.WriteLine("searching datas...");

			try {
				// *** constructs the SEARCH request object to be sent
				//the SEARCH request on Exchange calendar
				string searchreq = "<?xml version=\"1.0\"?>";
				searchreq = searchreq + "<g:searchrequest xmlns:g=\"DAV:\">";
				searchreq = searchreq + "<g:sql>";
				searchreq = searchreq + "SELECT \"urn:schemas:calendar:dtstart\",\"urn:schemas:calendar:dtend\", ";
				searchreq = searchreq + "\"urn:schemas:calendar:organizer\",\"urn:schemas:calendar:subject\", \"urn:schemas:calendar:priority\", ";
				// Each configured URN is appended with a trailing comma, and instancetype then
				// closes the select list.
				for (int i = 0; i < inumber; i++) {
					searchreq = searchreq + "\"" + param[i] + "\", ";
				}
				searchreq = searchreq + "\"urn:schemas:calendar:instancetype\" ";
				searchreq = searchreq + "FROM Scope('SHALLOW TRAVERSAL OF \"" + calWebDAV + "\"') ";
				// The comparison signs are written as &gt; and &lt; because the SQL sits inside
				// the XML request body.
				searchreq = searchreq + "WHERE NOT \"urn:schemas:calendar:instancetype\" = 1 AND \"DAV:contentclass\" = 'urn:content-classes:appointment' ";
				// Items whose instancetype is 1 are excluded and only appointments qualify; an
				// item must start at or after start_time and end at or before end_time, so it lies
				// entirely within the range.
				searchreq = searchreq + "AND \"urn:schemas:calendar:dtstart\" &gt;= '" + start_time + "' AND \"urn:schemas:calendar:dtend\" &lt;='" + end_time + "' ";
				searchreq = searchreq + "ORDER BY \"urn:schemas:calendar:dtstart\" ASC";
				searchreq = searchreq + "</g:sql>";
				searchreq = searchreq + "</g:searchrequest>";

				//type of authentification
				CredentialCache wrCache = new CredentialCache();
				// Basic authentication with the configured user and password is registered for the
				// calendar URL.
				wrCache.Add(new Uri(calWebDAV), "Basic", new NetworkCredential(user, pwd, domain));
				//create headers and a webrequest object that supports webDAV SEARCH
				webRequest = (HttpWebRequest)WebRequest.Create(calWebDAV);
				webRequest.Credentials = wrCache;
				webRequest.Method = "SEARCH";

				//send request across network
				byte[] postdata = System.Text.Encoding.UTF8.GetBytes(searchreq);
				// ContentLength is set before the request stream is opened and equals the UTF-8
				// byte count, not the character count.
				webRequest.ContentLength = postdata.Length;
				webRequest.ContentType = "text/xml";
				Stream writeStream = webRequest.GetRequestStream();
				writeStream.Write(postdata, 0, postdata.Length);
				writeStream.Close();

				//get the response from the remote server
				webResponse = webRequest.GetResponse();
				Stream responseStream = webResponse.GetResponseStream();

				string response = "";
				using (StreamReader readStream = new StreamReader(responseStream)) {
					// After the raw text is logged, two strings are replaced before the XML is
					// parsed, so TAG settings have to use the replacement names.
					response = readStream.ReadToEnd();
					logFile.WriteLine("response:");
					logFile.WriteLine(response);
					logFile.WriteLine("");

					//trap for tag case problems
					response = response.Replace("0x8214", "myLabel");
					response = response.Replace("0x8586", "myContact");
				}

				XmlDocument xmlResponse = new XmlDocument();
				// A response that is not well-formed XML throws here and ends the run in the outer
				// catch.
				xmlResponse.LoadXml(response);

				XMLSettingOut.Formatting = Formatting.Indented;
				XMLSettingOut.WriteStartDocument(true);
				XMLSettingOut.WriteComment("BraraLin extractor for Microsoft Exchange");
				XMLSettingOut.WriteComment("XML Version=2.0");

				for (int i = 0; i < inumber; i++) {
					try {
						// One node list per parameter, found by tag name anywhere in the response;
						// a lookup error is logged and leaves that slot null.
						paramNodeList[i] = xmlResponse.GetElementsByTagName(paramval[i]);
					} catch (Exception e) {
						string mystr = "error getting " + paramString[i] + " error:" + e.Message;
						System.Console.WriteLine(mystr);
						logFile.WriteLine(mystr);
					}
				}
				// The fixed properties are looked up by their prefixed names, so they depend on
				// the d and a prefixes used in the response.
				dtstartNodeList = xmlResponse.GetElementsByTagName("d:dtstart");
				dtendNodeList = xmlResponse.GetElementsByTagName("d:dtend");
				organizerNodeList = xmlResponse.GetElementsByTagName("d:organizer");
				hrefNodeList = xmlResponse.GetElementsByTagName("a:href");

				XMLSettingOut.WriteStartElement("CALENDAR");
				// Parameter 0 drives the output: its node count is written as COUNT and bounds the
				// item loop, and every other list is indexed by the same position, so each list
				// must hold one node per item, in the same order.
				string countstr = Convert.ToString(paramNodeList[0].Count);
				XMLSettingOut.WriteAttributeString("COUNT", countstr);

				if (paramNodeList[0].Count > 0) {
					int indItem = 0;

					System.Console.WriteLine("Calendar items: " + paramNodeList[0].Count);
					logFile.WriteLine("Calendar items: " + paramNodeList[0].Count);

					string ContactElement = "";
					string MainCategory = "";
					string SubCategory = "";

					// EXTRA may also carry literal values for three keys, each written as [Key]
					// followed by a quoted value; the text between the first pair of single quotes
					// after the key is kept. For [MainCategory] = 'Sport' the value is Sport.
					if (extra != null && extra != "") {
						//ContactElement
						int pos = extra.IndexOf("[ContactElement]");
						if (pos != -1) {
							string rest = extra.Substring(pos);
							pos = rest.IndexOf('\'');
							if (pos != -1) {
								rest = rest.Substring(pos + 1);
								pos = rest.IndexOf('\'');
								if (pos != -1) {
									//verifier si y a pas un autre ContactElement
									string afterLiteral = rest.Substring(pos + 1);
									int repeatPos = afterLiteral.IndexOf("[ContactElement]");
									// If the key appears again after its quoted value, the problem
									// is reported and the value stays empty.
									if (repeatPos != -1) {
										string mystr;

										mystr = "error in Expression: " + extra;
										System.Console.WriteLine(mystr);
										logFile.WriteLine(mystr);

										mystr = "you can use only one time ContactElement";

										System.Console.WriteLine(mystr);
										logFile.WriteLine(mystr);
									} else {
										ContactElement = rest.Substring(0, pos);
									}
								}
							}
						}

						//MainCategory
						pos = extra.IndexOf("[MainCategory]");
						// MainCategory is extracted the same way.
						if (pos != -1) {
							string rest = extra.Substring(pos);
							pos = rest.IndexOf('\'');
							if (pos != -1) {
								rest = rest.Substring(pos + 1);
								pos = rest.IndexOf('\'');
								if (pos != -1) {
									//verifier si y a pas un autre MainCategory
									string afterLiteral = rest.Substring(pos + 1);
									int repeatPos = afterLiteral.IndexOf("[MainCategory]");
									if (repeatPos != -1) {
										string mystr;

										mystr = "error in Expression: " + extra;
										System.Console.WriteLine(mystr);
										logFile.WriteLine(mystr);

										mystr = "you can use only one time MainCategory";

										System.Console.WriteLine(mystr);
										logFile.WriteLine(mystr);
									} else {
										MainCategory = rest.Substring(0, pos);
									}
								}
							}
						}

						//SubCategory
						pos = extra.IndexOf("[SubCategory]");
						// SubCategory is extracted the same way.
						if (pos != -1) {
							string rest = extra.Substring(pos);
							pos = rest.IndexOf('\'');
							if (pos != -1) {
								rest = rest.Substring(pos + 1);
								pos = rest.IndexOf('\'');
								if (pos != -1) {
									//verifier si y a pas un autre SubCategory
									string afterLiteral = rest.Substring(pos + 1);
									int repeatPos = afterLiteral.IndexOf("[SubCategory]");
									if (repeatPos != -1) {
										string mystr;

										mystr = "error in Expression: " + extra;
										System.Console.WriteLine(mystr);
										logFile.WriteLine(mystr);

										mystr = "you can use only one time SubCategory";

										System.Console.WriteLine(mystr);
										logFile.WriteLine(mystr);
									} else {
										SubCategory = rest.Substring(0, pos);
									}
								}
							}
						}
					}

					// One pass per node of parameter 0; the handler below also reads indItem.
					while (indItem < paramNodeList[0].Count) {
						bool bPrint = true;
						if (extra != null && extra != "") {
							try {
								// The expression is parsed again for each item and gets a fresh
								// handler, which reads indItem when Evaluate runs and so sees the
								// current item.
								Expression myExp = new Expression(extra);
								myExp.EvaluateParameter += delegate(string name, ParameterArgs parameterArgs) {
									// Parameter names map to fixed slots: name, description,
									// room_name, Label, Category and Contact read slots 0 to 5, so
									// PARAM0 to PARAM5 must be configured in that order for these
									// names to resolve.
									if (name == "name") {
										if (paramNodeList[0][indItem] != null) {
											parameterArgs.Result = paramNodeList[0][indItem].InnerText;
										}
									}
									if (name == "description") {
										if (paramNodeList[1][indItem] != null) {
											parameterArgs.Result = paramNodeList[1][indItem].InnerText;
										}
									}
									if (name == "room_name") {
										if (paramNodeList[2][indItem] != null) {
											parameterArgs.Result = paramNodeList[2][indItem].InnerText;
										}
									}
									if (name == "Label") {
										if (paramNodeList[3][indItem] != null) {
											parameterArgs.Result = paramNodeList[3][indItem].InnerText;
										}
									}
									if (name == "Category") {
										if (paramNodeList[4][indItem] != null) {
											parameterArgs.Result = paramNodeList[4][indItem].InnerText;
										}
									}
									if (name == "Contact") {
										if (paramNodeList[5][indItem] != null) {
											parameterArgs.Result = paramNodeList[5][indItem].InnerText;
										}
									}
									// When a ContactElement value is configured, the handler
									// answers that literal if the item's contact text contains it
									// and the full contact text otherwise, so comparing
									// [ContactElement] with the quoted value succeeds for matching
									// items; with no configured value, Result is left unset.
									if (name == "ContactElement") {
										if (ContactElement != "") {
											if (paramNodeList[5][indItem] != null) {
												string val = paramNodeList[5][indItem].InnerText;
												if (val != null && val != "") {
													if (val.Contains(ContactElement)) {
														parameterArgs.Result = ContactElement;
													} else {
														parameterArgs.Result = paramNodeList[5][indItem].InnerText;
													}
												} else {
													parameterArgs.Result = paramNodeList[5][indItem].InnerText;
												}
											}
										}
									}
									// MainCategory and SubCategory test the Category slot: they
									// answer the configured literal on a match and an empty string
									// otherwise, including when the category text is empty.
									if (name == "MainCategory") {
										if (MainCategory != "") {
											if (paramNodeList[4][indItem] != null) {
												string val = paramNodeList[4][indItem].InnerText;
												if (val != null && val != "") {
													if (val.Contains(MainCategory)) {
														parameterArgs.Result = MainCategory;
													} else {
														parameterArgs.Result = "";
													}
												} else {
													parameterArgs.Result = "";
												}
											}
										}
									}
									if (name == "SubCategory") {
										if (SubCategory != "") {
											if (paramNodeList[4][indItem] != null) {
												string val = paramNodeList[4][indItem].InnerText;
												if (val != null && val != "") {
													if (val.Contains(SubCategory)) {
														parameterArgs.Result = SubCategory;
													} else {
														parameterArgs.Result = "";
													}
												} else {
													parameterArgs.Result = "";
												}
											}
										}
									}
								};


								// A non-boolean result, or any error while parsing or evaluating,
								// lands in the catch; bPrint then stays true and the item is
								// written.
								bPrint = (bool)myExp.Evaluate();
							} catch (Exception e) {
								string mystr;

								mystr = "error in Expression: " + extra;
								System.Console.WriteLine(mystr);
								logFile.WriteLine(mystr);

								mystr = " error:" + e.Message;
								System.Console.WriteLine(mystr);
								logFile.WriteLine(mystr);
							}
						}
						if (bPrint) {
							XMLSettingOut.WriteStartElement("ITEM");

							// Each parameter becomes a child element named by its NAME setting; a
							// missing node yields an empty element.
							for (int i = 0; i < inumber; i++) {
								if (paramNodeList[i][indItem] != null) {
									XMLSettingOut.WriteElementString(paramString[i], paramNodeList[i][indItem].InnerText);
									System.Console.WriteLine(paramString[i] + paramNodeList[i][indItem].InnerText);
								} else {
									XMLSettingOut.WriteElementString(paramString[i], "");
								}
							}

							// dtstart and dtend are indexed without a count check, converted to
							// local time and written in a fixed pattern.
							string str = dtstartNodeList[indItem].InnerText;
							DateTime dtItem = Convert.ToDateTime(str);
							DateTime dtLocal = dtItem.ToLocalTime();
							str = dtLocal.ToString("yyyy-MM-dd HH:mm:ss");
							XMLSettingOut.WriteElementString("start_time", str);

							str = dtendNodeList[indItem].InnerText;
							dtItem = Convert.ToDateTime(str);
							dtLocal = dtItem.ToLocalTime();
							str = dtLocal.ToString("yyyy-MM-dd HH:mm:ss");
							XMLSettingOut.WriteElementString("end_time", str);

							string organizer = "";

							try {
								// The organizer is optional: a list that is too short, or any
								// lookup error, gives an empty organizer.
								if (organizerNodeList != null && organizerNodeList.Count > indItem) {
									organizer = organizerNodeList[indItem].InnerText;
								} else {
									organizer = "";
								}
							} catch {
								organizer = "";
							}

							// Keeps only the first double-quoted part of the organizer, so "Front
							// Desk" <x> becomes Front Desk; text without quotes is written
							// unchanged.
							string pattern = @"""(?<name>.*?)""";
							Regex regex = new Regex(pattern, RegexOptions.None);
							Match m = regex.Match(organizer);
							if (m.Success && m.Groups["name"] != null) {
								organizer = m.Groups["name"].Value;
							}

							XMLSettingOut.WriteElementString("organizer", organizer);

							XMLSettingOut.WriteEndElement(); //ITEM

						}
						indItem++;
					}
				}
				// CALENDAR is closed even when no items were found, which leaves an element with
				// COUNT 0.
				XMLSettingOut.WriteEndElement(); //CALENDAR

				// clean up
				responseStream.Close();
				webResponse.Close();
			} catch (Exception e) {
				// Any failure in the request or output phase is logged here and ends the run; the
				// output file may then hold a partial document.
				System.Console.WriteLine(e.Message);
				logFile.WriteLine(e.Message);
			} finally {
				// Closing the writers flushes the output XML to disk and releases both files.
				if (XMLSettingOut != null) {
					XMLSettingOut.Close();
				}
				if (logFile != null) {
					logFile.Close();
				}
			}
		}
	}
}
