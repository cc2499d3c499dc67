/*
 * Shows a dialog that stamps a control number into each MARC record of the open editor's text, or
 * only stores the numbering settings. AwakeFromNib loads the prefix, next number and pad width
 * from the settings XML into the text fields. CmdProcess_Activated writes those settings back,
 * saves the editor's text to a temporary file and rewrites it record by record into a second file.
 * For each record a placeholder is either put before the first higher tag, appended to an existing
 * field or added at the record's end, then replaced with the number when the record's blank line
 * or the file's end is reached. MarcEditor_Window must be assigned before processing, because its
 * SaveFile and pEncoding are used.
 */
namespace Mac_MarcEdit
{
	using Foundation;
	using System;
	using System.CodeDom.Compiler;
	using System.IO;
	using System.Linq;
	using AppKit;

	/// <summary>
	/// Window half of the dialog; the behavior is in the controller below.
	/// </summary>
	[Register("frmGenerateControlNumber")]
	public class frmGenerateControlNumber : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmGenerateControlNumber(IntPtr handle) : base(handle) { }
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmGenerateControlNumber(NSCoder coder) : base(coder) { }

		// Shared initialization code
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
		#endregion
	}
   [Register("frmGenerateControlNumberController")]
   public class frmGenerateControlNumberController : NSWindowController
   {
      /// <summary>
      /// Editor that supplies the text and encoding and receives the undo data; it is set through
      /// MarcEditor_Window.
      /// </summary>
      private frmMarcEditorController pCaller;
	  private NSTextView prEdit;

	  public frmMarcEditorController MarcEditor_Window
	  {
		  get
		  {
			  return this.pCaller;
		  }
		  set
		  {
			  this.pCaller = value;
		  }
	  }

	  public NSTextView MarcEditor_TextView
	  {
		  get
		  {
			  return this.prEdit;
		  }
		  set
		  {
			  this.prEdit = value;
		  }

	  }
		#region Constructors

		// Called when created from unmanaged code
		public frmGenerateControlNumberController(IntPtr handle) : base(handle) { }
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmGenerateControlNumberController(NSCoder coder) : base(coder) { }
		
		// Call to load from the XIB/NIB file
		public frmGenerateControlNumberController() : base("frmGenerateControlNumber") {
	  }
		
		// Shared initialization code
		public override void AwakeFromNib()
		{
			helpers h = new helpers();
			base.AwakeFromNib();
			cmdClose.Activated += CmdClose_Activated;
			cmdProcess.Activated += CmdProcess_Activated;

			// Generating in the current file is preselected each time the dialog opens.
			ckGenerateInFile.State = NSCellStateValue.On;
         string CNum = "";
         string cnt = "";
         string cntl = "";

			// Digit and length default to "0", and a "0" leaves the matching text field as the nib
			// set it.
			cxmlini.GetSettings(h.XMLPath(), "settings", "prefix", "", ref CNum);
			cxmlini.GetSettings(h.XMLPath(), "settings", "digit", "0", ref cnt);
      		cxmlini.GetSettings(h.XMLPath(), "settings", "digit_length", "0", ref cntl);

         	txtControlPrefix.StringValue = CNum;
      		if (cntl != "0")
      		{
				txtControlDigitalLength.StringValue = cntl;
			}

			if (cnt != "0") {
				txtControlStartDigit.StringValue = cnt;
			}
			h.SizeLabels(this.Window, null);
		}
		#endregion
      
      private void CmdProcess_Activated(object sender, System.EventArgs e)
      {
         helpers h = new helpers();
         if (ckGenerateInFile.State == NSCellStateValue.On)
         {
            // An empty box means tag 001. A five-character entry such as "035$a" is split into tag
            // "035" and subfield code "a", and the character at index 3 is dropped. Entries of any
            // other length are used whole as the tag.
            string f = txtControlField.StringValue;
            if (f == "")
            {
               f = "001";
            }
            string f2 = "";
            if (f.Length == 5)
            {
               f2 = f.Substring(4, 1);
               f = f.Substring(0, 3);
            }
            // Saving first lets the per-record step re-read the stored digit and increment it.
            cxmlini.SaveSettings(h.XMLPath(), "settings", "prefix", txtControlPrefix.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "digit", txtControlStartDigit.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "digit_length", txtControlDigitalLength.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "autogenerate", "no");

            // The editor's text is read from sTempFile, and the rewritten records are written to
            // sUndo.
            string sTempFile = h.GenerateTempFile();
            string sUndo = h.GenerateTempFile();
            pCaller.SaveFile(sTempFile);
            StreamReader cR = new StreamReader(sTempFile, this.pCaller.pEncoding, false);
            StreamWriter cW = new StreamWriter(sUndo, false, this.pCaller.pEncoding);
            string s = "";
            string s2 = "";
            string s3 = "";
            bool Data = false;
            bool DoesExist = false;

            while (cR.Peek() > -1)
            {
               s2 = cR.ReadLine();
               if (s2.Trim().Length > 0)
               {

                  // A leader line starts a record and arms the placeholder. Until the first =LDR,
                  // s3 is empty, so lines before it get no number.
                  if (s2.StartsWith("=LDR"))
                  {
                     s3 = "{me_controlnum}";
                  }
                 
                  // When the target field is present and Always Insert is off, the placeholder is
                  // cleared and the record keeps its field without a number. When it is on, the
                  // placeholder is appended to this line. A field that lacks the wanted subfield
                  // always gets the placeholder plus {me_subfield}, which later becomes a new
                  // subfield on this line.
                  if (s2.StartsWith("=" + f))
                  {
                     if (f2 == "")
                     {
                        if (ckAlwaysInsert.State == NSCellStateValue.Off)
                        {
                           s3 = "";
                        }
                        else
                        {
                           s2 = s2 + s3;
                           DoesExist = true;
                        }
                     }
                     else if (s2.IndexOf("$" + f2) > -1)
                     {
                        if (ckAlwaysInsert.State == NSCellStateValue.Off)
                        {
                           s3 = "";
                        }
                        else
                        {
                           s2 = s2 + s3 + "{me_subfield}";
                           DoesExist = true;
                        }
                     }
                     else
                     {
                        s2 = s2 + s3 + "{me_subfield}";
                        DoesExist = true;
                     }
                  }
                 

                  //Fields are expected to reside in ascending order, so the 
            //new field goes in front of the first higher numbered field.
                try
                {
                        // With f "001", a line "=245 ..." gives 245 > 1, so the placeholder line
                        // goes in front of it. Lines shorter than four characters, or a
                        // non-numeric f, throw in Substring or Convert, and the empty catch skips
                        // them.
                        if ((h.IsNumeric(s2.Substring(1, 3)))
                           && (Convert.ToInt32(s2.Substring(1, 3)) > Convert.ToInt32(f))
                           && (DoesExist == false)
                           && (s3.Length > 0))
                        {
                           s2 = s3 + Environment.NewLine + s2;
                           DoesExist = true;                        }
                  }
                catch
                {
                }
                
                  s = s + s2 + Environment.NewLine;
               }
               // also at the end of the file, so a last record with no blank line after it is written
               if ((s2.Trim().Length == 0) || (cR.Peek() == -1))
               {
                  if (s.Length > 0)
                  {
                     // If nothing was placed, the placeholder goes on its own line at the end of
                     // the record. When s3 is empty this adds only an empty line.
                     if (DoesExist == false)
                     {
                        s = s + s3 + Environment.NewLine;
                     }

                     // Only records that still hold a placeholder use up a number.
                     if (s3.Length > 0)
                     {
                        //cnt - digit to increment
                        //f - field defintion
                        //f2 - subfield defintion
                        string CNum = "";
                        string cnt = "";
                        string cntl = "";

                        // The settings are read again for every record because the stored digit
                        // moves after each use.
                        cxmlini.GetSettings(h.XMLPath(), "settings", "prefix", "", ref CNum);
                        cxmlini.GetSettings(h.XMLPath(), "settings", "digit", "0", ref cnt);
                        cxmlini.GetSettings(h.XMLPath(), "settings", "digit_length", "0", ref cntl);
                        
                        if (h.IsNumeric(cnt))
                        {
                           // This record uses the value just read and the stored value moves one
                           // ahead: a stored "7" gives this record 7 and stores "8".
                           int l2 = Convert.ToInt32(cnt) + 1;
                           cxmlini.SaveSettings(h.XMLPath(), "settings", "digit", l2.ToString());
                        }

                        if (h.IsNumeric(cntl))
                        {
                           // With digit_length "5", "7" becomes "00007". A length of 0, or one no
                           // wider than the digit, leaves the digit as it is.
                           cnt = cnt.PadLeft(Convert.ToInt32(cntl), Convert.ToChar("0"));
                        }

                        if (s3 != "")
                        {
                           if (f2.Length > 0)
                           {
                              // If the marker is present the field already exists, so only "$",
                              // the subfield code and the number are spliced in. Otherwise a new
                              // field line is built with two backslash indicators, e.g. =035
                              // \\$aABC00007 for prefix ABC.
                              if (s.IndexOf(s3 + "{me_subfield}") > -1)
                              {
                                 s = s.Replace(s3 + "{me_subfield}", ("$" + f2 + CNum + cnt));
                              }
                              else
                              {
                                 s = s.Replace(s3, ("=" + f + "  \\\\$" + f2 + CNum + cnt));
                              }
                           }
                           else
                           {
                              // Control-field form is the tag, two spaces, the prefix and the
                              // number, e.g. =001  ABC00007.
                              s = s.Replace(s3, ("=" + f + "  " + CNum + cnt));
                           }
                           Data = true;
                        }
                     }
                  }



                  // WriteLine adds a newline after the record's own trailing one, which keeps a
                  // blank line between records. DoesExist is reset here, but s3 carries over until
                  // the next leader line.
                  cW.WriteLine(s);
                  s = "";
                  DoesExist = false;
               }
            }

            cR.Close();
            cW.Close();
            try
            {
               // The temporary copy is deleted, and a failed delete is ignored.
               File.Delete(sTempFile);
            }
            catch
            {
            }


            if (Data)
            {
               // The undo step is registered only when at least one record received a number.
               h.SetSpecialUndo((this.MarcEditor_Window), 1, sTempFile, sUndo);
            }

         }
         else
         {
            // Without in-file generation, the same four settings keys are stored and nothing is
            // rewritten.
            cxmlini.SaveSettings(h.XMLPath(), "settings", "prefix", txtControlPrefix.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "digit", txtControlStartDigit.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "digit_length", txtControlDigitalLength.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "autogenerate", "no");

            h.MessageBox(this, "Settings have been saved.  If you want to generate control numbers, please select the Generate In Current File option.","", false, false);
         }
         // Both branches close the dialog.
         Close();
      }

      private void CmdClose_Activated(object sender, EventArgs e)
     {
        Close();
     }


     //strongly typed window accessor
     public new frmGenerateControlNumber Window
     {
       get
       {
	      // Casts the base window to the typed window class declared above.
	      return (frmGenerateControlNumber)base.Window;
	   	 }
	 }

	 #region Designer generated code
	/// <summary>
	/// Outlets are bound from the nib by name and are null until it has loaded, so AwakeFromNib is
	/// the earliest place they are used.
	/// </summary>
	[Outlet]
	AppKit.NSButton ckAlwaysInsert { get; set; }

	[Outlet]
	AppKit.NSButton ckGenerateInFile { get; set; }

	[Outlet]
	AppKit.NSButton cmdClose { get; set; }

	[Outlet]
	AppKit.NSButton cmdProcess { get; set; }

	[Outlet]
	AppKit.NSTextField txtControlDigitalLength { get; set; }

	[Outlet]
	AppKit.NSTextField txtControlField { get; set; }

	[Outlet]
	AppKit.NSTextField txtControlPrefix { get; set; }

	[Outlet]
	AppKit.NSTextField txtControlStartDigit { get; set; }

	/// <summary>
	/// Disposes and clears each outlet that is set, skipping any that is already null.
	/// </summary>
	void ReleaseDesignerOutlets ()
	{
		if (cmdProcess != null) {
			cmdProcess.Dispose ();
			cmdProcess = null;
		}

		if (cmdClose != null) {
			cmdClose.Dispose ();
			cmdClose = null;
		}

		if (txtControlField != null) {
			txtControlField.Dispose ();
			txtControlField = null;
		}

		if (txtControlPrefix != null) {
			txtControlPrefix.Dispose ();
			txtControlPrefix = null;
		}

		if (txtControlStartDigit != null) {
			txtControlStartDigit.Dispose ();
			txtControlStartDigit = null;
		}

		if (txtControlDigitalLength != null) {
			txtControlDigitalLength.Dispose ();
			txtControlDigitalLength = null;
		}

		if (ckAlwaysInsert != null) {
			ckAlwaysInsert.Dispose ();
			ckAlwaysInsert = null;
		}

		if (ckGenerateInFile != null) {
			ckGenerateInFile.Dispose ();
			ckGenerateInFile = null;
		}
	}
	#endregion
   }
}
