/*
 * Runs a MARC clustering window in three steps: import, cluster, then edit or extract. The import
 * step indexes either the calling editor's records or a chosen file into a temporary SQLite
 * database; a tab-delimited .txt file is first converted to mnemonic MARC, with each column mapped
 * to tag 100 plus its column number. The generate step queries that database for the chosen tags
 * and groups similar headings with Levenshtein distance or a fuzzy-match score. It fills the
 * outline view with groups that exceed a size threshold. Editing selected nodes records
 * find/replace pairs per record id in saved_changes, which the process step applies to pSourceFile
 * through meedit60; in extract mode it instead copies the selected rows' records out. pSourceFile,
 * ptag_list and IsDelimited are set by earlier steps and read by later ones, so import must run
 * before generate, and generate before processing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using meparsemarkup;
using meedit60;
using AppKit;
using Foundation;
using CoreGraphics;


namespace Mac_MarcEdit
{
	/// <summary>
	/// Window controller for the clustering window; the panels panelStart, panelGenerateCluster and
	/// panelClusterData are shown one at a time as the user moves through the steps.
	/// </summary>
	[Register ("frmClusteringController")]
	public class frmClusteringController : AppKit.NSWindowController {
        #region Private variables
        /// <summary>
        /// Values match the algorithm combo only for index 0; CmdGenerateCluster_Activated maps
        /// index 1 to levenshtein itself.
        /// </summary>
        private enum CLUSTERING_ALGORITHMS { composite = 0, dice = 1, levenshtein = 2 }
        /// <summary>
        /// Editor window that opened this form; when null, the form works on a file the user picks
        /// and writes results to a file chosen at save time.
        /// </summary>
        private frmMarcEditorController pCaller;
		
        /// <summary>
        /// Path of the temporary SQLite database built by CmdImportData_Activated and queried by
        /// CmdGenerateCluster_Activated.
        /// </summary>
        private string pInternal_Cluster_Database = "";
		/// <summary>
		/// File the clustering runs against: a temp copy of the editor's records, the chosen file,
		/// or, for delimited text, the converted temp MARC file.
		/// </summary>
		private string pSourceFile = "";
		private int icheckCount;
        /// <summary>
        /// Record id to (find text, replacement text) pairs, filled by Add2SavedList and passed to
        /// ClusterReplace; created lazily on first use.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> saved_changes;
		
		/// <summary>
		/// Tags used for the last generated clusters, kept so the process step replaces in the same
		/// fields.
		/// </summary>
		private string[] ptag_list;
		/// <summary>
		/// Set true when the imported .txt file is tab-delimited; nothing in this class sets it
		/// back to false.
		/// </summary>
		private bool IsDelimited;
		/// <summary>
		/// Row indexes, as strings, of the outline rows chosen for extraction.
		/// </summary>
		private List<string> extraction_list = new List<string>();
        #endregion

        #region Constructors
        // Called when created from unmanaged code
        public frmClusteringController(IntPtr handle) : base(handle)
		{
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmClusteringController(NSCoder coder) : base(coder)
		{
		}
        // Call to load from the XIB/NIB file
        public frmClusteringController() : base("frmClustering")
        {
        }
		#endregion

        #region Custom Methods
		/// <summary>
		/// Colours the window and options panel, starts on the import panel and wires every button,
		/// radio and combo handler; the three index radios share one handler that enforces their
		/// mutual exclusion.
		/// </summary>
		public override void AwakeFromNib ()
		{
            Window.BackgroundColor = NSColor.White;
            panelIndexOptions.FillColor = NSColor.FromRgb(255, 250, 205);

            base.AwakeFromNib();

            ShowPanel(panelStart);

            // With no calling editor the source must come from the file picker, so the path box
            // starts empty.
            if (this.pCaller == null)
			{
                txtSourceFile.StringValue = "";
			}

            cmdImportData.Activated += CmdImportData_Activated;
            cmdGenerateCluster.Activated += CmdGenerateCluster_Activated;
			rdIndexAll.Activated += RdIndexAll_Activated;
            rdIndexControlled.Activated += RdIndexAll_Activated;
            rdIndexCustom.Activated += RdIndexAll_Activated;
            cmdOpenSourceFile.Activated += CmdOpenSourceFile_Activated;
            cmdClose.Activated += CmdClose_Activated;
            cmdAddNodeEdit.Activated += CmdAddNodeEdit_Activated;
            cmdProcessSelections.Activated += CmdProcessSelections_Activated;
            cmdSearchCluster.Activated += CmdSearchCluster_Activated;
            cmdrecluster.Activated += Cmdrecluster_Activated;
            cmbAlg.Activated += CmbAlg_Activated;

            ClusterOutlineView.DoubleClick += ClusterOutlineView_DoubleClick;
        }

        void CmbAlg_Activated(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Selects every visible outline row whose description contains the search text, ignoring
        /// case, and expands matching groups so their children show.
        /// </summary>
        private void CmdSearchCluster_Activated(object sender, EventArgs e)
        {
            helpers o_helper = new helpers();
            int searched_nodes = 0;
            if (!String.IsNullOrEmpty(txtSearchCluster.StringValue))
            {
                // The loop condition re-reads RowCount, so rows revealed by ExpandItem during the
                // loop are also visited.
                for (int i = 0; i < ClusterOutlineView.RowCount; i++)
                {
                    ClusterObject node = (ClusterObject)ClusterOutlineView.ItemAtRow(i);
                    searched_nodes++;
                    if (node.MyDescription.ToLower().IndexOf(txtSearchCluster.StringValue.ToLower()) > -1)
                    {
                        ClusterOutlineView.SelectRow(i, true);
                        if (node.IsClusterGroup)
                        {
                            ClusterOutlineView.ExpandItem(NSObject.FromObject(node), true);
                        }
                    }
                }
                if (searched_nodes > 0)
                {
                    o_helper.MessageBox(this, searched_nodes.ToString() + " records were found and selected.",
                        "Search Results", false, false);
                }
            }
            else
            {
                o_helper.MessageBox(this, "Search text cannot be left blank.", "Search Error", false, false);
            }
        }

        /// <summary>
        /// Returns to the generate panel so the user can cluster the indexed data again with other
        /// settings.
        /// </summary>
        void Cmdrecluster_Activated(object sender, EventArgs e)
        {
            ShowPanel(panelGenerateCluster, panelClusterData);
            lbStatus2.StringValue = "Status:";
        }


        /// <summary>
        /// Applies the recorded edits (replace mode) or copies out the selected rows (extract
        /// mode), reports the count, and closes the window.
        /// </summary>
        private void CmdProcessSelections_Activated(object sender, EventArgs e)
        {
            helpers o_helper = new helpers();
            // Uses the editor's encoding and log handle when an editor opened the form, so the
            // rewritten records match the editor's file.
            meedit60.meedit60 o_meedit = o_helper.CreateMEditObject();
            if (pCaller != null)
            {
                o_meedit.FileEncoding = pCaller.pEncoding;
                o_meedit.LogFileHandle = pCaller.logfilehandler;
            }

            int changed_count = 0;

            lbStatus.StringValue = "Processing Changes....Please wait";
            o_helper.DoEvents();
            string sOutputFile = "";
            // A destination is only asked for when there is no editor to load results into, or
            // when extracting; the last chosen path is stored as the next default.
            if (pCaller == null || ckExtractTools.State == NSCellStateValue.On)
            {
                string path = "";
                cxmlini.GetSettings(o_helper.XMLPath(), "settings", "save",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref path);
                string Answer = o_helper.SaveDialog(Window, "Save File", path, new string[] { "mrk", "txt", "*.*" });
                if (!String.IsNullOrEmpty(Answer))
                {
                    sOutputFile = Answer;
                    cxmlini.SaveSettings(o_helper.XMLPath(), "settings", "save", Answer);
                }
            }

            if (ckExtractTools.State == NSCellStateValue.Off)
            {
                // ClusterReplace returns the path of a rewritten file; changed_count receives how
                // many changes it made.
                string result = o_meedit.ClusterReplace(pSourceFile, ptag_list, saved_changes, true, out changed_count);

                // For delimited input the rewritten MARC is turned back into tab-separated rows
                // before it is handed on.
                if (IsDelimited)
                {
                    result = ExtractTabDelimited(result);
                }

                if (changed_count > 0)
                {
                    if (pCaller != null)
                    {
                        o_helper.MessageBox(this, changed_count.ToString() + " changes have been made....Loading into the Editor",
                            "Cluster Results", false, false);
                        // With an editor, the rewritten file is loaded back into it through the
                        // helper's undo-aware load.
                        o_helper.SetSpecialUndo(pCaller, changed_count, pSourceFile, result);
                    }
                    else
                    {
                        // Overwrites any existing file at the chosen destination.
                        System.IO.File.Copy(result, sOutputFile, true);
                        if (!IsDelimited)
                        {
                            o_helper.MessageBox(this, changed_count.ToString() + " changes have been made....Updates saved to: " + sOutputFile,
                            "Cluster Results", false, false);
                        }
                        else
                        {
                            o_helper.MessageBox(this, "Changes have been made to the delimited file....Updates saved to: " + sOutputFile,
                            "Cluster Results", false, false);
                        }
                    }
                }
                else
                {
                    o_helper.MessageBox(this, "No items have been selected for extraction.", "Cluster Results", false, false);
                }
                Close();
            }
            else
            {
                if (ClusterOutlineView.SelectedRowCount == 0)
                {
                    o_helper.MessageBox(this, "No items have been selected for extraction.", "Cluster Results", false, false);
                    return;
                }

                // Row indexes are taken from the outline's visible rows, so which records they
                // point to depends on which groups are expanded.
                for (int i = 0; i < ClusterOutlineView.RowCount; i++)
                {
                    if (ClusterOutlineView.IsRowSelected(i))
                    {
                        extraction_list.Add(i.ToString());
                    }
                }

                if (!IsDelimited)
                {
                    o_meedit.ClusterExtract(pSourceFile, sOutputFile, extraction_list, out changed_count);
                }
                else
                {
                    ExtractTabDelimited(pSourceFile, extraction_list);
                }
                o_helper.MessageBox(this, changed_count.ToString() + " records have been extracted.", "Cluster Results", false, false);

            }
            Close();
        }

        /// <summary>
        /// Rebuilds tab-delimited text from a mnemonic MARC file (Windows-1252) into a new temp
        /// file and returns its path. Lines are gathered until a blank line, then joined with tabs
        /// as one output row; LDR and 008 lines are skipped. Rows are written only when a blank
        /// line follows them. When extraction_list is given, a row is written only if the row
        /// counter appears in that list.
        /// </summary>
        private string ExtractTabDelimited(string sSource, List<string> extraction_list = null)
        {
            helpers o_helper = new helpers();
            string strTempFile = o_helper.GenerateTempFile();

            StreamReader input = new StreamReader(sSource, System.Text.Encoding.GetEncoding(1252), false);
            StreamWriter output = new StreamWriter(strTempFile, false, System.Text.Encoding.GetEncoding(1252));
            if (extraction_list != null)
            {
                // Sorts the index strings in place, in ordinal string order, so "10" sorts before
                // "2".
                extraction_list.Sort();
            }
            List<string> data = new List<string>();
            int counter = 0;
            while (input.Peek() > -1)
            {
                string tempstring = input.ReadLine();
                if (tempstring.Trim().Length == 0)
                {
                    // write out each row...
                    // first test to see if it is on the extraction list
                    string writeout = String.Join("\t", data);
                    if (extraction_list != null && !extraction_list.Contains(counter.ToString()))
                    {
                        writeout = "";
                    }

                    if (!String.IsNullOrEmpty(writeout))
                    {
                        output.WriteLine(writeout);
                    }
                    data.Clear();
                }
                else if (!(tempstring.StartsWith("=LDR") || tempstring.StartsWith("=008")))
                {
                    // Drops the fixed 10-character prefix of tag, two spaces, two indicators and
                    // "$a", e.g. "=100  \\$aSmith" gives "Smith"; a line shorter than 10
                    // characters would throw.
                    string val = tempstring.Substring("=xxx    $a".Length);
                    data.Add(val);
                }
            }
            input.Close();
            output.Close();
            return strTempFile;
        }


        /// <summary>
        /// Shared by all three index radios; sender is the radio the user clicked.
        /// </summary>
        private void RdIndexAll_Activated(object sender, EventArgs e)
		{
			SetRadioOption((NSButton)sender);
		}
		
		/// <summary>
		/// Picks the source file and remembers it as the next default. A .txt choice switches to
		/// column-number indexing, because delimited text has no MARC tags to pick from.
		/// </summary>
		private void CmdOpenSourceFile_Activated(object sender, EventArgs e)
		{
            helpers o_helper = new helpers();
            string path = "";
            cxmlini.GetSettings(o_helper.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref path);
            string Answer = o_helper.OpenDialog(this,
                "Open File", path, new string[] { "mrk", "mrc", "txt", "*.*" }, true);
            if (!String.IsNullOrEmpty(Answer))
            {
                txtSourceFile.StringValue = Answer;
                cxmlini.SaveSettings(o_helper.XMLPath(), "settings", "open", Answer);
                if (Answer.ToLower().EndsWith("txt"))
                {
                    rdIndexControlled.State = NSCellStateValue.Off;
                    rdIndexAll.State = NSCellStateValue.Off;
                    rdIndexControlled.Enabled = false;
                    rdIndexCustom.State = NSCellStateValue.On;
                    rdIndexCustom.Title = "Index Column Numbers (ex. 0,1,3,5)";
                    txtCustomFields.Hidden = false;
                    txtCustomFields.Enabled = true;
                }
            }
        }
		
		/// <summary>
		/// Queries the index for the chosen tags and groups the returned headings into clusters.
		/// Matching headings are merged, and groups larger than the size threshold are shown in the
		/// outline.
		/// </summary>
		private void CmdGenerateCluster_Activated(object sender, EventArgs e)
		{
            helpers o_helper = new helpers();
            string[] tag_list;
            string[] clusters;

            switch (cmbClusterField.StringValue.ToLower())
			{
				case "names (1xx, 7xx)":
                    // The "names" choice clusters 1xx and 7xx personal, corporate, meeting and
                    // uniform-title fields.
                    tag_list = new string[] { "100", "110", "111", "130", "700", "710", "711", "730" };
					break;
				case "subjects (6xx)":
                    tag_list = new string[] { "600", "610", "611", "630", "650", "651", "653", "654", "655" };
					break;
				default:
					if (IsDelimited)
					{
                        // For delimited data the user enters column numbers, which are shifted by
                        // 100 to match the tags given at import, e.g. "0,2" becomes "100","102"; a
                        // non-numeric entry stops the run.
                        tag_list = cmbClusterField.StringValue.Split(",".ToCharArray());
						
						// need to increment them...
						for (int i = 0; i < tag_list.Length; i++)
						{
							try
							{
                                tag_list[i] = (100 + Convert.ToInt32(tag_list[i])).ToString();
                            }
							catch
							{
                                o_helper.MessageBox(this, "Value must be a set of delimited column numbers...stopping", "", false, false);
								return;
							}
						}
					}
					else
					{
                        // Free text is taken as a comma-separated list of MARC tags.
                        tag_list = cmbClusterField.StringValue.Split(",".ToCharArray());
					}
					break;
			}
			
			ptag_list = tag_list;
			
			string[] subfield_list = null;
			if (ckDisplayOnly.State == NSCellStateValue.On)
			{
                subfield_list = new string[txtClusterSubfields.StringValue.Length];
                for (int i = 0; i < txtClusterSubfields.StringValue.Length; i++)
				{
					subfield_list[i] = txtClusterSubfields.StringValue[i].ToString();
				}
			}
			
			// Selecting the algorithm to use...
			// Levenshtein is significantly slower, but I like the results more.
			CLUSTERING_ALGORITHMS algOption = CLUSTERING_ALGORITHMS.levenshtein;
			// Index 0 selects composite and index 1 Levenshtein; any other index keeps the
			// Levenshtein default.
			switch (cmbclusteringalgorithm.SelectedIndex)
			{
				case 0:
					algOption = CLUSTERING_ALGORITHMS.composite;
					break;
				case 1:
					algOption = CLUSTERING_ALGORITHMS.levenshtein;
                    cmbclusteringalgorithm.SelectItem(1);
					break;
			}

			// Extract mode hides the edit controls and allows processing at once; edit mode keeps
			// processing disabled until CmdAddNodeEdit_Activated records at least one change.
			if (ckExtractTools.State == NSCellStateValue.On)
			{
                cmdAddNodeEdit.Hidden = true;
                txtUpdateNode.Hidden = true;
                cmdProcessSelections.Enabled = true;
            }
			else
			{
                cmdProcessSelections.Enabled = false;
                cmdAddNodeEdit.Hidden = false;
                cmdAddNodeEdit.Enabled = true;
                txtUpdateNode.Hidden = false;
                txtUpdateNode.Enabled = true;
            }

            cmbAlg.SelectItem((int)cmbclusteringalgorithm.SelectedIndex);

            lbStatus2.StringValue = "Extracting data...please wait.";
            o_helper.DoEvents();

			// Retrieve a list...
            clsqlite oDB = new clsqlite()
            {
                global_connection_string = this.pInternal_Cluster_Database,
                TitleTag = "245$a"
            };

            // Each returned string is tab-separated: heading text, occurrence count, and a
            // comma-separated list of record ids.
            clusters = oDB.DoSQLiteQuery(tag_list);

			object objLastError = oDB.LastError;
			if (objLastError.ToString().Length > 0)
			{
                o_helper.MessageBox(this, objLastError.ToString(), "Clustering Error", false, false);
                return;
			}
			
            lbStatus2.StringValue = "Generating Clusters...Please Wait";
            o_helper.DoEvents();
			// Closes the window when no rows came back.
			if (clusters.Length == 0)
			{
                o_helper.MessageBox(this, "No clusters created that meet your criteria.  Closing.", "Clustering Error", false, false);
                Close();
                ShowPanel(panelClusterData, panelGenerateCluster);
				return;
			}
			
			ArrayList arrUpdClusters = new ArrayList();
			cluster_data_structure objClusterStructure = new cluster_data_structure();
			
			// Creating an object relationship...
			string tempLabel = "";
			int lastpos = 0;
			// Builds arrUpdClusters, a list of groups where each group is an ArrayList of
			// cluster_data_structure and the first entry is the one new headings are compared
			// with.
			foreach (string strTmp in clusters)
			{
				bool blnMatch = false;
				string[] arrQuery = strTmp.Split("\t".ToCharArray());
                // The comparison string holds only the subfields typed in txtClusterSubfields;
                // tempLabel keeps that text before any fingerprinting.
                string updstr = ExtractClusterString(arrQuery[0], txtClusterSubfields.StringValue.ToCharArray());
				tempLabel = updstr;

                // Fingerprinting the comparison string lets variants that differ only in word
                // order or punctuation compare as equal.
                if (ckfingerprint.State == NSCellStateValue.On)
				{
                    updstr = meedit60.FingerPrintExtensions.fingerprint(updstr);
				}
				
				int arrUpdCount = arrUpdClusters.Count;
				// The scan starts at lastpos, the group last matched or created, so earlier groups
				// are never checked again for this heading.
				for (int fpos = lastpos; fpos < arrUpdCount; fpos++)
				{
					ArrayList arrTemp = (ArrayList)arrUpdClusters[fpos];
					if (arrTemp.Count > 0)
					{
						cluster_data_structure objClusterTemp = (cluster_data_structure)arrTemp[0];
						// Allowed edit distance is about 10% of the group's first entry,
						// truncated: length 25 gives 25 - (int)22.5 = 3, length 9 gives 9 - 8 = 1.
						int allowableDistance = objClusterTemp.StringLength - (int)((double) objClusterTemp.StringLength * .9);
						// Empty headings are merged into the first empty-heading group: counts are
						// added and record ids appended instead of adding a new entry.
						if (objClusterTemp.StringLength == 0 && updstr.Length == 0)
						{
							//don't want an empty array to be updated..but OTOH, we could have an empty array -- in which case, want to return
							//get the first object so that we can update it
							objClusterStructure = (cluster_data_structure)arrTemp[0];
							objClusterStructure.ClusterCount = (Convert.ToInt32(objClusterStructure.ClusterCount)
                                + Convert.ToInt32(arrQuery[1])).ToString();
							objClusterStructure.rec_ids = objClusterStructure.rec_ids + "," + arrQuery[2];
							
							arrTemp[0] = objClusterStructure;
							arrUpdClusters[fpos] = arrTemp;
							
							lastpos = fpos;
							blnMatch = true;
						}
						else
						{
							// Only compared when the group head is non-empty and the new string is
							// at most allowableDistance characters shorter than it.
							if (objClusterTemp.StringLength != 0 && ((objClusterTemp.StringLength - updstr.Length) <= allowableDistance))
							{
								switch (algOption)
								{
									case CLUSTERING_ALGORITHMS.levenshtein:
										// Joins the group when the edit distance to the head's
										// MatchLabel is within allowableDistance.
										if (updstr.LevenshteinDistance(objClusterTemp.MatchLabel, false) <= allowableDistance)
										{
											int index = -1;
											// In display-only mode, an entry with the same label
											// is merged into instead of a duplicate entry being
											// added; otherwise index stays -1 and a new entry is
											// appended.
											if (ckDisplayOnly.State == NSCellStateValue.On)
											{
												index = FindCluterMatch(arrTemp, updstr);
											}
											if (index > -1)
											{
												objClusterStructure = (cluster_data_structure)arrTemp[index];
												objClusterStructure.rec_ids = objClusterStructure.rec_ids + "," + arrQuery[2];
												objClusterStructure.ClusterCount = (Convert.ToInt32(objClusterStructure.ClusterCount)
                                                    + Convert.ToInt32(arrQuery[1])).ToString();
												arrTemp[index] = objClusterStructure;
											}
											else
											{
												objClusterStructure = new cluster_data_structure();
												objClusterStructure.StringLength = updstr.Length;
												if (ckDisplayOnly.State == NSCellStateValue.Off)
												{
                                                    objClusterStructure.Label = arrQuery[0];
                                                }
												else
												{
                                                    objClusterStructure.Label = tempLabel;
                                                }
                                                objClusterStructure.MatchLabel = updstr;
                                                objClusterStructure.rec_ids = arrQuery[2];
                                                objClusterStructure.ClusterCount = arrQuery[1];
                                                arrTemp.Add(objClusterStructure);
											}

											arrUpdClusters[fpos] = arrTemp;
											lastpos = fpos;
											blnMatch = true;
											break;
										}
										
										break;
									case CLUSTERING_ALGORITHMS.composite:
										// The composite algorithm needs a fuzzy-match score above
										// 0.97 against the group head.
										if (updstr.FuzzyMatch(objClusterTemp.MatchLabel) > 0.97)
										{
											
											int index = -1;
											if (ckDisplayOnly.State == NSCellStateValue.On)
											{
												index = FindCluterMatch(arrTemp, updstr);
											}
											
											if (index > -1)
											{
												objClusterStructure = (cluster_data_structure)arrTemp[index];
												objClusterStructure.rec_ids = objClusterStructure.rec_ids + "," + arrQuery[2];
												objClusterStructure.ClusterCount = (Convert.ToInt32(objClusterStructure.ClusterCount) + Convert.ToInt32(arrQuery[1])).ToString();
												arrTemp[index] = objClusterStructure;
											}
											else
											{
												objClusterStructure = new cluster_data_structure();
												objClusterStructure.StringLength = updstr.Length;
                                                if (ckDisplayOnly.State == NSCellStateValue.Off)
												{
                                                    objClusterStructure.Label = arrQuery[0];
                                                }
												else
												{
                                                    objClusterStructure.Label = tempLabel;
                                                }
                                                objClusterStructure.MatchLabel = updstr;
                                                objClusterStructure.rec_ids = arrQuery[2];
                                                objClusterStructure.ClusterCount =  arrQuery[1];
                                                arrTemp.Add(objClusterStructure);
											}
											arrUpdClusters[fpos] = arrTemp;
											lastpos = fpos;
											blnMatch = true;
											break;
										}
										
										break;
								}
							}
						}
					}
					if (blnMatch)
					{
						break;
					}
				}
				
				// No group accepted the heading, so it starts a new group, and lastpos moves to
				// that group's index.
				if (!blnMatch)
				{
					lastpos = arrUpdCount;
					ArrayList arrCluster = new ArrayList();
					objClusterStructure = new cluster_data_structure();
					objClusterStructure.StringLength = updstr.Length;
                    if (ckDisplayOnly.State == NSCellStateValue.On)
					{
                        objClusterStructure.Label = arrQuery[0];
                    }
					else
					{
                        objClusterStructure.Label = tempLabel;
                    }
                    objClusterStructure.MatchLabel = updstr;
                    objClusterStructure.rec_ids = arrQuery[2];
                    objClusterStructure.ClusterCount = arrQuery[1];
                    arrCluster.Add(objClusterStructure);
					arrUpdClusters.Add(arrCluster);
				}
			}
			
			// combine them now...
			ClusterObject oCluster;
            // A group is shown only if its entry count exceeds the threshold: -1 shows every
            // group, 1 needs at least two variants, and 5 needs at least six.
            int threshold = 1;
            switch (cmbClusterSize.SelectedIndex)
            {
                case 0:
                    threshold = -1;
                    break;
                case 1:
                    threshold = 1;
                    break;
                case 2:
                    threshold = 5;
                    break;
                default:
                    threshold = 1;
                    break;
            }

			ClusterOutlineDataSource outlinedatasource = new ClusterOutlineDataSource();
            // Each shown group becomes a parent node titled with its first entry's label. Each
            // entry becomes a child node "count: label" carrying its record ids, and the counts
            // are summed for the parent title.
            foreach (ArrayList tmpArrayList in arrUpdClusters)
            {
                int itmpCounter = 1;
                oCluster = new ClusterObject();
                int mytotal = 0;
                if (tmpArrayList.Count > threshold)
                {
                    foreach (cluster_data_structure o in tmpArrayList)
                    {
                        if (itmpCounter == 1)
                        {
                            oCluster.MyDescription = o.Label;
                            oCluster.MyIndexes = itmpCounter.ToString() as string;
                            oCluster.ClusterObjects.Add(new ClusterObject
                                (o.ClusterCount + ": " + o.Label, o.rec_ids));
                            mytotal += Convert.ToInt32(o.ClusterCount);
                        }
                        else
                        {
                            oCluster.ClusterObjects.Add(new ClusterObject
                                (o.ClusterCount + ": " + o.Label, o.rec_ids));
                            mytotal += Convert.ToInt32(o.ClusterCount);
                            oCluster.MyIndexes = itmpCounter.ToString() as string;
                        }
                        itmpCounter++;
                    }
                    // Sort choice 0 puts the total first, as "(12) -- : label", so the description
                    // sort starts from the total; otherwise the total is appended.
                    if (cmbSortBy.SelectedIndex == 0)
                    {
                        oCluster.MyDescription = "(" + mytotal.ToString() + ") -- : " + oCluster.MyDescription;
                    }
                    else
                    {
                        oCluster.MyDescription = oCluster.MyDescription + " -- (" + mytotal.ToString() + ")";
                    }
                    outlinedatasource.ClusterObjects.Add(oCluster);
                }
            }

            outlinedatasource.Sort("MyDescription", true);


            ClusterOutlineView.DataSource = outlinedatasource;
            ClusterOutlineView.Delegate = new ClusterOutlineDelegate(outlinedatasource);

			o_helper.DoEvents();
            ShowPanel(panelClusterData, panelGenerateCluster);
		}
		 
		private void ObjMarcUp_UpdateStatus(object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Records the replacement text for every selected node against the record ids it carries,
        /// and removes the edited rows from the outline. Selecting a group records it and every
        /// child. Processing is then enabled.
        /// </summary>
        private void CmdAddNodeEdit_Activated(object sender, EventArgs e)
        {
            helpers o_helper = new helpers();
            if (ClusterOutlineView.SelectedRowCount > 0)
            {
                // The row count is read once, before any rows are removed below.
                int row_count = (int)ClusterOutlineView.RowCount;
                ArrayList deletedClusters = new ArrayList();
                ArrayList deletedNodes = new ArrayList();
                for (int i = 0; i < row_count; i++)
                {
                    if (ClusterOutlineView.IsRowSelected(i))
                    {
                        ClusterObject o_node = (ClusterObject)ClusterOutlineView.ItemAtRow(i);
                        if (o_node.IsClusterGroup)
                        {
                            foreach (ClusterObject o_element in o_node.ClusterObjects)
                            {
                                Add2SavedList(o_element.MyIndexes, o_element.MyDescription, txtUpdateNode.StringValue);
                            }

                            Add2SavedList(o_node.MyIndexes, o_node.MyDescription, txtUpdateNode.StringValue);

                            deletedClusters.Add(i);
                        }
                        else
                        {
                            Add2SavedList(o_node.MyIndexes, o_node.MyDescription, txtUpdateNode.StringValue);
                            deletedNodes.Add(i);
                        }
                    }
                }

                if (deletedClusters.Count > 0)
                {
                    ClusterOutlineDataSource outlinedatasource = (ClusterOutlineDataSource)ClusterOutlineView.DataSource;
                    for (int i = deletedClusters.Count - 1; i >= 0; i--)
                    {
                        outlinedatasource.RemoveItem(ClusterOutlineView, i);
                    }
                    ClusterOutlineView.ReloadData();
                }
                if (deletedNodes.Count > 0)
                {
                    ClusterOutlineDataSource outlinedatasource = (ClusterOutlineDataSource)ClusterOutlineView.DataSource;

                    for (int i = deletedNodes.Count - 1; i >= 0; i--)
                    {
                        outlinedatasource.RemoveItem(ClusterOutlineView, i);
                    }
                    ClusterOutlineView.ReloadData();
                }

                txtUpdateNode.StringValue = "";
                cmdProcessSelections.Enabled = true;
            }
            else
            {
                o_helper.MessageBox(this, "No nodes have been selected.", "Clustering Error", false, false);
            }
        }

        /// <summary>
        /// Adds one find/replace pair for each comma-separated record id in sid. Converting an id
        /// that is not a number throws, and adding the same find text twice for one record throws
        /// from Dictionary.Add.
        /// </summary>
        private void Add2SavedList(string sid, string sfind, string sreplace)
        {
            // Node text is "count: heading", so everything up to the first colon and the spaces
            // after it are removed, e.g. "3: $aSmith" gives "$aSmith".
            if (sfind.IndexOf(": ") > -1)
            {
                sfind = sfind.Substring(sfind.IndexOf(":") + 1).TrimStart();
            }
            foreach (String s in sid.Split(",".ToCharArray()))
            {
                if (saved_changes == null)
                {
                    saved_changes = new Dictionary<int, Dictionary<string, string>>();
                }
                if (saved_changes.ContainsKey(Convert.ToInt32(s)))
                {
                    saved_changes[Convert.ToInt32(s)].Add(sfind, sreplace);
                }
                else
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add(sfind, sreplace);
                    saved_changes.Add(Convert.ToInt32(s), dict);
                }
            }
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Double-clicking copies the clicked node's text into the edit box, starting at the first
        /// '$' so the "count: " prefix is left out.
        /// </summary>
        private void ClusterOutlineView_DoubleClick(object sender, EventArgs e)
        {
            if (ClusterOutlineView.SelectedRowCount > 0)
            {
                // get the text
                string t = ((ClusterObject)ClusterOutlineView.ItemAtRow(ClusterOutlineView.SelectedRow)).MyDescription;
                if (t.IndexOf("$") > -1)
                {
                    t = t.Substring(t.IndexOf("$"));
                }
                txtUpdateNode.StringValue = t;
            }
        }

        /// <summary>
        /// Prepares the source and builds the SQLite index, then moves to the generate panel. Each
        /// run makes a new temp database. With an editor, its current records are saved to a temp
        /// file first; otherwise the path typed or picked is used.
        /// </summary>
        private void CmdImportData_Activated(object sender, EventArgs e)
		{
            helpers o_helper = new helpers();
            pInternal_Cluster_Database = o_helper.GenerateTempFile();
            if (this.pCaller != null)
			{
                pSourceFile = o_helper.GenerateTempFile();
                pCaller.SaveFile(pSourceFile,false, false);
			}
			else
			{
                pSourceFile = txtSourceFile.StringValue;
            }
			
			if (String.IsNullOrEmpty(pSourceFile))
			{
                o_helper.MessageBox(this, "You must define an input file.", "File Selection Error", false, false);
                return;
            }
			
			string sourcefile = pSourceFile;
            string[] indexed_fields;
			
			// The controlled option indexes all name and subject fields offered later by the
			// cluster-field combo; the custom option takes a comma-separated tag list; otherwise
			// every field is indexed.
			if (rdIndexControlled.State == NSCellStateValue.On)
			{
                indexed_fields = new string[] { "100", "110", "111", "130", "600", "610", "611", "630", "650", "651", "653", "654", "655", "700", "710", "711", "730" };
			}
			else if (rdIndexCustom.State == NSCellStateValue.On)
			{
                indexed_fields = txtCustomFields.StringValue.Split(",".ToCharArray());
            }
			else
			{
                indexed_fields = new string[] { "all" };
            }
			
			meparsemarkup.delimitedText objmarctext = new meparsemarkup.delimitedText();
			objmarctext.UpdateStatus += ObjMarcUp_UpdateStatus;
			
            int colCount = -1;  // use only for text files...
            // IsDelimited also reports the column count through colCount, which sizes the field
            // mapping.
            if (sourcefile.ToLower().EndsWith(".txt") && meparsemarkup.helpers.IsDelimited(sourcefile, ref colCount))
			{
				IsDelimited = true;
				string[] sarr = new string[colCount];
				
				// Create the New Mapping Scheme
				for (int i = 0; i < sarr.Length; i++)
				{
					// Column i maps to tag 100+i, e.g. three columns become 100, 101, 102.
					sarr[i] = (100 + i).ToString();
				}
				
                if (indexed_fields[0] != "all")
				{
                    for (int i = 0; i < indexed_fields.Length; i++)
					{
						try
						{
                            indexed_fields[i] = (100 + Convert.ToInt32(indexed_fields[i])).ToString();
                        }
						catch
						{
                            o_helper.MessageBox(this, "Column format is invalid.  Columns must be defined as comma delimited number (i.e.: 1,2,4)...stopping", "", false, false);
                            return;
                        }
					}
				}
				else
				{
                    // "all" on delimited data means every column tag.
                    indexed_fields = new string[colCount];
                    for (int i = 0; i < indexed_fields.Length; i++)
					{
                        indexed_fields[i] = (100 + i).ToString();
                    }
				}
				
                pSourceFile = o_helper.GenerateTempFile();
				
				// Each column becomes one field with blank indicators and its text in subfield $a.
				// After conversion the temp MARC file replaces the text file as the source.
				delimitedText.T_Fields[] fm = new delimitedText.T_Fields[sarr.Length];
                for (int i = 0; i < sarr.Length; i++)
				{
					fm[i].lng_Tab = (Convert.ToInt32(i));
					fm[i].str_Indicators = ('\\') + "" + '\\';
					fm[i].str_MARC_Field = sarr[i] + ("$a");
				}
				
                // Double quotes are treated as the text qualifier around column values.
                objmarctext.TextQualifier = ('\"').ToString();
				//Quotations
				objmarctext.processFile2MARC(sourcefile, pSourceFile, fm, null, false);
				sourcefile = pSourceFile;
			}
			
			//Build the connection
			lbStartStatus.StringValue = "Indexing File...please wait.";
            o_helper.DoEvents();

            try
            {
                clsqlite oSqlDB = new clsqlite()
                {
                    global_connection_string = this.pInternal_Cluster_Database,
                    TitleTag = "245$a"
                };

                // LastError is empty on success; any text in it is shown and the panel stays on
                // import.
                oSqlDB.DoSQLite(sourcefile, indexed_fields);
                bool blnTest = true;
                object objLastError = oSqlDB.LastError;
                if (objLastError.ToString().Length > 0)
                {
                    o_helper.MessageBox(this, objLastError.ToString(), "Clustering Error", false, false);
                    return;
                }

                // Sets default choices for the generate panel: first cluster field, Levenshtein,
                // size threshold 1, and sort by total.
                cmbClusterField.SelectItem(0);
                cmbclusteringalgorithm.SelectItem(1);
                cmbClusterSize.SelectItem(1);
                cmbSortBy.SelectItem(0);
                if (IsDelimited)
                {
                    cmbClusterField.StringValue = "Enter column to cluster (i.e. 0,1,2)";
                }
                if (!blnTest)
                {
                    o_helper.MessageBox(this, "Unabled to load dependency files...stopping.", "Clustering Error", false, false);
                    return;
                }
            }
            catch (Exception notdone)
            {
                o_helper.MessageBox(this, "Error Raised: \n\n" + notdone.ToString(), "Clustering Error", false, false);
                return;
            }
			
            ShowPanel(panelGenerateCluster, panelStart);
		}
		#endregion

        #region Radio Button Toggle Helpers
		/// <summary>
		/// Keeps the three index radios mutually exclusive by turning off every one except rd. The
		/// custom-fields box is cleared and hidden unless rd is the custom radio.
		/// </summary>
		public void SetRadioOption(NSButton rd)
        {
            if (rd != rdIndexAll)
			{
                rdIndexAll.State = NSCellStateValue.Off;
			}
			if (rd != rdIndexControlled)
			{
                rdIndexControlled.State = NSCellStateValue.Off;
			}
            if (rd != rdIndexCustom)
            {
                rdIndexCustom.State = NSCellStateValue.Off;
                txtCustomFields.StringValue = "";
                txtCustomFields.Hidden = true;
			}

            rd.State = NSCellStateValue.On;
            if (rd == rdIndexCustom)
            {
                txtCustomFields.Hidden = false;
            }
		}

        /// <summary>
        /// Shows one panel and optionally hides another; callers use it to switch between the step
        /// panels.
        /// </summary>
        public void ShowPanel(NSBox show_p, NSBox hide_p = null)
        {
            if (hide_p != null)
                hide_p.Hidden = true;
            show_p.Hidden = false;
        }
        #endregion

        #region Private helpers
        /// <summary>
        /// Returns the position of the first entry in the group whose Label equals search_label, or
        /// -1 when none does.
        /// </summary>
        private int FindCluterMatch(ArrayList t, string search_label)
		{
			int pos = 0;
			foreach (cluster_data_structure cds_o in t)
			{
				if (cds_o.Label == search_label)
				{
					return pos;
				}
				pos++;
			}
			return -1;
		}
		
		/// <summary>
		/// Keeps only the '$'-delimited subfields whose code is in subfields, with spaces and . - ,
		/// ? ! trimmed from both ends. For example "$aSmith, John,$d1900-" with "a" gives "$aSmith,
		/// John". Text before the first '$' is dropped.
		/// </summary>
		private string ExtractClusterString(string s, char[] subfields)
		{
			string[] sarray = s.Split("$".ToCharArray());
			string Return = "";
			for (int i = 1, loopTo = sarray.Length; i < loopTo; i++)
			{
				if (Array.IndexOf(subfields, sarray[i][0]) > -1)
				{
                    Return = Return + "$" + sarray[i].Trim(" .-,?!".ToCharArray());
				}
			}
			return Return;
		}
        #endregion

        /// <summary>
        /// Returns the base window cast to frmClustering.
        /// </summary>
        new public frmClustering Window
        {
            get { return (frmClustering)base.Window; }
        }

        #region Outlets
        [Outlet]
        private NSButton ckDisplayOnly { get; set; }

        [Outlet]
        private NSButton ckExtractTools { get; set; }

        [Outlet]
        private NSButton ckfingerprint { get; set; }

        [Outlet]
        private NSOutlineView ClusterOutlineView { get; set; }

        [Outlet]
        private NSComboBox cmbAlg { get; set; }

        [Outlet]
        private NSComboBox cmbClusterField { get; set; }

        [Outlet]
        private NSComboBox cmbclusteringalgorithm { get; set; }

        [Outlet]
        private NSComboBox cmbClusterSize { get; set; }

        [Outlet]
        private NSComboBox cmbSortBy { get; set; }

        [Outlet]
        private NSButton cmdAddNodeEdit { get; set; }

        [Outlet]
        private NSButton cmdClose { get; set; }

        [Outlet]
        private NSButton cmdGenerateCluster { get; set; }

        [Outlet]
        private NSButton cmdImportData { get; set; }

        [Outlet]
        private NSButton cmdOpenSourceFile { get; set; }

        [Outlet]
        private NSButton cmdProcessSelections { get; set; }

        [Outlet]
        private NSButton cmdrecluster { get; set; }

        [Outlet]
        private NSButton cmdSearchCluster { get; set; }

        [Outlet]
        private NSTextField lbStartStatus { get; set; }

        [Outlet]
        private NSTextField lbStatus { get; set; }

        [Outlet]
        private NSTextField lbStatus2 { get; set; }

        [Outlet]
        private NSBox panelClusterData { get; set; }

        [Outlet]
        private NSBox panelGenerateCluster { get; set; }

        [Outlet]
        private NSBox panelIndexOptions { get; set; }

        [Outlet]
        private NSBox panelStart { get; set; }

        [Outlet]
        private NSButton rdIndexAll { get; set; }

        [Outlet]
        private NSButton rdIndexControlled { get; set; }

        [Outlet]
        private NSButton rdIndexCustom { get; set; }

        [Outlet]
        private NSTextField txtClusterSubfields { get; set; }

        [Outlet]
        private NSTextField txtCustomFields { get; set; }

        [Outlet]
        private NSTextField txtSearchCluster { get; set; }

        [Outlet]
        private NSTextField txtSourceFile { get; set; }

        [Outlet]
        private NSTextField txtUpdateNode { get; set; }

        /// <summary>
        /// Disposes each designer outlet and sets it to null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ckDisplayOnly != null) { ckDisplayOnly.Dispose(); ckDisplayOnly = null; }
            if (ckExtractTools != null) { ckExtractTools.Dispose(); ckExtractTools = null; }
            if (ClusterOutlineView != null) { ClusterOutlineView.Dispose(); ClusterOutlineView = null; }
            if (cmbAlg != null) { cmbAlg.Dispose(); cmbAlg = null; }
            if (cmbClusterField != null) { cmbClusterField.Dispose(); cmbClusterField = null; }
            if (cmbclusteringalgorithm != null) { cmbclusteringalgorithm.Dispose(); cmbclusteringalgorithm = null; }
            if (cmbClusterSize != null) { cmbClusterSize.Dispose(); cmbClusterSize = null; }
            if (cmbSortBy != null) { cmbSortBy.Dispose(); cmbSortBy = null; }
            if (cmdAddNodeEdit != null) { cmdAddNodeEdit.Dispose(); cmdAddNodeEdit = null; }
            if (cmdClose != null) { cmdClose.Dispose(); cmdClose = null; }
            if (cmdGenerateCluster != null) { cmdGenerateCluster.Dispose(); cmdGenerateCluster = null; }
            if (cmdImportData != null) { cmdImportData.Dispose(); cmdImportData = null; }
            if (cmdOpenSourceFile != null) { cmdOpenSourceFile.Dispose(); cmdOpenSourceFile = null; }
            if (cmdProcessSelections != null) { cmdProcessSelections.Dispose(); cmdProcessSelections = null; }
            if (cmdrecluster != null) { cmdrecluster.Dispose(); cmdrecluster = null; }
            if (cmdSearchCluster != null) { cmdSearchCluster.Dispose(); cmdSearchCluster = null; }
            if (lbStartStatus != null) { lbStartStatus.Dispose(); lbStartStatus = null; }
            if (lbStatus != null) { lbStatus.Dispose(); lbStatus = null; }
            if (lbStatus2 != null) { lbStatus2.Dispose(); lbStatus2 = null; }
            if (panelClusterData != null) { panelClusterData.Dispose(); panelClusterData = null; }
            if (panelGenerateCluster != null) { panelGenerateCluster.Dispose(); panelGenerateCluster = null; }
            if (panelIndexOptions != null) { panelIndexOptions.Dispose(); panelIndexOptions = null; }
            if (panelStart != null) { panelStart.Dispose(); panelStart = null; }
            if (ckfingerprint != null) { ckfingerprint.Dispose(); ckfingerprint = null; }
            if (rdIndexAll != null) { rdIndexAll.Dispose(); rdIndexAll = null; }
            if (rdIndexControlled != null) { rdIndexControlled.Dispose(); rdIndexControlled = null; }
            if (rdIndexCustom != null) { rdIndexCustom.Dispose(); rdIndexCustom = null; }
            if (txtClusterSubfields != null) { txtClusterSubfields.Dispose(); txtClusterSubfields = null; }
            if (txtCustomFields != null) { txtCustomFields.Dispose(); txtCustomFields = null; }
            if (txtSearchCluster != null) { txtSearchCluster.Dispose(); txtSearchCluster = null; }
            if (txtSourceFile != null) { txtSourceFile.Dispose(); txtSourceFile = null; }
            if (txtUpdateNode != null) { txtUpdateNode.Dispose(); txtUpdateNode = null; }
        }
        #endregion
    }
}
