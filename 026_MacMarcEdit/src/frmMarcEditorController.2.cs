/*
 * Implements the MARC editor window's menu commands: transliteration, field and record sorting,
 * LDR, ISBN-13, entity, ISBD and mnemonic cleanup, plug-ins, the recent-files list, and the
 * windows for OCLC, reports and log management. Most commands that change records save the
 * editor's contents to a temp file with SaveFile. They then run a meedit60 object method on that
 * file with FileEncoding set to pEncoding, and either hand the resulting files to SetSpecialUndo
 * or delete them. When bTask is set, the entity and ISBD commands record a command string with
 * pTEditor at pTaskIndex and close the window instead of running. The recent-files list is kept in
 * openrecent.txt under ConfigPath; SaveOpenRecent writes it and ProcessOpenRecent turns it into
 * menu items.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Foundation;
using AppKit;
using Interfaces;

namespace Mac_MarcEdit {
	public partial class frmMarcEditorController : NSWindowController, IHost {
		
		/// <summary>
		/// Opens the transliteration window in latin2russion mode. GetTextFromEditor is only tried
		/// when the editor holds text, and any exception it throws is swallowed, so the command
		/// still opens the window, just with nothing loaded.
		/// </summary>
		void ToRussianMenu_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string sData = "";
			string sKey = "";
			
			if (rEdit.Value.Length > 0){
				try { 
					GetTextFromEditor(ref sData, ref sKey, rEdit, true); 
				} catch {}
			}
			
			// With no text found, the window is centered and opened blank. Otherwise it is shown
			// uncentered, and the text is passed to LoadData after ShowWindow.
			if (string.IsNullOrEmpty(sData)){
				
				frmTransliterateController frm = new frmTransliterateController();
				
				frm.gTranType = frmTransliterateController.Transliterate_Type.latin2russion;
				frm.gEditor = this;
				
				frm.Window.Center();
				frm.ShowWindow(this);
			
			}else{
				frmTransliterateController frm = new frmTransliterateController();
				frm.gTranType = frmTransliterateController.Transliterate_Type.latin2russion;
				frm.gEditor = this;
				frm.ShowWindow(this);
				frm.LoadData(sData);			
			}
		}
		
		/// <summary>
		/// Same flow as ToRussianMenu_Activated, but in russian2latin mode.
		/// </summary>
		void FromRussianMenu_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string sData = "";
			string sKey = "";
			
			if (rEdit.Value.Length > 0){
				try { GetTextFromEditor(ref sData, ref sKey, rEdit, true); } catch {}
			}
			
			if (string.IsNullOrEmpty(sData)){
				
				frmTransliterateController frm = new frmTransliterateController();
				
				frm.gTranType = frmTransliterateController.Transliterate_Type.russian2latin;
				frm.gEditor = this;
				
				frm.Window.Center();
				frm.ShowWindow(this);
				
			}else{
				frmTransliterateController frm = new frmTransliterateController();
				frm.gTranType = frmTransliterateController.Transliterate_Type.russian2latin;
				frm.gEditor = this;
				frm.ShowWindow(this);
				frm.LoadData(sData);					
			}
			
		}
		
		/// <summary>
		/// Same flow as ToRussianMenu_Activated, but in latin2bulgarian mode.
		/// </summary>
		void ToBulgarianMenu_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string sData = "";
			string sKey = "";
			
			if (rEdit.Value.Length > 0){
				try { 
					GetTextFromEditor(ref sData, ref sKey, rEdit, true); 
				} catch {}
			}
			
			if (string.IsNullOrEmpty(sData)){
				
				frmTransliterateController frm = new frmTransliterateController();
				
				frm.gTranType = frmTransliterateController.Transliterate_Type.latin2bulgarian;
				frm.gEditor = this;
				
				frm.Window.Center();
				frm.ShowWindow(this);
				
			}else{
				frmTransliterateController frm = new frmTransliterateController();
				frm.gTranType = frmTransliterateController.Transliterate_Type.latin2bulgarian;
				frm.gEditor = this;
				frm.ShowWindow(this);
				frm.LoadData(sData);			
			}
			
		}
		
		/// <summary>
		/// Same flow as ToRussianMenu_Activated, but in bulgarian2latin mode.
		/// </summary>
		void FromBulgarianMenu_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string sData = "";
			string sKey = "";
			
			if (rEdit.Value.Length > 0){
				try { 
					GetTextFromEditor(ref sData, ref sKey, rEdit, true); 
				} catch {}
			}
			
			if (string.IsNullOrEmpty(sData)){
				
				frmTransliterateController frm = new frmTransliterateController();
				
				frm.gTranType = frmTransliterateController.Transliterate_Type.bulgarian2latin;
				frm.gEditor = this;
				
				frm.Window.Center();
				frm.ShowWindow(this);
				
			}else{
				frmTransliterateController frm = new frmTransliterateController();
				frm.gTranType = frmTransliterateController.Transliterate_Type.bulgarian2latin;
				frm.gEditor = this;
				frm.ShowWindow(this);
				frm.LoadData(sData);			
			}
		}
		
		/// <summary>
		/// Same flow as ToRussianMenu_Activated, but in latin2belorussian mode.
		/// </summary>
		void ToBelorussianMenu_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string sData = "";
			string sKey = "";
			
			if (rEdit.Value.Length > 0){
				try { 
					GetTextFromEditor(ref sData, ref sKey, rEdit, true); 
				} catch {}
			}
			
			if (string.IsNullOrEmpty(sData)){
				
				frmTransliterateController frm = new frmTransliterateController();
				
				frm.gTranType = frmTransliterateController.Transliterate_Type.latin2belorussian;
				frm.gEditor = this;
				
				frm.Window.Center();
				frm.ShowWindow(this);
				
			}else{
				frmTransliterateController frm = new frmTransliterateController();
				frm.gTranType = frmTransliterateController.Transliterate_Type.latin2belorussian;
				frm.gEditor = this;
				frm.ShowWindow(this);
				frm.LoadData(sData);			
			}
			
			
		}
		
		/// <summary>
		/// Same flow as ToRussianMenu_Activated, but in belorussian2latin mode.
		/// </summary>
		void FromBelorussianMenu_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string sData = "";
			string sKey = "";
			
			if (rEdit.Value.Length > 0){
				try { 
					GetTextFromEditor(ref sData, ref sKey, rEdit, true); 
				} catch {}
			}
			
			if (string.IsNullOrEmpty(sData)){
				
				frmTransliterateController frm = new frmTransliterateController();
				
				frm.gTranType = frmTransliterateController.Transliterate_Type.belorussian2latin;
				frm.gEditor = this;
				
				frm.Window.Center();
				frm.ShowWindow(this);
				
			}else{
				frmTransliterateController frm = new frmTransliterateController();
				frm.gTranType = frmTransliterateController.Transliterate_Type.belorussian2latin; 
				frm.gEditor = this;
				frm.ShowWindow(this);
				frm.LoadData(sData);			
			}
			
			
			
		}
		
		/// <summary>
		/// Builds a tag list from the typed input and stores it, joined by semicolons, in the
		/// customsort setting. It then passes the list to SortCustomFields along with a temp copy
		/// of the editor's contents.
		/// </summary>
		void MnuRecordSortWithinCustom_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string sFile = "";
			string Errors = "";
			
			List<string> lFields = new List<string>();
			
			string sfields = clsHelp.InputBox(Window, "Fields to Exclude", "Enter fields to exclude. Ranges can be represented as 000-100, multiple fields delimited with a comma.  Example: 001,010-100", "");
			
			// Blank or whitespace-only input ends the command before any setting or file is
			// written.
			if (sfields.Trim().Length == 0){return;}

			// Entries are split on commas only and are not trimmed, so "001, 245" keeps the
			// leading space in " 245". Empty entries from doubled commas are skipped.
			foreach (string sField in sfields.Split(",".ToCharArray())){
				if (! string.IsNullOrEmpty(sField)){
					
					if (sField.IndexOf("-") == -1){
						lFields.Add(sField);
					}else{
						//clean at this point - what can come in is this, "450,500" "450-500" "500-650,710-800,655"
						
						string[] tFields = sField.Split("-".ToCharArray());
						// Only the first two parts of a dashed entry are read. A left part of
						// "ldr", in any letter case, becomes 000; a lone "ldr" without a dash is
						// added as typed.
						string lvalue = tFields[0];
						string rvalue = tFields[1];
						
						if (lvalue.ToLower() == "ldr"){
							lvalue = "000";
						}
						
						if (clsHelp.IsNumeric(lvalue, "") && clsHelp.IsNumeric(rvalue, "")){
							// The loop stops before the right value, so "010-013" adds 010, 011
							// and 012. Value 0 is written as LDR and the rest are zero-padded to
							// three digits, so "ldr-003" gives LDR, 001 and 002. A range with a
							// non-numeric end adds nothing.
							for (int i = Convert.ToInt32(lvalue); i < Convert.ToInt32(rvalue); i++){
								if (i == 0){
									lFields.Add("LDR");
								}else{
									lFields.Add(i.ToString().PadLeft(3, '0'));
								}
							}
						}
					}
				}
			}
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null); 
			
			sFile = clsHelp.GenerateTempFile();
			SaveFile(sFile, false, false);
			string[] eFields = new string[lFields.Count];
			lFields.CopyTo(eFields);
			
			meditobject.FileEncoding = pEncoding;
			
			// For input "001,010-013" the stored value is "001;010;011;012".
			string cValues = string.Join(";", eFields);
			cxmlini.SaveSettings(clsHelp.XMLPath(), "settings", "customsort", cValues);
			
			
			// A non-empty string from SortCustomFields is passed with the temp file to
			// SetSpecialUndo; an empty one ends the command with no message.
			Errors = meditobject.SortCustomFields(ref sFile, ref eFields);
			
			if (Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, sFile, Errors);
			}
			

		}
		
		/// <summary>
		/// Reads two sorting flags, f880sort and f880sortinfile, and passes them to SortFields on a
		/// temp copy of the editor's contents, then always reports that the file was sorted.
		/// </summary>
		void MnuRecordSortWithinAllFields_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null); 
			
			string sFile = "";
			string Errors = "";
			
			string sData = "";
			bool sortType = false;
			bool useInFile = false;
			
			cxmlini.GetSettings(clsHelp.XMLPath(), "sorting", "f880sort", "1", ref sData);

			// A missing or non-numeric setting falls back to "1". The number becomes a bool as
			// nonzero means true, so "0" gives false and "2" gives true.
			if (! clsHelp.IsNumeric(sData, "")){
				sData = "1";
			}

			sortType = Convert.ToBoolean(Convert.ToInt32(sData));

			// sData is reused for the second setting and gets the same fallback.
			cxmlini.GetSettings(clsHelp.XMLPath(), "sorting", "f880sortinfile", "1", ref sData);

			if (! clsHelp.IsNumeric(sData, "")){
				sData = "1";
			}

			useInFile = Convert.ToBoolean(Convert.ToInt32(sData));

			meditobject.FileEncoding = pEncoding;
			
			sFile = clsHelp.GenerateTempFile();
			SaveFile(sFile, false, false);
			
			Errors = meditobject.SortFields(ref sFile, sortType, useInFile, true);
			
			if (Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, sFile, Errors);
			}
			
			clsHelp.MessageBox(this, "The file has been sorted.", "", false, false);

		}
		
		/// <summary>
		/// Sorts the 0xx fields inside every record; the other fields keep their places.
		/// </summary>
		void MnuRecordSortWithin0xxFields_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string title_tag = "";
			
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "title_tag", "245$a", ref title_tag);
			
			title_tag = title_tag.PadLeft(5);
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null); 
			
			string sFile = "";
			string Errors = "";
			
			meditobject.FileEncoding = pEncoding;
			
			sFile = clsHelp.GenerateTempFile();
			SaveFile(sFile, false, false);
			
			// Sort0xxFields receives only the temp file path. Undo is set only when it returns a
			// non-empty string.
			Errors = meditobject.Sort0xxFields(ref sFile);
			
			if (Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, sFile, Errors);
			}
			
		}
		
		/// <summary>
		/// Sorts records by a field the user types, through SortByTitle with the same flags as the
		/// title sort.
		/// </summary>
		void MnuRecordOrderCustom_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null); 
			
			string sFile = "";
			string Errors = "";
			string Tag = "";
			
			meditobject.FileEncoding = pEncoding;
			
			Tag = clsHelp.InputBox(Window, "Custom Record Order Sort", "Enter Custom Sort field (i.e. 035$a", "");
			
			// PadLeft(5) leaves "035$a" unchanged and turns "035" into "  035". Empty input is not
			// checked, so five spaces reach SortByTitle.
			Tag = Tag.PadLeft(5);
			
			sFile = clsHelp.GenerateTempFile();
			SaveFile(sFile, false, false);
			
			Errors = meditobject.SortByTitle(ref sFile, Tag, true, false);
			
			if (Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, sFile, Errors);
			}
			
		}
		
		/// <summary>
		/// Sorts records by the title_tag setting, which defaults to 245$a and is left-padded to
		/// five characters.
		/// </summary>
		void MnuRecordOrderTitle_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string title_tag = "";
			
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "title_tag", "245$a", ref title_tag);
			
			title_tag = title_tag.PadLeft(5);
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null); 
			
			string sFile = "";
			string Errors = "";
			
			meditobject.FileEncoding = pEncoding;
			
			sFile = clsHelp.GenerateTempFile();
			SaveFile(sFile, false, false);
			
			Errors = meditobject.SortByTitle(ref sFile, title_tag, true, false);
			
			if (Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, sFile, Errors);
			}
		}
		
		/// <summary>
		/// Sorts records by the control_tag setting, which defaults to 001. Unlike the title and
		/// call-number tags, it is passed without padding.
		/// </summary>
		void MnuRecordOrderControlNumber_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string control_tag = "";
			
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "control_tag", "001", ref control_tag);
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null); 
			
			string sFile = "";
			string Errors = "";
			
			meditobject.FileEncoding = pEncoding;
			
			sFile = clsHelp.GenerateTempFile();
			SaveFile(sFile, false, false);
			
			Errors = meditobject.SortByControlNumber(ref sFile, control_tag);
			
			if (Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, sFile, Errors);
			}
		}
		
		/// <summary>
		/// Sorts records by the call_tag setting, which defaults to 090$a and is padded to five
		/// characters like the title tag.
		/// </summary>
		void MnuRecordOrderCallNumber_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string control_tag = "";
			
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "call_tag", "090$a", ref control_tag);
			control_tag = control_tag.PadLeft(5);
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null); 
			
			string sFile = "";
			string Errors = "";
			
			meditobject.FileEncoding = pEncoding;
			
			sFile = clsHelp.GenerateTempFile();
			SaveFile(sFile, false, false);
			
			Errors = meditobject.SortByCall(ref sFile, control_tag);
			
			if (Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, sFile, Errors);
			}
		}
		
		/// <summary>
		/// Sorts records by author and then title. Both tags come from settings, with defaults
		/// 1xx$a and 245$a, are padded to five characters and are passed to SortByAuthor author
		/// first.
		/// </summary>
		void MnuRecordOrderAuthor_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			
			string title_tag = "";
			string author_tag = "";
			
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "title_tag", "245$a", ref title_tag);
			title_tag = title_tag.PadLeft(5);
			
			cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "author_tag", "1xx$a", ref author_tag);
			author_tag = author_tag.PadLeft(5);
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null); 
			
			string sFile = "";
			string Errors = "";
			
			meditobject.FileEncoding = pEncoding;
			
			sFile = clsHelp.GenerateTempFile();
			SaveFile(sFile, false, false);
			
			Errors = meditobject.SortByAuthor(ref sFile, author_tag, title_tag);
			
			if (Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, sFile, Errors);
			}
		}
		
		/// <summary>
		/// Adds the typed LDR line to records through LDR_AddField. The prompt's default text is
		/// offered as the starting value.
		/// </summary>
		void MnuEditShortcutsFieldInsertGenericLDR_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			int Changes = 0;
			string dataoutput;
			string Data = clsHelp.InputBox(Window, "Insert Missing LDRs", "Generic LDR to be inserted: =LDR  00000nam  2200000   45e0", "=LDR  00000nam  2200000   45e0");
			clsHelp.DoEvents();
			
			// An empty result from the prompt is treated as a cancel, and no temp file is created.
			if (string.IsNullOrEmpty(Data)){
				clsHelp.MessageBox(this, "Operation has been cancelled", "", false, false);
				return;
			}
			
			string marcFile = clsHelp.GenerateTempFile();
			SaveFile(marcFile, false, false);
			// Here the encoding goes into CreateMEditObject itself, instead of being set through
			// FileEncoding afterwards.
			meedit60.meedit60 mobj = clsHelp.CreateMEditObject(pEncoding);
			dataoutput = mobj.LDR_AddField(ref marcFile, ref Data, out Changes);
			
			
			// Undo is set only when LDR_AddField reports changes and the path is non-empty.
			// Otherwise the temp copy is deleted, along with the output file when a path came
			// back.
			if (Changes > 0 &&  marcFile.Length > 0){
				clsHelp.SetSpecialUndo(this, Changes, marcFile, dataoutput);
				} else {
				if (dataoutput.Length > 0){
					File.Delete(marcFile);
					File.Delete(dataoutput);
					} else {
					File.Delete(marcFile);
					}
			    }
			clsHelp.DoEvents();
			clsHelp.MessageBox(this, "Process has completed.", "", false, false);

		}
		
		/// <summary>
		/// Opens the record selection window on the loaded file, with bool_Delete off and this
		/// editor as objEditor.
		/// </summary>
		void MnuFileExtractSelected_Activated(object sender, EventArgs e){
			frmSelectRecordsController frmSelectRecords = new frmSelectRecordsController();
			frmSelectRecords.bool_Delete = false;
			frmSelectRecords.bool_Editor = true;
			frmSelectRecords.objEditor = this;
			frmSelectRecords.Window.Title = "MarcEdit Modify Selected Records";

			// When IsChanged returns false, the handler returns before LoadWindow, so the window
			// that was built is never shown.
			if (IsChanged(this) == false) return;
			
			frmSelectRecords.LoadWindow();
			// select_source_file and records_keys are set on this editor from the loaded file and
			// from record_pointers, read after SetText.
			select_source_file = this.Loaded_File;
			frmSelectRecords.SetText(Loaded_File);
			records_keys = frmSelectRecords.record_pointers;
			
			
			frmSelectRecords.Window.Center();
			frmSelectRecords.ShowWindow(this);
			
		}
		
		/// <summary>
		/// Adds a paired ISBN-13 field after each matching field in the editor's records. Records
		/// are copied line by line from a saved temp file into a second temp file, which goes to
		/// SetSpecialUndo when any field was added.
		/// </summary>
		void MnuEditShortCutISBN13_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			
			string source_field = "";
			source_field = clsHelp.InputBox(Window, "Paired ISBN", "Creating Paired ISBN-13 for data in field:", "020$a");
			int Changes = 0;
  
			if (source_field.Trim().Length == 0){
				clsHelp.MessageBox(this, "Field/limit data cannot be left blank", "", false, false);
				return;
			}
			
			// The input must contain a "$": "020$a" gives field "020" and limiter "a".
			string[] settings = source_field.Split("$".ToCharArray());
			string field = "";
			string limiter = "";
			
			field = settings[0];
			limiter = settings[1];
			string sFile = clsHelp.GenerateTempFile();
			string dataoutput = clsHelp.GenerateTempFile();
		
			SaveFile(sFile);
			
			// Both files use pEncoding. Each record written ends with NewLine, and WriteLine adds
			// one more, so records are separated by a blank line.
			StreamReader sr = new StreamReader(sFile, pEncoding, false);
			StreamWriter sw = new StreamWriter(dataoutput, false, pEncoding);
			
			string data = "";
			string record = "";
			
			while (sr.Peek() > -1){
				
				data = sr.ReadLine();
				
				// A blank line, or reading the last line of the file, ends the current record, and
				// the collected record is written out.
				if (data.Length == 0 || sr.Peek()==-1) {//If record is terminated...							
					if (record.Length > 0){			
						sw.WriteLine(record);
						record = "";
				}
				
			}else {
					// Only lines that begin with "=" plus the field tag are examined, for example
					// "=020  $a0306406152".
					if ( data.StartsWith("=".ToString() + field)){
						bool bError = false;
						bool foundValue = false;
						// data2[0] holds the tag and indicators; each later piece begins with its
						// subfield code.
						string[] data2 = data.Split("$".ToCharArray());
						string outputdata = "";
						
						
						for (int i = 1; i < data2.Length; i++){
							
							string value = "";
							if (data2[i].StartsWith(limiter)){
								// Substring(1) drops the subfield code, and only the first run of
								// nine digits followed by a digit or X is used.
								MatchCollection m = System.Text.RegularExpressions.Regex.Matches(data2[i].Substring(1), "[0-9]{9}[0-9xX]");
								
								if (m.Count > 0){
									foundValue = true;
									try {
										string match = m[0].Value;
										
										// The ISBN-10 check digit is dropped and 978 is put in
										// front: 0306406152 becomes 978030640615.
										value = "978" + match.Substring(0, 9);
										int checkbit = 0;
										
										// Even positions weigh 1 and odd positions weigh 3. For
										// 978030640615 the sum is 93.
										for (int b = 0; b < value.Length; b++){
											if (b % 2 == 0) {
												checkbit += Convert.ToInt32(value[b].ToString());
												} else {
												checkbit += Convert.ToInt32(value[b].ToString()) * 3;
											    }
										}
										
										// 93 mod 10 is 3, so the check digit is 7, giving
										// 9780306406157. A remainder of 0 keeps 0 instead of
										// becoming 10.
										checkbit = checkbit % 10;
										
										if (checkbit != 0){
											checkbit = 10 - checkbit;
										}
										
										// A limiter subfield without a match adds nothing to the
										// new line; other subfields are copied unchanged.
										outputdata = outputdata + "$" + limiter + value + checkbit.ToString();
										} catch {
										bError = true;
									}
								}
							}else {
								outputdata = outputdata + "$" + data2[i];
							}
						}
						
						outputdata = data2[0] + outputdata;
						// The new field goes on the line after the original, so the record keeps
						// both fields. Each field that gains a line counts as one change, and a
						// conversion error leaves the field as it was.
						if (foundValue && ! bError){
							data = data + Environment.NewLine + outputdata;
							Changes ++;
						}
					}
					// Lines holding only whitespace are not kept in the record.
					if (data.Trim().Length > 0){
						record = record + data + Environment.NewLine;
					}
				}
			}
			
			sr.Close();
			sw.Close();
			
			// SetSpecialUndo receives the output file first and the saved copy second. The message
			// reports the count even when it is 0.
			if (Changes > 0){
				clsHelp.SetSpecialUndo(this, Changes, dataoutput, sFile);
			}
			
			clsHelp.MessageBox(this, "ISBN-13 Fields Created: " + Changes.ToString(), "", false, false);
		}
		
		void MnuReportsCustomReporting_Activated(object sender, EventArgs e){
			frmCustomReportController frm = new frmCustomReportController();
			frm.pCaller = this;
			frm.Window.Center();
			frm.ShowWindow(this);
		}
		
		/// <summary>
		/// In task mode it only records REPLACEHTMLENTITIES and closes. Otherwise
		/// ReplaceNRCNotations runs on a temp copy of the editor's contents.
		/// </summary>
		internal void MnuEditShortCutsReplaceHTMLEntities_Activated(object sender, EventArgs e){
			if (bTask){
				//Type is passed as a string
				string txValue = "REPLACEHTMLENTITIES";
				
				pTEditor.SetTask(txValue, pTaskIndex);
				Close();
				return;
			}
			
			helpers clsHelp = new helpers();
			
			string sFile = "";
			sFile = clsHelp.GenerateTempFile();
			
			
			SaveFile(sFile, false, false);
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null);
			meditobject.FileEncoding = pEncoding;
			
			
			string Errors = "";
			int eCounter = 0;
			bool isError = false;
		
			Errors = meditobject.ReplaceNRCNotations(sFile, out isError, out eCounter, true);
			
			// isError marks that entities were found, as the messages below show. Undo is set only
			// when it is true and a path came back; otherwise every temp file is deleted.
			if (isError && Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, eCounter, sFile, Errors);
				} else {
				if (Errors.Length > 0){
					System.IO.File.Delete(Errors);
					System.IO.File.Delete(sFile);
					} else {
				    	System.IO.File.Delete(sFile);
					}
			}
			
			if (isError){
				clsHelp.MessageBox(this, "HTML Entities in the following formats: &#[0-9];, &#x[0-9A-F];,&entity; have been replaced.", "", false, false);
			}else{
				clsHelp.MessageBox(this, "No Entities were identified so no changes were made.", "", false, false);
			}
		}
		
		/// <summary>
		/// Makes sure the ISBD punctuation rules file exists, optionally lets the user edit it,
		/// then either runs the cleanup or records it as a task.
		/// </summary>
		void MnuEditShortcutCleanISBD_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			
			try {
				// Both the existence check and the resource extraction swallow exceptions. A file
				// that still does not exist is reported by the check further down.
				if (!File.Exists(clsHelp.ConfigPath() + "remove_isbd_punc.txt")){
					try {
						clsHelp.ExtractEmbeddedResource(clsHelp.ConfigPath(),  "Mac_MarcEdit", new string[] {"remove_isbd_punc.txt"});
					}catch{}
					
				}
			}catch {}
			

			
			
			//check to see if the user would like to cleanup the punctuation rules...
			if (clsHelp.MessageBox(this, "Would you like to Update the ISBD Punctuation Rules before Processing?", "ISBD Punctuation Cleanup", true, true)){
				
				// On yes, the rules file is started as a process, and the handler blocks until
				// that process exits.
				System.Diagnostics.Process editfile = new System.Diagnostics.Process();
				editfile.StartInfo.FileName = clsHelp.ConfigPath() + "remove_isbd_punc.txt";
				editfile.Start();
				
				editfile.WaitForExit();
			}
			
			
			if (!File.Exists(clsHelp.ConfigPath() + "remove_isbd_punc.txt")){
				clsHelp.MessageBox(this, "Config file: " + clsHelp.ConfigPath() + "remove_isbd_punc.txt" + "\nwas not found...stopping", "", false, false);
				return;
			}			
			
			if (bTask == false){
				ProcessCleanISBDCharacters("remove_isbd_punc.txt");
			} else {
				// The task string is the command name and the rules file name, separated by a tab.
				string txValue = "CLEANISBDCHARACTERS\t" + "remove_isbd_punc.txt";
				
				pTEditor.SetTask(txValue, pTaskIndex);
				Close();
			}
		}
		
		/// <summary>
		/// Loads regex replacement rules from sValue under ConfigPath and applies them with
		/// CleanISBDCharaters to a temp copy of the editor's contents. It returns true on every
		/// path that completes.
		/// </summary>
		internal bool ProcessCleanISBDCharacters(string sValue, bool IsTask = false, bool bSilent = false){
			helpers clsHelp = new helpers();
			Hashtable hshReplacements = new Hashtable();
			
			StreamReader sr = new StreamReader(clsHelp.ConfigPath() + sValue, System.Text.Encoding.UTF8, false);
			string data = "";
			while (sr.Peek() > -1){
				data = sr.ReadLine();
				// Blank lines, lines starting with "#" and lines without a tab are skipped. Each
				// kept line needs at least three tab-separated columns.
				if (data.Trim().Length > 0 && ! data.StartsWith("#") && data.IndexOf("\t") > -1){
					string[] sFields = data.Split("\t".ToCharArray());
					meedit60.meedit60.ISBD_Options Options = new meedit60.meedit60.ISBD_Options();
					Options.IsRegEx = true;
					Options.spattern = sFields[1];
					Options.sreplacement = sFields[2];
					//0 = ISBD Character; 1 = Data To Match; 2 = Data to Replace with
					if (!hshReplacements.ContainsKey(sFields[0])){
						List<meedit60.meedit60.ISBD_Options> l = new List<meedit60.meedit60.ISBD_Options>();
						l.Add(Options);
						hshReplacements.Add(sFields[0], l);
					}else{
						List<meedit60.meedit60.ISBD_Options> l = (List<meedit60.meedit60.ISBD_Options>)hshReplacements[sFields[0]];
						l.Add(Options);
						hshReplacements[sFields[0]] = l;
					}
				}
			}			
			sr.Close();
			
			//create temporary working file...
			string sFile = "";
			sFile = clsHelp.GenerateTempFile();
			
			SaveFile(sFile, false, false);
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null);
			meditobject.FileEncoding = pEncoding;
			
			
			string Errors = "";
			int eCounter = 0;
			bool isError = false;
			
			Errors = meditobject.CleanISBDCharaters(sFile, hshReplacements, out isError, out eCounter, true);
			
			// Undo gets the output path first and the saved copy second, the same order used for
			// ISBN-13. When no change was found, the temp files are deleted.
			if (isError && Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, Errors, sFile);
				} else {
				if (Errors.Length > 0){
					System.IO.File.Delete(Errors);
					System.IO.File.Delete(sFile);
					} else {
				    	System.IO.File.Delete(sFile);
					}
			}
			
			// The message is skipped only when bSilent and IsTask are both true. bSilent true with
			// IsTask false still shows it.
			if (bSilent == false || IsTask == false){
				
				if (isError){
					clsHelp.MessageBox(this, "Defined ISBD Characters have been cleaned." + "\n" + "Reported Changed Characters: " + eCounter.ToString(), "", false, false);
				}else{
					clsHelp.MessageBox(this, "No ISBD Characters were identified in the file.", "", false, false);
				}
			}
			return true;
		}
		
		/// <summary>
		/// Runs FixLeftRightParen on a temp copy of the editor's contents. It uses the same
		/// undo-or-delete steps as the ISBD cleanup, with a fixed count of 1.
		/// </summary>
		void MnuEditShortCutMnemonicErrors_Activated(object sender, EventArgs e){		
			helpers clsHelp = new helpers();
			
			string sFile = "";
			sFile = clsHelp.GenerateTempFile();
			
			SaveFile(sFile, false, false);
			
			meedit60.meedit60 meditobject = clsHelp.CreateMEditObject(null);
			meditobject.FileEncoding = pEncoding;
			
			string Errors = "";
			
			bool isError = false;
			
			Errors = meditobject.FixLeftRightParen(sFile, out isError, true);
			
			if (isError && Errors.Length > 0){
				clsHelp.SetSpecialUndo(this, 1, Errors, sFile);
				} else {
				if (Errors.Length > 0){
					System.IO.File.Delete(Errors);
					System.IO.File.Delete(sFile);
					} else {
				    	System.IO.File.Delete(sFile);
					}
			}
			
			if (isError){
				clsHelp.MessageBox(this, "The process encountered and modified {lcub} and {rcub} values and have made the requested modifications.", "", false, false);
			}else{
				clsHelp.MessageBox(this, "No {lcub}/{rcub} pairs were identified so no changes were made.", "", false, false);
			}
		}
		
		void REdit_DidChangeSelection(object sender, EventArgs e){}
		
		/// <summary>
		/// Same flow as ToRussianMenu_Activated, but in latin2arabic mode.
		/// </summary>
		void MnuToolsTransliterateToArabic_Activated(object sender, EventArgs e){
			
			helpers clsHelp = new helpers();
			string sData = "";
			string sKey = "";
			
			if (rEdit.Value.Length > 0){
				try { 
					GetTextFromEditor(ref sData, ref sKey, rEdit, true); 
				} catch {}
			}
			
			if (string.IsNullOrEmpty(sData)){
				
				frmTransliterateController frm = new frmTransliterateController();
				
				frm.gTranType = frmTransliterateController.Transliterate_Type.latin2arabic;
				frm.gEditor = this;
				
				frm.Window.Center();
				frm.ShowWindow(this);
				
			}else{
				frmTransliterateController frm = new frmTransliterateController();
				frm.gTranType = frmTransliterateController.Transliterate_Type.latin2arabic;
				frm.gEditor = this;
				
				frm.ShowWindow(this);
				frm.LoadData(sData);	
			}
		}
		
		/// <summary>
		/// Opens the transliteration window in arabic2latin mode, but the order of steps differs
		/// from the other directions when text is found.
		/// </summary>
		void MnuToolsTransliterateFromArabic_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			string sData = "";
			string sKey = "";
			
			if (rEdit.Value.Length > 0){
				try { 
					GetTextFromEditor(ref sData, ref sKey, rEdit, true); 
				} catch {}
			}
			
			if (string.IsNullOrEmpty(sData)){
				
				frmTransliterateController frm = new frmTransliterateController();
				
				frm.gTranType = frmTransliterateController.Transliterate_Type.arabic2latin;
				frm.gEditor = this;
				
				frm.Window.Center();
				frm.ShowWindow(this);
				
			}else{
				frmTransliterateController frm = new frmTransliterateController();
				frm.gTranType = frmTransliterateController.Transliterate_Type.arabic2latin;
				frm.gEditor = this;
				// AwakeFromNib is called directly, and LoadData runs before ShowWindow, the
				// reverse of the other transliteration handlers.
				frm.AwakeFromNib();
				
				frm.LoadData(sData);	

				frm.ShowWindow(this);
			}
		}
		
		void MnuEditVirtualKeyboard_Activated(object sender, EventArgs e){
			virtualkeyboardController vkb = new virtualkeyboardController();
			
			vkb.Window.Center();
			vkb.ShowWindow(this);
			
		}
		
		/// <summary>
		/// LoadWindow is called before SetWindowOptions, which receives the "[MarcEditor]" marker;
		/// FrmG links the window back to this editor.
		/// </summary>
		void MnuOCLCHoldingsData_Activated(object sender, EventArgs e){
			frmOCLCUpdateHoldingsController frm = new frmOCLCUpdateHoldingsController();
			frm.Window.Center();
			frm.FrmG = this;
			frm.LoadWindow();
			frm.SetWindowOptions("[MarcEditor]");
			
			frm.ShowWindow(this);
		}
		
		/// <summary>
		/// Sends editor records as master records: the second SetWindowOptions argument is false.
		/// </summary>
		void MnuOCLCMasterWorldCatData_Activated(object sender, EventArgs e){
			frmOCLCUploadBib2WorldCatController frm = new frmOCLCUploadBib2WorldCatController();
			frm.FrmG = this;
			frm.Window.Center();
			frm.LoadWindow();
			//goes out as the master record
			frm.SetWindowOptions("[MarcEditor]", false);

			frm.ShowWindow(this);
		}
		
		/// <summary>
		/// Same window as the master upload, but with true as the second SetWindowOptions argument,
		/// for local bibliographic data.
		/// </summary>
		void MnuOCLCLocalBibData_Activated(object sender, EventArgs e){
			
			frmOCLCUploadBib2WorldCatController frm = new frmOCLCUploadBib2WorldCatController();
			frm.FrmG = this;
			frm.Window.Center();
			frm.LoadWindow();
			frm.SetWindowOptions("[MarcEditor]", true);
			frm.ShowWindow(this);
		}
		
		void MnuToolsExpressionStore_Activated(object sender, EventArgs e){
			helpers clsHelp = new helpers();
			frmExpressionStoreController frm = new frmExpressionStoreController();
			frm.Window.Center();
			frm.ShowWindow(this);
		}
		
		/// <summary>
		/// Runs the plug-in tied to the clicked menu item. The item's ToolTip is the key into
		/// helpers.domains.
		/// </summary>
		void Item_Activated(object sender, EventArgs e){
			helpers clsMHelp = new helpers();
			System.Reflection.Assembly sAssembly = null;
			try {
				NSMenuItem sender1 = (NSMenuItem)sender;
				helpers.plugin_funct x = (helpers.plugin_funct)helpers.domains[sender1.ToolTip];
				
				sAssembly = x.assembly;
				
			} catch (Exception eStream) {
				// A failed cast of the sender or of the entry, or a missing entry, shows the error
				// text and returns without running anything.
				clsMHelp.MessageBox(this, "Unable to load the plug-in.  Error message to follow:\n" + eStream.Message, "", false, false);
				return;
			}
			
			clsMHelp.RunPlugin(sAssembly, this);
		}
		
		void MnuToolsClusteringTools_Activated(object sender, EventArgs e){
			frmClusteringController frm = new frmClusteringController();
			frm.Window.Center();
			frm.ShowWindow(this);
		}
		
		void MnuPluginPluginManager_Activated(object sender, EventArgs e){
			frmPluginManagerController frm = new frmPluginManagerController();
			frm.Window.Center();
			frm.ShowWindow(this);	
		}

		/// <summary>
		/// Puts sfilename at the head of openrecent.txt, followed by at most four entries read from
		/// the old list.
		/// </summary>
		void SaveOpenRecent(string sfilename){
			helpers clsHelp = new helpers();
			
			
			if(File.Exists(clsHelp.ConfigPath() + "openrecent.txt")){
				try {
					string[] str = File.ReadAllLines(clsHelp.ConfigPath() + "openrecent.txt");
					
					// An existing but empty file is left unchanged, and read or write errors are
					// swallowed.
					if (str.Length > 0){
						ArrayList sArray = new ArrayList();
						
						sArray.Add(sfilename);
						
						int iCounter = 0;
						
						// iCounter also counts the skipped duplicate. Old list A,B,C,D,E and open
						// C gives C,A,B,D; open F gives F,A,B,C,D.
						foreach (string s in str){
							if (s != sfilename) {
								sArray.Add(s);
							}
							iCounter ++;
							
							if (iCounter == 4) {break;}
						}
						
						try {
							System.IO.File.WriteAllLines(clsHelp.ConfigPath() + "openrecent.txt", (string[]) sArray.ToArray(typeof(string)));
							} catch {}
					}
				} catch {}
				}else{
				// With no list file yet, the list is created with this one name, outside any try
				// block.
				System.IO.File.WriteAllLines(clsHelp.ConfigPath() + "openrecent.txt", new string[]{sfilename});
			}
		}

		/// <summary>
		/// Fills the five recent-file menu items from openrecent.txt and stores each path in
		/// objRecentList under its item's Handle string.
		/// </summary>
		private void ProcessOpenRecent(){
			helpers clsHelp = new helpers();
			
			if(File.Exists(clsHelp.ConfigPath() + "openrecent.txt")){
				
				try {
					string[] str = System.IO.File.ReadAllLines(clsHelp.ConfigPath() + "openrecent.txt");
					
					if (str.Length > 0){
						
						int iCounter = 1;
						
						foreach (string s in str){
							// Blank lines and files that no longer exist are skipped without using
							// up a slot. Entries past the fifth usable one are ignored.
							if ((s.Trim().Length > 0) && (File.Exists(s))){
								
								switch(iCounter){
									case 1:
										objRecentList.Add(OpenRecentItem1.Handle.ToString(), s);
										OpenRecentItem1.Title = Path.GetFileName(s);
										OpenRecentItem1.Hidden = false;
										
										// Every filled slot is shown and wired to
										// OpenRecentItem_Activated, which looks the path up in
										// objRecentList.
										OpenRecentItem1.Activated += new EventHandler(OpenRecentItem_Activated);
										break;
									case 2:
										objRecentList.Add(OpenRecentItem2.Handle.ToString(), s);
										OpenRecentItem2.Title = Path.GetFileName(s);
										OpenRecentItem2.Hidden = false;
										
										OpenRecentItem2.Activated += new EventHandler(OpenRecentItem_Activated);
										break;
									case 3:
										objRecentList.Add(OpenRecentItem3.Handle.ToString(), s);
										OpenRecentItem3.Title = Path.GetFileName(s);
										OpenRecentItem3.Hidden = false;
										
										OpenRecentItem3.Activated += new EventHandler(OpenRecentItem_Activated);
										break;
									case 4:
										objRecentList.Add(OpenRecentItem4.Handle.ToString(), s);
										OpenRecentItem4.Title = Path.GetFileName(s);
										OpenRecentItem4.Hidden = false;
										OpenRecentItem4.Activated += new EventHandler(OpenRecentItem_Activated);
										break;
									case 5:
										objRecentList.Add(OpenRecentItem5.Handle.ToString(), s);
										OpenRecentItem5.Title = Path.GetFileName(s);
										OpenRecentItem5.Hidden = false;
										OpenRecentItem5.Activated += new EventHandler(OpenRecentItem_Activated);
										
										break;
								}
								iCounter ++;
							}
						}
					}
					} catch {
				}
			}
		}
		
		/// <summary>
		/// Opens the log manager with the current log file and a fresh temp copy of the editor's
		/// contents.
		/// </summary>
		void MnuReportsAdvancedLogManagement_Activated(object sender, EventArgs e){
			frmLogManagerController frm = new frmLogManagerController();
			string sFile = "";
			frm.MarcEditor_Window = this;

			helpers clsHelp = new helpers();

			if (logfilehandler != null){
				// The log path comes from the writer's underlying FileStream, and the writer is
				// then closed. sFile stays empty when no log is open.
				sFile = ((FileStream)logfilehandler.BaseStream).Name;
		
				frm.current_log_file = sFile;

				logfilehandler.Close();
			}
			
			frm.Window.Center();
			
			frm.LoadWindow();
			frm.LoadValues(sFile, "[Current File]");
			// The temp copy is handed over as masked_file after LoadValues has run.
			string sDataTemp = clsHelp.GenerateTempFile();
			SaveFile(sDataTemp, false, false);
			frm.masked_file = sDataTemp;
			frm.ShowWindow(this);
		}
	}
}
