/*
 * Runs a two-step deduplication window for MARC files. The first panel collects the source files
 * and the save path, and Next shows the second panel only after both are filled in. Process merges
 * the sources into one working file. Then meedit60's DedupRecords filters that file using the
 * control field, tie-break field, confidence and fuzzy settings, and the result is written to the
 * save path. The ckSaveDedups checkbox controls two things: whether the duplicates are kept in
 * their own file, and which dedup option is used.
 */
using System;
using System.IO;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmDuplicateController : NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmDuplicateController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmDuplicateController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmDuplicateController () : base ("frmDuplicate")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmDuplicate Window {
			get {
				return (frmDuplicate)base.Window;
			}
		}

		public override void AwakeFromNib () 
		{
			base.AwakeFromNib ();
			//So we can see the labels.
			frmDuplicate f1 = this.Window;
            f1.BackgroundColor = NSColor.White;
			
			// The outlets are connected by the time AwakeFromNib runs, so this is the first point
			// where the button and combo events can be hooked up.
			cmdNext.Activated += new EventHandler (this.CmdNext_Activated);
            cmdCancel.Activated += new EventHandler (this.CmdCancel_Activated);
            cmdClose.Activated += new EventHandler (this.CmdClose_Activated);
            cmdProcess.Activated += new EventHandler (this.CmdProcess_Activated);
            cmdSaveDedup.Activated += new EventHandler (this.CmdSaveDedup_Activated);
            cmdOpenFiles.Activated += new EventHandler (this.CmdOpenFiles_Activated);
            cmdSaveFile.Activated += new EventHandler (this.CmdSaveFile_Activated);
            cmbControlField.Activated += new EventHandler (this.CmbControlField_Activated);
            cmbDedupField.Activated += new EventHandler (this.CmbDedupField_Activated);
            ckSaveDedups.Activated += new EventHandler (this.CkSaveDedups_Activated);

            helpers objHelpers = new helpers();
            objHelpers.SizeLabels(base.Window, null);

        }

        private void CmdSaveDedup_Activated(object sender, EventArgs e)
        {
            string strFile = String.Empty;
            String[] arrExt= null;
            arrExt = new string[2] { "mrc", "mrk" };
            helpers objHelpers = new helpers();
            // The chosen path goes into txtSaveDedups, and Process later reads that field as the
            // destination for the removed duplicates.
            strFile = objHelpers.SaveDialog (this.Window, "Save File", "", arrExt);
            txtSaveDedups.StringValue = strFile;
        }

        private void CkSaveDedups_Activated(object sender, EventArgs e)
        {
            // Turning the box off also clears the path, because Process uses any non-empty
            // txtSaveDedups text as the duplicates file. A stale path there would still be written
            // to.
            if (ckSaveDedups.State == NSCellStateValue.On)
            {
                txtSaveDedups.Enabled = true;
                cmdSaveDedup.Enabled = true;
            }
            else
            {
                txtSaveDedups.Enabled = false;
                txtSaveDedups.StringValue = "";
                cmdSaveDedup.Enabled = false;
            }
        }

 

 

		private void CmdProcess_Activated(object sender, EventArgs e)
		{
			
			helpers objHelpers = new helpers();
            string sTempFile = objHelpers.GenerateTempFile(); // copy the file to a temp file so we don't accidentally overwrite the original.
            string sTempFile2 = objHelpers.GenerateTempFile();
            string s_dedupfile = string.Empty;
            string s_controlfield = string.Empty;
			string s_dedupfield= string.Empty;

			if (!string.IsNullOrEmpty(txtControlField.StringValue))
			{
				s_controlfield = txtControlField.StringValue;
			}

			if (!string.IsNullOrEmpty(txtDedupField.StringValue))
			{
				// The "=" prefix is what the later checks compare against. For example, "last"
				// becomes "=last" and "005" becomes "=005", and the "=005" form is what reaches
				// DedupRecords.
				s_dedupfield = "=" + txtDedupField.StringValue;
			}

            // Without a control field, processing stops here with a message, before any source
            // file is read.
            if (string.IsNullOrEmpty(txtControlField.StringValue))
            {
                objHelpers.MessageBox(sender, "Control field value cannot be left blank.", "Dedup Criteria Undefined");
                return;
            }
           
            // If no save path is set, the sources are not copied into sTempFile, and DedupRecords
            // reads whatever sTempFile already holds.
            if (!(string.IsNullOrEmpty(txtSaveFile.StringValue)))
			{
				if (cmbSourceFile.Count > 0)
				{
					// Only the first listed file's extension picks the path for the whole list.
					// For example, [a.mrc, b.mrk] takes the MARC branch, and both files go to
					// Join_MARCFile.
					if (((NSString)cmbSourceFile.GetItemObject(0)).ToString().EndsWith(".mrc"))
					{
						//If it's MARC, then create a single file for the dedup process to read from
						int count = 0;

						string strTemp = objHelpers.GenerateTempFile();
						mengine60.mengine60 objMARCEngine = objHelpers.CreateMARCEngine();

                        string s_concat = string.Empty;
                        // With two or more sources, the paths are joined with "|" and the trailing
                        // separator is trimmed (a.mrc, b.mrc gives "a.mrc|b.mrc"). Join_MARCFile
                        // then writes them into strTemp. With a single source, strTemp is simply
                        // repointed at that file.
                        if (cmbSourceFile.Count > 1)
                        {
                            for (nint i = 0; i < cmbSourceFile.Count; i++)
                                s_concat = s_concat + ((NSString)cmbSourceFile.GetItemObject(i)).ToString() + "|";

                            s_concat = s_concat.TrimEnd("|".ToCharArray());

                            objMARCEngine.Join_MARCFile(ref s_concat, ref strTemp);
                        }
                        else
                        {
                            strTemp = ((NSString)cmbSourceFile.GetItemObject(0)).ToString();
                        }
                            
						
						// ReadMarc converts the joined or single MARC file into sTempFile, which
						// DedupRecords then reads. The record count it returns is not used here.
						objMARCEngine.ReadMarc(ref strTemp, ref sTempFile, out count);
					}
					else
					{
						// Non-MARC sources are appended one after another, in list order, to the
						// same working file.
						for (nint i = 0; i < cmbSourceFile.Count; i++)
							CopyStream(sTempFile, ((NSString)cmbSourceFile.GetItemObject(i)).ToString());
					}

				}
			}

			int iDupeCount = 0;
			// A temp file receives the duplicates unless the user gave a path in txtSaveDedups.
			string s_duplicateoutputfile = objHelpers.GenerateTempFile();
			if (txtSaveDedups.StringValue.Length != 0)
			{
				s_duplicateoutputfile = txtSaveDedups.StringValue;
			}

			meedit60.meedit60 objEdit60  = new meedit60.meedit60("");
			// The status handler is empty, so progress events from the editor have no visible
			// effect.
			objEdit60.UpdateStatus += new meedit60.ProcessedRecord(ObjE_UpdateStatus);


			meedit60.meedit60.DedupOptions option;
			// With saving on, removedups is passed; otherwise printunique is passed.
			if (ckSaveDedups.State == NSCellStateValue.On)
			{
				option = global::meedit60.meedit60.DedupOptions.removedups;
			}
			else
			{
				option = global::meedit60.meedit60.DedupOptions.printunique;
			}

			bool fuzzy = false;
			if (ckFuzzyMatch.State == NSCellStateValue.On)
				fuzzy = true;
				
			
			bool b_reverse = false;
			// To keep the last copy of each duplicate, the working file is reversed before
			// deduplicating, so later records come first. The "=last" marker is cleared so
			// DedupRecords receives an empty field. The pre-reversal file is then deleted, and
			// deletion errors are ignored.
			if (s_dedupfield.ToLower().Equals("=last"))
			{
				string s_oldfile = sTempFile;
				sTempFile = objEdit60.ReverseOrder(ref sTempFile, true);
				b_reverse = true;
				s_dedupfield = "";
				try
				{
					System.IO.File.Delete(s_oldfile);
				} 
				catch
				{}
			}
			else if (s_dedupfield.ToLower().Equals("=first"))
			{
				s_dedupfield = "";
			}
			int i_confidencelevel = 0;
			// Maps the combo index to a percentage in steps of 5: index 0 gives 95 and index 6
			// gives 65, so index 3 gives 80. Any other index, including -1 when nothing is
			// selected, gives 0.
			switch ((int)cmbConfidenceLevel.SelectedIndex)
			{
				case 0:
				{
					i_confidencelevel = 95;
					break;
				}
				case 1:
				{
					i_confidencelevel =90;
					break;
				}
				case 2:
				{
					i_confidencelevel =85;
					break;
				}
				case 3:
				{
					i_confidencelevel =80;
					break;
				}
				case 4:
				{
					i_confidencelevel =75;
					break;
				}
				case 5:
				{
					i_confidencelevel =70;
					break;
				}
				case 6:
				{
					i_confidencelevel =65;
					break;
				}
				default:
				{
					i_confidencelevel =0;
					break;
				}
			}

			// call the editor function to parse
             s_dedupfile = objEdit60.DedupRecords(sTempFile, s_duplicateoutputfile, s_controlfield, s_dedupfield, option, out iDupeCount, fuzzy,i_confidencelevel);
			// The result is reversed back only when DedupRecords reports at least one duplicate,
			// and only for the "last" case.
			if (iDupeCount > 0)
			{
				if (b_reverse)
				{
					string old_filename = s_dedupfile;
					s_dedupfile = objEdit60.ReverseOrder(ref s_dedupfile, true);
					try
					{
						System.IO.File.Delete(old_filename);
					}
					catch
					{}
				}
			}

			// When duplicates are not being kept, the duplicate output file is removed. With the
			// box off, that file is the generated temp file, because the toggle cleared
			// txtSaveDedups.
			if (ckSaveDedups.State == NSCellStateValue.Off)
			{
				try 
				{
					System.IO.File.Delete(s_duplicateoutputfile);
				}
				catch
				{}
			}

			// Output is written only if source files are listed. A .mrc target is compiled from
			// the mnemonic result with ReadMnemonic; any other name gets a plain copy that
			// overwrites an existing file.
			if (cmbSourceFile.Count > 0)
			{
				if (txtSaveFile.StringValue.EndsWith(".mrc"))
				{
					mengine60.mengine60 xObjMarcEngine = objHelpers.CreateMARCEngine();
					int icount = 0;
					string output = txtSaveFile.StringValue;
					xObjMarcEngine.ReadMnemonic(ref s_dedupfile, ref output, out icount);
				}
				else
				{
					System.IO.File.Copy(s_dedupfile, txtSaveFile.StringValue, true);
				}

				objHelpers.MessageBox(sender, "Files have been processed.", "Record Deduplication Complete.");
			}

		}

		private void ObjE_UpdateStatus(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Appends the whole source plus a trailing newline to the destination, reading and writing
		/// both in code page 1252. Note that the destination is the first argument and the source
		/// the second.
		/// </summary>
		private void CopyStream(string sdestination, string ssource)
		{
			System.IO.StreamReader readerfile = new StreamReader(ssource, System.Text.Encoding.GetEncoding(1252));
			System.IO.StreamWriter w = new System.IO.StreamWriter(sdestination, true, System.Text.Encoding.GetEncoding(1252));
			w.WriteLine(readerfile.ReadToEnd());
			w.Flush();
			readerfile.Close();
			w.Close();

		}


        /// <summary>
        /// Presets for the tie-break field. Index 0 gives "first", index 1 gives "last", index 2
        /// gives "005", and anything else clears the field. Process adds the "=" prefix to these
        /// values.
        /// </summary>
        private void CmbDedupField_Activated(object sender, EventArgs e)
        {
            long index = cmbDedupField.SelectedIndex;
            switch (index)
            {
                case (long)0:
                    {
                        txtDedupField.StringValue = "first";
                        break;
                    }
                case (long)1:
                    {
                        txtDedupField.StringValue = "last";
                        break;
                    }
                case (long)2:
                    {
                        txtDedupField.StringValue = "005";
                        break;
                    }
                default:
                    {
                        txtDedupField.StringValue = "";
                        break;
                    }
            }
        }

        /// <summary>
        /// Presets for the match key; index 1, for example, fills in "001|019$a". Index 0 and any
        /// unknown index clear the field, which makes Process stop with its blank-control-field
        /// message.
        /// </summary>
        private void CmbControlField_Activated(object sender, EventArgs e)
        {
            long index = cmbControlField.SelectedIndex;
            switch (index)
            {
                case (long)0:
                    {
                        txtControlField.StringValue = "";
                        break;
                    }
                case (long)1:
                    {
                        txtControlField.StringValue = "001|019$a";
                        break;
                    }
                case (long)2:
                    {
                        txtControlField.StringValue = "020$a";
                        break;
                    }
                case (long)3:
                    {
                        txtControlField.StringValue = "022$a";
                        break;
                    }
                case (long)4:
                    {
                        txtControlField.StringValue = "245$a";
                        break;
                    }
                default:
                    {
                        txtControlField.StringValue = "";
                        break;
                    }
            }

        }

        private void CmdSaveFile_Activated(object sender, EventArgs e)
        {
            string strFile = String.Empty;
            String[] arrExt = null;
            arrExt = new string[2] { "mrc", "mrk" };
            helpers objHelpers = new helpers();
            strFile = objHelpers.SaveDialog(this.Window, "Save File", "", arrExt);
			txtSaveFile.StringValue = strFile;
        }

		/// <summary>
		/// Each pick is added to the source list, so repeated clicks build up several files, and
		/// choosing the same file twice lists it twice.
		/// </summary>
		private void CmdOpenFiles_Activated(object sender, EventArgs e)
		{
            string strFile = String.Empty;
            String[] arrExt = null;
			arrExt = new string[3] {"mrc","mrk","txt"};
            helpers objHelpers = new helpers();
			strFile = objHelpers.OpenDialog(sender, "Open File", "", arrExt, true);
			cmbSourceFile.Add(NSObject.FromObject(strFile));
		}

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Cancel and Close both just close the window; neither touches any files.
        /// </summary>
        private void CmdCancel_Activated(object sender,EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Moves to the options panel only when a save path is set and at least one source file is
        /// listed.
        /// </summary>
        private void CmdNext_Activated(object sender, EventArgs e)
        {
            helpers  objHelpers = new helpers();
            if (string.IsNullOrEmpty(txtSaveFile.StringValue) || cmbSourceFile.Count <= 0)
            {
                objHelpers.MessageBox(this, "Merge and Source files must be defined.", "Merge/Source File Undefined");
            }
            else
            {
                this.Panel1.Hidden = true;
                this.Panel2.Hidden = false;
            }
        }

    }
}
