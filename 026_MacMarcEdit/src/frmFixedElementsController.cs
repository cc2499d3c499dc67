/*
 * Drives a window that shows one fixed-length field of a record (tag 006 or 008) as a panel of
 * small text boxes, then writes the edited field back into the editor's text view. The caller sets
 * `gfield` and `MarcEditor_Window`, then calls `LoadData`. `LoadData` either cuts an existing line
 * into fixed positions or only shows the panel for a new field, and it records the material kind
 * in `gItems`. When Process is pressed, `Build006` or `Build008` joins the boxes back into one
 * string, which is pasted into the text view through the clipboard. After that the window closes.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Window controller registered under this name so the nib can bind to it; the outlets listed
    /// at the end of the class are its text boxes, panels and buttons.
    /// </summary>
    [Register("frmFixedElementsController")]
    public class frmFixedElementsController : NSWindowController
    {
		/// <summary>
		/// Editor window this dialog edits into; it must be set before Process is pressed, because
		/// `MarcEditor_TextView` reads through it.
		/// </summary>
		private frmMarcEditorController pCaller;
		public int gIndex = 0;
		public int gStart = 0;
		/// <summary>
		/// Set to true by `LoadData` for any item other than Edit and never cleared here; Process
		/// uses it to choose between replacing the current line and inserting a new one.
		/// </summary>
		public bool insert_field = false;

		/// <summary>
		/// Public access to the editor controller that `pCaller` holds.
		/// </summary>
		public frmMarcEditorController MarcEditor_Window
		{
			get => pCaller;
			set => pCaller = value;
		}

		/// <summary>
		/// Text view of the editor window, read fresh on each access; it throws if
		/// `MarcEditor_Window` has not been set.
		/// </summary>
		public NSTextView MarcEditor_TextView
		{
			get => MarcEditor_Window.EditForm;
		}

		public frmFixedElementsController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmFixedElementsController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the window from the nib named "frmFixedElements".
        /// </summary>
        public frmFixedElementsController() : base("frmFixedElements")
        {
        }

        /// <summary>
        /// Once the nib has loaded, hooks both buttons to their handlers and passes the window to
        /// the `helpers.SizeLabels` routine.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            cmdClose.Activated += CmdClose_Activated;
            cmdProcess.Activated += CmdProcess_Activated;
            var h = new helpers();
            h.SizeLabels(Window, null);
        }

		/// <summary>
		/// Material kind that picks the switch case in `Build006` and `Build008`; for an Edit load,
		/// `LoadData` replaces it with the kind found from the type code.
		/// </summary>
		public ActionItems gItems;
		/// <summary>
		/// Line as given to `LoadData`, after diacritics are replaced; the 008 replace path reuses
		/// its first 12 characters.
		/// </summary>
		public string gline = "";
		/// <summary>
		/// Tag being edited, which the caller must set before `LoadData`; "006" selects the 006
		/// layout and any other value is handled as 008 when the field is built.
		/// </summary>
		public string gfield = "";
		public NSRange gRange = new NSRange(0, 0);
		/// <summary>
		/// Builds the field from the boxes, writes it into the editor, then closes the window. In
		/// edit mode it replaces the line that holds the end of the first selection. In insert mode
		/// it adds a whole new line, date-stamped for 008.
		/// </summary>
		private void CmdProcess_Activated(object sender, EventArgs e)
		{
			var h = new helpers();
			string strLine = "";

			// Any tag other than "006" falls through to the 008 builder.
			if (gfield == "006")
			{
				strLine = Build006();
			}
			else
			{
				strLine = Build008();
			}

			// Edit mode: the new text replaces the line the caret or selection ends on.
			if (!insert_field)
			{
				var ranges = MarcEditor_TextView.SelectedRanges;
				var text = (NSString)MarcEditor_TextView.Value;
				var str = (string)text;
				// If there is no selection, `LR` stays at location 0 with length 0, so the paste
				// below lands at the very start of the text.
				var LR = new NSRange();
				if (ranges.Count > 0)
				{
					var sel = ranges.GetItem<NSValue>(0).RangeValue;
					// `LineRangeForRange` widens the zero-length range at the end of the selection
					// to the whole line, including its line terminator, which is why a newline is
					// added back to the pasted text.
					LR = text.LineRangeForRange(new NSRange((sel.Location + sel.Length), 0));
					var gField = str.Substring((int)LR.Location,(int)LR.Length);
				}

				if (gfield == "008")
				{
					// `Build008` returns only the 34 positions after the first 12 characters, so
					// the original tag, the two spaces and the six-character date segment are
					// carried over from `gline`. For example "=008  " plus six digits makes 12
					// characters. `gline` must be at least 12 characters long or `Substring`
					// throws.
					strLine = gline.Substring(0, 12) + strLine;
					// The text goes in by selecting the old line and pasting from the clipboard,
					// so the clipboard's earlier contents are overwritten as a side effect.
					this.MarcEditor_TextView.SetSelectedRange(new NSRange(LR.Location, LR.Length));
					h.SetClipboardText(strLine + Environment.NewLine);
					this.MarcEditor_TextView.Paste((NSObject)sender);
				}
				else
				{
					// The 006 text carries no stored prefix, so the tag and its two spaces are
					// rebuilt here.
					strLine = "=006  " + strLine;
					this.MarcEditor_TextView.SetSelectedRange(new NSRange(LR.Location, LR.Length));
					h.SetClipboardText(strLine + Environment.NewLine);
					this.MarcEditor_TextView.Paste((NSObject)sender);
				}
			}
			else
			{
				// Insert mode: a new line is created instead of replacing one.
				if (gfield == "008")
				{
					// Builds a new six-digit date segment from today: the year string's last two
					// digits followed by a zero-padded month and day. For example month 3 formats
					// as "03". This gives the same 12-character prefix that edit mode copies from
					// `gline`.
					strLine = "=008  " + DateTime.Now.Year.ToString().Substring(2) + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + strLine;
				}
				else
				{
					strLine = "=006  " + strLine;
				}

				var ranges = MarcEditor_TextView.SelectedRanges;
				var text = (NSString)MarcEditor_TextView.Value;
				var str = (string)text;
				var LR = new NSRange();
				if (ranges.Count > 0)
				{
					var sel = ranges.GetItem<NSValue>(0).RangeValue;
					LR = text.LineRangeForRange(new NSRange((sel.Location + sel.Length), 0));
					var gField = str.Substring((int)LR.Location, (int)LR.Length);
					// On a blank line, the field is pasted at the current selection with no
					// newline, so it fills that empty line.
					if (gField.Trim().Length == 0)
					{
						h.SetClipboardText(strLine);
						this.MarcEditor_TextView.Paste((NSObject)sender);
					}
					else
					{
						// The caret moves one character before the start of the current line, onto
						// the end of the previous line. There the pasted newline plus field
						// becomes its own line, placed above the line the caret was on.
						this.MarcEditor_TextView.SetSelectedRange(new NSRange(LR.Location - 1, 0));
						h.SetClipboardText(Environment.NewLine + strLine);
						this.MarcEditor_TextView.Paste((NSObject)sender);
					}
				}
				else
				{
					// With no selection ranges at all, the field and a newline are pasted wherever
					// the view pastes by default.
					h.SetClipboardText(strLine + Environment.NewLine);
					this.MarcEditor_TextView.Paste((NSObject)sender);
				}
			}
			// The window closes after every Process, whichever branch ran.
			this.Close();
		}

		/// <summary>
		/// Joins the boxes of the current material's panel, starting with its type box, into the
		/// 006 data. Each position with no box gets a literal backslash. When each box holds one
		/// character (two for the map projection), every case gives 18 characters.
		/// </summary>
		private string Build006()
		{
			string retVal = "";
			switch (gItems)
			{
				case ActionItems.Book:
					retVal = txtbType.StringValue +
					txtbills1.StringValue +
					txtbills2.StringValue +
					txtbills3.StringValue +
					txtbills4.StringValue +
					txtbAudn.StringValue +
					txtbForm.StringValue +
					txtbCont1.StringValue +
					txtbCont2.StringValue +
					txtbCont3.StringValue +
					txtbCont4.StringValue +
					txtbGPub.StringValue +
					txtbConf.StringValue +
						txtbFest.StringValue +
						txtbIndx.StringValue +
						"\\" +
						txtbLitF.StringValue +
						txtbBiog.StringValue;
					break;
				// Count for this case: type 1 + 4 backslashes + audience 1 + form 1 + 2 + file 1 +
				// 1 + government publication 1 + 6 gives 18.
				case ActionItems.ER:
					retVal = txtcType.StringValue + "\\\\\\\\" +
					txtcAudn.StringValue +
						txtcForm.StringValue +
						"\\\\" +
						txtcFile.StringValue +
						"\\" +
						txtcGPub.StringValue +
						"\\\\\\\\\\\\";
					break;
				case ActionItems.Map:
					retVal = txtmType.StringValue +
					txtmRelf1.StringValue +
					txtmRelf2.StringValue +
					txtmRelf3.StringValue +
					txtmRelf4.StringValue +
					txtmProj.StringValue +
						"\\" +
						txtmCrTp.StringValue +
						"\\\\" +
						txtmGPub.StringValue +
						txtmForm.StringValue +
						"\\" +
						txtmIndx.StringValue +
						"\\" +
						txtmSpFm1.StringValue +
						txtmSpFm2.StringValue;
					break;
				// Two literals pad the single form box: 1 type + 5 backslashes + 1 form + 11
				// backslashes gives 18.
				case ActionItems.Mixed:
					retVal = txtmmType.StringValue +
						"\\\\\\\\\\" +
						txtmmForm.StringValue +
						"\\\\\\\\\\\\\\\\\\\\\\";
					break;
				case ActionItems.Score:
					retVal = txtscType.StringValue +
					txtscComp1.StringValue +
					txtscComp2.StringValue +
					txtscFMus.StringValue +
						"\\" +
						txtscAudn.StringValue +
						txtscForm.StringValue +
						txtscAccM1.StringValue +
						txtscAccM2.StringValue +
						txtscAccM3.StringValue +
						txtscAccM4.StringValue +
						txtscAccM5.StringValue +
						txtscAccM6.StringValue +
						txtscLTxt1.StringValue +
						txtscLTxt2.StringValue +
						"\\\\\\";
					break;
				case ActionItems.Serial:
					retVal = txtslType.StringValue +
					txtslFreq.StringValue +
					txtslRegl.StringValue +
					txtslISSN.StringValue +
					txtslSrTp.StringValue +
					txtslOrig.StringValue +
					txtslForm.StringValue +
					txtslEntW.StringValue +
					txtslCont1.StringValue +
					txtslCont2.StringValue +
					txtslCont3.StringValue +
					txtslGPub.StringValue +
					txtslConf.StringValue +
						"\\\\\\" +
						txtslAlph.StringValue +
						txtslSL.StringValue;
					break;
				case ActionItems.Sound:
					retVal = txtsdType.StringValue +
					txtsdComp1.StringValue +
					txtsdComp2.StringValue +
					txtsdFMus.StringValue +
						"\\" +
						txtsdAudn.StringValue +
						txtsdForm.StringValue +
						txtsdAccM1.StringValue +
						txtsdAccM2.StringValue +
						txtsdAccM3.StringValue +
						txtsdAccM4.StringValue +
						txtsdAccM5.StringValue +
						txtsdAccM6.StringValue +
						txtsdLTxt1.StringValue +
						txtsdLTxt2.StringValue +
						"\\\\\\";
					break;
				case ActionItems.Visual:
					retVal = txtvmType.StringValue +
					txtvmTime1.StringValue +
					txtvmTime2.StringValue +
					txtvmTime3.StringValue +
						"\\" +
						txtvmAudn.StringValue +
						"\\\\\\\\\\" +
						txtvmGPub.StringValue +
						txtvmForm.StringValue +
						"\\\\\\" +
						txtvmTMat.StringValue +
						txtvmTech.StringValue;
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Builds the 34 characters of 008 that follow the 12-character prefix. They are 12 shared
		/// leading positions, then 17 material positions with no type box, then 5 shared trailing
		/// positions.
		/// </summary>
		private string Build008()
		{
			// Date type (1), two 4-character dates and the 3-character country make 12 characters,
			// the same ones `LoadData` reads from offsets 6 to 17.
			string retVal = txtDtSt.StringValue +
				txtDates1.StringValue +
				txtDates2.StringValue +
				txtCtry.StringValue;
			switch (gItems)
			{
				case ActionItems.Book:
					retVal += txtbills1.StringValue +
					txtbills2.StringValue +
					txtbills3.StringValue +
					txtbills4.StringValue +
					txtbAudn.StringValue +
					txtbForm.StringValue +
					txtbCont1.StringValue +
					txtbCont2.StringValue +
					txtbCont3.StringValue +
					txtbCont4.StringValue +
					txtbGPub.StringValue +
					txtbConf.StringValue +
						txtbFest.StringValue +
						txtbIndx.StringValue +
						"\\" +
						txtbLitF.StringValue +
						txtbBiog.StringValue;
					break;
				case ActionItems.ER:
					retVal += "\\\\\\\\" +
						txtcAudn.StringValue +
						txtcForm.StringValue +
						"\\\\" +
						txtcFile.StringValue +
						"\\" +
						txtcGPub.StringValue +
						"\\\\\\\\\\\\";
					break;
				case ActionItems.Map:
					retVal += txtmRelf1.StringValue +
					txtmRelf2.StringValue +
					txtmRelf3.StringValue +
					txtmRelf4.StringValue +
					txtmProj.StringValue +
						"\\" +
						txtmCrTp.StringValue +
						"\\\\" +
						txtmGPub.StringValue +
						txtmForm.StringValue +
						"\\" +
						txtmIndx.StringValue +
						"\\" +
						txtmSpFm1.StringValue +
						txtmSpFm2.StringValue;
					break;
				case ActionItems.Mixed:
					retVal += "\\\\\\\\\\" +
						txtmmForm.StringValue +
						"\\\\\\\\\\\\\\\\\\\\\\";
					break;
				case ActionItems.Score:
					retVal += txtscComp1.StringValue +
					txtscComp2.StringValue +
					txtscFMus.StringValue +
						"\\" +
						txtscAudn.StringValue +
						txtscForm.StringValue +
						txtscAccM1.StringValue +
						txtscAccM2.StringValue +
						txtscAccM3.StringValue +
						txtscAccM4.StringValue +
						txtscAccM5.StringValue +
						txtscAccM6.StringValue +
						txtscLTxt1.StringValue +
						txtscLTxt2.StringValue +
						"\\\\\\";
					break;
				case ActionItems.Serial:
					retVal += txtslFreq.StringValue +
					txtslRegl.StringValue +
					txtslISSN.StringValue +
					txtslSrTp.StringValue +
					txtslOrig.StringValue +
					txtslForm.StringValue +
					txtslEntW.StringValue +
					txtslCont1.StringValue +
					txtslCont2.StringValue +
					txtslCont3.StringValue +
					txtslGPub.StringValue +
					txtslConf.StringValue +
						"\\\\\\" +
						txtslAlph.StringValue +
						txtslSL.StringValue;
					break;
				case ActionItems.Sound:
					retVal += txtsdComp1.StringValue +
					txtsdComp2.StringValue +
					txtsdFMus.StringValue +
						"\\" +
						txtsdAudn.StringValue +
						txtsdForm.StringValue +
						txtsdAccM1.StringValue +
						txtsdAccM2.StringValue +
						txtsdAccM3.StringValue +
						txtsdAccM4.StringValue +
						txtsdAccM5.StringValue +
						txtsdAccM6.StringValue +
						txtsdLTxt1.StringValue +
						txtsdLTxt2.StringValue +
						"\\\\\\";
					break;
				case ActionItems.Visual:
					retVal += txtvmTime1.StringValue +
					txtvmTime2.StringValue +
					txtvmTime3.StringValue +
						"\\" +
						txtvmAudn.StringValue +
						"\\\\\\\\\\" +
						txtvmGPub.StringValue +
						txtvmForm.StringValue +
						"\\\\\\" +
						txtvmTMat.StringValue +
						txtvmTech.StringValue;
					break;
			}
			// Language (3), modified record (1) and source (1) close the field; they match offsets
			// 35 to 39 that `LoadData` reads.
			retVal += txtLang.StringValue +
				txtMRec.StringValue +
				txtSrce.StringValue;
			return retVal;
		}

		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Prepares the window for one field. `sLine` is the whole editor line, including its
		/// 6-character tag prefix, or empty. `item` is Edit to parse that line, or a material kind
		/// to start an empty panel. `LDR` supplies the type codes for 008. `gfield` has to be set
		/// before this call.
		/// </summary>
		public void LoadData(string sLine, ActionItems item, string LDR)
		{
			int start = 0;
			string _type = "";
			mengine60.mengine60 me = new mengine60.mengine60();
			// Both the line and the leader go through `Replace_Diacritics` before any fixed
			// offsets are counted.
			sLine = me.Replace_Diacritics(sLine, 1);
			LDR = me.Replace_Diacritics(LDR, 1);

			// A non-Edit item means a new field is being added, so Process will insert rather than
			// replace.
			if (item != ActionItems.Edit)
			{
				insert_field = true;
			}

			gItems = item;
			gline = sLine;

			// For 006, the type code is the first data character after the 6-character prefix.
			// Offsets start at 0, and the 008-only shared boxes are disabled because `Build006`
			// does not use them.
			if (gfield == "006")
			{
				if (sLine.Length > 0)
				{
					sLine = sLine.Substring(6);
					_type = sLine.Substring(0, 1);
				}
				start = 0;
				txtDtSt.Enabled = false;
				txtDates1.Enabled = false;
				txtDates2.Enabled = false;
				txtCtry.Enabled = false;
				txtLang.Enabled = false;
				txtMRec.Enabled = false;
				txtSrce.Enabled = false;
			}
			else if (gfield == "008")
			{
				// For 008, the type comes from the leader rather than the field. With an empty
				// line, no shared boxes are filled and the material switch below finds no matching
				// type.
				if (sLine.Length > 0)
				{
					// Leader offset 6 holds the type code that the Edit switch maps to a panel.
					_type = LDR.Substring(6, 1);

					// A type of "a" combined with leader offset 7 of "b", "s" or "i" is routed to
					// the serial panel instead of the book panel.
					if (_type == "a")
					{
						var bib = LDR.Substring(7, 1);
						if (bib == "b" || bib == "s" || bib == "i")
						{
							_type = "s";
						}
					}
					// Dropping the 6-character prefix makes offsets relative to the field data, so
					// data offset 0 to 5 is the date segment that Process later keeps from
					// `gline`.
					sLine = sLine.Substring(6);
					start = 6;
					// Offsets traced: date type at 6, first date 7 to 10, second date 11 to 14,
					// country 15 to 17. The post-increment and the explicit additions move `start`
					// across each piece.
					txtDtSt.StringValue = sLine.Substring(start++, 1);
					txtDates1.StringValue = sLine.Substring(start, 4); start = start + 4;
					txtDates2.StringValue = sLine.Substring(start, 4); start = start + 4;
					txtCtry.StringValue = sLine.Substring(start, 3);

					// Jumps past the 17 material positions (18 to 34) to language 35 to 37, then
					// modified record 38 and source 39.
					start = 35;
					txtLang.StringValue = sLine.Substring(start, 3); start = start + 3;
					txtMRec.StringValue = sLine.Substring(start++, 1);
					txtSrce.StringValue = sLine.Substring(start, 1);
				}
				// The material positions in 008 begin at data offset 18, which the Edit cases
				// below read from.
				start = 18;
			}

			// For Edit, the type code picks the panel, fills its boxes and resets `gItems`. For
			// any other item, only the matching panel is shown and its boxes keep whatever they
			// already hold.
			switch (item)
			{
				// A type code not listed in these cases, including an empty one, fills nothing and
				// shows no panel.
				case ActionItems.Edit:
					switch (_type)
					{
						case "a":
						case "t":
							// Book
							gItems = ActionItems.Book;
							// In 008 the type box is disabled, because `Build008` leaves it out.
							if (gfield == "008")
							{
								txtbType.Enabled = false;
							}
							// Each box takes one character as `start` advances. In 008 the
							// illustrations are 18 to 21, audience 22, form 23, contents 24 to 27,
							// government publication 28, conference 29, festschrift 30 and index
							// 31.
							txtbills1.StringValue = sLine.Substring(start++, 1);
							txtbills2.StringValue = sLine.Substring(start++, 1);
							txtbills3.StringValue = sLine.Substring(start++, 1);
							txtbills4.StringValue = sLine.Substring(start++, 1);
							txtbAudn.StringValue = sLine.Substring(start++, 1);
							txtbForm.StringValue = sLine.Substring(start++, 1);
							txtbCont1.StringValue = sLine.Substring(start++, 1);
							txtbCont2.StringValue = sLine.Substring(start++, 1);
							txtbCont3.StringValue = sLine.Substring(start++, 1);
							txtbCont4.StringValue = sLine.Substring(start++, 1);
							txtbGPub.StringValue = sLine.Substring(start++, 1);
							txtbConf.StringValue = sLine.Substring(start++, 1);
							txtbFest.StringValue = sLine.Substring(start++, 1);
							txtbIndx.StringValue = sLine.Substring(start++, 1);
							// Offset 32 has no box and is skipped; `Build006`/`Build008` write a
							// backslash there. Literary form is then 33 and biography 34.
							start++;
							txtbLitF.StringValue = sLine.Substring(start++, 1);
							txtbBiog.StringValue = sLine.Substring(start++, 1);

							this.UnHidePanel(pBook);
							break;
						case "m":
							// Computer File
							gItems = ActionItems.ER;
							if (gfield == "008")
							{
								txtcType.Enabled = false;
							}
							start = start + 5;

							txtcAudn.StringValue = sLine.Substring(start, 1); start = start + 4;
							txtcFile.StringValue = sLine.Substring(start, 1); start = start + 2;
							txtcGPub.StringValue = sLine.Substring(start, 1);

							this.UnHidePanel(pComp);
							break;
						case "e":
						case "f":
							// Maps
							gItems = ActionItems.Map;
							if (gfield == "008")
							{
								txtmType.Enabled = false;
							}
							// In 008: relief 18 to 21, projection 22 to 23, cartographic type 25,
							// government publication 28, form 29, index 31 and special format 33
							// to 34. The jumps of 3 and 2 step over the positions `Build008` fills
							// with backslashes.
							txtmRelf1.StringValue = sLine.Substring(start++, 1);
							txtmRelf2.StringValue = sLine.Substring(start++, 1);
							txtmRelf3.StringValue = sLine.Substring(start++, 1);
							txtmRelf4.StringValue = sLine.Substring(start++, 1);
							// Projection is the only two-character box, so it advances `start` by
							// 3: two for the value and one for the following gap.
							txtmProj.StringValue = sLine.Substring(start, 2); start = start + 3;
							txtmCrTp.StringValue = sLine.Substring(start, 1); start = start + 3;
							txtmGPub.StringValue = sLine.Substring(start++, 1);
							txtmForm.StringValue = sLine.Substring(start, 1); start = start + 2;
							txtmIndx.StringValue = sLine.Substring(start, 1); start = start + 2;
							txtmSpFm1.StringValue = sLine.Substring(start++, 1);
							txtmSpFm2.StringValue = sLine.Substring(start, 1);

							this.UnHidePanel(pMaps);
							break;
						case "p":
							// Mixed
							gItems = ActionItems.Mixed;
							if (gfield == "008")
							{
								txtmmType.Enabled = false;
							}
							start = start + 5;
							txtmmForm.StringValue = sLine.Substring(start, 1);

							this.UnHidePanel(pMixed);
							break;
						case "c":
						case "d":
							// Score Form
							gItems = ActionItems.Score;
							if (gfield == "008")
							{
								txtscType.Enabled = false;
							}
							// In 008: composition 18 to 19, format 20, audience 22, form 23,
							// accompanying matter 24 to 29 and literary text 30 to 31. Offsets 21
							// and 32 to 34 are gaps.
							txtscComp1.StringValue = sLine.Substring(start++, 1);
							txtscComp2.StringValue = sLine.Substring(start++, 1);
							txtscFMus.StringValue = sLine.Substring(start, 1); start = start + 2;
							txtscAudn.StringValue = sLine.Substring(start++, 1);
							txtscForm.StringValue = sLine.Substring(start++, 1);
							txtscAccM1.StringValue = sLine.Substring(start++, 1);
							txtscAccM2.StringValue = sLine.Substring(start++, 1);
							txtscAccM3.StringValue = sLine.Substring(start++, 1);
							txtscAccM4.StringValue = sLine.Substring(start++, 1);
							txtscAccM5.StringValue = sLine.Substring(start++, 1);
							txtscAccM6.StringValue = sLine.Substring(start++, 1);
							txtscLTxt1.StringValue = sLine.Substring(start++, 1);
							txtscLTxt2.StringValue = sLine.Substring(start++, 1);
							this.UnHidePanel(pScore);
							break;
						case "s":
							// Serial
							gItems = ActionItems.Serial;
							if (gfield == "008")
							{
								txtslType.Enabled = false;
							}
							// In 008 the serial boxes run one after another from 18 to 29; the
							// addition of 4 then skips the three gap positions 30 to 32 to reach
							// the alphabet box at 33 and the last box at 34.
							txtslFreq.StringValue = sLine.Substring(start++, 1);
							txtslRegl.StringValue = sLine.Substring(start++, 1);
							txtslISSN.StringValue = sLine.Substring(start++, 1);
							txtslSrTp.StringValue = sLine.Substring(start++, 1);
							txtslOrig.StringValue = sLine.Substring(start++, 1);
							txtslForm.StringValue = sLine.Substring(start++, 1);
							txtslEntW.StringValue = sLine.Substring(start++, 1);
							txtslCont1.StringValue = sLine.Substring(start++, 1);
							txtslCont2.StringValue = sLine.Substring(start++, 1);
							txtslCont3.StringValue = sLine.Substring(start++, 1);
							txtslGPub.StringValue = sLine.Substring(start++, 1);
							txtslConf.StringValue = sLine.Substring(start, 1); start = start + 4;
							txtslAlph.StringValue = sLine.Substring(start++, 1);
							txtslSL.StringValue = sLine.Substring(start, 1);

							this.UnHidePanel(pSerial);
							break;
						case "i":
						case "j":
							// Sound Form
							gItems = ActionItems.Sound;
							if (gfield == "008")
							{
								txtsdType.Enabled = false;
							}
							txtsdComp1.StringValue = sLine.Substring(start++, 1);
							txtsdComp2.StringValue = sLine.Substring(start++, 1);
							txtsdFMus.StringValue = sLine.Substring(start, 1); start = start + 2;
							txtsdAudn.StringValue = sLine.Substring(start++, 1);
							txtsdForm.StringValue = sLine.Substring(start++, 1);
							txtsdAccM1.StringValue = sLine.Substring(start++, 1);
							txtsdAccM2.StringValue = sLine.Substring(start++, 1);
							txtsdAccM3.StringValue = sLine.Substring(start++, 1);
							txtsdAccM4.StringValue = sLine.Substring(start++, 1);
							txtsdAccM5.StringValue = sLine.Substring(start++, 1);
							txtsdAccM6.StringValue = sLine.Substring(start++, 1);
							txtsdLTxt1.StringValue = sLine.Substring(start++, 1);
							txtsdLTxt2.StringValue = sLine.Substring(start++, 1);
							this.UnHidePanel(pSound);
							break;
						case "g":
						case "k":
						case "o":
						case "r":
							// Visual Material
							gItems = ActionItems.Visual;
							if (gfield == "008")
							{
								txtvmType.Enabled = false;
							}
							// In 008: running time 18 to 20, audience 22, government publication
							// 28, form 29, type of material 33 and technique 34. The jumps of 2, 6
							// and 4 skip the backslash gaps.
							txtvmTime1.StringValue = sLine.Substring(start++, 1);
							txtvmTime2.StringValue = sLine.Substring(start++, 1);
							txtvmTime3.StringValue = sLine.Substring(start, 1); start = start + 2;
							txtvmAudn.StringValue = sLine.Substring(start, 1); start = start + 6;
							txtvmGPub.StringValue = sLine.Substring(start++, 1);
							txtvmForm.StringValue = sLine.Substring(start, 1); start = start + 4;
							txtvmTMat.StringValue = sLine.Substring(start++, 1);
							txtvmTech.StringValue = sLine.Substring(start, 1);

							this.UnHidePanel(pVisual);
							break;
					}

					break;
				// A new field of a known kind starts with no parsing; only its panel is made
				// visible.
				case ActionItems.Book:
					this.UnHidePanel(pBook);
					break;
				case ActionItems.ER:
					this.UnHidePanel(pComp);
					break;
				case ActionItems.Map:
					this.UnHidePanel(pMaps);
					break;
				case ActionItems.Mixed:
					this.UnHidePanel(pMixed);
					break;
				case ActionItems.Score:
					this.UnHidePanel(pScore);
					break;
				case ActionItems.Serial:
					this.UnHidePanel(pSerial);
					break;
				case ActionItems.Sound:
					this.UnHidePanel(pSound);
					break;
				case ActionItems.Visual:
					this.UnHidePanel(pVisual);
					break;
			}
		}

		/// <summary>
		/// Hides all eight material panels and then shows only the given one, so exactly one panel
		/// is visible after any call from `LoadData`.
		/// </summary>
		private void UnHidePanel(NSBox p)
		{
			pBook.Hidden = true;
			pComp.Hidden = true;
			pMaps.Hidden = true;
			pMixed.Hidden = true;
			pScore.Hidden = true;
			pSerial.Hidden = true;
			pSound.Hidden = true;
			pVisual.Hidden = true;
			p.Hidden = false;
		}

		/// <summary>
		/// Gives the base window back as the typed window class of this nib; the cast fails if the
		/// nib's window is of another class.
		/// </summary>
		public new frmFixedElements Window
		{
			get { return (frmFixedElements)base.Window; }
		}

		/// <summary>
		/// Outlets connected by the nib when it loads. The `txtb`, `txtc`, `txtm`, `txtmm`,
		/// `txtsc`, `txtsl`, `txtsd` and `txtvm` groups sit in the panel of the same material,
		/// while the others are shared across all panels.
		/// </summary>
		[Outlet] private NSButton cmdClose { get; set; }
		[Outlet] private NSButton cmdProcess { get; set; }
		[Outlet] private NSBox pBook { get; set; }
		[Outlet] private NSBox pComp { get; set; }
		[Outlet] private NSBox pMaps { get; set; }
		[Outlet] private NSBox pMixed { get; set; }
		[Outlet] private NSBox pScore { get; set; }
		[Outlet] private NSBox pSerial { get; set; }
		[Outlet] private NSBox pSound { get; set; }
		[Outlet] private NSBox pVisual { get; set; }
		[Outlet] private NSTextField txtbAudn { get; set; }
		[Outlet] private NSTextField txtbBiog { get; set; }
		[Outlet] private NSTextField txtbConf { get; set; }
		[Outlet] private NSTextField txtbCont1 { get; set; }
		[Outlet] private NSTextField txtbCont2 { get; set; }
		[Outlet] private NSTextField txtbCont3 { get; set; }
		[Outlet] private NSTextField txtbCont4 { get; set; }
		[Outlet] private NSTextField txtbFest { get; set; }
		[Outlet] private NSTextField txtbForm { get; set; }
		[Outlet] private NSTextField txtbGPub { get; set; }
		[Outlet] private NSTextField txtbills1 { get; set; }
		[Outlet] private NSTextField txtbills2 { get; set; }
		[Outlet] private NSTextField txtbills3 { get; set; }
		[Outlet] private NSTextField txtbills4 { get; set; }
		[Outlet] private NSTextField txtbIndx { get; set; }
		[Outlet] private NSTextField txtbLitF { get; set; }
		[Outlet] private NSTextField txtbType { get; set; }
		[Outlet] private NSTextField txtcAudn { get; set; }
		[Outlet] private NSTextField txtcFile { get; set; }
		[Outlet] private NSTextField txtcForm { get; set; }
		[Outlet] private NSTextField txtcGPub { get; set; }
		[Outlet] private NSTextField txtCtry { get; set; }
		[Outlet] private NSTextField txtcType { get; set; }
		[Outlet] private NSTextField txtDates1 { get; set; }
		[Outlet] private NSTextField txtDates2 { get; set; }
		[Outlet] private NSTextField txtDtSt { get; set; }
		[Outlet] private NSTextField txtLang { get; set; }
		[Outlet] private NSTextField txtmCrTp { get; set; }
		[Outlet] private NSTextField txtmForm { get; set; }
		[Outlet] private NSTextField txtmGPub { get; set; }
		[Outlet] private NSTextField txtmIndx { get; set; }
		[Outlet] private NSTextField txtmmForm { get; set; }
		[Outlet] private NSTextField txtmmType { get; set; }
		[Outlet] private NSTextField txtmProj { get; set; }
		[Outlet] private NSTextField txtMRec { get; set; }
		[Outlet] private NSTextField txtmRelf1 { get; set; }
		[Outlet] private NSTextField txtmRelf2 { get; set; }
		[Outlet] private NSTextField txtmRelf3 { get; set; }
		[Outlet] private NSTextField txtmRelf4 { get; set; }
		[Outlet] private NSTextField txtmSpFm1 { get; set; }
		[Outlet] private NSTextField txtmSpFm2 { get; set; }
		[Outlet] private NSTextField txtmType { get; set; }
		[Outlet] private NSTextField txtscAccM1 { get; set; }
		[Outlet] private NSTextField txtscAccM2 { get; set; }
		[Outlet] private NSTextField txtscAccM3 { get; set; }
		[Outlet] private NSTextField txtscAccM4 { get; set; }
		[Outlet] private NSTextField txtscAccM5 { get; set; }
		[Outlet] private NSTextField txtscAccM6 { get; set; }
		[Outlet] private NSTextField txtscAudn { get; set; }
		[Outlet] private NSTextField txtscComp1 { get; set; }
		[Outlet] private NSTextField txtscComp2 { get; set; }
		[Outlet] private NSTextField txtscFMus { get; set; }
		[Outlet] private NSTextField txtscForm { get; set; }
		[Outlet] private NSTextField txtscLTxt1 { get; set; }
		[Outlet] private NSTextField txtscLTxt2 { get; set; }
		[Outlet] private NSTextField txtscType { get; set; }
		[Outlet] private NSTextField txtsdAccM1 { get; set; }
		[Outlet] private NSTextField txtsdAccM2 { get; set; }
		[Outlet] private NSTextField txtsdAccM3 { get; set; }
		[Outlet] private NSTextField txtsdAccM4 { get; set; }
		[Outlet] private NSTextField txtsdAccM5 { get; set; }
		[Outlet] private NSTextField txtsdAccM6 { get; set; }
		[Outlet] private NSTextField txtsdAudn { get; set; }
		[Outlet] private NSTextField txtsdComp1 { get; set; }
		[Outlet] private NSTextField txtsdComp2 { get; set; }
		[Outlet] private NSTextField txtsdFMus { get; set; }
		[Outlet] private NSTextField txtsdForm { get; set; }
		[Outlet] private NSTextField txtsdLTxt1 { get; set; }
		[Outlet] private NSTextField txtsdLTxt2 { get; set; }
		[Outlet] private NSTextField txtsdType { get; set; }
		[Outlet] private NSTextField txtslAlph { get; set; }
		[Outlet] private NSTextField txtslConf { get; set; }
		[Outlet] private NSTextField txtslCont1 { get; set; }
		[Outlet] private NSTextField txtslCont2 { get; set; }
		[Outlet] private NSTextField txtslCont3 { get; set; }
		[Outlet] private NSTextField txtslEntW { get; set; }
		[Outlet] private NSTextField txtslForm { get; set; }
		[Outlet] private NSTextField txtslFreq { get; set; }
		[Outlet] private NSTextField txtslGPub { get; set; }
		[Outlet] private NSTextField txtslISSN { get; set; }
		[Outlet] private NSTextField txtslOrig { get; set; }
		[Outlet] private NSTextField txtslRegl { get; set; }
		[Outlet] private NSTextField txtslSL { get; set; }
		[Outlet] private NSTextField txtslSrTp { get; set; }
		[Outlet] private NSTextField txtslType { get; set; }
		[Outlet] private NSTextField txtSrce { get; set; }
		[Outlet] private NSTextField txtvmAudn { get; set; }
		[Outlet] private NSTextField txtvmForm { get; set; }
		[Outlet] private NSTextField txtvmGPub { get; set; }
		[Outlet] private NSTextField txtvmTech { get; set; }
		[Outlet] private NSTextField txtvmTime1 { get; set; }
		[Outlet] private NSTextField txtvmTime2 { get; set; }
		[Outlet] private NSTextField txtvmTime3 { get; set; }
		[Outlet] private NSTextField txtvmTMat { get; set; }
		[Outlet] private NSTextField txtvmType { get; set; }

		/// <summary>
		/// Disposes each outlet it lists if that outlet is not null, then sets it to null, so a
		/// second call does nothing for those outlets.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (pBook != null) { pBook.Dispose(); pBook = null; }
			if (pComp != null) { pComp.Dispose(); pComp = null; }
			if (pMaps != null) { pMaps.Dispose(); pMaps = null; }
			if (pMixed != null) { pMixed.Dispose(); pMixed = null; }
			if (pScore != null) { pScore.Dispose(); pScore = null; }
			if (pSerial != null) { pSerial.Dispose(); pSerial = null; }
			if (pSound != null) { pSound.Dispose(); pSound = null; }
			if (pVisual != null) { pVisual.Dispose(); pVisual = null; }
			if (txtbType != null) { txtbType.Dispose(); txtbType = null; }
			if (txtbConf != null) { txtbConf.Dispose(); txtbConf = null; }
			if (txtbills1 != null) { txtbills1.Dispose(); txtbills1 = null; }
			if (txtbills2 != null) { txtbills2.Dispose(); txtbills2 = null; }
			if (txtbills3 != null) { txtbills3.Dispose(); txtbills3 = null; }
			if (txtbills4 != null) { txtbills4.Dispose(); txtbills4 = null; }
			if (txtbAudn != null) { txtbAudn.Dispose(); txtbAudn = null; }
			if (txtbForm != null) { txtbForm.Dispose(); txtbForm = null; }
			if (txtbCont1 != null) { txtbCont1.Dispose(); txtbCont1 = null; }
			if (txtbCont2 != null) { txtbCont2.Dispose(); txtbCont2 = null; }
			if (txtbCont3 != null) { txtbCont3.Dispose(); txtbCont3 = null; }
			if (txtbCont4 != null) { txtbCont4.Dispose(); txtbCont4 = null; }
			if (txtbGPub != null) { txtbGPub.Dispose(); txtbGPub = null; }
			if (txtbFest != null) { txtbFest.Dispose(); txtbFest = null; }
			if (txtbIndx != null) { txtbIndx.Dispose(); txtbIndx = null; }
			if (txtbLitF != null) { txtbLitF.Dispose(); txtbLitF = null; }
			if (txtbBiog != null) { txtbBiog.Dispose(); txtbBiog = null; }
			if (txtcType != null) { txtcType.Dispose(); txtcType = null; }
			if (txtcAudn != null) { txtcAudn.Dispose(); txtcAudn = null; }
			if (txtcForm != null) { txtcForm.Dispose(); txtcForm = null; }
			if (txtcGPub != null) { txtcGPub.Dispose(); txtcGPub = null; }
			if (txtcFile != null) { txtcFile.Dispose(); txtcFile = null; }
			if (txtmType != null) { txtmType.Dispose(); txtmType = null; }
			if (txtmRelf1 != null) { txtmRelf1.Dispose(); txtmRelf1 = null; }
			if (txtmRelf2 != null) { txtmRelf2.Dispose(); txtmRelf2 = null; }
			if (txtmRelf3 != null) { txtmRelf3.Dispose(); txtmRelf3 = null; }
			if (txtmRelf4 != null) { txtmRelf4.Dispose(); txtmRelf4 = null; }
			if (txtmCrTp != null) { txtmCrTp.Dispose(); txtmCrTp = null; }
			if (txtmForm != null) { txtmForm.Dispose(); txtmForm = null; }
			if (txtmIndx != null) { txtmIndx.Dispose(); txtmIndx = null; }
			if (txtmProj != null) { txtmProj.Dispose(); txtmProj = null; }
			if (txtmGPub != null) { txtmGPub.Dispose(); txtmGPub = null; }
			if (txtmSpFm1 != null) { txtmSpFm1.Dispose(); txtmSpFm1 = null; }
			if (txtmSpFm2 != null) { txtmSpFm2.Dispose(); txtmSpFm2 = null; }
			if (txtmmType != null) { txtmmType.Dispose(); txtmmType = null; }
			if (txtmmForm != null) { txtmmForm.Dispose(); txtmmForm = null; }
			if (txtscType != null) { txtscType.Dispose(); txtscType = null; }
			if (txtscForm != null) { txtscForm.Dispose(); txtscForm = null; }
			if (txtscComp1 != null) { txtscComp1.Dispose(); txtscComp1 = null; }
			if (txtscComp2 != null) { txtscComp2.Dispose(); txtscComp2 = null; }
			if (txtscAccM1 != null) { txtscAccM1.Dispose(); txtscAccM1 = null; }
			if (txtscAccM2 != null) { txtscAccM2.Dispose(); txtscAccM2 = null; }
			if (txtscAccM3 != null) { txtscAccM3.Dispose(); txtscAccM3 = null; }
			if (txtscAccM4 != null) { txtscAccM4.Dispose(); txtscAccM4 = null; }
			if (txtscAccM5 != null) { txtscAccM5.Dispose(); txtscAccM5 = null; }
			if (txtscAccM6 != null) { txtscAccM6.Dispose(); txtscAccM6 = null; }
			if (txtscFMus != null) { txtscFMus.Dispose(); txtscFMus = null; }
			if (txtscAudn != null) { txtscAudn.Dispose(); txtscAudn = null; }
			if (txtscLTxt1 != null) { txtscLTxt1.Dispose(); txtscLTxt1 = null; }
			if (txtscLTxt2 != null) { txtscLTxt2.Dispose(); txtscLTxt2 = null; }
			if (txtslType != null) { txtslType.Dispose(); txtslType = null; }
			if (txtslForm != null) { txtslForm.Dispose(); txtslForm = null; }
			if (txtslFreq != null) { txtslFreq.Dispose(); txtslFreq = null; }
			if (txtslEntW != null) { txtslEntW.Dispose(); txtslEntW = null; }
			if (txtslRegl != null) { txtslRegl.Dispose(); txtslRegl = null; }
			if (txtslISSN != null) { txtslISSN.Dispose(); txtslISSN = null; }
			if (txtslGPub != null) { txtslGPub.Dispose(); txtslGPub = null; }
			if (txtslCont1 != null) { txtslCont1.Dispose(); txtslCont1 = null; }
			if (txtslCont2 != null) { txtslCont2.Dispose(); txtslCont2 = null; }
			if (txtslCont3 != null) { txtslCont3.Dispose(); txtslCont3 = null; }
			if (txtslSrTp != null) { txtslSrTp.Dispose(); txtslSrTp = null; }
			if (txtslOrig != null) { txtslOrig.Dispose(); txtslOrig = null; }
			if (txtslConf != null) { txtslConf.Dispose(); txtslConf = null; }
			if (txtslAlph != null) { txtslAlph.Dispose(); txtslAlph = null; }
			if (txtslSL != null) { txtslSL.Dispose(); txtslSL = null; }
			if (txtsdType != null) { txtsdType.Dispose(); txtsdType = null; }
			if (txtsdFMus != null) { txtsdFMus.Dispose(); txtsdFMus = null; }
			if (txtsdAudn != null) { txtsdAudn.Dispose(); txtsdAudn = null; }
			if (txtsdComp1 != null) { txtsdComp1.Dispose(); txtsdComp1 = null; }
			if (txtsdComp2 != null) { txtsdComp2.Dispose(); txtsdComp2 = null; }
			if (txtsdForm != null) { txtsdForm.Dispose(); txtsdForm = null; }
			if (txtsdAccM1 != null) { txtsdAccM1.Dispose(); txtsdAccM1 = null; }
			if (txtsdAccM2 != null) { txtsdAccM2.Dispose(); txtsdAccM2 = null; }
			if (txtsdAccM3 != null) { txtsdAccM3.Dispose(); txtsdAccM3 = null; }
			if (txtsdAccM4 != null) { txtsdAccM4.Dispose(); txtsdAccM4 = null; }
			if (txtsdAccM5 != null) { txtsdAccM5.Dispose(); txtsdAccM5 = null; }
			if (txtsdAccM6 != null) { txtsdAccM6.Dispose(); txtsdAccM6 = null; }
			if (txtsdLTxt1 != null) { txtsdLTxt1.Dispose(); txtsdLTxt1 = null; }
			if (txtsdLTxt2 != null) { txtsdLTxt2.Dispose(); txtsdLTxt2 = null; }
			if (txtvmType != null) { txtvmType.Dispose(); txtvmType = null; }
			if (txtvmTime1 != null) { txtvmTime1.Dispose(); txtvmTime1 = null; }
			if (txtvmTime2 != null) { txtvmTime2.Dispose(); txtvmTime2 = null; }
			if (txtvmTime3 != null) { txtvmTime3.Dispose(); txtvmTime3 = null; }
			if (txtvmAudn != null) { txtvmAudn.Dispose(); txtvmAudn = null; }
			if (txtvmGPub != null) { txtvmGPub.Dispose(); txtvmGPub = null; }
			if (txtvmForm != null) { txtvmForm.Dispose(); txtvmForm = null; }
			if (txtvmTMat != null) { txtvmTMat.Dispose(); txtvmTMat = null; }
			if (txtvmTech != null) { txtvmTech.Dispose(); txtvmTech = null; }
			if (txtSrce != null) { txtSrce.Dispose(); txtSrce = null; }
			if (txtMRec != null) { txtMRec.Dispose(); txtMRec = null; }
			if (txtLang != null) { txtLang.Dispose(); txtLang = null; }
			if (txtCtry != null) { txtCtry.Dispose(); txtCtry = null; }
			if (txtDtSt != null) { txtDtSt.Dispose(); txtDtSt = null; }
			if (txtDates1 != null) { txtDates1.Dispose(); txtDates1 = null; }
			if (txtDates2 != null) { txtDates2.Dispose(); txtDates2 = null; }
			if (cmdProcess != null) { cmdProcess.Dispose(); cmdProcess = null; }
			if (cmdClose != null) { cmdClose.Dispose(); cmdClose = null; }
		}

		/// <summary>
		/// Edit (0) means parse an existing line and detect its kind from the type code; every
		/// other value names the material panel to open for a new field.
		/// </summary>
		public enum ActionItems
		{
			Edit = 0,
			Book = 1,
			Serial = 2,
			Map = 3,
			Sound = 4,
			Score = 5,
			ER = 6,
			Visual = 7,
			Mixed = 8
		}
    }
}
