/*
 * Menu handlers and helpers for one partial part of the MARC editor window cover debug packaging,
 * session log viewing and cleanup, auto-backup, smart-character cleaning, blank-line removal,
 * coordinate conversion, duplicate-tag search, OpenRefine import/export and opening tool windows.
 * Most editing tools follow the same path: SaveFile writes the current editor text to a temp file,
 * a reader or the meedit60 bridge produces a changed copy, and helpers.SetSpecialUndo registers
 * the before/after files so the editor can swap them in. When bTask is true, menu handlers do not
 * run the tool; they pass a tab-separated task string to pTEditor.SetTask at pTaskIndex and close
 * the window. The log handler, auto-save file path and export counter are fields shared across
 * these methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using AppKit;
using Foundation;
using CoreGraphics;


namespace Mac_MarcEdit {
	#region frmMarcEditorController class

	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost{

		/// <summary>
		/// Gathers the editor's working files into a temp "debug_data" folder and zips them to
		/// debugging.zip in the user's Personal folder. The folder is emptied before use and
		/// emptied again afterwards, so no leftovers from an earlier run can end up in the archive.
		/// </summary>
		void MnuFilePackage4Debugging_Activated(object sender, EventArgs e) {
			helpers objHelper = new helpers();
			if (objHelper.MessageBox(this, "This function will package all application temporary files and save files.  If you are working with large data files, this could take a while.  Would you like to proceed?", "Generate Debug Package", true, true) == false)
				return;

			// The staging folder always lives under the helper's temp path, so its location stays
			// the same from one run to the next.
			string debugFile = objHelper.GetTempPath() + "debug_data" + Path.DirectorySeparatorChar;
			if (Directory.Exists(debugFile) == true) {
				//wipe out the directory
				try {
					Directory.Delete(debugFile, true);
				// The folder is recreated right after the recursive delete so the copy steps below
				// always have an existing destination.
				Directory.CreateDirectory(debugFile);
				} catch {
					objHelper.MessageBox(this, "Unable to generate the debugging package", "", false, false);
					return;
				}
			} else {
				try {
					Directory.CreateDirectory(debugFile);
				} catch {
					objHelper.MessageBox(this, "Unable to generate the debugging package", "", false, false);
					return;
				}
			}

				// Copy order matters: Copy2DebugPackage never overwrites, so if two sources share
				// a file name, the first one copied (the mod file, then the special temp file, the
				// temp collection, and finally the auto-save) is the one kept.
				try {
					if (File.Exists(gModFile))
						Copy2DebugPackage(gModFile, debugFile + new System.IO.FileInfo(gModFile).Name);

					if (File.Exists(gTempSpecial))
						Copy2DebugPackage(gTempSpecial, debugFile + new System.IO.FileInfo(gTempSpecial).Name);

					string[] files = helpers.TmpColl;
					foreach (string filex in files) {
						if (File.Exists(filex))
							Copy2DebugPackage(filex, debugFile + new System.IO.FileInfo(filex).Name);
					}

					if (File.Exists(pAutoSaveFile)) {
						Copy2DebugPackage(pAutoSaveFile, debugFile + new System.IO.FileInfo(pAutoSaveFile).Name);
					}
			
				// An older archive is removed first; if it is locked the delete error is swallowed
				// and CreateZip below deals with the existing file.
				if (File.Exists(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "debugging.zip")) == true) {
					try {
						File.Delete(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "debugging.zip"));
					} catch { }
				}

				ICSharpCode.SharpZipLib.Zip.FastZip zipObj = new ICSharpCode.SharpZipLib.Zip.FastZip();
					// The true flag makes the zip recurse into subfolders of the staging folder,
					// and the empty string is the file filter passed to FastZip.
					zipObj.CreateZip(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "debugging.zip"), debugFile, true, "");

				try {
					Directory.Delete(debugFile, true);
				Directory.CreateDirectory(debugFile);
				} catch { }

				objHelper.MessageBox(this, "Debug file created at: " + Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "debugging.zip"), "", false, false);
				} catch (System.Exception err) {
					objHelper.MessageBox(this, "Unable to generate the debugging package\n\n" + err.ToString(), "", false, false);

				// Cleanup after a failure mirrors the success path so a partly filled staging
				// folder is not carried into the next run.
				try {
					Directory.Delete(debugFile, true);
				Directory.CreateDirectory(debugFile);
				} catch { }
			}



		}

		/// <summary>
		/// Copies g to v only when the source exists and the destination does not, so a name clash
		/// keeps the earlier copy; copy errors are ignored so one unreadable file does not stop the
		/// package.
		/// </summary>
		void Copy2DebugPackage(string g, string v)
		{
			try {
				if (File.Exists(g) && File.Exists(v) == false)
					File.Copy(g, v, false);
			} catch { }
		}

		/// <summary>
		/// Replaces logfilehandler with a new append-mode writer on tmpf using the editor's
		/// encoding; the previous writer is not closed here.
		/// </summary>
		internal void ReSetHandle(string tmpf) {
			logfilehandler = new StreamWriter(tmpf, true, pEncoding);
		}

		/// <summary>
		/// Shows the live session log in a results window. It works only while logfilehandler is
		/// set, and reads the file path back from the writer's underlying FileStream.
		/// </summary>
		void MnuReportsLogViewCurrent_Activated(object sender, EventArgs e) {
			helpers objGeneral = new helpers();

			if (logfilehandler != null) {
				try {
					// Flushing first ensures entries still buffered in the writer appear in the
					// text read below.
					logfilehandler.Flush();
					// The cast assumes the writer sits on a FileStream; any other stream type
					// throws and is reported through the "handle has been lost" message.
					string pathofFile = ((System.IO.FileStream)logfilehandler.BaseStream).Name;

					if (File.Exists(pathofFile) == true) {
						frmResultsController resultsWindow = new frmResultsController();
					resultsWindow.Window.Center();
					string fileBuilder = "";

						// FileShare.ReadWrite is needed because the log writer still has the file
						// open for writing.
						using (FileStream outFile = File.Open(pathofFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
							using (StreamReader tmpReader = new StreamReader(outFile, pEncoding)) {
								fileBuilder = tmpReader.ReadToEnd();
								resultsWindow.Window.Title = "Log File: " + System.IO.Path.GetFileName(pathofFile);

								resultsWindow.ShowWindow(this);
								resultsWindow.LoadResultsScreen(fileBuilder, frmResultsController.LOAD_TYPE.message_type);
							}
						}
					} else {
						objGeneral.MessageBox(this, "Log file not located.", "", false, false);
					}
				} catch {
					objGeneral.MessageBox(this, "Logging stream handle has been lost.  You can access the log file via the log folder.", "", false, false);
				}
			}
		}

		/// <summary>
		/// Asks the operating system to open the log folder path, so the user sees every log file
		/// in the default viewer.
		/// </summary>
		void MnuReportsLogsViewAll_Activated(object sender, EventArgs e) {
			helpers objGeneral = new helpers();
			System.Diagnostics.Process.Start(objGeneral.LogDataPath());
		}

		void MnuReportsDeleteLogs_Activated(object sender, EventArgs e) {
			helpers objHelper = new helpers();
			// Deletes every file in the log folder; files that cannot be deleted, such as the
			// active session log held open by logfilehandler, are skipped silently, which the
			// final message words as "not in use".
			string[] filePaths = Directory.GetFiles(objHelper.LogDataPath());

			foreach (string filePath in filePaths) {
				if (File.Exists(filePath)) {
					try {
						File.Delete(filePath);
					} catch { }
				}
			}

			objHelper.MessageBox(this, "Log files not in use at: " + objHelper.LogDataPath() + " have been deleted.", "",
						false, false);
		}

		void OpenRecentItem_Activated(object sender, EventArgs e) {
			new helpers();
			// Recent-file menu items are looked up in objRecentList by their native handle string,
			// so only items registered under that handle open a file.
			if (objRecentList.ContainsKey(((NSMenuItem)sender).Handle.ToString()))
				LoadFile(objRecentList[((NSMenuItem)sender).Handle.ToString()].ToString(), true, true);
		}

		void HandleTimerCallback(Object state) {
			// Called from a threading timer; the new thread only marshals AutoBackup onto the main
			// thread, because it writes editor content and UI state that must be touched there.
			Thread tX = new Thread(new ThreadStart(delegate {
				InvokeOnMainThread(new Action(() => { AutoBackup(); }));
			})); tX.Start();
		}

		void Timer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
		{
			// Same hand-off as HandleTimerCallback but for a System.Timers.Timer Elapsed event, so
			// either timer type can drive auto-save.
			Thread tX = new Thread(new ThreadStart(delegate {
				InvokeOnMainThread(new Action(() => { AutoBackup(); }));
			})); tX.Start();
		}

		//backup thread
		internal void AutoBackup() 
		{
			try
			{
				helpers objHelper = new helpers();
	            // The auto-save folder is created on demand so AutoSaveFile always has a
	            // destination, even after the folder was removed.
	            if (!Directory.Exists(objHelper.AutoSavePath()))
					Directory.CreateDirectory(objHelper.AutoSavePath());

				AutoSaveFile(pAutoSaveFile);
			}
			catch(Exception er)
			{
				helpers objPub = new helpers();
					objPub.MessageBox(this, er.Message, "error", false, false);
			}
		}

		/// <summary>
		/// Only acts when session logging is on: closes the writer, then deletes the log if nothing
		/// was ever written (length 0) so empty sessions leave no files behind. Errors are ignored
		/// because this runs during teardown.
		/// </summary>
		internal void CleanupSessionLog() {
			if (bRunLogging == true) {
				try {
					if (logfilehandler != null) {
						string pathofFile = ((FileStream)logfilehandler.BaseStream).Name;
						logfilehandler.Close();
						FileInfo f1 = new FileInfo(pathofFile);
						if (f1.Length == 0) {
							File.Delete(pathofFile);
						}
					}
				} catch { }
			}
		}

		internal void DeleteAutoBackup() {
			// Removes the current auto-save file, typically once its content is no longer needed;
			// a locked file is left in place without an error.
			if (File.Exists(pAutoSaveFile) == true) {
				try {
					File.Delete(pAutoSaveFile);
				} catch { }
			}
		}

		void MnuOCLCSearch_Activated(object sender, EventArgs e) {
			frmSearchOCLCController oEditScreen = new frmSearchOCLCController();
			// FrmG links the search window back to this editor so results can be returned to it.
			oEditScreen.FrmG = this;
			oEditScreen.Window.Center();
			oEditScreen.ShowWindow(this);
		}

		/// <summary>
		/// Runs the smart-character cleanup driven by smartlist.txt in the config folder. The
		/// default list is pulled from embedded resources when missing, the user may edit it in the
		/// default app first, and then the cleanup runs or is queued as a task.
		/// </summary>
		internal void MnuEditShortCutsClearSmartCharacters_Activated(object sender, System.EventArgs e) {
		helpers objHelper = new helpers();
			try {
									
				if (File.Exists(objHelper.ConfigPath() + "smartlist.txt") == false) {
					try {
						objHelper.ExtractEmbeddedResource(objHelper.ConfigPath(), "Mac_MarcEdit", new string[] { "smartlist.txt" });
					} catch { }
				}
			} catch { }

			if (objHelper.MessageBox(this, "Would you like to Update the Character List before Processing?", "Character Clean-up", true, true) == true) {
				System.Diagnostics.Process RegExEditor = new System.Diagnostics.Process();
				RegExEditor.StartInfo.FileName = objHelper.ConfigPath() + "smartlist.txt";
				RegExEditor.Start();
				// WaitForExit blocks until the external editor closes, so the cleanup reads the
				// list only after the user's edits are saved.
				RegExEditor.WaitForExit();
			}

			// Checked again because extraction errors are swallowed above, so the file may still
			// be missing.
			if (File.Exists(objHelper.ConfigPath() + "smartlist.txt") == false) {
				objHelper.MessageBox(this, "Config file: " + objHelper.ConfigPath() + "smartlist.txt\nwas not found...stopping", "", false, false);
				return;
			}

			if (bTask == false) {
					ProcessCleanSmartCharacters("smartlist.txt");
			} else {
				// Task string format is the command name, a tab, then the list file name, which is
				// the argument ProcessCleanSmartCharacters takes.
				string sTask = "CLEANSMARTCHARACTERS\tsmartlist.txt";
				pTEditor.SetTask(sTask, pTaskIndex);
					this.Close();
			}

		}

		/// <summary>
		/// Builds a find/replace table from the tab-separated list file, runs the bridge's
		/// CleanSmartCharaters over a temp copy of the editor text, and registers undo only when
		/// something changed. It always returns true; exceptions propagate to the caller.
		/// </summary>
		internal bool ProcessCleanSmartCharacters(string sValue, bool IsTask = false, bool bSilent = false)
		{
			helpers objHelper = new helpers();
			Hashtable objTable = new Hashtable();
			StreamReader tReader = new StreamReader(objHelper.ConfigPath() + sValue, System.Text.Encoding.UTF8, false);
			string line = "";
			string register = "";

			while (tReader.Peek() > -1) {
				line = tReader.ReadLine();

				if (line.Trim().Length > 0) {
					// Header lines starting with '#' switch the key prefix: one containing "basic"
					// selects plain keys, one containing "regex" selects the "#regex_" prefix,
					// which tells the bridge how to treat the entries that follow.
					if (line.StartsWith("#") && line.ToLower().IndexOf("basic") > -1)
					{ register = ""; }
					else if (line.StartsWith("#") && line.ToLower().IndexOf("regex") > -1)
					{ register = "#regex_"; }

					// Each tab line adds prefix plus first column mapped to second column; for
					// example "x\ty" under a regex header becomes key "#regex_x" with value "y".
					// Duplicate keys keep the first value, and extra columns are ignored.
					if (line.IndexOf("\t") > -1) {
						string[] lineData = line.Split("\t".ToCharArray() );
						if (objTable.ContainsKey(register + lineData[0]) == false)
							objTable.Add(register + lineData[0], lineData[1]);
					}
				}
			}

			tReader.Close();
			string TmpFile = "";
			TmpFile = objHelper.GenerateTempFile();
			SaveFile(TmpFile, false, false);

			meedit60.meedit60 bridge = objHelper.CreateMEditObject(null);
				bridge.FileEncoding = pEncoding;
			string isSpec = "";
			int iSpec = 0;
			bool isChange = false;
			// isSpec comes back as a second file path (empty when none), isChange reports whether
			// anything was replaced, and iSpec is the count shown to the user.
			isSpec = bridge.CleanSmartCharaters(TmpFile, objTable, out isChange, out iSpec, true);

			// With a change, the temp file and the bridge's result file go to the undo mechanism;
			// otherwise both temp files are deleted so nothing accumulates.
			if (isChange && isSpec.Length > 0)
				objHelper.SetSpecialUndo(this, 1, isSpec, TmpFile);
			else if (isSpec.Length > 0) {
				File.Delete(isSpec);
				File.Delete(TmpFile);
			} else {
				File.Delete(TmpFile);
			}

			if (isChange == true)
				objHelper.MessageBox(this, "Defined special characters have been cleaned. Characters Changed: " + iSpec.ToString(), "", false, false);
			else
				objHelper.MessageBox(this, "No special characters were identified in the file.", "", false, false);
			
			return true;
		}

		void MnuToolsHarvestOAI_Activated(object sender, EventArgs e) {
			frmOAIHarvesterController oaiScreen = new frmOAIHarvesterController();
				// pCaller lets the harvester window send harvested records back to this editor.
				oaiScreen.pCaller = this;
				oaiScreen.Window.Center();
				oaiScreen.ShowWindow(this);
		}

		/// <summary>
		/// Runs blank-line removal directly or, in task mode, records the argument-free
		/// REMOVEBLANKLINES task and closes.
		/// </summary>
		internal void MnuToolsRemoveBlankLines_Activated(object sender, EventArgs e) {
			if (bTask == false) {				
				ProcessRemoveBlankLine();
			} else {
				string sTask = "REMOVEBLANKLINES";
				pTEditor.SetTask(sTask, pTaskIndex);
					this.Close();
			}
		}

		void MnuToolsZ3950Client_Activated(object sender, EventArgs e) {
			frmZ3950Controller oZ3950 = new frmZ3950Controller();
				oZ3950.MarcEditor_Window = this;
				// IsAlma false opens the Z39.50 client in its plain mode instead of the
				// Alma-specific one.
				oZ3950.IsAlma = false;
				oZ3950.Window.Center();
				oZ3950.ShowWindow(this);
		}

		/// <summary>
		/// Removes blank lines through the bridge on a temp copy. Returns false only if something
		/// throws; bIsTask suppresses the completion message so batch runs stay silent.
		/// </summary>
		internal bool ProcessRemoveBlankLine(bool bIsTask = false)
		{
			try
			{
				helpers objHelper = new helpers();
				string TmpFile = "";
				TmpFile = objHelper.GenerateTempFile();
				SaveFile(TmpFile, false, false);
				meedit60.meedit60 bridge = objHelper.CreateMEditObject(null);
					bridge.FileEncoding = pEncoding;
				string isSpec = "";
				int iSpec = 0;
				// TmpFile is passed by ref, so the bridge may substitute a different path; iSpec
				// receives the number of changes and isSpec a result file path or an empty string.
				isSpec = bridge.RemoveBlankLines(ref TmpFile, out iSpec, true);

				// Undo is registered only when the bridge reports changes and produced a file;
				// otherwise the temp files are deleted, and delete errors are ignored.
				if (iSpec > 0 && isSpec.Length > 0)
					objHelper.SetSpecialUndo(this, iSpec, TmpFile, isSpec);
				else {
					if (isSpec.Length > 0) {
						try {
							File.Delete(isSpec);
							File.Delete(TmpFile);
						} catch { }
					} else {
						try {
							File.Delete(TmpFile);
						} catch { }
					}
				}

				if (!bIsTask)
					objHelper.MessageBox(this, "Remove Blank Lines has completed.", "", false, false);
				return true;
			} catch { return false; }
		}

		void CmdShowAutoSave_Activated(object sender, EventArgs e) {
			// Editor_Window lets the auto-save list window load a chosen backup back into this
			// editor.
			frmListAutoSaveController oSaveScreen = new frmListAutoSaveController();
				oSaveScreen.Editor_Window = this;
				oSaveScreen.Window.Center();
				oSaveScreen.ShowWindow(this);
		}

		internal void MnuEditEditShortCutsMathToDecimalDegrees_Activated(object sender, System.EventArgs e) {

			helpers objHelper = new helpers();
			// The prompt expects colon-separated values: a field tag, then four subfield codes for
			// the east, west, north and south coordinates, for example 034:d:e:f:g.
			string sValue = objHelper.InputBox(Window, "Degrees/Minutes/Seconds to Degree Conversion", "Format: field number:east long:west long:north lat:south lat: e.g. 034:d:e:f:g", "034:d:e:f:g");

			if (!string.IsNullOrEmpty(sValue))
			{
				// A whitespace-only entry ends the command; in task mode an empty task is still
				// stored so the task slot is cleared.
				if (sValue.Trim().Length == 0) {
					//no value..no process
					if (bTask == true)
						pTEditor.SetTask("", pTaskIndex);

					return;
				}

				if (bTask == false) {
					ProcessConvertToDecimalDegrees(sValue);

				} else {
					string sTask = "CONVERTTODECIMAL\t" + sValue;
					pTEditor.SetTask(sTask, pTaskIndex);
						this.Close();
				}
			}
		}

		/// <summary>
		/// Rewrites the chosen coordinate subfields of one field into a decimal-style form using
		/// Convert2Decimals. Records are gathered line by line and written to a second temp file
		/// when a blank line ends them, and undo is registered if any field line was rewritten.
		/// </summary>
		private bool ProcessConvertToDecimalDegrees(string sValue, bool IsTask = false, bool bSilent = false)
		{
			helpers objHelper = new helpers();
			string tField = "";
			string[] seps = new string[4];
	
			//Parse Out Variables:
			string[] sData = sValue.Split(":".ToCharArray());
			// At least five colon-separated parts are needed (tag plus four codes); any parts
			// after the fifth are ignored.
			if (sData.Length > 4)
			{
				tField = sData[0];
				seps[0] = sData[1];
				seps[1] = sData[2];
				seps[2] = sData[3];
				seps[3] = sData[4];
			}
			else
			{
				if (IsTask == false)
					objHelper.MessageBox(this, "Function requires the definition of a field and four coordinates.", "", false, false);

				return false;
			}

			string outFile = objHelper.GenerateTempFile();
			string TmpFile = objHelper.GenerateTempFile();
			SaveFile(outFile, false, false);
			StreamReader tReader = new StreamReader(outFile, pEncoding, false);
			StreamWriter tWriter = new StreamWriter(TmpFile, false, pEncoding);

			string line = "";
			int outCount = 0;
			string currentRecord = "";

			while(tReader.Peek() > -1) {
				line = tReader.ReadLine();

				if (line.Length == 0 || tReader.Peek() == -1) {
					if (currentRecord.Length != 0) {
						//we want to write the line out
						tWriter.WriteLine(currentRecord);
						currentRecord = "";
					}
				}
				else {
					// Matching is a prefix test on the mnemonic line, so "=034" matches any line
					// starting with those characters.
					if (line.StartsWith("=" + tField)) {
						//process
						try {
							// Splitting on '$' gives the tag portion first and then one piece per
							// subfield, each starting with its code; a piece whose first character
							// is one of the four codes is converted.
							string[] tData = line.Split("$".ToCharArray());
							//iterate tData
							for (int i = 0; i < tData.Length; i++) {
								if (Array.IndexOf(seps, tData[i].Substring(0, 1)) > -1) {
									//change, this is one we want to convert
									tData[i] = tData[i].Substring(0, 1) + Convert2Decimals(tData[i].Substring(1));
								}
							}
							// If any subfield fails to parse, the exception skips this count and
							// the Join, so the original line is kept unchanged.
							outCount++;
							line = string.Join("$", tData);
						}
						catch { }
					}
					currentRecord += line + System.Environment.NewLine;
				}
			}
			tReader.Close();
			tWriter.Close();
	
			// With no converted lines, no undo is registered and both temp files are left as they
			// are.
			if (outCount > 0) {
				//Log the undo operation
				objHelper.SetSpecialUndo(this, outCount, outFile, TmpFile);
			}		
	
			if (IsTask == false)
				objHelper.MessageBox(this, outCount.ToString() + " records have been processed.", "Conversion Complete", false, false);
			
			return true;
		}

		/// <summary>
		/// Turns a hemisphere-prefixed DDDMMSS-style value into sign, three-digit degrees, a dot,
		/// then two digits from minutes/60 and two from seconds/3600. Example: "W0752530" gives
		/// sign "-", degrees "075", minutes 25/60 = 0.41666… giving "41", seconds 30/3600 =
		/// 0.00833… giving "00", so the result is "-075.4100".
		/// </summary>
		private string Convert2Decimals(string p) {

			string sign = "+";
			//convert to degrees
			if (p.ToLower().StartsWith("w") || p.ToLower().StartsWith("s")) {
				//it's negative
				p = p.Substring(1);
				sign = "-";
			} else {
				// Non-negative values still lose their first character, since every input is
				// expected to begin with a hemisphere letter.
				p = p.Substring( 1);
			}

			// The last four characters are always read as MMSS and everything before them as
			// degrees, so the input must have at least four digits after the letter.
			string mins = p.Substring(p.Length - 4);
			string degs = p.Substring(0, p.Length - mins.Length);

			decimal tmins = decimal.Parse("0");
			decimal tsec = decimal.Parse("0");
			tmins = ( decimal.Parse(mins.Substring(0, 2)) / 60 );
			tsec =  ( decimal.Parse(mins.Substring(2)) / 3600 );
			// Parsing and re-printing the degrees drops leading zeros; PadLeft in the return
			// restores them to three digits.
			degs = decimal.Parse(degs).ToString();
			string tmin = tmins.ToString();
			string tsc = tsec.ToString();

			//strip to the left
			if (tmin.Length > 2)
				tmin = tmin.Substring(2);
			if (tsc.Length > 2)
				tsc = tsc.Substring(2);

			//pad right
			if (tmin.Length > 2)
				tmin = tmin.Substring(0, 2);
			else
				tmin = tmin.PadRight(2, '0');
			if (tsc.Length > 2)
				tsc = tsc.Substring(0, 2);
			else
				tsc = tsc.PadRight(2, '0');

			return sign + degs.PadLeft(3, '0')  + "." + tmin + tsc;
		}

		/// <summary>
		/// Lists records where a tag, or tag plus subfield, occurs more than once, showing each hit
		/// by its title line in a jump list. Input "245$a" means tag 245 and only lines containing
		/// "$a" count; "650" counts every 650 line.
		/// </summary>
		void MnuEditEditShortcutsFindDuplicateTags_Activated(object sender, System.EventArgs e) {
            helpers objHelper = new helpers();
		    string fTag = objHelper.InputBox(Window, "Find Duplicate Tags", "Find records that contain duplicate field/field+subfield (evaluation is just of the field/field+subfield value, not the field/field+subfield data): e.g. 245 or 245$a", "");

            if (fTag.Trim().Length == 0)
            {
                objHelper.MessageBox(this, "Field data cannot be left blank", "User Input Error", false, false);
                return;
            }
            else
            {
                string tag = "";
                string subfield = "";
                
                string[] dta = fTag.Split("$".ToCharArray());

                if (dta.Length > 1)
                {
                    tag = dta[0];
                    subfield = dta[1];
                }
                else
                {
                    tag = dta[0];
                    subfield = "";
                }

                // fTag is reused as the ref target and now holds the title_tag setting (default
                // "245$a"); the user's input survives only in tag and subfield.
                cxmlini.GetSettings(objHelper.XMLPath(), "settings", "title_tag", "245$a", ref fTag);
                string title_test = fTag;
                // A setting with '$' is cut to its first three characters; if it is shorter than
                // that, 245 is used.
                if (title_test.IndexOf("$") > -1)
                {
                    try
                    {
                        title_test = title_test.Substring(0, 3);
                    }
                    catch
                    {
                        title_test = "245";
                    }
                }

                //Now, let's write the tests and execution
                string tmpfile = objHelper.GenerateTempFile();
                string outfile = objHelper.GenerateTempFile();
                SaveFile(tmpfile);

                StreamReader tReader = new StreamReader(tmpfile, pEncoding, false);
                StreamWriter tWriter = new StreamWriter(outfile, false, pEncoding);

                string line = "";
                string currentRecord = "";
                string currentTitle = "";
                int currentRecordNumber = 0;

                bool hasFound = false;
                bool hasData = false;
                bool hasSecond = false;

                ArrayList foundData = new ArrayList();

                while (tReader.Peek() > -1)
                {
                    line = tReader.ReadLine();
                    // A blank line closes a record. If the tag was seen twice, a Find_Enum holding
                    // the title line, or the leader line when there is none, plus the 1-based
                    // record number is collected. All per-record flags reset afterwards.
                    if (line.Length == 0 || tReader.Peek() == -1)
                    {
                        //we finished a record or hit the end of the file
                        if (currentRecord.Length > 0)
                        {
                            //a record exists
                            if (hasFound)
                            {
                                //we found the $tag...let's add the item to the list
                                if (hasSecond)
                                {
                                    if (currentTitle.Length == 0)
                                        currentTitle = currentRecord;

                                    meedit60.meedit60.Find_Enum outData = new meedit60.meedit60.Find_Enum();
                                    outData.found_line = currentTitle;
                                    outData.record_number = currentRecordNumber;

                                    foundData.Add(outData);
                                    hasData = true;
                                }
                            }
                        }
                        hasSecond = false;
                        currentRecord = "";
                        hasFound = false;
                        currentTitle = "";
                    }
                    else
                    {
                        // A leader line (=LDR or =000) starts a record: it becomes currentRecord
                        // and advances the record number, so records without a leader are never
                        // reported.
                        if (line.ToLower().StartsWith("=ldr") || line.StartsWith("=000"))
                        {
                            currentRecord = line;
                            currentRecordNumber++;
                        }

                        if (line.StartsWith("=" + title_test))
                        {
                            currentTitle = line;
                        }

                        if (line.StartsWith("=" + tag))
                        {
                           
                            if (subfield != "")
                            {
                                if (line.IndexOf("$" + subfield) > -1)
                                {

                                    // The first match sets hasFound and any later match in the
                                    // same record sets hasSecond; only hasSecond marks a
                                    // duplicate.
                                    if (hasFound)
                                        hasSecond = true;

                                    hasFound = true;
                                }
                            }
                            else
                            {
                                if (hasFound)
                                {
                                    hasSecond = true;
                                }

                                hasFound = true;
                            }

                        }
                    }
                }

                tReader.Close();
                tWriter.Close();

                // The jump list takes the collected Find_Enum items in reading order so the user
                // can navigate to each record.
                if (hasData)
                {
                    //display the screen
                    frmJumpListController oEdit = new frmJumpListController();
                    oEdit.MarcEditor_Window = this;
                            oEdit.enums = foundData;
                            oEdit.Window.Center();
                            oEdit.ShowWindow(this);
                }
                else
                {
                    objHelper.MessageBox(this, "No items found.", "Search Result", false, false);
                }
            }

        }

		#region OpenRefine

		/// <summary>
		/// Exports the editor content to OpenRefine as JSON or TSV: the text is saved to a temp
		/// file, passed to FormatHandler.OpenRefine, and the status label shows a running record
		/// count before being restored.
		/// </summary>
		void MnuFileExportOpenRefine_Activated(object sender, System.EventArgs e) {
			helpers objGeneral = new helpers();
			string savFile = string.Empty;
			helpers objHelper = new helpers();

			string[] filter = null;
			filter = new string[]{"json", "tsv", "."};
			savFile = objHelper.SaveDialog(this.Window, "Save File", "", filter) ?? string.Empty;

			if (savFile.Trim().Length == 0)
				return;

			string tmpFile = objGeneral.GenerateTempFile();
			this.SaveFile(tmpFile, false, false);
			// export_count is reset before each run because ObjF_UpdateStatus adds to it for every
			// processed record.
			export_count = 0;

			string retHolder = lbStatus.StringValue;
			try {

				FormatHandler.OpenRefine objF = new FormatHandler.OpenRefine();
				objF.UpdateStatus += new FormatHandler.OpenRefine.ProcessedRecord(ObjF_UpdateStatus);

				Exception err = null;

				lbStatus.StringValue  = "Prepping for Export";
				objGeneral.DoEvents();

				FormatHandler.OpenRefine.ExportFormats ef = FormatHandler.OpenRefine.ExportFormats.JSON;
				// The format is chosen only by the ".tsv" extension; any other name, including
				// ".json", exports JSON.
				if (savFile.EndsWith(".tsv")) {
					ef = FormatHandler.OpenRefine.ExportFormats.TSV;
				}

				objF.ExportData(tmpFile, savFile, ref err, ef);
				lbStatus.StringValue = retHolder;
				objGeneral.MessageBox(this, "Export has completed.", "OpenRefine Export Has Completed", false, false);
			} catch {
				lbStatus.StringValue = retHolder;
				objGeneral.MessageBox(this, "Error has occurred on export", "OpenRefine Export Incomplete", false, false);
			}
		}

		/// <summary>
		/// Progress callback for both import and export; DoEvents lets the label repaint while the
		/// long-running call holds the main thread.
		/// </summary>
		void ObjF_UpdateStatus(object sender, EventArgs e) {
			helpers hp = new helpers();
			export_count++;
			lbStatus.StringValue = "Processing Record #: " + export_count.ToString();
			hp.DoEvents();
		}


		/// <summary>
		/// Converts an OpenRefine file into a temp MARC file, loads that into the editor, and
		/// registers undo with the source file and the temp file.
		/// </summary>
		void MnuFileImportOpenRefine_Activated(object sender, System.EventArgs e) {
			string fileToOpen = string.Empty;

			helpers objGeneral = new helpers();

			string[] filter = null;
			filter = new string[]{"tsv", "txt", "."};
			fileToOpen = objGeneral.OpenDialog(sender, "Open File", "", filter, true);

			if (fileToOpen.Trim().Length == 0)
				return;

			string tmpFile = objGeneral.GenerateTempFile();
			export_count = 0;

			try {
				FormatHandler.OpenRefine objF = new FormatHandler.OpenRefine();
				objF.UpdateStatus += new FormatHandler.OpenRefine.ProcessedRecord(ObjF_UpdateStatus);

				Exception err = null;

				lbStatus.StringValue  = "Prepping for Import";
				objGeneral.DoEvents();


				objF.ImportData(fileToOpen, tmpFile, ref err);
				objGeneral.MessageBox(this, "Records have been Imported.", "OpenRefine Import Has Completed", false, false);

				// Loading happens only after ImportData returns without throwing; any failure
				// clears the status label and leaves the editor content as it was.
				this.LoadFile(tmpFile, false, false, true);
				objGeneral.SetSpecialUndo(this, 1, fileToOpen, tmpFile);
			} catch {
				lbStatus.StringValue = "";
				objGeneral.MessageBox(this, "Records were unable to be imported.", "OpenRefine Import Failed", false, false);
			}
		}

		#endregion




		void MnuToolsCuttersSanborn3_Activated(object sender, EventArgs e) {
			frmGenerateCuttersController cutterEditor = new frmGenerateCuttersController();
			cutterEditor.MarcEditor_Window = this;
			// The cutter window opens preset to the Sanborn table and writes its result back
			// through MarcEditor_Window.
			cutterEditor.myCutter = frmGenerateCuttersController.Cutter_Type.sanborn;
			cutterEditor.Window.Center();
			cutterEditor.ShowWindow(this);
		}

	} //End Class

	#endregion frmMarcEditorController class
} // End Namespace
