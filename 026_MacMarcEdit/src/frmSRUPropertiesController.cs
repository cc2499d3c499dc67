/*
 * Edits one SRU service entry in a batch settings file. LoadRecord reads the entry's settings into
 * the window's controls, and the save button writes them back through cxmlini.BatchSaveSettings
 * under service[@id='pid'] before closing. Load and save share pid and two mappings between
 * combo-box positions and stored strings, one for the record schema and one for the search
 * profile, so each pair of switches must stay in step. A custom search profile is kept as
 * semicolon-separated key=value pairs; SetCustom builds it from seven field boxes and
 * LoadCustomProfile splits it back into them. AwakeFromNib wires the buttons and defaults Path
 * only when it is blank.
 */
using Foundation;
using System;
using System.Diagnostics;
using AppKit;

namespace Mac_MarcEdit
{
    [Register("frmSRUPropertiesController")]
    public class frmSRUPropertiesController : NSWindowController
    {
        public frmSRUPropertiesController(IntPtr handle) : base(handle)
        {

        }
        [Export("initWithCoder:")]
        public frmSRUPropertiesController(NSCoder coder) : base(coder)
        {

        }
        /// <summary>
        /// Loads the window from the nib named frmSRUProperties rather than from a coder or a
        /// native handle.
        /// </summary>
        public frmSRUPropertiesController() : base("frmSRUProperties")
        {
        }
        internal frmZ3950Controller pHostController;
        internal frmZ3950ManageDatabasesController pManageHost;
        internal frmPreferencesController pPreferences;
        private string ppath = "";
        /// <summary>
        /// Id of the service entry that every save writes to. It starts at -99, and LoadRecord
        /// replaces it only when the id it receives is numeric, so a non-numeric id leaves the
        /// previous value in place.
        /// </summary>
        internal int pid = -99;
        /// <summary>
        /// Settings file that the save handler writes into. AwakeFromNib fills it from
        /// MEBatchPath() only when it is still blank, so a value set before the window loads is
        /// kept.
        /// </summary>
        public string Path
        {
            get
            {
                return ppath;
            }
            set
            {
                ppath = value;
            }
        }
        public override void AwakeFromNib()
        {
            helpers a = new helpers();
            // Label sizing runs on the window before the base call and before any handler is
            // attached.
            a.SizeLabels(this.Window, null);
            base.AwakeFromNib();
            this.cmdClose.Activated += CmdClose_Activated;
            this.cmdProfileHelp.Activated += CmdProfileHelp_Activated;
            this.cmbProfile.Activated += CmbProfile_Activated;
            this.cmdSave.Activated += CmdSave_Activated;
            this.cmbSchema.Activated += CmbSchema_Activated;
            if (Path.Trim().Length == 0)
            {
                Path = a.MEBatchPath();
            }
        }

        /// <summary>
        /// Shows the show checkbox only for MARCXML-style schemas, matched case-insensitively by
        /// exact name or by containing marcxml or marc21xml. For example, MARCXML Slim keeps it
        /// visible while mods hides it.
        /// </summary>
        private void CmbSchema_Activated(Object sender, EventArgs e)
        {
            var a = this.cmbSchema.StringValue.ToLower();
            if (a == "marcxml" || a == "marc21xml" || a == "unimarcxml" || a == "unimarc21xml")
            {
                this.ckShow.Hidden = false;
            }
            else if (this.cmbSchema.StringValue.ToLower().IndexOf("marcxml") > -1 || this.cmbSchema.StringValue.ToLower().IndexOf("marc21xml") > -1)
            {
                this.ckShow.Hidden = false;
            }
            else
            {
                // The checkbox is unchecked before it is hidden because saving writes show=yes
                // from its state whether or not it is visible.
                this.ckShow.State = NSCellStateValue.Off;
                this.ckShow.Hidden = true;
            }
        }
        /// <summary>
        /// Writes each field of the entry as a separate named setting under the service element
        /// with id pid in Path, then closes the window. No field is validated, so empty boxes are
        /// stored as empty values.
        /// </summary>
        private void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers a = new helpers();
            // The custom string is rebuilt first so that the profile switch below, at index 3,
            // reads the current field boxes rather than an older txtCustomProfile value.
            if (this.cmbProfile.StringValue.ToLower() == "custom")
            {
                this.SetCustom();
            }
            string b = "";
            // Each call picks out the service element by its id attribute with an XPath-style
            // predicate and sets one named setting on it; the type is always stored as sru.
            cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "name", this.txtName.StringValue);
            cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "type", "sru");
            cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "host", this.txtURL.StringValue);
            cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "structure", this.cmbVersion.StringValue);
            cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "addedparams", this.txtAdditionalParams.StringValue);
            // Stored as the literal strings yes or no; LoadRecord treats any value other than no
            // as checked.
            if (this.ckShow.State == NSCellStateValue.On)
            {
                cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "show", "yes");
            }
            else
            {
                cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "show", "no");
            }
            // Positions 0 to 2 map to fixed names that LoadRecord maps back to the same positions.
            // Any other index, including -1 when nothing in the list is selected, stores the combo
            // text as it stands.
            var c = this.cmbSchema.SelectedIndex;
            switch (c)
            {
                case 0:
                    b = "marcxml";
                    break;
                case 1:
                    b = "mods";
                    break;
                case 2:
                    b = "dc";
                    break;
                default:
                    b = this.cmbSchema.StringValue;
                    break;
            }
            cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "syntax", b);
            // Index 3 stores the custom key=value string, and any index outside 0 to 3 falls back
            // to dublin core.
            switch (cmbProfile.SelectedIndex)
            {
                case 0:
                    b = "bath";
                    break;
                case 1:
                    b = "dublin core";
                    break;
                case 2:
                    b = "srw";
                    break;
                case 3:
                    b = this.txtCustomProfile.StringValue;
                    break;
                default:
                    b = "dublin core";
                    break;
            }
            cxmlini.BatchSaveSettings(this.Path, "service[@id='" + pid.ToString() + "']", "search_syntax", b);
            // Closing happens only after every setting above has been written.
            this.Close();
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Opens the SRU configuration help page through the system's default handler for the
        /// address.
        /// </summary>
        private void CmdProfileHelp_Activated(object sender, EventArgs e)
        {
            Process.Start("http://help.example/configuring-an-sru-server");
        }
        private void CmbProfile_Activated(object sender, EventArgs e)
        {
            bool bCustom = false;
            if (this.cmbProfile.StringValue.ToLower() == "custom")
            {
                bCustom = true;
            }
            this.IsCustomEnabled(bCustom);
        }

        /// <summary>
        /// Enables or disables all seven custom field boxes together. The argument is overridden to
        /// true whenever the profile text reads custom in any case, so passing false cannot disable
        /// them while Custom is chosen.
        /// </summary>
        private void IsCustomEnabled(Boolean bShow = false)
        {
            if (this.cmbProfile.StringValue.ToLower() == "custom")
            {
                bShow = true;
            }
            this.txtTitle.Enabled = bShow;
            this.txtAuthor.Enabled = bShow;
            this.txtISSN.Enabled = bShow;
            this.txtISBN.Enabled = bShow;
            this.txtSubject.Enabled = bShow;
            this.txtKeyword.Enabled = bShow;
            this.txtRecNumber.Enabled = bShow;
        }
        /// <summary>
        /// Joins each non-blank field as key=value in the fixed order title, author, subject, isbn,
        /// issn, keyword, record number. Blankness is tested on trimmed text, but the value itself
        /// is appended untrimmed. For example, title Dune and isbn 123 give title=Dune;isbn=123;
        /// and the final TrimEnd strips trailing semicolons and spaces to leave
        /// title=Dune;isbn=123.
        /// </summary>
        private void SetCustom()
        {
            string sResult = "";
            if (this.txtTitle.StringValue.Trim().Length > 0)
            {
                sResult = "title=" + this.txtTitle.StringValue + ";";
            }
            if (this.txtAuthor.StringValue.Trim().Length > 0)
            {
                sResult += "author=" + this.txtAuthor.StringValue + ";";
            }
            if (this.txtSubject.StringValue.Trim().Length > 0)
            {
                sResult += "subject=" + this.txtSubject.StringValue + ";";
            }
            if (this.txtISBN.StringValue.Trim().Length > 0)
            {
                sResult += "isbn=" + this.txtISBN.StringValue + ";";
            }
            if (this.txtISSN.StringValue.Trim().Length > 0)
            {
                sResult += "issn=" + this.txtISSN.StringValue + ";";
            }
            if (this.txtKeyword.StringValue.Trim().Length > 0)
            {
                sResult += "keyword=" + this.txtKeyword.StringValue + ";";
            }
            if (this.txtRecNumber.StringValue.Trim().Length > 0)
            {
                sResult += "record number=" + this.txtRecNumber.StringValue + ";";
            }
            this.txtCustomProfile.StringValue = sResult.TrimEnd("; ".ToCharArray());
        }
        public void LoadRecord(String sid)
        {
            helpers a = new helpers();
            // A numeric sid also becomes the save target pid, while the reads below use sid as
            // given in either case.
            if (a.IsNumeric(sid, ""))
            {
                pid = Convert.ToInt32(sid);
            }
            string sName = "";
            cxmlini.BatchGetSettings(a.MEBatchPath(), "service[@id='" + sid + "']", "name", "", ref sName);
            this.txtName.StringValue = sName;
            cxmlini.BatchGetSettings(a.MEBatchPath(), "service[@id='" + sid + "']", "host", "", ref sName);
            this.txtURL.StringValue = sName;
            cxmlini.BatchGetSettings(a.MEBatchPath(), "service[@id='" + sid + "']", "structure", "1.1", ref sName);
            this.cmbVersion.StringValue = sName;
            cxmlini.BatchGetSettings(a.MEBatchPath(), "service[@id='" + sid + "']", "addedparams", "", ref sName);
            this.txtAdditionalParams.StringValue = sName;
            cxmlini.BatchGetSettings(a.MEBatchPath(), "service[@id='" + sid + "']", "syntax", "MARCXML", ref sName);
            // Reverses the save mapping for the schema, with dublin core accepted as a synonym for
            // dc. An unrecognised value is placed in the combo text as it stands.
            switch (sName.ToLower())
            {
                case "marcxml":
                    this.cmbSchema.SelectItem(0);
                    break;
                case "mods":
                    this.cmbSchema.SelectItem(1);
                    break;
                case "dc":
                case "dublin core":
                    this.cmbSchema.SelectItem(2);
                    break;
                default:
                    this.cmbSchema.StringValue = sName;
                    break;
            }
            // The profile defaults to dublin core when the setting is absent.
            cxmlini.BatchGetSettings(a.MEBatchPath(), "service[@id='" + sid + "']", "search_syntax", "dublin core", ref sName);
            switch (sName.ToLower())
            {
                case "bath":
                    this.cmbProfile.SelectItem(0);
                    break;
                case "dublin core":
                    this.cmbProfile.SelectItem(1);
                    break;
                case "srw":
                    this.cmbProfile.SelectItem(2);
                    break;
                default:
                    // A value containing a semicolon is treated as a custom key=value profile and
                    // spread into the field boxes, for example title=Dune;isbn=123. Any other
                    // unrecognised value falls back to the dublin core position.
                    if (sName.IndexOf(";") > -1)
                    {
                        this.cmbProfile.StringValue = "Custom";
                        this.IsCustomEnabled(true);
                        this.txtCustomProfile.StringValue = sName;
                        this.LoadCustomProfile(sName);
                    }
                    else
                    {
                        this.cmbProfile.SelectItem(1);
                    }
                    break;
            }
            cxmlini.BatchGetSettings(a.MEBatchPath(), "service[@id='" + sid + "']", "show", "no", ref sName);
            // Only the exact lowercase string no leaves the checkbox off. The default no applies
            // when the setting is missing, so an absent setting also means unchecked.
            if (sName == "no")
            {
                this.ckShow.State = NSCellStateValue.Off;
            }
            else
            {
                this.ckShow.State = NSCellStateValue.On;
            }
        }
        /// <summary>
        /// Splits the profile on semicolons and each part on equals signs, then matches keys
        /// case-insensitively after trimming and writes the trimmed value into the matching box.
        /// Unknown keys and empty parts, such as the one after a trailing semicolon, are skipped.
        /// Boxes whose key does not appear keep their current text, so title=Dune fills only the
        /// title box.
        /// </summary>
        private void LoadCustomProfile(String svalue)
        {
            var a = svalue.Split(";".ToCharArray());
            foreach (string b in a)
            {
                var c = b.Split("=".ToCharArray());
                switch (c[0].Trim().ToLower())
                {
                    case "title":
                        this.txtTitle.StringValue = c[1].Trim();
                        break;
                    case "author":
                        this.txtAuthor.StringValue = c[1].Trim();
                        break;
                    case "isbn":
                        this.txtISBN.StringValue = c[1].Trim();
                        break;
                    case "issn":
                        this.txtISSN.StringValue = c[1].Trim();
                        break;
                    case "record number":
                        this.txtRecNumber.StringValue = c[1].Trim();
                        break;
                    case "subject":
                        this.txtSubject.StringValue = c[1].Trim();
                        break;
                    case "keyword":
                        this.txtKeyword.StringValue = c[1].Trim();
                        break;
                }
            }
        }
        /// <summary>
        /// Typed view of the controller's window, cast to frmSRUProperties.
        /// </summary>
        public new frmSRUProperties Window
        {
            get { return (frmSRUProperties)base.Window; }
        }

        /// <summary>
        /// The outlets below are bound to controls in the nib and stay null until the nib has
        /// loaded.
        /// </summary>
        [Outlet]
        private NSButton ckShow { get; set; }

        [Outlet]
        private NSComboBox cmbProfile { get; set; }

        [Outlet]
        private NSComboBox cmbSchema { get; set; }

        [Outlet]
        private NSComboBox cmbVersion { get; set; }

        [Outlet]
        private NSButton cmdClose { get; set; }

        [Outlet]
        private NSButton cmdProfileHelp { get; set; }

        [Outlet]
        private NSButton cmdSave { get; set; }

        [Outlet]
        private NSTextField txtAdditionalParams { get; set; }

        [Outlet]
        private NSTextField txtAuthor { get; set; }

        [Outlet]
        private NSTextField txtCustomProfile { get; set; }

        [Outlet]
        private NSTextField txtISBN { get; set; }

        [Outlet]
        private NSTextField txtISSN { get; set; }

        [Outlet]
        private NSTextField txtKeyword { get; set; }

        [Outlet]
        private NSTextField txtName { get; set; }

        [Outlet]
        private NSTextField txtRecNumber { get; set; }

        [Outlet]
        private NSTextField txtSubject { get; set; }

        [Outlet]
        private NSTextField txtTitle { get; set; }

        [Outlet]
        private NSTextField txtURL { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference. The null checks let it skip
        /// outlets that were never connected and make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (txtKeyword != null)
            {
                txtKeyword.Dispose();
                txtKeyword = null;
            }
            if (txtRecNumber != null)
            {
                txtRecNumber.Dispose();
                txtRecNumber = null;
            }
            if (txtISSN != null)
            {
                txtISSN.Dispose();
                txtISSN = null;
            }
            if (txtName != null)
            {
                txtName.Dispose();
                txtName = null;
            }
            if (txtURL != null)
            {
                txtURL.Dispose();
                txtURL = null;
            }
            if (cmbVersion != null)
            {
                cmbVersion.Dispose();
                cmbVersion = null;
            }
            if (cmbSchema != null)
            {
                cmbSchema.Dispose();
                cmbSchema = null;
            }
            if (cmbProfile != null)
            {
                cmbProfile.Dispose();
                cmbProfile = null;
            }
            if (txtTitle != null)
            {
                txtTitle.Dispose();
                txtTitle = null;
            }
            if (txtAuthor != null)
            {
                txtAuthor.Dispose();
                txtAuthor = null;
            }
            if (txtSubject != null)
            {
                txtSubject.Dispose();
                txtSubject = null;
            }
            if (txtISBN != null)
            {
                txtISBN.Dispose();
                txtISBN = null;
            }
            if (txtAdditionalParams != null)
            {
                txtAdditionalParams.Dispose();
                txtAdditionalParams = null;
            }
            if (ckShow != null)
            {
                ckShow.Dispose();
                ckShow = null;
            }
            if (cmdSave != null)
            {
                cmdSave.Dispose();
                cmdSave = null;
            }
            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }
            if (txtCustomProfile != null)
            {
                txtCustomProfile.Dispose();
                txtCustomProfile = null;
            }
            if (cmdProfileHelp != null)
            {
                cmdProfileHelp.Dispose();
                cmdProfileHelp = null;
            }
        }
    }
}
