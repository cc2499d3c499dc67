/*
 * Expands task files and moves the MARC editor's text between files and the text view.
 * ParseTaskList reads a task file from the task data folder, drops comment lines, fills input-box
 * and current-file placeholders, sets task broker paths for some task kinds and recurses into
 * nested task lists, using tasks_in_process to stop a list from re-entering itself. LoadFile picks
 * a route by extension: mnemonic and plain files are read directly, while binary MARC and MARCXML
 * are first turned into temp mnemonic files by the MARC engine. ReadRichTextStream sets pEncoding,
 * decides between full, paged and preview display, and fills the view. WriteRichTextStream writes
 * the view back out; in preview mode it rebuilds the file from the mod file or the loaded file
 * instead.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using AppKit;
using Foundation;
using Interfaces;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController, IHost
    {
        //Parses the task file so tasks can be run and data placed in xml files if needed.
        internal List<string> ParseTaskList(string lpath, me_taskbroker.TaskManager taskBroker)
        {
            // Returns one tab-joined entry for each non-comment task line, with nested task_list
            // files expanded recursively into the same list. The list is built in file order, and
            // a nested list's entries come just before its own task_list line.
            helpers Help = new helpers();
            List<string> arrReturn = new List<string>();
            // Any exception is swallowed, such as a missing file or a task_list line with fewer
            // than three tab fields, so the caller gets whatever entries were collected before the
            // failure.
            try
            {
                string strBuffer = "";
                ArrayList arrBuffer = new ArrayList();

                // A rooted path is cut down to its file name, so task files are always read from
                // the task data folder whatever folder the caller gave; for example /x/y/a.txt
                // becomes TaskDataPath(false) + a.txt.
                if (System.IO.Path.IsPathRooted(lpath))
                {
                    lpath = Help.TaskDataPath(false) + System.IO.Path.GetFileName(lpath);
                }
                else
                {
                    lpath = Help.TaskDataPath(false) + lpath;
                }

                // All non-blank lines are buffered and the reader is closed before any line is
                // processed, so input boxes and nested ParseTaskList calls never run while this
                // file is still open.
                StreamReader fHandle = new StreamReader(lpath);
                while (fHandle.Peek() > -1)
                {
                    strBuffer = fHandle.ReadLine();
                    if (strBuffer.Trim().Length > 0)
                    {
                        arrBuffer.Add(strBuffer);
                    }
                }
                fHandle.Close();
                string sReturn;

                for (int i = 0; i < arrBuffer.Count; i++)
                {
                    string sOrig = (string)arrBuffer[i];

                    // A line starting with # is a comment and adds nothing to the result.
                    if (sOrig.StartsWith("#"))
                    {
                        continue;
                    }

                    // Each pass replaces one {inputbox_NAME} placeholder with the user's answer.
                    // An empty or cancelled answer blanks the whole line, which ends the loop, and
                    // the blank line is still added to the result as an empty entry.
                    while (Regex.IsMatch(sOrig, @"\{inputbox_[^}]*"))
                    {
                        // For example, the line 'x\t{inputbox_Title}' prompts 'Enter data for
                        // Title', and the answer ABC turns the line into 'x\tABC'.
                        string newrequest = Regex.Match(sOrig, @"\{inputbox_[^}]*\}").ToString();
                        sReturn = "";
                        sReturn = Help.InputBox(this.Window, "User Data", "Enter data for " +
                                                newrequest.Replace("{inputbox_", "").Replace("}", ""), "");
                        if (sReturn == null || sReturn.Trim().Length == 0)
                        {
                            sOrig = "";
                        }
                        else
                        {
                            sOrig = sOrig.Replace(newrequest, sReturn);
                        }
                    }

                    //Do a few String Replaces

                    while (sOrig.IndexOf("{current_file}") > -1)
                    {
                        // A null Loaded_File makes Replace remove the placeholder, because
                        // String.Replace treats a null replacement as an empty string.
                        sOrig = sOrig.Replace("{current_file}", this.Loaded_File);
                    }

                    // The finally step removes any placeholder left behind when no file is loaded
                    // or GetFileName throws, so the loop finishes instead of repeating.
                    while (sOrig.IndexOf("{current_filename}") > -1)
                    {
                        try
                        {
                            if (this.Loaded_File != null && this.Loaded_File.Trim().Length > 0)
                            {
                                sOrig = sOrig.Replace("{current_filename}", Path.GetFileName(this.Loaded_File));
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            sOrig = sOrig.Replace("{current_filename}", "");
                        }

                    }

                    // The line is passed through WrapNormalization with the editor's encoding
                    // before it is split. The returned entry therefore carries that normalized
                    // text.
                    sOrig = sOrig.WrapNormalization(pEncoding);
                    // Fields are separated by tabs. Field 0 is the task kind, trimmed and matched
                    // without regard to case. For task_list, field 1 is the name shown to the user
                    // and field 2 is the nested file path.
                    string[] strSplit = sOrig.Split("\t".ToCharArray());
                    switch (strSplit[0].ToLower().Trim())
                    {
                        case "task_list":
                            //Taskfile; needs to run the parse task.
                            string path = strSplit[2];
                            // The nested path is resolved the same way as lpath at the top, so the
                            // key stored in tasks_in_process matches the lpath that the nested
                            // call removes when it finishes.
                            if (System.IO.Path.IsPathRooted(path))
                            {
                                path = System.IO.Path.GetFileName(path);
                            }

                            path = Help.TaskDataPath(false) + path;

                            // A path that is already present is being expanded further up this
                            // call chain. Skipping it prevents endless recursion when task lists
                            // include each other.
                            if (this.tasks_in_process.ContainsKey(path))
                            {
                                Help.MessageBox(this, "You are attempting to run a task that is already running.\nTask: " + strSplit[1] + "\nThis task will not be run.  Click OK to continue.", "", false);
                            }
                            else
                            {
                                // Only the key is ever checked. The task kind stored as the value
                                // is not read here.
                                this.tasks_in_process.Add(path, strSplit[0]);
                                if (System.IO.File.Exists(path))
                                {
                                    Help.LogString(logfilehandler, "-1", "", "", "Run Task: Parse TaskList Start");
                                    // The nested result is added before this task_list line, which
                                    // is appended after the switch.
                                    arrReturn.AddRange(this.ParseTaskList(path, taskBroker));
                                    Help.LogString(logfilehandler, "-1", "", "", "Run Task: ParseTaskList End");
                                }
                            }
                            break;
                        case "linkeddata":
                            string newsetname = "";
                            // The linked-data rules file path comes from the settings XML. It
                            // defaults to linked_data_profile.xml in the config folder.
                            cxmlini.GetSettings(Help.XMLPath(), "settings", "xmlrulesfile",
                                                Help.ConfigPath() + "linked_data_profile.xml", ref newsetname);
                            taskBroker.LinkedDataRulesFilePath = newsetname;
                            break;
                        case "rdahelper":
                            // rdahelper lines point the broker at the fixed field and abbreviation
                            // lists in the config folder.
                            taskBroker.AbbrevFieldFile = Help.ConfigPath() + "rda_fields.txt";
                            taskBroker.AbbrevFile = Help.ConfigPath() + "rda_abbrev.txt";
                            break;
                        case "cleansmartcharacters":
                            // The smart-character file name is taken from field 1 of the line and
                            // is relative to the config folder. A line without field 1 throws and
                            // is caught by the outer handler.
                            taskBroker.SmartCharactersFile = Help.ConfigPath() + strSplit[1];
                            break;
                    }
                    // Every line that reaches this point is re-joined with tabs and added, whether
                    // or not the switch recognised its kind.
                    arrReturn.Add(string.Join("\t", strSplit));
                }
            }
            catch
            {
            }

            // Releases this file's path so a later, separate call can run it again. This also runs
            // after a swallowed exception. Removing a path that was never added has no effect.
            tasks_in_process.Remove(lpath);
            return arrReturn;
        }

        private void MnuFileExit_Activated(object sender, EventArgs e)
        {
            // PerformClose closes the window through its normal close path, the same as clicking
            // its close button, rather than ending the application.
            this.Window.PerformClose(this);
        }
        /// <summary>
        /// Hides the base Window property and returns the window cast to frmMarcEditor. The cast
        /// throws if the window is some other type.
        /// </summary>
        public new frmMarcEditor Window
        {
            get { return (frmMarcEditor)base.Window; }
        }
        public NSTextView EditForm
        {
            get { return this.rEdit; }
        }
        /// <summary>
        /// Exposes pEncoding, which ReadRichTextStream reassigns on each load according to the file
        /// extension.
        /// </summary>
        public Encoding EditorEncoding
        {
            get { return this.pEncoding; }
        }
        /// <summary>
        /// LoadFile sets this to mrk for mnemonic and converted input, and to txt for other
        /// extensions.
        /// </summary>
        public file_types edit_stream
        {
            get { return this.pedit_stream; }
            set { this.pedit_stream = value; }
        }
        /// <summary>
        /// LoadFile sets this flag to its btext_changed argument. WriteRichTextStream reads it in
        /// preview mode to choose how to save.
        /// </summary>
        public bool txt_change
        {
            get { return this.ptxt_change; }
            set { this.ptxt_change = value; }
        }
        public bool manual_change
        {
            get { return this.pmanual_change; }
            set { this.pmanual_change = value; }
        }
        public string Loaded_File
        {
            get { return this.pLoaded_File; }
            set { this.pLoaded_File = value; }
        }
        /// <summary>
        /// Zero-based. SetMaxPage shows the value plus one in txtFirstPage.
        /// </summary>
        public long CurrentPage
        {
            get { return this.pcurrentpage; }
            set { this.pcurrentpage = value; }
        }
        /// <summary>
        /// Set by SetMaxPage. ReadRichTextStream counts records again only while MaxPage is 0 or
        /// less.
        /// </summary>
        public long MaxPage
        {
            get { return this.pMaxPage; }
            set { this.pMaxPage = value; }
        }
        public long TotalRecords
        {
            get { return this.ptotalrecords; }
            set { this.ptotalrecords = value; }
        }
        public NSTextView MarcEditor
        {
            get { return this.EditForm; }
        }

        /// <summary>
        /// Backed by gModFile. With ClearMod, WriteRichTextStream deletes that file after a direct
        /// save, or moves it over the target when saving an unchanged preview.
        /// </summary>
        public string ModFile
        {
            get { return this.gModFile; }
            set { this.gModFile = value; }
        }

        /// <summary>
        /// Despite its name, GetText can also be written. SetText is a write-only twin that writes
        /// the same view.
        /// </summary>
        public string GetText
        {
            get { return this.EditForm.Value; }
            set { this.EditForm.Value = value; }
        }

        public string SetText
        {
            set { this.EditForm.Value = value; }
        }

        /// <summary>
        /// Computes the page count by rounding up: 2500 records at 1000 per page gives 2 from
        /// integer division, plus 1 for the remainder, so MaxPage is 3. Both branches show
        /// CurrentPage as one-based. A recsperpage of 0 throws DivideByZeroException.
        /// </summary>
        private void SetMaxPage(long recsperpage, long length)
        {
            this.MaxPage = Convert.ToInt32(length / recsperpage);
            if (length % recsperpage != 0)
                this.MaxPage = this.MaxPage + 1;
            if (this.CurrentPage == 0)
            {
                this.txtFirstPage.StringValue = (this.CurrentPage + 1).ToString();
                this.txtLastPage.StringValue = this.MaxPage.ToString();
            }
            else
            {
                this.txtFirstPage.StringValue = (this.CurrentPage + 1).ToString();
                this.txtLastPage.StringValue = this.MaxPage.ToString();
            }
        }

        /// <summary>
        /// Returns true for any sender, so the guard in LoadFile lets every load go ahead.
        /// </summary>
        internal bool IsChanged(object sender)
        {
            return true;
        }

        /// <summary>
        /// Replaces the view with the whole file decoded with pEncoding, then updates the page
        /// labels from the current TotalRecords. It does not count records again.
        /// </summary>
        private void LoadPage(string sfilename)
        {
            helpers Help = new helpers();
            FileStream fs = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs, pEncoding);
            this.rEdit.Value = sr.ReadToEnd();

            var recordsperpage_Buffer = clsGlobal.RECORDS_PER_PAGE;
            SetMaxPage(Convert.ToInt32(recordsperpage_Buffer), TotalRecords);
            sr.Close();
            fs.Close();
        }

        /// <summary>
        /// Loads a file into the editor according to its extension, then sets the title, the change
        /// flag, editability and the paging buttons. showstatus controls the timing message.
        /// setFileName decides whether Loaded_File and the title change. btext_changed becomes the
        /// final txt_change value. For converted .mrc and MARC21 XML input, sfilename ends up as
        /// the temp mnemonic file, so Loaded_File and the title name that temp file.
        /// </summary>
        public void LoadFile(string sfilename, bool showstatus = true,
                        bool setFileName = true, bool btext_changed = false)
        {
            helpers Help = new helpers();
            // Drops the record keys cached for the previous content.
            records_keys = null;
            string strStatus = "";
            // When loadSilent is set, the unsaved-change check is skipped.
            if (!loadSilent)
            {
                if (!IsChanged(this))
                {
                    return;
                }
            }

            if (!File.Exists(sfilename))
            {
                Help.MessageBox(this, sfilename + " cannot be found.", "File Not Found", false);
                return;
            }

            // previewed_mrc_file_name is cleared here and set again only when a .mrc file is
            // loaded.
            if (setFileName)
            {
                this.previewed_mrc_file_name = "";
            }

            // When evaluate4preview is "1" (the default), a file of 200,000,000 bytes or more asks
            // once whether to use preview mode. bdecision records that the question was asked, so
            // the question is not repeated while bdecision stays set.
            string strEval4Preview = "1";
            cxmlini.GetSettings(Help.XMLPath(), "settings", "evaluate4preview", "1", ref strEval4Preview);
            if (strEval4Preview == "1")
            {
                FileInfo fInfo = new FileInfo(sfilename);
                if (fInfo.Length >= 200000000 && !this.IsPreview && !bdecision)
                {
                    if (Help.MessageBox(this, "Loading large files in paging mode can take time.  Would you like to edit this file in preview mode?", "Loading large files", true, true) == true)
                    {
                        this.IsPreview = true;
                    }
                    bdecision = true;
                }

            }

            // The view is emptied before any branch reads, so a conversion that fails and returns
            // leaves the view blank.
            this.rEdit.Value = "";
            // These extension checks match case, so a file ending in .MRK goes to the plain-text
            // branch. ReadRichTextStream itself compares in lowercase.
            if (sfilename.EndsWith(".mrk") | sfilename.EndsWith(".mrk8"))
            {
                // Only the read is timed. This branch shows five decimals, for example 'a.mrk
                // loaded in 2.50000 seconds.'; the other branches show six.
                DateTime startTime = new DateTime();
                DateTime endTime = new DateTime();
                TimeSpan t = new TimeSpan();

                startTime = System.DateTime.Now;
                ReadRichTextStream(rEdit, sfilename);

                endTime = System.DateTime.Now;
                t = endTime.Subtract(startTime);
                if (showstatus)
                {
                    strStatus = Path.GetFileName(sfilename) + " loaded in " + t.TotalSeconds.ToString("0.00000") + " seconds.";
                    lbStatus.StringValue = strStatus;
                }

                this.edit_stream = file_types.mrk;

            }
            else if (sfilename.EndsWith(".mrc"))
            {
                // Binary MARC is converted by the MARC engine into the temp mnemonic file
                // strBuffer, and that file is read into the view.
                int numrcds = 0, errcode = 0;
                string strBuffer = "";
                strBuffer = Help.GenerateTempFile();
                mengine60.mengine60 MARCEngine = Help.CreateMARCEngine();
                DateTime startTime = new DateTime();
                DateTime endTime = new DateTime();
                TimeSpan t = new TimeSpan();


                startTime = System.DateTime.Now;
                if (File.Exists(sfilename))
                {
                    this.previewed_mrc_file_name = sfilename;
                    //ReadEncoding
                    string enc_file = "";
                    // A diacritics setting of "0" means the source is MARC-8 and is read with the
                    // MARC8 format. Any other value uses the engine's default read.
                    cxmlini.GetSettings(Help.XMLPath(), "settings", "diacritics", "1", ref enc_file);
                    if (enc_file == "0")
                    {
                        //MARC-8 file
                        numrcds = MARCEngine.ReadMarc(ref sfilename, ref strBuffer, out errcode, helpers.ReadInFormats.MARC8);
                    }
                    else
                    {
                        numrcds = MARCEngine.ReadMarc(ref sfilename, ref strBuffer, out errcode);
                    }

                    // A record count of zero or less is treated as an invalid file. The method
                    // returns with the view empty, although previewed_mrc_file_name has already
                    // been set.
                    if (numrcds <= 0)
                    {
                        strStatus = "Undefined error.  Please make certain that this file is valid MARC.";
                        Help.MessageBox(this, strStatus, "Undefined Error", false);
                        return;

                    }

                    ReadRichTextStream(rEdit, strBuffer);
                    endTime = System.DateTime.Now;
                    t = endTime.Subtract(startTime);

                    // From here sfilename names the temp file. Because setFileName is forced to
                    // true, Loaded_File and the title show the temp name rather than the .mrc
                    // file.
                    sfilename = strBuffer;

                    if (showstatus)
                    {
                        strStatus = Path.GetFileName(sfilename) + " loaded in " + t.TotalSeconds.ToString("0.000000") + " seconds.";
                        lbStatus.StringValue = strStatus;
                    }

                    this.edit_stream = file_types.mrk;
                    setFileName = true;
                }
            }
            else if (sfilename.EndsWith(".xml") || sfilename.EndsWith(".mrcx"))
            {
                // GetXMLTypes classifies the XML. MARC21 XML and MODS are converted through temp
                // files by the engine, and any other XML is read into the view unchanged.
                mengine60.mengine60 MARCEngine = Help.CreateMARCEngine();
                string OutputFilename = "";
                string iso_convert_file = "";
                string cristalOutput = "";
                // path starts as clsGlobal.MARCXMLPath and is passed to ReadMARCXMLtoMARC. When
                // marcxml_sax is "1" (the default), null is passed instead.
                string path = clsGlobal.MARCXMLPath;
                int error_code = 0;
                DateTime startTime = new DateTime();
                DateTime endTime = new DateTime();
                TimeSpan t = new TimeSpan();

                startTime = System.DateTime.Now;
                g_enumXML = GetXMLTypes(sfilename);
                string marcxmlsax = "";
                cxmlini.GetSettings(Help.XMLPath(), "settings", "marcxml_sax", "1", ref marcxmlsax);
                if (marcxmlsax == "1") {
                    path = null;
                }

                if (g_enumXML == helpers.XMLTYPES.marc21xml)
                {

                    // MARC21 XML becomes binary MARC in OutputFilename and then mnemonic text in
                    // iso_convert_file. A nonzero error code at either step shows the number and
                    // returns with the view empty.
                    OutputFilename = Help.GenerateTempFile();
                    MARCEngine.ReadMARCXMLtoMARC(ref sfilename, ref OutputFilename, ref path,
                                                   out error_code);
                    if (error_code != 0)
                    {
                        strStatus = "Error Number: " + error_code;
                        Help.MessageBox(this, strStatus, "Processing Error", false);
                        return;
                    }

                    iso_convert_file = Help.GenerateTempFile();
                    error_code = 0;
                    MARCEngine.ReadMarc(ref OutputFilename, ref iso_convert_file, out error_code);
                    if (error_code != 0)
                    {
                        strStatus = "Error Number: " + error_code;
                        Help.MessageBox(this, strStatus, "Processing Error", false);
                        return;
                    }

                    g_enumXML = helpers.XMLTYPES.none;
                    // cristalOutput is still empty on this route, so the else branch runs and
                    // reads iso_convert_file.
                    if (cristalOutput.Length != 0)
                    {
                        sfilename = cristalOutput;
                        ReadRichTextStream(rEdit, cristalOutput);
                    }
                    else
                    {
                        sfilename = iso_convert_file;
                        ReadRichTextStream(rEdit, iso_convert_file);
                    }

                    endTime = System.DateTime.Now;
                    t = endTime.Subtract(startTime);
                    if (showstatus)
                    {
                        strStatus = Path.GetFileName(sfilename) + " loaded in " + t.TotalSeconds.ToString("0.000000") + " seconds.";
                        lbStatus.StringValue = strStatus;
                    }

                    // The intermediate binary file is deleted. iso_convert_file is not deleted,
                    // because sfilename now points at it.
                    if (File.Exists(OutputFilename))
                    {
                        File.Delete(OutputFilename);
                    }

                    if (File.Exists(cristalOutput))
                    {
                        File.Delete(cristalOutput);
                    }

                    // gboolIsXML records that the current content came from XML.
                    this.gboolIsXML = true;

                }
                else if (g_enumXML == helpers.XMLTYPES.mods3)
                {
                    string mods2marcxml = "";
                    // The MODS-to-MARC stylesheet path is read from the xslt section of the
                    // settings XML and is empty by default.
                    cxmlini.GetSettings(Help.XMLPath(), "xslt", "translations/mods/tomarc", "", ref mods2marcxml);
                    OutputFilename = Help.GenerateTempFile();
                    iso_convert_file = Help.GenerateTempFile();
                    // Three engine steps follow. The stylesheet turns MODS into MARCXML
                    // (OutputFilename), the MARCXML becomes binary MARC (iso_convert_file), and
                    // that becomes mnemonic text (cristalOutput). Each step returns on a nonzero
                    // error code.
                    MARCEngine.ReadXMLtoXML(ref sfilename, ref OutputFilename, ref mods2marcxml, out error_code);

                    if (error_code != 0)
                    {
                        strStatus = "Error Number: " + error_code;
                        Help.MessageBox(this, strStatus, "Processing Error", false);
                        return;
                    }

                    MARCEngine.ReadMARCXMLtoMARC(ref OutputFilename, ref iso_convert_file, ref path,
                                                   out error_code);
                    if (error_code != 0)
                    {
                        strStatus = "Error Number: " + error_code;
                        Help.MessageBox(this, strStatus, "Processing Error", false);
                        return;
                    }

                    cristalOutput = Help.GenerateTempFile();

                    error_code = 0;

                    MARCEngine.ReadMarc(ref iso_convert_file, ref cristalOutput, out error_code);
                    if (error_code != 0)
                    {
                        strStatus = "Error Number: " + error_code;
                        Help.MessageBox(this, strStatus, "Processing Error", false);
                        return;
                    }
                }
                else
                {
                    // For other XML, nothing was converted and both temp names are still empty, so
                    // the original sfilename is read.
                    g_enumXML = helpers.XMLTYPES.none;
                    if (cristalOutput.Length != 0)
                        ReadRichTextStream(rEdit, cristalOutput);
                    else if (iso_convert_file.Length != 0)
                        ReadRichTextStream(rEdit, iso_convert_file);
                    else
                        ReadRichTextStream(rEdit, sfilename);

                    endTime = System.DateTime.Now;
                    t = endTime.Subtract(startTime);
                    if (showstatus)
                    {
                        strStatus = Path.GetFileName(sfilename) + " loaded in " + t.TotalSeconds.ToString("0.000000") + " seconds.";
                        lbStatus.StringValue = strStatus;
                    }

                    // File.Exists returns false for an empty name, so these deletions do nothing
                    // when no temp file was made.
                    if (File.Exists(OutputFilename))
                    {
                        File.Delete(OutputFilename);
                    }

                    if (File.Exists(iso_convert_file))
                    {
                        File.Delete(iso_convert_file);
                    }

                    if (File.Exists(cristalOutput))
                    {
                        File.Delete(cristalOutput);
                    }

                    this.gboolIsXML = true;
                }
            }
            else
            {
                // Any other extension is read as it is and edited as plain text.
                DateTime startTime = new DateTime();
                DateTime endTime = new DateTime();
                TimeSpan t = new TimeSpan();

                startTime = System.DateTime.Now;
                ReadRichTextStream(rEdit, sfilename);
                endTime = System.DateTime.Now;
                t = endTime.Subtract(startTime);

                if (showstatus)
                {
                    strStatus = Path.GetFileName(sfilename) + " loaded in " + t.TotalSeconds.ToString("0.000000") + " seconds.";
                    lbStatus.StringValue = strStatus;
                }
                this.edit_stream = file_types.txt;

            }

            // The title shows only the file name, for example 'MarcEditor: a.mrk'.
            if (setFileName)
            {
                this.Loaded_File = sfilename;
                this.Window.Title = "MarcEditor: " + Path.GetFileName(sfilename);
            }

            this.txt_change = btext_changed;


            // Editing, Find and page navigation are turned on unless the view holds only a
            // preview, and LoadOverride forces them on. In preview, the Replace removes an earlier
            // prefix before adding a new one, so the prefix doesn't pile up on reloads.
            if (this.IsPreview == false || this.LoadOverride)
            {
                rEdit.Editable = true;
                this.mnuEditFind.Enabled = true;
                this.cmdLast.Enabled = true;
                this.cmdNext.Enabled = true;
                this.cmdPrevious.Enabled = true;
                this.cmdFirst.Enabled = true;
            }
            else
            {
                this.rEdit.Editable = false;
                this.Window.Title = "Preview Mode Enabled: " + this.Window.Title.Replace("Preview Mode Enabled:", "");
                this.mnuEditFind.Enabled = false;
                this.cmdLast.Enabled = false;
                this.cmdNext.Enabled = false;
                this.cmdPrevious.Enabled = false;
                this.cmdFirst.Enabled = false;
            }
            //Consider the cursor
            rEdit.SetSelectedRange(new Foundation.NSRange(0, 0));
            // Setting txt_change again after the view and selection updates makes its final value
            // btext_changed, whatever the steps in between did to the flag.
            this.txt_change = btext_changed;
            // Forces a garbage collection after loading, which can free the large strings held by
            // the previous content.
            GC.Collect();
        }

        /// <summary>
        /// Fills objRich with the content of sfilename. It sets pEncoding from the extension,
        /// passes files that start with byte 0xEF to FilterBom, and chooses preview or full load
        /// from the settings and the file size. A full load of a mnemonic file shows either the
        /// whole file or the lines of the current page from File_Positions.
        /// </summary>
        private void ReadRichTextStream(NSTextView objRich, string sfilename)
        {

            helpers Help = new helpers();


            string enable_old_paging = ""; 
            // When enable_legacy_paging is "1", the legacy reader handles the whole load and none
            // of the steps below run.
            cxmlini.GetSettings(Help.XMLPath(), "settings", "enable_legacy_paging", "0", ref enable_old_paging);
            if (enable_old_paging == "1")
            {
                this.ReadRichTextStream_Legacy(objRich, sfilename);
                return;
            }

            // pbHasRight2Left is reset for each load. WriteRichTextStream removes direction marks
            // only when this flag is true.
            pbHasRight2Left = false;
            string fileExt = sfilename.ToLower();
            int nCodePage = 1252;
            objRich.Value = "";
            // Mnemonic, temp and XML files keep pEncoding if it is set and not UTF-8; otherwise
            // they use UTF-8 without a BOM. .bmrk and .txt are forced to code page 1252. Any other
            // extension is forced to UTF-8 (65001).
            if (fileExt.EndsWith(".mrk") | fileExt.EndsWith(".mrk8") | fileExt.EndsWith(".tmp") |
                fileExt.EndsWith(".xml") | fileExt.EndsWith(".mrcx"))
            {
                if (pEncoding == null || pEncoding.CodePage == CP_UTF8)
                {
                    nCodePage = CP_UTF8;
                    pEncoding = new UTF8Encoding(false);                    
                }
                else
                {
                    nCodePage = pEncoding.CodePage;
                }
            }
            else if (fileExt.EndsWith(".bmrk"))
            {
                nCodePage = 1252;
                pEncoding = Encoding.GetEncoding(nCodePage);

            }
            else if (fileExt.EndsWith(".txt"))
            {
                nCodePage = 1252;
                pEncoding = Encoding.GetEncoding(nCodePage);
            }
            else
            {
                nCodePage = 65001;
                pEncoding = new System.Text.UTF8Encoding(false);
            }

            long nflen = 0;

            // Only the first byte is checked. 0xEF is the first byte of the UTF-8 byte order mark,
            // and such files go to FilterBom before the real read.
            FileStream fs = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
            fs.Seek(0, SeekOrigin.Begin);
            Byte[] B = new Byte[1];
            fs.Read(B, 0, 1);
            fs.Close();
            if (B[0] == 0xEF)
            {
                Help.FilterBom(sfilename);
            }


            // This stream is opened only to get the file length into nflen and is closed right
            // away.
            FileStream nfs = new FileStream(sfilename, FileMode.Open,
                                            FileAccess.Read, FileShare.Read);
            nflen = nfs.Length;
            nfs.Close();

            //Preview mode settings
            string previewSetting = "";
            // For usePreview, "no" (the default) means a full load, and "yes" or any other value
            // means preview. An IsPreview that is already true forces "yes".
            cxmlini.GetSettings(Help.XMLPath(), "settings", "usePreview", "no", ref previewSetting);

            previewSetting = previewSetting.ToLower();

            if (IsPreview == true)
            {
                previewSetting = "yes";
            }

            switch (previewSetting)
            {
                case "yes":
                    IsPreview = true;
                    break;
                case "no":
                    IsPreview = false;
                    break;
                default:
                    IsPreview = true;
                    break;
            }

            string strSize = "";
            // usePreviewSize sets both the full-load size limit and the preview buffer length. It
            // defaults to PREVIEW_BUFFER_SIZE and falls back to that value when the setting is not
            // numeric.
            cxmlini.GetSettings(Help.XMLPath(), "settings", "usePreviewSize",
                                clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref strSize);

            var recordsperpage_Buffer = clsGlobal.RECORDS_PER_PAGE;
            this.lbTotalPages.StringValue = recordsperpage_Buffer;
            if (!Help.IsNumeric(strSize, ""))
            {
                strSize = clsGlobal.PREVIEW_BUFFER_SIZE.ToString();
            }

            // A full load happens when preview is off, when LoadOverride is set, or when the file
            // is no larger than the preview size. For example, with a size of 5,000,000, a
            // 3,000,000-byte file loads fully even in preview, and IsPreview is cleared.
            if ((IsPreview == false) || LoadOverride || nflen <= Convert.ToInt32(strSize))
            {
                IsPreview = false;

                try
                {                                        
                    int bufferlength = 1048576; //1mb -- good standard size
                    Encoding check_encoding = System.Text.Encoding.GetEncoding(nCodePage);
                    // Mnemonic files are paged. While MaxPage is 0 or less, the records are
                    // counted with RecordCount and MaxPage is computed; otherwise the existing
                    // TotalRecords is reused. File_Positions is not filled here, but the paged
                    // branch needs it to hold an entry for CurrentPage.
                    if (Help.IsMnemonicFile(sfilename))
                    {
                        if (this.MaxPage <= 0)
                        {
                            TotalRecords = RecordCount(sfilename, true, Convert.ToInt32(recordsperpage_Buffer), check_encoding);
                            SetMaxPage(Convert.ToInt32(recordsperpage_Buffer), TotalRecords);
                        }
                        else
                        {
                            SetMaxPage(Convert.ToInt32(recordsperpage_Buffer), TotalRecords);
                        }

                        var sb = new StringBuilder();
                        StreamReader sr = new StreamReader(sfilename, check_encoding);
                        // With one page or fewer, the whole file is shown and File_Positions is
                        // reset to empty. When the reader's encoding equals Encoding.UTF8, the
                        // text goes through Right2Left first.
                        if (MaxPage <= 1)
                        {
                            if (sr.CurrentEncoding == Encoding.UTF8)
                            {
                                objRich.Value = Right2Left(sr.ReadToEnd());
                            }
                            else
                            {
                                objRich.Value = sr.ReadToEnd();
                            }
                            File_Positions = new ArrayList();
                        }
                        else
                        {
                            int sz = Convert.ToInt32(recordsperpage_Buffer);
                            int first_record = 0;
                            if (this.CurrentPage > 0)
                                first_record = (int)this.CurrentPage;
                            
                            Page_Positions p = new Page_Positions();
                            // start_position and end_position are line indexes. The lines from
                            // start up to end minus one are shown, so start 2000 and end 3000 give
                            // 1000 lines, joined with the platform newline plus a newline at the
                            // end.
                            p = (Page_Positions)File_Positions[Convert.ToInt32(this.CurrentPage)];                            

                            var lines = System.IO.File.ReadLines(sfilename, this.pEncoding).
                                                       Skip((int)p.start_position).Take((int)(p.end_position - p.start_position)).ToArray();


                            string Buffer = string.Join(System.Environment.NewLine, lines) + System.Environment.NewLine;
                            
                            if (this.pEncoding.CodePage == CP_UTF8)
                            {
                                //if there is data from right to left, we need to insert markup.
                                Buffer = Right2Left(Buffer);
                                objRich.Value = Buffer;
                            }
                            else
                            {
                                objRich.Value = Buffer;
                            }                          
                        }
                        sr.Close();
                    }
                    else
                    {
                        int start_record = 0;
                        File_Positions = new ArrayList();
                        // Other files are added to the view in blocks of bufferlength (1,048,576)
                        // bytes. Each block is decoded separately with the chosen code page.
                        while (nfs.Position != nfs.Length)
                        {
                            Byte[] buffer = new Byte[bufferlength];
                            string Buffer = "";
                            if (nfs.Read(buffer, 0, bufferlength) > 0)
                            {
                                Buffer = Encoding.GetEncoding(nCodePage).GetString(buffer);
                                objRich.Value += Buffer;
                                if (start_record >= 4)
                                {
                                    start_record = 0;
                                }
                                else
                                {
                                    start_record++;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //Handle load
                    StreamReader fileinput = new StreamReader(sfilename, pEncoding);
                    // Any failure during the full load falls back to reading the whole file with
                    // pEncoding straight into the view.
                    objRich.Value = fileinput.ReadToEnd();
                    fileinput.Close();

                }

                try
                {
                    nfs.Close();
                }
                catch
                {
                }

            }
            else
            {
                // In preview, any paging data is cleared, and only one buffer of characters from
                // the start of the file is shown. ReadBlock fills at most buffer.Length - 1
                // characters, so a size of 1,000,000 shows up to 999,999.
                if (this.File_Positions.Count > 0)
                    this.File_Positions.Clear();


                StringBuilder bf = new StringBuilder();
                Char[] buffer = new Char[Convert.ToInt32(strSize)];
                StreamReader tr = new StreamReader(sfilename, pEncoding);
                tr.ReadBlock(buffer, 0, buffer.Length - 1);
                objRich.Value = bf.Append(buffer).ToString();
                IsPreview = true;
                tr.Close();
                try
                {
                    nfs.Close();
                }
                catch
                {
                    
                }
            }
        }




        /// <summary>
        /// The default overload saves and, by passing true, clears the mod file.
        /// </summary>
        private void WriteRichTextStream(NSTextView objRich, string sfilename)
        {
            this.WriteRichTextStream(objRich, sfilename, true);
        }

        /// <summary>
        /// Writes the view to sfilename. After a full load, the view text is written directly. In
        /// preview the view holds only part of the file, so the output is built from the mod file
        /// or the loaded file instead.
        /// </summary>
        private void WriteRichTextStream(NSTextView objRich, string sfilename, bool ClearMod)
        {
            helpers help = new helpers();

            string fileExt = sfilename.ToLower();
            // For mnemonic, temp and XML targets, a null or UTF-8 pEncoding becomes UTF-8 without
            // a BOM. Other encodings are kept as they are.
            if (fileExt.EndsWith(".mrk") | fileExt.EndsWith(".mrk8") |
                fileExt.EndsWith(".tmp") | fileExt.EndsWith(".xml") | fileExt.EndsWith(".mrcx"))
            {
                if (pEncoding == null || pEncoding.CodePage == CP_UTF8)
                    pEncoding = new System.Text.UTF8Encoding(false);
                else if (pEncoding == null)
                    pEncoding = new System.Text.UTF8Encoding(false);
                else
                {
                    int nCode = pEncoding.CodePage;
                }
            }

            if (!this.IsPreview || this.LoadOverride)
            {
                // FileMode.Create replaces an existing file. When pbHasRight2Left is set, the
                // left-to-right and right-to-left marks U+200E and U+200F are removed before the
                // text is normalized and written.
                FileStream fs = new FileStream(sfilename, FileMode.Create, FileAccess.Write, FileShare.Write);
                try
                {
                    StringBuilder sb = new StringBuilder(objRich.Value.Length);
                    StreamWriter output = new StreamWriter(fs, pEncoding);
                    sb.Append(objRich.Value);
                    if (pbHasRight2Left)
                    {
                        sb = sb.Replace('\u200E'.ToString(), "").Replace('\u200F'.ToString(), "");
                    }
                    output.Write(StringExtensions.WrapNormalization(sb.ToString(), pEncoding));
                    output.Close();
                }
                catch (Exception)
                {
                    //Handle it directly
                    StreamWriter output = new StreamWriter(fs, pEncoding);
                    // If the first write throws, the view text is written again through a new
                    // writer on the same stream, this time without removing direction marks.
                    output.Write(objRich.Value.WrapNormalization(pEncoding));
                    output.Close();
                }
                fs.Close();
                // With ClearMod, the mod file is deleted after the write. gModFile is emptied only
                // when that file existed and was deleted, and a failed delete is ignored.
                if (ClearMod)
                {
                    if (gModFile != "")
                    {
                        try
                        {
                            if (File.Exists(gModFile))
                            {
                                File.Delete(gModFile);
                                gModFile = "";
                            }
                        }
                        catch
                        {

                        }
                    }
                }

            }
            else
            {
                //If previewing a file: if a change was made, the buffered data is written out;
                //otherwise the modified file is moved over, or the loaded file is copied.
                string buffer_size = "";
                // When the preview was changed, the source is gModFile if it is set; otherwise it
                // is a temp copy of Loaded_File. The source is copied to sfilename line by line,
                // and each batch is normalized for pEncoding.
                string mod_file = "";
                if (this.txt_change == true)
                {
                    //Change has been made... read in buffered data
                    if (this.gModFile != "")
                    {
                        mod_file = this.gModFile;
                    }
                    else
                    {
                        mod_file = help.GenerateTempFile();
                        if (File.Exists(this.Loaded_File))
                        {
                            File.Copy(this.Loaded_File, mod_file, true);
                        }
                    }

                    UTF8Encoding utf8Encoding = new UTF8Encoding(false);
                    StreamWriter output = new StreamWriter(sfilename, false, pEncoding);
                    StreamReader input = new StreamReader(mod_file, pEncoding);
                    cxmlini.GetSettings(help.XMLPath(), "settings", "usePreviewSize",
                                        clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref buffer_size);

                    if (!help.IsNumeric(buffer_size, ""))
                    {
                        buffer_size = clsGlobal.PREVIEW_BUFFER_SIZE.ToString();
                    }

                    // Lines are written in batches of maxrecords. For example, 3200 lines are
                    // written as 1500, then 1500, then a final 200 after the loop.
                    int maxrecords = 1500;
                    int cur_location = 0;
                    StringBuilder sb = new StringBuilder(1500 * 10);
                    while (input.Peek() > -1)
                    {
                        sb.AppendLine(input.ReadLine());
                        cur_location = cur_location + 1;
                        if (cur_location >= maxrecords)
                        {
                            output.Write(sb.ToString().WrapNormalization(pEncoding));
                            cur_location = 0;
                            sb.Clear();
                        }
                    }

                    if (sb.Length > 0)
                    {
                        output.Write(sb.ToString().WrapNormalization(pEncoding));
                    }

                    input.Close();
                    output.Close();

                }
                else
                {
                    // When the preview is unchanged and a mod file exists, ClearMod moves the mod
                    // file over sfilename, deleting the target first because File.Move fails when
                    // the destination exists. Without ClearMod nothing is written. With no mod
                    // file, the loaded file is normalized into sfilename.
                    if (this.gModFile != "" && File.Exists(this.gModFile))
                    {
                        if (ClearMod == true)
                        {
                            if (File.Exists(sfilename))
                            {
                                File.Delete(sfilename);
                            }
                            File.Move(this.gModFile, sfilename);
                        }
                    }
                    else
                    {
                        // Saving a preview onto the file it came from does nothing, so
                        // NormalizeFile never reads and writes the same path.
                        if (this.Loaded_File == sfilename)
                        {
                            return;
                        }

                        StringExtensions.NormalizeFile(this.Loaded_File, sfilename, pEncoding);
                    }
                }
            }
        }
    }
}
