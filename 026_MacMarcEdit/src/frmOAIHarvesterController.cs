/*
 * Drives the OAI-PMH harvest window: it restores saved server settings, sends ListRecords or
 * GetRecord requests through the oai2 client, and turns each response into MARC by running the
 * chosen crosswalk stylesheet and then the MARCXML-to-MARC conversion of the MARC engine. Saved
 * queries go from harvester.txt into gQueries and the server combo box in LoadSearches, back into
 * the form fields in CmdServer_Activated, and are rewritten at the start of CmdProcess_Activated.
 * During a harvest each response passes through a chain of temporary files, and the MARC output of
 * every response is appended to one accumulating file. When the harvest ends, that file may pass
 * through the engine's character conversion, is handed to the calling editor through pCaller, and
 * a summary window reports record and token counts and any collected errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using System.IO;
using System.Text;
using oai2;

namespace Mac_MarcEdit
{
	// This controller class backs the forward declared in the XCode IDE
	// OAIHarvester window frame.  This window houses the MarcEdit OAI harvester
	[Register("frmOAIHarvesterController")]
	public class frmOAIHarvesterController : AppKit.NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmOAIHarvesterController(IntPtr handle) : base(handle) { }

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmOAIHarvesterController(NSCoder coder) : base(coder) { }

		// Call to load from the XIB/NIB file
		public frmOAIHarvesterController() : base("frmOAIHarvester") { }

		#endregion

		/// <summary>
		/// One entry per line of harvester.txt, each a string array of its tab-separated fields;
		/// entry positions match the item positions of cmdServer because LoadSearches adds to both
		/// in the same step.
		/// </summary>
		private ArrayList gQueries = new ArrayList();
		/// <summary>
		/// Editor that receives the finished harvest file via LoadFile; if it is null the final
		/// load throws, the empty catch at the end of CmdProcess_Activated swallows it, and nothing
		/// is shown.
		/// </summary>
		public frmMarcEditorController pCaller;
		/// <summary>
		/// Running total of harvested records, reset at the start of every harvest and shown in
		/// lbStatus.
		/// </summary>
		private int pRecs;
		/// <summary>
		/// Holds the text of the latest retry notice set in the harvest retry paths.
		/// </summary>
		private string pError = "";

		public override void AwakeFromNib()
		{
			Window.BackgroundColor = NSColor.White;

			// The helpers instance supplies the stylesheet and configuration folders and the label
			// sizing used below.
			var i = new helpers();
				
			base.AwakeFromNib();
			this.cmdClose.Activated += CmdClose_Activated;
			this.cmbMetadataPrefix.Activated += CmbMetadataPrefix_Activated;
			this.cmdServer.Activated += CmdServer_Activated;
			this.cmdProcess.Activated += CmdProcess_Activated;
			this.cmdDebugURL.Activated += CmdDebugURL_Activated;
			this.cmdGetRecordBatch.Activated += CmdGetRecordBatch_Activated;
			this.rdDefault.Activated += RdDefault_Activated;
			this.rdMSXML.Activated += RdMSXML_Activated;
			this.rdSaxon.Activated += RdSaxon_Activated;

			// The default crosswalk is the Dublin Core stylesheet, the same one
			// CmbMetadataPrefix_Activated picks for "dublin core".
			txtCrossWalkPath.StringValue = i.XSLTPath() + "OAIDCtoMARCXML.xsl";
			// Fills the server list and gQueries from the saved queries; the file is created empty
			// if it is missing.
			LoadSearches(i.ConfigPath() + "harvester.txt");
			i.SizeLabels(this.Window, null);

		}

		/// <summary>
		/// Makes the three XSLT engine buttons act as one radio group: the given button is turned
		/// on and the other two off; any other button changes nothing.
		/// </summary>
		private void ChangeXSLTEngine(NSButton obj)
		{
			if (obj == rdDefault)
			{
				rdMSXML.State = NSCellStateValue.Off;
				rdSaxon.State = NSCellStateValue.Off;
				rdDefault.State = NSCellStateValue.On;
			}
			else if (obj == rdSaxon)
			{
				rdMSXML.State = NSCellStateValue.Off;
				rdSaxon.State = NSCellStateValue.On;
				rdDefault.State = NSCellStateValue.Off;
			}
			else if (obj == rdMSXML)
			{
				rdMSXML.State = NSCellStateValue.On;
				rdSaxon.State = NSCellStateValue.Off;
				rdDefault.State = NSCellStateValue.Off;
			}
		}

		#region events

		private void RdSaxon_Activated(object sender, EventArgs e)
		{
			this.ChangeXSLTEngine(rdSaxon);
		}
		private void RdMSXML_Activated(object sender, EventArgs e)
		{
			this.ChangeXSLTEngine(rdMSXML);
		}
		private void RdDefault_Activated(object sender, EventArgs e)
		{
			this.ChangeXSLTEngine(rdDefault);
		}

		/// <summary>
		/// Appends the whole text of sSource to sDest, creating sDest if needed, using UTF-8
		/// without a byte order mark on both sides; the harvest calls it once per response so sDest
		/// collects every response's MARC output in order.
		/// </summary>
		private void AppendFile(string sSource, string sDest)
		{
			//our destination will most likely just be the tempfile
			var enc = new UTF8Encoding(false);

			var sr = new StreamReader(sSource, enc);
			StreamWriter output = new StreamWriter(sDest, true, enc);

			output.Write(sr.ReadToEnd());

			sr.Close();
			output.Close();
		}

		/// <summary>
		/// Shows the first ListRecords URL a harvest with the current fields would request, and
		/// copies it to the clipboard, without sending it.
		/// </summary>
		private void CmdDebugURL_Activated(object sender, EventArgs e)
		{
			var m = new helpers();
			string sURL = cmdServer.StringValue + "?verb=ListRecords&metadataPrefix=";
			// A resumption token replaces every other argument, as OAI-PMH requires, so the URL is
			// built from the server and token alone and the method returns early.
			if (txtResumptionToken.StringValue.Trim().Length != 0)
			{
				sURL = cmdServer.StringValue + "?verb=ListRecords&resumptionToken=" + txtResumptionToken.StringValue; ;
				m.MessageBox(this, "The URL Queried is: \n" + sURL + "\nThis URL has been copied to the clipboard if you wish to try navigating to the resource.", "", false, false);
				m.SetClipboardText(sURL);
				return;
			}

			string xOut = "";
			// Maps the combo labels to OAI metadataPrefix values, and any other text is sent as
			// typed; CmdProcess_Activated repeats this mapping, so both must change together.
			// Example: "MARC21XML" lowercases to "marc21xml" and becomes marc21.
			switch (cmbMetadataPrefix.StringValue.ToLower())
			{
				case ("dublin core"):
					xOut = "oai_dc";
					break;
				case ("oai marc"):
					xOut = "oai_marc";
					break;
				case ("mods"):
					xOut = "mods";
					break;
				case ("marc21xml"):
					xOut = "marc21";
					break;
				default:
					xOut = cmbMetadataPrefix.StringValue;
					break;
			}

			sURL = sURL + xOut;

			// from and until are added only when non-blank, and their text is appended exactly as
			// typed.
			if (txtStart.StringValue.Trim().Length > 0)
			{
				sURL = sURL + "&from=" + txtStart.StringValue;
			}
			if (txtEnd.StringValue.Trim().Length > 0)
			{
				sURL = sURL + "&until=" + txtEnd.StringValue;
			}
			m.MessageBox(this, "The URL Queried is: \n" + sURL + "\nThis URL has been copied to the clipboard if you wish to try navigating to the resource.", "", false, false);
			m.SetClipboardText(sURL);
		}

		/// <summary>
		/// Lets the user pick a text file of record identifiers; its path goes into
		/// txtGetRecordNumber, which CmdProcess_Activated treats as a batch list when the path
		/// names an existing file.
		/// </summary>
		private void CmdGetRecordBatch_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();

			string xIn = "";
			// Starts the dialog in the folder saved under settings/open in the XML settings,
			// falling back to the Desktop.
			cxmlini.GetSettings(m.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), ref xIn);

			string sPath = m.OpenDialog(sender, "Open File", xIn, new string[] { "txt" }, true);
			if (!string.IsNullOrEmpty(sPath)) 
				this.txtGetRecordNumber.StringValue = sPath;

		}

		/// <summary>
		/// Runs a complete harvest in four phases: save the current query to harvester.txt, fetch
		/// the first response (one GetRecord, a batch of GetRecord calls, or a first ListRecords
		/// page), follow resumption tokens one page at a time, then convert and load the
		/// accumulated MARC file. Every response goes from raw XML through the crosswalk to MARCXML
		/// and then to MARC before it is appended.
		/// </summary>
		private void CmdProcess_Activated(object sender, EventArgs e)
		{
			// xRecords counts resumption tokens followed; numRecords counts records fetched across
			// all responses.
			int xRecords = 0;
			int numRecords = 0;
			var mcode = new helpers();
			string resumptionToken = "";
			string Errors = "";
			// Identifiers still waiting in a batch GetRecord run; the first request loop repeats
			// while this list is non-empty.
			List<string> gBatchIDs = new List<string>();
			bool isBatchProcess = false;
			pRecs = 0;

			//make sure the path to the crosswalk exists
			if (!File.Exists(txtCrossWalkPath.StringValue))
			{
				mcode.MessageBox(this, "The defined crosswalk does not appear to exist.  Please verify that this file exists.", "", false, false);
				return;
			}

			lbStatus.StringValue = "Starting Processing...Prepping and making initial request....";

			string[] Params;
			int maxSearches = 0;

			// Engine codes stored in harvester.txt: 0 default, 1 MSXML, 2 Saxon;
			// CmdServer_Activated reads them back.
			string xTransform = "0";

			if (rdMSXML.State == NSCellStateValue.On)
			{
				xTransform = "1";
			}
			else if (rdSaxon.State == NSCellStateValue.On)
			{
				xTransform = "2";
			}

			string xProxy = "0";
			if ((bool)(this.ckProxy.State == NSCellStateValue.On))
			{
				xProxy = "1";
			}

			// The saved-query file is opened for overwrite before the server check, so an empty
			// server field leaves it empty. The current query is written first, with ten
			// tab-separated fields in the order CmdServer_Activated reads them.
			StreamWriter sw = new StreamWriter(mcode.ConfigPath() + "harvester.txt", false, System.Text.Encoding.UTF8);
			if (cmdServer.StringValue != "")
			{
				// With no list item selected the prefix text is saved, otherwise its index;
				// CmdServer_Activated tells the two apart by whether the field is numeric.
				if (cmbMetadataPrefix.SelectedIndex < 0)
				{
					sw.WriteLine(cmdServer.StringValue + "\t" + txtSetName.StringValue + "\t" + cmbMetadataPrefix.StringValue + "\t" + txtCrossWalkPath.StringValue + "\t" + txtStart.StringValue + "\t" + txtEnd.StringValue + "\t" + xTransform + "\t" + this.cmbUserAgent.StringValue + "\t" + this.txtTimeOUt.StringValue + "\t" + xProxy);
				}
				else
				{
					sw.WriteLine(cmdServer.StringValue + "\t" + txtSetName.StringValue + "\t" + cmbMetadataPrefix.SelectedIndex.ToString() + "\t" + txtCrossWalkPath.StringValue + "\t" + txtStart.StringValue + "\t" + txtEnd.StringValue + "\t" + xTransform + "\t" + this.cmbUserAgent.StringValue + "\t" + this.txtTimeOUt.StringValue + "\t" + xProxy);
				}

				// Keeps at most four older queries: with 7 saved entries only entries 0 to 3 are
				// looked at, with 3 entries all three are. An entry for the same server as the
				// current one is skipped, so that server is not listed twice.
				if (gQueries.Count >= 5)
				{
					maxSearches = 4;
				}
				else
				{
					maxSearches = gQueries.Count;
				}

				for (int i = 0; i < maxSearches; i++)
				{
					Params = (string[])gQueries[i];
					if (Params[0] != cmdServer.StringValue)
					{
						// Older entries are rewritten with only their first four fields, so their
						// dates, engine, user agent, timeout and proxy flag are not carried
						// forward.
						sw.WriteLine(Params[0] + "\t" + Params[1] + "\t" + Params[2] + "\t" + Params[3]);
					}
				}
			}
			sw.Close();


			// start processing
			maxSearches = 0;
			if (cmdServer.StringValue != "")
			{
				string mType = "";

				// Temp file roles: 0 raw OAI response of the current request, 1 MARCXML from the
				// crosswalk, 2 MARC from one response, 3 MARC of all responses so far; slot 4 is
				// filled during final conversion.
				string[] sHTemp = new string[5];
				//master file

				sHTemp[0] = mcode.GenerateTempFile();
				//marcxml
				sHTemp[1] = mcode.GenerateTempFile();

				//used for the conversion
				sHTemp[2] = mcode.GenerateTempFile();

				//used for the append
				sHTemp[3] = mcode.GenerateTempFile();
				UTF8Encoding enc = new UTF8Encoding(false);
				switch (cmbMetadataPrefix.StringValue.ToLower().Trim())
				{
					case ("dublin core"):
						mType = "oai_dc";
						break;
					case ("oai marc"):
						mType = "oai_marc";
						break;
					case ("mods"):
						mType = "mods";
						break;
					case ("marc21xml"):
						mType = "marc21";
						break;
					default:
						mType = cmbMetadataPrefix.StringValue;
						break;
				}
				int xErrors = 0;

				// With the default engine button on, the engine's XSLT setting is left as
				// CreateMARCEngine returned it.
				mengine60.mengine60 engine = mcode.CreateMARCEngine();

				if (rdMSXML.State == NSCellStateValue.On)
				{
					engine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
				}
				else if (rdSaxon.State == NSCellStateValue.On)
				{
					engine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.Saxon;
				}

				bool useProxy = false;
				if (xProxy == "1")
				{
					useProxy = true;
				}


				// First writer for the raw response; later requests open a new writer because each
				// pass closes this one after writing.
				sw = new StreamWriter(sHTemp[0], false, enc);
				oai2.ListMetadataFormats lt = new oai2.ListMetadataFormats();
				oai2.OAI o = new oai2.OAI(cmdServer.StringValue, useProxy);
				oai2.ListRecord r = null;
				oai2.Record rr = new oai2.Record();


				// The timeout field is in seconds: non-numeric text is reset to 150, and appending
				// "000" turns it into milliseconds, so "150" becomes 150000.
				if (!mcode.IsNumeric(this.txtTimeOUt.StringValue, ""))
				{
					txtTimeOUt.StringValue = "150";
				}

				o.Timeout = Convert.ToInt32(txtTimeOUt.StringValue + "000");
				if (cmbUserAgent.StringValue.Length > 0) 
					o.UserAgent = cmbUserAgent.StringValue;
				string xWalk;
				string mXML;
				do
				{
					// Request mode is chosen by priority: a record identifier or batch file in
					// txtGetRecordNumber, then a resumption token, then a fresh ListRecords with
					// prefix, set and date range.
					if (txtGetRecordNumber.StringValue.Length > 0)
					{
						// Text that is not an existing file path is taken as a single OAI
						// identifier.
						if (!File.Exists(txtGetRecordNumber.StringValue))
						{
							r = null;
							rr = o.GetRecord(txtGetRecordNumber.StringValue, mType);
						}
						else
						{
							//need to batch the request
							//make sure the file still exists
							isBatchProcess = true;
							// On the first pass the file is read into gBatchIDs, skipping blank
							// lines, and the first identifier is requested and removed; later
							// passes take the next one. Each pass appends its converted record to
							// slot 3, and the loop ends after the last identifier.
							if (gBatchIDs.Count == 0)
							{
								//build out a list of items to process
								foreach (string str in File.ReadAllLines(txtGetRecordNumber.StringValue, new UTF8Encoding(false)))
								{
									if (str.Trim().Length > 0)
									{
										gBatchIDs.Add(str);
									}
								}
								r = null;
								rr = o.GetRecord(gBatchIDs[0], mType);
								gBatchIDs.RemoveAt(0);
							}
							else 
							{
								//we're here because there're still records left to process
								r = null;
								rr = o.GetRecord(gBatchIDs[0], mType);
								gBatchIDs.RemoveAt(0);
								// The previous pass closed the writer, so it is reopened; false
								// means slot 0 is overwritten, not appended to.
								sw = new StreamWriter(sHTemp[0], false, enc);
							}
						}
					}
					else if (txtResumptionToken.StringValue.Length > 0)
					{
						oai2.ResumptionToken rt = new oai2.ResumptionToken();
						rt.resumptionToken = txtResumptionToken.StringValue;
						r = o.ListRecords(rt);
					}
					else
					{
						r = o.ListRecords(mType, txtSetName.StringValue, txtStart.StringValue, txtEnd.StringValue);
					}

					// A missing or blank response stops the whole harvest with a message, even in
					// batch mode, and nothing gathered so far is loaded.
					if ((object)o.RawXML == null)
					{
						lbStatus.StringValue = "";
						mcode.MessageBox(this, "No records were returned from " + cmdServer.StringValue, "", false, false);
						return;
					}
					else if (o.RawXML.Trim().Length == 0)
					{
						lbStatus.StringValue = "";
						mcode.MessageBox(this, "No records were returned from " + cmdServer.StringValue, "", false, false);
						return;
					}

					// In batch mode an OAI error is logged to Errors and its name blanked so the
					// run continues with the next identifier; a single request stops at the first
					// error.
					if (o.error.errorName != null)
					{
						if ((bool)isBatchProcess)
						{
							Errors = Errors + "Error generated by the OAI request.\nError Name: " + o.error.errorName + "\nError Description (if available): " + o.error.errorDescription + "\nRequest URL: " + o.RequestURL + "\n\n";
							o.error.errorName = "";
						}
						else
						{
							mcode.MessageBox(this, "Error generated by the OAI request.\nError Name: " + o.error.errorName + "\nError Description (if available): " + o.error.errorDescription, "", false, false);
							return;
						}
					}

					// GetRecord leaves r null, so each returned record counts as one; a
					// ListRecords page adds its own count.
					if (r != null)
					{
						numRecords = numRecords + r.count();
					}
					else if (rr != null)
					{
						numRecords = numRecords + 1;
					}
					pRecs = numRecords;
					lbStatus.StringValue = pRecs + " records processed...please wait.";
					mcode.DoEvents();
					// The whole raw response is written to slot 0 and the file closed before the
					// engine reads it.
					sw.WriteLine(o.RawXML);
					sw.Close();

					xWalk = txtCrossWalkPath.StringValue;
					mXML = "";
					mXML = clsGlobal.MARCXMLPath;
					// If the configured MARCXML stylesheet is missing but MARC21slim2Mnemonic.xsl
					// exists, that file is saved as the marcxml setting; clsGlobal.MARCXMLPath is
					// then read again.
					if ((bool)(!File.Exists(mXML) & File.Exists(mcode.XSLTPath() + "MARC21slim2Mnemonic.xsl")))
					{
						cxmlini.SaveSettings(mcode.XMLPath(), "xslt", "marcxml", mcode.XSLTPath() + "MARC21slim2Mnemonic.xsl");
					}
					mXML = clsGlobal.MARCXMLPath;

					string sSAX = "";
					cxmlini.GetSettings(mcode.XMLPath(), "settings", "marcxml_sax", "1", ref sSAX);
					// mXML is set to null when the marcxml_sax setting is "1", which is also its
					// default, or when the stylesheet file does not exist.
					if ((bool)(sSAX == "1" | !File.Exists(mXML)))
					{
						mXML = null;
					}

					// The non-short-circuit | still evaluates left to right, so xErrors is read
					// after the call has set it. A negative result or any reported error stops the
					// harvest; otherwise slot 0 becomes MARCXML in slot 1, then MARC in slot 2,
					// which is appended to slot 3.
					if (engine.ReadXMLtoXML(ref sHTemp[0], ref sHTemp[1], ref xWalk, out xErrors, null) < 0 | xErrors != 0)
					{
						mcode.MessageBox(this, "An Error has occurred while attempting to process the following file: " + sHTemp[0] + ".  \nDefined XSLT Error: \n" + engine.XSLTError + "\nProcess will stop.", "", false, false);
						return;
					}
					else
					{
						if (engine.ReadMARCXMLtoMARC(ref sHTemp[1], ref sHTemp[2], ref mXML, out xErrors) < 0 | xErrors != 0)
						{
							mcode.MessageBox(this, "An Error has occurred while attempting to process the following file: " + sHTemp[1] + ".  Process will stop.", "", false, false);
							return;
						}
						else
						{
							this.AppendFile(sHTemp[2], sHTemp[3]);
						}
					}

			
				} while (gBatchIDs.Count > 0);

				if ((object)r != null) 
					maxSearches = r.count();

				mcode.DoEvents();



				int errCount = 0;
				bool stopHarvest = false;

				// Only ListRecords results are followed further; GetRecord runs leave r null and
				// go straight to final conversion.
				if ((object)r != null)
				{
					// Outer loop: one pass per resumption token; a null or blank token ends the
					// harvest normally.
					while (r.token.resumptionToken != null)
					{
						if (r.token.resumptionToken.ToString().Trim().Length == 0)
						{
							break;
						}

						mcode.DoEvents();

						oai2.ResumptionToken xtoken = r.token;
						xRecords += 1;

						if (r.token.resumptionToken != null)
						{
							// Keeps an unescaped copy of the latest token only for the final
							// summary; the request itself sends r.token.
							if (r.token.resumptionToken.Length != 0)
								resumptionToken = mcode.UnEscapeString(r.token.resumptionToken);
						}

						// t remembers the page whose token is being followed, so a failed attempt
						// can restore r and resend the same token.
						oai2.ListRecord t = r;

						// Inner loop: retries one token request until it succeeds, runs out of
						// retries or hits a stop condition; a break without stopHarvest moves on
						// to the next token.
						while (true)
						{	// going back to the well for the next token
							try 
							{
								// If the previous attempt's server reported the description
								// "badresumptiontolken", the token is flagged as escaped before it
								// is resent.
								if ((object)o != null && (object)o.error != null && o.error.errorDescription != null && o.error.errorDescription.ToLower() == "badresumptiontolken")
								{
									//need to escape the request - begin retry loop
									r.token.IsEscaped = true;
								}

								// Each attempt opens a fresh writer on slot 0 and a fresh OAI
								// client with the current timeout and user agent, so nothing from
								// a failed attempt is reused.
								sw = new StreamWriter(sHTemp[0], false, enc);
								o = new oai2.OAI(cmdServer.StringValue, useProxy);
								if (!mcode.IsNumeric(this.txtTimeOUt.StringValue, ""))
								{
									txtTimeOUt.StringValue = "150";
								}

								o.Timeout = Convert.ToInt32(txtTimeOUt.StringValue + "000");
								if (cmbUserAgent.StringValue.Length > 0) 
									o.UserAgent = cmbUserAgent.StringValue;
								r = o.ListRecords(r.token);
								// Any non-null response resets errCount, so the retry limit
								// applies per token, not per harvest.
								if ((object)r != null)
								{
									errCount = 0;
									numRecords = numRecords + r.count();
									pRecs = numRecords;
									lbStatus.StringValue = pRecs + " records processed...please wait.";
									mcode.DoEvents();
									if (r.count() > 0)
									{
										if (o.RawXML != null)
										{
											if (o.RawXML.Length > 0)
											{
												sw.WriteLine(o.RawXML);
												sw.Close();
												if (engine.ReadXMLtoXML(ref sHTemp[0], ref sHTemp[1], ref xWalk, out xErrors, null) < 0 | xErrors != 0)
												{
													mcode.MessageBox(this, "An Error has occurred while attempting to process the following file: " + sHTemp[0] + ".  Process will stop.", "", false, false);
													return;
												}
												else
												{
													if (engine.ReadMARCXMLtoMARC(ref sHTemp[1], ref sHTemp[2], ref mXML, out xErrors) < 0 | xErrors != 0)
													{
														mcode.MessageBox(this, "An Error has occurred while attempting to process the following file: " + sHTemp[1] + ".  Process will stop.", "", false, false);
														return;
													}
													else
													{
														this.AppendFile(sHTemp[2], sHTemp[3]);
													}
												}

												// After a page is converted, a non-blank next token
												// ends the inner loop and the outer loop follows it;
												// otherwise the harvest ends with stopHarvest.
												maxSearches = r.count();
										
												if ((object)r != null) 
												{
													if (r.token.resumptionToken != null)
													{
														if (r.token.resumptionToken.ToString().Trim().Length != 0)
														{
															break;
														}
													}
												}
												stopHarvest = true;
												break;
											}
											else
											{
												sw.Close();
												stopHarvest = true;
												break;
											}
										}
										else
										{
											sw.Close();
											stopHarvest = true;
											break;
										}
									}
									else
									{
										//if we're here we may need to provide back an error
										if (r.token.resumptionToken != null)
										{
											// An empty page ends the harvest, and this message
											// replaces any text already in Errors.
											Errors = "ResumptionTokens still present, though no record data is present.  Stopping the harvest to prevent an infinite harvesting loop.";
										}
										else
										{
											Errors = "Harvesting has been interrupted.  No data was returned by the server.  Stopping the harvest to prevent an infinite harvesting loop.";
										}
										sw.Close();
										stopHarvest = true;
										break;
									}
								}
								else 
								{
									// A null result is retried: errCount 1, 2 and 3 each wait 3000
									// ms and restore r to t; the fourth failure makes errCount 4,
									// fails the check and ends the harvest, so one token gets at
									// most four attempts.
									sw.Close();
									errCount++;
									if ((object)t.token != null && errCount < 4)
									{
										if (errCount == 1)
										{
											pError = "OAI Error: resending request(1)";
											Thread.Sleep(3000);
										}
										else if (errCount == 2)
										{
											pError = "OAI Error: resending request(2)";
											Thread.Sleep(3000);
										}
										else if (errCount == 3)
										{
											pError = "OAI Error: resending request(3)";
											Thread.Sleep(3000);
										}
										r = t;
										continue;
									}
									if (o.error.errorName != null)
									{
										Errors = "Generated OAI Error: " + o.error.errorName + "\n";
									}
									stopHarvest = true;
									break;
								}
							}
							catch (System.TimeoutException tex) 
							{
								// Timeouts share errCount and the same three retries; once those
								// are used up, the summary is shown and the window closed at once,
								// returning before final conversion, so the harvested records are
								// not loaded into the editor.
								sw.Close();
								errCount++;
								if ((object)t.token != null && errCount < 4)
								{
									if (errCount == 1)
									{
										pError = "Connection Error: resending request(1)";
										Thread.Sleep(3000);
									}
									else if (errCount == 2)
									{
										pError = "Connection Error: resending request(2)";
										Thread.Sleep(3000);
									}
									else if (errCount == 3)
									{
										pError = "Connection Error: resending request(3)";
										Thread.Sleep(3000);
									}
									r = t;
									continue;
								}
								mcode.MessageBox(this, tex.ToString(), "", false, false);
								frmResultsController fResults = new frmResultsController();
								fResults.Window.Center();
								fResults.ShowWindow(this);
								if (o.error.errorName != null)
								{
									Errors = "Generated OAI Error (1): " + o.error.errorName;
								}
								fResults.LoadResultsScreen("Total Records Processed: " + numRecords + "\nResumptionToken's Processed: " + xRecords + "\nLast ResumptionToken Processed: " + resumptionToken + "\n" + Errors, frmResultsController.LOAD_TYPE.message_type);
								this.Close();
								return;
							}
							catch (System.Net.WebException web)
							{
								int wait = 3000;
								sw.Close();
							
								// For an HTTP 503 with a numeric Retry-After header, the wait uses
								// the server's value in seconds, so "120" gives 120000 ms; any
								// other web error waits 3000 ms.
								if ((int)web.Status == (int)WebExceptionStatus.ProtocolError)
								{
									HttpWebResponse response = web.Response as HttpWebResponse;
									if (response != null && (int)response.StatusCode == 503)
									{
										string retryAfter = response.Headers["Retry-After"];
										if (retryAfter != null && mcode.IsNumeric(retryAfter, ""))
										{
											wait = Convert.ToInt32(retryAfter) * 1000;
										}
									}
								}
								
								errCount++;
								if ((object)t.token != null && errCount < 4)
								{
									if (errCount == 1)
									{
										pError = "Connection Error: resending request(1)";
										Thread.Sleep(wait);
									}
									else if (errCount == 2)
									{
										pError = "Connection Error: resending request(2)";
										Thread.Sleep(wait);
									}
									else if (errCount == 3)
									{
										pError = "Connection Error: resending request(3)";
										Thread.Sleep(wait);
									}
									r = t;
									continue;
								}
								// Once retries are used up this path ends like the timeout path:
								// summary shown, window closed, final conversion skipped.
								mcode.MessageBox(this, web.ToString(), "", false, false);
								frmResultsController fResults = new frmResultsController();
								fResults.Window.Center();
								fResults.ShowWindow(this);
								if (o.error.errorName != null)
								{
									Errors = "Generated OAI Error (1): " + o.error.errorName;
								}
								fResults.LoadResultsScreen("Total Records Processed: " + numRecords + "\nResumptionToken's Processed: " + xRecords + "\nLast ResumptionToken Processed: " + resumptionToken + "\n" + Errors, frmResultsController.LOAD_TYPE.message_type);
								this.Close();
								return;
							} 
							catch (System.Exception ex)
							{
								// Any other exception is not retried: its text is added to Errors
								// and the harvest moves to final conversion with what was
								// collected.
								sw.Close();
								errCount++;
								if (o.error.errorName != null)
								{
									Errors = "Generated OAI Error (2): " + o.error.errorName;
								}
								Errors = Errors + "Inner Error: " + ex.ToString();
								stopHarvest = true;
								break;
							}

						}

						// stopHarvest carries a stop out of the inner loop so the outer token loop
						// ends too.
						if (stopHarvest)
						{
							break;
						}
					}
				} 


				try
				{
					// With the translate box on, slot 3 goes through CharacterConversion into slot
					// 4 and back through ReadMarc into slot 3; otherwise ReadMarc writes slot 4
					// and slot 3 is repointed to it. Either way slot 3 names the file to load.
					if (ckTranslateMARC8.State == NSCellStateValue.On)
					{
						sHTemp[4] = mcode.GenerateTempFile();
						engine.CharacterConversion(sHTemp[3], sHTemp[4], 1);
						engine.ReadMarc(ref sHTemp[4], ref sHTemp[3], out xErrors);
					}
					else
					{
						sHTemp[4] = mcode.GenerateTempFile();
						engine.ReadMarc(ref sHTemp[3], ref sHTemp[4], out xErrors);
						sHTemp[3] = sHTemp[4];
					}

					// Any exception in this block, including one from pCaller, is swallowed by the
					// empty catch below, which then skips the summary as well.
					pCaller.LoadFile(sHTemp[3], false, true, true);
		
					// Deletes the temporary files in slots 0 to 2; slot 3 is kept because the
					// editor has just loaded it.
					for (int i = 0; i < 4; i++)
					{
						try
						{
							if (i != 3)
							{
								if (File.Exists(sHTemp[i]))
								{
									File.Delete(sHTemp[i]);
								}
							}
						}
						catch
						{
						}
					}

					this.Close();

					// A banner line separates the counts from any error text in the summary.
					if (Errors.Trim().Length > 0)
					{
						Errors = "**************************\n\n" + Errors;
					}
					frmResultsController fResults = new frmResultsController();
					fResults.Window.Center();
					fResults.ShowWindow(this);
					fResults.LoadResultsScreen("Total Records Processed: " + numRecords + "\nResumptionToken's Processed: " + xRecords + "\nLast ResumptionToken Processed: " + resumptionToken + "\n" + Errors, frmResultsController.LOAD_TYPE.message_type);
				}
				catch
				{
				}
			}
			// Reached after a harvest that runs to the end, and at once when the server field is
			// empty.
			lbStatus.StringValue = "";
			mcode.DoEvents();
		}

		/// <summary>
		/// Fills the form from the saved query whose position in gQueries matches the chosen server
		/// item; typed text that matches no item gives index -1 and changes nothing.
		/// </summary>
		private void CmdServer_Activated(object sender, EventArgs e)
		{
			var i = new helpers();
			if (cmdServer.SelectedIndex >= 0 && (long)gQueries.Count > cmdServer.SelectedIndex)
			{
				string[] o = (string[])gQueries[(int)cmdServer.SelectedIndex];
				cmdServer.StringValue = o[0];
				txtSetName.StringValue = o[1];

				// Field 2 holds either a list index, which is selected directly, or a custom
				// prefix text, as written by CmdProcess_Activated.
				if (i.IsNumeric(o[2], "") == false)
				{
					cmbMetadataPrefix.StringValue = o[2];
				}
				else
				{
					cmbMetadataPrefix.SelectItem(Convert.ToInt32(o[2]));
				}

				txtCrossWalkPath.StringValue = o[3];
				// Entries with only four fields, such as the older ones CmdProcess_Activated
				// rewrites, get blank dates; a five-field entry fails on field 5 and the catch
				// clears both.
				if (o.Length > 4)
				{
					try
					{
						this.txtStart.StringValue = o[4];
						this.txtEnd.StringValue = o[5];
					}
					catch
					{
						this.txtStart.StringValue = "";
						this.txtEnd.StringValue = "";
					}
				}
				else
				{
					this.txtStart.StringValue = "";
					this.txtEnd.StringValue = "";
				}


				// Field 6 is the engine code 0, 1 or 2, and unknown values select the default
				// engine; FixRadios then turns the other two buttons off. Entries shorter than
				// seven fields leave the buttons as they are.
				if (o.Length > 6)
				{
					try
					{
						object x = o[6];
						switch (x)
						{
							case ("0"):
								rdDefault.State = NSCellStateValue.On;
								FixRadios(rdDefault);
								break;
							case ("1"):
								rdMSXML.State = NSCellStateValue.On;
								FixRadios(rdMSXML);
								break;
							case ("2"):
								rdSaxon.State = NSCellStateValue.On;
								FixRadios(rdSaxon);
								break;
							default:
								rdDefault.State = NSCellStateValue.On;
								FixRadios(rdDefault);
								break;
						}
					}
					catch
					{
						rdDefault.State = NSCellStateValue.On;
						FixRadios(rdDefault);
					}
				}

				// Fields 7 to 9 hold the user agent, the timeout in seconds and the proxy flag,
				// where only "1" turns the proxy on.
				if (o.Length > 7) 
				{
					try {
						object x = o[7];
						this.cmbUserAgent.StringValue = x.ToString();
					}
					catch 
					{
					}
				}

				if (o.Length > 8) 
				{
					try {
						this.txtTimeOUt.StringValue = o[8].ToString();
					}
					catch 
					{
					}
				}

				if (o.Length > 9) 
				{
					try {
						object x = o[9];
						if (x.ToString() == "1") 
						{
							this.ckProxy.State = NSCellStateValue.On;
						}
						else 
						{
							this.ckProxy.State = NSCellStateValue.Off;
						}
					}
					catch 
					{
					}
				}
			}
		}

		/// <summary>
		/// Turns off every engine button except obj; callers turn obj on themselves.
		/// </summary>
		private void FixRadios(NSButton obj)
		{

			NSButton[] o = new NSButton[] { rdDefault, rdMSXML, rdSaxon };
			foreach (NSButton b in o)
			{
				if (b != obj)
				{
					b.State = NSCellStateValue.Off;
				}
			}
		}

		/// <summary>
		/// Reads the saved queries: each line is split on tabs, its first field becomes a server
		/// item and the whole array goes into gQueries at the same position. A line whose item
		/// cannot be added is skipped in both, which keeps the positions aligned.
		/// </summary>
		private void LoadSearches(string sSource)
		{
			var i = new helpers();
			if (File.Exists(sSource))
			{
				string[] Temp;
				StreamReader sr = new StreamReader(sSource, System.Text.Encoding.UTF8);

				while (sr.Peek() > -1)
				{
					Temp = sr.ReadLine().Split("\t".ToCharArray());
					try
					{
						cmdServer.Add(NSObject.FromObject(Temp[0]));
						gQueries.Add(Temp);
					}
					catch 
					{
					}
				}
				sr.Close();
			}
			else
			{
				// A missing file is created empty so the next save and load find it; a failure to
				// create it is ignored.
				try
				{
					File.Create(sSource).Close();
				}
				catch { }
			}
		}

		/// <summary>
		/// Points the crosswalk field at the stylesheet for a known prefix label; any other text
		/// leaves the current path in place, so a custom crosswalk is kept.
		/// </summary>
		private void CmbMetadataPrefix_Activated(object sender, EventArgs e)
		{
			var i = new helpers();
			
			switch (cmbMetadataPrefix.StringValue.ToLower()) {
				case "dublin core":
					txtCrossWalkPath.StringValue = i.XSLTPath() + "OAIDCtoMARCXML.xsl";
					break;
				case "mods" :
					txtCrossWalkPath.StringValue = i.XSLTPath() + "OAIMODS2MARC21slim.xsl";
					break;
				case "oai marc" :
					txtCrossWalkPath.StringValue = i.XSLTPath() + "OAIMARC2MARC21slim.xsl";
					break;
				case "marc21xml" :
					txtCrossWalkPath.StringValue = i.XSLTPath() + "OAIMARC21XML.xsl";
					break;
			}

		}
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}
		#endregion

		//strongly typed window accessor
		public new frmOAIHarvester Window
		{
			get
			{
				return (frmOAIHarvester)base.Window;
			}
		}

		#region Outlets

		[Outlet]
		private NSButton ckHarvest2File { get; set; }

		[Outlet]
		private NSButton ckProxy { get; set; }

		[Outlet]
		private NSButton ckTranslateMARC8 { get; set; }

		[Outlet]
		private NSComboBox cmbMetadataPrefix { get; set; }

		[Outlet]
		private NSComboBox cmbUserAgent { get; set; }

		[Outlet]
		private NSButton cmdClose { get; set; }

		[Outlet]
		private NSButton cmdDebugURL { get; set; }

		[Outlet]
		private NSButton cmdGetRecordBatch { get; set; }

		[Outlet]
		private NSButton cmdOpen { get; set; }

		[Outlet]
		private NSButton cmdProcess { get; set; }

		[Outlet]
		private NSComboBox cmdServer { get; set; }

		[Outlet]
		private NSTextField lbStatus { get; set; }

		[Outlet]
		private NSButton rdDefault { get; set; }

		[Outlet]
		private NSButton rdMSXML { get; set; }

		[Outlet]
		private NSButton rdSaxon { get; set; }

		[Outlet]
		private NSTextField txtCrossWalkPath { get; set; }

		[Outlet]
		private NSTextField txtEnd { get; set; }

		[Outlet]
		private NSTextField txtGetRecordNumber { get; set; }

		[Outlet]
		private NSTextField txtResumptionToken { get; set; }

		[Outlet]
		private NSTextField txtSetName { get; set; }

		[Outlet]
		private NSTextField txtStart { get; set; }

		[Outlet]
		private NSTextField txtTimeOUt { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and clears its reference, so a second call does
		/// nothing.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (ckProxy != null)
			{
				ckProxy.Dispose();
				ckProxy = null;
			}

			if (ckHarvest2File != null)
			{
				ckHarvest2File.Dispose();
				ckHarvest2File = null;
			}

			if (ckTranslateMARC8 != null)
			{
				ckTranslateMARC8.Dispose();
				ckTranslateMARC8 = null;
			}

			if (cmbMetadataPrefix != null)
			{
				cmbMetadataPrefix.Dispose();
				cmbMetadataPrefix = null;
			}

			if (cmbUserAgent != null)
			{
				cmbUserAgent.Dispose();
				cmbUserAgent = null;
			}

			if (cmdClose != null)
			{
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (cmdDebugURL != null)
			{
				cmdDebugURL.Dispose();
				cmdDebugURL = null;
			}

			if (cmdGetRecordBatch != null)
			{
				cmdGetRecordBatch.Dispose();
				cmdGetRecordBatch = null;
			}

			if (cmdOpen != null)
			{
				cmdOpen.Dispose();
				cmdOpen = null;
			}

			if (cmdProcess != null)
			{
				cmdProcess.Dispose();
				cmdProcess = null;
			}

			if (cmdServer != null)
			{
				cmdServer.Dispose();
				cmdServer = null;
			}

			if (lbStatus != null)
			{
				lbStatus.Dispose();
				lbStatus = null;
			}

			if (rdDefault != null)
			{
				rdDefault.Dispose();
				rdDefault = null;
			}

			if (rdMSXML != null)
			{
				rdMSXML.Dispose();
				rdMSXML = null;
			}

			if (rdSaxon != null)
			{
				rdSaxon.Dispose();
				rdSaxon = null;
			}

			if (txtCrossWalkPath != null)
			{
				txtCrossWalkPath.Dispose();
				txtCrossWalkPath = null;
			}

			if (txtEnd != null)
			{
				txtEnd.Dispose();
				txtEnd = null;
			}

			if (txtGetRecordNumber != null)
			{
				txtGetRecordNumber.Dispose();
				txtGetRecordNumber = null;
			}

			if (txtResumptionToken != null)
			{
				txtResumptionToken.Dispose();
				txtResumptionToken = null;
			}

			if (txtSetName != null)
			{
				txtSetName.Dispose();
				txtSetName = null;
			}

			if (txtStart != null)
			{
				txtStart.Dispose();
				txtStart = null;
			}

			if (txtTimeOUt != null)
			{
				txtTimeOUt.Dispose();
				txtTimeOUt = null;
			}
		}

		#endregion
	}
}
