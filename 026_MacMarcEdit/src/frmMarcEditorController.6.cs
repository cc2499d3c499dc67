/*
 * Menu handlers for the MARC editor window. Most handlers either open a tool window linked back to
 * this editor through MarcEditor_Window, or save the editor text to a temporary file with SaveFile
 * and then scan or rewrite that file line by line. Records in that text are separated by blank
 * lines and begin at a line starting "=LDR" or "=000", and the find, field-limit, jump and case
 * routines all rely on that layout. Rewrites end by passing the snapshot, the output file and a
 * change count to SetSpecialUndo, and the special-undo handler later reloads from gTempSpecial.
 * Case commands either run at once or, when bTask is set, record a tab-separated task string, and
 * RunTask sends such steps to the task broker while its events drive a status window.
 */
using AppKit;
using Foundation;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Ude;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using meedit60;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
    {
        /// <summary>
        /// Opens the validator window linked to this editor through MarcEditor_Window, centered and
        /// owned by this window.
        /// </summary>
        private void MnuToolsValidateRecords_Activated(object sender, EventArgs e)
        {
            var wndValidator = new frmValidatorController() { MarcEditor_Window = this };
            wndValidator.Window.Center();
            wndValidator.ShowWindow(this);
        }

        /// <summary>
        /// Both batch-edit commands use one controller class. The tabpages value passed to the
        /// constructor picks the tab it opens on, and MarcEditor_Window is set before ShowWindow is
        /// called.
        /// </summary>
        private void MnuToolsCopyField_Activated(object sender, EventArgs e)
        {
            var wndToolCopyField = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.copy_field);
            wndToolCopyField.Window.Center();
            wndToolCopyField.MarcEditor_Window = this;
            wndToolCopyField.ShowWindow(this);
        }

        private void MnuToolsAddDeleteField_Activated(object sender, EventArgs e)
        {
            var wndToolDeleteField = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.add_delete);
            wndToolDeleteField.Window.Center();
            wndToolDeleteField.MarcEditor_Window = this;
            wndToolDeleteField.ShowWindow(this);
        }

        

        private void MnuToolsCatalogingCalculator_Activated(object sender, EventArgs e)
        {
            // Opens an external web page through the system's default handler. No editor state is
            // read or changed.
            Process.Start(@"http://calculate.alptown.com/");
        }

        private void MnuToolsGenerateCutters_Activated(object sender, EventArgs e)
        {
            // The cutter generator opens with the lc cutter type already chosen.
            var wndCutters = new frmGenerateCuttersController() { MarcEditor_Window = this, myCutter = frmGenerateCuttersController.Cutter_Type.lc };
            wndCutters.Window.Center();
            wndCutters.ShowWindow(this);
        }

        /// <summary>
        /// Lists records that lack a given field. If the user accepts the limiter, it instead lists
        /// records that have the field but lack the subfield. Results appear in a jump list keyed
        /// by record number. Input such as "245$h" splits on '$' into field "245" and subfield "h",
        /// while plain "245" gives an empty subfield.
        /// </summary>
        private void MnuEditFieldEditsFindRecords_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTempString = my_Help.InputBox(this.Window, "Find Records Missing Fields", "Find Records Missing Field or Field/Subfield Combination: e.g. 245$h", "");
            if (sTempString.Trim().Length == 0)
            {
                my_Help.MessageBox(this, "Field data cannot be left blank", "User Input Error", false, false);
                return;
            }


            string sField = "", sSubfield = "";
            // Only the first two parts of the split are used, so "245$h$x" is treated as field 245
            // with subfield h.
            string[] invalids = sTempString.Split('$');
            if (invalids.Length > 1)
            {
                sField = invalids[0];
                sSubfield = invalids[1];
            }
            else
            {
                sField = invalids[0];
                sSubfield = "";
            }

            bool opt = false;
            // The limiter question is only asked when the input held a '$'. Answering yes sets
            // opt, which changes the test from "field missing" to "field present but subfield
            // missing".
            if (sTempString.IndexOf("$") > -1)
            {
                if (my_Help.MessageBox(this, "Should this operation limit the results to just records that have a field: " + sField + " but are missing a subfield: " + sSubfield, "Find Missing Field Limiter", true, true))
                {
                    opt = true;
                }
            }

            // hit turns true once any occurrence of the field in the current record contains the
            // subfield. bHit turns true once the field occurs at all. Both are reset at every
            // record boundary.
            bool hit = false;
            string sTag = "245";
            sTempString = "245$a";
            // The title_tag setting, default "245$a", picks which line is shown for each result.
            // When it contains '$', only its first three characters are kept as the tag, and a
            // value too short for that falls back to 245.
            cxmlini.GetSettings(my_Help.XMLPath(), "settings", "title_tag", "245$a", ref sTempString);

            sTag = sTempString;
            if (sTag.IndexOf("$") > -1)
            {
                try
                {
                    sTag = sTag.Substring(0, 3);
                }
                catch
                {
                    sTag = "245";
                }
            }

            // The editor text is saved to a temporary file, and the scan reads that saved copy
            // rather than the editor view.
            string sFile = my_Help.GenerateTempFile();
            string sTmpFile = my_Help.GenerateTempFile();
            SaveFile(sFile, false, false);

            StreamReader SR = new StreamReader(sFile, pEncoding, false);
            StreamWriter SW = new StreamWriter(sTmpFile, false, pEncoding);
            string sBuffer = "", sJLBuffer = "", sRecordBuffer = "";
            int iRecordNumber = 0;
            bool bHit = false, result_found = false;

            System.Collections.ArrayList EnumList = new System.Collections.ArrayList();
            // A blank line, or reaching the last line, closes the current record. At that point
            // the record is judged, and then the per-record state is reset.
            while (SR.Peek() > -1)
            {
                sBuffer = SR.ReadLine();
                if ((sBuffer.Length == 0) || (SR.Peek() == -1))
                {
                    if (sRecordBuffer.Length > 0)
                    {
                        if (bHit == false)
                        {
                            // sRecordBuffer holds only the record's leader line. When the record
                            // had no line for the title tag, the leader line is shown in its
                            // place.
                            if (sJLBuffer.Length == 0)
                            {
                                sJLBuffer = sRecordBuffer;
                            }
                            // Without the limiter, a record where the field never occurred is a
                            // result.
                            if (opt == false)
                            {
                                meedit60.meedit60.Find_Enum myFind;
                                myFind = new meedit60.meedit60.Find_Enum();
                                myFind.found_line = (string)sJLBuffer;
                                myFind.record_number = iRecordNumber;
                                EnumList.Add(myFind);
                                result_found = true;
                            }
                        }
                        else if (bHit == true)
                        {
                            //Hit matched... let's see if the optional limiter 
                            //is true... if it's true save, otherwise flush the 
                            //buffer
                            if ((opt == true) && (hit == false))
                            {
                                //Yeah boy!  We can save... we didn't find the matched string
                                if (sJLBuffer.Length == 0)
                                {
                                    // Same fallback as above: the leader line is shown when no
                                    // title-tag line was seen.
                                    sJLBuffer = sRecordBuffer;
                                }
                                meedit60.meedit60.Find_Enum myFind;
                                myFind = new meedit60.meedit60.Find_Enum();
                                myFind.found_line = (string)sJLBuffer;
                                myFind.record_number = iRecordNumber;
                                EnumList.Add(myFind);
                                result_found = true;
                            }
                        }
                        // Resetting here starts the next record clean. Because sRecordBuffer is
                        // emptied, a run of blank lines does not produce a duplicate result for
                        // the same record.
                        sRecordBuffer = "";
                        bHit = false;
                        hit = false;
                        sJLBuffer = "";
                    }
                }
                else
                {
                    // A leader line starts a record and advances the counter, so the first record
                    // is number 1. The "=ldr" test ignores case, but the "=000" test does not.
                    if (((sBuffer.ToLower().StartsWith("=ldr")) || (sBuffer.StartsWith("=000"))))
                    {
                        sRecordBuffer = sBuffer;
                        iRecordNumber++;
                    }
                    // If a record has several lines with the title tag, the last one seen is kept.
                    if (sBuffer.StartsWith("=" + sTag))
                    {
                        sJLBuffer = sBuffer;
                    }
                    // This is a prefix match. For example, a field entered as "24" matches any
                    // line starting "=24", including =245 and =246.
                    if (sBuffer.StartsWith("=" + sField))
                    {
                        //This is a hit...
                        if (sSubfield != "")
                        {
                            bHit = true;
                            // The subfield test looks for "$h" anywhere in the line. It is
                            // case-sensitive and does not check the subfield's position.
                            if (sBuffer.IndexOf("$" + sSubfield) > -1)
                            {
                                hit = true;
                            }
                        }
                        else
                        {
                            bHit = true;
                        }
                    }
                }
            }

            SR.Close();
            SW.Close();
            // Each Find_Enum passed to the jump list carries the display line and the record
            // number counted from 1.
            if (result_found)
            {
                var wndResults = new frmJumpListController() { MarcEditor_Window = this, enums = EnumList };
                wndResults.Window.Center();
                wndResults.ShowWindow(this);
            }
            else
            {
                my_Help.MessageBox(this, "No items found.", "Search Result", false, false);
            }
        }
        /// <summary>
        /// Converts the clipboard text and writes it back. The engine first replaces diacritics in
        /// mode 1, then runs the result through ConvertMARC8String. An empty or null clipboard is
        /// left untouched.
        /// </summary>
        private void MnuEditConvertClipboard2UTF8_Activated(object sender, EventArgs e)
        {
            helpers myHelp = new helpers();

            string currentValue = myHelp.GetClipboardText();
            string res = "";
            if (!String.IsNullOrEmpty(currentValue))
            {
                mengine60.mengine60 MarcEngine = myHelp.CreateMARCEngine();
                res = MarcEngine.Replace_Diacritics(currentValue, 1);
                string sRecord = MarcEngine.ConvertMARC8String(res);
                myHelp.SetClipboardText(sRecord);
            }
        }

        /// <summary>
        /// Clipboard text goes through ConvertUTF8String and then getMnemonics. The "{dollar}"
        /// placeholder produced by the engine is turned back into a literal '$' before the text is
        /// written back.
        /// </summary>
        private void MnuEditConvertClipboard2Marc8_Activated(object sender, EventArgs e)
        {
            helpers myHelp = new helpers();
            string currentValue = myHelp.GetClipboardText();
            if(!String.IsNullOrEmpty(currentValue))
            {
                mengine60.mengine60 MarcEngine = myHelp.CreateMARCEngine();
                string sRecord = MarcEngine.ConvertUTF8String(currentValue);
                sRecord = MarcEngine.getMnemonics(sRecord);
                sRecord = sRecord.Replace("{dollar}", "$");
                myHelp.SetClipboardText(sRecord);
            }
        }

        /// <summary>
        /// Limits how many lines of one tag each record keeps. For example, "945=100" keeps the
        /// first 100 =945 lines in every record, drops the rest, and counts each dropped line as a
        /// change.
        /// </summary>
        private void MnuEditFieldEditsLimitFieldNumber_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTempString = my_Help.InputBox(this.Window, "Set maximum field per record", "Set the maximum number of a field per record: e.g. 945=100", "");
            if (sTempString.Trim().Length == 0)
            {
                my_Help.MessageBox(this, "Field/limit data cannot be left blank", "User Input Error", false, false);
                return;
            }

            string sTag = "";
            int iLimit = 0;
            // The input must contain '=' followed by an integer. Otherwise the array index or
            // Convert.ToInt32 throws, and nothing here catches it.
            String[] invalids = sTempString.Split('=');
            sTag = invalids[0];
            iLimit = Convert.ToInt32(invalids[1]);
            string sFile = my_Help.GenerateTempFile();
            string sTmpFile = my_Help.GenerateTempFile();

            SaveFile(sFile);

            StreamReader SR = new StreamReader(sFile, pEncoding, false);
            StreamWriter SW = new StreamWriter(sTmpFile, false, pEncoding);
            string sBuffer = "", sRecordBuffer = "";
            int myCnt = 0;
            int myMaxChanges = 0;
            // Each record is collected in sRecordBuffer and written to sTmpFile at its closing
            // blank line or at the last line. myCnt is then reset for the next record.
            while (SR.Peek() > -1)
            {
                sBuffer = SR.ReadLine();
                if ((sBuffer.Length == 0) || (SR.Peek() == -1))
                {
                    if (sRecordBuffer.Length > 0)
                    {
                        SW.WriteLine(sRecordBuffer);
                        sRecordBuffer = "";
                        myCnt = 0;
                    }
                }
                else
                {
                    // A leader line discards anything buffered before it, so stray lines between
                    // records are not carried into the next record.
                    if ((sBuffer.ToLower().StartsWith("=ldr")) || (sBuffer.StartsWith("=000")))
                    {
                        sRecordBuffer = "";
                    }
                    if (sBuffer.StartsWith("=" + sTag))
                    {
                        // Worked example with a limit of 2: the first and second =945 lines pass
                        // at myCnt 0 and 1. The third is blanked at myCnt 2 and counted in
                        // myMaxChanges.
                        if (myCnt >= iLimit)
                        {
                            sBuffer = "";
                            myMaxChanges++;
                        }
                        myCnt++;
                    }
                    // Blanked lines and whitespace-only lines are not added to the record.
                    if (sBuffer.Trim().Length > 0)
                    {
                        sRecordBuffer += sBuffer + System.Environment.NewLine;
                    }
                }
            }

            SR.Close();
            SW.Close();
            // The snapshot, the rewritten file and the number of dropped lines are passed to
            // SetSpecialUndo here even when no line was dropped.
            my_Help.SetSpecialUndo(this, myMaxChanges, sFile, sTmpFile);
        }

        /// <summary>
        /// All the case commands share this shape. They ask for a field$subfield and apply it at
        /// once through a Process method. When bTask is set, they instead pass a tab-separated task
        /// string keyed by INITIALCHARACTERCASE to pTEditor at pTaskIndex and close this editor.
        /// </summary>
        internal void MnuEditChangeCaseCapitalizeInitial_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTemp = my_Help.InputBox(this.Window, "Capitalize the initial characters (perform no other conversions)", "Field/Subfield to process: e.g. 245$a", "");
            if (sTemp.Trim().Length == 0)
            {
                my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error", false, false);
                return;
            }

            if (!bTask)
            {

                ProcessCapitalInitialCase(sTemp);
            }
            else
            {
                string sTask = "INITIALCHARACTERCASE" + "\t" + sTemp;
                pTEditor.SetTask(sTask, pTaskIndex);
                this.Close();
            }
        }
        /// <summary>
        /// Splits "245$a" into field and subfield and hands a pattern and replacement template to
        /// SetCase. Without a '$' it returns false and edits nothing. The error box appears only
        /// when IsTask is false, so task runs fail quietly.
        /// </summary>
        private bool ProcessCapitalInitialCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            helpers my_Help = new helpers();
            string sField = "";
            string sSubField = "";
            string[] invalids = sValue.Split('$');
            if (invalids.Length > 1)
            {
                sField = invalids[0];
                sSubField = invalids[1];
            }
            else
            {
                if (IsTask == false)
                {
                    my_Help.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error", false, false);
                }
                return false;
            }
            // Group 1 is the first character and group 2 the character after it. The template
            // keeps $1 unchanged and wraps $2 in ucase().
            string sRegx = "(^.)(.)", sRepl = "$1ucase($2)";
            SetCase(sRegx, sRepl, sField, sSubField);
            return true;
        }




        /// <summary>
        /// Same prompt-then-apply-or-record flow as the other case commands. The task keyword here
        /// is TITLECASE.
        /// </summary>
        internal void MnuEditChangeCaseTitle_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTemp = my_Help.InputBox(this.Window, "Convert data to Sentence Case", "Field/Subfield to process: e.g. 245$a", "");
            if (sTemp.Trim().Length == 0)
            {
                my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error", false, false);
                return;
            }

            if (!bTask)
            {
                ProcessTitleCase(sTemp);
            }
            else
            {
                string sTask = "TITLECASE" + "\t" + sTemp;
                pTEditor.SetTask(sTask, pTaskIndex);
                this.Close();
            }
        }

        private bool ProcessTitleCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            helpers my_Help = new helpers();
            string sField = "";
            string sSubField = "";
            string[] invalids = sValue.Split('$');
            if (invalids.Length > 1)
            {
                sField = invalids[0];
                sSubField = invalids[1];
            }
            else
            {
                if (IsTask == false)
                {
                    my_Help.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error", false, false);
                }
                return false;
            }

            // Group 1 keeps the first character unchanged, and titlecase() wraps everything after
            // it in the subfield.
            string sRegx = "(.)(.*)", sRepl = "$1titlecase($2)";
            SetCase(sRegx, sRepl, sField, sSubField);
            return true;
        }

       

        private void MnuFileCompile_Activated(object sender, EventArgs e)
        {
            CompileFile(0);
        }

        /// <summary>
        /// Compiles the editor text into a binary .mrc file with the engine's ReadMnemonic, asking
        /// the user for the output path. If no file is loaded, the text is saved to a temporary
        /// file first. If a file is loaded, the text is saved over Loaded_File itself, or to a
        /// temporary file when the loaded name ends in xml.
        /// </summary>
        private void CompileFile(int cOptions = 0)
        {
            helpers my_Help = new helpers();
            string tmpFile = "", saveFile = "", sRecord = "", status_message = "";
            if (Loaded_File.Length == 0)
            {
                //So this is nothing who's been loaded... so I need to compile... what I have..
                //Load in the buffer
                //Compile to...
                cxmlini.GetSettings(my_Help.XMLPath(), "settings", "save", my_Help.UserDataPath(), ref tmpFile);
                tmpFile = my_Help.GenerateTempFile();
                if (tmpFile.Length != 0)
                {
                    SaveFile(tmpFile, false, false);
                    txt_change = true;
                    
                    //Set Options...
                    int iOptions = 0;
                    string tmpOption = "";
                    // Choosing the character-set option: marceditoralwayssaveutf8 set to 1 gives
                    // 3, otherwise marceditoralwayssavemarc8 set to 1 gives 2, otherwise it stays
                    // 0. The UTF-8 setting wins when both are set.
                    cxmlini.GetSettings(my_Help.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref tmpOption);
                    if (tmpOption == "1")
                    {
                        iOptions = 3;
                    }
                    else
                    {
                        cxmlini.GetSettings(my_Help.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref tmpOption);
                        if (tmpOption == "1")
                        {
                            iOptions = 2;
                        }
                    }
                    //Pass to compiler... or compile...
                    saveFile = my_Help.SaveDialog(this.Window, "Save File", sRecord, new string[1] { "mrc" });
                    // A nonzero cOptions from the caller overrides whatever the settings chose.
                    if (cOptions != 0)
                    {
                        iOptions = cOptions;
                    }
                    if (saveFile.Length == 0)
                    {
                        return;
                    }

                    mengine60.mengine60 marcEngine = my_Help.CreateMARCEngine();
                    int rval = 0, lerr = 0;
                    DateTime StartTime = new DateTime();
                    DateTime EndTime = new DateTime();
                    TimeSpan TotalTime = new TimeSpan();
                    StartTime = System.DateTime.Now;
                    // Options map crosswise onto ReadMnemonic's last argument: option 2 passes 3
                    // and option 3 passes 2. Options 0, 1 and any other value use the overload
                    // without that argument.
                    switch (iOptions)
                    {
                        case 0:
                        case 1:
                            rval = marcEngine.ReadMnemonic(ref tmpFile, ref saveFile, out lerr);
                            break;
                        case 2:
                            rval = marcEngine.ReadMnemonic(ref tmpFile, ref saveFile, out lerr, 3);
                            break;
                        case 3:
                            rval = marcEngine.ReadMnemonic(ref tmpFile, ref saveFile, out lerr, 2);
                            break;
                        default:
                            rval = marcEngine.ReadMnemonic(ref tmpFile, ref saveFile, out lerr);
                            break;
                    }

                    // A positive lerr shows its number and stops. On success the status bar
                    // reports the record count and the elapsed time with six decimals, for example
                    // "120 records processed in 0.532100 seconds."
                    if (lerr > 0)
                    {
                        my_Help.MessageBox(this, "Error Number: " + lerr.ToString(), "Processing Error", false, false);
                        return;
                    }
                    else
                    {
                        EndTime = System.DateTime.Now;
                        TotalTime = EndTime.Subtract(StartTime);
                        status_message = rval.ToString() + " records processed in " + TotalTime.TotalSeconds.ToString("0.000000") + " seconds.";
                        lbStatus.StringValue = status_message;
                    }
                }
                // This is only reached after a completed compile or when tmpFile was empty. The
                // early returns above leave the temporary file on disk.
                if (System.IO.File.Exists(tmpFile))
                {
                    System.IO.File.Delete(tmpFile);
                }
            }
            else
            {

                string sFile = "";
                // An XML source is not overwritten with mnemonic text; that text goes to a
                // temporary file instead.
                if (Loaded_File.ToLower().EndsWith("xml"))
                {
                    sFile = my_Help.GenerateTempFile();
                }
                else
                {
                    sFile = Loaded_File;
                }
                SaveFile(sFile, false, false);
                //Set Options...
                int iOptions = 0;
                string tmpOption = "";
                cxmlini.GetSettings(my_Help.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref tmpOption);
                if (tmpOption == "1")
                {
                    iOptions = 3;
                }
                else
                {
                    cxmlini.GetSettings(my_Help.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref tmpOption);
                    if (tmpOption == "1")
                    {
                        iOptions = 2;
                    }
                }
                //Pass to compiler... or compile...
                saveFile = my_Help.SaveDialog(this.Window, "Save File", tmpFile, new string[1] { "mrc" });

                if (saveFile.Length == 0)
                {
                    return;
                }

                // Here the caller override is applied after the cancel check. The resulting option
                // is the same as in the branch above.
                if (cOptions != 0)
                {
                    iOptions = cOptions;
                }
                mengine60.mengine60 marcEngine = my_Help.CreateMARCEngine();
                int rval = 0, lerr = 0;
                DateTime StartTime = new DateTime();
                DateTime EndTime = new DateTime();
                TimeSpan TotalTime = new TimeSpan();
                StartTime = System.DateTime.Now;
                switch (iOptions)
                {
                    case 0:
                    case 1:
                        rval = marcEngine.ReadMnemonic(ref sFile, ref saveFile, out lerr);
                        break;
                    case 2:
                        rval = marcEngine.ReadMnemonic(ref sFile, ref saveFile, out lerr, 3);
                        break;
                    case 3:
                        rval = marcEngine.ReadMnemonic(ref sFile, ref saveFile, out lerr, 2);
                        break;
                    default:
                        rval = marcEngine.ReadMnemonic(ref sFile, ref saveFile, out lerr);
                        break;
                }
                if (lerr > 0)
                {
                    status_message = "Error Number: " + lerr.ToString();
                    my_Help.MessageBox(this, status_message, "Processing Error", false, false);
                    return;
                }
                else
                {
                    EndTime = System.DateTime.Now;
                    TotalTime = EndTime.Subtract(StartTime);
                    status_message = rval.ToString() + " records processed in " + TotalTime.TotalSeconds.ToString("0.000000") + " seconds.";
                    //Good to go....
                    lbStatus.StringValue = status_message;
                }
            }

        }

        /// <summary>
        /// Same prompt-then-apply-or-record flow. The task keyword here is UPPERCASE.
        /// </summary>
        internal void MnuEditChangeCasetoUpper_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTemp = my_Help.InputBox(this.Window, "Convert data to UPPER CASE", "Field/Subfield to process: e.g. 245$a", "");
            if (sTemp.Trim().Length == 0)
            {
                my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error", false, false);
                return;
            }

            if (!bTask)
            {

                ProcessUpperCase(sTemp);
            }
            else
            {
                string sTask = "UPPERCASE" + "\t" + sTemp;
                pTEditor.SetTask(sTask, pTaskIndex);
                this.Close();
            }
        }
        private bool ProcessUpperCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            helpers my_Help = new helpers();
            string sField = "";
            string sSubField = "";
            string[] invalids = sValue.Split('$');
            if (invalids.Length > 1)
            {
                sField = invalids[0];
                sSubField = invalids[1];
            }
            else
            {
                if (IsTask == false)
                {
                    my_Help.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error", false, false);
                }
                return false;
            }

            // In .NET, $+ refers to the last captured group, here group 2. Everything after the
            // first character is therefore wrapped in ucase().
            string sRegx = "(.)(.*)", sRepl = "$1ucase($+)";
            SetCase(sRegx, sRepl, sField, sSubField);
            return true;
        }
        

        /// <summary>
        /// Same prompt-then-apply-or-record flow. The task keyword here is INITIALCASE.
        /// </summary>
        internal void MnuEditChangeCaseInitial_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTemp = my_Help.InputBox(this.Window, "Convert data to Initial case", "Field/Subfield to process: e.g. 245$a", "");
            if (sTemp.Trim().Length == 0)
            {
                my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error", false, false);
                return;
            }

            if (!bTask)
            {

                ProcessInitialCase(sTemp);
            }
            else
            {
                string sTask = "INITIALCASE" + "\t" + sTemp;
                pTEditor.SetTask(sTask, pTaskIndex);
                this.Close();
            }
        }
        private bool ProcessInitialCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            helpers my_Help = new helpers();
            string sField = "";
            string sSubField = "";
            string[] invalids = sValue.Split('$');
            if (invalids.Length > 1)
            {
                sField = invalids[0];
                sSubField = invalids[1];
            }
            else
            {
                if (IsTask == false)
                {
                    my_Help.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error", false, false);
                }
                return false;
            }
            // Keeps the first character, wraps the second in ucase() and the rest in lcase(). For
            // example, "abc def" splits into "a", "b" and "c def".
            string sRegx = "(.)(.)(.*)", sRepl = "$1ucase($2)lcase($3)";
            SetCase(sRegx, sRepl, sField, sSubField);
            return true;
        }



        /// <summary>
        /// Same prompt-then-apply-or-record flow. The task keyword here is LOWERCASE.
        /// </summary>
        internal void MnuEditChangeCasetoLower_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTemp = my_Help.InputBox(this.Window, "Convert data to lower case", "Field/Subfield to process: e.g. 245$a", "");
            if (sTemp.Trim().Length == 0)
            {
                my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error", false, false);
                return;
            }


            if (!bTask)
            {
                ProcessLowerCase(sTemp);
            }
            else
            {
                string sTask = "LOWERCASE" + "\t" + sTemp;
                pTEditor.SetTask(sTask, pTaskIndex);
                this.Close();
            }
        }

        private bool ProcessLowerCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            helpers my_Help = new helpers();
            string sField = "";
            string sSubField = "";
            string[] invalids = sValue.Split('$');
            if (invalids.Length > 1)
            {
                sField = invalids[0];
                sSubField = invalids[1];
            }
            else
            {
                if (IsTask == false)
                {
                    my_Help.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error", false, false);
                }
                return false;
            }

            // As in ProcessUpperCase, $+ is group 2, so everything after the first character is
            // wrapped in lcase().
            string sRegx = "(.)(.*)", sRepl = "$1lcase($+)";
            SetCase(sRegx, sRepl, sField, sSubField);
            return true;
        }

        /// <summary>
        /// Common back end for the case commands. It saves the editor text, builds the four strings
        /// Edit_Subfield takes (the "=" prefixed field, the subfield, the pattern and the
        /// replacement after fixRegEx) and an int pair whose second entry selects regex comparison.
        /// The result is registered with SetSpecialUndo only when at least one change was reported.
        /// </summary>
        void SetCase(string regex, string replace, string field, string subfield)
        {
            helpers my_Help = new helpers();
            meedit60.meedit60 the_OP = new meedit60.meedit60("");
            String sFile = my_Help.GenerateTempFile();
            SaveFile(sFile, false, false, false);
            String[] sValues = new string[4];
            sValues[0] = "=" + field;
            sValues[1] = subfield;
            sValues[2] = regex;
            sValues[3] = the_OP.fixRegEx(replace);

            int[] iValues = new int[2];
            int iChanges = 0;
            iValues[0] = 0;
            iValues[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
            string tmpFile = the_OP.Edit_Subfield(ref sFile, ref sValues, ref iValues, out iChanges, true);

            if (iChanges > 0)
            {
                my_Help.SetSpecialUndo(this, iChanges, sFile, tmpFile);
            }
        }
        /// <summary>
        /// Restores the snapshot in gTempSpecial by clearing page bookkeeping and loading it as the
        /// current file. If a gModFile exists, that file is deleted and gModFile then points at the
        /// snapshot, so the snapshot is kept. Otherwise the snapshot file is deleted after loading.
        /// gTempSpecial is then emptied, so a second undo does nothing.
        /// </summary>
        private void MnuEditSpecialUndo_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            txt_change = false;
            if (gTempSpecial.Length > 0 && System.IO.File.Exists(gTempSpecial))
            {
                try
                {
                    // Any exception from clearing is swallowed, so the counter reset and the
                    // reload below still run.
                    File_Positions.Clear();
                    Page_Table.Clear();
                }
                catch
                {
                }
                TotalRecords = 0;
                MaxPage = 0;
                CurrentPage = 0;
                LoadFile(gTempSpecial, false, false, true);

                if (this.gModFile.Length > 0 && System.IO.File.Exists(gModFile))
                {
                    System.IO.File.Delete(this.gModFile);
                    this.gModFile = this.gTempSpecial;
                }
                else
                {
                    System.IO.File.Delete(gTempSpecial);
                }
                gTempSpecial = "";

                //Log This
                my_Help.LogString(this.logfilehandler, "-1", "", "", "Special Undo");
            }
        }

        /// <summary>
        /// Find and Replace share one controller class; the ReplaceType passed in picks the mode.
        /// </summary>
        private void MnuEditReplace_Activated(object sender, EventArgs e)
        {
            var wndReplace = new frmFindReplaceController(frmFindReplaceController.ReplaceType.replace) { MarcEditor_Window = this };
            wndReplace.Window.Center();
            wndReplace.ShowWindow(this);

        }

        private void MnuEditFind_Activated(object sender, EventArgs e)
        {
            var wndFind = new frmFindReplaceController(frmFindReplaceController.ReplaceType.find) { MarcEditor_Window = this };
            wndFind.Window.Center();
            wndFind.ShowWindow(this);
        }

        /// <summary>
        /// Empty or non-numeric input is ignored without any message.
        /// </summary>
        private void MnuEditJump2Record_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTemp = "Jump to Record:";
            string sTitle = "Jump to Record Number...";
            sTemp = my_Help.InputBox(this.Window, sTitle, sTemp, "");
           
            if ((!String.IsNullOrEmpty(sTemp)) && (my_Help.IsNumeric(sTemp)))
            {
                this.JumpToRecord(Convert.ToInt32(sTemp));
            }
        }
        /// <summary>
        /// Any exception from the conversion or the page load is caught, and its full text is shown
        /// in a message box.
        /// </summary>
        private void MnuEditJump2Page_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string sTemp = my_Help.InputBox(this.Window, "Enter Page Number", "Jump to Page...", "");
            if ((!String.IsNullOrEmpty(sTemp)) && (my_Help.IsNumeric(sTemp)))
            {
                try
                {
                    int iTemp = Convert.ToInt32(sTemp);
                    this.JumpToPage(iTemp);
                }
                catch (Exception exc)
                {
                    my_Help.MessageBox(this, exc.ToString(), "Jump Error", false, false);
                }
            }
        }
        /// <summary>
        /// Turns a record number counted from 1 into a page using RECORDS_PER_PAGE, loads that page
        /// if it differs from CurrentPage, and then scrolls to the record. Worked example with 100
        /// records per page: record 250 gives 250 / 100 = 2 with remainder 50, so page 3 is
        /// requested, while record 200 divides evenly and requests page 2. Any exception ends the
        /// jump without a message.
        /// </summary>
        public void JumpToRecord(int recordnum)
        {
            string Limiter = clsGlobal.RECORDS_PER_PAGE;
            //So we're gonna try to jump to a page
            try
            {
                int intRecNum = recordnum;

                int page_requested = (recordnum / Convert.ToInt32(Limiter));
                if (recordnum % (Convert.ToInt32(Limiter)) != 0) { page_requested++; }

                if (page_requested != CurrentPage)
                {
                    this.JumpToPage(page_requested);
                    // After a page change the number becomes the record's position within the
                    // page, minus one.
                    intRecNum = intRecNum % (Convert.ToInt32(Limiter));
                    intRecNum--;
                }

                // The scan looks for "=LDR" (case-sensitive) first, and for "=000" only when no
                // later =LDR exists. Each hit moves TempInt just past the marker, and rNumber
                // counts the leaders passed until it equals intRecNum + 1, where the view scrolls.
                // The loop ends when neither marker remains.
                string sBuffer = rEdit.Value;
                int rNumber = 0;
                int TempInt = 0;

                do
                {
                    if ((sBuffer.IndexOf("=LDR", TempInt) > -1) || (sBuffer.IndexOf("=000", TempInt) > -1))
                    {
                        int i = sBuffer.IndexOf("=LDR", TempInt);
                        if (i == -1)
                        {
                            i = sBuffer.IndexOf("=000", TempInt);
                        }
                        TempInt = i + 1;
                        if ((intRecNum + 1) == rNumber)
                        {
                            rEdit.ScrollRangeToVisible(new NSRange(TempInt, 1));
                            break;
                        }
                        else
                        {
                            rNumber++;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                while (TempInt > -1);
            }
            catch
            {
            }

        }
        /// <summary>
        /// Takes a page number counted from 1 and stores it counted from 0 in CurrentPage. If
        /// Page_Table has the page, it loads that text. Otherwise it reloads the whole current
        /// file, using gModFile when that file exists and Loaded_File otherwise. txt_change and
        /// manual_change are captured before CheckChanges, cleared during the load and then
        /// restored, so the load does not replace them.
        /// </summary>
        public void JumpToPage(int page)
        {
           
            bool curr_status = this.txt_change;
            bool curr_manual = this.manual_change;
            CheckChanges();
            string sFile = this.Loaded_File;
            if (gModFile != "" && System.IO.File.Exists(gModFile))
            {
                sFile = gModFile;
            }
            // With no file positions recorded, nothing is loaded and only txt_change is restored.
            if (this.File_Positions.Count > 0)
            {

                this.CurrentPage = page - 1;

                // A null entry for the page's key means the page is not cached, so the whole file
                // is reloaded.
                if (Page_Table[CurrentPage.ToString()] != null)
                {
                    this.txt_change = false;
                    this.manual_change = false;
                    this.LoadPage((string)this.Page_Table[CurrentPage.ToString()]);
                    this.txt_change = curr_status;
                    this.manual_change = curr_manual;
                    return;
                }
                else
                {
                    this.txt_change = false;
                    this.manual_change = false;
                    this.LoadFile(sFile, false, false, curr_status);
                    this.txt_change = curr_status;
                    this.manual_change = curr_manual;
                    return;
                }
            }
            else
            {
                this.txt_change = curr_status;
            }
        }


        /// <summary>
        /// Opens an empty editor window owned by the main window.
        /// </summary>
        private void MnuFileNew_Activated(object sender, EventArgs e)
        {
            var wndNewEditor = new frmMarcEditorController();
            wndNewEditor.ShowWindow(clsGlobal.global_main_window_object);
        }

        /// <summary>
        /// Shows the main window first, then closes this editor.
        /// </summary>
        private void MnuFileReturn2Main_Activated(object sender, EventArgs e)
        {
            clsGlobal.global_main_window_object.ShowWindow(this);
            this.Window.Close();
        }



        /// <summary>
        /// When this editor already holds text and the new_window setting is "1", the open goes to
        /// a fresh editor instead. That editor runs this same handler while empty, so it goes
        /// straight to the file dialog, and its change flags are cleared once it is shown.
        /// </summary>
        public void MnuFileOpen_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            if (rEdit.Value.Length > 0)
            {
                string sTempX = "";
                cxmlini.GetSettings(my_Help.XMLPath(), "settings", "new_window", "0", ref sTempX);
                if (sTempX=="1")
                {
                    var wndNew = new frmMarcEditorController();
                    wndNew.Window.Center();
                    wndNew.AwakeFromNib();
                    wndNew.MnuFileOpen_Activated(sender, new EventArgs());
                    wndNew.ShowWindow(clsGlobal.global_main_window_object);
                    wndNew.txt_change = false;
                    wndNew.manual_change = false;
                    return;
                }
            }

            string sTemp = "", sFile = "";
            CurrentPage = 0;
            LoadOverride = false;
            // The dialog starts in the last-opened directory, falling back to the user data path.
            // After a successful choice, that directory is saved back to the settings.
            cxmlini.GetSettings(my_Help.XMLPath(), "settings", "open", my_Help.UserDataPath(), ref sTemp);
            sFile = my_Help.OpenDialog(this, "Open File", sTemp, new string[] { "mrk", "mrk8", "mrc", "xml" }, true);
            if (sFile.Length != 0)
            {
                try
                {
                    cxmlini.SaveSettings(my_Help.XMLPath(), "settings", "open", Path.GetDirectoryName(sFile));
                    LoadFile(sFile, true, true, false);
                }
                catch (Exception exc)
                {
                    my_Help.MessageBox(this, exc.ToString(), "Error Message", false, false);
                }
            }
            // This runs whether or not a file was chosen, so after a cancel it receives an empty
            // path.
            SaveOpenRecent(sFile);

        }

       
        /// <summary>
        /// Sets tmp_task_special_file before a task run. If gTempSpecial or gModFile is set and the
        /// current tmp_task_special_file still exists, that file is reused. If it is gone, a new
        /// temporary path gets a copy of gModFile. If neither value is set, a new temporary file
        /// receives the current editor text.
        /// </summary>
        private void CaptureMods()
        {
            helpers my_Help = new helpers();
            //While this is static, it's used as part of other multi-process functions to preserve
            //modifications. As long as the value still points to a file, we should continue to use that file... 
            // In a sense -- by using a static value -- we are more quickly able to process all updates, without breaking
            //mods...
            if ((gTempSpecial != "") || (gModFile != ""))  //The record has been modified
            {
                if (!(System.IO.File.Exists(this.tmp_task_special_file)))
                {
                    tmp_task_special_file = my_Help.GenerateTempFile();
                    //ISSUE #38 - Task Broker undo functionality does not work
                    // We do want to copy whatever the current load file is
                    //to the task_special_file so that we can encorporate any changes
                    if ((gTempSpecial != "") || (gModFile != ""))
                    {
                        try
                        {
                            // Copy errors are swallowed, so the run continues even when gModFile
                            // could not be copied.
                            System.IO.File.Copy(this.gModFile, this.tmp_task_special_file);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            else //The record hasn't been modified.. so just save!
            {
                tmp_task_special_file = my_Help.GenerateTempFile();
                SaveFile(tmp_task_special_file, false, false);
            }
        }

        /// <summary>
        /// Interactive entry point: results are shown on screen and no log file is written.
        /// </summary>
        private void RunTask(string lpath)
        {
            RunTask(lpath, false, null);
        }

        /// <summary>
        /// Runs a task-list file through me_taskbroker.TaskManager. It copies the encoding and the
        /// normalization, MARC21 and 880 flags from clsGlobal, attaches the progress events, and
        /// saves the editor text to a temporary file. It then parses the task file into
        /// tab-separated steps and runs them on that copy. When suppress is set, results are
        /// written to tmplog instead of being shown in a window.
        /// </summary>
        internal void RunTask(string lpath, bool suppress, string tmplog = null, bool bSilent = false)
        {
            //Supprss allows me to specify task running from the command line or the from button press...
            //Capture Modifications
            helpers my_Help = new helpers();
            // These counters are reset on every run because the event handlers increment them.
            _pTaskCount = 0;
            _pTaskSteps = 0;
            frmStatusController wndStatus = new frmStatusController();
            _pStatus = wndStatus;
            me_taskbroker.TaskManager _TaskObject = new me_taskbroker.TaskManager();
            _TaskObject.FileEncoding = pEncoding;
            _TaskObject.EnforceNormalization = clsGlobal.bForceNormalization;
            _TaskObject.UseNormalization = clsGlobal.UseNormalization;
            _TaskObject.MARC21Rules = clsGlobal.IsMARC21;
            _TaskObject.g880SpecialRules = clsGlobal.b880SpecialRules;
            DateTime dStart = new DateTime(), dEnd = new DateTime();
            TimeSpan tsDelta = new TimeSpan();

            // The broker and status window are stored in fields so the event handlers can reach
            // them. The handlers are attached to a new TaskManager on each run, so they are never
            // attached twice to the same object.
            _pTaskObject = _TaskObject;
            _TaskObject.StartedRecord += _TaskObject_StartedRecord;
            _TaskObject.CompletedRecord += _TaskObject_CompletedRecord;
            List<string> sTaskList = new List<string>();
          

            this.CaptureMods();
            my_Help.LogString(this.logfilehandler, "-1", "", "", "Run Task: Start");


            // The status window is loaded and shown only when not silent. DoEvents lets it paint
            // before parsing begins.
            if (!bSilent)
            {
                _pStatus.LoadWindow();
                _pStatus.SetStatus("Prepping Tasks...");
                _pStatus.Window.Center();
                _pStatus.ShowWindow(this);
                my_Help.DoEvents();
            }
            
            // ParseTaskList receives the TaskManager along with the path.
            sTaskList.AddRange(this.ParseTaskList(lpath, _TaskObject));


            if (sTaskList.Count > 0)
            {
                //OK - we have our tasklist.  Now we have to do a couple things.
                //1) we need to save the current buffer for the runner
                string tmpFile = my_Help.GenerateTempFile();
                string saveMods = "";
                SaveFile(tmpFile, false, false);

                int rval = 0;
                string result = "";
                // Each task line becomes a string array split on tabs. For example,
                // "UPPERCASE\t245$a" gives {"UPPERCASE", "245$a"}, the same format the case
                // commands record.
                System.Collections.ArrayList tskLst = new ArrayList();
                foreach (String _tasks in sTaskList)
                {
                    tskLst.Add(_tasks.Split('\t'));
                }

                // _pTaskSteps is the total shown in the completion handler's "n of m" title.
                this._pTaskSteps = tskLst.Count;
                _pTaskSteps_Finished = 0;
                _pStatus.SetStatus("Initiating Task Broker...Processing beginning");
                my_Help.DoEvents();

                dStart = System.DateTime.Now;
                _TaskObject.LogFileHandle = this.logfilehandler;
                // saveMods, result and rval come back by reference. result becomes
                // TaskStatusMessage, and saveMods is passed to SetSpecialUndo as the modified file
                // when the broker succeeds with a positive rval.
                Boolean bResult = _TaskObject.RunTaskBroker(tmpFile, tskLst, ref saveMods, ref result, ref rval);
                dEnd = System.DateTime.Now;
                TaskStatusMessage = result;
                if ((bResult) && (rval > 0))
                {
                    my_Help.SetSpecialUndo(this, rval, tmpFile, saveMods);
                }
            }
            if (!bSilent) { wndStatus.Close(); }
            my_Help.LogString(logfilehandler, "-1", "", "", "Run Task: End");

            if (!suppress)
            {
                // If the task list was empty, TaskStatusMessage keeps whatever value it held
                // before this call.
                if (TaskStatusMessage.Length > 0)
                {
                    // Elapsed time is reported in minutes as an unrounded double.
                    tsDelta = dEnd.Subtract(dStart);
                    TaskStatusMessage = "Your Task has completed in " + tsDelta.TotalMinutes + " minutes.  Information about changes from the task are as follows:\n\n" + TaskStatusMessage;
                    frmResultsController wndResults = new frmResultsController();
                    wndResults.LoadWindow();
                    wndResults.AppendText(TaskStatusMessage);
                    wndResults.Window.Center();
                    wndResults.ShowWindow(this);
                    wndResults.logfilehandle = logfilehandler;
                    wndResults.ShowButton(frmResultsController.BUTTON_TYPE.save);
                }
                else
                {
                    my_Help.MessageBox(this, "Task has completed.", "", false, false);
                }
            }
            else
            {
                //For the command line program -- what is needed is for this results to be able to be returned to the console
                //meaning that we need to be able to capture this information and pass it back...
                if (!String.IsNullOrEmpty(tmplog))
                {
                    // The log file is overwritten, not appended to, with the status text.
                    StreamWriter SW = new StreamWriter(tmplog, false);
                    SW.WriteLine(TaskStatusMessage);
                    SW.Close();
                }
            }
        }

        /// <summary>
        /// Handles the start of each step. In by-file mode it shows which task process started, but
        /// only when the broker names one. In by-record mode it only retitles the status window.
        /// </summary>
        private void _TaskObject_StartedRecord(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            //I need build a preliminary work-flow indicator.  
            if (_pTaskObject.ProcessByFile == true)
            {
                if (_pTaskObject.CurrentTaskProcess.Length > 0)
                {
                    _pStatus.SetStatus(_pTaskObject.CurrentTaskProcess + " started processing.");
                    _pStatus.ShowWindow(this);
                    my_Help.DoEvents();
                }
            }
            else
            {
                _pStatus.Window.Title  = "Processing by Record";
                my_Help.DoEvents();
            }

        }

        /// <summary>
        /// Handles each completion. In by-file mode the title reads steps finished out of
        /// _pTaskSteps, for example "2 of 5 have been completed." In by-record mode the record
        /// count shown is completions times RECORDS_TO_BUFFER, so 3 completions with a buffer of
        /// 100 report record 300.
        /// </summary>
        private  void _TaskObject_CompletedRecord(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            _pTaskCount += 1;
            this._pTaskSteps_Finished += 1;
            if (this._pTaskObject.ProcessByFile == true)
            {
                this._pStatus.Window.Title = _pTaskSteps_Finished.ToString() + " of " + this._pTaskSteps.ToString() + " have been completed.";
                if (_pTaskObject.CurrentTaskProcess.Length > 0)
                {
                    _pStatus.SetStatus(_pTaskObject.CurrentTaskProcess + " has been completed.");
                    _pStatus.ShowWindow(this);
                    my_Help.DoEvents();
                }
            }
            else
            {
                _pStatus.Window.Title = "Processing by Record";
                _pStatus.SetStatus("Record #: " + (_pTaskCount * me_taskbroker.TaskManager.RECORDS_TO_BUFFER) + " has been completed.");
                _pStatus.ShowWindow(this);
                my_Help.DoEvents();
            }
        }

    }
}
