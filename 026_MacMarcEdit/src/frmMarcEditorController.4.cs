/*
 * Runs the editor window's integrated-library-system commands, its 006/008 fixed-field editing,
 * current-line highlighting, several text clean-up tools, record marking and file closing. For an
 * upload, the editor text is first written to a temporary file through SaveFile. For "local" the
 * mnemonic text is split into records on blank lines and sent one at a time; for "alma" and "koha"
 * it is compiled by the MARC engine, cut into records at each 0x1D terminator, converted one by
 * one to MARCXML, and created or updated depending on whether a control-number lookup finds a
 * match. Most clean-up tools follow the same order: save to a temp file, run a helper object on
 * it, then hand the backup and result to SetSpecialUndo. Closing resets the shared paging state
 * (Page_Table, MaxPage, TotalRecords, txt_change) and rotates the editor log through
 * logfilehandler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

using AppKit;
using CoreGraphics;
using Foundation;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
    {
        #region ILS Integration

        /// <summary>
        /// Reads the configured system name and, for koha only, makes sure a control field/subfield
        /// pair is stored. It then reads that pair back and dispatches on the name; a name that
        /// matches no case does nothing.
        /// </summary>
        private void MnuILSUpdate_Activated(object sender, EventArgs e)
        {
            string ControlField = "";
            string bIlsname = "";


            helpers oHelper = new helpers();

            // The system name comes from the integration config file, not the general settings
            // file. If it is empty or unrecognised, every later branch is skipped and no upload
            // happens.
            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_name", "", ref bIlsname);

            #region Configure ILS records
             // The prompt runs only while ils_control_field is still empty, so it appears once;
             // later runs reuse the stored values. The other systems set their own test field
             // inside their case.
             if (bIlsname.ToLower() == "koha")
            {
                cxmlini.GetSettings(oHelper.XMLPath(), "settings", "ils_control_field", "", ref ControlField);
                if (String.IsNullOrEmpty(ControlField))
                {
                    // The yes/no dialog returns false when the user declines the default, which
                    // leads to asking for a custom field.
                    if (oHelper.MessageBox(this, "Default Koha bibliographic control number field/subfield set to 999$d.  Do you want to use the default settings?", "MarcEdit ILS Integration", true, true) == false)
                    {
                        ControlField = oHelper.InputBox(Window, "MarcEdit ILS Integration: Control Field/Subfield", "Enter the control field/subfield combination.", "");
                        // An empty answer or a cancelled prompt aborts the whole upload before
                        // anything is saved.
                        if (String.IsNullOrEmpty(ControlField))
                        {
                            oHelper.MessageBox(this, "Control field data must be defined.  Exiting...", "MarcEdit ILS Integration", false, false);
                            return;
                        }
                        string main_field = "";
                        string subfield = "";
                        // The input is split on '$'. "035$a" stores "035" and "a"; "001" with no
                        // '$' stores "001" and an empty subfield. Parts after the second are
                        // dropped, so "999$d$x" stores "999" and "d".
                        string[] sControlTmp = ControlField.Split('$');
                        main_field = sControlTmp[0];
                        if (sControlTmp.Length > 1)
                            subfield = sControlTmp[1];
                        cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "ils_control_field", main_field);
                        cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "ils_control_field_subfield", subfield);

                    }
                    else //default settings
                    {
                        // Accepting the default stores the pair as two separate settings, field
                        // "999" and subfield "d", matching the custom path's format.
                        cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "ils_control_field", "999");
                        cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "ils_control_field_subfield", "d");
                    }
                }
            }
            #endregion

            // The pair is always re-read from settings, so both a value just saved above and one
            // stored in an earlier session reach the upload branches.
            string main_field_test = "";
            string subfield_test = "";
            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "ils_control_field", "", ref main_field_test);
            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "ils_control_field_subfield", "", ref subfield_test);

            switch (bIlsname.ToLower())
            {
                // Each record is sent as mnemonic text together with the control value found on
                // its =901 line.
                case "local":
                    #region Local Processing

                    //In this option, we upsert each record.

                    //Any Local system option should store the control field in the 901.  To make this happen
                    //we need to set the control field values.
                    main_field_test = "901";
                    subfield_test = "a";

                    // The status label is updated, and DoEvents lets the window repaint before the
                    // long loop starts.
                    lbStatus.StringValue = "Pepping for upload...";
                    oHelper.DoEvents();
                    // One action object is created and reused for every record in the batch.
                    local_api.Bib_Actions oAction = new local_api.Bib_Actions();

                    string ofile = oHelper.GenerateTempFile();
                    // The upload works on a temp-file snapshot of the editor, so the text in the
                    // window itself is left untouched.
                    SaveFile(ofile, false, false);

                    // The file is read with pEncoding, the same encoding the editor uses for its
                    // own files.
                    StreamReader oReader = new StreamReader(ofile, pEncoding, false);
                    string PreviousLine = "";
                    string sRecord = "";
                    string sControl = "";
                    int iCount = 0;
                    // Records are separated by blank lines. A record is sent only when a blank
                    // line is read after it, and consecutive blank lines send nothing because
                    // sRecord is still empty.
                    while (oReader.Peek() > -1)
                    {
                        PreviousLine = oReader.ReadLine();

                        if (PreviousLine.Trim().Length == 0)
                        {
                            if (sRecord.Trim().Length > 0)
                            {
                                // The host name is read from config again for each record, just
                                // before the record is sent.
                                string DB_Host = "";
                                cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_hostname", "", ref DB_Host);
                                oAction.Database_Host = DB_Host;
                                // The record text passed here excludes the =901 line, which was
                                // consumed into sControl instead of being appended.
                                oAction.UpdateRecord(sRecord, sControl);
                                // The count is shown before it is incremented, so the first record
                                // appears as #0.
                                lbStatus.StringValue = "Updating record #: " + iCount;
                                iCount++;
                                oHelper.DoEvents();
                                sRecord = "";
                                sControl = "";
                            }
                        }
                        else if (PreviousLine.StartsWith("=901"))
                        {
                            // For a line such as "=901  \\$a12345", splitting on '$' gives "=901
                            // \\" and "a12345". Substring(1) then drops the subfield code and
                            // leaves "12345". Only the first subfield's value is used.
                            sControl = PreviousLine.Split('$')[1].Substring(1);
                        }
                        else
                        {
                            // Lines are joined with "\n", whatever line endings the file had.
                            sRecord += PreviousLine + "\n"; //add line to record!
                        }
                    }

                    // The reader must be closed before the delete, or the file would still be
                    // open. A failed delete is ignored.
                    oReader.Close();

                    try
                    {
                        File.Delete(ofile);
                    }
                    catch { }

                    oHelper.MessageBox(this, "Records have been updated.", "", false, false);

                    #endregion
                    break;

                // Records go through the MARC engine and MARCXML, and matching is done on field
                // 001 with no subfield, overriding the stored pair.
                case "alma":
                    #region Alma Processing
                    //In this option, we need the records to go through the validator.  If they have one, we need to compile them as MARCXML,
                    //parse the mmsids and upload.  If they don't, we need to upload them via the UploadRecords method.
                    //Reconfigure the control_field and subfield.   For Alma, the control_field is 001 and not relateable to the Alma MMS Identifier - so we need to set it here (as 001$*).
                    main_field_test = "001";
                    // An empty subfield is passed to GetRecordId, meaning the match is done on the
                    // field as a whole.
                    subfield_test = "";
                    string mmsIdResponseContents = "";
                    // A temporary file which records the mmsId responses, for when the user needs to paste them somewhere.
                    string sTempFile = oHelper.GenerateTempFile();
                    // Read the MarcEditor's contents and store it in a temp file.
                    SaveFile(sTempFile, false, false);
                    // Generate another temp file which will store the MarcEditor contents as MARC XML, after being passed to MarcEngine.
                    string tempStorageOut = oHelper.GenerateTempFile();
                    // Get a new MarcEngine.
                    mengine60.mengine60 meng = oHelper.CreateMARCEngine();
                    // Read the MarcEditor content file in as MARC buffer and store it in the second (empty) temp file.
                    int iStatus = 0;
                    // Both conditions must hold: ReadMnemonic must return a positive value and
                    // report iStatus 0. Otherwise the user is told to validate the records, and
                    // the temp files are removed.
                    if (meng.ReadMnemonic(ref sTempFile, ref tempStorageOut, out iStatus) > 0)
                    {
                        if (iStatus == 0)
                        { //everything worked!

                            string DB_Username = "";
                            string DB_Password = "";
                            string Alma_Host = "";
                            // "-1" is the fallback used when the setting is missing. Only the
                            // exact string "1" turns off certificate checking.
                            string Ignore_SSL_Error = "-1";

                            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_hostname", "", ref Alma_Host);
                            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_username", "", ref DB_Username);
                            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_password", "", ref DB_Password);
                            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_ignore_ssl", "-1", ref Ignore_SSL_Error);

                            // Stays false for the whole run and is passed unchanged to each
                            // bibliographic update.
                            bool bHoldingsFileOnly = false;

                            //Decrypt the password
                            DB_Password = oHelper.Decrypt(DB_Password, clsGlobal.Encryption_Key);

                            //Connect to Alma, pass the MARCXML record, get the mmsid id and create the full record for post.
                            alma_api.Bib_Actions alma_connection = new alma_api.Bib_Actions();
                            alma_connection.Host = Alma_Host;
                            if (Ignore_SSL_Error == "1")
                                alma_connection.Ignore_SSL_Errors = true;
                            else
                                alma_connection.Ignore_SSL_Errors = false;


                            // Authorisation happens once, before any record is read. A failure
                            // shows the error text and ends the command.
                            if (alma_connection.Authorize(alma_connection.Host, DB_Password) == false)
                            {
                                oHelper.MessageBox(this, "Unable to authorize via provided username/password info.\nError Message: " + alma_connection.Error_Message, "", false, false);
                                lbStatus.StringValue = "";
                                return;
                            }

                            // tMarcXML holds one raw record at a time, and marcxmlSt receives the
                            // MARCXML that the engine produces from it.
                            string tMarcXML = oHelper.GenerateTempFile();
                            string marcxmlSt = oHelper.GenerateTempFile();
                            Stream frCount = new FileStream(tempStorageOut, FileMode.Open, FileAccess.Read);
                            // Code page 1252 is single-byte, so each byte decodes to one
                            // character. Reading and writing with the same page keeps character
                            // offsets equal to byte offsets, which the 0x1D search relies on.
                            StreamReader readr = new StreamReader(frCount, System.Text.Encoding.GetEncoding(1252));

                            //File reading variables
                            StringBuilder charRead = new System.Text.StringBuilder(3500);
                            // Reads are made in CHUNK_SIZE pieces, and a record can straddle two
                            // chunks, so unused text stays in charRead until its terminator
                            // arrives.
                            char[] bRead = new char[CHUNK_SIZE];
                            string sRead = "";
                            int iRecordCount = 1;

                            //File reading variables
                            int charCnt = 0;
                            int iLocFin = 0;


                            frmStatusController oStatus = new frmStatusController();
                            oStatus.Window.Center();
                            oStatus.ShowWindow(this);
                            oStatus.SetStatus("Starting data processing");
                            oHelper.DoEvents();
                            // The outer loop pulls chunks, and the inner loop handles every
                            // complete record now in the buffer. Text after the final 0x1D in the
                            // file is never processed.
                            while (readr.Peek() > -1)
                            {
                                charCnt = readr.Read(bRead, 0, CHUNK_SIZE);
                                charRead.Append(bRead, 0, charCnt);
                                iLocFin = charRead.ToString().IndexOf((char)0x1D);

                                while (iLocFin > -1)
                                {
                                    // The cut includes the 0x1D terminator itself, at index
                                    // iLocFin.
                                    sRead = charRead.ToString().Substring(0, iLocFin + 1);
                                    // Each "\r\n" becomes exactly two spaces, so the length is
                                    // unchanged. Remove(0, sRead.Length) below depends on that to
                                    // drop exactly the characters just consumed.
                                    sRead = sRead.Replace("\r\n", "  ");
                                    sRead = sRead.TrimEnd('\x00', ' ', '\r', '\n');

                                    // append is false, so each record replaces the previous one in
                                    // the single-record file.
                                    StreamWriter oWriter = new StreamWriter(tMarcXML, false, System.Text.Encoding.GetEncoding(1252));
                                    oWriter.Write(sRead);
                                    oWriter.Close();

                                    // Progress is shown in a separate status window here; the koha
                                    // branch uses the editor's label instead.
                                    oStatus.SetStatus("Processing Record #: " + iRecordCount);
                                    oHelper.DoEvents();

                                    // If conversion fails (non-zero iStatus), the record is
                                    // skipped without a message but is still counted.
                                    meng.ReadMARCXML(ref tMarcXML, ref marcxmlSt, true, out iStatus);

                                    if (iStatus == 0)   //we're good!
                                    {

                                        StreamReader reader2 = new StreamReader(marcxmlSt, Encoding.UTF8, false);
                                        string marcxml = reader2.ReadToEnd();
                                        reader2.Close();
                                        // MARCXML that contains the text "ALMA_BIB_NUMBER" goes to
                                        // the holdings path; anything else is treated as a
                                        // bibliographic record.
                                        if (marcxml.IndexOf("ALMA_BIB_NUMBER") == -1)
                                        {      //It is a Bib Record, Search for id and pass it to correct function

                                            // An empty or whitespace-only id means no existing
                                            // record matched, so a new one is created; otherwise
                                            // the match is updated.
                                            string recordmms = alma_connection.GetRecordId(marcxml, main_field_test, subfield_test);

                                            if (String.IsNullOrEmpty(recordmms.Trim()))
                                            {
                                                //no match, create record.
                                                if (alma_connection.CreateRecord(marcxml) == false)
                                                {
                                                    // A failed create only shows a message, and
                                                    // processing moves on to the next record.
                                                    oHelper.MessageBox(this, "Failed Upload: \n" + alma_connection.Error_Message, "", false, false);
                                                }
                                                else
                                                {
                                                    // Each successful response is appended on its own
                                                    // line and later copied to the clipboard.
                                                    mmsIdResponseContents += alma_connection.Alma_Response + "\n";
                                                }

                                            }
                                            else
                                            {
                                                //match

                                                if (alma_connection.UpdateRecord(marcxml, recordmms, bHoldingsFileOnly) == false)
                                                {
                                                    oHelper.MessageBox(this, "False: \n" + alma_connection.Error_Message, "", false, false);
                                                }
                                                else
                                                {
                                                    mmsIdResponseContents += alma_connection.Alma_Response + "\n";
                                                }
                                            }

                                        }
                                        else
                                        {

                                            // Unlike bibliographic failures, a failed holdings
                                            // update ends the whole run at once.
                                            if (alma_connection.UpdateHoldingsRecord(marcxml) == false)
                                            {
                                                oHelper.MessageBox(this, "False: \n" + alma_connection.Error_Message, "", false, false);
                                                return;
                                            }
                                            else
                                            {
                                                mmsIdResponseContents += alma_connection.Alma_Response + "\n";
                                            }

                                        }
                                    }

                                    // The consumed record is removed and the buffer is searched
                                    // again, because one chunk can hold several terminators.
                                    charRead.Remove(0, sRead.Length);
                                    iLocFin = charRead.ToString().IndexOf((char)0x1D);
                                    // The counter starts at 1 and rises once per record, so the
                                    // total is iRecordCount - 1. For three records it ends at 4
                                    // and reports 3.
                                    iRecordCount++;
                                }
                            }

                            readr.Close();
                            frCount.Close();
                            oStatus.Close();
                            oHelper.DeleteFile(tempStorageOut, true);
                            oHelper.DeleteFile(marcxmlSt, true);
                            oHelper.DeleteFile(sTempFile, true);
                            oHelper.DeleteFile(tMarcXML, true);

                            oHelper.MessageBox(this, "Records Processed: " + (iRecordCount - 1), "", false, false);

                            // Put the mmsId responses in the clipboard, for pasting somewhere, just in case.
                            try
                            {
                                // Putting the collected responses on the clipboard is best-effort;
                                // any exception is ignored.
                                oHelper.SetClipboardText(mmsIdResponseContents);
                            }
                            catch { }

                        }
                        else
                        {
                            // Reached when ReadMnemonic returned a positive value but set a
                            // non-zero status. Only the two temp files that exist at this point
                            // are removed.
                            oHelper.MessageBox(this, "While processing this data to MARCXML, some of the data reported as invalid.  Validate these records and try again.", "", false, false);
                            try
                            {
                                if (File.Exists(sTempFile))
                                { File.Delete(sTempFile); }
                                if (File.Exists(tempStorageOut))
                                { File.Delete(tempStorageOut); }
                            }
                            catch { }
                            return;
                        }

                    }
                    else
                    {
                        // Reached when ReadMnemonic itself returned zero or less; the cleanup is
                        // the same as above.
                        oHelper.MessageBox(this, "While processing this data to MARCXML, some of the data reported as invalid.  Validate these records and try again.", "", false, false);
                        try
                        {
                            if (File.Exists(sTempFile))
                            { File.Delete(sTempFile); }
                            if (File.Exists(tempStorageOut))
                            { File.Delete(tempStorageOut); }
                        }
                        catch { }
                    }
                    #endregion
                    break;

                // Matching uses the stored control field/subfield pair, which is 999$d unless the
                // user entered another pair.
                case "koha":
                    #region Koha Processing
                    //The control field will be 999$d

                    //In this option, we need the records to go through the validator.  If they have one, we need to compile them as MARCXML,
                    //Get the record number and iterate through, updating - records and items.

                    // Read the MarcEditor's contents and store it in a temp file.
                    string sTempFile2 = oHelper.GenerateTempFile();
                    // As in the other branches, a temp-file snapshot of the editor text is what
                    // gets compiled.
                    SaveFile(sTempFile2, false, false);

                    // Generate another temp file which will store the MarcEditor contents as MARC XML, after being passed to MarcEngine.
                    string tempStorageOut2 = oHelper.GenerateTempFile();

                    // Get a new MarcEngine.
                    mengine60.mengine60 meng2 = oHelper.CreateMARCEngine();

                    // Read the MarcEditor content file in as MARC buffer and store it in the second temp file.
                    int iStatusOut2 = 0;
                    // The same two-level check applies: a positive return and a zero status are
                    // both required before connecting.
                    if (meng2.ReadMnemonic(ref sTempFile2, ref tempStorageOut2, out iStatusOut2) > 0)
                    {
                        if (iStatusOut2 == 0)
                        { //everything worked!
                            string DB_Username = "";
                            string DB_Password = "";
                            string ILS_Host = "";
                            string Ignore_SSL_Error = "-1";

                            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_hostname", "", ref ILS_Host);
                            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_username", "", ref DB_Username);
                            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_password", "", ref DB_Password);
                            // Settings are read from the integration config with the same keys and
                            // defaults as the alma branch.
                            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations", "ils_ignore_ssl", "-1", ref Ignore_SSL_Error);


                            //Decrypt the password
                            DB_Password = oHelper.Decrypt(DB_Password, clsGlobal.Encryption_Key);
                            // The question is asked once for the whole batch, and the answer is
                            // passed to every update of a matched record.
                            bool bOverlayItems = oHelper.MessageBox(this, "Should any item data be updated if present within the records?", "MarcEdit ILS Integration: Update Items?", true, true);

                            koha_api.Bib_Actions oKohaAction = new koha_api.Bib_Actions();
                            oKohaAction.Host = ILS_Host;
                            if (Ignore_SSL_Error == "1")
                                oKohaAction.Ignore_SSL_Errors = true;
                            else
                                oKohaAction.Ignore_SSL_Errors = false;
                            // Authorisation uses the username and the decrypted password, and a
                            // failure ends the command before any record is read.
                            if (oKohaAction.Authorize(DB_Username, DB_Password) == false)
                            {
                                oHelper.MessageBox(this, "Unable to authorize the username/password pair.\nError Message: " + oKohaAction.Error_Message, "MarcEdit ILS Integration Error", false, false);
                                return;
                            }

                            // ofile1 holds the current raw record, and ofile2 receives its
                            // MARCXML.
                            string ofile1 = oHelper.GenerateTempFile();
                            string ofile2 = oHelper.GenerateTempFile();
                            Stream frCount = new FileStream(tempStorageOut2, FileMode.Open, FileAccess.Read);
                            // The same single-byte code page keeps the 0x1D offsets aligned with
                            // the bytes written back out below.
                            StreamReader readr = new StreamReader(frCount, Encoding.GetEncoding(1252));

                            //File reading variables
                            StringBuilder charRead = new StringBuilder(4000);
                            char[] bRead = new char[CHUNK_SIZE];
                            string sRead = "";
                            int iRecordCount = 1;

                            //File reading variables
                            int charCnt = 0;
                            int iLocFin = 0;

                            lbStatus.StringValue = "Starting data processing";
                            oHelper.DoEvents();

                            // Chunked reading works the same way as in the alma branch: partial
                            // records wait in charRead until their 0x1D terminator is read.
                            while (readr.Peek() > -1)
                            {
                                charCnt = readr.Read(bRead, 0, CHUNK_SIZE);
                                charRead.Append(bRead, 0, charCnt);
                                iLocFin = charRead.ToString().IndexOf((char)0x1D);

                                while (iLocFin > -1)
                                {
                                    sRead = charRead.ToString().Substring(0, iLocFin + 1);
                                    // The replacement keeps the record length unchanged, so the
                                    // Remove below drops exactly the consumed text.
                                    sRead = sRead.Replace("\r\n", "  ");
                                    sRead = sRead.TrimEnd('\x00', ' ', '\r', '\n');

                                    StreamWriter oWriter = new StreamWriter(ofile1, false, Encoding.GetEncoding(1252));
                                    oWriter.Write(sRead);
                                    oWriter.Close();

                                    // The editor's own status label shows progress, and DoEvents
                                    // lets it repaint between records.
                                    lbStatus.StringValue = "Processing Record #: " + iRecordCount;
                                    oHelper.DoEvents();

                                    // Records that fail conversion are skipped but are still
                                    // counted in the total.
                                    meng2.ReadMARCXML(ref ofile1, ref ofile2, true, out iStatusOut2);
                                    if (iStatusOut2 == 0)   //we're good!
                                    {
                                        StreamReader oReader2 = new StreamReader(ofile2, Encoding.UTF8);
                                        string temp2 = oReader2.ReadToEnd();
                                        oReader2.Close();

                                        // A blank id sends the record to CreateRecord; a non-blank
                                        // id sends it to UpdateRecord along with the item-overlay
                                        // choice.
                                        string sRecordID = oKohaAction.GetRecordId(temp2, main_field_test, subfield_test);
                                        if (String.IsNullOrEmpty(sRecordID.Trim()))
                                        {
                                            //no match, create record.
                                            oKohaAction.CreateRecord(temp2);
                                        }
                                        else
                                        {
                                            //match
                                            oKohaAction.UpdateRecord(temp2, sRecordID, bOverlayItems);
                                        }
                                    }

                                    // The consumed record is dropped, and the buffer is searched
                                    // again for the next terminator.
                                    charRead.Remove(0, sRead.Length);
                                    iLocFin = charRead.ToString().IndexOf((char)0x1D);
                                    iRecordCount++;
                                }
                            }

                            readr.Close();

                            // Each temp file is deleted in its own try block, so one failed delete
                            // does not stop the others.
                            try
                            {
                                if (File.Exists(tempStorageOut2))
                                {
                                    File.Delete(tempStorageOut2);
                                }
                            }
                            catch { }

                            try
                            {
                                if (File.Exists(ofile2))
                                {
                                    File.Delete(ofile2);
                                }
                            }
                            catch { }

                            try
                            {
                                if (File.Exists(sTempFile2))
                                {
                                    File.Delete(sTempFile2);
                                }
                            }
                            catch { }

                            try
                            {
                                if (File.Exists(ofile1))
                                { File.Delete(ofile1); }
                            }
                            catch { }

                            // The total is iRecordCount - 1 because the counter starts at 1. It
                            // includes records that were skipped after a failed conversion.
                            this.lbStatus.StringValue = "Records Processed: " +(iRecordCount - 1);
                            oHelper.MessageBox(this, "Records Processed: " + (iRecordCount - 1), "MarcEdit ILS Integration: Process Complete", false, false);
                        }
                        else
                        {
                            // The conversion reported an error status, so nothing is sent to the
                            // server and the snapshot files are removed.
                            oHelper.MessageBox(this, "An error occurred while preprocessing this data to MARCXML.  Validate these records and try again.", "File Processing Error", false, false);
                            try
                            {
                                if (File.Exists(sTempFile2))
                                {
                                    File.Delete(sTempFile2);
                                }
                            }
                            catch { }

                            try
                            {
                                if (File.Exists(tempStorageOut2))
                                {
                                    File.Delete(tempStorageOut2);
                                }
                            }
                            catch { }
                            return;
                        }

                    }
                    else
                    {
                        // ReadMnemonic returned zero or less; the message and cleanup are the same
                        // as for a bad status.
                        oHelper.MessageBox(this, "An error occurred while preprocessing this data to MARCXML.  Validate these records and try again.", "File Processing Error", false, false);
                        try
                        {
                            if (File.Exists(sTempFile2))
                            {
                                File.Delete(sTempFile2);
                            }   
                        }
                        catch { }

                        try
                        {
                            if (File.Exists(tempStorageOut2))
                            {
                                File.Delete(tempStorageOut2);
                            }
                        }
                        catch { }
                    }
                    #endregion
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Opens a search window chosen by the configured system name; a name with no case opens
        /// nothing.
        /// </summary>
        private void MnuILSSearch_Activated(object sender, EventArgs e)
        {
            helpers appHelp = new helpers();
            string bSearchILS = "";
            string ILS_Type = "";

            cxmlini.GetSettings(appHelp.IntegrationConfigPath(), "integrations", "ils_name", "", ref ILS_Type);

            switch (ILS_Type.ToLower())
            {
                case "local":
                    //Search local server.  We need to look for an API, a hostname
                    //and get SRU live.  
                    frmSearchILSGenericController oLocalSearch = new frmSearchILSGenericController() { SearchObject = null };
                    string HostName = "";

                    cxmlini.GetSettings(appHelp.IntegrationConfigPath(), "integrations", "ils_hostname", "", ref HostName);
                    oLocalSearch.HostName = HostName;
                    oLocalSearch.TypeOfObject = "local";
                    oLocalSearch.pCaller = this;
                    oLocalSearch.Window.Center();
                    oLocalSearch.ShowWindow(this);
                    break;
                case "koha":
                    // "e" is the fallback meaning no stored id. A stored value that is not a
                    // number will make Convert.ToInt32 throw a FormatException below.
                    cxmlini.GetSettings(appHelp.IntegrationConfigPath(), "integrations", "ils_z3950_id", "e", ref bSearchILS);
                    if (bSearchILS == "e")
                    {
                        appHelp.MessageBox(this, "Koha database not set", "ILS Integration Error", false, false);
                        return;
                    }

                    //Show Z3950 Form
                    frmZ3950Controller m_Koha_Search = new frmZ3950Controller();
                    // isILS and MarcEditor_Window link the search window back to this editor.
                    m_Koha_Search.isILS = true;
                    m_Koha_Search.MarcEditor_Window = this;
                    m_Koha_Search.Window.Center();
                    m_Koha_Search.ShowWindow(this);
                    // The profile id is loaded only after the window has been shown.
                    m_Koha_Search.LoadDefault(System.Convert.ToInt32(bSearchILS));
                    break;
                case "alma":

                    // Uses the same "e" fallback check as the koha case; only the message text
                    // differs.
                    cxmlini.GetSettings(appHelp.IntegrationConfigPath(), "integrations", "ils_z3950_id", "e", ref bSearchILS);
                    if (bSearchILS == "e")
                    {
                        appHelp.MessageBox(this, "Alma database not set", "ILS Integration Error", false, false);
                        return;
                    }

                    //Show Z3950 Form
                    frmZ3950Controller m_Alma_Search = new frmZ3950Controller();
                    // Besides the numeric id passed to LoadDefault, the alma window also gets the
                    // raw id string and IsAlma set to true.
                    m_Alma_Search.ils_profile = bSearchILS;
                    m_Alma_Search.isILS = true;
                    m_Alma_Search.IsAlma = true;
                    m_Alma_Search.MarcEditor_Window = this;
                    m_Alma_Search.Window.Center();
                    m_Alma_Search.ShowWindow(this);
                    m_Alma_Search.LoadDefault(System.Convert.ToInt32(bSearchILS));
                    break;
            }
        }
        #endregion

        #region MARCEditor Edit Functions
        /// <summary>
        /// Maps a menu keyword to a fixed-element layout, then either inserts a new 006/008 field
        /// (bEdit false) or edits the field on the caret's line. Unknown keywords fall back to
        /// Book.
        /// </summary>
        private void EditControlField(string type, bool bEdit = false)
        {
            helpers appHelper = new helpers();
            frmFixedElementsController.ActionItems element;

            switch (type.ToLower())
            {
                case "book":
                    element = frmFixedElementsController.ActionItems.Book;
                    break;
                case "sr":
                    element = frmFixedElementsController.ActionItems.Sound;
                    break;
                case "vm":
                    element = frmFixedElementsController.ActionItems.Visual;
                    break;
                case "score":
                    element = frmFixedElementsController.ActionItems.Score;
                    break;
                case "cr":
                    element = frmFixedElementsController.ActionItems.Serial;
                    break;
                case "er":
                    element = frmFixedElementsController.ActionItems.ER;
                    break;
                case "cartor":
                    element = frmFixedElementsController.ActionItems.Map;
                    break;
                case "mm":
                    element = frmFixedElementsController.ActionItems.Mixed;
                    break;
                case "edit":
                    element = frmFixedElementsController.ActionItems.Edit;
                    break;
                default:
                    element = frmFixedElementsController.ActionItems.Book;
                    break;
            }

            try
            {

                // In insert mode, the user supplies the tag. The only check is IsNumeric, and
                // anything else ends with a message.
                if (bEdit == false)
                {
                    // initialize the form
                    frmFixedElementsController m_Edit = new frmFixedElementsController();
                    m_Edit.MarcEditor_Window = this;

                    string sFieldNumber = appHelper.InputBox(Window, "Input 006 or 008", "Enter the field number you wish to insert (i.e. 008)", "");
                    if (appHelper.IsNumeric(sFieldNumber))
                    {
                        m_Edit.gfield = sFieldNumber;
                    }
                    else
                    {
                        appHelper.MessageBox(this, "The insert field must be an 006 or 008 field.  Entered field label is invalid.", "User input error", false, false);
                        return;
                    }

                    m_Edit.Window.Center();
                    m_Edit.ShowWindow(this);
                    // The new field starts empty and is laid out with the element chosen from the
                    // menu keyword.
                    m_Edit.LoadData("", element, "");

                }
                else // edit it
                {

                    // initialize the form
                    frmFixedElementsController m_Edit = new frmFixedElementsController();
                    m_Edit.MarcEditor_Window = this;

                    string CurrentLine = "";
                    string CurrentLDR = "";

                    // Fetches the whole line under the caret and the leader text found by
                    // searching upward from it.
                    GetTextFromEditor(ref CurrentLine, ref CurrentLDR, rEdit);

                    string sFieldTag = "";
                    if (string.IsNullOrEmpty(CurrentLine))
                    {
                        sFieldTag = "";
                    }
                    else
                    {
                        // Characters 1 to 3 of a mnemonic line are its tag; "=008  ..." gives
                        // "008". A line shorter than four characters throws, and the catch below
                        // shows that message.
                        sFieldTag = CurrentLine.Substring(1, 3);
                    }

                    if (appHelper.IsNumeric(sFieldTag))
                    {

                        m_Edit.gfield = sFieldTag;
                        m_Edit.Window.Center();
                        m_Edit.ShowWindow(this);

                        // Edit mode always uses ActionItems.Edit and passes the leader, whatever
                        // element the keyword mapped to.
                        m_Edit.LoadData(CurrentLine, frmFixedElementsController.ActionItems.Edit, CurrentLDR);
                    }
                    else
                    {
                        appHelper.MessageBox(this, "Field doesn't appear to be an 006/008 field.", "Fixed Field Edit Error", false, false);
                    }

                }
            }
            catch (Exception ex)
            {
                appHelper.MessageBox(this, ex.Message, "Error", false, false);
            }
        }

        /// <summary>
        /// Paints the text view's background. When the selection is empty (a bare caret), it also
        /// fills the layout manager's rectangle for the caret range in a near-white grey. It draws
        /// into whatever graphics context is current and returns without drawing if there is none.
        /// </summary>
        internal void HighlightCurrentLine(NSTextView txtEdit)
        {
            helpers oHelper = new helpers();
            var i = txtEdit.SelectedRanges;
            var sText = (NSString)txtEdit.Value;
            string sTextOut = sText.ToString();
            var sRangeR = new NSRange();
            NSRange oSelection = new NSRange();
            NSRange oLine;
            NSString oLineStr;
            if (i.Count > 0)
            {
                oSelection = i.GetItem<NSValue>(0).RangeValue;
                if (oSelection.Length == 0)
                {
                    // The line containing the caret is found from the selection's end point.
                    sRangeR = sText.LineRangeForRange(new NSRange(oSelection.Location + oSelection.Length, 0));

                    var aa = ((string)sText).Substring((int)sRangeR.Location, (int)sRangeR.Length);
                    oLine = new NSRange(oSelection.Location, oSelection.Length);

                    var lm = txtEdit.LayoutManager;
                    var textContainer = txtEdit.TextContainer;
                    // With no text storage there is no layout to measure, so nothing is drawn.
                    if (txtEdit.TextStorage == null)
                    {
                        return;
                    }

                    var r = lm.BoundingRectForGlyphRange(oLine, textContainer);

                    var context = NSGraphicsContext.CurrentContext?.CGContext;
                    if (context == null)
                    {
                        return;
                    }

                    // The whole frame is repainted first so an earlier highlight is erased before
                    // the new one is filled.
                    context.SetFillColor(txtEdit.BackgroundColor.CGColor);
                    context.FillRect(new CGRect(((AppKit.NSView)txtEdit).Frame.Location, ((AppKit.NSView)txtEdit).Frame.Size));
                    context.SetFillColor(new CGColor((System.nfloat)0.96, (System.nfloat)0.96, (System.nfloat)0.97, (System.nfloat)1));
                    context.FillRect(r);

                }
                else
                {
                    // A non-empty selection gets only the plain background, with no line
                    // highlight.
                    var context = NSGraphicsContext.CurrentContext?.CGContext;
                    if (context == null)
                    {
                        return;
                    }
                    context.SetFillColor(txtEdit.BackgroundColor.CGColor);
                    context.FillRect(new CGRect(((AppKit.NSView)txtEdit).Frame.Location, ((AppKit.NSView)txtEdit).Frame.Size));
                }

            }
            else
            {
                // With no selection at all, the view is also reset to its plain background.
                var context = NSGraphicsContext.CurrentContext?.CGContext;
                if (context == null)
                {
                    return;
                }
                context.SetFillColor(txtEdit.BackgroundColor.CGColor);
                context.FillRect(new CGRect(((AppKit.NSView)txtEdit).Frame.Location, ((AppKit.NSView)txtEdit).Frame.Size));
            }
        }

        /// <summary>
        /// Returns through its ref parameters either the selected text (bJustSelected with a
        /// non-empty selection) or the full line at the selection's end. It also returns the leader
        /// found by walking upward line by line. Both outputs are reset first, so "" means nothing
        /// was found.
        /// </summary>
        private void GetTextFromEditor(ref string sLine, ref string sLDR, NSTextView txtEdit, bool bJustSelected = false)
        {

            sLine = "";
            sLDR = "";
            helpers oHelper = new helpers();
            string sTextOut = "";
            var i = txtEdit.SelectedRanges;
            var sText = (NSString)txtEdit.Value;
            sTextOut = sText.ToString();
            var sRangeR = new NSRange();

            if (i.Count > 0)
            {
                NSRange oSelection = i.GetItem<NSValue>(0).RangeValue;

                // When bJustSelected is true but the selection is empty, sLine stays "".
                if (bJustSelected == true && oSelection.Length > 0)
                {
                    string sTag = ((string)sText).Substring((int)oSelection.Location, (int)oSelection.Length);

                    sLine = sTag;
                }
                else if (bJustSelected == false)
                {
                    // LineRangeForRange with a zero-length range at the selection end gives the
                    // whole line, including its line ending.
                    sRangeR = sText.LineRangeForRange(new NSRange(oSelection.Location + oSelection.Length, 0));

                    string sTag = ((string)sText).Substring((int)sRangeR.Location, (int)sRangeR.Length);
                    sLine = sTag;
                }


                NSRange oTRange = sRangeR;
                // The walk steps back one line at a time from the line above the current one, and
                // stops at the first line starting "=LDR" or "=000".
                while (oTRange.Location - 1 > 0)
                {
                    oTRange = sText.LineRangeForRange(new NSRange(oTRange.Location - 1, 0));
                    string sTestLine = ((string)sText).Substring((int)oTRange.Location, (int)sRangeR.Length);
                    if (sTestLine.StartsWith("=LDR") || sTestLine.StartsWith("=000"))
                    {
                        // Substring(6) skips the "=LDR" or "=000" tag and the two characters after
                        // it, leaving only the leader value.
                        sLDR = sTestLine.Substring(6);
                        break;
                    }
                }
            }
        }

        //edit 006
        private void MnuEdit006Edit_Activated(object sender, EventArgs e)
        {
            // This is the only handler that edits an existing field; the others insert a new one
            // with a preset layout.
            EditControlField("edit", true);
        }

        private void MnuEdit006SR_Activated(object sender, EventArgs e)
        {
            EditControlField("sr");
        }

        private void MnuEdit006VM_Activated(object sender, EventArgs e)
        {
            EditControlField("vm");
        }

        private void MnuEdit006MM_Activated(object sender, EventArgs e)
        {
            EditControlField("mm");
        }

        private void MnuEdit006Score_Activated(object sender, EventArgs e)
        {
            EditControlField("score");
        }

        private void MnuEdit006ER_Activated(object sender, EventArgs e)
        {
            EditControlField("er");
        }

        private void MnuEdit006CartoR_Activated(object sender, EventArgs e)
        {
            EditControlField("cartor");
        }

        private void MnuEdit006CR_Activated(object sender, EventArgs e)
        {
            EditControlField("cr");
        }

        private void MnuEdit006Book_Activated(object sender, EventArgs e)
        {
            EditControlField("book");
        }
        #endregion

        #region MarcEditor Tools
        //normalize microlif
        private void MnuToolsNormalizeMicrolif_Activated(object sender, EventArgs e)
        {
            // The next three tools share one pattern: snapshot to a temp file, transform it, and
            // register undo only if a backup was produced.
            helpers helper = new helpers();
            string ofile;

            ofile = helper.GenerateTempFile();

            SaveFile(ofile, false, false);

            var ME = helper.CreateMEditObject();

            // The helper must read and write in the editor's encoding, so it is set before the
            // call.
            ME.FileEncoding = pEncoding;

            String BackUp;

            // ofile is passed by ref, so the helper may replace the path it refers to.
            BackUp = ME.NormalizeMicrolif(ref ofile);

            if (BackUp.Trim().Length > 0)
            {
                // An empty backup string skips registering undo; the count passed is 1.
                helper.SetSpecialUndo(this, 1, BackUp, ofile);
            }

            helper.MessageBox(this, "Data File has been Normalized.", "Fix Mnemonic Structure", false, false);
        }

        //remove empty fields
        private void MnuToolsRemoveEmptyFields_Subfields_Activated(object sender, EventArgs e)
        {
            helpers helper = new helpers();
            string ofile;

            ofile = helper.GenerateTempFile();

            SaveFile(ofile, false, false);


            var ME = helper.CreateMEditObject();

            ME.FileEncoding = pEncoding;
            String BackUp = "";
            int iItems = 0;


            // iItems is the number of empty fields and subfields removed.
            BackUp = ME.RemoveEmptyField_Subfield(ref ofile, out iItems);

            // Undo is registered only when something was removed and a backup exists. The message
            // reports the count even when it is zero.
            if (iItems > 0 && BackUp.Trim().Length > 0)
            {
                helper.SetSpecialUndo(this, iItems, BackUp, ofile);
            }

            helper.MessageBox(this, "Process identified " + iItems + " removals.", "Fix Mnemonic Structure", false, false);
        }

        //normalize LC
        private void MnuToolsNormalizeLC_Activated(object sender, EventArgs e)
        {
            helpers helper = new helpers();
            string ofile;

            ofile = helper.GenerateTempFile();

            SaveFile(ofile, false, false);


            var ME = helper.CreateMEditObject();

            ME.FileEncoding = pEncoding;

            String BackUp;

            // Same flow as the Microlif tool, with a different transform.
            BackUp = ME.NormalizeLC(ref ofile);

            if (BackUp.Trim().Length > 0)
            {
                helper.SetSpecialUndo(this, 1, BackUp, ofile);
            }

            helper.MessageBox(this, "Data File has been Normalized.", "Fix Mnemonic Structure", false, false);
        }

        //Validate Headings
        private void MnuReportsValidateHeadings_Activated(object sender, EventArgs e)
        {
            var frm = new frmValidateHeadingsController();
            // The window is loaded before LoadForm(this) receives this editor.
            frm.LoadWindow();
            frm.LoadForm(this);
            frm.Window.Center();
            frm.ShowWindow(this);
        }

        //save to MARC
        private void MnuFileCompileToMARC8_Activated(object sender, EventArgs e)
        {
            // The two compile handlers differ only in the value they pass to CompileFile.
            CompileFile(2);
        }

        private void MnuFileCompileToUTF8_Activated(object sender, EventArgs e)
        {
            CompileFile(3);
        }

        //tools Build a new field
        private void MnuToolsBuildNewField_Activated(object sender, EventArgs e)
        {
            var frm = new frmBuildNewFieldController();
            // The build window gets this editor through MarcEditor_Window.
            frm.MarcEditor_Window = this;
            frm.Window.Center();
            frm.ShowWindow(this);
        }

        //edit mark records
        private void MnuEditShortcutsMarkRecords_Activated(object sender, EventArgs e)
        {
            MarkRecords();
        }

        /// <summary>
        /// Rewrites the editor text so that each "=LDR" line is preceded by a "# Record Number: N"
        /// comment line and a blank line, numbered from 1. For two records the output holds "#
        /// Record Number: 1" and "# Record Number: 2".
        /// </summary>
        private void MarkRecords()
        {
            helpers fHelp = new helpers();

            string ofile = fHelp.GenerateTempFile();
            string t_temp = fHelp.GenerateTempFile();

            // This call uses the one-argument SaveFile overload, unlike the tools above.
            SaveFile(ofile);

            // Reading and writing both use EditorEncoding so that characters pass through
            // unchanged.
            StreamReader oRead = new StreamReader(ofile, EditorEncoding, false);
            StreamWriter oWrite = new StreamWriter(t_temp, false, EditorEncoding);

            int iRecCount = 0;
            string sPrevRecord = "";
            string sText = "";

            bool bIsModified = false;

            while (oRead.Peek() > -1)
            {
                sText = oRead.ReadLine();

                // Non-blank lines are collected into sPrevRecord, and a blank line flushes them as
                // one block.
                if (sText.Trim().Length > 0)
                {
                    if (sText.StartsWith("=LDR"))
                    {
                        iRecCount++;

                        sText = "# Record Number: " + iRecCount + Environment.NewLine + Environment.NewLine + sText;
                        // The flag records that at least one leader line was seen, and undo is
                        // registered only then.
                        bIsModified = true;
                    }

                    sPrevRecord = sPrevRecord + sText + Environment.NewLine;
                }
                else
                {
                    if (sText.Trim().Length == 0 || oRead.Peek() == -1)
                    {
                        // WriteLine adds a line ending after the collected text, which already
                        // ends in one, so blocks stay separated by a blank line. A run of blank
                        // lines writes extra empty lines.
                        oWrite.WriteLine(sPrevRecord);
                        sPrevRecord = "";
                    }
                }
            }

            // Text after the last blank line is flushed here, so a final record is not lost.
            if (sPrevRecord.Length > 0)
            {
                oWrite.WriteLine(sPrevRecord);
            }

            // Both streams are closed before the snapshot is deleted and the rewritten file is
            // handed to undo.
            oRead.Close();
            oWrite.Close();

            try
            {
                File.Delete(ofile);
            }
            catch { } //file may or may not exist.  Might not need to worry about it.


            if (bIsModified)
            {
                fHelp.SetSpecialUndo(this, 1, ofile, t_temp);
            }

            // The message appears even when no leader lines were found.
            fHelp.MessageBox(this, "Records have been marked.  Marked data has been created as comments and will not be present when compiling records back to MARC.", "Mark Records", false, false);
        }
        #endregion

        #region MarcEditor Tools

        //Generate Control Number
        private void MnuToolsGenerateControlNumbers_Activated(object sender, EventArgs e)
        {
            // The generator window gets this editor through MarcEditor_Window.
            var frm = new frmGenerateControlNumberController();
            frm.MarcEditor_Window = this;
            frm.Window.Center();
            frm.ShowWindow(this);
        }

        /// <summary>
        /// Clears the editor. If the text has unsaved changes (txt_change), it first asks the user
        /// to Save, Cancel or Close.
        /// </summary>
        private void MnuFileClose_Activated(object sender, EventArgs e)
        {
            helpers appHelper = new helpers();

            //close the file...
            if (txt_change == true)
            {
                var response = new NSAlert { AlertStyle = NSAlertStyle.Informational, MessageText = "There is unsaved content in the MarcEditor." };
                response.AddButton("Save");
                response.AddButton("Cancel");
                response.AddButton("Close");

                // RunSheetModal returns 1000 for the first button, so subtracting 1000 gives 0 for
                // Save, 1 for Cancel and 2 for Close.
                long i = response.RunSheetModal(this.Window);

                long iResult = i - 1000;

                // Any return outside 0 to 2 leaves everything as it was.
                if (iResult > 2 || iResult < 0)
                {
                    return;
                }

                switch (iResult)
                {
                    case 0: //save
                        // The save handler runs first, and the editor is cleared as soon as it
                        // returns.
                        MnuFileSave_Activated(this, new System.EventArgs());
                        EditForm.Value = "";
                        txt_change = false;
                        MaxPage = 0;
                        TotalRecords = 0;
                        Page_Table.Clear();
                        CreateNewLogSession();
                        break;
                    case 2: //close
                        EditForm.Value = "";
                        MaxPage = 0;
                        TotalRecords = 0;
                        Page_Table.Clear();
                        txt_change = false;
                        CreateNewLogSession();
                        break;
                    // Cancel (1) lands here and keeps the text, the paging state and the log.
                    default:
                        break;
                }
            }
            else
            {
                // With no unsaved changes, the same reset runs without asking.
                EditForm.Value = "";
                txt_change = false;
                MaxPage = 0;
                TotalRecords = 0;
                Page_Table.Clear();
                CreateNewLogSession();
            }
        }

        /// <summary>
        /// Starts a new editor log when logging is on. An existing log is closed first and deleted
        /// if it is still empty. Exceptions from any step are caught and ignored.
        /// </summary>
        private void CreateNewLogSession()
        {
            helpers appHelper = new helpers();
            try
            {
                if (bRunLogging)
                {
                    if (logfilehandler != null)
                    {
                        // The path is taken from the writer's underlying FileStream before
                        // closing, because it cannot be read afterwards.
                        string path = ((FileStream)logfilehandler.BaseStream).Name;
                        logfilehandler.Close();

                        // An empty log from the closed session is removed, so sessions where
                        // nothing was edited leave no file.
                        if (new FileInfo(path).Length == 0)
                        {
                            File.Delete(path);
                        }

                        string LogPath = "";
                        // The log folder comes from settings and falls back to the helper's
                        // default log path.
                        cxmlini.GetSettings(appHelper.XMLPath(), "settings", "logging_editor_path", appHelper.LogDataPath(), ref LogPath);
                        string sFile = appHelper.GenerateLogFile(LogPath);
                        // The new log is written in pEncoding and replaces logfilehandler for
                        // later logging.
                        logfilehandler = new StreamWriter(sFile, false, pEncoding);
                    }
                    else
                    {
                        // No log was open, so only a new one is created, in the same folder.
                        string LogPath = "";
                        cxmlini.GetSettings(appHelper.XMLPath(), "settings", "logging_editor_path", appHelper.LogDataPath(), ref LogPath);
                        string sFile = appHelper.GenerateLogFile(LogPath);
                        logfilehandler = new StreamWriter(sFile, false, pEncoding);
                    }
                }
            }
            catch { }
        }
        #endregion


        private void MnuToolsGenerateCallNumbers_Activated(object sender, EventArgs e)
        {
            // The classify window gets this editor through MarcEditor_Window.
            var frm = new frmOCLCClassifyController();
            frm.MarcEditor_Window = this;
            frm.Window.Center();
            frm.ShowWindow(this);
        }

        private void MnuToolsBuildLinks_Activated(object sender, EventArgs e)
        {
            // The links window gets this editor through MarcEditor_Window, like the other tool
            // windows above.
            var frm = new frmBuildLinksController();
            frm.MarcEditor_Window = this;
            frm.Window.Center();
            frm.ShowWindow(this);
        }       
    }
}
