/*
 * Menu handlers for the MARC editor window: record reports (ISSN and ISBN checks, material-type
 * lists and counts, field counts), page navigation buttons, building records from harvested URLs,
 * and a task menu read from a task list file. Each report first saves the editor text to a temp
 * file with SaveFile and calls RePageDocument when UpdateModFile returns true, then reads the file
 * back line by line. A line starting "=LDR" or "=000" marks a new record. Results go to a results,
 * jump-list or field-count window that gets this controller as its MarcEditor_Window, or to a
 * message box. pEncoding, txt_change, EditForm and the txtFirstPage/txtLastPage fields are shared
 * with the rest of the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Foundation;
using AppKit;
using Interfaces;

namespace Mac_MarcEdit
{
	public partial class frmMarcEditorController : NSWindowController, IHost
	{
		#region variables

		/// <summary>
		/// Asks for a tag or tag$subfield, scans the saved document and shows, per record, the
		/// values that fail isbn.TryValidate. If none fail, a message box is shown instead.
		/// </summary>
		private void MnuReportsValidateISSN_Activated(object sender, EventArgs e)
		{
			helpers dr = new helpers();
			// Maps "Record #" plus the record number padded to seven digits to the failing values,
			// each on its own tab-indented line.
			Hashtable htColl = new Hashtable();

			string inputText = dr.InputBox(this.Window, "ISSN Field Selection", "Enter ISSN field (example: 022) or a Field and Subfield combination (example: 022$a)", "");

			// An empty or cancelled prompt ends here, before anything is saved.
			if (String.IsNullOrEmpty(inputText))
				return;

			int record_number = 0;
			string sTempFile = "";
			string cline;
			string sData;
			string sSubfield = "";


			// Example: "022$a" gives sSubfield "a" and inputText "022". Plain "022" leaves
			// sSubfield empty, and then $a and $z are checked.
			if (inputText.IndexOf("$") > -1) {
				sSubfield = inputText.Substring(4);
				inputText = inputText.Substring(0, 3);
			}

			sTempFile = dr.GenerateTempFile();
			// The save must come first so the scan sees the current edits rather than an older
			// copy.
			SaveFile(sTempFile, false, false);

			if (dr.UpdateModFile(this, sTempFile))
				RePageDocument(sTempFile);

			StreamReader sr = new StreamReader(sTempFile, pEncoding);

			while (sr.Peek() > -1)
			{
				cline = sr.ReadLine();
				if (cline.Trim().Length == 0)
					continue;
				else if (cline.Substring(0, 4).ToLower() == "=ldr" || cline.Substring(0, 4).ToLower() == "=000")
				{
					// record_number counts leader lines seen so far, so the first record is 1.
					// Matching lines before any leader are filed under record 0.
					record_number++;
					continue;
				}
				else if (cline.Substring(0, 4) == "=" + inputText)	
				{
					// Skips tag, two spaces, indicators and the first "$": for "=022
					// \\$a1234-5678", Substring(9) gives "a1234-5678". Each piece after the split
					// on "$" then begins with its subfield code.
					sData = cline.Substring((inputText.Length + 6));
					// Every branch in this loop ends with break once a qualifying subfield is
					// checked. So only the first matching subfield of each field line is tested,
					// whether it passes or fails.
					foreach (string subfield in sData.Split("$".ToCharArray()))
						if (sSubfield.Length > 0)
						{
							if (!subfield.StartsWith(sSubfield))
								continue;

							string value = subfield.Substring(1).Trim();
							if (value.IndexOf(" ") > -1)
							{
								// Keeps only the text before the first space, e.g. "0378-5955
								// (print)" becomes "0378-5955".
								value = value.Substring(0, value.IndexOf(" "));
							}

							if (isbn.TryValidate(value))
								break;
							else
							{
								// A second failure in the same record is appended to the existing
								// entry on a new line instead of adding a duplicate key.
								if (htColl.ContainsKey("Record #" + record_number.ToString().PadLeft(7, '0')))
								{
									htColl["Record #" + record_number.ToString().PadLeft(7, '0')] = htColl["Record #" + record_number.ToString().PadLeft(7, '0')] + System.Environment.NewLine + "\t" + value;
									break;
								}
								else
								{
									htColl.Add("Record #" + record_number.ToString().PadLeft(7, '0'), "\t" + value);
									break;
								}
							}
						}
						else if (subfield.StartsWith("a") || subfield.StartsWith("z"))
						{
							// Default mode: the first $a or $z piece in the field is the one
							// tested.
							string value = subfield.Substring(1).Trim();
							if (value.IndexOf(" ") > -1)
							{
								value = value.Substring(0, value.IndexOf(" "));
							}

							if (isbn.TryValidate(value))
								break;
							else
							{
								if (htColl.ContainsKey("Record #" + record_number.ToString().PadLeft(7, '0')))
								{
									htColl["Record #" + record_number.ToString().PadLeft(7, '0')] = htColl["Record #" + record_number.ToString().PadLeft(7, '0')] + System.Environment.NewLine + "\t" + value;
									break;
								}
								else
								{
									htColl.Add("Record #" + record_number.ToString().PadLeft(7, '0'), "\t" + value);
									break;
								}
							}
						}
				}
			}
			sr.Close();

			// Keys are sorted as strings. The seven-digit padding makes that order match record
			// order up to 9,999,999 records.
			if (htColl.Count > 0)
			{
				frmResultsController objResults = new frmResultsController();
				string rString = "ISSNs failing Validation:" + System.Environment.NewLine + System.Environment.NewLine;
				Object[] oList = new Object[htColl.Count];
				htColl.Keys.CopyTo(oList, 0);
				Array.Sort(oList);

				foreach (string key in oList)
				{
					// Strips the padding for display: "Record #0000042" becomes "Record # 42".
					rString += System.Text.RegularExpressions.Regex.Replace(key, "#0+", "# ") + System.Environment.NewLine;
					rString += htColl[key] + System.Environment.NewLine + System.Environment.NewLine;
				}

				objResults.Window.Center();
				objResults.ShowWindow(this);
				objResults.LoadResultsScreen(rString, frmResultsController.LOAD_TYPE.message_type);
			}
			else
				dr.MessageBox(this, "All ISSN data validates.", "Validation Process Completed");

		}

		#endregion

		#region Controller methods
		/// <summary>
		/// Moves back one page only when the first-page box shows a number above 1.
		/// </summary>
		void CmdPrevious_Activated(object sender, EventArgs e)
		{
			if (Convert.ToInt32(this.txtFirstPage.StringValue) > 1)
				JumpToPage(Convert.ToInt32(this.txtFirstPage.StringValue) - 1);
		}

		/// <summary>
		/// Prompts for a URL, or for the path of a file listing URLs. Each harvested result is
		/// appended to the editor, and MARCXML is first converted to mnemonic text.
		/// </summary>
		private void MnuToolsGenerateMARCfromURL_Activated(object sender, EventArgs e)
		{
			helpers dobj = new helpers();
			var url = "";
			var strText = "Enter URL to website.";
			string caption = "Process URL";
			string mnemonic_path = "";

			// Uses the configured MARCXML stylesheet, and falls back to MARC21slim2Mnemonic.xsl in
			// the XSLT folder when the setting is blank or the file is missing.
			mnemonic_path = clsGlobal.MARCXMLPath;
			if (mnemonic_path.Trim() == "" || File.Exists(mnemonic_path) == false)
				mnemonic_path = dobj.XSLTPath() + "MARC21slim2Mnemonic.xsl";

			//get URLS
			url = dobj.InputBox(this.Window, caption, strText, "");

			if (!string.IsNullOrEmpty(url))
			{
				// Input that is not an existing file is harvested as one URL. An existing file is
				// read as one URL per line.
				if (File.Exists(url) == false)
				{
					meedit60.meedit60 objHarvest = dobj.CreateMEditObject();
					objHarvest.FileEncoding = this.pEncoding;
					url = objHarvest.HarvestfURL(url);

					// Conversion runs only when the harvested text contains the MARC21 slim
					// namespace. Other text is appended as returned.
					if (this.IsMARCXML(url))
					{

						int intC = 0;
						var objMEngine = new mengine60.mengine60();
						url = objMEngine.ReadMARCXMLStreamtoMnemonic(url, mnemonic_path, false, out intC, 1);
					}

					// Text is appended, never replaced, and txt_change marks the document as
					// modified.
					this.EditForm.Value += url;
					this.txt_change = true;
				}
				else
				{
					StreamReader sr = new StreamReader(url);
					string url_path = "";
					while (sr.Peek() > -1)
					{
						url_path = sr.ReadLine();
						// Blank lines are skipped. Each remaining URL is harvested and appended in
						// file order.
						if (url_path.Trim().Length > 0)
						{

							meedit60.meedit60 objHarvest = dobj.CreateMEditObject();
							objHarvest.FileEncoding = this.pEncoding;
							url = objHarvest.HarvestfURL(url_path);

							if (this.IsMARCXML(url))
							{

								int intC = 0;
								var objMEngine = dobj.CreateMARCEngine();
								url = objMEngine.ReadMARCXMLStreamtoMnemonic(url, mnemonic_path, false, out intC, 1);
							}

							this.EditForm.Value += url;
							this.txt_change = true;
						}
					}
					sr.Close();
				}
				// Shown after either branch, including when nothing was appended.
				dobj.MessageBox(this, "Record has been generated.", "Generate MARC");
			}
		}
			
		/// <summary>
		/// A plain substring test for the MARC21 slim namespace URI. The XML is not parsed.
		/// </summary>
		private bool IsMARCXML(string s)
		{
			if (s.IndexOf("http://www.loc.gov/MARC21/slim") > -1)
				return true;
			else
				return false;
		}

		private void MnuToolsRDAHelper_Activated(object sender, EventArgs e)
		{
			var objController = new frmRDAHelperController();
			// Setting MarcEditor_Window links the helper window back to this editor.
			objController.MarcEditor_Window = this;
			objController.Window.Center();
			objController.ShowWindow(this);
		}

		void CmdNext_Activated(object sender, EventArgs e)
		{
			// Compares the two page boxes as text. Equal values mean the last page is showing, so
			// nothing happens.
			if (!this.txtFirstPage.StringValue.Equals(this.txtLastPage.StringValue))
				JumpToPage(Convert.ToInt32(this.txtFirstPage.StringValue) + 1);
			
		}

		/// <summary>
		/// Entry point for rebuilding the task menu from the task list file.
		/// </summary>
		internal void ReloadTasks()
		{
			LoadTaskMenu();
		}

		void CmdLast_Activated(object sender, EventArgs e)
		{
				// Jumps to the number shown in the last-page box.
				JumpToPage(Convert.ToInt32(this.txtLastPage.StringValue));

		}

		void CmdFirst_Activated(object sender, EventArgs e)
		{
				JumpToPage(1);
		}

		/// <summary>
		/// Rebuilds mnuTaskMenu from "_tasks.txt" in the task data folder. Each line is
		/// tab-separated: a name, optionally written "category|name", then a task file path.
		/// Categorised tasks go into one submenu per category. Uncategorised tasks are listed at
		/// the top level after those submenus.
		/// </summary>
		private void LoadTaskMenu()
		{
			helpers dobj = new helpers();

			// SortedDictionary keeps categories ordered by name. The "[DEFAULT]" entry collects
			// tasks that have no category.
			SortedDictionary<String, NSMenuItem> menu_items = new SortedDictionary<String, NSMenuItem>();

			NSMenuItem defaultmenu = new NSMenuItem("[DEFAULT]");
			defaultmenu.Submenu = new NSMenu();
			menu_items.Add("[DEFAULT]", defaultmenu);

			// The menu is emptied first, and items are added only after the whole file is read.
			// Any exception caught below therefore leaves the menu empty.
			mnuTaskMenu.RemoveAllItems();

			if (File.Exists(dobj.TaskDataPath(false) + "_tasks.txt"))
			{
				try
				{
					StreamReader SR = new StreamReader(dobj.TaskDataPath(false) + "_tasks.txt", System.Text.Encoding.UTF8);
					string LStr = "";

					while (SR.Peek() > -1)
					{
						LStr = SR.ReadLine();
						if (LStr.Trim().Length > 0)
						{

							string category = "";

							string[] arrLoading = LStr.Split('\t');

							if (arrLoading[0].IndexOf("|") > -1)
							{
								// "Cataloging|Fix 245" gives category "Cataloging" and name "Fix
								// 245".
								category = arrLoading[0].Split('|')[0];
								arrLoading[0] = arrLoading[0].Split('|')[1];
							}


							// Long names are cut to 25 characters: a 30-character name becomes its
							// first 22 characters plus "...".
							if (arrLoading[0].Length > 25)
							{
								LStr = arrLoading[0].Substring(0, 22) + "...";
							}
							else
							{
								LStr = arrLoading[0];
							}

							string input = arrLoading[1];

							// Task files are always looked up in the task data folder. A rooted
							// path keeps only its file name.
							if (Path.IsPathRooted(input))
								input = dobj.TaskDataPath(false) + Path.GetFileName(input);
							else
								input = dobj.TaskDataPath(false) + input;


							// Tasks whose file is missing are left out of the menu.
							if (File.Exists(input) == true)
							{

								if (!string.IsNullOrEmpty(category))
								{
									if (!menu_items.ContainsKey(category))
									{
										//category menu item - serving as a parent menu item
										NSMenuItem subMenu = new NSMenuItem(category);
										NSMenu tSubMenu = new NSMenu();

										subMenu.Submenu = tSubMenu;


										//the task item placed under the category
										NSMenuItem taskItem = new NSMenuItem(LStr);
										// The tooltip keeps the path as written in the list, and
										// TaskMenu_Activated runs the task from it.
										taskItem.ToolTip = arrLoading[1];
										taskItem.Activated += TaskMenu_Activated;

										subMenu.Submenu.AddItem(taskItem);

										menu_items.Add(category, subMenu);
									}
									else
									{
										//if the category menu already exists, add the actual menu item to it
										var menuitem = menu_items[category];


										NSMenuItem taskItem = new NSMenuItem(LStr);
										taskItem.ToolTip = arrLoading[1];

										taskItem.Activated += TaskMenu_Activated;


										menuitem.Submenu.AddItem(taskItem);
										menu_items[category] = menuitem;
									}
								}
								else
								{
									//else, we add it to the default menu item
									var item = menu_items["[DEFAULT]"];
									NSMenuItem taskItem = new NSMenuItem(LStr);
									taskItem.ToolTip = arrLoading[1];

									taskItem.Activated += TaskMenu_Activated;

									item.Submenu.AddItem(taskItem);
									menu_items["[DEFAULT]"] = item;
								}
							}
						}
					}

					SR.Close();

					//top level items - and then the default items
					foreach (KeyValuePair<string, NSMenuItem> item in menu_items)
					{
						// Category submenus are added first, in sorted order.
						if (item.Key != "[DEFAULT]")
							this.mnuTaskMenu.AddItem(item.Value);
					}

					var itm = menu_items["[DEFAULT]"];
					var default_submenuitems = itm.Submenu;
					
					// Default tasks are rebuilt as new top-level items with the same title,
					// tooltip and handler, instead of moving the items that already sit in the
					// "[DEFAULT]" submenu.
					for (int i = 0; i < default_submenuitems.Count; i++)
					{
						var sMenuItem = default_submenuitems.ItemAt(i);

						NSMenuItem cmitem = new NSMenuItem(sMenuItem.Title);
						cmitem.ToolTip = sMenuItem.ToolTip;
						cmitem.Activated += TaskMenu_Activated;
						this.mnuTaskMenu.AddItem(cmitem);
					}
				}
				catch
				{

				}
			}
		}

		private void TaskMenu_Activated(object sender, EventArgs e)
		{
			helpers dr = new helpers();
			NSMenuItem i = (NSMenuItem)sender;
			// The task path comes from the tooltip set in LoadTaskMenu.
			string savePath = i.ToolTip;
			this.RunTask(savePath, false);
			// Running a task is treated as an edit, so the document is flagged as changed.
			this.txt_change = true;
		}

		private void MnuToolsManageTasks_Activated(object sender, EventArgs e)
		{
			var objController = new frmTaskManagerController();
			// The task manager gets this editor as its MarcEditor_Window.
			objController.MarcEditor_Window = this;
			objController.Window.Center();
			objController.ShowWindow(this);
		}

		private void MnuReportsMaterialTypeComputerFiles_Activated(object sender, EventArgs e)
		{
			// Each material-type menu passes a keyword. FindMaterial lowercases it, so only
			// case-insensitive spelling matters.
			this.FindMaterial("Computers");
		}

		private void MnuReportsMaterialTypesVisualMaterials_Activated(object sender, EventArgs e)
		{
			this.FindMaterial("Visual");
		}

		private void MnuReportsMaterialTypesSoundRecordings_Activated(object sender, EventArgs e)
		{
			this.FindMaterial("Sound");
		}

		private void MnuReportsMaterialTypesScores_Activated(object sender, EventArgs e)
		{
			this.FindMaterial("Scores");
		}

		private void MnuReportsMaterialTypesMixMaterials_Activated(object sender, EventArgs e)
		{
			this.FindMaterial("Mixed");
		}

		private void MnuReportsMaterialTypesMaps_Activated(object sender, EventArgs e)
		{
			this.FindMaterial("Maps");
		}

		private void MnuReportsMaterialTypeContinuingResources_Activated(object sender, EventArgs e)
		{
			this.FindMaterial("Continuing");
		}

		/// <summary>
		/// Saves the document, then lists the leader line and record number of each record whose
		/// leader type matches p, for example "books" or "maps". Matches go to a jump-list window;
		/// if there are none, a message box is shown.
		/// </summary>
		private void FindMaterial(string p)
		{
			helpers dobj = new helpers();

			string sTempFile = dobj.GenerateTempFile();
			string tRes = dobj.GenerateTempFile();
			
			this.SaveFile(sTempFile, false, false);

			if (dobj.UpdateModFile(this, sTempFile))
				RePageDocument(sTempFile);


			StreamReader sr = new StreamReader(sTempFile, pEncoding, false);


			//Create a temp file that holds the results
			StreamWriter nw = new StreamWriter(tRes, false, this.pEncoding);

			string LDR = "";
			int RecordCount = 0;
			string LDR06 = "";

			ArrayList enums = new ArrayList();
			// Each Find_Enum holds the matching leader line and its 1-based record number for the
			// jump list.
			meedit60.meedit60.Find_Enum finds;

			var list_window = new frmJumpListController();

			while (sr.Peek() > -1)
			{
				LDR = sr.ReadLine();

				if (LDR.Trim().Length == 0)
					continue;
				else if (LDR.Substring(0, 4).ToLower() == "=ldr" || LDR.Substring(0, 4).ToLower() == "=000")
				{
					// RecordCount is incremented before matching, so found records are numbered
					// from 1.
					RecordCount++;
					// For "=LDR  00000nam  ...", index 12 gives "a" (the type code) and index 13
					// gives "m" (the next leader character).
					string mattype = LDR.Substring(12, 1);
					LDR06 = LDR.Substring(13, 1);

					switch (mattype.ToLower())
					{
						case "a":
						case "t":
							// Types "a" and "t" are split by that next character: a, c, d or m
							// counts as books, anything else as continuing resources.
							if (new Regex("[acdm]").IsMatch(LDR06))
							{
								if (p.ToLower() == "books")
								{
									finds = new meedit60.meedit60.Find_Enum();
									finds.found_line = LDR;
									finds.record_number = RecordCount;
									enums.Add(finds);
								}
								continue;
								
							}
							else
							{
								//ContinuingResources
								if (p.ToLower() == "continuing")
								{
									finds = new meedit60.meedit60.Find_Enum();
									finds.found_line = LDR;
									finds.record_number = RecordCount;
									enums.Add(finds);
									continue;
								}

							}
							continue;
						// Visual: g, k, r, o. Mixed: p. Maps: e, f. Scores: c, d. Sound: i, j.
						// Computer files: m. Other type codes match no report.
						case "g":
						case "k":
						case "r":
						case "o":

							//Visual
							if (p.ToLower() == "visual")
							{
								finds = new meedit60.meedit60.Find_Enum();
								finds.found_line = LDR;
								finds.record_number = RecordCount;
								enums.Add(finds);
								continue;
							}
							continue;

						case "p":

							//Mixed
							if (p.ToLower() == "mixed")
							{
								finds = new meedit60.meedit60.Find_Enum();
								finds.found_line = LDR;
								finds.record_number = RecordCount;
								enums.Add(finds);
								continue;
							}
							continue;
						case "e":
						case "f":

							//Maps
							if (p.ToLower() == "maps")
							{
								finds = new meedit60.meedit60.Find_Enum();
								finds.found_line = LDR;
								finds.record_number = RecordCount;
								enums.Add(finds);
								continue;
							}
							continue;
						case "c":
						case "d":

							//Scores
							if (p.ToLower() == "scores")
							{
								finds = new meedit60.meedit60.Find_Enum();
								finds.found_line = LDR;
								finds.record_number = RecordCount;
								enums.Add(finds);
								continue;
							}
							continue;
						case "i":
						case "j":
							//Sound recordings
							if (p.ToLower() == "sound")
							{
								finds = new meedit60.meedit60.Find_Enum();
								finds.found_line = LDR;
								finds.record_number = RecordCount;
								enums.Add(finds);
								continue;
							}
							continue;
						case "m":
							//Computer files
							if (p.ToLower() == "computers")
							{
								finds = new meedit60.meedit60.Find_Enum();
								finds.found_line = LDR;
								finds.record_number = RecordCount;
								enums.Add(finds);
							}

							continue;
					}
				}
			}

			sr.Close();
			nw.Close();
			if (enums.Count > 0)
			{
				
				// The jump list gets this editor so selecting an entry can move within it.
				list_window.MarcEditor_Window = this;
				list_window.enums = enums;
				list_window.Window.Center();
				list_window.ShowWindow(this);
				
			}
			else
				dobj.MessageBox(this, "No items found.", "Material Report Generation");
		}

		private void MnuToolsEditIndicators_Activated(object sender, EventArgs e)
		{
			// Opens the batch edits window on the indicator tab, tied to this editor.
			var objController = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_indicators);
			objController.Window.Center();
			objController.MarcEditor_Window = this;
			objController.ShowWindow(this);
		}

		private void MnuReportsMaterialTypeBooks_Activated(object sender, EventArgs e)
		{
			// The keyword "Books" is lowercased to "books" in FindMaterial.
			this.FindMaterial("Books");
		}

		/// <summary>
		/// Counts records per material type from the leader and breaks each count down by form: the
		/// 008 form of item, or the 245 $h when 008 gives no known form. The totals are shown in
		/// the results window.
		/// </summary>
		private void MnuReportsMaterialTypesGenerateReport_Activated(object sender, EventArgs e)
		{
			helpers dobj = new helpers();
			Hashtable materials = new Hashtable();
			Hashtable subtypes = new Hashtable();

			// All eight categories start at 0, so the (int) casts below always find a value.
			materials.Add("Books", 0);
			materials.Add("Continuing Resources", 0);
			materials.Add("Visual Materials", 0);
			materials.Add("Mixed Materials", 0);
			materials.Add("Maps", 0);
			materials.Add("Scores", 0);
			materials.Add("Sound Recordings", 0);
			materials.Add("Computer Files", 0);

			string sTempFile = "";
			string LDR = "";

			string LDR06 = "";
			// The category of the most recent leader. Later 008 and 245 lines in the same record
			// are counted under it.
			string LastMaterial = "";

			bool material = false;

			sTempFile = dobj.GenerateTempFile();
			SaveFile(sTempFile, false, false, true);
			if (dobj.UpdateModFile(this, sTempFile))
				RePageDocument(sTempFile);


			StreamReader sr = new StreamReader(sTempFile, pEncoding);

			while (sr.Peek() > -1)
			{
				LDR = sr.ReadLine();
				if (LDR.Trim().Length == 0)
					continue;
				else if (LDR.Substring(0, 4).ToLower() == "=ldr" || LDR.Substring(0, 4).ToLower() == "=000")
				{
					//this is a leader line
					string mattype = LDR.Substring(12, 1);
					LDR06 = LDR.Substring(13, 1);
					// Reset for each record. It is set to true only when 008 yields a known form.
					material = false;

					switch (mattype.ToLower())
					{
						case "a":
						case "t":
							// The same leader rules as FindMaterial: "a" or "t" with a, c, d or m
							// next is Books, otherwise Continuing Resources.
							if (new Regex("[acdm]").IsMatch(LDR06))
							{
								materials["Books"] = (int)materials["Books"] + 1;
								LastMaterial = "Books";
								continue;
							}
							else
							{
								//ContinuingResources
								materials["Continuing Resources"] = (int)materials["Continuing Resources"] + 1;
								LastMaterial = "Continuing Resources";
								continue;
							}
						case "g":
						case "k":
						case "r":
						case "o":

							materials["Visual Materials"] = (int)materials["Visual Materials"] + 1;
							LastMaterial = "Visual Materials";
							continue;

						case "p":

							materials["Mixed Materials"] = (int)materials["Mixed Materials"] + 1;
							LastMaterial = "Mixed Materials";
							continue;
						case "e":
						case "f":

							materials["Maps"] = (int)materials["Maps"] + 1;
							LastMaterial = "Maps";
							continue;
						case "c":
						case "d":

							materials["Scores"] = (int)materials["Scores"] + 1;
							LastMaterial = "Scores";
							continue;
						case "i":
						case "j":

							materials["Sound Recordings"] = (int)materials["Sound Recordings"] + 1;
							LastMaterial = "Sound Recordings";
							continue;
						case "m":
							materials["Computer Files"] = (int)materials["Computer Files"] + 1;
							LastMaterial = "Computer Files";
							continue;
					}

				}
				else if (LDR.Substring(0, 4) == "=008")
				{
					string reproduction = "";
					// With the "=008  " prefix, index 35 is 008/29 (form of item for maps and
					// visual materials) and index 29 is 008/23 (form of item for the other types).
					if (LastMaterial == "Maps" || LastMaterial == "Visual Materials")
						reproduction = LDR.Substring(35, 1);
					else
						reproduction = LDR.Substring(29, 1);

					switch (reproduction.ToLower())
					{
						case "a":
							reproduction = "Microfilm";
							break;
						case "b":
							reproduction = "Microform";
							break;
						case "c":
							reproduction = "Microopaque";
							break;
						case "d":
							reproduction = "Large Print";
							break;
						case "f":
							reproduction = "Brailie";
							break;
						case "o":
							reproduction = "Online";
							break;
						case "q":
							reproduction = "Direct Electronic";
							break;
						case "r":
							reproduction = "Regular Print Reproduction";
							break;
						case "s":
							reproduction = "Electronic";
							break;
						// Codes outside the list give "", and no subtype is counted for them.
						default:
							reproduction = "";
							break;
					}

					if (reproduction != "")
					{
						// A known 008 form suppresses the 245 $h count for this record.
						material = true;
						if (!subtypes.ContainsKey(LastMaterial + "_" + reproduction))
							subtypes.Add(LastMaterial + "_" + reproduction, 1);
						else
							subtypes[LastMaterial + "_" + reproduction] = (int)subtypes[LastMaterial + "_" + reproduction] + 1;
					}

				}
				else if (LDR.Substring(0, 4) == "=245")
				{
					string y = "";

					if (!material)
					{
						if (LDR.IndexOf("$h") > -1)
						{
							//get $h 
							foreach (string subfield in LDR.Split("$".ToCharArray()))
							{
								if (subfield.StartsWith("h"))
								{
									// Example: "h[videorecording] /" becomes "videorecording" and
									// then "Videorecording", counted as "Visual
									// Materials_Videorecording".
									y = subfield.Substring(1).Replace("[", "").Replace("]", "").TrimEnd(" /.:;".ToCharArray());
									y = y.Substring(0, 1).ToUpper() + y.Substring(1);
									break;
								}
							}

							if (!subtypes.ContainsKey(LastMaterial + "_" + y))
								subtypes.Add(LastMaterial + "_" + y, 1);
							else
								subtypes[LastMaterial + "_" + y] = (int)subtypes[LastMaterial + "_" + y] + 1;

						}
					}
				}
				
			}

			sr.Close();
			frmResultsController objResults = new frmResultsController();

			string data = "";
			data = "Material Type Report Results" + System.Environment.NewLine + System.Environment.NewLine;
			string[] hkeys = new string[materials.Count];
			string[] subtype_keys = new string[subtypes.Count];
			materials.Keys.CopyTo(hkeys, 0);
			subtypes.Keys.CopyTo(subtype_keys, 0);
			Array.Sort(subtype_keys);
			Array.Sort(hkeys);

			// Only categories with a count above 0 are printed. Each is followed by the subtypes
			// whose key starts with its name, printed without the "name_" prefix.
			foreach (string k in hkeys)
				if ((int)materials[k] > 0)
				{
					data += k + ": " + Convert.ToString((int)materials[k]) + System.Environment.NewLine;
					foreach (string t in subtype_keys)
					{
						if (t.StartsWith(k))
							data += "\t" + t.Substring(k.Length + 1) + ": " + Convert.ToString((int)subtypes[t]) + System.Environment.NewLine;
					}
				}


			objResults.Window.Center();
			objResults.ShowWindow(this);
			objResults.LoadResultsScreen(data, frmResultsController.LOAD_TYPE.message_type);
		}

		/// <summary>
		/// Works like the ISSN handler: same field prompt, padded record keys,
		/// first-matching-subfield rule and isbn.TryValidate check. Only the prompt and message
		/// texts differ.
		/// </summary>
		void MnuReportsValidateISBNs_Activated(object sender, EventArgs e)
		{
			helpers dr = new helpers();
			Hashtable htColl = new Hashtable();

			string inputText = dr.InputBox(this.Window, "ISBN Field Selection", "Enter ISBN field (example: 020) or a Field and Subfield combination (example: 776$a)", "");

			if (String.IsNullOrEmpty(inputText))
				return;

			int record_number = 0;
			string sTempFile = "";
			string cline;
			string sData;
			string sSubfield = "";


			if (inputText.IndexOf("$") > -1) {
				sSubfield = inputText.Substring(4);
				inputText = inputText.Substring(0, 3);
			}

			sTempFile = dr.GenerateTempFile();
			SaveFile(sTempFile, false, false);

			if (dr.UpdateModFile(this, sTempFile))
				RePageDocument(sTempFile);

			StreamReader sr = new StreamReader(sTempFile, pEncoding);

			while (sr.Peek() > -1)
			{
				cline = sr.ReadLine();
				if (cline.Trim().Length == 0)
					continue;
				else if (cline.Substring(0, 4).ToLower() == "=ldr" || cline.Substring(0, 4).ToLower() == "=000")
				{
					record_number++;
					continue;
				}
				else if (cline.Substring(0, 4) == "=" + inputText)	
				{
					sData = cline.Substring((inputText.Length + 6));
					foreach (string subfield in sData.Split("$".ToCharArray()))
						if (sSubfield.Length > 0)
						{
							if (!subfield.StartsWith(sSubfield))
								continue;

							string value = subfield.Substring(1).Trim();
							if (value.IndexOf(" ") > -1)
							{
								value = value.Substring(0, value.IndexOf(" "));
							}

							if (isbn.TryValidate(value))
								break;
							else
							{
								if (htColl.ContainsKey("Record #" + record_number.ToString().PadLeft(7, '0')))
								{
									htColl["Record #" + record_number.ToString().PadLeft(7, '0')] = htColl["Record #" + record_number.ToString().PadLeft(7, '0')] + System.Environment.NewLine + "\t" + value;
									break;
								}
								else
								{
									htColl.Add("Record #" + record_number.ToString().PadLeft(7, '0'), "\t" + value);
									break;
								}
							}
						}
						else if (subfield.StartsWith("a") || subfield.StartsWith("z"))
						{
							string value = subfield.Substring(1).Trim();
							if (value.IndexOf(" ") > -1)
							{
								value = value.Substring(0, value.IndexOf(" "));
							}

							if (isbn.TryValidate(value))
								break;
							else
							{
								if (htColl.ContainsKey("Record #" + record_number.ToString().PadLeft(7, '0')))
								{
									htColl["Record #" + record_number.ToString().PadLeft(7, '0')] = htColl["Record #" + record_number.ToString().PadLeft(7, '0')] + System.Environment.NewLine + "\t" + value;
									break;
								}
								else
								{
									htColl.Add("Record #" + record_number.ToString().PadLeft(7, '0'), "\t" + value);
									break;
								}
							}
						}
				}
			}
			sr.Close();

			if (htColl.Count > 0)
			{
				frmResultsController objResults = new frmResultsController();
				string rString = "ISBNs failing Validation:" + System.Environment.NewLine + System.Environment.NewLine;
				Object[] oList = new Object[htColl.Count];
				htColl.Keys.CopyTo(oList, 0);
				Array.Sort(oList);

				foreach (string key in oList)
				{
					rString += System.Text.RegularExpressions.Regex.Replace(key, "#0+", "# ") + System.Environment.NewLine;
					rString += htColl[key] + System.Environment.NewLine + System.Environment.NewLine;
				}

				objResults.Window.Center();
				objResults.ShowWindow(this);
				objResults.LoadResultsScreen(rString, frmResultsController.LOAD_TYPE.message_type);
			}
			else
				dr.MessageBox(this, "All ISBN data validates.", "Validation Process Completed");
		}

		void MnuReportsMarcValidator_Activated(object sender, EventArgs e)
		{
			// Runs the record validator used by the Tools menu.
			MnuToolsValidateRecords_Activated(sender, new EventArgs());

		}

		/// <summary>
		/// Counts each tag's total occurrences and the number of records that contain it. The
		/// sorted lines go to the field-count window, and the temp file is deleted afterwards.
		/// </summary>
		void MnuReportsFieldCount_Activated(object sender, EventArgs e)
		{
			helpers dobj = new helpers();
			string msg = "";
			// hash holds total occurrences per tag; recordHash holds the number of records with
			// the tag; RecordFields holds per-tag counts for the current record only.
			SortedList hash = new SortedList();
			SortedList recordHash = new SortedList();

			SortedList RecordFields = new SortedList();

			ArrayList output = new ArrayList();
			int RecordCount = -1;
			
			
			string sTemp = "";
			string sLine = "";

			sTemp = dobj.GenerateTempFile();
			SaveFile(sTemp, false, false);

			if (dobj.UpdateModFile(this, sTemp))
				RePageDocument(sTemp);

			StreamReader sr = new StreamReader(sTemp, System.Text.Encoding.UTF8);

			while (sr.Peek() > -1)
			{
				sLine = sr.ReadLine();
				if (sLine.Trim().Length != 0 || (sLine.Trim().Length > 0 && sr.Peek() == -1))
				{

					if (sLine.Substring(0, 4).ToLower() == "=ldr" || sLine.Substring(0, 4).ToLower() == "=000")
					{
						// Leader lines are renamed "=000" so they are counted under tag 000.
						sLine = "=000" + sLine.Substring(4);
					}

					// Example: two records, the first with two 650s and the second with one, give
					// hash 650 = 3 and recordHash 650 = 2.
					if (hash[sLine.Substring(1, 3)] == null){
						hash.Add(sLine.Substring(1, 3), 1);
						RecordFields.Add(sLine.Substring(1, 3), 1);
					}
					else{
						hash[sLine.Substring(1, 3)] = (int)hash[sLine.Substring(1, 3)] + 1;
						if (RecordFields[sLine.Substring(1, 3)] == null)
							RecordFields.Add(sLine.Substring(1, 3), 1);
						else
							RecordFields[sLine.Substring(1, 3)] = (int)RecordFields[sLine.Substring(1, 3)] + 1;
					}
					
				}   //end File evaluation
				// A record ends at a blank line or at end of file. The RecordFields.Count check
				// stops repeated blank lines from counting an empty record.
				if ((sLine.Trim().Length == 0 && RecordFields.Count > 0) || (sr.Peek() == -1 && RecordFields.Count > 0))
				{
					
					// Each tag present in the finished record adds one to its record count.
					// Clearing RecordFields then starts the next record.
					foreach (DictionaryEntry x in RecordFields)
					{
						if (x.Value != null && (int)x.Value > 0){
							if (recordHash[x.Key.ToString()] == null)
								recordHash.Add(x.Key.ToString(), 1);
							else
								recordHash[x.Key.ToString()] = Convert.ToInt32(recordHash[x.Key.ToString()]) + 1;
						}
					}
					
					RecordFields.Clear();
					RecordCount++;
				}
			}

			foreach (DictionaryEntry entry in hash)
			{
				if (entry.Value != null && (int)entry.Value > 0)
				{
					msg = "Field {field_num}: {record_number} occurrences.";
					// Produces lines such as "Field 245: 12 occurrences.  Found in 10 records."
					msg = msg.Replace("{field_num}", entry.Key.ToString()).Replace("{record_number}", entry.Value.ToString());

					if (recordHash[entry.Key.ToString()] != null)
						msg +=  "  Found in " + recordHash[entry.Key.ToString()].ToString() + " records.";
					

					sLine = msg ;
					output.Add(sLine);
				}
			}
			sr.Close();
			File.Delete(sTemp);

			// Sorted as strings. Tags are three characters wide, so the lines follow tag order.
			output.Sort();

			var window = new frmFieldCountController();
			window.MarcEditor_Window = this;
			window.FieldCount = output;
			window.Window.Center();
			window.ShowWindow(this);
		}

		void MnuToolsSwapFields_Activated(object sender, EventArgs e)
		{
			// Opens the batch edits window on the swap-fields tab, tied to this editor.
			var objController = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.swap_fields);
			objController.Window.Center();
			objController.MarcEditor_Window = this;
			objController.ShowWindow(this);
		}

		void MnuToolsEditSubfields_Activated(object sender, EventArgs e)
		{
			// Opens the batch edits window on the subfield tab, tied to this editor.
			var objController = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_subfields);
			objController.Window.Center();
			objController.MarcEditor_Window = this;
			objController.ShowWindow(this);
		}

		void MnuToolsEditFields_Activated(object sender, EventArgs e)
		{
			// Opens the batch edits window on the field tab, tied to this editor.
			var objController = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_field);
			objController.Window.Center();
			objController.MarcEditor_Window = this;
			objController.ShowWindow(this);
		}
		#endregion
	}
}
