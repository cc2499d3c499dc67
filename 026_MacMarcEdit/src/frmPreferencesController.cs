/*
 * Backs the preferences window. Saved settings are read into the window's controls when the nib
 * loads, the user edits them, and they are written back on Apply or OK. AwakeFromNib wires the
 * event handlers and fills the font lists, then calls LoadILSProfile before LoadPreferences,
 * because selecting the saved ILS profile searches the pzids list that LoadILSProfile fills.
 * Settings live in three stores reached through cxmlini: the main settings file (XMLPath), the
 * batch database file (MEBatchPath or mebatch_db.xml) and the integration config that holds the
 * OCLC and ILS values. OCLC values are kept per named profile, and the field shared most widely is
 * current_oclc_profile, which names the profile the OCLC fields currently hold. Apply also pushes
 * several values into clsGlobal and ends with MainClass.LoadOptions, so some choices take effect
 * at once.
 */
namespace Mac_MarcEdit
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Diagnostics;
	using System.Text.RegularExpressions;
	using System.Text;
	using System.Linq;
	using System.Runtime.InteropServices;
	using Foundation;
	using AppKit;
	using System.Xml;

	/// <summary>
	/// Registers the class with the Objective-C runtime under this name, so the nib can create it
	/// and connect the outlets declared at the end of the class.
	/// </summary>
	[Register("frmPreferencesController")]
	public class frmPreferencesController : AppKit.NSWindowController
	{

		/// <summary>
		/// Set to true by the add, copy and delete profile handlers just before they change the
		/// OCLC profile selection from code. CmbOCLCProfiles_SelectionChanged checks it to skip its
		/// confirmation prompt, and it clears the flag at the end of every call, so each set covers
		/// one selection change.
		/// </summary>
		bool bSuppressMessage;

		#region "main procedures"

		/// <summary>
		/// Hands the key request page to the system through Process.Start; nothing is read back,
		/// and the result of the launch is not checked.
		/// </summary>
		private void CmbRequestKey_Activated(Object sender, EventArgs e)
		{
			Process.Start("https://www.worldcat.org/config");
		}

		/// <summary>
		/// Gets the OCLC holding codes using the API
		/// </summary>
		private void CmdOCLCGetCodes_Activated(object sender, System.EventArgs e)

		{
			// The three checks run in a fixed order (institution code, metadata key, secret key),
			// each on trimmed text. The first empty field shows a message and returns, so no
			// request is sent with partial credentials.
			helpers clsHelp = new helpers();

			// A field holding only spaces counts as empty here, because of the Trim before the
			// length test.
			if (txtOCLCInstitutionalCode.StringValue.Trim().Length == 0)
			{
				clsHelp.MessageBox(this,"The Institution Code must be present for MarcEdit to retrieve your available holding codes", "", false, false);
				return;
			}

			if (txtOCLCMetadataKey.StringValue.Trim().Length == 0)
			{
				clsHelp.MessageBox(this,"Metadata API Key must be defined.", "", false, false);
				return;
			}

			if (txtOCLCSecretKey.StringValue.Trim().Length == 0)
			{
				clsHelp.MessageBox(this,"The secret key value must be defined.", "", false, false);
				return;
			}

			// The client is built from the untrimmed key and secret text, with empty strings for
			// the last two constructor arguments. Leading or trailing spaces in the fields
			// therefore reach the API unchanged.
			oclc_api.oclc_api_metadata clsMeta = new oclc_api.oclc_api_metadata(txtOCLCMetadataKey.StringValue, txtOCLCSecretKey.StringValue, "","");
			clsMeta.WorldCat_Service_URI ="https://worldcat.org/bib/holdinglibraries";

			clsMeta.InstSymbol = txtOCLCInstitutionalCode.StringValue;
			// A null result means the lookup failed, and the else branch then shows
			// clsMeta.LastError. A non-null result may still be an empty array, which leaves the
			// list empty with no message.
			string[] sCodes = clsMeta.WorldCatRetrieveHoldingCodes(0, clsMeta.InstSymbol);
			// Only the drop-down items are cleared; the text typed in the combo box stays. A
			// holding code the user already entered is therefore kept, and the returned codes are
			// added to the list beside it.
			txtOCLCHoldingsCode.RemoveAll();

			if (sCodes != null)
			{

				foreach (string s in sCodes)
				{
					txtOCLCHoldingsCode.Add(NSObject.FromObject(s));
					// The first code is copied into the field only when the field is blank after
					// trimming. Example: field empty, codes {A, B} gives the text A and the list
					// A, B; field already "X" keeps X with the same list.
					if (txtOCLCHoldingsCode.StringValue.Trim().Length == 0)
						txtOCLCHoldingsCode.StringValue = s;
				}
			}
			else
			{
				// LastError is set by the client on failure; its text is shown after a fixed
				// prefix and a line break.
				clsHelp.MessageBox(this,"An error has occurred: \n" + clsMeta.LastError, "", false, false);
			}

		}
		#endregion

		/// <summary>
		/// Validates the OCLC API Key
		/// </summary>
		private void CmdOCLCValidateKeys_Activated(object sender, System.EventArgs e)

		{
			// Validation fetches one fixed test record from the bib data endpoint with the entered
			// key and secret. A response that contains no "<html" counts as success. bIsValidated
			// starts false, so the saved flag is "0" unless a request succeeds.
			helpers clsHelp = new helpers();
			bool bIsValidated = false;

			// The length check is on the untrimmed metadata key, so a key of spaces still triggers
			// a request; an empty key skips the request and the colours, and only the "0" flag is
			// written below.
			if (txtOCLCMetadataKey.StringValue.Length > 0)
			{
				string institutionalCode = txtOCLCInstitutionalCode.StringValue;
				string holdingsCode = txtOCLCHoldingsCode.StringValue;
				// The record number and institution symbol are fixed values used only for this
				// test request; the user's institution and holdings codes are passed alongside
				// them.
				string testNumber = "823520553";
				string institutionSymbol = "LibraryOfCongress";

				string out_result = "";

				oclc_api.oclc_api_metadata clsMeta = new oclc_api.oclc_api_metadata(txtOCLCMetadataKey.StringValue, txtOCLCSecretKey.StringValue, "", "");
				clsMeta.WorldCat_Service_URI = "https://worldcat.org/bib/data";

				// The return value is ignored; success is judged only from the text placed in
				// out_result.
				clsMeta.WorldCatGetRecord(institutionSymbol, institutionalCode, holdingsCode, testNumber, out out_result);

				// The response is lowercased first, so "<HTML" and "<html" are both treated as
				// failure. Any other text, including an empty string, is taken as success.
				if (out_result.ToLower().IndexOf("<html") == -1)
				{

					txtOCLCMetadataKey.BackgroundColor = NSColor.Green;
					txtOCLCSecretKey.BackgroundColor = NSColor.Green;
					clsHelp.MessageBox(this,"Congratulations!  Your OCLC Metadata API Key was validated.", "", false, false);

					bIsValidated = true;

				}
				else 
				{
					txtOCLCMetadataKey.BackgroundColor = NSColor.Red;
					txtOCLCSecretKey.BackgroundColor = NSColor.Red;
					// LastResponseCode is passed through StripHTML so that the message box shows
					// the response text without its tags.
					clsHelp.MessageBox(this,"Could not validate your Metadata API keys.  The system returned the following response:\n\n" + StripHTML(clsMeta.LastResponseCode), "", false, false);
					bIsValidated = false;
				}
			}

			// The result is stored as "1" or "0" under oclcapi/IsValidate in the integration
			// config. This runs on every click, so a failed or skipped check overwrites an earlier
			// success.
			if (bIsValidated)
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", "IsValidate", "1");
			else
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", "IsValidate", "0");

		}

		/// <summary>
		/// Strips HTML tags and is used for removing response headers
		/// </summary>
		private string StripHTML(string inputString)
		{
			// The pattern is non-greedy, so each tag is removed on its own instead of everything
			// between the first "<" and the last ">". Example: "<b>Error</b> 401" becomes "Error
			// 401".
			string htmlTagPattern = "<.*?>";
			// Without RegexOptions.Singleline the dot does not match a newline, so a tag that
			// spans lines is left in place. A null input makes Regex.Replace throw
			// ArgumentNullException.
			return Regex.Replace(inputString, htmlTagPattern, string.Empty);
		}

		#region " form properties"

		/// <summary>
		/// The profile name "default" maps to OCLC keys without a prefix, and any other name maps
		/// to keys prefixed with the name and an underscore. Apply saves the fields under this name
		/// and records it as default_profile, so the next load opens the same profile.
		/// </summary>
		string current_oclc_profile = "default";

		/// <summary>
		/// Holds the Z39.50 profile ids in the same order as the names added to
		/// cmbISLSelectZ3950Profile, so a selected index in that combo maps to pzids at the same
		/// index. SelectILSProfile and Apply both rely on this alignment.
		/// </summary>
		ArrayList pzids = new ArrayList();

		#endregion
		#region " Procedures "

		/// <summary>
		/// Used by the Xamarin.Mac runtime when it wraps an existing native controller through its
		/// handle.
		/// </summary>
		public frmPreferencesController(IntPtr handle):base(handle)
		{

		}

		/// <summary>
		/// Called when the controller is loaded from an archived nib or storyboard.
		/// </summary>
		[Export("initWithCoder:")]
		public frmPreferencesController(NSCoder coder) : base(coder)
		{

		}

		/// <summary>
		/// Creates the controller and loads the nib named "frmPreferences", whose outlets are bound
		/// before AwakeFromNib runs.
		/// </summary>
		public frmPreferencesController() : base("frmPreferences")
		{
			

		}

		/// <summary>
		/// Runs once the nib's outlets are connected. It styles the window, wires every handler,
		/// fills the font lists and loads the saved settings. Handlers are attached before
		/// LoadPreferences, so any events raised while values are loaded can reach them.
		/// </summary>
		public override void AwakeFromNib()
		{

			helpers clsHelp = new helpers();

			Window.BackgroundColor = NSColor.White;

			// The window background is set before the base call; the box and tab styling that
			// follows needs the outlets, which are already connected at this point.
			base.AwakeFromNib();

  
			// Both Z39.50 settings boxes get the same fixed fill colour, and the tab view is set
			// to draw its background so that it does not show through.
			boxZ3950SaveFileSettings.FillColor = NSColor.FromRgb(255, 250, 205);
			boxZ3950BatchProcessSettings.FillColor = NSColor.FromRgb(255, 250, 205);
			tabViewHost.DrawsBackground = true;
            cmdClose.Activated += CmdClose_Activated;

			cmdApply.Activated += CmdApply_Activated;
            cmdOk.Activated += CmdOk_Activated;
			ckILSEnable.Activated += CkILSEnable_Activated;


			cmdILSNewProfile.Activated += CmdILSNewProfile_Activated;

            // Every available font name goes into both the editor font list and the application
            // font list, except names that start with a dot.
            foreach (var f in new NSFontManager().AvailableFonts)
            {
                if (!f.StartsWith("."))
                {
                    cmbEditorFontName.Add(NSObject.FromObject(f));
                    cmb_ApplicationFont.Add(NSObject.FromObject(f));
                }
            }

			// This must come before LoadPreferences, which calls SelectILSProfile to pick the
			// saved Z39.50 profile by searching pzids; if pzids were empty, no profile would be
			// selected.
			LoadILSProfile();

            // Fills every control from the stored settings, including the OCLC fields and the
            // profile list; handlers wired after this line are attached only once the values are
            // in place.
            LoadPreferences();

			
			cmdILSOpen.Activated += CmdILSOpen_Activated;

			cmbILSProfile.Activated += CmbILSProfile_Activated;

			cmdOCLCValidateKeys.Activated += CmdOCLCValidateKeys_Activated;

			cmdOCLCGetCodes.Activated += CmdOCLCGetCodes_Activated;

			ckEnableAffiliateCode.Activated += CkEnableAffiliateCode_Activated;
			cmdAddOCLCProfile.Activated += CmdAddOCLCProfile_Activated;
			cmdDeleteOCLCProfile.Activated += CmdDeleteOCLCProfile_Activated;
			cmdCopyProfile.Activated += CmdCopyProfile_Activated;
			// This handler is attached to SelectionChanged, not Activated. The handlers that
			// select items from code set bSuppressMessage first, so that a change made by code can
			// skip the prompt.
			cmbOCLCProfiles.SelectionChanged += CmbOCLCProfiles_SelectionChanged;

			cmbRequestKey.Activated += CmbRequestKey_Activated;

			cmdOpenMARCXML.Activated += CmdOpenMARCXML_Activated;
			cmdLocationTaskFolderOpen.Activated += CmdLocationTaskFolderOpen_Activated;
			cmdLocationTempPathOpen.Activated += CmdLocationTempPathOpen_Activated;
			cmdLocationTaskFolderReset.Activated += CmdLocationTaskFolderReset_Activated;
			cmdCopyLocalFiles.Activated += CmdCopyLocalFiles_Activated;
			cmdOpenLogging.Activated += CmdOpenLogging_Activated;
			ckEnableLogging.Activated += CkEnableLogging_Activated;

			cmdZ3950SaveSetDefaultFile.Activated += CmdZ3950SaveSetDefaultFile_Activated;
			z3950batchlogfile_save.Activated += Z3950batchlogfile_Save_Activated;

			// The three batch download buttons share one handler, which makes them mutually
			// exclusive by setting every state itself.
			rdZ3950batchdownloadall.Activated += Generic_Z3950Radio;
			rdZ3950batchdownloadcomplete.Activated += Generic_Z3950Radio;
			rdZ3950batchdownloadpreferred.Activated += Generic_Z3950Radio;

			// The two save mode buttons share a handler that keeps exactly one of them on.
			rdZ3950SaveOverwrite.Activated += Generic_Z3950WritePreferences;
			rdZ3950SaveAppendOverwrite.Activated += Generic_Z3950WritePreferences;

			ck880NormalizeRules.Activated += Ck880NormalizeRules_Activated;
			ckMARC21.Activated += CkMARC21_Activated;
			mnuNewZ3950Profile.Activated += MnuNewZ3950Profile_Activated;
			mnuNewSRUProfile.Activated += MnuNewSRUProfile_Activated;

            // Label sizing runs last, after every control has received its text.
            clsHelp.SizeLabels(this.Window,null);

        }

		/// <summary>
		/// Reserves a new database id before opening the SRU editor. The stored config/id is read
		/// with -100 as the default; -100 means no usable id is stored, and creation stops.
		/// Otherwise id + 1 is saved back first, so that each new profile gets a number no earlier
		/// profile used.
		/// </summary>
		void MnuNewSRUProfile_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			string db_id = "";
			string filepath = clsHelp.ConfigPath() + "mebatch_db.xml";

			// The value comes back as a string; a non-numeric stored id makes Convert.ToInt32
			// below throw a FormatException.
			cxmlini.BatchGetSettings(filepath, "config", "id", "-100", ref db_id);
			// The sentinel test compares numbers, so a stored value of "-100" also stops creation.
			if (Convert.ToInt32(db_id) == -100)
			{
				clsHelp.MessageBox(this, "Unable to create new databases.", "Database Creation Error", false, false);
				return;
			}

			// Example: a stored id of 12 gives i = 13; 13 is written back as the new counter and
			// also becomes the record id that the editor loads.
			int i = Convert.ToInt32(db_id) + 1;
			// The counter is saved before the editor opens, so the id is used up even if the user
			// closes the editor without saving.
			cxmlini.BatchSaveSettings(filepath, "config", "id", i.ToString());
			frmSRUPropertiesController frm = new frmSRUPropertiesController();
			frm.Window.Center();
			// Gives the editor a reference back to this controller.
			frm.pPreferences = this;
			frm.LoadRecord(i.ToString());
			frm.ShowWindow(this);
		}

		/// <summary>
		/// Same id reservation as the SRU handler, but it opens the Z39.50 database editor, which
		/// receives the file path and the numeric id.
		/// </summary>
		void MnuNewZ3950Profile_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			string db_id = "";
			string filepath = clsHelp.ConfigPath() + "mebatch_db.xml";

			cxmlini.BatchGetSettings(filepath, "config", "id", "-100", ref db_id);
			if (Convert.ToInt32(db_id) == -100)
			{
				clsHelp.MessageBox(this, "Unable to create new databases.", "Database Creation Error", false, false);
				return;
			}

			int i = Convert.ToInt32(db_id) + 1;
			cxmlini.BatchSaveSettings(filepath, "config", "id", i.ToString());
			frmZ3950DatabasePropertiesController frm = new frmZ3950DatabasePropertiesController();
			frm.Window.Center();
			frm.pPreferences = this;
			// The editor loads the entry for id i from the same mebatch_db.xml file whose counter
			// was just raised.
			frm.LoadDatabaseProperites(filepath, i);
			frm.ShowWindow(this);

		}

		/// <summary>
		/// The 880 rules option is only available with MARC21. Checking MARC21 re-enables the 880
		/// option without changing its state; unchecking it also switches the 880 option off.
		/// </summary>
		void CkMARC21_Activated(object sender, EventArgs e)
		{
			if (ckMARC21.State == NSCellStateValue.On)
			{
				this.ck880NormalizeRules.Enabled = true;
			}
			else
			{
				// The state is cleared before the control is disabled, so Apply then writes "0"
				// for the 880 rules even though the user cannot reach the control.
				ck880NormalizeRules.State = NSCellStateValue.Off;
				this.ck880NormalizeRules.Enabled = false;
			}
		}

		void Ck880NormalizeRules_Activated(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// Every control wired to this handler is an NSButton, so the cast holds for the registered
		/// senders.
		/// </summary>
		void Generic_Z3950Radio(object sender, EventArgs e)
		{
			NSButton b = (NSButton)sender;
			ResetZ3950DownloadPreferences(b);
		}

		void Generic_Z3950WritePreferences(object sender, EventArgs e)
		{
			NSButton b = (NSButton)sender;
			ResetZ3950OverwritePreferences(b);

		}

		/// <summary>
		/// Two-way choice: any sender other than rdZ3950SaveOverwrite selects append mode.
		/// </summary>
		void ResetZ3950OverwritePreferences(NSButton b)
		{
			if (b == rdZ3950SaveOverwrite)
			{
				rdZ3950SaveOverwrite.State = NSCellStateValue.On;
				rdZ3950SaveAppendOverwrite.State = NSCellStateValue.Off;
			}
			else
			{
				rdZ3950SaveOverwrite.State = NSCellStateValue.Off;
				rdZ3950SaveAppendOverwrite.State = NSCellStateValue.On;
			}


		}

		/// <summary>
		/// Three-way choice keyed on the exact sender; a button that is none of the three leaves
		/// all states unchanged.
		/// </summary>
		void ResetZ3950DownloadPreferences(NSButton b)
		{
			if (b == rdZ3950batchdownloadall)
			{
				rdZ3950batchdownloadall.State = NSCellStateValue.On;
				rdZ3950batchdownloadcomplete.State = NSCellStateValue.Off;
				rdZ3950batchdownloadpreferred.State = NSCellStateValue.Off;
			}
			else if (b == rdZ3950batchdownloadcomplete)
			{
				rdZ3950batchdownloadall.State = NSCellStateValue.Off;
				rdZ3950batchdownloadcomplete.State = NSCellStateValue.On;
				rdZ3950batchdownloadpreferred.State = NSCellStateValue.Off;

			} else if (b == rdZ3950batchdownloadpreferred)
			{
				rdZ3950batchdownloadall.State = NSCellStateValue.Off;
				rdZ3950batchdownloadcomplete.State = NSCellStateValue.Off;
				rdZ3950batchdownloadpreferred.State = NSCellStateValue.On;
			}
		}

		/// <summary>
		/// Toggles according to whether the text field is enabled, not according to the checkbox,
		/// and then sets the checkbox to match. The field and the box therefore stay in step even
		/// if the checkbox state was changed elsewhere.
		/// </summary>
		void CkEnableAffiliateCode_Activated(object sender, EventArgs e)
		{
			if (txtOCLCAffiliateCode.Enabled == true)
			{
				txtOCLCAffiliateCode.Enabled = false;
				// Disabling clears the code, so SaveOCLCProfile writes an empty affil_inst_code
				// for this profile, and a later LoadOCLCValues leaves the field disabled.
				txtOCLCAffiliateCode.StringValue = "";
				ckEnableAffiliateCode.State = NSCellStateValue.Off;
			}
			else
			{
				txtOCLCAffiliateCode.Enabled = true;
				ckEnableAffiliateCode.State = NSCellStateValue.On;
			}

		}

		/// <summary>
		/// The folder dialog starts at the stored "save" location, or the shared documents folder
		/// when none is stored. A cancelled dialog returns an empty string, which leaves the
		/// current path in place.
		/// </summary>
		void Z3950batchlogfile_Save_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			string sOpen = "";
			// sOpen only seeds the dialog's starting folder; nothing is saved here.
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "save", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref sOpen);

			string fpath = clsHelp.OpenFolderDialog(this, "Batch Log Folder", sOpen);
			if (!string.IsNullOrEmpty(fpath))
				z3950batchlogfile.StringValue = fpath; 
		}

		/// <summary>
		/// Picks the default output file for Z39.50 saves; the dialog offers .mrc files plus any
		/// file, and a cancelled dialog leaves the field unchanged.
		/// </summary>
		void CmdZ3950SaveSetDefaultFile_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			string sOpen = "";
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "save", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref sOpen);

			// The dialog is given the window itself here, while most other dialogs in this class
			// receive the controller.
			string sFileName = clsHelp.SaveDialog(this.Window, "Save File", sOpen, new string[] { "mrc", "*.*" });
            if (!string.IsNullOrEmpty(sFileName))
				txtZ3950SaveDefaultFile.StringValue = sFileName; 
		}

		/// <summary>
		/// A selection made by the user, with an item selected and no suppression, asks for
		/// confirmation; on yes, current_oclc_profile takes the new name and the fields are
		/// reloaded. When the change is suppressed or nothing is selected, the else branch
		/// re-selects the item whose text equals current_oclc_profile, so the combo box shows the
		/// profile whose values are in the fields.
		/// </summary>
		void CmbOCLCProfiles_SelectionChanged(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();

			string s = cmbOCLCProfiles.SelectedValue.ToString();

			// If the user answers no, nothing is changed here: current_oclc_profile and the fields
			// keep the old profile.
			if (cmbOCLCProfiles.SelectedIndex > -1 && bSuppressMessage == false)
			{
				if (clsHelp.MessageBox(this,"Are you sure you switch profiles to: " + s, "Change Profile", true, true))
				{
					this.current_oclc_profile = s;
					LoadOCLCValues(s);
				}
				
			}
			else
			{
				// The loop matches on exact, case-sensitive text. A current name that appears in
				// no item, such as an empty one, selects nothing.
				for (int i = 0; i < cmbOCLCProfiles.Count; i++)
				{
					if(current_oclc_profile == cmbOCLCProfiles.GetItemObject(i).ToString())
					{
						cmbOCLCProfiles.SelectItem(i);
					}
				}
			}

			// Cleared on every path, so one suppression covers only the next selection change.
			bSuppressMessage = false;

		}

		/// <summary>
		/// Removes the selected profile from the list and from storage, then clears the OCLC
		/// fields. The default profile is never removed from the list; its stored values are
		/// blanked instead. Nothing is done when nothing is selected.
		/// </summary>
		void CmdDeleteOCLCProfile_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();

			if (cmbOCLCProfiles.SelectedIndex > -1)
			{
				bSuppressMessage = true;
				string sOld = cmbOCLCProfiles.SelectedValue.ToString();

				// For a named profile, the entry is removed and the first item is selected;
				// bSuppressMessage, set just above, keeps that selection from prompting.
				if (sOld != "default")
				{
					cmbOCLCProfiles.RemoveAt((int)cmbOCLCProfiles.SelectedIndex);
					cmbOCLCProfiles.SelectItem(0);
				}

				// An empty current profile is mapped to "default" by SaveOCLCProfile, so the next
				// Apply writes the cleared fields to the default profile and records "default" as
				// default_profile.
				this.current_oclc_profile = "";
				this.DeleteOCLCProfile(sOld);

				// The fields are cleared after deletion so that Apply does not write the deleted
				// profile's values back under another name.
				this.ResetOCLCValues();

			}


		}

		/// <summary>
		/// Deletes an OCLC profile
		/// </summary>
		/// <param name="prefix"></param>
		private void DeleteOCLCProfile(string prefix = "")
		{
			// Builds the key names from the profile name plus an underscore and deletes nine keys.
			// Example: "work" removes "work_metadatakey", "work_secretkey" and the seven others.
			// "default" or an empty name cannot be deleted, so the unprefixed keys are overwritten
			// with empty strings instead.
			helpers clsHelp = new helpers();

			// The null-or-empty test sends an empty or missing name to the reset branch, so the
			// unprefixed default keys are what get blanked.
			if (prefix != "default" && !string.IsNullOrEmpty(prefix))
			{
				prefix += "_";

				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "searchkey");
				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "metadatakey");
				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "secretkey");
				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "principalID");
				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "principalIDNS");
				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "instcode");
				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "affil_inst_code");
				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "holdingscode");
				cxmlini.DeleteSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "schema");

			}
			else
			{
				//you can't delete this profile - but you can reset it 
				prefix = "";
				// The reset branch writes empty values instead of deleting the keys, so the
				// default profile's keys stay present in the file.
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "searchkey", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "metadatakey", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "secretkey", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "principalID", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "principalIDNS", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "instcode", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "affil_inst_code", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "holdingscode", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", prefix + "schema", "");

			}
		}


		/// <summary>
		/// Saves (copies) a OCLC Profile to another
		/// </summary>
		private void CmdCopyProfile_Activated(object sender, EventArgs e)
		{

			// Creates a new profile name and fills it with a copy of the current profile's stored
			// values. Nothing is written to storage here; the copy is saved under the new name on
			// the next Apply.
			helpers clsHelp = new helpers();
			string s = "";

			// The source profile name is captured before current_oclc_profile is switched to the
			// new name, because the values are reloaded from the source further down.
			string tmp = this.current_oclc_profile;

			s = clsHelp.InputBox(this.Window, "OCLC Profile", "Enter Profile Name", "");

			if (!string.IsNullOrEmpty(s))
			{
				bSuppressMessage = true;
				// Every character that is not an ASCII letter is stripped, so the name is safe to
				// use as a key prefix. Example: "My Profile 2" becomes "MyProfile". Input with no
				// letters, such as "123", gives an empty name, which SaveOCLCProfile treats as
				// default.
				string x = Regex.Replace(s, "[^a-zA-Z]", "");
				this.current_oclc_profile = x;


				// Clearing first disables the affiliate field and clears its checkbox, so they end
				// up enabled only if the source profile has a stored affiliate code.
				ResetOCLCValues();

				cmbOCLCProfiles.Add(NSObject.FromObject(x));
				cmbOCLCProfiles.SelectItem(cmbOCLCProfiles.Count - 1);

				// Loads the source profile's saved values, not its unsaved edits, into the fields.
				// An empty source name makes LoadOCLCValues fall back to the stored
				// default_profile.
				LoadOCLCValues(tmp);

			}

		}

		/// <summary>
		/// Adds a new, empty profile and makes it current. The stripped name gets the same
		/// letters-only rule as in the copy handler, and nothing is stored until Apply.
		/// </summary>
		void CmdAddOCLCProfile_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			string s = "";
			s = clsHelp.InputBox(this.Window, "OCLC Profile", "Enter Profile Name", "");

			if (!string.IsNullOrEmpty(s))
			{
				string x = Regex.Replace(s, "[^a-zA-Z]", "");
				current_oclc_profile = x;
				bSuppressMessage = true;

				// The fields are cleared before the name is added and selected, so the new profile
				// starts blank instead of inheriting the previous profile's keys.
				ResetOCLCValues();

				cmbOCLCProfiles.Add(NSObject.FromObject(x));
				cmbOCLCProfiles.SelectItem(cmbOCLCProfiles.Count - 1);
			}

		}

		/// <summary>
		/// Blanks every OCLC field, disables the affiliate field and clears its checkbox. Profile
		/// switching and creation rely on this to avoid carrying values from one profile to
		/// another.
		/// </summary>
		private void ResetOCLCValues()
		{
			// The search key is cleared here, but neither LoadOCLCValues nor SaveOCLCProfile reads
			// or writes it.
			txtOCLCSearchKey.StringValue = "";
			txtOCLCMetadataKey.StringValue = "";
			txtOCLCSecretKey.StringValue = "";
			txtOCLCInstitutionalCode.StringValue = "";
			txtOCLCAffiliateCode.StringValue = "";
			txtOCLCAffiliateCode.Enabled = false;
			ckEnableAffiliateCode.State = NSCellStateValue.Off;
			txtOCLCHoldingsCode.StringValue = "";
			cmbSchema.StringValue = "";
		}

		/// <summary>
		/// Runs the full Apply first and closes only after it returns; an exception thrown during
		/// Apply leaves the window open.
		/// </summary>
		void CmdOk_Activated(object sender, EventArgs e)
		{
			CmdApply_Activated(this, new EventArgs());
			this.Close();
		}

		void CkEnableLogging_Activated(object sender, EventArgs e)
		{
			bool bIsEnabled = false;

			// A state of 0 means Off; On and Mixed both count as enabled.
			if (ckEnableLogging.State == 0)
			{
				bIsEnabled = false;
			}
			else
			{
				bIsEnabled = true;
			}

			txtLoggingPath.Enabled = bIsEnabled;
			cmdOpenLogging.Enabled = bIsEnabled;
		}

		/// <summary>
		/// Selects the Logging Folder Path
		/// </summary>
		void CmdOpenLogging_Activated(object sender, EventArgs e)
		{
			// The folder picker starts at the user data path; a cancelled dialog leaves the
			// logging path unchanged.
			helpers clsHelp = new helpers();

			var s = clsHelp.SelectFolder(this, "Select Logging Folder", clsHelp.UserDataPath());
			if (!string.IsNullOrEmpty(s))
				this.txtLoggingPath.StringValue = s;
		}

		void CmbILSProfile_Activated(object sender, EventArgs e)
		{
			try
			{
				// The open button is shown only for the profile named "local", compared
				// case-insensitively; any other name hides it. Exceptions are ignored, which
				// leaves the button as it was.
				if (((string)cmbILSProfile.StringValue).ToString().ToLower() == "local")
				{
					this.cmdILSOpen.Hidden = false;
				}
				else
				{
					this.cmdILSOpen.Hidden = true;
				}

			}
			catch (Exception)
			{

			}
		}

		void CmdLocationTaskFolderOpen_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			String sOpen = "";
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref sOpen);

			// The folder dialog starts at the user data path. The sOpen value read just above is
			// not passed to it.
			string fpath = clsHelp.SelectFolder(this, "Select the network folder path", clsHelp.UserDataPath());
            if (fpath.Trim().Length > 0)
            {
                this.txtLocationsTaskFolder.StringValue = fpath;
                // The copy-local-files button is revealed when the chosen folder is a network
                // drive; choosing a local folder afterwards does not hide it again.
                bool bIsNetwork = clsHelp.IsNetworkDrive(fpath);
                if (bIsNetwork)
                    cmdCopyLocalFiles.Hidden = false;

                // The file name is appended with no separator, so the chosen path must end in one.
                // Example: "/Volumes/share/tasks/" gives "/Volumes/share/tasks/_tasks.txt".
                // Creation errors are ignored, so the folder is accepted even when the list file
                // cannot be made.
                if (!File.Exists(fpath + "_tasks.txt"))
                {
                    try
                    {
                        File.Create(fpath + "_tasks.txt");
                    }
                    catch (Exception)
                    { }
                }
            }
        }

		void CmdLocationTaskFolderReset_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			// Resets to the "macros" folder under the user data path, with a trailing separator so
			// that "_tasks.txt" can be appended directly elsewhere.
			this.txtLocationsTaskFolder.StringValue = clsHelp.UserDataPath() + "macros" + Path.DirectorySeparatorChar;
		}

		void CmdOpenMARCXML_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			String sOpen = "";
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref sOpen);

			// Picks the MARCXML stylesheet; the dialog starts from the stored open folder and
			// offers .xml files plus any file.
			string fpath = clsHelp.OpenDialog(this, "Open File", sOpen, new string[] { "xml", "*.*" }, true);
            if (fpath.Trim().Length > 0)
                this.txtMARCXML.StringValue = fpath;

		}

		/// <summary>
		/// Copies MarcEdit Local files to Network
		/// </summary>
		void CmdCopyLocalFiles_Activated(object sender, EventArgs e)
		{
			// Moves the local task files into the chosen shared folder. When that folder does not
			// exist, it is created and the task files are copied in. When it exists, the local
			// list lines are appended to the shared list, local "_tasks.txt" files are renamed
			// instead of copied, and "tasksfile" files are copied. Either way, copied originals
			// are renamed with ".bak", and the shared folder is then mirrored into a local
			// ".network" folder. Each file's errors are collected and reported once at the end.
			string sError = "";
			helpers clsHelp = new helpers();

			string task_path = txtLocationsTaskFolder.StringValue;

			// A folder that does not exist yet takes the simple path: there is no existing list to
			// merge with.
			if (!Directory.Exists(task_path))
			{
				Directory.CreateDirectory(task_path);

				//Copies localpath to Network space
				string[] sFiles = Directory.GetFiles(clsHelp.TaskDataPath(true));

				// An empty local task folder skips both the copying and the mirror, yet the
				// closing message still reports that files were copied.
				if (sFiles.Length > 0)
				{
					foreach (string s in sFiles)
					{
						try {
							// A name matches if it contains "_tasks.txt" anywhere or starts with
							// "tasksfile", so "_tasks.txt.bak" from an earlier run also matches.
							if (Path.GetFileName(s).IndexOf("_tasks.txt") > -1 || Path.GetFileName(s).StartsWith("tasksfile"))
							{
								File.Copy(s, Path.Combine(task_path, Path.GetFileName(s)), false);
								// The original is renamed only after a successful copy. If
								// File.Copy throws, the local file keeps its name and the error is
								// recorded.
								File.Move(s, s + ".bak");
							}
						}
						catch (IOException)
						{
							// File.Copy is called with overwrite false, so an existing target
							// raises IOException, which is recorded as a file that was not
							// overwritten. Other IOExceptions, such as from the rename, get the
							// same text.
							sError += "File Exists...not overwritten: " + s + "\n";
						}
						catch
						{
							sError += "File can't copy: " + s + "\n";
						}
					}
					// Mirrors the shared folder into the ".network" subfolder of the local task
					// path, with the final argument set to true.
					clsHelp.CopyFolder(task_path, clsHelp.TaskDataPath(true) + ".network" + Path.DirectorySeparatorChar, true);

				}
			}
			else
			{
				//Append to the list of records
				string[] sLocalTaskList = File.ReadAllLines(clsHelp.TaskDataPath(true) + "_tasks.txt");

				// The local list is read into sLocalTaskList before this point, because the loop
				// below renames the local "_tasks.txt" to ".bak", after which it could no longer
				// be read. If the shared list file is missing, it is created empty here; failure
				// stops the whole process before any local file is touched.
				if (!File.Exists(Path.Combine(task_path, "_tasks.txt")))
				{
					//create the file - doesn't exists
					try
					{
						// The stream is closed at once so that the append further down can open
						// the file again.
						var fs = File.Create(Path.Combine(task_path, "_tasks.txt"));
						fs.Close();
					}
					catch
					{
						clsHelp.MessageBox(this, "Unable to save to the network space...Stopping process.", "", false, false);
						return;

					}
				}

				//Copies localpath to Network space
				string[] sFiles = Directory.GetFiles(clsHelp.TaskDataPath(true));

				// An empty local folder skips the rename loop, the append and the mirror alike.
				if (sFiles.Length > 0)
				{
					foreach (string s in sFiles)
					{
						try {
							//If the tasks file from the global list, move and rename it
							//If the tasks file from the Local, move the entitre file
							if (Path.GetFileName(s).IndexOf("_tasks.txt") > -1 || Path.GetFileName(s).StartsWith("tasksfile"))
							{

								// A file whose name contains "_tasks.txt" is only renamed, because
								// its lines were read earlier and are appended to the shared list
								// below; copying it would replace the shared list instead of
								// merging with it. A "tasksfile" file is copied without
								// overwriting and then renamed.
								if (Path.GetFileName(s).IndexOf("_tasks.txt") > -1)
								{
									File.Move(s, s + ".bak"); //rename the file
								}
								else
								{
									File.Copy(s, Path.Combine(task_path, Path.GetFileName(s)), false);
									File.Move(s, s + ".bak");
								}

							}
						}
						catch (IOException)
						{
							sError += "File Exists...not overwritten: " + s + "\n";
						}
						catch
						{
							sError += "File can't copy: " + s + "\n";
						}
					}


					//Do this outside of the loop as an optimization - and to reduce 
					//the chance that we start running into observer errors
					File.AppendAllLines(Path.Combine(task_path, "_tasks.txt"), sLocalTaskList);
					// The append runs once after the loop, adding every local list line to the end
					// of the shared list, duplicates included; the shared folder is then mirrored
					// into the local ".network" folder as in the first branch.
					clsHelp.CopyFolder(task_path, clsHelp.TaskDataPath(true) + ".network" + Path.DirectorySeparatorChar, true);

				}
			}

			// Any collected error text switches to the error message, which lists one line per
			// failed file.
			if (sError.Trim().Length > 0)
			{
				clsHelp.MessageBox(this, "Process has completed with errors. \n" + sError, "", false, false);
			}
			else
			{
				clsHelp.MessageBox(this, "Files have been copied.", "", false, false);
			}

		}

		void CmdLocationTempPathOpen_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();
			String sOpen = "";
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref sOpen);

			// The folder picker starts at the current temp path; the sOpen value read above is not
			// used here.
			string fpath = clsHelp.SelectFolder(this, "Select Temporary File Folder", clsHelp.GetTempPath());
			if (fpath.Trim().Length > 0)
			    this.txtLocationsTempPath.StringValue = fpath;
		}

		#region " utility functions"

		void CmdILSOpen_Activated(object sender, EventArgs e)
		{
			helpers clsHelp = new helpers();

			String sOpen = "";
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref sOpen);

			// For the "local" ILS profile the host name field holds a MARC file path, so the
			// picker offers .mrk and .mrc files. The returned string is stored as is.
			string fpath = clsHelp.OpenDialog(this, "Open File", sOpen, new string[] { "mrk", "mrc", "*.*" }, true);

			this.txtILSHostName.StringValue = fpath;
		}

		void CmdILSNewProfile_Activated(object sender, EventArgs e)
		{
			// Same id reservation as the menu handlers: read config/id with -100 as the "none"
			// marker, save id + 1, and open the Z39.50 editor for that id.
			helpers clsHelp = new helpers();

			//Get the answer, use it and then increment it by one
			string sDB_ID = "";

			string sFilePath = clsHelp.ConfigPath() + "mebatch_db.xml";

			// A stored id of -100, or no id at all, stops creation with a message; a non-numeric
			// id makes Convert.ToInt32 throw.
			cxmlini.BatchGetSettings(sFilePath, "config", "id", "-100", ref sDB_ID);
			if (Convert.ToInt32(sDB_ID) == -100)
			{
				clsHelp.MessageBox(this,"Unable to create new databases.", "Database Creation Error", false, false);
				return;
			}

			int i = Convert.ToInt32(sDB_ID) + 1;

			cxmlini.BatchSaveSettings(sFilePath, "config", "id", i.ToString());

			frmZ3950DatabasePropertiesController frm = new frmZ3950DatabasePropertiesController();
			frm.Window.Center();
			frm.pPreferences = this;
			frm.LoadDatabaseProperites(sFilePath, i);
			frm.ShowWindow(this);
		}

		internal void LoadILSProfile()
		{
			// Rebuilds the Z39.50 profile combo box from the batch database file. For each
			// mebatch_db/service node, it reads the id attribute and the name child element.
			helpers clsHelp = new helpers();

			// The combo items are cleared first, but entries are only ever added to pzids, so
			// calling this more than once appends the ids again.
			this.cmbISLSelectZ3950Profile.RemoveAll(); 

			//Load the Z3950 Profiles
			XmlDocument MyXmlDocument = new XmlDocument();
			string sFilePath = clsHelp.MEBatchPath();
			MyXmlDocument.Load(sFilePath);
			XmlNodeList oXmlNodeList;

			// XPath relative to the document node: mebatch_db must be the root element, with
			// service children directly beneath it.
			oXmlNodeList = MyXmlDocument.SelectNodes("mebatch_db/service");

			if (!(oXmlNodeList == null))
			{
				int iProfileLocal = 0;
				foreach (XmlNode _oXmlNode in oXmlNodeList)
				{
					
                    try
                    {
                        // Both values are read before anything is added, so a node that lacks its
                        // id or name throws here and is skipped by the empty catch, and no entry
                        // goes into just one of the two lists.
                        string sProfileIDLocal = _oXmlNode.SelectSingleNode("@id").InnerText;
                        string S = _oXmlNode.SelectSingleNode("name").InnerText;
                        cmbISLSelectZ3950Profile.Add(NSObject.FromObject(S));
                        // Appended right after the matching name, which keeps a combo index equal
                        // to its pzids index.
                        pzids.Add(sProfileIDLocal);
                        iProfileLocal += 1;
                    }
                    catch
                    { }
				}
			}
		}

		/// <summary>
		/// Selects the item whose stored id equals the given id, using the index shared by pzids
		/// and the combo box. Only the first match is used, and an id that is not found leaves the
		/// selection unchanged.
		/// </summary>
		private void SelectILSProfile(NSComboBox box, string id)
		{
			helpers clsHelp = new helpers();

			// The comparison is on exact string values, so "5" and "05" do not match.
			for (int i = 0; i < pzids.Count; i++)
			{
				if ((string)pzids[i] == id)
				{
					box.SelectItem(i);
					break;
				}
			}
		}

		/// <summary>
		/// One checkbox gates all eight ILS controls together: only the On state enables them, and
		/// Off or Mixed disables them.
		/// </summary>
		void CkILSEnable_Activated(object sender, EventArgs e)
		{
			bool bState = false;
			if (ckILSEnable.State == NSCellStateValue.On)
				bState = true;

			ckILSUseZ3950.Enabled = bState;
			ckILSIgnoreSSL.Enabled = bState;
			cmbILSProfile.Enabled = bState;
			cmbISLSelectZ3950Profile.Enabled = bState;
			txtILSHostName.Enabled = bState;
			txtILSUsername.Enabled = bState;
			txtILSPassword.Enabled = bState;
			cmbNewProfileButton.Enabled = bState;
		}

		/// <summary>
		/// Loads user preferences
		/// </summary>
		private void LoadPreferences()
		{
			// Reads each setting with a default and copies it into its control. sTemp is reused
			// for every value. The first block, the Z39.50 batch settings, sits inside a try whose
			// catch is empty: an exception there skips the rest of that block, while the settings
			// after it still load.
			helpers clsHelp = new helpers();
			String sTemp = String.Empty;
			// The batch settings come from the batch database file through BatchGetSettings; the
			// plain settings further down come from the main settings file.
			try
			{
				// Codes map to the radio buttons: "0" all, "1" preferred, "2" complete. Example: a
				// stored "1" turns on only the preferred button.
				cxmlini.BatchGetSettings(clsHelp.MEBatchPath(), "config", "batch_download", "0", ref sTemp);
				switch (sTemp)
				{
					case "0":
						this.rdZ3950batchdownloadall.State = NSCellStateValue.On;
						this.rdZ3950batchdownloadpreferred.State = NSCellStateValue.Off;
						this.rdZ3950batchdownloadcomplete.State = NSCellStateValue.Off;
						break;

					case "1":
						this.rdZ3950batchdownloadpreferred.State = NSCellStateValue.On;
						this.rdZ3950batchdownloadall.State = NSCellStateValue.Off;
						this.rdZ3950batchdownloadcomplete.State = NSCellStateValue.Off;
						break;

					case "2":
						this.rdZ3950batchdownloadcomplete.State = NSCellStateValue.On;
						this.rdZ3950batchdownloadpreferred.State = NSCellStateValue.Off;
						this.rdZ3950batchdownloadall.State = NSCellStateValue.Off;
						break;

					// Any unknown code, such as "7" or an empty string, falls back to the same
					// state as "0".
					default:
						this.rdZ3950batchdownloadall.State = NSCellStateValue.On;
						this.rdZ3950batchdownloadpreferred.State = NSCellStateValue.Off;
						this.rdZ3950batchdownloadcomplete.State = NSCellStateValue.Off;
						break;
				}

				// The long default lists are used only when the key is missing; a stored empty
				// string leaves the field with its nib text because of the IsNullOrEmpty check.
				cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "transliteration_fields", "100,110,111,130,240,245,246,250,260,264,440,490,600,610,611,630,651,700,710,711,730,740,800,830", ref sTemp);
				if (!string.IsNullOrEmpty(sTemp))
				{
					this.txtTransLitFInclude.StringValue = sTemp;
				}

				cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "transliteration_subfields_exclude", "uvxy0123456789", ref sTemp);
				if (!string.IsNullOrEmpty(sTemp))
				{
					txtTransLitExcludeSubs.StringValue = sTemp;
				}

                cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "transliteration_subfields_exclude_by_tag", "100$e,110$e,111$j,246$i,260$c,264$c,650$a,700$e,700$i,710$e,710$i,711$i,711$j,730$i", ref sTemp);
				if (!string.IsNullOrEmpty(sTemp))
				{
					txtTransLitExcludeSubsByTag.StringValue = sTemp;
				}

				// An empty stored value is replaced with the clsGlobal default, so the
				// control-fields box is never left blank.
				sTemp = "";
				cxmlini.BatchGetSettings(clsHelp.MEBatchPath(), "config", "batch_control_fields", clsGlobal.Z3950_DEDUP_DEFAULT_CONTROL_FIELDS, ref sTemp);
				if (string.IsNullOrEmpty(sTemp)) 
					sTemp = clsGlobal.Z3950_DEDUP_DEFAULT_CONTROL_FIELDS;

				this.txtZ3950batchControlFields.StringValue = sTemp;

				// "1" means append; every other value, including the default "0", selects
				// overwrite.
				cxmlini.BatchGetSettings(clsHelp.MEBatchPath(), "config", "save_behavior", "0", ref sTemp);
				if (sTemp == "1") //append mode
				{
					this.rdZ3950SaveAppendOverwrite.State = NSCellStateValue.On;
					this.rdZ3950SaveOverwrite.State = NSCellStateValue.Off;
				}
				else
				{
					this.rdZ3950SaveOverwrite.State = NSCellStateValue.On;
					this.rdZ3950SaveAppendOverwrite.State = NSCellStateValue.Off;
				}

				// The default output file is copied as stored; an empty string clears the field.
				cxmlini.BatchGetSettings(clsHelp.MEBatchPath(), "config", "save", "", ref sTemp);
				this.txtZ3950SaveDefaultFile.StringValue = sTemp;

				// The fallback log folder is the user's Documents folder plus
				// marcedit/batch_logs/. Example: ".../Documents" gives
				// ".../Documents/marcedit/batch_logs/".
				string sDefaultPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
				string sLogPath = "marcedit" + Path.DirectorySeparatorChar.ToString() + "batch_logs" + Path.DirectorySeparatorChar.ToString();

				if (!sDefaultPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
					sDefaultPath += Path.DirectorySeparatorChar.ToString();

				string sPath = sDefaultPath + sLogPath;

				// A stored log path is kept only if it exists as a directory and is not numeric. A
				// missing path makes GetAttributes throw and falls back to the default path, as
				// does a path that is a file.
				cxmlini.BatchGetSettings(clsHelp.MEBatchPath(), "config", "batch_log_save_path", sPath, ref sTemp);

				try
				{
					// GetAttributes throws for a path that does not exist, which the catch below
					// turns into the default folder.
					var attr = File.GetAttributes(sTemp);
					if (!attr.HasFlag(FileAttributes.Directory))
					{
						sTemp = sPath;
					}

					// A numeric value, for example "0", is not taken as a log folder even if a
					// folder of that name exists.
					if (clsHelp.IsNumeric(sTemp, ""))
						sTemp = sPath;
				}
				catch
				{
					sTemp = sPath;
				}

				// A trailing separator is added so that log file names can be appended directly.
				if (!sTemp.EndsWith(Path.DirectorySeparatorChar.ToString()))
					sTemp += Path.DirectorySeparatorChar.ToString();

				this.z3950batchlogfile.StringValue = sTemp;
			}
			catch
			{

			}

            // This and the settings below run outside the try, so an exception from here on
            // propagates out of LoadPreferences.
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "ignore_fields_4_insert", "", ref sTemp);
			this.txtInsertLimiter.StringValue = sTemp;

            // A "1" also shows the last backup's first tuple item in the status field. The same
            // checkbox is set again from the "autosave" key further down, so that key decides its
            // final state.
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "autobackup_settings", "1", ref sTemp);
            if (sTemp == "1")
            {
                this.ck_enable_autosave.State = NSCellStateValue.On;
                this.txtAutobackupStatus.StringValue = clsHelp.GetLastBackup().Item1;
            }
            else
            {
                this.ck_enable_autosave.State = NSCellStateValue.Off;
            }

			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "enable_legacy_paging", "0", ref sTemp);
			if (sTemp == "1")
				cmdEnableLegacy.State = NSCellStateValue.On;
			else
				cmdEnableLegacy.State = NSCellStateValue.Off;

			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "engine_fix_lcub_rcub", "1", ref sTemp);
			if (sTemp == "1")
				ckFixBadMnemonics.State = NSCellStateValue.On;
			else
                ckFixBadMnemonics.State = NSCellStateValue.Off;

			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "engine_fix_smart_quotes", "1", ref sTemp);
			if (sTemp == "1")
                ckRemoveSmartChars.State = NSCellStateValue.On;
			else
                ckRemoveSmartChars.State = NSCellStateValue.Off;

            // This key is stored as "true" or "false" text rather than "1" or "0", and Apply
            // writes it back the same way.
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "forceNormalization", "false", ref sTemp);
            if (sTemp == "true")
                ckEnforceNormalization.State = NSCellStateValue.On;
            else
                ckEnforceNormalization.State = NSCellStateValue.Off;

            // The application font name and size are applied only when stored; otherwise the combo
            // boxes keep their nib text, which Apply treats as "no choice" if it contains "<".
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "mac_font_name", "", ref sTemp);
            if (!string.IsNullOrEmpty(sTemp))
                cmb_ApplicationFont.StringValue = sTemp;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "mac_font_size", "", ref sTemp);
            if (!string.IsNullOrEmpty(sTemp))
                cmb_Application_Font_Size.StringValue = sTemp;



			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "network_folder_timeout", "300", ref sTemp);
			this.txtNetworkTimeout.StringValue = sTemp;

			cxmlini.GetSettings(clsHelp.XMLPath(), "font", "name", "Arial Unicode MS", ref sTemp);
			this.cmbEditorFontName.StringValue = sTemp;

			cxmlini.GetSettings(clsHelp.XMLPath(), "font", "size", "13", ref sTemp);
			this.txtMarcEditorFontSize.StringValue = sTemp;

			// A non-numeric value is reset to "1"; a numeric value other than "1", such as "2",
			// turns the option off.
			cxmlini.GetSettings(clsHelp.XMLPath(), "sorting", "f880sort", "1", ref sTemp);
			if (clsHelp.IsNumeric(sTemp, "") == false)
				sTemp = "1";

			if (sTemp == "1")
				this.ckOther880Linking.State = NSCellStateValue.On;
			else
                this.ckOther880Linking.State = NSCellStateValue.Off;

			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "defaultencoding", "marc8", ref sTemp);
			this.cmb_file_encoding.StringValue = sTemp;

			// "-1" means off and any other value means on; this sets the same checkbox as
			// autobackup_settings above, and this later value is the one the window shows.
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "autosave", "-1", ref sTemp);
			if (sTemp == "-1")
                this.ck_enable_autosave.State = NSCellStateValue.Off;
			else
                this.ck_enable_autosave.State = NSCellStateValue.On;

			cxmlini.GetSettings(clsHelp.XMLPath(), "sorting", "f880sortinfile", "1", ref sTemp);
			if (sTemp == "1")
                this.ckOther880Infile.State = NSCellStateValue.On;
			else
                this.ckOther880Infile.State = NSCellStateValue.Off;

			// Both branches load the logging path; they differ only in whether the path controls
			// are enabled. Any value other than "false", in any case, counts as enabled.
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "logging_editor", "false", ref sTemp);
			if (sTemp.ToLower() == "false")
			{
                this.ckEnableLogging.State = NSCellStateValue.Off;
                this.txtLoggingPath.Enabled = false;
                this.cmdOpenLogging.Enabled = false;
				cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "logging_editor_path", clsHelp.LogDataPath(), ref sTemp);
                this.txtLoggingPath.StringValue = sTemp;
			}
			else
			{
                this.ckEnableLogging.State = NSCellStateValue.On;
                this.txtLoggingPath.Enabled = true;
                this.cmdOpenLogging.Enabled = true;
				cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "logging_editor_path", clsHelp.LogDataPath(), ref sTemp);
                this.txtLoggingPath.StringValue = sTemp;
			}

            // A saved task folder that no longer exists is replaced with the default task path, so
            // the field never shows a missing folder.
            cxmlini.GetSettings(clsHelp.XMLPath(), "network", "task_folder", clsHelp.TaskDataPath(false), ref sTemp);
            if (Directory.Exists(sTemp))
            {
                this.txtLocationsTaskFolder.StringValue = sTemp;
            }
            else
            {
                this.txtLocationsTaskFolder.StringValue = clsHelp.TaskDataPath(false);
            }

            // The temp path gets a trailing separator, so file names can be appended directly.
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "TempPath", Path.GetTempPath(), ref sTemp);
			if (!sTemp.EndsWith(Path.DirectorySeparatorChar.ToString()))
				sTemp += Path.DirectorySeparatorChar.ToString();

			this.txtLocationsTempPath.StringValue = sTemp;

			// The other ILS values are read only when ils_enabled is "1"; otherwise only the
			// checkbox is cleared, and the remaining ILS controls keep their nib state.
			cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_enabled", "0", ref sTemp);
			if (sTemp == "1")
			{
				this.ckILSEnable.State = NSCellStateValue.On;
				this.cmbILSProfile.Enabled = true; this.txtILSHostName.Enabled = true;
				this.txtILSUsername.Enabled = true; this.txtILSPassword.Enabled = true;
				this.ckILSUseZ3950.Enabled = true; this.ckILSIgnoreSSL.Enabled = true;
				this.cmbISLSelectZ3950Profile.Enabled = true; this.cmbNewProfileButton.Enabled = true;

                cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_name", "", ref sTemp);
				cmbILSProfile.StringValue = sTemp;

				if (sTemp.ToLower() == "local")
				{
					this.cmdILSOpen.Hidden = false;
				}

                cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations",  "ils_hostname", "", ref sTemp);
				this.txtILSHostName.StringValue = sTemp;

                cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations",  "ils_username", "", ref sTemp);
				this.txtILSUsername.StringValue = sTemp;

				sTemp = "";
				cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_password", "", ref sTemp);
				// The stored password is decrypted with the shared clsGlobal key; Apply encrypts
				// it with the same key.
				this.txtILSPassword.StringValue = clsHelp.Decrypt(sTemp, clsGlobal.Encryption_Key);

                cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_ignore_ssl", "-1", ref sTemp);
				if (sTemp == "1")
                    this.ckILSIgnoreSSL.State = NSCellStateValue.On;
				else
                    this.ckILSIgnoreSSL.State = NSCellStateValue.Off;

				string iProfile = "";

                // Z39.50 use is turned on when ils_z3950 is "1" or when an ILS profile id other
                // than "-1" is found. The id is then read from the integrations section and
                // matched against pzids to select the combo item.
                cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_z3950", "", ref sTemp);
				cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "settings", "ils_z3950_id", "-1", ref iProfile);

				if (sTemp == "1" || iProfile != "-1")
				{
                    this.ckILSUseZ3950.State = NSCellStateValue.On;
					cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_z3950_id", "-1", ref sTemp);
					SelectILSProfile(cmbISLSelectZ3950Profile, sTemp);
				}
			}
			else
				this.ckILSEnable.State = NSCellStateValue.Off;

            // These two options are only switched on here, never off, so the checkbox keeps its
            // nib state when the stored value is not "1".
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref sTemp);
			if (sTemp == "1")
                this.ckCompileAsUTF8.State = NSCellStateValue.On;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref sTemp);
			if (sTemp == "1")
                this.ckCompileAsMARC8.State = NSCellStateValue.On;

            sTemp = "";
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "editor_encoding", "UTF8", ref sTemp);
            this.cmbEditorDefaultEncoding.StringValue = sTemp;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "control_tag", "001", ref sTemp);
			this.txtOtherControlNumberTag.StringValue = sTemp;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "call_tag", "090$a", ref sTemp);
			this.txtOtherCallNumberTag.StringValue = sTemp;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "title_tag", "245$a", ref sTemp);
			this.txtOtherTitleTag.StringValue = sTemp;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "author_tag", "1xx$a", ref sTemp);
			this.txtOtherAuthorTag.StringValue = sTemp;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "isbn_tag", "020$a", ref sTemp);
			this.txtISBNTag.StringValue = sTemp;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "usePreview", "no", ref sTemp);
			if (sTemp == "yes")
                this.ckPreviewMode.State = NSCellStateValue.On;
			else
                this.ckPreviewMode.State = NSCellStateValue.Off;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "usePreviewSize",clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref sTemp);
			this.txtPreviewSize.StringValue = sTemp;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "recordsperpage", "100", ref sTemp);
            this.txtMarcEditorRecordsPerPage.StringValue = sTemp;

            // "kd" selects rdKD; any other value turns on rdCForm. Only one cell is set here.
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "utfnotation", "kd", ref sTemp);
			if (sTemp == "kd")
                this.rdKD.State = NSCellStateValue.On;
			else
                this.rdCForm.State = NSCellStateValue.On;

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "diacritics", "1", ref sTemp);
			if (sTemp == "1")
                this.ckDiacritics.State = NSCellStateValue.On;
			else
                this.ckDiacritics.State = NSCellStateValue.Off;

            // The 880 rules setting is read only when MARC21 is on. Both inner branches enable the
            // 880 checkbox; only "1" also checks it. With MARC21 off, the 880 checkbox keeps its
            // nib state.
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "marc21_format", "1", ref sTemp);

			if (sTemp == "1")
			{
                this.ckMARC21.State = NSCellStateValue.On;
				cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "b880NormalizationSpecialRulesEx", "1", ref sTemp);
				if (sTemp == "1")
				{
					this.ck880NormalizeRules.Enabled = true; this.ck880NormalizeRules.State = NSCellStateValue.On;
				}
				else
				{
					this.ck880NormalizeRules.Enabled = true;
				}
			}
			else
			{
                this.ckMARC21.State = NSCellStateValue.Off;
			}

			// The stored stylesheet path may start with the token "{XSLT}/", which is replaced by
			// the XSLT folder. Example: "{XSLT}/custom.xsl" becomes XSLTPath() + "custom.xsl".
			cxmlini.GetSettings(clsHelp.XMLPath(), "xslt", "marcxml", "", ref sTemp);
			sTemp = sTemp.Replace("{XSLT}/", clsHelp.XSLTPath());

			//Valid Path?
			if (!File.Exists(sTemp))
			{
				// If the stored file is missing, the MARC21slimMnemonic.xsl stylesheet in the XSLT
				// folder is used when it exists; otherwise the field keeps its nib text.
				if (File.Exists(clsHelp.XSLTPath() + "MARC21slimMnemonic.xsl"))
				{
                    this.txtMARCXML.StringValue = clsHelp.XSLTPath() + "MARC21slimMnemonic.xsl";
				}
			}
			else
			{
                this.txtMARCXML.StringValue = sTemp;
			}

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "marcxml_sax", "1", ref sTemp);
            if (sTemp == "1")
                this.ckNativeOption.State = NSCellStateValue.On;
            else
                this.ckNativeOption.State = NSCellStateValue.Off;
		
            cxmlini.GetSettings(clsHelp.XMLPath(), "xslt", "namespace", "0", ref sTemp);
			if (sTemp == "0")
                this.ckUseNamespace.State = NSCellStateValue.Off;
			else
                this.ckUseNamespace.State = NSCellStateValue.On;

            // "msxml" selects that engine; any other stored value selects Saxon.
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "xslt_engine", "msxml", ref sTemp);
			if (sTemp == "msxml")
			{
				this.rdMSXML.State = NSCellStateValue.On; this.rdSaxon.State = NSCellStateValue.Off;
			}
			else
			{
				this.rdSaxon.State = NSCellStateValue.On; this.rdMSXML.State = NSCellStateValue.Off;
			}

            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "autoupdate", "1", ref sTemp);
			if (sTemp == "1")
				this.ckAutoUpdate.State = NSCellStateValue.On;
			else
				this.ckAutoUpdate.State = NSCellStateValue.Off;

			//OCLC
			sTemp = "";
			// The OCLC fields are filled for the saved default profile before the profile list is
			// built, so the list's selection can be matched to current_oclc_profile.
			cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "oclcapi", "default_profile", "default", ref sTemp);
			this.current_oclc_profile = sTemp;
			LoadOCLCValues(sTemp);

			// Profile names are stored as one ";"-separated string; when the key is missing, the
			// only profile is "default".
			cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "oclcapi", "oclc_profiles", "default", ref sTemp);
			this.cmbOCLCProfiles.RemoveAll();

			// Splitting keeps empty segments, so a stored "default;;work" adds an empty item
			// between the two names.
			string[] profiles = sTemp.Split(";".ToCharArray());

			int iPostion = 0;
			int i = 0;

			foreach (string s in profiles)
			{
				cmbOCLCProfiles.Add(NSObject.FromObject(s));
				if (s == current_oclc_profile)
					iPostion = i;
				i++;
			}

			// Selects the position of the current profile, or the first item when no name matches.
			// Example: "default;work;home" with current "work" selects index 1.
			cmbOCLCProfiles.SelectItem(iPostion);
		}


        /// <summary>
        /// Only "z3950" is recognised; any other value leaves the selected tab unchanged.
        /// </summary>
        internal void SetTab(string tab)
        {
            if (tab == "z3950")
            {
                // The Z39.50 settings are the seventh tab, at index 6; changing the tab order in
                // the nib would change which page opens.
                this.tabViewHost.SelectAt(6);
            }
        }


		/// <summary>
		/// Loads the values related to the OCLC API Key 
		/// </summary>

		private void LoadOCLCValues(string sprofile = "")
		{

			// Fills the OCLC fields from one profile's stored keys. The metadata key and secret
			// are decrypted with the shared clsGlobal key, and the other values are copied as
			// stored. Missing keys give empty strings, except the schema, which falls back to
			// "Library Of Congress".
			helpers clsHelp = new helpers();

			string sresult = "";

			// An empty profile name is replaced by the stored default_profile, or "default" when
			// none is stored.
			if (string.IsNullOrEmpty(sprofile))
			{
				cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "oclcapi", "default_profile", "default", ref sprofile);
			}

			string profile = "";
			// Example: profile "work" reads "work_metadatakey", while "default" reads plain
			// "metadatakey".
			if (sprofile != "default")
			{
				profile = sprofile + "_";
			}

            cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "oclcapi", profile + "metadatakey", "", ref sresult);
			// Each value is read into the same sresult variable; every call passes its own
			// default, so a missing key yields that default.
			this.txtOCLCMetadataKey.StringValue = clsHelp.Decrypt(sresult, clsGlobal.Encryption_Key);

            cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "oclcapi", profile + "secretkey", "", ref sresult);
			this.txtOCLCSecretKey.StringValue = clsHelp.Decrypt(sresult, clsGlobal.Encryption_Key);


            cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "oclcapi", profile + "instcode", "", ref sresult);
			this.txtOCLCInstitutionalCode.StringValue = sresult;

            cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "oclcapi", profile + "holdingscode", "", ref sresult);
			this.txtOCLCHoldingsCode.StringValue = sresult;

            cxmlini.GetSettings(clsHelp.IntegrationConfigPath(),"oclcapi", profile + "affil_inst_code", "", ref sresult);
			// An empty stored affiliate code leaves the affiliate field and its checkbox as they
			// were, so callers that need them cleared call ResetOCLCValues first.
			if (!string.IsNullOrEmpty(sresult))
			{
				//populate
				this.txtOCLCAffiliateCode.Enabled = true;
				this.txtOCLCAffiliateCode.StringValue = sresult;
				this.ckEnableAffiliateCode.State = NSCellStateValue.On;
			}

            // The schema combo box always receives a value: the stored one, or the named default.
            cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "oclcapi", profile + "schema", "Library Of Congress", ref sresult);
            this.cmbSchema.StringValue = sresult;

			
		}

		/// <summary>
		/// Applies the currently selected prefernces to the user's prefernce files
		/// </summary>
		private void CmdApply_Activated(object sender, System.EventArgs e)
		{
			// Writes every control back to the three stores and updates the matching clsGlobal
			// values. The OCLC profile list and the current profile's fields are saved near the
			// end, and MainClass.LoadOptions runs last so that the rest of the program rereads the
			// saved settings.
			helpers clsHelp = new helpers();
			string s = "";

			// Maps the radio buttons back to the codes LoadPreferences reads: all "0", preferred
			// "1", complete "2"; with none on, "0" is saved.
			if (this.rdZ3950batchdownloadall.State == NSCellStateValue.On)
				s = "0";
			else if (this.rdZ3950batchdownloadpreferred.State == NSCellStateValue.On)
				s = "1";
			else if (this.rdZ3950batchdownloadcomplete.State == NSCellStateValue.On)
				s = "2";
			else
				s = "0";

			// The transliteration lists are saved as typed, with no checking of their format.
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "transliteration_fields", this.txtTransLitFInclude.StringValue);
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "transliteration_subfields_exclude", this.txtTransLitExcludeSubs.StringValue);
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "transliteration_subfields_exclude_by_tag", this.txtTransLitExcludeSubsByTag.StringValue);
			
			cxmlini.BatchSaveSettings(clsHelp.MEBatchPath(), "config", "batch_download", s);

			s = this.txtZ3950batchControlFields.StringValue;
			cxmlini.BatchSaveSettings(clsHelp.MEBatchPath(), "config", "batch_control_fields", s);

			if (this.rdZ3950SaveOverwrite.State == NSCellStateValue.On)
				s = "0";
			else
				s = "1";

			cxmlini.BatchSaveSettings(clsHelp.MEBatchPath(), "config", "save_behavior", s);
			cxmlini.BatchSaveSettings(clsHelp.MEBatchPath(), "config", "save", this.txtZ3950SaveDefaultFile.StringValue);
			cxmlini.BatchSaveSettings(clsHelp.MEBatchPath(), "config", "batch_log_save_path", this.z3950batchlogfile.StringValue);

			// Text of only spaces is saved as an empty string; any other text is saved untrimmed.
			if (this.txtInsertLimiter.StringValue.Trim().Length == 0)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "ignore_fields_4_insert", "");
			else
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "ignore_fields_4_insert", this.txtInsertLimiter.StringValue);

			// The same checkbox feeds both autobackup_settings and, further down, autosave, so the
			// two keys are always saved in agreement.
			if (this.ck_enable_autosave.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "autobackup_settings", "1");
			else
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "autobackup_settings", "0");

			if (this.ckEnforceNormalization.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "forceNormalization", "true");
			else
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "forceNormalization", "false");

            // A name is saved only if it is not blank and contains no "<"; otherwise the key is
            // deleted, which makes LoadPreferences leave the combo box with its nib text.
            if (this.cmb_ApplicationFont.StringValue.Trim().Length > 0 && this.cmb_ApplicationFont.StringValue.IndexOf("<") == -1)
            {
                cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "mac_font_name", this.cmb_ApplicationFont.StringValue);
            }
            else
            {
                cxmlini.DeleteSettings(clsHelp.XMLPath(), "settings", "mac_font_name");
            }



            if (this.cmb_Application_Font_Size.StringValue.Trim().Length > 0 && this.cmb_Application_Font_Size.StringValue.IndexOf("<") == -1)
            {
                cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "mac_font_size", this.cmb_Application_Font_Size.StringValue);
            }
            else
            {
                cxmlini.DeleteSettings(clsHelp.XMLPath(), "settings", "mac_font_size");
            }

            if (this.cmdEnableLegacy.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "enable_legacy_paging", "1");
			else
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "enable_legacy_paging", "0");

			if (this.ckRemoveSmartChars.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "engine_fix_smart_quotes", "1");
			else         
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "engine_fix_smart_quotes", "0");

			if (this.ckFixBadMnemonics.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "engine_fix_lcub_rcub", "1");
			else                 
			    cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "engine_fix_lcub_rcub", "0");

			// The editor font name and size are saved as typed, even when empty.
			cxmlini.SaveSettings(clsHelp.XMLPath(), "font", "name", this.cmbEditorFontName.StringValue);
			cxmlini.SaveSettings(clsHelp.XMLPath(), "font", "size", this.txtMarcEditorFontSize.StringValue);
            cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "network_folder_timeout", this.txtNetworkTimeout.StringValue);




			// Writes "1" or "-1", matching the values LoadPreferences tests for.
			if (this.ck_enable_autosave.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "autosave", "1");
			else                 
			    cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "autosave", "-1");
			
			// With logging off, only the "false" flag is written and the stored path is kept
			// unchanged.
			if (this.ckEnableLogging.State == NSCellStateValue.Off)
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "logging_editor", "false");
			}
			else
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "logging_editor", "true");
                cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "logging_editor_path", this.txtLoggingPath.StringValue);
			}

			// The choice is saved and also applied at once: kd sets clsGlobal to
			// NormalizationForm.FormD, and the other choice to FormC.
			if (this.rdKD.State == NSCellStateValue.On)
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "utfnotation", "kd");
				clsGlobal.UTF8Normalization = System.Text.NormalizationForm.FormD;
			}
			else
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "utfnotation", "c");
				clsGlobal.UTF8Normalization = System.Text.NormalizationForm.FormC;
			}

			// Saved and applied to clsGlobal.UseDiacritics at once.
			if (this.ckDiacritics.State == NSCellStateValue.On)
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "diacritics", "1");
				clsGlobal.UseDiacritics = true;

			}
			else
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "diacritics", "0");
				 clsGlobal.UseDiacritics = false;
			}

			//write the default encoding is not compiling the data as MARC-8/UTF-8 
			string sResult = this.cmb_file_encoding.StringValue;
			// Empty, "marc8", "utf8" and "marc8/utf8", compared case-insensitively, are saved
			// lowercased. Any other numeric value is saved unchanged. Other text is cut before its
			// first "(" when that comes after the first character. Example: "utf-16 (1200)" gives
			// Substring(0, 6) = "utf-16".
			if (sResult != "" && sResult.ToLower() != "marc8" && sResult.ToLower() != "utf8" && sResult.ToLower() != "marc8/utf8")
			{
				//did I get a code or a description?
				if (clsHelp.IsNumeric(sResult, ""))
				{
					//good to go
					cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "defaultencoding", sResult);
				}
				else
				{
					//if not numeric - have to split the number from the string
					if (sResult.IndexOf("(") > 0)
						sResult = sResult.Substring(0, sResult.IndexOf("(") - 1).Trim();
					// Text with no "(", or with "(" as its first character, is saved unchanged.
					cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "defaultencoding", sResult);
				}
			}
			else
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "defaultencoding", sResult.ToLower());
			}

            // With MARC21 off, the 880 rules are forced off both in the file and in clsGlobal,
            // whatever that checkbox shows.
            if (this.ckMARC21.State == NSCellStateValue.On)
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marc21_format", "1");
				clsGlobal.IsMARC21 = true;

				if (this.ck880NormalizeRules.State == NSCellStateValue.On)
				{
					cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "b880NormalizationSpecialRulesEx", "1");
					clsGlobal.b880SpecialRules = true;
				}
				else
				{
					cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "b880NormalizationSpecialRulesEx", "0");
					clsGlobal.b880SpecialRules = false;
				}
			}
			else
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marc21_format", "0");
				clsGlobal.IsMARC21 = false;
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "b880NormalizationSpecialRulesEx", "0");
				clsGlobal.b880SpecialRules = false;
			}

            // The stylesheet path is saved with the folder expanded, not with the "{XSLT}/" token,
            // and clsGlobal is updated to the same path.
            cxmlini.SaveSettings(clsHelp.XMLPath(), "xslt", "marcxml", this.txtMARCXML.StringValue);

            clsGlobal.MARCXMLPath = this.txtMARCXML.StringValue;

            if (this.ckNativeOption.State == NSCellStateValue.On)
                cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marcxml_sax", "1");
            else
                cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marcxml_sax", "0");
		

            // Saved and mirrored in clsGlobal.UseNamespace at once.
            if (this.ckUseNamespace.State == NSCellStateValue.On)
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "xslt", "namespace", "1");
				clsGlobal.UseNamespace = true;
			}
			else
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "xslt", "namespace", "0");
				clsGlobal.UseNamespace = false;
			}

			if (this.rdMSXML.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "xslt_engine", "msxml");
			else
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "xslt_engine", "saxon");

            if (this.ckAutoUpdate.State == NSCellStateValue.On)
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "autoupdate", "1");
				clsGlobal.AutoUpdate = true;
			}
			else
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "autoupdate", "0");
				clsGlobal.AutoUpdate = false;
			}

			if (this.ckOther880Linking.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "sorting", "f880sort", "1");
			else                 
			    cxmlini.SaveSettings(clsHelp.XMLPath(), "sorting", "f880sort", "0");
			
			if (this.ckOther880Infile.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "sorting", "f880sortinfile", "1");
			else                 
			    cxmlini.SaveSettings(clsHelp.XMLPath(), "sorting", "f880sortinfile", "0");

			// The task folder is saved even if it does not exist.
			cxmlini.SaveSettings(clsHelp.XMLPath(), "network", "task_folder", this.txtLocationsTaskFolder.StringValue);

			try
			{
				// The list file name is appended with no separator, so the folder text must end in
				// one. Creation errors are ignored.
				if (!File.Exists(this.txtLocationsTaskFolder.StringValue + "_tasks.txt"))
					File.Create(this.txtLocationsTaskFolder.StringValue + "_tasks.txt");
			}
			catch (Exception)
			{}

            // The temp path is saved as shown; LoadPreferences adds the trailing separator when it
            // is missing.
            cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "TempPath", this.txtLocationsTempPath.StringValue);

			// With ILS enabled but no profile name, a message is shown and the settings are stored
			// as disabled, with the host, user, password and name blanked. ils_ignore_ssl and the
			// Z39.50 keys are not touched in that case, nor in the disabled branch.
			if (this.ckILSEnable.State == NSCellStateValue.On)
			{
				if (cmbILSProfile.StringValue.Trim().Length == 0)
				{
					// The message comes first; the enabled flag written below is still "0", so the
					// next load shows ILS as disabled.
					clsHelp.MessageBox(this,"No ILS Profile has been selected.  No ILS options will be saved.", "ILS Integration Profile", false, false);
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_enabled", "0");
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_hostname", "");
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_username", "");
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_password", "");
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_name", "");

				}
				else
				{
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_enabled", "1");
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_hostname", this.txtILSHostName.StringValue);
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_username", this.txtILSUsername.StringValue);
					// The password is encrypted with the shared clsGlobal key before saving;
					// LoadPreferences decrypts it with the same key.
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_password", clsHelp.Encrypt(this.txtILSPassword.StringValue, clsGlobal.Encryption_Key));
					cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_name", this.cmbILSProfile.StringValue);

					if (this.ckILSIgnoreSSL.State == NSCellStateValue.On)
						cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_ignore_ssl", "1");
					else                 
					    cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_ignore_ssl", "0");
					
					// ils_z3950 is "1" when the checkbox is on or any Z39.50 profile is selected.
					// The id is written only for an index inside pzids, so a stale index writes no
					// id.
					if (this.ckILSUseZ3950.State == NSCellStateValue.On || this.cmbISLSelectZ3950Profile.SelectedIndex > -1)
					{
						// Example: selected index 2 with three ids in pzids saves pzids[2]; index
						// 3 would save no id.
						if (this.cmbISLSelectZ3950Profile.SelectedIndex > -1 && this.cmbISLSelectZ3950Profile.SelectedIndex < pzids.Count)
							cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_z3950_id", (string)pzids[(int)this.cmbISLSelectZ3950Profile.SelectedIndex]);
						cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_z3950", "1");
					}
					else
					    cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_z3950", "0");
					
				}
			}
			else
			{
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_enabled", "0");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_hostname", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_username", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_password", "");
				cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", "ils_name", "");
			}

			// If both boxes are checked, the MARC8 block below runs second and wins, leaving utf8
			// "0" and marc8 "1".
			if (this.ckCompileAsUTF8.State == NSCellStateValue.On)
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marceditoralwayssaveutf8", "1");
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marceditoralwayssavemarc8", "0");
			}
			else
			{
                cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marceditoralwayssaveutf8", "0");
			}

			// Runs after the UTF-8 block, so its values are the ones left in the file.
			if (this.ckCompileAsMARC8.State == NSCellStateValue.On)
			{
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marceditoralwayssaveutf8", "0");
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marceditoralwayssavemarc8", "1");
			}
			else
                cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "marceditoralwayssavemarc8", "0");

            
			// The encoding and records-per-page values are saved as typed, without a numeric
			// check.
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "editor_encoding", this.cmbEditorDefaultEncoding.StringValue);

			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "recordsperpage", this.txtMarcEditorRecordsPerPage.StringValue);

			if (this.ckPreviewMode.State == NSCellStateValue.On)
				cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "usePreview", "yes");
			else                 
			    cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "usePreview", "no");
			
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "usePreviewSize", this.txtPreviewSize.StringValue);

			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "control_tag", this.txtOtherControlNumberTag.StringValue);
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "call_tag", this.txtOtherCallNumberTag.StringValue);
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "title_tag", this.txtOtherTitleTag.StringValue);
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "author_tag", this.txtOtherAuthorTag.StringValue);
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "isbn_tag", this.txtISBNTag.StringValue);

			string sSave = "";

			// Every item in the list, the default included, is joined with ";". Example:
			// ["default", "work"] gives "default;work" once the trailing ";" is trimmed.
			for (int i = 0; i < this.cmbOCLCProfiles.Count; i++)
			{
				sSave += this.cmbOCLCProfiles.GetItemObject(i).ToString() + ";";
			}

			// Only trailing separators are removed; an empty name in the middle of the list still
			// leaves ";;".
			sSave = sSave.TrimEnd(";".ToCharArray());
			cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", "oclc_profiles", sSave);

			// Only the current profile's fields are saved. Other profiles keep whatever was stored
			// for them, because the fields hold one profile at a time.
			SaveOCLCProfile(this.current_oclc_profile);

			// Called last, after every store has been written, so that the options it loads
			// include this save.
			MainClass.LoadOptions();
		}

		private void SaveOCLCProfile(string current_p = "")
		{
			// Writes the current OCLC fields under the profile's key prefix and records the
			// profile as default_profile. An empty name is treated as "default", which uses
			// unprefixed keys.
			helpers clsHelp = new helpers();

			// Maps the empty name left by a delete onto the default profile, so the cleared fields
			// are saved there.
			if (current_p == "")
				current_p = "default";

			string created_prefix = current_p;

			// Stored before the prefix is built, so the next LoadPreferences opens this profile.
			cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", "default_profile", current_p);

			// Example: "work" gives the prefix "work_"; "default" gives no prefix.
			if (created_prefix == "default" || string.IsNullOrEmpty(created_prefix))
				created_prefix = "";
			else
				created_prefix += "_";

			//Saving options
			//NOTE: the user module uses a hard-coded default profile.  The create and delete options -
			//should not be able to modify/delete default profile items 

			cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", created_prefix + "metadatakey", clsHelp.Encrypt(this.txtOCLCMetadataKey.StringValue, clsGlobal.Encryption_Key));
			// Six keys are written; the search key and the principal id keys that
			// DeleteOCLCProfile handles are not written here.
			cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", created_prefix + "secretkey", clsHelp.Encrypt(this.txtOCLCSecretKey.StringValue, clsGlobal.Encryption_Key));
			cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", created_prefix + "instcode", this.txtOCLCInstitutionalCode.StringValue);
			cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", created_prefix + "affil_inst_code", this.txtOCLCAffiliateCode.StringValue);
			cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", created_prefix + "holdingscode", this.txtOCLCHoldingsCode.StringValue);
			cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", created_prefix + "schema", this.cmbSchema.StringValue);
		}

		/// <summary>
		/// Closes without applying, so any edits since the last Apply are discarded.
		/// </summary>
		void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		#endregion
		#endregion
		#region " strongly typed window accessor"

		/// <summary>
		/// Hides the base Window property with a typed version; the cast fails if the nib's window
		/// is not a frmPreferences.
		/// </summary>
		public new frmPreferences Window
		{
			get
			{
				return (frmPreferences)base.Window;
			}
		}

		#endregion

		#region " outlets"

		/// <summary>
		/// Each outlet is set by the runtime when the nib loads and matches a control by name;
		/// renaming one requires the same change in the nib.
		/// </summary>
		[Outlet]
		AppKit.NSBox boxZ3950BatchProcessSettings { get; set; }

		[Outlet]
		AppKit.NSBox boxZ3950SaveFileSettings { get; set; }

		[Outlet]
		AppKit.NSButton ck_enable_autosave { get; set; }

		[Outlet]
		AppKit.NSButton ck880NormalizeRules { get; set; }

		[Outlet]
		AppKit.NSButton ckAutoUpdate { get; set; }

		[Outlet]
		AppKit.NSButton ckCompileAsMARC8 { get; set; }

		[Outlet]
		AppKit.NSButton ckCompileAsUTF8 { get; set; }

		[Outlet]
		AppKit.NSButton ckDiacritics { get; set; }

		[Outlet]
		AppKit.NSButton ckEnableAffiliateCode { get; set; }

		[Outlet]
		AppKit.NSButton ckEnableLogging { get; set; }

		[Outlet]
		AppKit.NSButton ckEnforceNormalization { get; set; }

		[Outlet]
		AppKit.NSButton ckFixBadMnemonics { get; set; }

		[Outlet]
		AppKit.NSButton ckILSEnable { get; set; }

		[Outlet]
		AppKit.NSButton ckILSIgnoreSSL { get; set; }

		[Outlet]
		AppKit.NSButton ckILSUseZ3950 { get; set; }

		[Outlet]
		AppKit.NSButton ckMARC21 { get; set; }

		[Outlet]
		AppKit.NSButton ckNativeOption { get; set; }

		[Outlet]
		AppKit.NSButton ckOther880Infile { get; set; }

		[Outlet]
		AppKit.NSButton ckOther880Linking { get; set; }

		[Outlet]
		AppKit.NSButton ckPreviewMode { get; set; }

		[Outlet]
		AppKit.NSButton ckRemoveSmartChars { get; set; }

		[Outlet]
		AppKit.NSButton ckSuggestPreview { get; set; }

		[Outlet]
		AppKit.NSButton ckUseEnhancedPaging { get; set; }

		[Outlet]
		AppKit.NSButton ckUseNamespace { get; set; }

		[Outlet]
		AppKit.NSComboBox cmb_Application_Font_Size { get; set; }

		[Outlet]
		AppKit.NSComboBox cmb_ApplicationFont { get; set; }

		[Outlet]
		AppKit.NSComboBox cmb_file_encoding { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbEditorDefaultEncoding { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbEditorFontName { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbILSProfile { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbISLSelectZ3950Profile { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbNewProfileButton { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbOCLCProfiles { get; set; }

		[Outlet]
		AppKit.NSButton cmbRequestKey { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbSchema { get; set; }

		[Outlet]
		AppKit.NSButton cmdAddOCLCProfile { get; set; }

		[Outlet]
		AppKit.NSButton cmdApply { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyLocalFiles { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyProfile { get; set; }

		[Outlet]
		AppKit.NSButton cmdDeleteOCLCProfile { get; set; }

		[Outlet]
		AppKit.NSButton cmdEnableLegacy { get; set; }

		[Outlet]
		AppKit.NSButton cmdILSNewProfile { get; set; }

		[Outlet]
		AppKit.NSButton cmdILSOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdLocationTaskFolderOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdLocationTaskFolderReset { get; set; }

		[Outlet]
		AppKit.NSButton cmdLocationTempPathOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdOCLCGetCodes { get; set; }

		[Outlet]
		AppKit.NSButton cmdOCLCValidateKeys { get; set; }

		[Outlet]
		AppKit.NSButton cmdOk { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenLogging { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenMARCXML { get; set; }

		[Outlet]
		AppKit.NSButton cmdZ3950SaveSetDefaultFile { get; set; }

		[Outlet]
		AppKit.NSMatrix matrixEngine { get; set; }

		[Outlet]
		AppKit.NSMatrix matrixNormalization { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuNewSRUProfile { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuNewZ3950Profile { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdCForm { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdKD { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdMSXML { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdSaxon { get; set; }

		[Outlet]
		AppKit.NSButton rdZ3950batchdownloadall { get; set; }

		[Outlet]
		AppKit.NSButton rdZ3950batchdownloadcomplete { get; set; }

		[Outlet]
		AppKit.NSButton rdZ3950batchdownloadpreferred { get; set; }

		[Outlet]
		AppKit.NSButton rdZ3950SaveAppendOverwrite { get; set; }

		[Outlet]
		AppKit.NSButton rdZ3950SaveOverwrite { get; set; }

		[Outlet]
		AppKit.NSTabView tabViewHost { get; set; }

		[Outlet]
		AppKit.NSTextField txtAutobackupStatus { get; set; }

		[Outlet]
		AppKit.NSTextField txtILSHostName { get; set; }

		/// <summary>
		/// A secure text field, so the ILS password is masked while typed; Apply encrypts it before
		/// storing.
		/// </summary>
		[Outlet]
		AppKit.NSSecureTextField txtILSPassword { get; set; }

		[Outlet]
		AppKit.NSTextField txtILSUsername { get; set; }

		[Outlet]
		AppKit.NSTextField txtInsertLimiter { get; set; }

		[Outlet]
		AppKit.NSTextField txtISBNTag { get; set; }

		[Outlet]
		AppKit.NSTextField txtLocationsTaskFolder { get; set; }

		[Outlet]
		AppKit.NSTextField txtLocationsTempPath { get; set; }

		[Outlet]
		AppKit.NSTextField txtLoggingPath { get; set; }

		/// <summary>
		/// The editor font size is a combo box, so a size can be picked from a list or typed; its
		/// text is saved without a numeric check.
		/// </summary>
		[Outlet]
		AppKit.NSComboBox txtMarcEditorFontSize { get; set; }

		[Outlet]
		AppKit.NSTextField txtMarcEditorRecordsPerPage { get; set; }

		[Outlet]
		AppKit.NSTextField txtMARCXML { get; set; }

		[Outlet]
		AppKit.NSTextField txtNetworkTimeout { get; set; }

		[Outlet]
		AppKit.NSTextField txtOCLCAffiliateCode { get; set; }

		/// <summary>
		/// The holding code is a combo box so that CmdOCLCGetCodes can fill its list while the user
		/// can still type a code.
		/// </summary>
		[Outlet]
		AppKit.NSComboBox txtOCLCHoldingsCode { get; set; }

		[Outlet]
		AppKit.NSTextField txtOCLCInstitutionalCode { get; set; }

		[Outlet]
		AppKit.NSTextField txtOCLCMetadataKey { get; set; }

		[Outlet]
		AppKit.NSTextField txtOCLCSearchKey { get; set; }

		[Outlet]
		AppKit.NSTextField txtOCLCSecretKey { get; set; }

		[Outlet]
		AppKit.NSTextField txtOtherAuthorTag { get; set; }

		[Outlet]
		AppKit.NSTextField txtOtherCallNumberTag { get; set; }

		[Outlet]
		AppKit.NSTextField txtOtherControlNumberTag { get; set; }

		[Outlet]
		AppKit.NSTextField txtOtherTitleTag { get; set; }

		[Outlet]
		AppKit.NSTextField txtPreviewSize { get; set; }

		[Outlet]
		AppKit.NSTextField txtTransLitExcludeSubs { get; set; }

		[Outlet]
		AppKit.NSTextField txtTransLitExcludeSubsByTag { get; set; }

		[Outlet]
		AppKit.NSTextField txtTransLitFInclude { get; set; }

		[Outlet]
		AppKit.NSTextField txtZ3950batchControlFields { get; set; }

		[Outlet]
		AppKit.NSTextField txtZ3950SaveDefaultFile { get; set; }

		[Outlet]
		AppKit.NSTextField z3950batchlogfile { get; set; }

		[Outlet]
		AppKit.NSButton z3950batchlogfile_save { get; set; }

		/// <summary>
		/// Disposes each outlet's managed wrapper and sets the property to null. Every outlet is
		/// checked for null first, so a second call finds only nulls and does nothing.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			// Each outlet follows the same null check, Dispose and clear pattern; a new outlet
			// needs the same three lines here.
			if (txtTransLitFInclude != null) {
				txtTransLitFInclude.Dispose();
				txtTransLitFInclude = null;
			}

			if (txtTransLitExcludeSubs != null) {
				txtTransLitExcludeSubs.Dispose();
				txtTransLitExcludeSubs = null;
			}

			if (txtTransLitExcludeSubsByTag != null) {
				txtTransLitExcludeSubsByTag.Dispose();
				txtTransLitExcludeSubsByTag = null;
			}

			if (boxZ3950BatchProcessSettings != null) {
				boxZ3950BatchProcessSettings.Dispose();
				boxZ3950BatchProcessSettings = null;
			}

			if (boxZ3950SaveFileSettings != null) {
				boxZ3950SaveFileSettings.Dispose();
				boxZ3950SaveFileSettings = null;
			}

			if (ck_enable_autosave != null) {
				ck_enable_autosave.Dispose();
				ck_enable_autosave = null;
			}

			if (ck880NormalizeRules != null) {
				ck880NormalizeRules.Dispose();
				ck880NormalizeRules = null;
			}

			if (ckAutoUpdate != null) {
				ckAutoUpdate.Dispose();
				ckAutoUpdate = null;
			}

			if (ckCompileAsMARC8 != null) {
				ckCompileAsMARC8.Dispose();
				ckCompileAsMARC8 = null;
			}

			if (ckCompileAsUTF8 != null) {
				ckCompileAsUTF8.Dispose();
				ckCompileAsUTF8 = null;
			}

			if (ckDiacritics != null) {
				ckDiacritics.Dispose();
				ckDiacritics = null;
			}

			if (ckEnableAffiliateCode != null) {
				ckEnableAffiliateCode.Dispose();
				ckEnableAffiliateCode = null;
			}

			if (ckEnableLogging != null) {
				ckEnableLogging.Dispose();
				ckEnableLogging = null;
			}

			if (ckEnforceNormalization != null) {
				ckEnforceNormalization.Dispose();
				ckEnforceNormalization = null;
			}

			if (ckFixBadMnemonics != null) {
				ckFixBadMnemonics.Dispose();
				ckFixBadMnemonics = null;
			}

			if (ckILSEnable != null) {
				ckILSEnable.Dispose();
				ckILSEnable = null;
			}

			if (ckILSIgnoreSSL != null) {
				ckILSIgnoreSSL.Dispose();
				ckILSIgnoreSSL = null;
			}

			if (ckILSUseZ3950 != null) {
				ckILSUseZ3950.Dispose();
				ckILSUseZ3950 = null;
			}

			if (ckMARC21 != null) {
				ckMARC21.Dispose();
				ckMARC21 = null;
			}

			if (ckNativeOption != null) {
				ckNativeOption.Dispose();
				ckNativeOption = null;
			}

			if (ckOther880Infile != null) {
				ckOther880Infile.Dispose();
				ckOther880Infile = null;
			}

			if (ckOther880Linking != null) {
				ckOther880Linking.Dispose();
				ckOther880Linking = null;
			}

			if (ckPreviewMode != null) {
				ckPreviewMode.Dispose();
				ckPreviewMode = null;
			}

			if (ckRemoveSmartChars != null) {
				ckRemoveSmartChars.Dispose();
				ckRemoveSmartChars = null;
			}

			if (ckSuggestPreview != null) {
				ckSuggestPreview.Dispose();
				ckSuggestPreview = null;
			}

			if (ckUseEnhancedPaging != null) {
				ckUseEnhancedPaging.Dispose();
				ckUseEnhancedPaging = null;
			}

			if (ckUseNamespace != null) {
				ckUseNamespace.Dispose();
				ckUseNamespace = null;
			}

			if (cmb_Application_Font_Size != null) {
				cmb_Application_Font_Size.Dispose();
				cmb_Application_Font_Size = null;
			}

			if (cmb_ApplicationFont != null) {
				cmb_ApplicationFont.Dispose();
				cmb_ApplicationFont = null;
			}

			if (cmb_file_encoding != null) {
				cmb_file_encoding.Dispose();
				cmb_file_encoding = null;
			}

			if (cmbEditorDefaultEncoding != null) {
				cmbEditorDefaultEncoding.Dispose();
				cmbEditorDefaultEncoding = null;
			}

			if (cmbEditorFontName != null) {
				cmbEditorFontName.Dispose();
				cmbEditorFontName = null;
			}

			if (cmbILSProfile != null) {
				cmbILSProfile.Dispose();
				cmbILSProfile = null;
			}

			if (cmbISLSelectZ3950Profile != null) {
				cmbISLSelectZ3950Profile.Dispose();
				cmbISLSelectZ3950Profile = null;
			}

			if (cmbNewProfileButton != null) {
				cmbNewProfileButton.Dispose();
				cmbNewProfileButton = null;
			}

			if (cmbOCLCProfiles != null) {
				cmbOCLCProfiles.Dispose();
				cmbOCLCProfiles = null;
			}

			if (cmbRequestKey != null) {
				cmbRequestKey.Dispose();
				cmbRequestKey = null;
			}

			if (cmbSchema != null) {
				cmbSchema.Dispose();
				cmbSchema = null;
			}

			if (cmdAddOCLCProfile != null) {
				cmdAddOCLCProfile.Dispose();
				cmdAddOCLCProfile = null;
			}

			if (cmdApply != null) {
				cmdApply.Dispose();
				cmdApply = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (cmdCopyLocalFiles != null) {
				cmdCopyLocalFiles.Dispose();
				cmdCopyLocalFiles = null;
			}

			if (cmdCopyProfile != null) {
				cmdCopyProfile.Dispose();
				cmdCopyProfile = null;
			}

			if (cmdDeleteOCLCProfile != null) {
				cmdDeleteOCLCProfile.Dispose();
				cmdDeleteOCLCProfile = null;
			}

			if (cmdEnableLegacy != null) {
				cmdEnableLegacy.Dispose();
				cmdEnableLegacy = null;
			}

			if (cmdILSNewProfile != null) {
				cmdILSNewProfile.Dispose();
				cmdILSNewProfile = null;
			}

			if (cmdILSOpen != null) {
				cmdILSOpen.Dispose();
				cmdILSOpen = null;
			}

			if (cmdLocationTaskFolderOpen != null) {
				cmdLocationTaskFolderOpen.Dispose();
				cmdLocationTaskFolderOpen = null;
			}

			if (cmdLocationTaskFolderReset != null) {
				cmdLocationTaskFolderReset.Dispose();
				cmdLocationTaskFolderReset = null;
			}

			if (cmdLocationTempPathOpen != null) {
				cmdLocationTempPathOpen.Dispose();
				cmdLocationTempPathOpen = null;
			}

			if (cmdOCLCGetCodes != null) {
				cmdOCLCGetCodes.Dispose();
				cmdOCLCGetCodes = null;
			}

			if (cmdOCLCValidateKeys != null) {
				cmdOCLCValidateKeys.Dispose();
				cmdOCLCValidateKeys = null;
			}

			if (cmdOk != null) {
				cmdOk.Dispose();
				cmdOk = null;
			}

			if (cmdOpenLogging != null) {
				cmdOpenLogging.Dispose();
				cmdOpenLogging = null;
			}

			if (cmdOpenMARCXML != null) {
				cmdOpenMARCXML.Dispose();
				cmdOpenMARCXML = null;
			}

			if (cmdZ3950SaveSetDefaultFile != null) {
				cmdZ3950SaveSetDefaultFile.Dispose();
				cmdZ3950SaveSetDefaultFile = null;
			}

			if (matrixEngine != null) {
				matrixEngine.Dispose();
				matrixEngine = null;
			}

			if (matrixNormalization != null) {
				matrixNormalization.Dispose();
				matrixNormalization = null;
			}

			if (mnuNewSRUProfile != null) {
				mnuNewSRUProfile.Dispose();
				mnuNewSRUProfile = null;
			}

			if (mnuNewZ3950Profile != null) {
				mnuNewZ3950Profile.Dispose();
				mnuNewZ3950Profile = null;
			}

			if (rdCForm != null) {
				rdCForm.Dispose();
				rdCForm = null;
			}

			if (rdKD != null) {
				rdKD.Dispose();
				rdKD = null;
			}

			if (rdMSXML != null) {
				rdMSXML.Dispose();
				rdMSXML = null;
			}

			if (rdSaxon != null) {
				rdSaxon.Dispose();
				rdSaxon = null;
			}

			if (rdZ3950batchdownloadall != null) {
				rdZ3950batchdownloadall.Dispose();
				rdZ3950batchdownloadall = null;
			}

			if (rdZ3950batchdownloadcomplete != null) {
				rdZ3950batchdownloadcomplete.Dispose();
				rdZ3950batchdownloadcomplete = null;
			}

			if (rdZ3950batchdownloadpreferred != null) {
				rdZ3950batchdownloadpreferred.Dispose();
				rdZ3950batchdownloadpreferred = null;
			}

			if (rdZ3950SaveAppendOverwrite != null) {
				rdZ3950SaveAppendOverwrite.Dispose();
				rdZ3950SaveAppendOverwrite = null;
			}

			if (rdZ3950SaveOverwrite != null) {
				rdZ3950SaveOverwrite.Dispose();
				rdZ3950SaveOverwrite = null;
			}

			if (tabViewHost != null) {
				tabViewHost.Dispose();
				tabViewHost = null;
			}

			if (txtAutobackupStatus != null) {
				txtAutobackupStatus.Dispose();
				txtAutobackupStatus = null;
			}

			if (txtILSHostName != null) {
				txtILSHostName.Dispose();
				txtILSHostName = null;
			}

			if (txtILSPassword != null) {
				txtILSPassword.Dispose();
				txtILSPassword = null;
			}

			if (txtILSUsername != null) {
				txtILSUsername.Dispose();
				txtILSUsername = null;
			}

			if (txtInsertLimiter != null) {
				txtInsertLimiter.Dispose();
				txtInsertLimiter = null;
			}

			if (txtISBNTag != null) {
				txtISBNTag.Dispose();
				txtISBNTag = null;
			}

			if (txtLocationsTaskFolder != null) {
				txtLocationsTaskFolder.Dispose();
				txtLocationsTaskFolder = null;
			}

			if (txtLocationsTempPath != null) {
				txtLocationsTempPath.Dispose();
				txtLocationsTempPath = null;
			}

			if (txtLoggingPath != null) {
				txtLoggingPath.Dispose();
				txtLoggingPath = null;
			}

			if (txtMarcEditorFontSize != null) {
				txtMarcEditorFontSize.Dispose();
				txtMarcEditorFontSize = null;
			}

			if (txtMarcEditorRecordsPerPage != null) {
				txtMarcEditorRecordsPerPage.Dispose();
				txtMarcEditorRecordsPerPage = null;
			}

			if (txtMARCXML != null) {
				txtMARCXML.Dispose();
				txtMARCXML = null;
			}

			if (txtNetworkTimeout != null) {
				txtNetworkTimeout.Dispose();
				txtNetworkTimeout = null;
			}

			if (txtOCLCAffiliateCode != null) {
				txtOCLCAffiliateCode.Dispose();
				txtOCLCAffiliateCode = null;
			}

			if (txtOCLCHoldingsCode != null) {
				txtOCLCHoldingsCode.Dispose();
				txtOCLCHoldingsCode = null;
			}

			if (txtOCLCInstitutionalCode != null) {
				txtOCLCInstitutionalCode.Dispose();
				txtOCLCInstitutionalCode = null;
			}

			if (txtOCLCMetadataKey != null) {
				txtOCLCMetadataKey.Dispose();
				txtOCLCMetadataKey = null;
			}

			if (txtOCLCSearchKey != null) {
				txtOCLCSearchKey.Dispose();
				txtOCLCSearchKey = null;
			}

			if (txtOCLCSecretKey != null) {
				txtOCLCSecretKey.Dispose();
				txtOCLCSecretKey = null;
			}

			if (txtOtherAuthorTag != null) {
				txtOtherAuthorTag.Dispose();
				txtOtherAuthorTag = null;
			}

			if (txtOtherCallNumberTag != null) {
				txtOtherCallNumberTag.Dispose();
				txtOtherCallNumberTag = null;
			}

			if (txtOtherControlNumberTag != null) {
				txtOtherControlNumberTag.Dispose();
				txtOtherControlNumberTag = null;
			}

			if (txtOtherTitleTag != null) {
				txtOtherTitleTag.Dispose();
				txtOtherTitleTag = null;
			}

			if (txtPreviewSize != null) {
				txtPreviewSize.Dispose();
				txtPreviewSize = null;
			}

			if (txtZ3950batchControlFields != null) {
				txtZ3950batchControlFields.Dispose();
				txtZ3950batchControlFields = null;
			}

			if (txtZ3950SaveDefaultFile != null) {
				txtZ3950SaveDefaultFile.Dispose();
				txtZ3950SaveDefaultFile = null;
			}

			if (z3950batchlogfile != null) {
				z3950batchlogfile.Dispose();
				z3950batchlogfile = null;
			}

			if (z3950batchlogfile_save != null) {
				z3950batchlogfile_save.Dispose();
				z3950batchlogfile_save = null;
			}
		}

		#endregion
	}
}
