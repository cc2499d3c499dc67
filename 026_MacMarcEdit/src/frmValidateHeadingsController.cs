/*
 * Checks the name and subject headings of mnemonic MARC records against linked-data authority
 * services, reports what it finds, and can rewrite, tag or extract the records.
 * CmdProcess_Activated reads the source one record at a time and resolves each eligible heading
 * through the resolver. It caches every answer per service and heading, and counts found, missing
 * and variant headings. Depending on the checkboxes, it also writes a corrected copy of the
 * records, downloaded authority records and brief authority records. The zero-based numbers of
 * records with problem headings go into RecordIndex, which CmdExtract_Activated later uses to copy
 * those records into a new editor window, so a Process run has to come before Extract.
 */
using Foundation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Registers the controller with the Objective-C runtime under this name, so the window's XIB
	/// can create it and connect the outlets declared at the end of the class.
	/// </summary>
	[Register ("frmValidateHeadingsController")]
	public class frmValidateHeadingsController : NSWindowController
	{
		#region Private Variables
		/// <summary>
		/// Backing field for MarcEditor_Window. It is null unless LoadForm or the setter supplies
		/// an editor. At the end of processing its value decides whether changes go through the
		/// editor's undo or are copied straight over the source file.
		/// </summary>
		private frmMarcEditorController pCaller;
		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		private Dictionary<string, string> cache_index = new Dictionary<string, string>(100000);
        private Dictionary<string, string> uri_index = new Dictionary<string, string>(100000);
        /// <summary>
        /// Zero-based numbers of the records that had at least one problem heading in the last
        /// Process run. They are iCounter values, so the first record whose leader is read is 0.
        /// The list is replaced at the start of each run and sorted before Extract uses it.
        /// </summary>
        private ArrayList RecordIndex = new ArrayList();
		/// <summary>
		/// Tab-separated report built during Process. Each flagged record adds one line holding its
		/// number, then the colon-joined 1xx offender list, 6xx list and 7xx list. It is reset at
		/// the start of each run.
		/// </summary>
		private string sTabbed = "";
		/// <summary>
		/// Set from each record's leader as it is read. It is used later in the same record, when
		/// corrected headings are converted and when brief authorities choose their leader encoding
		/// character, so it reflects the record currently being processed.
		/// </summary>
		private bool isMARC8 = true;
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public frmValidateHeadingsController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmValidateHeadingsController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmValidateHeadingsController () : base ("frmValidateHeadings")
		{
		}
		#endregion

		/// <summary>
		/// Runs once the XIB is loaded and the outlets are connected. It hides the cache checkbox,
		/// attaches the button and checkbox handlers, and then lets the helper size the window's
		/// labels.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			this.ckDeleteLocalCache.Hidden = true;

			// Wire handlers
			this.cmdClose.Activated +=new EventHandler(CmdClose_Activated);
			// The handlers can only fire after this wiring, so every handler below can use the
			// outlets.
			this.cmdOpen.Activated += new EventHandler(CmdOpen_Activated);
			this.cmdProcess.Activated += new EventHandler(CmdProcess_Activated);
			this.cmdExtract.Activated += new EventHandler(CmdExtract_Activated);
			this.cmdSaveDelimited.Activated += new EventHandler(CmdSaveDelimited_Activated);
			this.ckGenerateBriefAuthorities.Activated += new EventHandler(CkGenerateBriefAuthorities_Activated);


			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		/// <summary>
		/// Toggles the brief-authority output controls. With the checkbox on, the path field, its
		/// label and its save button are shown; with it off, all three are hidden. buildAuthorities
		/// holds the Hidden value, not whether authorities are built.
		/// </summary>
		private void CkGenerateBriefAuthorities_Activated(object sender, EventArgs e)
		{
			bool buildAuthorities = false;
			if (this.ckGenerateBriefAuthorities.State == NSCellStateValue.On)
			{
				buildAuthorities = false;
			}
			else
			{
				buildAuthorities = true;
			}

			txtAuthorities.Hidden = buildAuthorities;
			lbAuthorities.Hidden = buildAuthorities;
			cmdAuthoritiesSave.Hidden = buildAuthorities;
		}

		private void CmdSaveDelimited_Activated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Copies every record whose number is in RecordIndex into a new mnemonic file and opens
		/// that file in a fresh editor window. It has something to copy only after
		/// CmdProcess_Activated has filled RecordIndex; with no entries it just tells the user that
		/// nothing is tagged.
		/// </summary>
		private void CmdExtract_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			mengine60.mengine60 mEngine = h.CreateMARCEngine();
			String sTempFile = "";

			if (RecordIndex.Count > 0)
			{
				// Output order still follows the source, because records are written as the file
				// is read and are only tested for membership in the list.
				RecordIndex.Sort();
				String sSource = this.txtSource.StringValue;

				// The editor placeholder is matched case-insensitively. The editor content is
				// saved to a temp file so it can be read like any other source.
				if (sSource.ToLower() == "[marceditor]")
				{
					sTempFile = h.GenerateTempFile();
					MarcEditor_Window.SaveFile(sTempFile, false, false);
					sSource = sTempFile;
				}
				else
				{
					// A binary MARC source is first converted by the engine into a mnemonic temp
					// file, because the loop below splits records on the blank lines of text.
					if (h.IsMARC(sSource))
					{
						string tmpFile = h.GenerateTempFile();

                        int i = 0;
						mEngine.ReadMarc(ref sSource, ref tmpFile, out i);
						sSource = tmpFile;
					}
				}

				// The extracted records go to a new temp file with the .mrk extension, which is
				// then loaded into the new editor.
				String sOut = h.GenerateTempFile() + ".mrk";
				StreamReader sr = new StreamReader(sSource, System.Text.Encoding.GetEncoding(1252), false);
				StreamWriter sw = new StreamWriter(sOut, false, System.Text.Encoding.GetEncoding(1252));

				// iCount numbers the records in the order their blocks end, starting at 0, so it
				// lines up with Process's numbering when each block holds one leader. Example:
				// with RecordIndex {0, 2}, the first and third records are written and the second
				// is skipped.
				int iCount = 0;
				String sLine = "";
				String sData = "";
				while(sr.Peek() > -1)
				{
					sLine = sr.ReadLine();
					// A record ends at a blank line, or when the line just read was the last in
					// the file. Runs of blank lines do not advance iCount, because an empty sData
					// is ignored.
					if (sLine.Trim().Length == 0 || sr.Peek() == -1)
					{						
						if (sData.Length > 0)
						{
							if (RecordIndex.Contains(iCount))
							{
								// WriteLine adds a newline after the record's own trailing
								// newline, which leaves a blank separator line between the written
								// records.
								sw.WriteLine(sData);
							}

							sData = "";
							iCount++;
						}
					}
					else
						sData += sLine + Environment.NewLine;
				}

				sr.Close();
				sw.Close();

				// The result opens in a separate editor window, so the window that supplied the
				// source is not changed by the extraction.
				frmMarcEditorController MarcEditor = new frmMarcEditorController();
				MarcEditor.LoadWindow();
				MarcEditor.LoadFile(sOut, true, true, false);
				MarcEditor.Window.Center();
				MarcEditor.ShowWindow(this);

                h.MessageBox(this, "Files have been extracted", "Record Extractions", false, false);
                return;
			}

			h.MessageBox(this, "No records are tagged to be extracted.", "Record Extractions", false, false);
		}

		/// <summary>
		/// Validates every heading in the source and builds the report. Records are read as UTF-8
		/// mnemonic text and split on blank lines. Each heading line whose tag has a rule is
		/// resolved through the resolver, using a cache that lives only for this run. Counters and
		/// per-record lists then feed the summary, the tab-delimited rows and RecordIndex, along
		/// with the optional corrected copy, the LC download file and the brief authority file.
		/// Each call starts again with empty caches and lists.
		/// </summary>
		private void CmdProcess_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			// Two-level cache for this run. It is keyed by resolver service, and each value is a
			// Hashtable from normalized heading text to the metadata Hashtable the resolver
			// filled. A heading repeated across records is therefore looked up only once per
			// service.
			Hashtable authority_headings = new Hashtable();
			RecordIndex = new ArrayList();
			// Headings already queued for a brief authority in this run, keyed by normalized
			// heading, so each one is generated at most once across all records.
			Hashtable generated_headings = new Hashtable();
			// Bib heading lines queued during the current record for brief authorities. They are
			// turned into authority records and cleared when the record ends.
			ArrayList alNew = new ArrayList();
			string sRecord = "";
			// Per-record report sections for records that had variants or report messages. The
			// summary is put in front of them when the run ends.
			string ProcessOutput = "";
			// Colon-joined heading lists for the current record, split into 1xx offenders, 7xx
			// headings and 6xx headings. They are reset at each record end and copied into sTabbed
			// when the record is flagged. Authority1xx instead collects the newline-separated
			// not-found and generated messages for the report.
			string Offenders6xx = "";
			string Authority1xx = "";
			string Authority7xx = "";
			string NONVariant6xx = "";
			string sSubject = "";
			sTabbed = "";

			// dblTotal sums the seconds spent on each lookup, cache hits included, and iHits
			// counts the lookups. Their ratio is the average response time shown in the report.
			double dblTotal = 0;
			int iHits = 0;
			int i1xxFound = 0;
			int i6xxFound = 0;
			int i7xxFound = 0;
			int i1xxNot = 0;
			int i6xxNot = 0;
			int i7xxNot = 0;
			int i1xxVariant = 0;
			int i6xxVariant = 0;
			int i7xxVariant = 0;
            // iExtractCount rises at every blank line and at the last line of the file, and is
            // reported as the total records. iCleanCount counts the record ends that were not
            // flagged, and iOffCount the flagged ones.
            int iCleanCount = 0;
            int iOffCount = 0;
            int iExtractCount = 0;

            string strTitle = "";
			// Set when any heading in the current record is missing or is a variant that was not
			// corrected. At the record end it decides whether the record goes into RecordIndex and
			// sTabbed.
			bool bExtract = false;

			DateTime StartTime = DateTime.Now;
			DateTime EndTime;
			
			// Field rules keyed by three-character tag, loaded from the linked-data profile. A
			// heading whose tag has no rule is never looked up.
			Hashtable rules = new Hashtable();

			String internalRule = "";
			meedit60.meedit60 med = help.CreateMEditObject(null);

            med.MARCEDIT_VERSION = clsGlobal.VERSION_NUMBER;

            // The profile is read from the config path. The shadow-path copy replaces it when the
            // config copy is missing, or when both exist with different sizes and the shadow copy
            // was written later. Any IO error here is swallowed, including the one raised when a
            // missing shadow file's length is read, and the existing config copy or the built-in
            // rules are used.
            FileInfo fi = new FileInfo(help.ConfigPath() + "linked_data_profile.xml");
            FileInfo fi2 = new FileInfo(help.ShadowPath() + "linked_data_profile.xml");
            try
            {   
                if ((File.Exists(help.ConfigPath() + "linked_data_profile.xml")) == false)
                {
                    if ((File.Exists(help.ShadowPath() + "linked_data_profile.xml")) == true)
                    {
                        File.Copy(help.ShadowPath() + "linked_data_profile.xml", help.ConfigPath() + "linked_data_profile.xml", true);
                    }
                }
                else if (fi.Length != fi2.Length)
                {
                    if (fi.LastWriteTime < fi2.LastWriteTime)
                    {
                        //The shadow is newer, copy shadow to config
                        File.Copy(help.ShadowPath() + "linked_data_profile.xml", help.ConfigPath() + "linked_data_profile.xml", true);
                    }
                }
            }
            catch
            {
            }


            // internalRule stays empty when no config profile exists. File.Exists is false for an
            // empty path, so in that case the engine's built-in rules are loaded.
            if ((File.Exists(help.ConfigPath() + "linked_data_profile.xml")))
            {
                internalRule = help.ConfigPath() + "linked_data_profile.xml";
            }

            String sFile;
            // LoadRules fills rules in both branches. Here it receives the location returned by
            // ReturnInternalRulesFile; in the other branch it receives the profile's text.
            if (File.Exists(internalRule) == false)
            {
                sFile = med.ReturnInternalRulesFile();
                med.LoadRules(sFile, ref rules);
            }
            else
            {
                StreamReader srRules = new StreamReader(internalRule, System.Text.Encoding.UTF8);
                string ctx_data = srRules.ReadToEnd();
                srRules.Close();
                med.LoadRules(ctx_data, ref rules);
            }

            string sSource = this.txtSource.StringValue;
            StreamWriter sw_brief = null;
            StreamWriter sw = null;
            StreamWriter sw_lc = null;
            string sDownloadFile = "";
            // The LC download writer is created only when the box is checked and the dialog
            // returns a non-empty path; otherwise it stays null.
            if (this.ck_downloadLC.State == NSCellStateValue.On)
            {
                sDownloadFile = help.SaveDialog(this.Window, "Save LC Authorities to File", System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), new string[] { "mrc", "txt" });
                if (sDownloadFile.Trim().Length > 0)
                {
                    // Downloaded authority records are written as UTF-8 without a byte-order mark.
                    sw_lc = new StreamWriter(sDownloadFile, false, new System.Text.UTF8Encoding(false));
                }
            }


            // Brief authorities are written only when the option is on and a target path has been
            // typed. The file is deleted at the end if nothing was written to it.
            if (this.ckGenerateBriefAuthorities.State == NSCellStateValue.On && this.txtAuthorities.StringValue.Length > 0)
            {
                sw_brief = new StreamWriter(txtAuthorities.StringValue, false, new UTF8Encoding(false));
            }                

            String sTempFile = "";

            // When bound to an editor, its content is saved to a temp file. The helper reconciles
            // the editor with that file, the editor is repaged when the helper reports a change,
            // and the temp file becomes the source.
            if (sSource.ToLower() == "[marceditor]")
            {
                var sNewQMSet = help.GenerateTempFile();
                MarcEditor_Window.SaveFile(sNewQMSet, false, false);
                if (help.UpdateModFile(MarcEditor_Window, sNewQMSet, null))
                {
                    MarcEditor_Window.RePageDocument(sNewQMSet);
                }
                sSource = sNewQMSet;
            }

            // A corrected copy is produced when variants are to be corrected or URIs added. Every
            // record is rewritten into this temp file, which is later handed to the editor's undo
            // or copied over the source.
            if (this.ckCorrectVariants.State == NSCellStateValue.On || this.ckAddUris.State == NSCellStateValue.On)
            {
                sTempFile = help.GenerateTempFile();
                sw = new StreamWriter(sTempFile, false, new UTF8Encoding(false));
            }

			// One resolver instance serves all lookups and normalizations in the run.
			melinked_data.resolve_element element_resolver = new melinked_data.resolve_element();
            element_resolver.MARCEDIT_VERSION = clsGlobal.VERSION_NUMBER;


            mengine60.mengine60 mEngine = help.CreateMARCEngine();
            // The source is read as UTF-8 mnemonic text, one field per line.
            StreamReader sr = new StreamReader(sSource, System.Text.Encoding.UTF8, false);

            String sLine = "";
            String sTempRecord = "";
            // Incremented at each leader line, so the first record is numbered 0. These numbers
            // are used in RecordIndex, sTabbed and the report sections.
            Int32 iCounter = -1;
            // URI from the most recent lookup. Each lookup branch assigns it before it is compared
            // with the line.
            String sLiveURI = "";

            while (sr.Peek() > -1)
            {
                sLine = sr.ReadLine();
                // A blank line, or the last line of the file, closes the current record. Its
                // report text, flags, corrected copy and queued authorities are flushed, and all
                // per-record state is reset.
                if (sLine.Trim().Length == 0 || sr.Peek() == -1)
                {
                    // Only records with variant text in sRecord, or messages in Authority1xx, get
                    // a section in the report.
                    if (sRecord.Trim().Length > 0 || Authority1xx.Length > 0)
                    {
                        ProcessOutput = ProcessOutput + "Record #" + iCounter.ToString() + System.Environment.NewLine + sRecord + Authority1xx + System.Environment.NewLine;
                    }

                    iExtractCount++;

                    
                    if (bExtract == false)
                    {   
                        iCleanCount++;
                    }
                    else
                    {
                        // A flagged record adds one tab-separated row and adds its number to
                        // RecordIndex. Example: record 4 with one missing 600 heading 'Smith,
                        // John' gives the row '4', empty, 'Smith, John:', empty, with tabs between
                        // them.
                        sTabbed = sTabbed + iCounter.ToString() + "\t" + Offenders6xx + "\t" + NONVariant6xx + "\t" + Authority7xx + System.Environment.NewLine;
                        RecordIndex.Add(iCounter);
                        iOffCount++;
                    }

                    if (this.ckCorrectVariants.State == NSCellStateValue.On || this.ckAddUris.State == NSCellStateValue.On)
                    {
                        // The rewritten record is written whether or not anything changed, so the
                        // copy keeps every record in its original order. WriteLine supplies the
                        // blank line that separates records.
                        sw.WriteLine(sTempRecord);
                    }

                    if (alNew.Count > 0)
                    {
                        // Each queued heading becomes a brief authority record. The leader gets
                        // 'a' when this record's leader marked it as Unicode, and a blank
                        // otherwise. An empty result, or a missing brief file, writes nothing.
                        foreach(string sHeading in alNew)
                        {
                            string encodingType = " ";
                            if (isMARC8 == false)
                            {
                                encodingType = "a";
                            }

                            string sNewAuthority = this.BuildAuthority(sHeading, strTitle, encodingType);
                            if (!String.IsNullOrEmpty(sNewAuthority) && sw_brief != null)
                            {
                                sw_brief.WriteLine(sNewAuthority);
                            }
                        }

                        alNew.Clear();
                    }

                    NONVariant6xx = "";
                    Offenders6xx = "";
                    Authority7xx = "";
                    Authority1xx = "";
                    sRecord = "";
                    sTempRecord = "";
                    bExtract = false;
                }
                else
                {
                    // The first four characters of a mnemonic line are '=' plus the tag. The
                    // indicators sit at positions 6 and 7, and subfield data starts at position 8;
                    // all the Substring calls below rely on this layout.
                    string fld = sLine.Substring(0, 4);
                    switch (fld)
                    {
                        case "=245":

                            // The title is stripped of subfield codes and kept for the 670 of any
                            // brief authority. Brief authorities are built at the record end, so a
                            // 245 that comes after the heading still supplies the title.
                            strTitle = sLine.Substring(8);
                            strTitle = NormalizeMARC(strTitle);
                            break;
                        case "=LDR":
                        case "=ldr":
                        case "=000":

                            // Position 15 of the line is leader position 9, after '=LDR' and two
                            // spaces. MARC 21 stores the character coding scheme there: 'a' means
                            // Unicode, and anything else is treated as MARC-8.
                            if (sLine.Substring(15, 1) == "a")
                            { isMARC8 = false; }
                            else
                            { isMARC8 = true; }

                            // With correction on, the leader starts a fresh copy of the record,
                            // and sLine is cleared so the shared append at the end of the loop
                            // does not add it twice. Otherwise the copy restarts empty, and that
                            // append adds the leader when URIs are being added.
                            if (this.ckCorrectVariants.State == NSCellStateValue.On)
                            {
                                sTempRecord = sLine + System.Environment.NewLine;
                                sLine = "";
                            }
                            else
                            {
                                sTempRecord = "";
                            }

                            // Each leader advances the record number and updates the status label
                            // before any of the record's headings are looked up.
                            iCounter++;
                            lbStatus.StringValue = "Processing Record #" + iCounter.ToString() + "...Please wait.";
                            help.DoEvents();
                            break;

                        // Name, uniform title and added-entry headings, looked up only when the
                        // 1xx option is on.
                        case "=100":
                        case "=110":
                        case "=111":
                        case "=130":
                        case "=600":
                        case "=610":
                        case "=611":
                        case "=700":
                        case "=710":
                        case "=711":
                        case "=730":


                            if (this.ckAuthorize1xx.State == NSCellStateValue.On)
                            {
                                // Skips 6xx name headings whose second indicator is not 0, and any
                                // tag without a profile rule. The break still lets the unchanged
                                // line be appended to the corrected copy.
                                if ((sLine.Substring(0, 2) == "=6" && sLine.Substring(7, 1) != "0") || rules.ContainsKey(sLine.Substring(1, 3)) == false)
                                {
                                    break;
                                }

                                meedit60.BibFrameTools.FIELD_RULE fr = (meedit60.BibFrameTools.FIELD_RULE)rules[sLine.Substring(1, 3)];

                                // Headings 100, 600, 610 and 700 are normalized with the third
                                // argument true; the other tags use false. When only subfield a is
                                // requested, 600 and 610 still keep subfields a, b, c, d, q, n, p
                                // and t, while 611 falls back to subfield a alone.
                                if (sLine.Substring(0, 3) == "=10" || sLine.Substring(0, 3) == "=60" || sLine.Substring(0, 4) == "=610" || sLine.Substring(0, 3) == "=70")
                                {
                                    if ((sLine.Substring(0, 3) == "=60" || sLine.Substring(0, 4) == "=610") && ckAuthorizeOnlySubfieldA.State == NSCellStateValue.On)
                                    {
                                        sSubject = element_resolver.NormalizeNameEx(sLine.Substring(8), "abcdqnpt", true);
                                    }
                                    else
                                    {
                                        sSubject = element_resolver.NormalizeNameEx(sLine.Substring(8), fr.subfield, true);
                                    }
                                }
                                else if (sLine.Substring(0, 2) == "=6" && ckAuthorizeOnlySubfieldA.State == NSCellStateValue.On)
                                {
                                    sSubject = element_resolver.NormalizeNameEx(sLine.Substring(8), "a", false);
                                }
                                else
                                {
                                    sSubject = element_resolver.NormalizeNameEx(sLine.Substring(8), fr.subfield, false);
                                }
                                   

                                // A '{' in the normalized heading sends it through ConvertToUTF8
                                // before lookup, so the converted text is also the cache key.
                                if (sSubject.IndexOf("{") > -1)
                                {
                                    sSubject = this.ConvertToUTF8(sSubject);
                                }

                                // Lookup time is measured from here, for cache hits as well as
                                // live requests.
                                Hashtable subject_metadata = new Hashtable();
                                var start = DateTime.Now;
                                melinked_data.resolve_element.LinkResolverService service_id = melinked_data.resolve_element.LinkResolverService.None;
                                // A rule with a second-indicator '0' entry names the vocabulary
                                // whose service is used; otherwise the service starts as None.
                                if (fr.ind2 != null && fr.ind2.ContainsKey("0"))
                                {
                                    service_id = med.GetVocabService(fr.ind2["0"].ToString());
                                }

                                // Topical and place rules always use HeadingsFromWeb. Like every
                                // lookup below, a service seen for the first time gets its own
                                // heading table. A heading already in that table reuses its stored
                                // metadata and URI without a request. Any other heading is
                                // resolved and stored, and if LC download is on and a URI came
                                // back, that authority is downloaded and appended to the download
                                // file. Each heading is therefore downloaded at most once per
                                // service per run.
                                if (fr.special_instructions == meedit60.BibFrameTools.processing_instructions.TopicalPlaces)
                                {
                                    service_id = melinked_data.resolve_element.LinkResolverService.HeadingsFromWeb;
                                    if (authority_headings.ContainsKey(service_id) == false)
                                    {
                                        // The empty table added here is replaced a few lines below
                                        // by heading_result, which already holds this first
                                        // heading.
                                        authority_headings.Add(melinked_data.resolve_element.LinkResolverService.HeadingsFromWeb, new Hashtable());                                         
                                        sLiveURI = element_resolver.ResolveTerm(sSubject, melinked_data.resolve_element.LinkResolverService.HeadingsFromWeb, String.Empty, ref subject_metadata, "", "", null);
                                        Hashtable heading_result = new Hashtable();
                                        heading_result.Add(sSubject, subject_metadata);

                                        if (this.ck_downloadLC.State == NSCellStateValue.On)
                                        {
                                            if (subject_metadata["X-URI"] != null)
                                            {
                                                sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                            }
                                        }

                                        authority_headings[service_id] = heading_result;
                                    }
                                    else
                                    {
                                        if (((Hashtable)authority_headings[service_id]).ContainsKey(sSubject))
                                        {
                                            subject_metadata = (Hashtable)((Hashtable)authority_headings[service_id])[sSubject];
                                            sLiveURI = ((String)subject_metadata["X-URI"]);
                                        }
                                        else
                                        {
                                            sLiveURI = element_resolver.ResolveTerm(sSubject, melinked_data.resolve_element.LinkResolverService.HeadingsFromWeb, String.Empty, ref subject_metadata, "", "", null);
                                            Hashtable heading_result = (Hashtable)authority_headings[service_id];
                                            heading_result.Add(sSubject, subject_metadata);

                                            authority_headings[service_id] = heading_result;

                                            if (this.ck_downloadLC.State == NSCellStateValue.On)
                                            {
                                                if (subject_metadata["X-URI"] != null)
                                                {
                                                    sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Name and conference rules with no vocabulary service fall
                                    // back to WorldCatPersonalNames. Name rules that do name a
                                    // service use it, going through the same cache steps.
                                    if (fr.special_instructions == meedit60.BibFrameTools.processing_instructions.Names || fr.special_instructions == meedit60.BibFrameTools.processing_instructions.NameConference)
                                    {
                                        if (service_id == melinked_data.resolve_element.LinkResolverService.None)
                                        {
                                            service_id = melinked_data.resolve_element.LinkResolverService.WorldCatPersonalNames;
                                            if (authority_headings.ContainsKey(service_id) == false)
                                            {
                                                authority_headings.Add(melinked_data.resolve_element.LinkResolverService.WorldCatPersonalNames, new Hashtable());

                                                sLiveURI = element_resolver.ResolveTerm(sSubject, melinked_data.resolve_element.LinkResolverService.WorldCatPersonalNames, String.Empty, ref subject_metadata, "", "", null);
                                                Hashtable heading_result = new Hashtable();
                                                heading_result.Add(sSubject, subject_metadata);

                                                authority_headings[service_id] = heading_result;

                                                if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    if (subject_metadata["X-URI"] != null)
                                                    {
                                                        sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (((Hashtable)authority_headings[service_id]).ContainsKey(sSubject))
                                                {
                                                    subject_metadata = (Hashtable)((Hashtable)authority_headings[service_id])[sSubject];
                                                    sLiveURI = ((String)subject_metadata["X-URI"]);
                                                }
                                                else
                                                {
                                                    sLiveURI = element_resolver.ResolveTerm(sSubject, melinked_data.resolve_element.LinkResolverService.WorldCatPersonalNames, String.Empty, ref subject_metadata, "", "", null);

                                                    Hashtable heading_result = (Hashtable)authority_headings[service_id];
                                                    heading_result.Add(sSubject, subject_metadata);

                                                    authority_headings[service_id] = heading_result;
                                                    if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                    {
                                                        if (subject_metadata["X-URI"] != null)
                                                        {
                                                            sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (authority_headings.ContainsKey(service_id) == false)
                                            {
                                                authority_headings.Add(service_id, new Hashtable());
                                                sLiveURI = element_resolver.ResolveTerm(sSubject, service_id, "",
                                                    ref subject_metadata, "", "", null);
                                                Hashtable heading_result = new Hashtable();
                                                heading_result.Add(sSubject, subject_metadata);
                                                authority_headings[service_id] = heading_result;
                                                if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    if (subject_metadata["X-URI"] != null)
                                                    {
                                                        sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (((Hashtable)authority_headings[service_id]).ContainsKey(sSubject))
                                                {
                                                    subject_metadata =
                                                        (Hashtable)((Hashtable)authority_headings[service_id])[
                                                            sSubject];
                                                    sLiveURI = ((String)subject_metadata["X-URI"]);
                                                }
                                                else
                                                {
                                                    sLiveURI = element_resolver.ResolveTerm(sSubject, service_id, String.Empty, ref subject_metadata, "", "", null);

                                                    Hashtable heading_result = (Hashtable)authority_headings[service_id];
                                                    heading_result.Add(sSubject, subject_metadata);
                                                    authority_headings[service_id] = heading_result;
                                                    if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                    {
                                                        if (subject_metadata["X-URI"] != null)
                                                        {
                                                            sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any other rule uses the service chosen from the
                                        // indicator, even when that is None, with the same cache
                                        // steps.
                                        if (authority_headings.ContainsKey(service_id) == false)
                                        {
                                            authority_headings.Add(service_id, new Hashtable());
                                            sLiveURI = element_resolver.ResolveTerm(sSubject, service_id, "",
                                                ref subject_metadata, "", "", null);

                                            Hashtable heading_result = new Hashtable();
                                            heading_result.Add(sSubject, subject_metadata);
                                            authority_headings[service_id] = heading_result;
                                            if (this.ck_downloadLC.State == NSCellStateValue.On)
                                            {
                                                if (subject_metadata["X-URI"] != null)
                                                {
                                                    sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (((Hashtable)authority_headings[service_id]).ContainsKey(sSubject))
                                            {
                                                subject_metadata =
                                                    (Hashtable)((Hashtable)authority_headings[service_id])[
                                                        sSubject];
                                                sLiveURI = ((String)subject_metadata["X-URI"]);
                                            }
                                            else
                                            {
                                                sLiveURI = element_resolver.ResolveTerm(sSubject, service_id, String.Empty, ref subject_metadata, "", "", null);

                                                Hashtable heading_result = (Hashtable)authority_headings[service_id];
                                                heading_result.Add(sSubject, subject_metadata);

                                                authority_headings[service_id] = heading_result;
                                                if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    if (subject_metadata["X-URI"] != null)
                                                    {
                                                        sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // The elapsed time for this heading is added whether or not the
                                // lookup hit the cache.
                                var sec = DateTime.Now - start;
                                dblTotal = dblTotal + sec.TotalSeconds;
                                iHits++;

                                // The stored metadata's URI overrides sLiveURI when present.
                                if (subject_metadata["X-URI"] != null)
                                {
                                    sLiveURI = (String)subject_metadata["X-URI"];
                                }


                                // Reads the preferred label and the URI that the resolver stored
                                // in the metadata under these keys.
                                String sTerm = (String)subject_metadata["X-PrefLabel"];
                                String sURI = (String)subject_metadata["X-URI"];

                                // Three outcomes follow. If a URI came back and is not yet in the
                                // line, the heading is compared with the preferred label. If the
                                // URI already appears in the line, the heading counts as found. If
                                // no URI came back, the heading is reported as not found and the
                                // record is flagged.
                                if (sLiveURI.Trim().Length > 0 && sLine.IndexOf(sLiveURI) < 0)
                                {
                                    if (sLine.Substring(1, 1) == "1")
                                    {
                                        // A variant is a heading whose lowercased, trimmed and
                                        // normalized text differs from the preferred label.
                                        // Example: 'Twain, Mark' against 'Twain, Mark, 1835-1910'
                                        // is a variant, while 'twain, mark ' against 'Twain, Mark'
                                        // is not.
                                        if (sTerm.Trim().Length > 0 && sSubject.ToLowerInvariant().Trim().Normalize() != sTerm.ToLowerInvariant().Trim().Normalize())
                                        {
                                            sRecord = sRecord + "Term in Record: " + sSubject.Normalize() + System.Environment.NewLine + "LC Preferred Term: " + sTerm.Normalize() + System.Environment.NewLine + "URL: " + sLiveURI + System.Environment.NewLine + System.Environment.NewLine;
                                            i1xxVariant++;
                                            if (this.ckCorrectVariants.State == NSCellStateValue.On)
                                            {
                                                // The encoding flag passed to ReadXML is 3 for
                                                // MARC-8 records and 1 for Unicode ones. Any flag
                                                // other than 1 makes ReadXML run the field through
                                                // ConvertUTF8String.
                                                int encoding = 1;
                                                if (isMARC8 == true)
                                                {
                                                    encoding = 3;
                                                }


                                                // The authority record is fetched as MARCXML from
                                                // the URI plus '.marcxml.xml'. Its text is turned
                                                // into Windows-1252 bytes and decoded as UTF-8
                                                // before parsing. For a 1xx heading, the same tag is
                                                // read from the authority record.
                                                string raw = Encoding.UTF8.GetString(Encoding.GetEncoding(1252).GetBytes(element_resolver.ReadUri(sLiveURI + ".marcxml.xml", "")));
                                                string sNewData = this.ReadXML(raw, sLine.Substring(1, 3), encoding);
                                                if (sNewData.Trim().Length > 0)
                                                {
                                                    // The new line keeps the original tag and
                                                    // indicators, takes the authority's subfields, and
                                                    // then appends each original subfield whose code the
                                                    // new line lacks. Example: '=100  1\$aTwain,
                                                    // Mark$eauthor.' with new data '$aTwain,
                                                    // Mark,$d1835-1910' keeps $a and $d from the
                                                    // authority and appends '$eauthor.'.
                                                    String[] aOld = sLine.Split("$".ToCharArray());
                                                    sLine = sLine.Substring(0, 8) + sNewData;
                                                    String sAddString = "";

                                                    for (int i = 1; i < aOld.Length; i++)
                                                    {
                                                        if (sLine.IndexOf("$" + aOld[i].Substring(0, 1)) == -1)
                                                        {
                                                            sAddString = sAddString + "$" + aOld[i];
                                                        }
                                                    }

                                                    if (String.IsNullOrEmpty(sAddString) == false)
                                                    {
                                                        sLine = sLine + sAddString;
                                                    }
                                                }
                                                else
                                                {
                                                    // When no replacement field could be read, the
                                                    // heading is listed as an offender and the record is
                                                    // flagged. With correction off, a 1xx variant is
                                                    // only reported and counted.
                                                    Offenders6xx += sSubject + ":";
                                                    bExtract = true;
                                                }
                                            }
                                        }
                                        else if (sTerm.Trim().Length == 0)
                                        {
                                            Authority1xx += "Heading not found for: " + sSubject + System.Environment.NewLine;

                                            // A 100 heading with a URI but no preferred label
                                            // becomes a brief authority candidate when that option
                                            // is on and it was not queued earlier in the run.
                                            // Otherwise it is listed as an offender, counted as
                                            // not found and flags the record.
                                            if (this.ckGenerateBriefAuthorities.State == NSCellStateValue.On && sLine.Substring(1, 2) == "10" && generated_headings.ContainsKey(sSubject) == false)
                                            {
                                                Authority1xx += "Heading automatically generate for: " + sSubject + System.Environment.NewLine;
                                                generated_headings.Add(sSubject, sLine);
                                                alNew.Add(sLine);
                                            }
                                            else
                                            {
                                                Offenders6xx += sSubject + ":";
                                                i1xxNot++;
                                                bExtract = true;
                                            }
                                        }
                                        else
                                        {
                                            i1xxFound++;
                                        }
                                    }
                                    else if (sLine.Substring(1, 1) == "7")
                                    {
                                        // 7xx variants are reported the same way, but the
                                        // authority field is found by replacing the tag's first
                                        // digit with 1 while the indicator gap is kept. For
                                        // example, '=710  2\...' is read from the authority's '110
                                        // ' line. Without correction, a 7xx variant is listed and
                                        // flags the record.
                                        if (sTerm.Trim().Length > 0 && sSubject.ToLowerInvariant().Trim().Normalize() != sTerm.ToLowerInvariant().Trim().Normalize())
                                        {
                                            sRecord = sRecord + "Term in Record: " + sSubject.Normalize() + System.Environment.NewLine + "LC Preferred Term: " + sTerm.Normalize() + System.Environment.NewLine + "URL: " + sLiveURI + System.Environment.NewLine;
                                            i7xxVariant++;
                                            if (this.ckCorrectVariants.State == NSCellStateValue.On)
                                            {
                                                int encoding = 1;
                                                if (isMARC8 == true)
                                                {
                                                    encoding = 3;
                                                }

                                                string raw = Encoding.UTF8.GetString(Encoding.GetEncoding(1252).GetBytes(element_resolver.ReadUri(sLiveURI + ".marcxml.xml", "")));
                                                string sNewData = this.ReadXML(raw, "1" + sLine.Substring(2, 3), encoding);

                                                if (sNewData.Trim().Length > 0)
                                                {
                                                    String[] aOld = sLine.Split("$".ToCharArray());
                                                    sLine = sLine.Substring(0, 8) + sNewData;
                                                    String sAddString = "";

                                                    for (int i = 1; i < aOld.Length; i++)
                                                    {
                                                        if (sLine.IndexOf("$" + aOld[i].Substring(0, 1)) == -1)
                                                        {
                                                            sAddString = sAddString + "$" + aOld[i];
                                                        }
                                                    }

                                                    if (String.IsNullOrEmpty(sAddString) == false)
                                                    {
                                                        sLine = sLine + sAddString;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                Authority7xx += sSubject + ":";
                                                bExtract = true;
                                            }
                                        }
                                        else if (sTerm.Trim().Length == 0)
                                        {
                                            // A 7xx with a URI but no preferred label is always
                                            // added to the 7xx list and to the not-found messages.
                                            // A 700 not yet queued in this run can be queued for a
                                            // brief authority, which then does not flag the
                                            // record; anything else is counted as not found and
                                            // flags it.
                                            Authority7xx += sSubject + ":";
                                            Authority1xx += "Heading not found for: " + sSubject + System.Environment.NewLine;
                                            if (this.ckGenerateBriefAuthorities.State == NSCellStateValue.On && sLine.Substring(1, 2) == "70" && generated_headings.ContainsKey(sSubject) == false)
                                            {
                                                Authority1xx += "Heading automatically generate for: " + sSubject + System.Environment.NewLine;
                                                alNew.Add(sLine);
                                                generated_headings.Add(sSubject, sLine);
                                            }
                                            else
                                            {
                                                i7xxNot++;
                                                bExtract = true;
                                            }
                                        }
                                        else
                                        {
                                            i7xxFound++;
                                        }
                                    }
                                    else if (sLine.Substring(1, 1) == "6")
                                    {
                                        // 6xx name headings follow the 7xx pattern. A variant is
                                        // corrected from the authority's 1xx when correction is
                                        // on, and otherwise listed and flagged. A missing label is
                                        // reported, counted as not found and flags the record.
                                        if (sTerm.Trim().Length > 0 && sSubject.ToLowerInvariant().Trim().Normalize() != sTerm.ToLowerInvariant().Trim().Normalize())
                                        {
                                            sRecord = sRecord + "Term in Record: " + sSubject.Normalize() + System.Environment.NewLine + "LC Preferred Term: " + sTerm.Normalize() + System.Environment.NewLine + "URL: " + sLiveURI + System.Environment.NewLine;
                                            i6xxVariant++;
                                            if (this.ckCorrectVariants.State == NSCellStateValue.On)
                                            {
                                                int encoding = 1;
                                                if (isMARC8 == true)
                                                {
                                                    encoding = 3;
                                                }

                                                string raw = Encoding.UTF8.GetString(Encoding.GetEncoding(1252).GetBytes(element_resolver.ReadUri(sLiveURI + ".marcxml.xml", "")));
                                                string sNewData = this.ReadXML(raw, "1" + sLine.Substring(2, 3), encoding);

                                                if (sNewData.Trim().Length > 0)
                                                {
                                                    String[] aOld = sLine.Split("$".ToCharArray());
                                                    sLine = sLine.Substring(0, 8) + sNewData;
                                                    String sAddString = "";

                                                    for (int i = 1; i < aOld.Length; i++)
                                                    {
                                                        if (sLine.IndexOf("$" + aOld[i].Substring(0, 1)) == -1)
                                                        {
                                                            sAddString = sAddString + "$" + aOld[i];
                                                        }
                                                    }

                                                    if (String.IsNullOrEmpty(sAddString) == false)
                                                    {
                                                        sLine = sLine + sAddString;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                NONVariant6xx = NONVariant6xx + sSubject + ":";
                                                bExtract = true;
                                            }
                                        }
                                        else if (sTerm.Trim().Length == 0)
                                        {
                                            Authority1xx += "Heading not found for: " + sSubject + System.Environment.NewLine;
                                            NONVariant6xx = NONVariant6xx + sSubject + ":";
                                            i6xxNot++;
                                            bExtract = true;
                                        }
                                    
                                        i6xxFound++;
                                    }
                                }
                                else if (sLiveURI.Trim().Length > 0 && sLine.IndexOf(sLiveURI) > -1)
                                {
                                    if (sLine.Substring(1, 1) == "1")
                                    {
                                        i1xxFound++;
                                    }
                                    else if (sLine.Substring(1, 1) == "7")
                                    {
                                        i7xxFound++;
                                    }
                                    else if (sLine.Substring(1, 1) == "6")
                                    {
                                        i6xxFound++;
                                    }
                                }
                                else
                                {
                                    // With no URI, the heading is reported as not found and the
                                    // record is always flagged, even when a 100 or 700 is queued
                                    // for a brief authority. Unqueued 1xx headings go to the
                                    // offender list, 6xx headings to the 6xx list, and the
                                    // remaining tags to the 7xx list.
                                    Authority1xx += "Heading not found for: " + sSubject + System.Environment.NewLine;
                                    if (sLine.Substring(1, 1) == "1")
                                    {
                                        if (this.ckGenerateBriefAuthorities.State == NSCellStateValue.On && sLine.Substring(1, 2) == "10" && generated_headings.ContainsKey(sSubject) == false)
                                        {
                                            Authority1xx += "Heading automatically generate for: " + sSubject + System.Environment.NewLine;
                                            alNew.Add(sLine);
                                            generated_headings.Add(sSubject, sLine);
                                        }
                                        else
                                        {
                                            Offenders6xx += sSubject + ":";
                                            i1xxNot++;
                                        }
                                    }
                                    else if (sLine.Substring(1, 1) == "6")
                                    {
                                        NONVariant6xx = NONVariant6xx + sSubject + ":";
                                        i6xxNot++;
                                    }
                                    else
                                    {
                                        if (this.ckGenerateBriefAuthorities.State == NSCellStateValue.On && sLine.Substring(1, 2) == "70" && generated_headings.ContainsKey(sSubject) == false)
                                        {
                                            Authority1xx += "Heading automatically generate for: " + sSubject +System.Environment.NewLine;
                                            alNew.Add(sLine);
                                            generated_headings.Add(sSubject, sLine);
                                        }
                                        else
                                        {
                                            Authority7xx = Authority7xx + sSubject + ":";
                                            i7xxNot++;
                                        }
                                    }
                                    bExtract = true;
                                }



                                // With URI adding on, the resolved URI is appended as a $0
                                // subfield unless the line already has one. This runs after any
                                // correction has rebuilt the line, so the $0 ends up on the
                                // corrected form.
                                if (sURI != "" && sLine.IndexOf("$0") <= -1 && this.ckAddUris.State == NSCellStateValue.On)
                                {
                                    sLine = sLine + "$0" + sURI;
                                }

                                
                            }
                            break;
                        // Subject and topical headings, looked up only when the 6xx option is on.
                        case "=150":
                        case "=151":
                        case "=630":
                        case "=648":
                        case "=650":
                        case "=651":
                            if (this.ckAuthorize6xx.State == NSCellStateValue.On)
                            {

                                // 6xx lines need second indicator 0. Tags 150 and 151 pass this
                                // first test but still need indicator 0 at the check further down.
                                // Lines that fail any of these checks are copied to the corrected
                                // copy unchanged.
                                if (!(sLine.Substring(0, 2) == "=6" && sLine.Substring(7, 1) != "0"))
                                {
                                    if (rules.ContainsKey(sLine.Substring(1, 3)))
                                    {
                                        meedit60.BibFrameTools.FIELD_RULE fr = (meedit60.BibFrameTools.FIELD_RULE)rules[sLine.Substring(1, 3)];


                                        // In only-subfield-a mode, just $a is normalized, with the
                                        // third argument true. Otherwise the rule's subfield list
                                        // is used with false.
                                        if (ckAuthorizeOnlySubfieldA.State == NSCellStateValue.On)
                                        {
                                            sSubject = element_resolver.NormalizeSubjectEx(sLine.Substring(8), "a", true);
                                        }
                                        else
                                        {
                                            sSubject = element_resolver.NormalizeSubjectEx(sLine.Substring(8), fr.subfield, false);
                                        }


                                        if (sSubject.IndexOf("{") > -1 )
                                        {
                                            sSubject = this.ConvertToUTF8(sSubject);
                                        }


                                        if (sLine.Substring(7, 1) == "0")
                                        {
                                            Hashtable subject_metadata = new Hashtable();
                                            var start = DateTime.Now;

											melinked_data.resolve_element.LinkResolverService service_id = melinked_data.resolve_element.LinkResolverService.None;
                                            if (fr.ind2 != null && fr.ind2.ContainsKey("0"))
                                            {
                                                service_id = med.GetVocabService(fr.ind2["0"].ToString());
                                            }

                                            // Topical and place rules, and form/genre rules with
                                            // no vocabulary service, go to HeadingsFromWeb. Other
                                            // rules use the indicator's service. Both paths use
                                            // the per-service heading cache, and the same
                                            // per-heading LC download.
                                            if (fr.special_instructions == meedit60.BibFrameTools.processing_instructions.TopicalPlaces || (fr.special_instructions == meedit60.BibFrameTools.processing_instructions.FormGenre && service_id == melinked_data.resolve_element.LinkResolverService.None))
                                            {
                                                service_id = melinked_data.resolve_element.LinkResolverService.HeadingsFromWeb;
                                                if (authority_headings.ContainsKey(service_id) == false)
                                                {
                                                    authority_headings.Add(melinked_data.resolve_element.LinkResolverService.HeadingsFromWeb, new Hashtable()); 
                                                    sLiveURI = element_resolver.ResolveTerm(sSubject, melinked_data.resolve_element.LinkResolverService.HeadingsFromWeb, String.Empty, ref subject_metadata, "", "", null);

                                                    Hashtable heading_result = new Hashtable();
                                                    heading_result.Add(sSubject, subject_metadata);

                                                    authority_headings[service_id] = heading_result;
                                                    if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                    {
                                                        if (subject_metadata["X-URI"] != null)
                                                        {
                                                            sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (((Hashtable)authority_headings[service_id]).ContainsKey(sSubject))
                                                    {
                                                        subject_metadata = (Hashtable)((Hashtable)authority_headings[service_id])[sSubject];
                                                        sLiveURI = ((String)subject_metadata["X-URI"]);
                                                    }
                                                    else
                                                    {
                                                        sLiveURI = element_resolver.ResolveTerm(sSubject, melinked_data.resolve_element.LinkResolverService.HeadingsFromWeb, String.Empty, ref subject_metadata, "", "", null);
                                                        Hashtable heading_result = (Hashtable)authority_headings[service_id];
                                                        heading_result.Add(sSubject, subject_metadata);

                                                        authority_headings[service_id] = heading_result;
                                                        if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                        {
                                                            if (subject_metadata["X-URI"] != null)
                                                            {
                                                                sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (authority_headings.ContainsKey(service_id) == false)
                                                {
                                                    authority_headings.Add(service_id, new Hashtable());
                                                    sLiveURI = element_resolver.ResolveTerm(sSubject, service_id, String.Empty, ref subject_metadata, "", "", null);

                                                    Hashtable heading_result = new Hashtable();
                                                    heading_result.Add(sSubject, subject_metadata);
                                                    authority_headings[service_id] = heading_result;
                                                    if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                    {
                                                        if (subject_metadata["X-URI"] != null)
                                                        {
                                                            sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (((Hashtable)authority_headings[service_id]).ContainsKey(sSubject))
                                                    {
                                                        subject_metadata = (Hashtable)((Hashtable)authority_headings[service_id])[sSubject];
                                                        sLiveURI = ((String)subject_metadata["X-URI"]);
                                                    }
                                                    else
                                                    {
                                                        sLiveURI = element_resolver.ResolveTerm(sSubject, service_id, String.Empty, ref subject_metadata, "", "", null);

                                                        Hashtable heading_result = (Hashtable)authority_headings[service_id];
                                                        heading_result.Add(sSubject, subject_metadata);

                                                        authority_headings[service_id] = heading_result;

                                                        if (this.ck_downloadLC.State == NSCellStateValue.On)
                                                        {
                                                            if (subject_metadata["X-URI"] != null)
                                                            {
                                                                sw_lc.Write(help.DownloadLCCN(((String)subject_metadata["X-URI"])));
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            var sec = DateTime.Now - start;
                                            dblTotal = dblTotal + sec.TotalSeconds;
                                            iHits++;

                                            String sTerm = (String)subject_metadata["X-PrefLabel"];
                                            String sURI = (String)subject_metadata["X-URI"];

                                            if (sLiveURI.Trim().Length > 0 && sLine.IndexOf(sLiveURI) < 0)
                                            {
                                                // The report text here lowercases the record's term,
                                                // unlike the name branch. Variants are counted as
                                                // 6xx for 150 and 151 as well.
                                                if (sTerm.Trim().Length > 0 && sSubject.ToLowerInvariant().Trim().Normalize() != sTerm.ToLowerInvariant().Trim().Normalize())
                                                {
                                                    sRecord = sRecord + "Term in Record: " + sSubject.ToLower().Trim().Normalize() + System.Environment.NewLine + "LC Preferred Term: " + sTerm.Trim().Normalize() + System.Environment.NewLine + "URL: " + sLiveURI + System.Environment.NewLine;
                                                    i6xxVariant++;
                                                    if (this.ckCorrectVariants.State == NSCellStateValue.On)
                                                    {
                                                        int encoding = 1;
                                                        if (isMARC8 == true)
                                                        {
                                                            encoding = 3;
                                                        }

                                                        string raw = Encoding.UTF8.GetString(Encoding.GetEncoding(1252).GetBytes(element_resolver.ReadUri(sLiveURI + ".marcxml.xml", "")));
                                                        string sNewData = this.ReadXML(raw, "1" + sLine.Substring(2, 3), encoding);
                                                        // In only-subfield-a mode, only '$a' plus the
                                                        // heading text is replaced, so the other subfields
                                                        // stay, and new data without a leading '$' is given
                                                        // '$a'. Example: with sSubject 'Cats',
                                                        // '$aCats$xBehavior.' and new data '$aCats
                                                        // (Domestic)' becomes '$aCats
                                                        // (Domestic)$xBehavior.'. Otherwise all the subfield
                                                        // data is replaced when new data came back, and no
                                                        // original subfields are added back.
                                                        if (this.ckAuthorizeOnlySubfieldA.State == NSCellStateValue.On)
                                                        {
                                                            if (sNewData.StartsWith("$") == false)
                                                            {
                                                                sLine = sLine.Replace("$a" + sSubject, "$a" + sNewData);
                                                            }
                                                            else
                                                            {
                                                                sLine = sLine.Replace("$a" + sSubject, sNewData);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (sNewData.Trim().Length > 0)
                                                            {
                                                                sLine = sLine.Substring(0, 8) + sNewData;
                                                            }
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Without correction, a variant subject is listed in
                                                        // the 6xx list and flags the record.
                                                        NONVariant6xx = NONVariant6xx + sSubject + ":";
                                                        bExtract = true;
                                                    }
                                                }
                                                else if (sTerm.Trim().Length == 0)
                                                {
                                                    NONVariant6xx = NONVariant6xx + sSubject + ":";
                                                    Authority1xx += "Heading not found for:  " + sSubject + System.Environment.NewLine;
                                                    i6xxNot++;
                                                    bExtract = true;
                                                }                                  

                                                i6xxFound++;
                                            }
                                            else if (sLiveURI.Trim().Length > 0 && sLine.IndexOf(sLiveURI) > -1)
                                            {
                                                if (sLine.Substring(1, 1) == "6")
                                                {
                                                    i6xxFound++;
                                                }
                                            }
                                            else
                                            {
                                                // No URI came back, so the subject is listed,
                                                // reported, counted as not found and flags the
                                                // record.
                                                NONVariant6xx = NONVariant6xx + sSubject + ":";
                                                Authority1xx += "Heading not found for: " + sSubject + System.Environment.NewLine;
                                                i6xxNot++;
                                                bExtract = true;
                                            }

                                            // As in the name branch, the URI is appended as $0
                                            // only when URI adding is on and the line has no $0
                                            // yet.
                                            if (sURI != "" && sLine.IndexOf("$0") <= -1 && this.ckAddUris.State == NSCellStateValue.On)
                                            {
                                                sLine = sLine + "$0" + sURI;
                                            }

                                        }
                                    }
                                }
                            }
                            break;
                        default:

                            break;
                    }



                    // Every heading or other line, changed or not, is added to the record's copy.
                    // Lines emptied earlier, such as a leader already stored, are skipped.
                    if (this.ckCorrectVariants.State == NSCellStateValue.On || this.ckAddUris.State == NSCellStateValue.On)
                    {
                        if (sLine.Trim().Length > 0)
                        {
                            sTempRecord = sTempRecord + sLine + System.Environment.NewLine;
                        }
                    }
                }
            }

            // The writers are closed once the loop ends; the LC file is flushed first.
            sr.Close();
            if (sw_lc != null)
            {
                sw_lc.Flush();
                sw_lc.Close();
            }

            if (sw != null)
            {
                sw.Close();
            }


            if (sw_brief != null)
            {
                sw_brief.Close();
                // An empty brief authority file is deleted, and any error from the deletion is
                // ignored.
                FileInfo fi3 = new FileInfo(txtAuthorities.StringValue);
                if (fi3.Length == 0)
                {
                    try
                    {
                        File.Delete(txtAuthorities.StringValue);
                    }
                    catch
                    {
                    }
                }
            }

			EndTime = DateTime.Now;
			this.lbStatus.StringValue = "";

            // The summary goes in front of the per-record sections. The average time is dblTotal /
            // iHits in double arithmetic; when no lookup ran this is 0/0, which prints as NaN.
            ProcessOutput = "Validation Results:" + System.Environment.NewLine +
				"Process completed in: " + (EndTime - StartTime).TotalMinutes + " minutes. " + System.Environment.NewLine +
                "Average Response Time from LC: " + (dblTotal / iHits) + System.Environment.NewLine +
				"Total Records: " + iExtractCount + System.Environment.NewLine +
				"Records with Invalid Headings: " + iOffCount + System.Environment.NewLine +
				"**************************************************************" + System.Environment.NewLine +
				"1xx Headings Found: " + i1xxFound + System.Environment.NewLine +
				"6xx Headings Found: " + i6xxFound + System.Environment.NewLine +
				"7xx Headings Found: " + i7xxFound + System.Environment.NewLine +
				"**************************************************************" + System.Environment.NewLine +
				"1xx Headings Not Found: " + i1xxNot + System.Environment.NewLine +
				"6xx Headings Not Found: " + i6xxNot + System.Environment.NewLine +
				"7xx Headings Not Found: " + i7xxNot + System.Environment.NewLine +
				"**************************************************************" + System.Environment.NewLine +
				"1xx Variants Found: " + i1xxVariant + System.Environment.NewLine +
				"6xx Variants Found: " + i6xxVariant + System.Environment.NewLine +
				"7xx Variants Found: " + i7xxVariant + System.Environment.NewLine +
				"***************************************************************" + System.Environment.NewLine + System.Environment.NewLine + ProcessOutput;


			// Extract and the delimited-save button become available only when at least one record
			// was flagged.
			if (iOffCount > 0)
			{
				this.cmdExtract.Enabled = true;
				this.cmdSaveDelimited.Hidden = false;
			}

			// The rewritten copy replaces the source when correction is on and at least one
			// variant was found, or when URIs were being added. With an editor bound this goes
			// through the editor's special undo; otherwise the temp file is copied over the source
			// file.
			if ((this.ckCorrectVariants.State == NSCellStateValue.On && (i1xxVariant + i6xxVariant + i7xxVariant) > 0) || this.ckAddUris.State == NSCellStateValue.On)
			{
                if (MarcEditor_Window != null)
                {
                    help.SetSpecialUndo(MarcEditor_Window, 1, sSource, sTempFile);
                }
                else
				{
                    File.Copy(sTempFile, sSource, true);
				}
			}

			// The results are shown as a message in a separate window.
			frmResultsController loader = new frmResultsController();
			loader.Window.Center();
			loader.ShowWindow(this);
			loader.LoadResultsScreen(ProcessOutput, frmResultsController.LOAD_TYPE.message_type);
        }

        /// <summary>
        /// Builds a brief mnemonic authority record from a queued bib heading line. It holds a
        /// leader carrying the given encoding character, a fixed 008, a 100 with indicators '10'
        /// holding the line's subfield data, and a 670 citing the heading and the record title.
        /// Example: '=700  1\$aDoe, Jane.' with title 'Notes' gives '=100  10$aDoe, Jane.' and a
        /// 670 of '$aDoe, Jane. $bNotes'.
        /// </summary>
        private string BuildAuthority(string ar, string record_Title, string encoding)
		{
			string sOutput = "=LDR  00000nz " + encoding + "2200000o 4500" + System.Environment.NewLine;
			sOutput = sOutput + "=008  151016n|\\acannaabn\\\\\\\\\\\\\\\\\\\\|n\\a|d\\\\\\\\||" + System.Environment.NewLine;
			sOutput = sOutput + "=100  10" + ar.Substring(8) + System.Environment.NewLine;
            // Subfield codes are removed and trailing periods and spaces trimmed before '. ' is
            // added, so the heading ends with exactly one period before $b.
            sOutput = sOutput + "=670  \\\\$a" + NormalizeMARC(ar.Substring(8)).TrimEnd(". ".ToCharArray()) + ". $b" + record_Title + System.Environment.NewLine;

			return sOutput;
		}

        /// <summary>
        /// Removes every '$' followed by one letter or digit, in either case, and leaves the
        /// subfield texts joined. Example: '$aMoby Dick /$cHerman Melville.' becomes 'Moby Dick
        /// /Herman Melville.'.
        /// </summary>
        private String NormalizeMARC(String record_Title)
		{            
			Regex rx = new Regex(@"\$[a-z0-9]", RegexOptions.IgnoreCase);
			record_Title = rx.Replace(record_Title, "");
			return record_Title;
		}

        /// <summary>
        /// Turns an authority's MARCXML into mnemonic text with an XSLT and returns the data part
        /// of the first line carrying the requested tag. For iFlag values other than 1, that text
        /// is also run through ConvertUTF8String. Any exception yields an empty string, which
        /// callers treat as no replacement.
        /// </summary>
        private String ReadXML(String preferred_term_xml, String field, int iFlag)
		{
            helpers help = new helpers();

            mengine60.mengine60 mEngine = new mengine60.mengine60();
			try
			{
                string sMarcXML = "";
                sMarcXML = clsGlobal.MARCXMLPath;
                // The globally configured stylesheet is used when it is set and exists; otherwise
                // the default stylesheet under the user data path is used.
                if (sMarcXML.Trim() == "" || File.Exists(sMarcXML) == false)
                {
                    sMarcXML = help.UserDataPath() + "xslt/MARC21slim2Mnemonic.xsl";
                }

                int o = 0;
                var p = mEngine.ReadMARCXMLStreamtoMnemonic(preferred_term_xml, sMarcXML, false, out o, iFlag);

				// An empty conversion result is returned as is, without searching for the field.
				if (p.Trim().Length > 0)
				{
					p = this.FindField(p, field);

					if (iFlag != 1)
					{
						p = mEngine.ConvertUTF8String(p);
					}
				}

				return p;

			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Returns the text from position 8 of the first line that starts with '=' plus field, with
		/// trailing whitespace such as '\r' removed. If no line matches, it returns an empty
		/// string. Example: field '150 ' matches '=150  ' followed by two indicator characters and
		/// '$aCats', and returns '$aCats'.
		/// </summary>
		private String FindField(String data, String field)
		{
			// Splitting on '\n' alone leaves any '\r' on each line, which the TrimEnd removes from
			// the returned text.
			String [] terms = data.Split("\n".ToCharArray());
			foreach(String sIndex in terms)
			{
				if (sIndex.StartsWith(("=" + field)))
				{
					return sIndex.Substring(8).TrimEnd();
				}
			}

			return "";
		}

		
		/// <summary>
		/// Binds the window to an editor and fixes the source to the editor placeholder, which
		/// Process and Extract both recognize. The source field and the file picker are disabled.
		/// With a null argument, any editor already set is kept.
		/// </summary>
		public void LoadForm(frmMarcEditorController win = null)
		{
			if (win != null)
			{
				MarcEditor_Window = win;
			}

			txtSource.StringValue = "[MarcEditor]";
			this.txtSource.Enabled = false;
			this.cmdOpen.Enabled = false;
		}

		/// <summary>
		/// Lets the user pick a .mrk file and puts the returned path in the source field as it is.
		/// </summary>
		private void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			String sFile = h.OpenDialog(sender, "Select File", "", new String[] { "mrk" }, true);
			this.txtSource.StringValue = sFile;
		}

		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}		

        /// <summary>
        /// Runs Replace_Diacritics and then ConvertMARC8String on the heading. If either step
        /// throws, the text is returned as it stands at that point, possibly with only the first
        /// step applied.
        /// </summary>
        private String ConvertToUTF8(String smarc8)
        {
            helpers h = new helpers();
            try
            {
                mengine60.mengine60 mEngine = h.CreateMARCEngine();
                smarc8 = mEngine.Replace_Diacritics(smarc8, 1);
                return mEngine.ConvertMARC8String(smarc8);
            }
            catch
            {
                return smarc8;
            }
        }

		// Shared to aid with strongly-typed views
		public new frmValidateHeadings Window {
			// Typed view of the base window, cast to the window class loaded from this
			// controller's XIB.
			get { return (frmValidateHeadings)base.Window; }
		}

		#region Outlets
		/// <summary>
		/// Outlets connected by the XIB loader. AwakeFromNib wires handlers to the buttons among
		/// them, and the processing code reads the checkbox states directly.
		/// </summary>
		[Outlet]
		NSButton ck_downloadLC { get; set; }

		[Outlet]
		NSButton ckAddUris { get; set; }

		[Outlet]
		NSButton ckAuthorize1xx { get; set; }

		[Outlet]
		NSButton ckAuthorize6xx { get; set; }

		[Outlet]
		NSButton ckAuthorizeOnlySubfieldA { get; set; }

		[Outlet]
		NSButton ckCorrectVariants { get; set; }

		[Outlet]
		NSButton ckDeleteLocalCache { get; set; }

		[Outlet]
		NSButton ckGenerateBriefAuthorities { get; set; }

		[Outlet]
		NSButton cmdAuthoritiesSave { get; set; }

		[Outlet]
		NSButton cmdClose { get; set; }

		[Outlet]
		NSButton cmdExtract { get; set; }

		[Outlet]
		NSButton cmdOpen { get; set; }

		[Outlet]
		NSButton cmdProcess { get; set; }

		[Outlet]
		NSButton cmdSaveDelimited { get; set; }

		[Outlet]
		NSTextField lbAuthorities { get; set; }

		[Outlet]
		NSTextField lbStatus { get; set; }

		[Outlet]
		NSTextField txtAuthorities { get; set; }

		[Outlet]
		NSTextField txtSource { get; set; }

		/// <summary>
		/// Disposes each of the eighteen outlets and sets it to null, skipping any that are already
		/// null, so a second call does nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (ckAddUris != null) {
				ckAddUris.Dispose ();
				ckAddUris = null;
			}

			if (ckAuthorize1xx != null) {
				ckAuthorize1xx.Dispose ();
				ckAuthorize1xx = null;
			}

			if (ckAuthorize6xx != null) {
				ckAuthorize6xx.Dispose ();
				ckAuthorize6xx = null;
			}

			if (ckAuthorizeOnlySubfieldA != null) {
				ckAuthorizeOnlySubfieldA.Dispose ();
				ckAuthorizeOnlySubfieldA = null;
			}

			if (ckCorrectVariants != null) {
				ckCorrectVariants.Dispose ();
				ckCorrectVariants = null;
			}

			if (ckDeleteLocalCache != null) {
				ckDeleteLocalCache.Dispose ();
				ckDeleteLocalCache = null;
			}

			if (ckGenerateBriefAuthorities != null) {
				ckGenerateBriefAuthorities.Dispose ();
				ckGenerateBriefAuthorities = null;
			}

			if (cmdAuthoritiesSave != null) {
				cmdAuthoritiesSave.Dispose ();
				cmdAuthoritiesSave = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdExtract != null) {
				cmdExtract.Dispose ();
				cmdExtract = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSaveDelimited != null) {
				cmdSaveDelimited.Dispose ();
				cmdSaveDelimited = null;
			}

			if (lbAuthorities != null) {
				lbAuthorities.Dispose ();
				lbAuthorities = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (txtAuthorities != null) {
				txtAuthorities.Dispose ();
				txtAuthorities = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (ck_downloadLC != null) {
				ck_downloadLC.Dispose ();
				ck_downloadLC = null;
			}
		}
		#endregion
	}
}
