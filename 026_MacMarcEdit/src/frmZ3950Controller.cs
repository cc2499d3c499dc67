/*
 * Runs the Z39.50 and SRU search window of a macOS Cocoa app. It loads one or more database
 * entries from an XML settings file into DB_Array, builds a prefix query (Z39.50) or an index=term
 * query (SRU) from the form, runs it against each database in turn, and lists the hits in a table.
 * DoQuery is the hub: for each query and each database it calls SingleSearch or SRUSingleSearch,
 * which fill _record and add table rows. It then applies the configured duplicate policy through
 * CheckForDuplicate and appends the surviving records to _recordlist, whose positions are meant to
 * line up with table rows. The view, download and holdings handlers read the stored records by
 * selected row index, convert them with the mengine60 engine, and either append text to the
 * calling editor window or write files. Batch mode reads one query per line from a text file, logs
 * counts per query and database, and streams all results to a single output file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;

using System.IO;

using System.Xml.Serialization;

using Foundation;
using AppKit;
using CoreGraphics;

using Zoom.Net;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Register exposes the class to the Objective-C runtime under this name, so the nib can
	/// instantiate it as the window's controller.
	/// </summary>
	[Register("frmZ3950Controller")]
	public class frmZ3950Controller : AppKit.NSWindowController
	{
		/// <summary>
		/// File name of the database list; it is joined to ConfigPath() when services are read and
		/// to ShadowPath() when AwakeFromNib restores the default copy.
		/// </summary>
		private const string DATABASE_LIST = "mebatch_db.xml";
		/// <summary>
		/// When set, the record-fetch loop in SingleSearch stops before reading the next record.
		/// </summary>
		private bool _stop;
        private bool _paused;

		/// <summary>
		/// One configured search target, filled field by field from a service element by
		/// LoadDefault(int). Because this is a struct, every entry in DB_Array and every value
		/// returned by LoadDefault is an independent copy of _DB at that moment.
		/// </summary>
		internal struct Current_DB
		{
			/// <summary>
			/// Text of the service element's id attribute; DoQuery refuses to search while this is
			/// still null.
			/// </summary>
			public string id;
			public string Name;
			public string Host;
			/// <summary>
			/// Kept as text and converted to an int only when the Z39.50 connection is opened.
			/// </summary>
			public string Port;
			public string Database;
			public string Syntax;
			public string Username;
			public string Password;
			/// <summary>
			/// Either "z39.50" (the default when nothing is stored) or "sru", compared
			/// case-insensitively; it picks the search, view and download code path.
			/// </summary>
			public string Type;
			public bool Persistant;
			public bool Threaded;
			public bool Pause;
			public bool Show;
			public string Structure;
			public string ElementSet;
			/// <summary>
			/// Chooses the SRU index vocabulary: "bath", "srw", a ";"-separated list of label=index
			/// pairs, or anything else for the plain title/creator/subject/identifier names.
			/// LoadDefault(int) supplies "dublin core" when it is absent.
			/// </summary>
			public string Search_Structure;
			public string Timeout;
			/// <summary>
			/// Extra request parameters handed unchanged to the SRU client as addedHTMLParams.
			/// </summary>
			public string AddParams;
		}

		/// <summary>
		/// Duplicate policy read from the batch_download setting ("0", "1", "2"; any other value
		/// falls back to all). all keeps every record, preferred drops records that
		/// CheckForDuplicate flags, and complete routes flagged records through a replacement
		/// branch in DoQuery.
		/// </summary>
		private enum DOWNLOAD_TYPE
		{
			all = 0,
			preferred = 1,
			complete = 2,
		}

		/// <summary>
		/// Read from save_behavior: "1" means that for an existing file the user is asked whether
		/// to append or overwrite; any other value means the user is asked whether to overwrite.
		/// </summary>
		private enum SAVE_OPTIONS
		{
			overwrite = 0,
			appendoverwrite = 1,
		}

        /// <summary>
        /// The active database. LoadDefault(int) overwrites it while loading, and DoQuery reassigns
        /// it from DB_Array before each search, so after a multi-database search it holds the last
        /// entry searched.
        /// </summary>
        private Current_DB _DB;
        /// <summary>
        /// Databases that DoQuery searches, in the order the ids appear in the current_id setting.
        /// </summary>
        private List<Current_DB> DB_Array = new List<Current_DB>();

        /// <summary>
        /// Records from the latest single-database search. SingleSearch and SRUSingleSearch reset
        /// it to null first and leave it null when they stop before fetching.
        /// </summary>
        private List<string> _record = null;
        /// <summary>
        /// Every record kept across all queries and databases of one search, appended in table-row
        /// order; view and download read it by selected row index. DoQuery clears it only on a
        /// fresh search.
        /// </summary>
        private List<string> _recordlist = new List<string>();

		private bool _select_db;
		/// <summary>
		/// Next fetch offset after a Z39.50 search: set to 0 on a fresh search and to start plus
		/// the record limit after a fetch (start 0 with limit 20 gives 20).
		/// </summary>
		private int _jumpto = 1;
        /// <summary>
        /// Download target remembered for the lifetime of the window, so the save dialog only
        /// appears when no path is known yet.
        /// </summary>
        private string master_output_path = String.Empty;
        /// <summary>
        /// Set by DoQuery to UTF-8 when the Unicode box is ticked and to code page 1252 otherwise.
        /// </summary>
        private Encoding pResultsEncoding = System.Text.Encoding.GetEncoding(1252);

        /// <summary>
        /// Sum of server hit counts for fresh, non-batch Z39.50 searches across all databases;
        /// DoQuery reports it in the status line.
        /// </summary>
        private int pfound;
        private bool pbappend;
        private frmMarcEditorController pCaller;
        internal bool IsAlma;
        internal bool isILS;
        private sru.sru objSRU;
        /// <summary>
        /// p_overwrite and b_append2file hold cached answers: "1", "0", or null/empty when the
        /// question has not been asked yet. They live for the whole window, so each prompt in
        /// CmdDownloadRecords appears only once.
        /// </summary>
        private string p_overwrite;
        private string b_append2file;
        /// <summary>
        /// Created in AwakeFromNib; every handler that adds, deletes or counts table rows goes
        /// through it.
        /// </summary>
        private TableController tableController;
        public string ils_profile = "";
        private string batch_results_string = "";

        /// <summary>
        /// The editor that opened this window, or null when the window is standalone. When it is
        /// set, downloads append text to its EditForm; when it is null, downloads are written to
        /// files.
        /// </summary>
        public frmMarcEditorController MarcEditor_Window
        {
            get { return pCaller; }
            set { pCaller = value; }
        }

        /// <summary>
        /// Builds an ILS client from the integrations section of the integration config and
        /// authorizes it. On failure it shows the client's error message and returns null, which
        /// CmdDownloadHoldings checks.
        /// </summary>
        private alma_api.Bib_Actions ConfigureAlmaObject(string ils_prefix)
        {
            helpers m_help = new helpers();
            string username = "";
            string password = "";
            string hostname = "";
            string ignore_ssl = "-1";
            // The argument is replaced here, so the keys actually read are always ils_hostname,
            // ils_username, ils_password and ils_ignore_ssl.
            ils_prefix = "ils_";

            cxmlini.GetSettings(m_help.IntegrationConfigPath(), "integrations", ils_prefix + "hostname", "", ref hostname);
            cxmlini.GetSettings(m_help.IntegrationConfigPath(), "integrations", ils_prefix + "username", "", ref username);
            cxmlini.GetSettings(m_help.IntegrationConfigPath(), "integrations", ils_prefix + "password", "", ref password);
            cxmlini.GetSettings(m_help.IntegrationConfigPath(), "integrations", ils_prefix + "ignore_ssl", "-1", ref ignore_ssl);
            // The stored password is encrypted; it is decrypted with the global key before
            // Authorize uses it.
            password = m_help.Decrypt(password, clsGlobal.Encryption_Key);

            alma_api.Bib_Actions Alma_Object = new alma_api.Bib_Actions();
            Alma_Object.Host = hostname;
            // Only the exact text "1" turns certificate-error ignoring on; the default "-1" or any
            // other value leaves it off.
            if (ignore_ssl == "1")
            {
                Alma_Object.Ignore_SSL_Errors = true;
            }
            else
            {
                Alma_Object.Ignore_SSL_Errors = false;
            }

            // Authorization uses the host and the decrypted password. A false result aborts the
            // setup with a message.
            if (!Alma_Object.Authorize(Alma_Object.Host, password))
            {
                m_help.MessageBox(this, "Unable to authorize via provided username/password info.\nError Message: " + Alma_Object.Error_Message);
                return null;
            }
            return Alma_Object;
        }

        /// <summary>
        /// Constructor the Xamarin.Mac runtime uses to wrap an existing native instance.
        /// </summary>
        public frmZ3950Controller(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// Constructor used when the controller is unarchived from a nib.
		/// </summary>
		[Export("initWithCoder:")]
		public frmZ3950Controller(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Creates the controller and loads its window from the nib named frmZ3950.
		/// </summary>
		public frmZ3950Controller() : base("frmZ3950")
		{
		}

		/// <summary>
		/// Runs once the nib outlets are connected. The order matters: the first query type is
		/// selected, the saved databases are loaded, the table controller is created before any
		/// handler that uses it can fire, the handlers are wired, and then the preferences and the
		/// library dependency are checked.
		/// </summary>
		public override void AwakeFromNib()
		{
            helpers m_Help = new helpers();

			base.AwakeFromNib();
			list_query_type.SelectItem(0);

			try
			{
				// Loading can throw, for example when Convert.ToInt32 meets a non-numeric
				// current_id. The catch restores the database list from the shadow copy and tries
				// once more.
				LoadDefault("current_id", false);
			}
			catch
			{
                try
                {
                    // The first two branches copy the shadow file over the batch settings path and
                    // reload whenever that file exists, whether empty or not. The third test reads
                    // Length on a file that does not exist, which throws; the empty catch below
                    // absorbs that and any other recovery error.
                    if (File.Exists(m_Help.MEBatchPath()) && new FileInfo(m_Help.MEBatchPath()).Length == 0)
                    {
                        File.Copy(m_Help.ShadowPath() + DATABASE_LIST, m_Help.MEBatchPath(), true);
                        LoadDefault("current_id", false);
                    }
                    else if (File.Exists(m_Help.MEBatchPath()))
                    {
                        File.Copy(m_Help.ShadowPath() + DATABASE_LIST, m_Help.MEBatchPath(), true);
                        LoadDefault("current_id", false);
                    }
                    else if (new FileInfo(m_Help.MEBatchPath()).Length == 0)
                    {
                        File.Copy(m_Help.ShadowPath() + DATABASE_LIST, m_Help.MEBatchPath(), true);
                        LoadDefault("current_id", false);
                    }
                }
                catch
                {

                }
            }

            // Must be created before searches run, because SingleSearch and SRUSingleSearch add
            // rows through it.
            tableController = new TableController(tableResults);
            this.cmdBatchSave.Activated += CmdBatchSave_Activated;
            this.cmdOpenBatchFile.Activated += CmdOpenBatchFile_Activated;
			this.cmdDownloadRecords.Activated += CmdDownloadRecords_Activated;
			this.cmdSearch.Activated += CmdSearch_Activated;
			this.cmdViewRecords.Activated += CmdViewRecords_Activated;
			this.ckUnicode.Activated += CkUnicode_Activated;
            this.cmdClose.Activated += CmdClose_Activated;
            this.ckBatchSearch.Activated += CkBatchSearch_Activated;
            this.cmdDownloadHoldings.Activated += CmdDownloadHoldings_Activated;

            this.mnuZ3950Preferences.Activated += MnuZ3950Preferences_Activated;
			this.mnuSettingsEditCurrentDatabase.Activated += MnuSettingsEditCurrentDatabase_Activated;
			this.mnuSettingsModifyDatabase.Activated += MnuSettingsModifyDatabase_Activated;
			this.mnuSettingsSelectDatabase.Activated += MnuSettingsSelectDatabase_Activated;
            // Preferences are read before the dependency check, which may raise modal dialogs.
            LoadZ3950Defaults();
            CheckZ3950dependencies();

            m_Help.SizeLabels(this.Window, null);
		}

        private void CheckZ3950dependencies()
        {
            // The library probe runs only while the dependency_check setting is "yes"
            // (case-insensitive). That is also the default when the setting is absent.
            helpers mhelp = new helpers();
            string Setting = "";
            cxmlini.GetSettings(mhelp.ConfigPath(), "z3950", "dependency_check", "yes", ref Setting);

            if (Setting.ToLower() == "yes")
            {
                helpers.YAZ_STATUS i = mhelp.Check4Z3950();

                // Missing library: after the explanation the user is asked whether it was
                // installed another way. Yes saves "no" so the probe never runs again; No shows a
                // final message. Both paths only return, and the window stays open.
                if (i == helpers.YAZ_STATUS.missing)
                {
                    mhelp.MessageBox(this,
                        "Potential Z39.50 Dependency Error!!!!\n\n" +
                        "It appears that yaz has not been installed.  Z39.50 is only officially supported when installing via HomeBrew using the following commands: \n" +
                        "brew update \n" + 
                        "brew install yaz\n\n"
                        , "Z39.50 Dependency Error");

                    if (mhelp.MessageBox(this, "Have you installed Yaz via another method (manual compile or MacPorts)? \nIf yes, MarcEdit will disable this dependency check.  Please be aware however, the preference is for the library to be compiled as the universal (preferred) or 64-bit binary and must be able to be found as: libyaz.dylib", "Z39.50 Dependency Error", true, true))
                    {
                        //Disable the setting.
                        cxmlini.SaveSettings(mhelp.ConfigPath(), "z3950", "dependency_check", "no");
                        return;
                    }
                    else
                    {
                        mhelp.MessageBox(this, "You must install yaz -- preferably using homebrew, in order to use the Z39.50 functionality.  Existing.");
                        return;
                    }
                }
                else if (i == helpers.YAZ_STATUS.not_universal)
                {
                    mhelp.MessageBox(this,
                        "Potential Z39.50 Dependency Error!!!!\n\n" +
                        "It appears that yaz has been installed but not as a universal install.  Z39.50 is only officially supported when installing via HomeBrew as a universal image.  Reinstall yaz using the following commands: \n" +
                        "brew uninstall yaz \n" +
                        "brew update \n" +
                        "brew install yaz"

                        , "Z39.50 Dependency Error");
                }//end of if otherwise continue
            }
        }

		private frmZ3950Controller.DOWNLOAD_TYPE pDownloadOptions;
		private frmZ3950Controller.SAVE_OPTIONS pSaveOptions;
        private string pZ3950DedupControl = "";
        private string pZ3950GlobalSaveFile = "";
        private string pZ3950BatchLogFile = "";


		/// <summary>
		/// Copies batch-search preferences from the batch settings file into the p* fields. It runs
		/// at startup and again after the preferences window returns.
		/// </summary>
		private void LoadZ3950Defaults()
		{
			helpers m_help = new helpers();
			string Setting = string.Empty;

			cxmlini.BatchGetSettings(m_help.MEBatchPath(), "config", "batch_download", "0", ref Setting);
			// "0" and every unrecognized value share the default arm, so download type falls back
			// to all.
			switch (Setting)
			{
				case "0":
				default:
					this.pDownloadOptions = DOWNLOAD_TYPE.all;
					break;
				case "1":
					this.pDownloadOptions = DOWNLOAD_TYPE.preferred;
					break;
				case "2":
					this.pDownloadOptions = DOWNLOAD_TYPE.complete;
					break;
			}

			cxmlini.BatchGetSettings(m_help.MEBatchPath(), "config", "batch_control_fields", clsGlobal.Z3950_DEDUP_DEFAULT_CONTROL_FIELDS, ref Setting);
			// A blank or whitespace-only value falls back to the global default list of
			// deduplication fields.
			if (Setting.ToSafeString().Trim().Length == 0)
			{
				Setting = clsGlobal.Z3950_DEDUP_DEFAULT_CONTROL_FIELDS;
			}

			this.pZ3950DedupControl = Setting;

			cxmlini.BatchGetSettings(m_help.MEBatchPath(), "config", "save_behavior", "0", ref Setting);
			
			if (Setting == "1")
			{
				this.pSaveOptions = SAVE_OPTIONS.appendoverwrite;
			}
			else
			{
				this.pSaveOptions = SAVE_OPTIONS.overwrite; ;
			}

			// An empty value means there is no fixed save file, so the Z39.50 download path asks
			// with a save dialog instead.
			cxmlini.BatchGetSettings(m_help.MEBatchPath(), "config", "save", "", ref Setting);
			this.pZ3950GlobalSaveFile = Setting.ToSafeString(true);


			// The default log directory is built from the user's documents folder, adding a
			// separator when it is missing so the subfolder names are not glued onto the folder
			// name (".../Documents" becomes ".../Documents/" + logDir).
			string homeDir = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			string logDir = "marcedit" + Path.DirectorySeparatorChar.ToString() + "batch_logs" + Path.DirectorySeparatorChar.ToString();
			if (!homeDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				homeDir += Path.DirectorySeparatorChar.ToString();
			}
			string DefaultLogDir = homeDir + logDir;
			cxmlini.BatchGetSettings(m_help.MEBatchPath(), "config", "batch_log_save_path", DefaultLogDir, ref Setting);
			// DoQuery appends a dated file name directly to this value, so it is used as a
			// directory prefix that includes its trailing separator.
			this.pZ3950BatchLogFile = Setting;
		}

		void MnuZ3950Preferences_Activated(object sender, EventArgs e)
		{
			// Opens preferences on the z3950 tab, then re-reads the batch defaults once ShowWindow
			// returns.
			var pController = new frmPreferencesController();

			pController.Window.Center();
			pController.LoadWindow();
			pController.SetTab("z3950");
			pController.ShowWindow(this);

			LoadZ3950Defaults();

		}

        /// <summary>
        /// When true, the Zoom exception handlers in SingleSearch show neither a dialog nor a
        /// status message.
        /// </summary>
        private bool gsuppress = false;

        void CkBatchSearch_Activated(object sender, EventArgs e)
        {
            // Checking shows the batch file button. Outside ILS mode it also swaps the results
            // table for the batch text view and output-path controls. Unchecking restores the
            // table view whether or not ILS mode is set.
            if (ckBatchSearch.State == NSCellStateValue.On)
            {
                cmdOpenBatchFile.Hidden = false;
                if (isILS == false)
                {
                    cmdBatchSave.Hidden = false;
                    txtBatchSearchPath.Hidden = false;
                    txtBatchResults.Hidden = false;
					tableResults.Hidden = true;
					txtView.Hidden = false;
					tableView.Hidden = true;
                }
            }
            else
            {
                cmdOpenBatchFile.Hidden = true;
                cmdBatchSave.Hidden = true;
                txtBatchSearchPath.Hidden = true;
                txtBatchResults.Hidden = true;
				tableResults.Hidden = false;
				tableView.Hidden = false;
				txtView.Hidden = true;
            }
        }

        void CmdOpenBatchFile_Activated(object sender, EventArgs e)
        {
            helpers m_help = new helpers();
            // The chosen path goes into txtQuery, because in batch mode DoQuery opens txtQuery's
            // text as the query file.
            string Path = m_help.OpenDialog(this.Window, "Open File", "", new string[] { "txt" }, true);
            this.txtQuery.StringValue = Path;
        }

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

		private void MnuSettingsSelectDatabase_Activated(object sender, EventArgs e)
		{
			// Opens the database manager with its editing buttons hidden and this controller
			// passed as pHost; the Manage variant below passes no host.
			helpers m_help = new helpers();
			frmZ3950ManageDatabasesController pController = new frmZ3950ManageDatabasesController();
			pController.pPath = m_help.ConfigPath() + DATABASE_LIST;
			pController.pHost = this;
			pController.HideButtons = true;
			pController.Window.Center();
			pController.ShowWindow(this);
		}

		/// <summary> Event handler for Manage Database settings </summary>
		void MnuSettingsModifyDatabase_Activated(object sender, EventArgs e)
		{
			helpers m_help = new helpers();
			frmZ3950ManageDatabasesController pController = new frmZ3950ManageDatabasesController();
			pController.pPath = m_help.ConfigPath() + DATABASE_LIST;
			pController.HideButtons = false;
			pController.Window.Center();
			pController.ShowWindow(this);
		}

		/// <summary> Actions associated with the menu action for the edit current database </summary>
		void MnuSettingsEditCurrentDatabase_Activated(object sender, EventArgs e)
		{
			// SRU entries open the SRU property editor by id text and hide batch searching. Other
			// entries open the Z39.50 editor with the id converted to an int and show the batch
			// checkbox.
			helpers m_help = new helpers();
			if (_DB.Type == "sru")
			{
				frmSRUPropertiesController pController = new frmSRUPropertiesController();
				pController.Window.Center();
				pController.pHostController = this;
				pController.ShowWindow(this);
				pController.LoadRecord(_DB.id);
				this.ckBatchSearch.Hidden = true;
			}
			else
			{
				frmZ3950DatabasePropertiesController pController = new frmZ3950DatabasePropertiesController();
				pController.Window.Center();
				pController.pHostController = this;
				pController.ShowWindow(this);
				pController.LoadDatabaseProperites(m_help.ConfigPath() + DATABASE_LIST, Convert.ToInt32(_DB.id));
				this.ckBatchSearch.Hidden = false;
			}
		}
        /// <summary>
        /// Cleared by DoQuery whenever a search continues from a nonzero offset.
        /// </summary>
        private bool bUpdateJump = true;

        /// <summary>
        /// The server character-set label and list are shown only while the Unicode box is ticked,
        /// because SingleSearch uses the chosen charset only when converting records to UTF-8.
        /// </summary>
        void CkUnicode_Activated(object sender, EventArgs e)
		{
			bool b = false;
			if (ckUnicode.State == NSCellStateValue.Off)
			{
				b = true;
			}

			this.lbServerChar.Hidden = b;
			this.list_CharacterSet.Hidden = b;
		}

        /// <summary>
        /// For each selected row it gets the record text and, when IsAlma is set, looks up the
        /// bib's holdings through the ILS client. Holdings found are converted from MARCXML to
        /// mnemonic text and appended to the editor; when the holdings lookup returns records text
        /// that is blank, a new holdings template is appended if the user agreed to that.
        /// </summary>
        private void CmdDownloadHoldings_Activated(object sender, EventArgs e)
        {
            helpers mhelp = new helpers();
            // Null means not asked yet. The first record with data triggers the question, and
            // later rows reuse the answer.
            bool? ask_create = null; //this is our flag to ask whether new holding records should be created...

            string data = "";

            mengine60.mengine60 m_engine = mhelp.CreateMARCEngine();

            //Record Query Permitted.
            if (tableResults.SelectedRowCount > 0)
            {

                for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
                {
                    if (tableResults.IsRowSelected(i))
                    {
                        if (_DB.Type.ToLower() == "z39.50")
                        {
                            int l_count = 0;
                            string tData = _record[i];
                            string str = m_engine.MarcBreak(tData, 1, out l_count);

                            if (string.IsNullOrEmpty(str) || m_engine.RecognizeUTF8(str.ToCharArray()) != 1)
                            {
                                break;
                            }
                            else
                            {
                                str = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding(1252).GetBytes(str));
                                data = str;
                                return;
                            }
                        }
                        else
                        {
                            // For SRU rows, objSRU.RecordSet still holds the last SRU response, so
                            // row i maps to RecordSet[i]; it is converted to mnemonic text with
                            // ProcessSRUText.
                            data = ProcessSRUText((this.objSRU.RecordSet[i] as string), false);
                        }


                        if (IsAlma)
                        {
                            if (!string.IsNullOrEmpty(data))
                            {
                                if (ask_create == null)
                                {
                                    ask_create = mhelp.MessageBox(this, "Do you want to create new holdings records if one isn't present?", "Download Holdings Data", true, true);
                                }

                                // A client is configured and authorized again for every selected
                                // record; a null result ends the whole handler after a message.
                                alma_api.Bib_Actions Alma_Object = ConfigureAlmaObject(ils_profile);
                                if (Alma_Object == null)
                                {
                                    mhelp.MessageBox(this, "unable to configure object");
                                    return;
                                }

                                // The control number is taken from the mnemonic record and used
                                // both to list holdings and to fetch their records.
                                string cid = Alma_Object.Extract001Mnemonic(data);
                                string returnValue = Alma_Object.GetHoldingsListFromBib(cid);
                                // A blank holdings list means nothing is appended for this record,
                                // not even a template.
                                if (returnValue.Trim().Length > 0)
                                {
                                    string HoldingsXML = Alma_Object.GetHoldingsRecords(returnValue, cid);
                                    if (HoldingsXML.Trim().Length > 0)
                                    {
                                        int outcount = 0;
                                        string marcxmlPath = "";
                                        marcxmlPath = clsGlobal.MARCXMLPath;

                                        // Converts the returned MARCXML to mnemonic text with the
                                        // stylesheet path kept in clsGlobal, then appends it plus
                                        // a newline to the editor text.
                                        string mnemonic = m_engine.ReadMARCXMLStreamtoMnemonic(HoldingsXML, marcxmlPath, false, out outcount, 4);
                                        this.MarcEditor_Window.EditForm.Value = this.MarcEditor_Window.EditForm.Value + mnemonic + System.Environment.NewLine;
                                    }
                                    else
                                    {
                                        if ((bool)ask_create == true)
                                        {
                                            this.MarcEditor_Window.EditForm.Value = this.MarcEditor_Window.EditForm.Value + Alma_Object.CreateNewHoldingsRecordTemplate(cid) + System.Environment.NewLine;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void CmdViewRecords_Activated(object sender, EventArgs e)
		{
			// Shows a selected record in a results window. The Z39.50 path returns after the first
			// selected row it displays; the SRU path opens one window for each selected row.
			helpers m_help = new helpers();
			//Record Query Permitted.
			if (tableResults.SelectedRowCount > 0)
			{
				for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
				{
					if (tableResults.IsRowSelected(i))
					{
						if (_DB.Type.ToLower() == "z39.50")
						{
							mengine60.mengine60 m_engine = new mengine60.mengine60();
							int l_count = 0;
							// Guards against a selected row that has no matching entry in
							// _recordlist.
							if (i > _recordlist.Count - 1)
							{
								m_help.MessageBox(this, "This record isn't present for viewing.");
								return;
							}
							string data = _recordlist[i];
							string str = "";
							// Raw MARC strings are broken into mnemonic text. Any other text is
							// reinterpreted by taking its 1252 bytes as UTF-8, which undoes the
							// byte-preserving storage used in SingleSearch ("Ã©" becomes "é").
							if (m_help.IsMARCString(data))
							{
								str = m_engine.MarcBreak(data, 1, out l_count);
							}
							else
							{
								byte[] newData = System.Text.Encoding.GetEncoding(1252).GetBytes(data);
								str = System.Text.Encoding.UTF8.GetString(newData);
							}
							if (string.IsNullOrEmpty(str))
							{
								break;
							}
							// A second reinterpretation applies when the mnemonic text itself is
							// recognized as UTF-8.
							if (m_engine.RecognizeUTF8(str.ToCharArray()) == 1)
							{
								str = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding(1252).GetBytes(str));
							}
							var pvController = new frmResultsController();
							pvController.Window.Center();
							pvController.ShowWindow(this);
							pvController.LoadResultsScreen(str, frmResultsController.LOAD_TYPE.message_type);
							return;
						}
						else
						{
							//Get contents of this result
							string data = this._recordlist[i];
							string str = "";
							mengine60.mengine60 m_engine = new mengine60.mengine60();
							int l_count = 0;
							// Text containing "record>" is treated as MARCXML and converted
							// through ProcessSRUText. MARC strings are broken, and anything else
							// gets the same 1252-to-UTF-8 reinterpretation as the Z39.50 path.
							if (data.IndexOf("record>") > -1)
							{
								str = ProcessSRUText(data);
							}
							else if (m_help.IsMARCString(data))
							{
								str = m_engine.MarcBreak(data, 1, out l_count);
							}
							else
							{
								byte[] newData = System.Text.Encoding.GetEncoding(1252).GetBytes(data);
								str = System.Text.Encoding.UTF8.GetString(newData);
							}


							if (!string.IsNullOrEmpty(str))
							{
								if (m_engine.RecognizeUTF8(str.ToCharArray()) == 1)
								{
									str = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding(1252).GetBytes(str));
								}

								var bController = new frmResultsController();
								bController.Window.Center();
								bController.ShowWindow(this);
								bController.LoadResultsScreen(str, frmResultsController.LOAD_TYPE.message_type);
							}
						}
					}
				}
			}
		}

        private void CmdDownloadRecords_Activated(object sender, EventArgs e)
		{
			// With an editor open, every selected record is appended to the editor text and then
			// the window closes. Without an editor, Z39.50 records are written raw to one file and
			// SRU records go through WriteXMLRecord.
			helpers m_help = new helpers();
			bool check_dupes = false;
            // results is the same list object as _recordlist, so its indexes match table rows.
            List<string> results = _recordlist;
			if (MarcEditor_Window != null)
			{
				// An empty selection is turned into select-all first, so a download with nothing
				// selected takes every row.
				if (tableResults.SelectedRowCount == 0)
				{
					for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
					{
						tableResults.SelectRow(i, true);
					}
				}

				if (tableResults.SelectedRowCount > 0)
				{

					for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
					{
						if (this.tableResults.IsRowSelected(i))
						{
							if (this._DB.Type.ToLower() == "z39.50")
							{
								// Asked once per window. No clears the editor before the records
								// are appended; Yes keeps its current text.
								if (this.MarcEditor_Window.EditForm.Value.Length > 0 && p_overwrite == null)
                                {
                                    if (m_help.MessageBox(this, "Append to existing data in the MarcEditor?", "MarcEdit", true, true))
                                    {
                                        p_overwrite = "1";
                                    }
                                    else
                                    {
                                        p_overwrite = "0";
                                        this.MarcEditor_Window.EditForm.Value = "";
                                    }
                                }

								mengine60.mengine60 m_engine = new mengine60.mengine60();
								int l_count = 0;
                                string str = results[i];
								// Each record is broken into mnemonic text (mode 1). Text
								// recognized as UTF-8 is then reinterpreted from its 1252 bytes,
								// exactly as in the view handler.
								str = m_engine.MarcBreak(str, 1, out l_count);
								if (!string.IsNullOrEmpty(str))
								{
									if (m_engine.RecognizeUTF8(str.ToCharArray()) == 1)
									{
										str = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding(1252).GetBytes(str));
									}
									this.MarcEditor_Window.EditForm.Value = this.MarcEditor_Window.EditForm.Value + str;
								}
							}
							else
							{
                                string data = ProcessSRUText(results[i]);
								this.MarcEditor_Window.EditForm.Value = this.MarcEditor_Window.EditForm.Value + data + System.Environment.NewLine;
							}
						}
					}
					// Closes this window after the records have been placed in the editor.
					base.Close();
					return;
				}
			}
			else
			{
				if (tableResults.SelectedRowCount == 0)
				{
					for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
					{
						tableResults.SelectRow(i, true);
					}
				}


                if (this._DB.Type.ToLower() == "z39.50")
                {
                    // Path precedence: the configured global save file wins and is copied into
                    // master_output_path. Otherwise a remembered master_output_path is reused, and
                    // only if both are empty is the save dialog shown. An empty result ends the
                    // download.
                    string outputPathSetting2 = this.pZ3950GlobalSaveFile;
					if (string.IsNullOrEmpty(this.master_output_path) && string.IsNullOrEmpty(outputPathSetting2))
					{
						master_output_path = m_help.SaveDialog(Window, "Save Downloaded Records to:", System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), new string[] { "mrc" });
						outputPathSetting2 = this.master_output_path;
					}
                    else if (!string.IsNullOrEmpty(outputPathSetting2))
                    {
                        this.master_output_path = outputPathSetting2;
                    }

                    if (this.master_output_path.Trim().Length == 0)
                    {
                        return;
                    }

                    // A cached "1" from an earlier prompt opens the writer in append mode.
                    if (b_append2file == "1")
                    {
                        check_dupes = true;
                    }
                    else
                    {
                        check_dupes = false;
                    }
                    if (!string.IsNullOrEmpty(master_output_path))
                    {
                        // Prompts appear only while b_append2file is still unset, that is, on the
                        // first download to an existing file. In appendoverwrite mode the answer
                        // decides append or overwrite. In overwrite mode, Yes truncates the file
                        // now and sets b_append2file to "1", so later downloads in this window
                        // append. No asks for a new path with the same flags.
                        if (System.IO.File.Exists(master_output_path) && string.IsNullOrEmpty(b_append2file))
                        {
                            if (this.pSaveOptions == SAVE_OPTIONS.appendoverwrite && string.IsNullOrEmpty(b_append2file))
                            {
                                check_dupes = m_help.MessageBox(this, master_output_path + " exists...do you want to append to the existing file (selecting No will overwrite the file)", "Existing File Warning", true, true);
                                if (check_dupes) { b_append2file = "1"; } else { b_append2file = "0"; }
                            }
                            else if (this.pSaveOptions == SAVE_OPTIONS.overwrite && string.IsNullOrEmpty(p_overwrite))
                            {
                                if (m_help.MessageBox(this, "Do you want to overwrite the existing save file?", "Overwrite file?", true, true))
                                {
                                    p_overwrite = "1";
                                    b_append2file = "1";
                                    check_dupes = false;
                                }
                                else
                                {

                                    outputPathSetting2 = m_help.SaveDialog(this.Window, "Save Downloaded Records to:", System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), new string[] { "mrc" });
                                    this.master_output_path = outputPathSetting2;
                                    if (string.IsNullOrEmpty(outputPathSetting2))
                                    {
                                        return;
                                    }
                                    b_append2file = "1";
                                    check_dupes = false;
                                    p_overwrite = "0";
                                }
                            }
                        }
                        //Write the file out;


                        StreamWriter sw = new StreamWriter(master_output_path, check_dupes, System.Text.Encoding.GetEncoding(1252));
                        // Selected records are written as stored, with code page 1252, which is
                        // the same encoding SingleSearch used to hold the received bytes as text.
                        for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
                        {
                            if (tableResults.IsRowSelected(i))
                            {
                                sw.Write(results[i]);
                            }
                        }


                        sw.Close();

                        // The message concatenates the path directly after "Records downloaded to"
                        // with no space.
                        m_help.MessageBox(this, "Records downloaded to" + master_output_path, "Records Downloaded");
                    }
                }
                else
                {
                    // For SRU the database syntax picks the XML wrapper and the extensions the
                    // dialog offers; only MARCXML also offers .mrc.
                    XMLTYPES filetype = XMLTYPES.none;
                    string[] extension = null;
                    bool ConvertToMARC = false;

                    switch (_DB.Syntax.ToLower())
                    {
                        case "dc":
                            filetype = XMLTYPES.dc;
                            extension = new string[] { "xml" };
                            break;
                        case "marcxml":
                            filetype = XMLTYPES.marc21xml;
                            extension = new string[] { "xml", "mrc" };
                            break;
                        case "mods3":
                            filetype = XMLTYPES.mods3;
                            extension = new string[] { "xml" };
                            break;
                        default:
                            filetype = XMLTYPES.none;
                            extension = new string[] { "xml" };
                            break;
                    };

                    // The configured global save file is not consulted on this path; only a
                    // remembered path or the dialog supplies the target.
                    if (string.IsNullOrEmpty(master_output_path))
                    {
                        master_output_path = m_help.SaveDialog(this.Window, "Save Downloaded Records to:", System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), extension);
                    }


                    if (!string.IsNullOrEmpty(master_output_path))
                    {
                        // A target ending in .mrc (case-insensitive) makes WriteXMLRecord convert
                        // each record to binary MARC instead of writing XML.
                        if (master_output_path.ToLower().EndsWith(".mrc"))
                        {
                            ConvertToMARC = true;
                        }

                        check_dupes = false;

                        if (File.Exists(master_output_path))
                        {
                            // The user's append answer is passed to WriteXMLRecord as its
                            // Overwrite argument.
                            check_dupes = m_help.MessageBox(this,
                                                                master_output_path + " exists...do you want to append to the existing file (selecting No will overwrite the file)",
                                                                "Existing File Warning", true, true);
                        }

                        for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
                        {
                            if (tableResults.IsRowSelected(i))
                            {
                                this.WriteXMLRecord(master_output_path, filetype, results[i], check_dupes, ConvertToMARC);
                            }
                        }
                        m_help.MessageBox(this, "Records downloaded to" + master_output_path, "Records Downloaded");
                    }
                }
			}
		}
        
		private void CmdSearch_Activated(object sender, EventArgs e)
		{
            // Starts a fresh search at offset 0.
            DoQuery();

		}

        /// <summary>
        /// Replaces typographic punctuation with ASCII. En dash, em dash and horizontal bar become
        /// '-', double low line becomes '_', single curly, low-9 and reversed quotes and the prime
        /// become an apostrophe (the low-9 single quote a comma), double curly and low-9 quotes and
        /// the double prime become '"', and the ellipsis becomes "...". Each Replace runs only when
        /// IndexOf finds the character. The ellipsis is the only replacement that changes length:
        /// "wait…" (5 chars) becomes "wait..." (7).
        /// </summary>
        private string CleanSmartText(string text)
        {
            string str = text;

            //Quotation marks
            if (str.IndexOf('–') > -1)
            {
                str = str.Replace('–', '-');
            }

            if (str.IndexOf('—') > -1)
            {
                str = str.Replace('—', '-');
            }

            if (str.IndexOf('―') > -1)
            {
                str = str.Replace('―', '-');
            }

            if (str.IndexOf('‗') > -1)
            {
                str = str.Replace('‗', '_');
            }

            if (str.IndexOf('‘') > -1)
            {
                str = str.Replace('‘', '\'');
            }

            if (str.IndexOf('’') > -1)
            {
                str = str.Replace('’', '\'');
            }

            if (str.IndexOf('‚') > -1)
            {
                str = str.Replace('‚', ',');
            }

            if (str.IndexOf('‛') > -1)
            {
                str = str.Replace('‛', '\'');
            }

            if (str.IndexOf('“') > -1)
            {
                str = str.Replace('“', '"');
            }

            if (str.IndexOf('”') > -1)
            {
                str = str.Replace('”', '"');
            }

            if (str.IndexOf('„') > -1)
            {
                str = str.Replace('„', '"');
            }

            if (str.IndexOf('…') > -1)
            {
                str = str.Replace("…", "...");
            }

            if (str.IndexOf('′') > -1)
            {
                str = str.Replace('′', '\'');
            }

            if (str.IndexOf('″') > -1)
            {
                str = str.Replace('″', '"');
            }

            return str;
        }

        /// <summary>
        /// Runs the whole search. It builds the query list (one entry, or one per line of the batch
        /// file), searches every database in DB_Array for each query, applies the duplicate policy,
        /// appends the survivors to _recordlist, and then reports or writes the results. pJump2 of
        /// 0 starts fresh and clears the table; a nonzero value continues from that offset and
        /// keeps the existing rows.
        /// </summary>
        private void DoQuery(int pJump2 = 0)
        {
            helpers m_help = new helpers();
            // id stays null until LoadDefault has filled _DB at least once.
            if (_DB.id == null)
            {
                m_help.MessageBox(this, "No database has been selected.  Please select a databae to search.");
                return;
            }

            System.IO.StreamWriter sw = null;
            List<string> queries = new List<string>();
            List<string> RecordSetResults = new List<string>();
            System.Collections.Hashtable dups = new System.Collections.Hashtable();
            bool isMARC = false;
            string target = "";
            string outputPath = "";

            this._record = null;

            // A ticked Unicode box stores toUTF8=1 and the chosen charset on the current service,
            // and LoadDefault(int) later reads toUTF8 to tick the box again.
            if (ckUnicode.State == NSCellStateValue.On)
            {
                cxmlini.BatchSaveSettings(m_help.MEBatchPath(), "service[@id='" + _DB.id + "']", "toUTF8", "1");
                cxmlini.BatchSaveSettings(m_help.MEBatchPath(), "service[@id='" + _DB.id + "']", "ilscharset", this.list_CharacterSet.StringValue);
                pResultsEncoding = System.Text.Encoding.UTF8;
            }
            else
            {
                pResultsEncoding = System.Text.Encoding.GetEncoding(1252);
            }

            // The record limit and query type are saved for the next session; SRUSingleSearch
            // falls back to this stored limit when the field is blank or zero.
            string record_limit = this.txtRecordLimit.StringValue;
            cxmlini.BatchSaveSettings(m_help.MEBatchPath(), "config", "limit", record_limit);
            cxmlini.BatchSaveSettings(m_help.MEBatchPath(), "config", "last_index", this.list_query_type.StringValue);

            if (this.ckBatchSearch.State == NSCellStateValue.On)
            {
                // A log writer is opened only when a log path is configured and that directory
                // does not exist yet. The directory is created, and a file named from year, month,
                // day and seconds plus ".txt" is opened in it. Otherwise sw stays null and every
                // later log write is skipped.
                if ((!string.IsNullOrEmpty(this.pZ3950BatchLogFile)) && (!System.IO.Directory.Exists(this.pZ3950BatchLogFile)))
                {
                    //user may have put a file as the log-path spec... --
                    //let's make sure the directory structure is present..
                    try
                    {
                        System.IO.Directory.CreateDirectory(this.pZ3950BatchLogFile);
                        sw = new System.IO.StreamWriter(this.pZ3950BatchLogFile + DateTime.Now.ToString("yyyy_MM_dd_ss") + ".txt", false, new System.Text.UTF8Encoding(false));
                    }
                    catch { }
                }

                this.tableView.Hidden = true;
                this.txtBatchResults.Hidden = false;
                System.IO.StreamReader sr;
                m_help.DoEvents();
                // With an editor open, the user chooses whether results go into the editor
                // (isMARC); declining leaves outputPath empty. Standalone, the batch output path
                // field is always used.
                if (this.MarcEditor_Window != null)
                {
                    if (m_help.MessageBox(this, "Would you like the batch results loaded directly into the MarcEditor?", "Batch Search", true, true))
                    {
                        isMARC = true;
                        outputPath = this.txtBatchSearchPath.StringValue;
                    }
                }
                else
                {
                    outputPath = this.txtBatchSearchPath.StringValue;
                }

                // The query file is read as code page 1252 unless a byte-order mark selects
                // another encoding. Blank and whitespace-only lines are skipped.
                sr = new System.IO.StreamReader(this.txtQuery.StringValue, System.Text.Encoding.GetEncoding(1252), true);
                string tmp = "";
                while (sr.Peek() > -1)
                {
                    tmp = sr.ReadLine();
                    if (tmp.Trim().Length > 0)
                    {
                        queries.Add(tmp);
                    }
                }
                sr.Close();
            }
            else
            {
                this.txtBatchResults.Hidden = true;
                string query_string = "";
                // For a single search the second keyword is appended after a tab, and both search
                // methods split on that tab ("moby dick" and "melville" become "moby
                // dick\tmelville").
                query_string = this.txtQuery.StringValue;

                //I'm storing both a display string and the search string, so I need to do some work to filter what's actually being sent...
                //Search strings are for quering, and are different based on index type.

                if (this.txtKeyword2.StringValue.Trim().Length > 0)
                {
                    query_string += '\t' + this.txtKeyword2.StringValue;
                }

                queries.Add(query_string);
            }

            bool batchedSearch = false;
            if (this.ckBatchSearch.State == NSCellStateValue.On)
            {
                batchedSearch = true;
            }

            //number of records to continue searching from.
            int i_jump = 0;

            // A fresh search clears the rows, the hit total and _recordlist. A continuation keeps
            // them and passes pJump2 as the start offset.
            if (pJump2 == 0)
            {
                tableController.ClearItems();
                pfound = 0;
                _recordlist.Clear();
            }
            else
            {
                i_jump = pJump2;
            }

            // This local hides the field of the same name; only the local is updated and logged
            // here.
            string batch_results_string = "";

            foreach (string QueryText in queries)
            {
                if (this.ckBatchSearch.State == NSCellStateValue.On)
                {
                    batch_results_string = "Searching on: " + QueryText + " using index: " + this.list_query_type.StringValue;
                    this.txtBatchResults.Value = batch_results_string + System.Environment.NewLine;
                    if (sw != null)
                    {
                        sw.WriteLine(batch_results_string);
                    }
                }

                // Databases are counted from 1 for CheckForDuplicate, which skips all checks for
                // the first database.
                int cdb = 0;

				foreach (var db in DB_Array)
                {
                    cdb++;
                    this.lbSearchStatus.StringValue = "Searching " + _DB.Name;
                    m_help.DoEvents();
					// _DB must be switched to this entry before searching, because SingleSearch
					// and SRUSingleSearch read host, syntax and structure from _DB.
					_DB = db;

					if (_DB.Type.ToLower() == "z39.50")
                    {
                        // Fills _record with this database's records and adds their table rows.
                        this.SingleSearch(i_jump, QueryText, batchedSearch);

                        if (i_jump != 0)
                        {
                            bUpdateJump = false;
                        }

                        if (this.MarcEditor_Window != null)
                        {
                            if (this._record.Count > 0)
                            {
                                this.cmdDownloadRecords.Enabled = true;
                                this.cmdDownloadRecords.Hidden = false;
                                this.cmdViewRecords.Enabled = true;
                                this.cmdViewRecords.Hidden = false;
                                if (this.IsAlma)
                                {
                                    this.cmdDownloadHoldings.Hidden = false;
                                    this.cmdDownloadHoldings.Enabled = true;
                                }
                            }
                        }
                        else if (this._record != null && this._record.Count > 0)
                        {
                            this.cmdDownloadRecords.Hidden = false;
                            this.cmdDownloadRecords.Enabled = true;
                        }
                    }
                    else
                    {
                        // SRU positions are 1-based, so the offset is shifted by one. A fresh
                        // search therefore passes 1, which is the start value at which
                        // SRUSingleSearch creates a new _record list.
                        int ind = 1;
                        this.SRUSingleSearch(QueryText, i_jump + ind, false);
                        if (i_jump != 0)
                        {
                            bUpdateJump = false;
                        }
                        if (this.MarcEditor_Window != null)
						{
                            if (this._record.Count > 0)
                            {
                                this.cmdDownloadRecords.Enabled = true;
                                this.cmdDownloadRecords.Hidden = false;
                                this.cmdViewRecords.Enabled = true;
                                this.cmdViewRecords.Hidden = false;
                                if (this.IsAlma)
                                {
                                    this.cmdDownloadHoldings.Hidden = false;
                                    this.cmdDownloadHoldings.Enabled = true;
                                }
                            }
                        }
                        else if (this._record.Count > 0)
						{
							this.cmdDownloadRecords.Enabled = true;
							this.cmdDownloadRecords.Hidden = false;
						}

                    }

                    // A null _record means the search stopped before fetching, for example on a
                    // guard or a caught connection error.
                    if (this._record != null)
                    {
                        if (batchedSearch)
                        {
                            // A query with no hits in this database is added to target, which is
                            // listed at the end under the zero-results heading.
                            if (this._record.Count == 0)
                            {
                                target = target + QueryText + System.Environment.NewLine;
                            }
                            batch_results_string = this._record.Count.ToString() + " records found in database " + this._DB.Name;
                            this.txtBatchResults.Value = this.txtBatchResults.Value + batch_results_string + System.Environment.NewLine;
                            if (sw != null)
                            {
                                sw.WriteLine(batch_results_string);
                            }
                        }
                        if (this._record != null && this._record.Count > 0)
                        {
                            // With the convert box ticked, MARCXML and MODS records are turned
                            // into binary MARC (IsMARC true) before deduplication and storage;
                            // other records pass unchanged.
                            if ((this.MarcEditor_Window == null && batchedSearch == false) ||
                                (this.MarcEditor_Window != null && batchedSearch == false && isMARC == true))
                            {
                                List<string> temp = new List<string>();
                                foreach (string str in this._record)
                                {
                                    if (ckConvert2MARC.State == NSCellStateValue.On)
                                    {
                                        if (m_help.IsMARCXML(str))
                                        {
                                            temp.Add(this.ProcessSRUText(str, true));
                                        }
                                        else if (m_help.IsMODSRecord(str))
                                        {
                                            temp.Add(this.ProcessModsText(str, true));
                                        }
                                        else
                                        {
                                            temp.Add(str);
                                        }
                                    }
                                    else
                                    {
                                        temp.Add(str);
                                    }
                                }
                                _record = temp;
                            }
                            // The rows for this database were already added by the search, so
                            // subtracting its record count gives the index of its first row. With
                            // 30 rows, 10 of them just added, cvalue starts at 20.
                            int cvalue = (int)tableResults.RowCount;
                            if (cvalue > 0)
							{
								cvalue = cvalue - this._record.Count;
							}

                            List<int> results2delete = new List<int>();
                            // In preferred mode flagged records are not kept, and their row
                            // indexes are collected. Deleting from the highest index down keeps
                            // the lower indexes valid: removing row 25 before row 22 leaves row 22
                            // where it was.
                            if (this.pDownloadOptions == frmZ3950Controller.DOWNLOAD_TYPE.preferred)
                            {
                                foreach (string str in this._record)
                                {

                                    if (str != null)
                                    {
                                        if (!this.CheckForDuplicate(str, ref dups, cdb).Item1)
                                        {
                                            RecordSetResults.Add(str);
                                        }
                                        else
                                        {
                                            results2delete.Add(cvalue);
                                        }
                                    }
                                    // The counter advances even for null records, so it stays
                                    // aligned with the table rows.
                                    cvalue++;
                                }
                                if (results2delete.Count > 0)
                                {
                                    results2delete.Reverse();
                                    foreach (int i in results2delete)
                                    {
                                        tableController.DeleteItem(i);
                                    }
                                }
                            }
                            else if (this.pDownloadOptions == frmZ3950Controller.DOWNLOAD_TYPE.complete)
                            {
                                foreach (string str in this._record)
                                {
                                    if (str != null)
                                    {
                                        Tuple<bool, int> dup = this.CheckForDuplicate(str, ref dups, cdb);
                                        if (!dup.Item1)
                                        {
                                            RecordSetResults.Add(str);
                                        }
                                        else if (str.Length > dup.Item2)
                                        {
                                            // LHash refers to the same Hashtable as dups, so
                                            // probing kept records here also adds their keys. The
                                            // first kept record that probes as a duplicate is
                                            // replaced by the current one, and the current
                                            // record's own row is queued for deletion.
                                            Hashtable LHash = dups;
                                            for (int j = 0; j < RecordSetResults.Count; j++)
                                            {
                                                if (this.CheckForDuplicate(RecordSetResults[j], ref LHash, cdb).Item1)
                                                {
                                                    RecordSetResults[j] = str;
                                                    break;
                                                }
                                            }
                                            results2delete.Add(cvalue);
                                        }
                                    }
                                    cvalue++;
                                }
                                if (results2delete.Count > 0)
                                {
                                    results2delete.Reverse();
                                    foreach (int i in results2delete)
                                    {
                                        tableController.DeleteItem(i);
                                    }
                                }
                            }
                            else
                            {
                                // In all mode every record is kept without any key checks.
                                RecordSetResults.AddRange(this._record);
                            }
                        }
                    }
                    else
                    {
                        // A search that produced no list at all still counts as zero results in
                        // batch mode.
                        if (batchedSearch)
                        {
                            target = target + QueryText + System.Environment.NewLine;
                            
                            batch_results_string = "0 records found in database " + _DB.Name;
                            this.txtBatchResults.Value = this.txtBatchResults.Value + batch_results_string + System.Environment.NewLine;
                            if (sw != null)
                            {
                                sw.WriteLine(batch_results_string);
                            }
                        }
                    }
                }//end of the each database loop

                // Survivors for this query are added to _recordlist, and the key table is cleared,
                // but only when the query kept something.
                if (RecordSetResults != null && RecordSetResults.Count > 0)
                {
                    _recordlist.AddRange(RecordSetResults);
                    RecordSetResults.Clear();
                    dups.Clear();
                }
            }


            if (batchedSearch)
            {
                // Batch output overwrites outputPath with every kept record, written as stored in
                // code page 1252.
                if ((this.MarcEditor_Window != null && isMARC == true) || outputPath.Trim().Length != 0)
                {
                    //Stream out records
                    Encoding enc = null;

                    enc = System.Text.Encoding.GetEncoding(1252);

                    System.IO.StreamWriter sr = new System.IO.StreamWriter(outputPath, false, enc);
                    foreach (string str in _recordlist)
                    {
                        sr.Write(str);
                    }
                    sr.Close();
                }
            }

            if (batchedSearch)
            {
                if (this.MarcEditor_Window != null)
                {
                    if (isMARC)
                    {
                        // The MARC file is converted to mnemonic text in a temp file and loaded
                        // into the editor. The intermediate MARC file is then deleted, and a
                        // failure to delete it is ignored.
                        mengine60.mengine60 m_engine = m_help.CreateMARCEngine();
                        int ynout = 0;
                        string tempfile = m_help.GenerateTempFile();
                        if (m_engine.ReadMarc(ref outputPath, ref tempfile, out ynout) > 0)
                        {
                            MarcEditor_Window.LoadFile(tempfile, true, false, true);
                            try
                            {
                                File.Delete(outputPath);
                            }
                            catch { }
                        }
                        // The summary gives the total number of records and any zero-result
                        // queries; it goes to the text view and the log.
                        batch_results_string = Environment.NewLine + Environment.NewLine + "Total Results Downloaded: " + this._recordlist.Count.ToString();
                        if (target.Length > 0)
                        {
                            batch_results_string = batch_results_string + Environment.NewLine + "******* Zero Results ****** " + Environment.NewLine + target;
                        }
                        this.txtBatchResults.Value = this.txtBatchResults.Value + batch_results_string; ;
                        if (sw != null)
                        {
                            sw.WriteLine(batch_results_string);
                        }
                    }
                    else
                    {
                        // Editor open but the user declined: the view switches back to the results
                        // table.
                        this.txtBatchResults.Hidden = true;
                        tableResults.Hidden = false;
                        m_help.DoEvents();
                    }
                }
                else
                {
                    batch_results_string = Environment.NewLine + Environment.NewLine + "Total Results Downloaded: " + this._recordlist.Count.ToString() + Environment.NewLine + "Results saved to: " + outputPath;
                    if (target.Length > 0)
                    {
                        batch_results_string = batch_results_string + Environment.NewLine + "****** Zero Results*******" + Environment.NewLine + target;
                    }
                    this.txtBatchResults.Value = this.txtBatchResults.Value + batch_results_string;
                    if (sw != null)
                    {
                        sw.WriteLine(batch_results_string);
                    }
                }
                try
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
                catch { }
            }
            else
            {
                // Non-batch status compares the server hit total (pfound) with the number of rows
                // actually in the table.
                if (_recordlist.Count > 0)
                {
                    this.lbSearchStatus.StringValue = pfound.ToString() + " records were located -- " + this.tableController.GetRowCount().ToString() + " were retrieved.";
                }
                else
                {
                    this.lbSearchStatus.StringValue = "";
                }

                if (this._recordlist.Count > 0)
                {
                    this.cmdDownloadRecords.Enabled = true;
                    this.cmdDownloadRecords.Hidden = false;
                    this.cmdViewRecords.Enabled = true;
                    this.cmdViewRecords.Hidden = false;
                    if (this.IsAlma)
                    {
                        this.cmdDownloadHoldings.Hidden = false;
                        this.cmdDownloadHoldings.Enabled = true;
                    }
                }
            }
            m_help.DoEvents();
        }

        /// <summary>
        /// Tests needle against haystack and records it when it is new. A blank needle is never a
        /// duplicate and is not stored. A new needle is stored with reclength and returns (false,
        /// 0). A known needle returns (true, reclength), where the length is the caller's value.
        /// Example: "12345" returns (false, 0) the first time; a later call with reclength 900
        /// returns (true, 900).
        /// </summary>
        internal Tuple<bool, int> IsDuplicate(string needle, ref Hashtable haystack, int reclength)
        {
            if (needle.Trim().Length > 0)
            {
                if (haystack.ContainsKey(needle))
                {
                    return Tuple.Create(true, reclength); ;
                }
                else
                {
                    haystack.Add(needle, reclength);
                    return Tuple.Create(false, 0);
                }
            }
            return Tuple.Create(false, 0);
        }

        /// <summary>
        /// Extracts match keys from a record according to pZ3950DedupControl, a comma list of tags,
        /// optionally with subfield codes (for example "035,245$ab"). It tests each key with
        /// IsDuplicate against the shared table and stops at the first hit. Item2 of the result is
        /// the record length that IsDuplicate returns.
        /// </summary>
        private Tuple<bool, int> CheckForDuplicate(string line, ref System.Collections.Hashtable ids, int db_index)
        {
            helpers m_Help = new helpers();
            string[] array = null;
            int reclength = line.Length;
            string controlfields = this.pZ3950DedupControl;
            // Records from the first database in DB_Array pass without any key check, and none of
            // their keys are stored.
            if (db_index == 1)
            {
                return Tuple.Create(false, 0);
            }
            // MARC strings are broken into mnemonic lines. Any other text is kept as a single
            // line, so keys come only from lines laid out like mnemonic fields.
            if (m_Help.IsMARCString(line))
            {
                int lcount = 0;
                mengine60.mengine60 m_engine = new mengine60.mengine60();
                array = m_engine.MarcBreak(line, 1, out lcount).Split("\n".ToCharArray());
            }
            else
            {
                array = new string[1];
                array[0] = line;
            }

            string[] controlsplit = controlfields.Split(",".ToCharArray());
            Tuple<bool, int> isDup = Tuple.Create(false, 0);
            foreach (string f in array)
            {
                if (isDup.Item1)
                {
                    break;
                }
                // A quick filter: the line's tag (characters 1 to 3) must appear somewhere in the
                // control string before the individual specs are compared.
                if ((f.Trim().Length > 0) && (controlfields.IndexOf(f.Substring(1, 3)) > -1))
                {
                    foreach (string cf in controlsplit)
                    {
                        if (f.Substring(1, 3) == cf.Substring(0, 3))
                        {
                            // For a spec with "$", the subfield codes follow "TAG$". For "245$ab"
                            // and the line "=245  10$aTitle$bSub", splitting on '$' gives "aTitle"
                            // and "bSub", so the key is "TitleSub". Each code takes the first
                            // subfield starting with that letter, and a code that matches nothing
                            // is skipped.
                            if (cf.IndexOf("$") > -1)
                            {
                                string sub = cf.Substring(4);
                                string[] subfields = f.Split("$".ToCharArray());
                                string str = "";
                                for (int j = 0; j < sub.Length; j++)
                                {
                                    for (int q = 1; q < subfields.Length; q++)
                                    {
                                        if (subfields[q].StartsWith(sub[j].ToString()))
                                        {
                                            str += subfields[q].Substring(1);
                                            break;
                                        }
                                    }
                                }
                                try
                                {
                                    isDup = this.IsDuplicate(str, ref ids, reclength);
                                }
                                catch { }
                                continue;
                            }
                            else
                            {
                                // For a plain tag, a line containing "$" after position 6 yields
                                // its value from position 10, skipping "=", the tag, two spaces,
                                // the indicators and "$a" ("=245  10$aTitle" gives "Title"). A
                                // line without "$" yields its value from position 6 ("=001  12345"
                                // gives "12345").
                                if (f.Length > 7)
                                {
                                    if (f.Substring(6).IndexOf("$") > -1)//5 + 1
                                    {
                                        try
                                        {
                                            isDup = this.IsDuplicate(f.Substring(10), ref ids, reclength);//7 + 3
                                            if (isDup.Item1)
                                            {
                                                break;
                                            }
                                        }
                                        catch { }
                                        continue;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            isDup = this.IsDuplicate(f.Substring(6), ref ids, reclength);
                                            if (isDup.Item1)
                                            {
                                                break;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                        // After a hit, the remaining specs for this line are not checked.
                        if (isDup.Item1)
                        {
                            break;
                        }
                    }
                }
            }
            return isDup;
        }

        private void CmdBatchSave_Activated(object sender, EventArgs e)
        {
            helpers m_help = new helpers();
            // The chosen path becomes the batch output path that DoQuery writes to.
            string Path = m_help.SaveDialog(this.Window, "Save File", "", new string[] { "mrc" });
            this.txtBatchSearchPath.StringValue = Path;
        }

		public void LoadDefault()
		{
			// Reloads the database selection stored under current_id.
			this.LoadDefault("current_id", false);
		}

        internal void LoadDefault(String sNode, bool barray=false)
        {
            // Reads setting sNode (default "0") from the database list. A value containing ';'
            // forces multi-database mode: "3;7" loads services 3 and 7 and lists both names in the
            // label, and entries that are not numeric are skipped. A single value replaces
            // DB_Array with one entry; a blank name shows a padded empty label.
            helpers m_help = new helpers();
            lbSelectedDatabase.StringValue = "";

            string temp = "";
			string findValue = "";

            if (!String.IsNullOrEmpty(sNode))
            {
                cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "config", sNode, "0", ref temp);
                findValue = temp;
            }

            string[] values = null;
            if (findValue.IndexOf(";") > -1)
            {
                barray = true;
                values = findValue.Split(";".ToCharArray());
            }
            else
            {
                values = new string[1];
                values[0] = findValue;
            }

            if (barray == false)
            {
                if (DB_Array != null)
                {
                    DB_Array.Clear();
                }
                DB_Array.Clear();
                // Convert.ToInt32 throws on a non-numeric value, which AwakeFromNib's recovery
                // path catches.
                Current_DB cDB = LoadDefault(Convert.ToInt32(temp));
                if (String.IsNullOrEmpty(cDB.Name.Trim()))
                {
                    lbSelectedDatabase.StringValue = " ".PadRight(50);
                }
                else
                {
                    lbSelectedDatabase.StringValue += cDB.Name;
                }
                DB_Array.Add(cDB);
            }
            else
            {
                if (DB_Array != null)
                {
                    DB_Array.Clear();
                }

                for (int i = 0; i < values.Length; i++)
                {
                    findValue = values[i];
                    if (m_help.IsNumeric(findValue))
                    {
                        Current_DB cDB = LoadDefault(Convert.ToInt32(values[i]));
                        DB_Array.Add(cDB);
                        lbSelectedDatabase.StringValue += cDB.Name + ", ";
                    }
                }
                lbSelectedDatabase.StringValue = lbSelectedDatabase.StringValue.TrimEnd(",".ToCharArray());
            }
        }

        /// <summary>
        /// Fills _DB from the service element whose id is cid, using the defaults given for absent
        /// values, and returns a copy of it. The yes/no flags compare case-insensitively against
        /// "yes". toUTF8 "1" ticks the Unicode box, and nothing here unticks it.
        /// </summary>
        internal Current_DB LoadDefault(int cid)
		{
			helpers m_help = new helpers();
			string tempValue = "";
			string id = Convert.ToString(cid);

			// The id is stored before the other fields are filled in place through ref.
			_DB.id = Convert.ToString(id);

			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "name", "", ref this._DB.Name);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "host", "", ref this._DB.Host);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "port", "", ref this._DB.Port);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "database", "", ref this._DB.Database);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "syntax", "", ref this._DB.Syntax);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "username", "", ref this._DB.Username);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "password", "", ref this._DB.Password);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "persistant", "", ref tempValue);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "type", "z39.50", ref this._DB.Type);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "search_syntax", "dublin core", ref this._DB.Search_Structure);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "timeout", "", ref this._DB.Timeout);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "addedparams", "", ref this._DB.AddParams);

			if (string.Compare(tempValue, "yes", true) == 0)
			{
				this._DB.Persistant = true;
			}
			else
			{
				this._DB.Persistant = false;
			}

			// tempValue is reused for each flag that needs conversion.
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "toUTF8", "", ref tempValue);
			if (tempValue == "1")
			{
				ckUnicode.State = NSCellStateValue.On;
			}

			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "show", "", ref tempValue);
			if (string.Compare(tempValue, "yes", true) == 0)
			{
				this._DB.Show = true;
			}
			else
			{
				this._DB.Show = false;
			}

			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "threaded", "", ref tempValue);
			if (string.Compare(tempValue, "yes", true) == 0)
			{
				this._DB.Threaded = true;
			}
			else
			{
				this._DB.Threaded = false;
			}

			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "search_pause", "", ref tempValue);
			if (string.Compare(tempValue, "yes", true) == 0)
			{
				this._DB.Pause = true;
			}
			else
			{
				this._DB.Pause = false;
			}

			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "structure", "", ref this._DB.Structure);
			cxmlini.BatchGetSettings(m_help.ConfigPath() + DATABASE_LIST, "service[@id='" + id + "']", "elementset", "", ref this._DB.ElementSet);

			// Guarantees a type so the z39.50 string comparisons elsewhere have a value.
			if (this._DB.Type == null)
			{
				this._DB.Type = "z39.50";
			}

			return this._DB;
		}

		private void SingleSearch(int start, string query_string, bool b_batch=false)
		{
			// Runs one Z39.50 search against _DB. It builds a prefix query from the form (or from
			// query_string), opens a connection, fetches up to the limit starting at start, stores
			// each record in _record as a 1252 string, and adds one table row per record. Server
			// errors are reported per exception type.
			helpers m_help = new helpers();
			string data = string.Empty;

			// Charset choice: empty or "utf8" becomes "65001", "marc8" becomes "0", and a numeric
			// entry stays as is. Any other entry keeps the text before " (", so "1252 (Latin)"
			// becomes "1252".
			string charValues = this.list_CharacterSet.StringValue;
			_record = null;

			if (charValues != "" && charValues.ToLower()  != "marc8" && charValues.ToLower()  != "utf8")
			{
				if (m_help.IsNumeric(charValues) == false)
				{
					charValues = charValues.Substring(0, charValues.IndexOf("(") - 1).Trim();
				}
			}
			else if (charValues.ToLower() == "marc8")
			{
				charValues = "0";
			}
			else
			{
				charValues = "65001";
			}
			if (_DB.Name == "" || _DB.Host == "")
			{
				m_help.MessageBox(this, "No database is currently selected.", "Z39.50 Error");
				return;
			}
			// GetAttribute1 returns "none" for unknown query types, and such a search is refused.
			if (GetAttribute1(this.list_query_type.StringValue).Trim().ToLower() == "none")
			{
				m_help.MessageBox(this, "------------------ is not a valid search attribute.", "Z39.50 Error");
				return;
			}

			this.lbSearchStatus.StringValue = "";

			// The record limit must parse as an unsigned integer; other text throws here, before
			// the try block below.
			uint uintCount = Convert.ToUInt32(this.txtRecordLimit.StringValue);

			if (this.list_query_type.StringValue.Trim().Length > 0)
			{
				//retrieve record on recordset if its != 0
				if (start == 0)
				{
					_jumpto = 0;
				}

				try
				{
					// A new connection is made for every call and disposed only after a completed
					// fetch loop.
					Zoom.Net.YazSharp.Connection con = new Zoom.Net.YazSharp.Connection(this._DB.Host, System.Convert.ToInt32(this._DB.Port));
					con.Username = this._DB.Username;
					con.Password = this._DB.Password;
					con.DatabaseName = this._DB.Database;

					if (this.ckUnicode.State == NSCellStateValue.On)
					{
						con.Options["charset"] = "utf-8";
					}
                    
					// Known syntax names map to library constants or option strings; unimarc is
					// sent as the fixed identifier string below. Any other name is passed through
					// lowercased as the preferred record syntax.
					if (_DB.Syntax.ToLower() == "usmarc")
					{
						con.Syntax = RecordSyntax.USMARC;
					}
					else if (_DB.Syntax.ToLower() == "ukmarc")
					{
						con.Syntax = RecordSyntax.UKMARC;
					}
					else if (_DB.Syntax.ToLower() == "xml")
					{
						con.Syntax = RecordSyntax.XML;
					}
					else if (_DB.Syntax.ToLower() == "opac")
					{
						con.Options["preferredRecordSyntax"] = "OPAC";
					}
					else if (_DB.Syntax.ToLower() == "sutrs")
					{
						con.Options["preferredRecordSyntax"] = "SUTRS";
					}
					else if (_DB.Syntax.ToLower() == "unimarc")
					{
						con.Options["preferredRecordSyntax"] = "1.2.840.10003.5.1";
					}
					else
					{
						con.Options["preferredRecordSyntax"] = _DB.Syntax.ToLower();
					}

                    
					// sb holds the query that is sent. sb2 is built in parallel using the
					// unconverted text of the first term's raw form and of the second term.
					System.Text.StringBuilder sb = new StringBuilder();
					System.Text.StringBuilder sb2 = new StringBuilder();
					string kt1 = this.txtQuery.StringValue;
					string kt11 = this.txtQuery.StringValue;
					string kt2 = this.txtKeyword2.StringValue;
					string kt21 = this.txtKeyword2.StringValue;

					// A tab in query_string splits it into the first and second terms. A blank
					// first part keeps the txtQuery text.
					if (string.IsNullOrEmpty(query_string) == false)
					{
						if (query_string.IndexOf("\t") > -1)
						{
							string[] sp = query_string.Split("\t".ToCharArray());
							if (sp[0].Trim().Length > 0)
							{
								kt1 = sp[0];
								kt11 = sp[0];
							}
							kt2 = sp[1];
							kt21 = sp[1];
						}
						else
						{
							kt1 = query_string;
							kt11 = query_string;
						}
					}

					// Conditional index 0 adds an @and prefix, index 1 an @or prefix, and index 2
					// inserts " @not " before the second term instead.
					int ci = (int)this.cmdConditional.SelectedIndex;
					
					if (kt1.Trim().Length > 0)
					{
						if ((string.IsNullOrEmpty(query_string)) == false)
						{
							// The prefix operator is added only when a second term exists, either
							// after a tab or in the keyword field.
							if (query_string.IndexOf("\t") > -1 || this.txtKeyword2.StringValue.Trim().Length > 0)
							{
								switch (ci)
								{
									case 0:
										sb.Append("@and ");
										sb2.Append("@and ");
										break;
									case 1:
										sb.Append("@or ");
										sb2.Append("@or ");
										break;
								}
							}
						}

						sb.Append(GetAttribute1(this.list_query_type.StringValue.ToLower()) + " ");
						sb2.Append(GetAttribute1(this.list_query_type.StringValue.ToLower()) + " ");
					}
					// The terms are re-encoded: their UTF-8 bytes are read as 1252 characters, so
					// "é" becomes "Ã©" in the query text.
					Encoding enc = System.Text.Encoding.UTF8;

					byte[] queryValue = enc.GetBytes(kt1);
					kt1 = System.Text.Encoding.GetEncoding(1252).GetString(queryValue);

					byte[] queryValue2 = enc.GetBytes(kt2);
					kt2 = System.Text.Encoding.GetEncoding(1252).GetString(queryValue2);

					if (kt1.Trim().Length > 0)
					{
						// Raw queries are appended as typed. Otherwise a {relation1} placeholder
						// and the quoted term follow the attribute: "@attr 1=4 {relation1} \"moby
						// dick\"".
						if (this.list_query_type.StringValue.ToLower() == "raw (adv.)")
						{
							sb.Append(kt1);
							sb2.Append(kt11);
						}
						else
						{
							sb.Append("{relation1} \"" + kt1 + "\"");
							sb2.Append("{relation1} \"" + kt1 + "\"");
						}
					}

					if (kt2.Trim().Length > 0)
					{
						if (this.cmdAttribute2.StringValue.ToLower() == "raw (adv.)")
						{
							sb.Append(kt2);
							sb2.Append(kt21);
						}
						else
						{
							if (ci == 2)
							{
								sb.Append(" @not ");
								sb2.Append(" @not ");
							}

							sb.Append(GetAttribute1(this.cmdAttribute2.StringValue.ToLower()) + " ");
							sb2.Append(GetAttribute1(this.cmdAttribute2.StringValue.ToLower()) + " ");

							sb.Append(" \"" + kt2 + "\"");
							sb2.Append(" \"" + kt21 + "\"");
						}
					}

					// Structure entries supply the relation attribute: query-type index 0 uses
					// entry 1, index 1 uses entry 0, index 2 uses entry 2, and indexes 3 and 4 use
					// entry 3. With "1|2||6" and index 0 the placeholder becomes " @attr 4=2".
					if (_DB.Structure.Length > 0)
					{
						string[] structureValues = _DB.Structure.Split("|".ToCharArray());
						switch ((int)this.list_query_type.SelectedIndex)
						{
							case 0:
								if (structureValues[1].Length > 0)
								{
									sb.Replace("{relation1}", " @attr 4=" + structureValues[1]);
									sb2.Replace("{relation1}", " @attr 4=" + structureValues[1]);
								}
								break;

							case 1:
								if (structureValues[0].Length > 0)
								{
									sb.Replace("{relation1}", " @attr 4=" + structureValues[0]);
									sb2.Replace("{relation1}", " @attr 4=" + structureValues[0]);
								}
								break;

							case 2:
								if (structureValues[2].Length > 0)
								{
									sb.Replace("{relation1}", " @attr 4=" + structureValues[2]);
									sb2.Replace("{relation1}", " @attr 4=" + structureValues[2]);
								}
								break;
							case 3:
							case 4:
								if (structureValues[3].Length > 0)
								{
									sb.Replace("{relation1}", " @attr 4=" + structureValues[3]);
									sb2.Replace("{relation1}", " @attr 4=" + structureValues[3]);
								}
								break;
						}
					}

					// Any placeholder left unfilled is removed, giving for example "@attr 1=4
					// \"moby dick\"".
					sb.Replace("{relation1}", "");
					sb2.Replace("{relation1}", "");
					this.lbSearchStatus.StringValue = "Querying database -- please wait";
					m_help.DoEvents();
					Zoom.Net.YazSharp.PrefixQuery pq = new Zoom.Net.YazSharp.PrefixQuery(sb.ToString());
					Zoom.Net.YazSharp.PrefixQuery pq2 = new Zoom.Net.YazSharp.PrefixQuery(sb2.ToString());
					this.lbSearchStatus.StringValue = "Querying Database...please wait.";
					m_help.DoEvents();
					IResultSet m_rs = null;
					
					// Any exception on the first search triggers one retry with the charset option
					// cleared. An exception on the retry goes to the Zoom handlers below.
					try
					{
						m_rs = con.Search(pq);
					}
					catch (Exception err)
					{
						con.Options["charset"] = "";
						m_rs = con.Search(pq);
					}

					// The element set is applied to the result set before any record is read.
					if (_DB.ElementSet.Length > 0)
					{
						m_rs.Options["elementSetName"] = _DB.ElementSet;
					}

					// Outside batch mode the fetch is capped at the limit beyond the offset: with
					// 250 hits, a limit of 20 and start 40, FetchCount is 60 and positions 40 to
					// 59 are read.
					uint FetchCount = m_rs.Size;
					uint INTTot = FetchCount;

					if (!b_batch && (FetchCount > uintCount))
					{
						if (start > 0)
						{
							FetchCount = Convert.ToUInt32(start) + uintCount;
						}
						else
						{
							FetchCount = uintCount;
						}
					}

					int LocalSession = 0;
					string s = "";
					mengine60.mengine60 engine = new mengine60.mengine60();
					string utf_data = "";
					// The utfnotation setting "kd" selects NFKD normalization; anything else
					// selects NFC.
					cxmlini.GetSettings(m_help.XMLPath(), "settings", "utfnotation", "kd", ref utf_data);

					if (utf_data == "kd")
					{
						engine.UTFNormalization = System.Text.NormalizationForm.FormKD;
					}
					else
					{
						engine.UTFNormalization = System.Text.NormalizationForm.FormC;
					}

					if (INTTot > uintCount)
					{
						this.lbSearchStatus.StringValue = INTTot.ToString() + " records were located -- " + FetchCount.ToString() + " were retrieved.";
					}
					else
					{
						this.lbSearchStatus.StringValue = INTTot.ToString() + " records were located -- " + INTTot.ToString() + " were retrieved.";
					}

					m_help.DoEvents();

					// pfound grows only on fresh non-batch searches. Batch searches cap the fetch
					// at the limit.
					if (b_batch == false)
					{
                        if (start == 0)
						{
							this.pfound += (int)m_rs.Size;
						}
					}
					else if (FetchCount > uintCount)
					{
						FetchCount = uintCount;
					}

					_record = new List<string>();

                    // linkedindex follows the result position i, and the reads of _record below
                    // use it as their index.
                    int linkedindex = (int)tableController.GetRowCount(tableResults) - 1;
					for (uint i = Convert.ToUInt32(start); i < FetchCount; i++)
					{
                        linkedindex = (int) i;
						if (i < INTTot)
						{
							if (_stop)
							{
								break;
							}

							System.Byte[] Data = m_rs[i].Content;
							bool isUTF = false;
							string test = "";
							// Bytes recognized as UTF-8 are kept byte-for-byte as a 1252 string,
							// while test holds the decoded UTF-8 text that is used for display.
							if (engine.RecognizeUTF8(Data) == 1)
							{
								test = System.Text.Encoding.UTF8.GetString(Data);
								_record.Add(System.Text.Encoding.GetEncoding(1252).GetString(Data));
								isUTF = true;
							}
							else if (_DB.Syntax.ToLower().IndexOf("marc") > -1 || m_help.IsMARCString(System.Text.Encoding.GetEncoding(1252).GetString(Data)))
							{
								//If this is set to unicode (ckUnicode.State == NSCellStateValue.On)
								if (ckUnicode.State == NSCellStateValue.On)
								{
									int outvalue = 0;
									string tempValue = "";

									// With Unicode on, the marc8 choice ("0") breaks the record
									// with mode 4. Other charsets are decoded with that code page,
									// broken with mode 1 and converted. ReadMnemonicString then
									// compiles the text back to MARC, and its UTF-8 bytes are
									// stored as a 1252 string.
									if (charValues == "0")
									{
										tempValue = engine.MarcBreak(System.Text.Encoding.GetEncoding(1252).GetString(Data), 4, out outvalue);
									}
									else
									{
										int count = 0;
										string temp = "";
										try
										{
											temp = engine.MarcBreak(System.Text.Encoding.GetEncoding(Convert.ToInt32(charValues)).GetString(Data), 1, out count);
										}
										catch (Exception er)
										{
											m_help.MessageBox(this, "Error Processing returned record...stopping.\nException: \n" + er, "Z39.50 Error");
											return;
										}
                                        byte[] temp_bytes = System.Text.Encoding.GetEncoding(Convert.ToInt32(charValues)).GetBytes(temp);
                                        byte[] temp_new_bytes = Encoding.Convert(System.Text.Encoding.GetEncoding(Convert.ToInt32(charValues)), Encoding.UTF8, temp_bytes);
                                        tempValue = System.Text.Encoding.GetEncoding(Convert.ToInt32(charValues)).GetString(temp_new_bytes);
                                    }
                                    tempValue = engine.ReadMnemonicString(tempValue, out LocalSession, 2);
                                    byte[] bytes = Encoding.UTF8.GetBytes(tempValue);
                                    test = System.Text.Encoding.UTF8.GetString(bytes);
									_record.Add(Encoding.GetEncoding(1252).GetString(bytes));
									isUTF = true;
								}
								else
								{
									_record.Add(System.Text.Encoding.GetEncoding(1252).GetString(Data));
									test = _record[linkedindex];
								}
							}
							else
							{
								// Non-MARC text is converted from 1252 to UTF-8 when Unicode is
								// on, and the resulting bytes are stored as a 1252 string.
								if (ckUnicode.State == NSCellStateValue.On)
								{
									string temp = "";
									temp = System.Text.Encoding.GetEncoding(1252).GetString(Data);
									byte[] bytes = System.Text.Encoding.GetEncoding(1252).GetBytes(temp);
									byte[] new_b = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding(1252), System.Text.Encoding.UTF8, bytes);
									test = System.Text.Encoding.UTF8.GetString(new_b);
									_record.Add(System.Text.Encoding.GetEncoding(1252).GetString(new_b));
									isUTF = true;
								}
								else
								{
									_record.Add(System.Text.Encoding.GetEncoding(1252).GetString(Data));
									test = _record[linkedindex];
								}
							}

							// MARC records get their title from the field named in txtTitleField.
							// The break mode is 2 for UTF-8 data, 1 when the diacritics setting is
							// "1", and 2 otherwise.
							if (_DB.Syntax.ToLower().IndexOf("marc") > -1 || m_help.IsMARCString(test))
							{
								if (_record[linkedindex].Length > 0)
								{
									try
									{

										string divalue = "1";
										cxmlini.GetSettings(m_help.XMLPath(), "settings", "diacritics", "1", ref divalue);
										if (isUTF)
										{
											s = engine.MarcBreak(test, 2, out LocalSession);
										}
										else if (divalue == "1")
										{
											s = engine.MarcBreak(test, 1, out LocalSession);
										}
										else
										{
											s = engine.MarcBreak(test, 2, out LocalSession);
										}
											
										data = s;
										// With no matching field, the row shows the raw record,
										// cut to its first 255 characters.
										s = this.ExtractTitle(s, this.txtTitleField.StringValue);
										if (s == "")
										{
											if (_record[linkedindex].Length > 255)
											{
												s = _record[linkedindex].Substring(0, 255);
											}
											else
											{
												s = _record[linkedindex];
											}
										}

                                        // The source column shows the database name. With IsAlma
                                        // set it shows "CZ" when the broken record contains
                                        // "$a(EXLCZ)" and "IZ" otherwise.
                                        if (!this.IsAlma)
                                        {
                                            tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), s, this._DB.Name, "", "", "", "", "", "", ""));
                                        }
                                        else
                                        {
                                            if (data.IndexOf("$a(EXLCZ)") > -1)
                                            {
                                                tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), s, "CZ", "", "", "", "", "", "", ""));
                                            }
                                            else
                                            {
                                                tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), s, "IZ", "", "", "", "", "", "", ""));
                                            }
                                        }
									}
									catch
									{
										// If building the row fails, a fallback row is added from
										// the raw record: cut to 255 characters, a placeholder
										// message for an empty record, or the whole text.
										if (_record[linkedindex].Length > 255)
										{
                                            if (!this.IsAlma)
                                            {
                                                tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), _record[linkedindex].Substring(0, 255), this._DB.Name, "", "", "", "", "", "", ""));
                                            }
                                            else
                                            {
                                                if (data.IndexOf("$a(EXLCZ)") > -1)
                                                {
                                                    tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), s, "CZ", "", "", "", "", "", "", ""));
                                                }
                                                else
                                                {
                                                    tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), s, "IZ", "", "", "", "", "", "", ""));
                                                }
                                            }
										}
										else if (_record[linkedindex].Length == 0)
										{
                                            tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), "No record provided for this format by the server.", this._DB.Name, "", "", "", "", "", "", ""));
                                        }
                                        else
                                        {
                                            if (!this.IsAlma)
                                            {
                                                tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), _record[linkedindex], this._DB.Name, "", "", "", "", "", "", ""));
                                            }
                                            else
                                            {
                                                if (data.IndexOf("$a(EXLCZ)") > -1)
                                                {
                                                    tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), s, "CZ", "", "", "", "", "", "", ""));
                                                }
                                                else
                                                {
                                                    tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), s, "IZ", "", "", "", "", "", "", ""));
                                                }
                                            }
										}
									}
								}
							}
							else
							{
								Regex r = null;
								string p = "";
                                // XML or MODS text shows the content between the first opening and
                                // closing tags ending in "title>"; without a match the first 255
                                // characters are shown.
                                if (_record[linkedindex].IndexOf("<?xml") > -1 || _record[linkedindex].IndexOf("<mods") > -1)
                                {
                                    r = new Regex("(\\<*.:?title\\>)(.*)(\\<\\/*.:?title\\>)");
                                    if (r.Match(_record[linkedindex]).Length > 0)
                                    {
                                        p = r.Matches(_record[linkedindex])[0].Groups[2].Value;
                                    }

                                    if (p != "")
                                    {
                                        tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), p, this._DB.Name, "", "", "", "", "", "", ""));
                                    }
                                    else
                                    {
                                        tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), _record[linkedindex].Substring(0, 255), this._DB.Name, "", "", "", "", "", "", ""));
                                    }
                                }
                                else if (_record[linkedindex].Length > 255)
								{
                                    tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), _record[linkedindex].Substring(0, 255), this._DB.Name, "", "", "", "", "", "", ""));
                                }
                                else if (_record[linkedindex].Length == 0)
								{
                                    tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), "No record provided for this format by the server.", this._DB.Name, "", "", "", "", "", "", ""));
                                }
                                else
                                {
                                    tableController.Add(new TObject(tableController.GetRowCount(tableResults).ToString(), _record[linkedindex], this._DB.Name, "", "", "", "", "", "", ""));
                                }
                            }
						}

						else
						{
							// Positions at or beyond the server total end the search at once.
							return;
						}
					}
					// The next continuation offset is start plus the limit.
					this._jumpto = start + Convert.ToInt32(uintCount);
					con.Dispose();
				}

				catch (Zoom.Net.Bib1Exception er)
				{
                    // Each Zoom exception type gets its own text. In batch mode no dialog appears
                    // and only a label is updated.
                    if (gsuppress == false)
                    {
                        if (b_batch == false)
                        {
                            m_help.MessageBox(this, "Search Failed on Server: " + er.Message, "Z39.50 Error");
                        }
                        this.lbSearchStatus.StringValue = "Search Failed: + " + er.Message;
                    }
				}


				catch (Zoom.Net.ConnectionTimeoutException er)
				{
                    if (gsuppress == false)
                    {
                        if (b_batch == false)
                        {
                            m_help.MessageBox(this, "Connection has timed out: \n" + er.Message, "Z39.50 Error");
                        }
                        this.lbSearchStatus.StringValue = "Connection has timed out";
                    }
				}


				catch (Zoom.Net.ConnectionUnavailableException er)
				{
                    if (gsuppress == false)
                    {
                        if (b_batch == false)
                        {
                            m_help.MessageBox(this, "Connection is currently unavailable: \n" + er.Message, "Z39.50 Error");
                        }
                        this.lbSearchStatus.StringValue = "Connection is currently unavailable";
                    }
				}


				catch (Zoom.Net.InitRejectedException er)
				{
                    if (gsuppress == false)
                    {
                        if (b_batch == false)
                        {
                            m_help.MessageBox(this, "Init Request Rejected: \n" + er.Message, "Z39.50 Error");
                        }
                        this.lbSearchStatus.StringValue = "Init Request Rejected";
                    }
				}


				catch (Zoom.Net.InvalidQueryException er)
				{
                    if (gsuppress == false)
                    {
                        if (b_batch == false)
                        {
                            m_help.MessageBox(this, "Invalid Query Exception: \n" + er.Message, "Z39.50 Error");
                        }
                        this.lbSelectedDatabase.StringValue = "Invalid Query Exception.";
                    }
				}


				catch (Zoom.Net.QueryException er)
				{
                    if (gsuppress == false)
                    {
                        if (b_batch == false)
                        {
                            m_help.MessageBox(this, "Query Exception (likely an invalid query):\n " + er.Message, "Z39.50 Error");
                        }
                        this.lbSelectedDatabase.StringValue = "Query Exception (likely an invalid query)";
                    }
				}


				catch (Zoom.Net.ZoomImplementationException er)
				{
                    if (gsuppress == false)
                    {
                        if (b_batch == false)
                        {
                            m_help.MessageBox(this, "Zoom Implementation exception: \n" + er.Message, "Z39.50 Error");
                        }
                        this.lbSearchStatus.StringValue = "Zoom Implementation exception";
                    }
				}
			}
		}

        private string ExtractTitle(string sMARC, string sField)
		{
			// Returns the text of the first mnemonic line whose tag (characters 1 to 3) equals
			// sField, from position 10 on: "=245  10$aMoby Dick /$cby X" with "245" gives "Moby
			// Dick /$cby X". Carriage returns are removed first, lines of 10 or fewer characters
			// are ignored, and no match gives "".
			sMARC = sMARC.Replace("\r", "");
			string[] tempStr = sMARC.Split("\n".ToCharArray());
			for (int mCount = 0; mCount < tempStr.Length; mCount++)
			{
				if (tempStr[mCount].Length > 10)
				{
					if (tempStr[mCount].Substring(1, 3) == sField)
					{
						return tempStr[mCount].Substring(10);
					}
				}
			}
			return "";
		}

		private string GetAttribute1(string s)
		{
			// Maps a query-type label, case-insensitively, to its prefix-query use attribute. "raw
			// (adv.)" maps to "" so raw text goes out unchanged, and any other label maps to
			// "none", which callers treat as invalid.
			switch (s.ToLower())
			{
				case "title":
					return "@attr 1=4";
				case "author":
					return "@attr 1=1003";
				case "subject":
					return "@attr 1=21";
				case "isbn":
					return "@attr 1=7";
				case "issn":
					return "@attr 1=8";
				case "record number":
					return "@attr 1=12";
				case "keyword":
					return "@attr 1=1016";
				case "raw (adv.)":
					return "";
				default:
					return "none";
			}
		}

		private void SRUSingleSearch()
		{
			// Searches with the text in txtQuery from position 1.
			this.SRUSingleSearch(this.txtQuery.StringValue, 1, false);
		}

		private void SRUSingleSearch(string squery, int start, bool b_batch=false)
		{
			// Runs one SRU search against _DB. It builds the query from the form or squery, sends
			// it through a new sru client, and adds one row and one _record entry for each
			// returned record.
			helpers m_help = new helpers();

			string query = squery;

			string hold_strQuery1 = "";
			string hold_strQuery2 = "";

			_record = null;
			if (_DB.Name == "" || _DB.Host == "")
			{
				m_help.MessageBox(this, "No database is currently selected.");
				return;
			}

			if (GetAttribute1(this.list_query_type.StringValue).Trim().ToLower() == "none")
			{
				m_help.MessageBox(this, "------------------ is not a valid search attribute.", "Z39.50 Error");
				return;
			}

			this.lbSearchStatus.StringValue = "";

			string strCount = this.txtRecordLimit.StringValue;
			int uintCount = 0;
			// A blank or unparsable limit, or 0, falls back to the saved "limit" setting, which
			// defaults to "10".
			if (strCount.Trim().Length > 0)
			{
				try
				{
					uintCount = Convert.ToInt32(strCount);
				}
				catch
				{
					uintCount = 0;
				}
			}

			if (uintCount == 0)
			{
				cxmlini.BatchGetSettings(m_help.MEBatchPath(), "config", "limit", "10", ref strCount);
				uintCount = Convert.ToInt32(strCount);
			}

			if (GetAttribute1(this.list_query_type.StringValue).Trim().ToLower() == "none")
			{
				return;
			}

			// The form terms are stripped of outer quotes and re-quoted. squery, when given,
			// overrides them below using the same tab split as SingleSearch.
			string qs1 = this.txtQuery.StringValue.Trim('"');
			string qs2 = this.txtKeyword2.StringValue.Trim('"');

			hold_strQuery1 = this.txtQuery.StringValue;
			hold_strQuery2 = this.txtKeyword2.StringValue;
			if (qs1.Trim().Length > 0)
			{
				qs1 = QuoteString(qs1);
			}

			if (qs2.Trim().Length > 0)
			{
				qs2 = QuoteString(qs2);
			}

			if (string.IsNullOrEmpty(squery) == false)
			{
				if (squery.IndexOf("\t") > -1)
				{
					string[] split = squery.Split("\t".ToCharArray());

					if (split[0].Trim().Length > 0)
					{
						qs1 = QuoteString(split[0]);
						hold_strQuery1 = split[0];
					}

					qs2 = QuoteString(split[1]);
					hold_strQuery2 = split[1];
				}
				else
				{
					qs1 = QuoteString(squery);
					hold_strQuery1 = query;
				}
			}

			if (qs1.Trim().Length > 0)
			{
				// Raw queries send the first term exactly as typed, unquoted.
				if (this.list_query_type.StringValue == "Raw (Adv.)")
				{
					if (string.IsNullOrEmpty(hold_strQuery1) == false)
					{
						query = hold_strQuery1;
					}
				}
				else
				{
					// In the bath vocabulary, Record Number and Keyword map to bath.any and other
					// labels to bath.<label>: "Title" gives bath.title="moby dick".
					if (_DB.Search_Structure == "bath")
					{
						if (this.list_query_type.StringValue == "Record Number" || this.list_query_type.StringValue == "Keyword")
						{
							query = "bath.any=" + qs1;
						}
						else
						{
							query = "bath." + this.list_query_type.StringValue.ToLower() + "=" + qs1;
						}
					}
					else if (_DB.Search_Structure == "srw")
					{
						switch (this.list_query_type.StringValue.ToLower())
						{
							case "title":
								query = "srw.ti=" + qs1;
								break;

							case "author":
								query = "srw.au=" + qs1;
								break;

							case "subject":
								query = "srw.su=" + qs1;
								break;

							case "record number":
								query = "srw.no=" + qs1;
								break;

							case "keyword":
								query = "srw.kw=" + qs1;
								break;

							default:
								query = "srw.ti=" + qs1;
								break;
						}
					}
					else if (_DB.Search_Structure.IndexOf(";") > -1)
					{
						string[] values = _DB.Search_Structure.Split(";".ToCharArray());

						foreach (string str in values)
						{
							if (str.StartsWith(this.list_query_type.StringValue.ToLower()))
							{
								query = str.Split("=".ToCharArray())[1] + "=" + qs1;
							}
						}
					}
					else
					{
						// The default vocabulary uses title, creator, subject and identifier;
						// keyword and unknown labels fall back to title.
						switch (this.list_query_type.StringValue.ToLower())
						{
							case "title":
								query = "title=" + qs1;
								break;

							case "author":
								query = "creator=" + qs1;
								break;

							case "subject":
								query = "subject=" + qs1;
								break;

							case "record number":
								query = "identifier=" + qs1;
								break;

							default:
								query = "title=" + qs1;
								break;
						}
					}
				}
			}

			if (qs2.Trim().Length > 0)
			{
				if (qs1.Trim().Length > 0)
				{
					// The second term is joined with and, or or not. An unset conditional (-1)
					// counts as and, and no joiner is added when there is no first term.
					int ci = (int)this.cmdConditional.SelectedIndex;
					if (ci == -1)
					{
						ci = 0;
					}

					switch (ci)
					{
						case 0:
							query += " and ";
							break;

						case 1:
							query += " or ";
							break;

						case 2:
							query += " not ";
							break;
					}
				}

				if (this.cmdAttribute2.StringValue == "Raw (Adv.)")
				{
					if (string.IsNullOrEmpty(hold_strQuery2) == false)
					{
						query += hold_strQuery2;
					}
				}
				else
				{
					if (_DB.Search_Structure == "bath")
					{
						if (this.cmdAttribute2.StringValue == "Record Number" || this.cmdAttribute2.StringValue == "Keyword")
						{
							query = query + "bath.any=" + qs2;
						}
						else
						{
							query = query + "bath." + this.cmdAttribute2.StringValue.ToLower() + "=" + qs2;
						}
					}
					else if (_DB.Search_Structure == "srw")
					{
						switch (this.cmdAttribute2.StringValue.ToLower())
						{
							case "title":
								query = query + "srw.ti=" + qs2;
								break;

							case "author":
								query = query + "srw.au=" + qs2;
								break;

							case "subject":
								query = query + "srw.su=" + qs2;
								break;

							case "record number":
								query = query + "srw.no=" + qs2;
								break;

							case "keyword":
								query = query + "srw.kw=" + qs2;
								break;

							default:
								query = query + "srw.ti=" + qs2;
								break;
						}
					}
					else if (_DB.Search_Structure.IndexOf(";") > -1)
					{
						string[] values = _DB.Search_Structure.Split(";".ToCharArray());

						foreach (string str in values)
						{
							if (str.StartsWith(this.cmdAttribute2.StringValue.ToLower()))
							{
								query = query + str.Split("=".ToCharArray())[1] + "=" + qs2;
							}
						}
					}
					else
					{
						switch (this.cmdAttribute2.StringValue.ToLower())
						{
							case "title":
								query = query + "title=" + qs2;
								break;

							case "author":
								query = query + "creator=" + qs2;
								break;

							case "subject":
								query = query + "subject=" + qs2;
								break;

							case "record number":
								query = query + "identifier=" + qs2;
								break;
							default:
								query = query + "title=" + qs2;
								break;
						}
					}
				}
			}

			// A new client per search clears any earlier response, which the holdings handler also
			// reads.
			this.objSRU = new sru.sru();
			this.objSRU.RecordSet.Clear();
			this.lbSearchStatus.StringValue = "Querying database -- Please wait";
			m_help.DoEvents();

			this.objSRU.baseURL = this._DB.Host;
			this.objSRU.Version = this._DB.Structure;
			this.objSRU.addedHTMLParams = this._DB.AddParams;

			string autoproxy = "";
			cxmlini.BatchGetSettings(m_help.MEBatchPath(), "config", "proxy", "", ref autoproxy);
			string sproxy = "";
			cxmlini.BatchGetSettings(m_help.MEBatchPath(), "config", "auto_detect", "0", ref sproxy);

            bool SruResult;

            // The structure value doubles as the SRU version, and the extra parameters go to the
            // client. The proxy settings read just above are not passed to the client.
            SruResult = this.objSRU.sruQuery(query, start, uintCount, this._DB.Syntax);
            
            bool like_alma = false;

			if (SruResult)
			{
                // _record is created only when start is 1, the value DoQuery passes for a fresh
                // search.
                if (start == 1)
                {
					this._record = new List<string>();
                }


				// Each row shows its position within this response and the title the client
				// extracted. With IsAlma set, records containing "(EXLCZ)" are tagged "CZ" and all
				// others "IZ".
				for (int i = 0; i < this.objSRU.RecordSet.Count; i++)
				{
                    TObject t = new TObject("", "", "", "", "", "", "", "", "", "");
                    t.column1 = i.ToString();
                    t.column2 = (string)this.objSRU.title[i];
					if (this.IsAlma)
					{
						if (((string)this.objSRU.RecordSet[i]).IndexOf("(EXLCZ)") > -1)
						{
							t.column3 = "CZ";
							like_alma = true;
						}
						else
						{
							t.column3 = "IZ";
						}
					}
                    tableController.Add(t);

                    this._record.Add((string)this.objSRU.RecordSet[i]);
				}

                this.lbSearchStatus.StringValue = this.objSRU.RecordSet.Count.ToString() + " records of " + this.objSRU.RetrievedRecords + " have been downloaded.";

			}
			else
			{
				m_help.MessageBox(this, "Query Error");
			}
        }

        private string ProcessModsText(string v, bool IsMARC = false)
        {
            // Wraps one MODS fragment in a collection element, writes it to a temp file as UTF-8
            // without a BOM, and converts it to MARC with the MODS-to-MARC stylesheet. With IsMARC
            // false the MARC is broken into mnemonic text read as UTF-8; with IsMARC true the
            // binary MARC is read as code page 1252. A failed conversion returns "".
            helpers m_Help = new helpers();
            string inputfile = m_Help.GenerateTempFile();
            string outputfile = m_Help.GenerateTempFile();

            string data = "";
            string cheader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<modsCollection xmlns:xlink=\"http://www.w3.org/1999/xlink\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.loc.gov/mods/v3\" xsi:schemaLocation=\"http://www.loc.gov/mods/v3 http://www.loc.gov/standards/mods/v3/mods-3-7.xsd\">";
            string cfooter = "</modsCollection>";
            StreamWriter sw = new StreamWriter(inputfile, false, new System.Text.UTF8Encoding(false));
            sw.Write(cheader + v + cfooter);
            sw.Flush();
            sw.Close();

            {
                mengine60.mengine60 m_engine = m_Help.CreateMARCEngine();
                int ynout = 0;
                string internalXSLT = m_Help.XSLTPath() + "MODS2MARC21slim.xsl";
                string marcxmlPath = null;
                cxmlini.GetSettings(m_Help.XMLPath(), "xslt", "marcxml", "", ref marcxmlPath);
                // A blank or missing stylesheet path from the settings falls back to the bundled
                // MARCXML-to-mnemonic stylesheet.
                if (marcxmlPath.Trim() == "" || !System.IO.File.Exists(marcxmlPath))
                {
                    marcxmlPath = m_Help.XSLTPath() + "MARC21slim2Mnemonic.xsl";
                }

                if (m_engine.ReadXMLtoMARC(ref inputfile, ref outputfile, ref internalXSLT, ref marcxmlPath, out ynout) > -1)
                {
                    if (IsMARC == false)
                    {
                        // inputfile is reused as the mnemonic output once the MARC file exists.
                        if (m_engine.ReadMarc(ref outputfile, ref inputfile, out ynout) > 0)
                        {
                            data = System.IO.File.ReadAllText(inputfile, System.Text.Encoding.UTF8);
                        }
                    }
                    else
                    {
                        data = File.ReadAllText(outputfile, Encoding.GetEncoding(1252));
                    }
                }
            }

            // Both temp files are removed; a failure to delete is ignored.
            if (System.IO.File.Exists(inputfile))
            {
                try { System.IO.File.Delete(inputfile); } catch { }
            }

            if (System.IO.File.Exists(outputfile))
            {
                try { System.IO.File.Delete(outputfile); } catch { }
            }
            return data;
        }


        /// <summary>
        /// Helper function to convert SRU to Mnemonic
        /// </summary>
        /// <param name="v"></param>
        /// <param name="IsMARC"></param>
        /// <returns></returns>
        private string ProcessSRUText(string v, bool IsMARC=false)
        {
            // Same pipeline as ProcessModsText, but the fragment is wrapped as a MARCXML
            // collection and converted directly, with no stylesheet path. DoQuery uses IsMARC true
            // to store binary MARC; the view, download and holdings handlers use the mnemonic
            // form.
            helpers m_Help = new helpers();
            string inputfile = m_Help.GenerateTempFile();
            string outputfile = m_Help.GenerateTempFile();

			string data = "";
			string cheader = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.loc.gov/MARC21/slim http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd\">";
			string cfooter = "</marc:collection>";
            StreamWriter sw = new StreamWriter(inputfile, false, new System.Text.UTF8Encoding(false));
            sw.Write(cheader + v + cfooter);
            sw.Flush();
            sw.Close();

            {
                mengine60.mengine60 m_engine = m_Help.CreateMARCEngine();
                int ynout = 0;
                if (m_engine.ReadMARCXMLtoMARC(ref inputfile, ref outputfile, out ynout) > -1)
                {
                    if (IsMARC == false)
                    {
                        if (m_engine.ReadMarc(ref outputfile, ref inputfile, out ynout) > 0)
                        {
                            data = System.IO.File.ReadAllText(inputfile, System.Text.Encoding.UTF8);
                        }
                    }
                    else
                    {
                        data = File.ReadAllText(outputfile, Encoding.GetEncoding(1252));
                    }
                }
            }

            if (System.IO.File.Exists(inputfile))
            {
                try { System.IO.File.Delete(inputfile); } catch { }
            }

            if (System.IO.File.Exists(outputfile))
            {
                try { System.IO.File.Delete(outputfile); } catch { }
            }

            return data;
        }

        private string QuoteString(string s)
        {
            // Only outer quotes are stripped before wrapping, so "\"moby\"" and "moby" both become
            // "\"moby\"".
            s = s.Trim('"');
            s = '"' + s + '"';

            return s;
        }

        /// <summary>
        /// Chooses the XML wrapper that WriteXMLRecord writes around records; none writes a record
        /// with no header or footer.
        /// </summary>
        public enum XMLTYPES { none, mods3, dc, marc21xml }

        private bool WriteXMLRecord(string sfilename, XMLTYPES xtype, string sXML, bool Overwrite, bool bWriteAsMARC=false)
        {
            // Writes one record to sfilename. As XML: with Overwrite false and an existing file,
            // the record is spliced in before the closing collection tag; otherwise the file is
            // rewritten with header, record and footer. As MARC, the record is converted from
            // MARCXML and either appended or written over the file.
            helpers m_help = new helpers();
            string cheader = "";
            string cfooter = "";
            if (bWriteAsMARC == false)
            {
                switch (xtype)
                {
                    case XMLTYPES.dc:
                        cheader = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<dc xmlns:dc=\"http://purl.org/dc/elements/1.1\">";
                        cfooter = "</dc>";
                        break;
                    case XMLTYPES.marc21xml:
                        cheader = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.loc.gov/MARC21/slim http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd\">";
                        cfooter = "</marc:collection>";
                        break;
                    case XMLTYPES.mods3:
                        cheader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<modsCollection xsi:schemaLocation=\"http://www.loc.gov/mods/v3 http://www.loc.gov/standards/mods/v3/mods-3-0.xsd\" xmlns=\"http://www.loc.gov/mods/v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                        cfooter = "</modsCollection>";
                        break;
                }


                //appending to XML files.
                string tmp_val = "";
                int cval = 0;
                // Append splice: the last 30 bytes are read and the closing tag is found in them.
                // The writer then seeks to that tag and writes the record plus the footer over the
                // old footer. For a 1000-byte file whose tag sits 11 characters into that tail,
                // writing starts at 1000 - (30 - 11) = 981.
                if (Overwrite == false && File.Exists(sfilename))
                {
                    //get the ending string
                    System.IO.StreamReader sr = new System.IO.StreamReader(sfilename, Encoding.UTF8);
                    sr.BaseStream.Seek(sr.BaseStream.Length - 30, SeekOrigin.Begin);
                    tmp_val = sr.ReadToEnd();
                    sr.Close();

                    if (tmp_val.IndexOf("</marc:collection>") > -1)
                    {
                        cval = tmp_val.IndexOf("</marc:collection>");
                    }
                    else if (tmp_val.IndexOf("</modsCollection>") > -1)
                    {
                        cval = tmp_val.IndexOf("</modsCollection>");
                    }
                    else if (tmp_val.IndexOf("</dc>") > -1)
                    {
                        cval = tmp_val.IndexOf("</dc>");
                    }
                    else
                    {
                        // A file whose tail holds none of the three closing tags is left
                        // untouched, and the method returns false.
                        m_help.MessageBox(this, "Source file doesn't appear to match data type...stopping");
                        return false;
                    }

                    FileStream fs = new FileStream(sfilename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    fs.Seek(fs.Length - (30 - cval), SeekOrigin.Begin);
                    StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);

                    sw.Write(sXML + cfooter);
                    sw.Close();
                    fs.Close();
                }
                else
                {
                    StreamWriter sw = new StreamWriter(sfilename, false, System.Text.Encoding.UTF8);
                    sw.Write(cheader + sXML + cfooter);
                    sw.Close();
                }
                return true;
            }
            else
            {
                cheader = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.loc.gov/MARC21/slim http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd\">";
                cfooter = "</marc:collection>";

                bool bchk_val;
                // For MARC output, Overwrite true truncates the file and false appends.
                if (Overwrite == true)
                {
                    bchk_val = false;
                }
                else
                {
                    bchk_val = true;
                }

                //Need to convert the data to a temporary file.
                string temp_path = System.IO.Path.GetTempFileName();
                string temp_path2 = System.IO.Path.GetTempFileName();

                UTF8Encoding enc = new UTF8Encoding(false);
                StreamWriter sw = new StreamWriter(temp_path, false, enc);
                sw.WriteLine(cheader + sXML + cfooter);

                sw.Close();

                int cvalue = 0;
                string ln = "";
                mengine60.mengine60 engine = new mengine60.mengine60();

                // The record is wrapped as MARCXML in a temp file and converted to MARC. The
                // result is read and written with code page 1252, and a conversion result of 0 or
                // less returns false without writing anything.
                if ((engine.ReadMARCXMLtoMARC(ref temp_path, ref temp_path2, out cvalue) > 0))
                {
                    string tmp_value = "";
                    StreamReader sr = new StreamReader(temp_path2, Encoding.GetEncoding(1252));
                    tmp_value = sr.ReadToEnd();
                    sr.Close();
                    ln = tmp_value;
                    //If needed, save the information in one large output stream of MRC data
                    StreamWriter sw2 = new StreamWriter(sfilename, bchk_val, Encoding.GetEncoding(1252));
                    sw2.Write(ln);
                    sw2.Close();
                    return true;

                }
            }

            return false;
        }

		/// <summary>
		/// Typed access to the window created from the nib.
		/// </summary>
		public new frmZ3950 Window
		{
			get { return (frmZ3950)base.Window; }
		}

		/// <summary>
		/// Nib outlets. ckBatchSearch switches DoQuery between a single query and a file of
		/// queries.
		/// </summary>
		[Outlet]
		private AppKit.NSButton ckBatchSearch { get; set; }

		/// <summary>
		/// When ticked, DoQuery stores MARCXML and MODS results as binary MARC.
		/// </summary>
		[Outlet]
		private AppKit.NSButton ckConvert2MARC { get; set; }

		[Outlet]
		private AppKit.NSButton ckUnicode { get; set; }

		[Outlet]
		private AppKit.NSComboBox cmdAttribute2 { get; set; }

		[Outlet]
		private AppKit.NSButton cmdBatchSave { get; set; }

		[Outlet]
		private AppKit.NSButton cmdClose { get; set; }

		/// <summary>
		/// Its selected index picks and, or or not for joining the two search terms.
		/// </summary>
		[Outlet]
		private AppKit.NSComboBox cmdConditional { get; set; }

		[Outlet]
		private AppKit.NSButton cmdDownloadHoldings { get; set; }

		[Outlet]
		private AppKit.NSButton cmdDownloadRecords { get; set; }

		[Outlet]
		private AppKit.NSButton cmdOpenBatchFile { get; set; }

		[Outlet]
		private AppKit.NSButton cmdSearch { get; set; }

		[Outlet]
		private AppKit.NSButton cmdViewRecords { get; set; }

		[Outlet]
		private AppKit.NSTextField lbSearchStatus { get; set; }

		[Outlet]
		private AppKit.NSTextField lbSelectedDatabase { get; set; }

		[Outlet]
		private AppKit.NSTextField lbServerChar { get; set; }

		/// <summary>
		/// The server character set that SingleSearch decodes with when Unicode is on.
		/// </summary>
		[Outlet]
		private AppKit.NSComboBox list_CharacterSet { get; set; }

		[Outlet]
		private AppKit.NSComboBox list_query_type { get; set; }

		[Outlet]
		private AppKit.NSMenuItem mnuSettingsEditCurrentDatabase { get; set; }

		[Outlet]
		private AppKit.NSMenuItem mnuSettingsModifyDatabase { get; set; }

		[Outlet]
		private AppKit.NSMenuItem mnuSettingsSelectDatabase { get; set; }

		[Outlet]
		private AppKit.NSMenuItem mnuZ3950Preferences { get; set; }

		/// <summary>
		/// Results table; its row indexes are the indexes used into _recordlist.
		/// </summary>
		[Outlet]
		private AppKit.NSTableView tableResults { get; set; }

		[Outlet]
		private AppKit.NSScrollView tableView { get; set; }

		[Outlet]
		private AppKit.NSTextView txtBatchResults { get; set; }

		/// <summary>
		/// Batch output file path, set by the batch save button.
		/// </summary>
		[Outlet]
		private AppKit.NSTextField txtBatchSearchPath { get; set; }

		[Outlet]
		private AppKit.NSTextField txtKeyword2 { get; set; }

		/// <summary>
		/// Holds the search text, or in batch mode the path of the query file.
		/// </summary>
		[Outlet]
		private AppKit.NSTextField txtQuery { get; set; }

		/// <summary>
		/// Record limit per database; SingleSearch requires it to parse as an unsigned integer.
		/// </summary>
		[Outlet]
		private AppKit.NSTextField txtRecordLimit { get; set; }

		/// <summary>
		/// Tag of the field whose text ExtractTitle shows as the row title.
		/// </summary>
		[Outlet]
		private AppKit.NSTextField txtTitleField { get; set; }

		[Outlet]
		private AppKit.NSScrollView txtView { get; set; }

		private void ReleaseDesignerOutlets()
		{
			// Disposes each outlet that is still set and clears the reference, so a second call
			// does nothing.
			if (ckConvert2MARC != null)
			{
				ckConvert2MARC.Dispose();
				ckConvert2MARC = null;
			}

			if (txtKeyword2 != null)
			{
				txtKeyword2.Dispose();
				txtKeyword2 = null;
			}

			if (ckBatchSearch != null)
			{
				ckBatchSearch.Dispose();
				ckBatchSearch = null;
			}

			if (ckUnicode != null)
			{
				ckUnicode.Dispose();
				ckUnicode = null;
			}

			if (cmdAttribute2 != null)
			{
				cmdAttribute2.Dispose();
				cmdAttribute2 = null;
			}

			if (cmdBatchSave != null)
			{
				cmdBatchSave.Dispose();
				cmdBatchSave = null;
			}

			if (cmdClose != null)
			{
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (cmdConditional != null)
			{
				cmdConditional.Dispose();
				cmdConditional = null;
			}

			if (cmdDownloadHoldings != null)
			{
				cmdDownloadHoldings.Dispose();
				cmdDownloadHoldings = null;
			}

			if (cmdDownloadRecords != null)
			{
				cmdDownloadRecords.Dispose();
				cmdDownloadRecords = null;
			}

			if (cmdOpenBatchFile != null)
			{
				cmdOpenBatchFile.Dispose();
				cmdOpenBatchFile = null;
			}

			if (cmdSearch != null)
			{
				cmdSearch.Dispose();
				cmdSearch = null;
			}

			if (cmdViewRecords != null)
			{
				cmdViewRecords.Dispose();
				cmdViewRecords = null;
			}

			if (lbSearchStatus != null)
			{
				lbSearchStatus.Dispose();
				lbSearchStatus = null;
			}

			if (lbSelectedDatabase != null)
			{
				lbSelectedDatabase.Dispose();
				lbSelectedDatabase = null;
			}

			if (lbServerChar != null)
			{
				lbServerChar.Dispose();
				lbServerChar = null;
			}

			if (list_CharacterSet != null)
			{
				list_CharacterSet.Dispose();
				list_CharacterSet = null;
			}

			if (list_query_type != null)
			{
				list_query_type.Dispose();
				list_query_type = null;
			}

			if (mnuSettingsEditCurrentDatabase != null)
			{
				mnuSettingsEditCurrentDatabase.Dispose();
				mnuSettingsEditCurrentDatabase = null;
			}

			if (mnuSettingsModifyDatabase != null)
			{
				mnuSettingsModifyDatabase.Dispose();
				mnuSettingsModifyDatabase = null;
			}

			if (mnuSettingsSelectDatabase != null)
			{
				mnuSettingsSelectDatabase.Dispose();
				mnuSettingsSelectDatabase = null;
			}

			if (mnuZ3950Preferences != null)
			{
				mnuZ3950Preferences.Dispose();
				mnuZ3950Preferences = null;
			}

			if (tableResults != null)
			{
				tableResults.Dispose();
				tableResults = null;
			}

			if (tableView != null)
			{
				tableView.Dispose();
				tableView = null;
			}

			if (txtBatchResults != null)
			{
				txtBatchResults.Dispose();
				txtBatchResults = null;
			}

			if (txtBatchSearchPath != null)
			{
				txtBatchSearchPath.Dispose();
				txtBatchSearchPath = null;
			}

			if (txtQuery != null)
			{
				txtQuery.Dispose();
				txtQuery = null;
			}

			if (txtRecordLimit != null)
			{
				txtRecordLimit.Dispose();
				txtRecordLimit = null;
			}

			if (txtTitleField != null)
			{
				txtTitleField.Dispose();
				txtTitleField = null;
			}

			if (txtView != null)
			{
				txtView.Dispose();
				txtView = null;
			}
		}
	}
}
