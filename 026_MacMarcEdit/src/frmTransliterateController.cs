/*
 * Transliterates text between Latin and several non-Latin scripts in a macOS window. It works
 * either on text pasted into the source pane or on the whole file open in an attached MARC editor.
 * AwakeFromNib loads three settings that decide which tags are processed and which subfields stay
 * unconverted, then wires the buttons. CmdProcess_Activated reads mnemonic records line by line,
 * adds a $6 link to each selected field and builds a matching =880 line holding the converted
 * copy. For each record it emits the original lines followed by that record's 880 lines. Text not
 * starting with '=' is instead converted as one string, and gEditor and gTranType are expected to
 * be set by the caller before Process is pressed.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;


namespace Mac_MarcEdit
{
	/// <summary>
	/// Window controller registered under this name so the XIB can create it; its outlets are
	/// declared at the end of the class and connected once the nib loads.
	/// </summary>
	[Register("frmTransliterateController")]
	public class frmTransliterateController : NSWindowController
	{
		//Shared Variables
		public enum Transliterate_Type
		{
			/// <summary>
			/// Minus one is the default before a direction is chosen; 0 to 13 pair each script,
			/// with even values going to Latin and odd values coming from Latin.
			/// </summary>
			none = -1,
			arabic2latin = 0,
            latin2arabic = 1,
            russian2latin = 2,
            latin2russion = 3,
            bulgarian2latin = 4,
            latin2bulgarian = 5,
            ukrainian2latin = 6,
            latin2ukrainian = 7,
            belorussian2latin = 8,
            latin2belorussian = 9,
            classicalgreek2latin = 10,
            latin2classicalgreek = 11,
            serbian2latin = 12,
            latin2serbian = 13,
        }

		/// <summary>
		/// Editor whose file is saved, reread in its encoding and handed the result when the
		/// whole-file option is on; it must be assigned before Process is used that way.
		/// </summary>
		internal frmMarcEditorController gEditor;
		internal int gIndex = -1;
		internal string gLine = "";
		/// <summary>
		/// Picks the converter and direction used by both switches in the process handler; left at
		/// none, no case matches.
		/// </summary>
		internal Transliterate_Type gTranType = Transliterate_Type.none;
		internal string gFile = "";
		/// <summary>
		/// Raw setting strings as read; the lists below hold the parsed entries that every lookup
		/// actually uses.
		/// </summary>
		internal string gIncludeFields = "";
		internal string gAlwaysExcludeSubfields = "";
		internal string gExcludeByTag = "";

		/// <summary>
		/// Tags to process, compared by exact string with characters 1 to 3 of each line; entries
		/// are not trimmed after splitting on commas.
		/// </summary>
		internal List<string> gFields_List = new List<string>();
		/// <summary>
		/// One-character subfield codes that are never converted, whatever the tag.
		/// </summary>
		internal List<string> gExclude_Subfields_List = new List<string>();
		/// <summary>
		/// Entries of the form tag$code, which keep one subfield unconverted in one tag only.
		/// </summary>
		internal List<string> gExclude_By_Tag_List = new List<string>();

		// Called when created from unmanaged code
		public frmTransliterateController(IntPtr handle) : base(handle)
		{
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmTransliterateController(NSCoder coder) : base(coder)
		{
		}
		// Call to load from the XIB/NIB file
		public frmTransliterateController() : base("frmTransliterate")
		{
		}
		// Shared initialization code
		public override void AwakeFromNib()
		{
			//Setup Form
			this.Window.BackgroundColor = NSColor.White;

			box1.FillColor =NSColor.FromRgb(255, 250, 205);
			box2.FillColor = NSColor.FromRgb(255, 250, 205);

			base.AwakeFromNib();
			// Handlers are attached here because outlets are only connected after the nib has
			// loaded.
			cmdClose.Activated += this.CmdClose_Activated;
			cmdProcess.Activated += this.CmdProcess_Activated;
			ckProcessFullFile.Activated += this.CkProcessFullFile_Activated;

			helpers tmpH = new helpers();
			string tmpString = "";
			// Each GetSettings call fills tmpString by ref and is given a default value; an empty
			// result leaves the matching list empty.
			cxmlini.GetSettings(tmpH.XMLPath(), "settings", "transliteration_fields", "100,110,111,130,240,245,246,250,260,264,440,490,600,610,611,630,651,700,710,711,730,740,800,830", ref tmpString);
			if (!string.IsNullOrEmpty(tmpString))
			{
				gIncludeFields = tmpString;
				string[] tagList = gIncludeFields.Split(",".ToCharArray());
				gFields_List.AddRange(tagList);
			}

			cxmlini.GetSettings(tmpH.XMLPath(), "settings", "transliteration_subfields_exclude", "uvxy0123456789", ref tmpString);

			if (!string.IsNullOrEmpty(tmpString))
			{
				gAlwaysExcludeSubfields = tmpString;
				// Every character is its own subfield code, so the default 'uvxy0123456789' yields
				// 14 one-letter entries.
				for (int i = 0; i < gAlwaysExcludeSubfields.Length; i++)
				{
					gExclude_Subfields_List.Add(gAlwaysExcludeSubfields[i].ToString());
				}
			}

			// With the default, 260$c keeps $c of field 260 unchanged while $c of 245 is still
			// converted, since 'c' is not in the general exclude list.
			cxmlini.GetSettings(tmpH.XMLPath(), "settings", "transliteration_subfields_exclude_by_tag", "100$e,110$e,111$j,246$i,260$c,264$c,650$a,700$e,700$i,710$e,710$i,711$i,711$j,730$i", ref tmpString);
			if (!string.IsNullOrEmpty(tmpString))
			{
				gExcludeByTag = tmpString;
				string[] excludeList = gExcludeByTag.Split(",".ToCharArray());
				gExclude_By_Tag_List.AddRange(excludeList);
			}

		}

		/// <summary>
		/// The checkbox state is only read when Process runs; toggling it does nothing here.
		/// </summary>
		private void CkProcessFullFile_Activated(object sender, EventArgs e)
		{

		}


		/// <summary>
		/// Runs the chosen transliteration on the source pane or the editor's file, then either
		/// copies the result to the clipboard or hands the rewritten file back to the editor.
		/// </summary>
		private void CmdProcess_Activated(object sender, EventArgs e)
		{
			helpers tmpH = new helpers();


			// One converter per script family is created up front; only the one matching gTranType
			// is called.
			teltaRia.clsArabic tmpArabic = new teltaRia.clsArabic();
			teltaRia.clsRussian tmpRussian = new teltaRia.clsRussian();
			teltaRia.clsBulgarian tmpBulgarian = new teltaRia.clsBulgarian();
			teltaRia.clsBelorussian tmpBelorussian = new teltaRia.clsBelorussian();
			teltaRia.clsUkrainian tmpUkrainian = new teltaRia.clsUkrainian();
			teltaRia.clsGreek tmpGreek = new teltaRia.clsGreek();

			// tmpMatch gathers the current record's new 880 lines and tmpText its original lines;
			// both are flushed together at a blank line or at end of input.
			string tmpMatch = "";

			string tmpText = txtSourceData.Value;
			string cr = Environment.NewLine;

			string  tmpString = "";
			// Link occurrence number, restarting at 1 for each record and padded to two digits, so
			// 1 becomes '01' and 12 stays '12'.
			int tmp880 = 1;

			// The editor's current content is saved to the first path and the rewritten records go
			// to the second.
			string origFile = tmpH.GenerateTempFile();
			string copyFile = tmpH.GenerateTempFile();

			// Cleared first because the line-by-line path appends to it record by record.
			txtDestinationData.Value = "";

			// Mnemonic records begin with '=', so such text, or the whole-file option, takes the
			// line-by-line path.
			if (tmpText.StartsWith("=") || ckProcessFullFile.State == NSCellStateValue.On)
			{
				System.IO.TextReader f;
				System.IO.TextWriter write = null;
				if (ckProcessFullFile.State == NSCellStateValue.On)
				{
					// Saving first makes the reader see the editor's current content; it is read
					// back in the editor's encoding and written out as UTF-8 without a byte order
					// mark.
					gEditor.SaveFile(origFile, false, false);

					f = new System.IO.StreamReader(origFile, gEditor.pEncoding, false);
					write = new System.IO.StreamWriter(copyFile, false, new System.Text.UTF8Encoding(false));
				}
				else
				{
					f = new System.IO.StringReader(tmpText);
				}

				tmpText = "";
				string tmpLine = "";
				string tmpTag = "";

				// Peek returns -1 at end of input for both the file reader and the string reader.
				while (f.Peek() > -1)
				{
					tmpLine = f.ReadLine();
					// A blank line ends a record: its original lines are output first, its
					// collected 880 lines after them, and the link counter restarts.
					if (tmpLine.Trim().Length == 0)
					{
						if (ckProcessFullFile.State == NSCellStateValue.On)
						{
							// Both buffers already end in a newline, so WriteLine leaves an empty
							// line between records.
							write.WriteLine(tmpText + tmpMatch);
							tmpText = "";
							tmpMatch = "";
							tmp880 = 1;
						}
						else
						{
							NSTextView tmp = txtDestinationData;
							// In pane mode the record is appended to the destination text followed
							// by a newline.
							tmp.Value += tmpText + tmpMatch + System.Environment.NewLine;
							tmpText = "";
							tmpMatch = "";

							tmp880 = 1;
						}
					}
					else
					{
						// Existing =880 lines are added to neither buffer, so they do not reach
						// the output.
						if (!tmpLine.StartsWith("=880"))
						{
							try
							{
								// Lines shorter than four characters throw here and are skipped
								// without being copied.
								tmpTag = tmpLine.Substring(1, 3);
							} catch
							{
								continue;
							}
							// Tags outside the configured list pass through unchanged.
							if (gFields_List.IndexOf(tmpTag) == -1)
							{
								//Add the text, but the original
								//line isn't modified
								tmpText += tmpLine + cr;
							}
							else
							{
								if (tmpLine.IndexOf("$6") > -1)
								{

									// Removes an existing $6 and its text up to the next
									// delimiter, so a rerun does not stack a second link; '=245
									// 10$6880-01$aX' becomes '=245  10$aX'.
									tmpLine = System.Text.RegularExpressions.Regex.Replace(tmpLine, "\\$6[^$]*", "");
								}
								// Every case below follows one pattern and differs only in the
								// converter method and, for two directions, a suffix after the
								// link number.
								switch (gTranType)
								{
									case Transliterate_Type.arabic2latin:
										if (tmpLine.Trim().Length > 0)
										{
											// Splitting on '$' leaves tag, blanks and indicators
											// in fields[0] and each subfield as its code followed
											// by its value.
											string[] fields = tmpLine.Split("$".ToCharArray());
											if (fields.Length > 1)
											{
												// Positions follow the mnemonic layout '=TTT  II': 1
												// to 3 hold the tag and 6 to 7 the indicators. With
												// '=245  10$aTitle' and counter 1, this starts '=880
												// 10$6245-01', and the original gains '$6880-01'
												// after its indicators, so each line points at the
												// other.
												tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
												tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
												tmp880 += 1;
												for (int i = 1; i < fields.Length; i++)
												{
													// A subfield is converted only when its code is in
													// neither exclude list; either way the original
													// subfield goes to the original line and the 880
													// receives a value, converted or verbatim.
													if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
													{
														// Newline characters at the end of the converter's
														// output are trimmed so the 880 stays on one line.
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpArabic.Arabic2Transliterated(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());

														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
													else
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
												}

												// Each finished field ends both buffers with a
												// newline, keeping originals and 880 lines one per
												// line.
												tmpMatch += cr;
												tmpText += cr;
											}
											else
											{
												// A line without any '$' gets no link: the text
												// after its first six characters is converted as a
												// whole.
												tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpArabic.Arabic2Transliterated(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												tmpMatch += cr;
												tmpText += cr;
											}
										}
						break;

					case Transliterate_Type.latin2arabic:
											if (tmpLine.Trim().Length > 0)
											{
												string[] fields = tmpLine.Split("$".ToCharArray());
												if (fields.Length > 1)
												{
													// Same as the Arabic-to-Latin case, except that a
													// fixed suffix follows the link number in the 880's
													// $6.
													tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0') + "/(3/r";
													tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
													tmp880 += 1;
													for (int i = 1; i < fields.Length; i++)
													{
														if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpArabic.Transliterated2Arabic(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());

															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
														else
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
													}

													tmpMatch += cr;
													tmpText += cr;
												}
												else
												{
													tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpArabic.Transliterated2Arabic(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray()) + cr;
												}
											}
											break;

								// Russian cases repeat the same pattern with the Russian converter
								// in each direction.
								case Transliterate_Type.russian2latin:
											if (tmpLine.Trim().Length > 0)
											{
												string[] fields = tmpLine.Split("$".ToCharArray());
												if (fields.Length > 1)
												{
													tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
													tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
													tmp880 += 1;
													for (int i = 1; i < fields.Length; i++)
													{
														if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpRussian.Russian2Transliterated(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());

															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
														else
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
													}

													tmpMatch += cr;
													tmpText += cr;
												}
												else
												{
													tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpRussian.Russian2Transliterated(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
													tmpMatch += cr;
													tmpText += cr;
												}
											}
											break;

								case Transliterate_Type.latin2russion:
											if (tmpLine.Trim().Length > 0)
											{
												string[] fields = tmpLine.Split("$".ToCharArray());
												if (fields.Length > 1)
												{
													tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
													tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
													tmp880 += 1;
													for (int i = 1; i < fields.Length; i++)
													{
														if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpRussian.Transliterated2Russian(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());

															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
														else
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
													}

													tmpMatch += cr;
													tmpText += cr;
												}
												else
												{
													tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpRussian.Transliterated2Russian(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray()) + cr;
												}
											}
											break;

								// Bulgarian cases repeat the same pattern with the Bulgarian
								// converter.
								case Transliterate_Type.bulgarian2latin:
											if (tmpLine.Trim().Length > 0)
											{
												string[] fields = tmpLine.Split("$".ToCharArray());
												if (fields.Length > 1)
												{
													tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
													tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
													tmp880 += 1;
													for (int i = 1; i < fields.Length; i++)
													{
														if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpBulgarian.Bulgarian2Transliterated(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());

															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
														else
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
													}

													tmpMatch += cr;
													tmpText += cr;
												}
												else
												{
													tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpBulgarian.Bulgarian2Transliterated(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
													tmpMatch += cr;
													tmpText += cr;
												}
											}
											break;
								
							case Transliterate_Type.latin2bulgarian:
								if (tmpLine.Trim().Length > 0)
								{
											string[] fields = tmpLine.Split("$".ToCharArray());
											if (fields.Length > 1)
											{
												tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
												tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
												tmp880 += 1;
												for (int i = 1; i < fields.Length; i++)
												{
													if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpBulgarian.Transliterated2Bulgarian(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
													else
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
												}

												tmpMatch += cr;
												tmpText += cr;
											}
											else
											{
												tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpBulgarian.Transliterated2Bulgarian(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray()) + cr;
											}
										}
											break;
								
							// Ukrainian cases repeat the same pattern with the Ukrainian
							// converter.
							case Transliterate_Type.ukrainian2latin:
								
											if (tmpLine.Trim().Length > 0)
											{
												string[] fields = tmpLine.Split("$".ToCharArray());
												if (fields.Length > 1)
												{
													tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
													tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
													tmp880 += 1;
													for (int i = 1; i < fields.Length; i++)
													{
												if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
												{
													tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpUkrainian.Ukrainian2Transliterated(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());

															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
														else
														{
															tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
															//Move the original to the new line
															tmpText += "$" + fields[i];
														}
													}

													tmpMatch += cr;
													tmpText += cr;
												}
												else
												{
													tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpUkrainian.Ukrainian2Transliterated(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
													tmpMatch += cr;
													tmpText += cr;
												}
							}
										break;

						case Transliterate_Type.latin2ukrainian:
										if (tmpLine.Trim().Length > 0)
										{
											string[] fields = tmpLine.Split("$".ToCharArray());
											if (fields.Length > 1)
											{
												tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
												tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
												tmp880 += 1;
												for (int i = 1; i < fields.Length; i++)
												{
													if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpUkrainian.Transliterated2Ukrainian(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
													else
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
												}

												tmpMatch += cr;
												tmpText += cr;
											}
											else
											{
												tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpUkrainian.Transliterated2Ukrainian(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray()) + cr;
											}
										}
											break;

					// Belarusian cases repeat the same pattern with the Belarusian converter.
					case Transliterate_Type.belorussian2latin:
										if (tmpLine.Trim().Length > 0)
										{
											string[] fields = tmpLine.Split("$".ToCharArray());
											if (fields.Length > 1)
											{
												tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
												tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
												tmp880 += 1;

												for (int i = 1; i < fields.Length; i++)
												{
													if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpBelorussian.Belorussian2Transliterated(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
													else
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());

														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
												}

												tmpMatch += cr;
												tmpText += cr;
											}
											else
											{
												tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpBelorussian.Belorussian2Transliterated(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												tmpMatch += cr;
												tmpText += cr;
											}
										}
										break;

								case Transliterate_Type.latin2belorussian:
										if (tmpLine.Trim().Length > 0)
										{
											string[] fields = tmpLine.Split("$".ToCharArray());
											if (fields.Length > 1)
											{
												tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
												tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
												tmp880 += 1;

												for (int i = 1; i < fields.Length; i++)
												{
													if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpBelorussian.Transliterated2Belorussian(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
													else
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());

														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
												}

												tmpMatch += cr;
												tmpText += cr;
											}
											else
											{
												tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpBelorussian.Transliterated2Belorussian(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray()) + cr;
											}
										}
										break;

								// Greek cases repeat the same pattern with the Greek converter.
								case Transliterate_Type.classicalgreek2latin:
										if (tmpLine.Trim().Length > 0)
										{
											string[] fields = tmpLine.Split("$".ToCharArray());
											if (fields.Length > 1)
											{
												tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0');
												tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
												tmp880 += 1;
												for (int i = 1; i < fields.Length; i++)
												{
													if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpGreek.Greek2Transliterated(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
													else
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
												}

												tmpMatch += cr;
												tmpText += cr;
											}
											else
											{
												tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpGreek.Greek2Transliterated(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												tmpMatch += cr;
												tmpText += cr;
											}
										}
										break;

								case Transliterate_Type.latin2classicalgreek:
										if (tmpLine.Trim().Length > 0)
										{
											string[] fields = tmpLine.Split("$".ToCharArray());
											if (fields.Length > 1)
											{
												// As in the Latin-to-Arabic case, a fixed suffix
												// follows the link number in the 880's $6.
												tmpMatch = tmpMatch + "=880  " + fields[0].Substring(6, 2) + "$6" + fields[0].Substring(1, 3) + "-" + tmp880.ToString().PadLeft(2, '0') + "/(S";
												tmpText = tmpText + tmpLine.Substring(0, 8) + "$6880-" + tmp880.ToString().PadLeft(2, '0');
												tmp880 += 1;
												for (int i = 1; i < fields.Length; i++)
												{
													if ((gExclude_Subfields_List.IndexOf(fields[i].Substring(0, 1)) == -1) && (gExclude_By_Tag_List.IndexOf(tmpLine.Substring(1, 3) + "$" + fields[i].Substring(0, 1)) == -1))
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + tmpGreek.Transliterated2Greek(fields[i].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
													else
													{
														tmpMatch = tmpMatch + "$" + fields[i].Substring(0, 1) + fields[i].Substring(1).TrimEnd(cr.ToCharArray());
														//Move the original to the new line
														tmpText += "$" + fields[i];
													}
												}

												tmpMatch += cr;
												tmpText += cr;
											}
											else
											{
												tmpMatch = tmpMatch + tmpLine.Substring(0, 6) + tmpGreek.Transliterated2Greek(tmpLine.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray()) + cr;
											}
										}
										break;
								}
							}
						}
					}
				}

				// The last record may have no trailing blank line, so anything still buffered is
				// flushed here.
				if (ckProcessFullFile.State == NSCellStateValue.On && tmpText.Length > 0)
				{
					write.WriteLine(tmpText + tmpMatch);
					tmpText = "";
					tmpMatch = "";
				}

				// In pane mode the final record is appended without an extra newline.
				if (ckProcessFullFile.State == NSCellStateValue.Off && tmpText.Length > 0)
				{
					NSTextView tmp = txtDestinationData;
					tmp.Value += tmpText + tmpMatch;
				}

				// The writer exists only in whole-file mode; closing it flushes the rewritten file
				// before the editor receives it.
				if ((write != null))
				{
					write.Close();
				}



			}

			else
			{

				// Free text is converted in one call; this switch has cases for the Arabic,
				// Russian, Bulgarian, Belarusian and Ukrainian directions.
				switch (gTranType)
				{
					case Transliterate_Type.arabic2latin:
						tmpString = tmpArabic.Arabic2Transliterated(tmpText);
						NSTextView tmp = txtDestinationData;
						tmp.Value = tmpString;
						break;

				case Transliterate_Type.latin2arabic:
					tmpString = tmpArabic.Transliterated2Arabic(tmpText);
					NSTextView tmp1 = txtDestinationData;
					tmp1.Value = tmpString;
					break;

					case Transliterate_Type.russian2latin:
						tmpString = tmpRussian.Russian2Transliterated(tmpText);
						NSTextView tmp2 = txtDestinationData;
						tmp2.Value = tmpString;
						break;

					case Transliterate_Type.latin2russion:
						tmpString = tmpRussian.Transliterated2Russian(tmpText);
						NSTextView tmp3 = txtDestinationData;
						tmp3.Value = tmpString;
						break;

					case Transliterate_Type.bulgarian2latin:
						tmpString = tmpBulgarian.Bulgarian2Transliterated(tmpText);
						NSTextView tmp4 = txtDestinationData;
						tmp4.Value = tmpString;
						break;

					case Transliterate_Type.latin2bulgarian:
						tmpString = tmpBulgarian.Transliterated2Bulgarian(tmpText);
						NSTextView tmp5 = txtDestinationData;
						tmp5.Value = tmpString;
						break;

					case Transliterate_Type.belorussian2latin:
										tmpString = tmpBelorussian.Belorussian2Transliterated(tmpText);
						NSTextView tmp6 = txtDestinationData;
						tmp6.Value = tmpString;
						break;

				case Transliterate_Type.latin2belorussian:
										tmpString = tmpBelorussian.Transliterated2Belorussian(tmpText);
						NSTextView tmp7 = txtDestinationData;
						tmp7.Value = tmpString;
						break;

					case Transliterate_Type.ukrainian2latin:
								
										tmpString = tmpUkrainian.Ukrainian2Transliterated(tmpText);
						NSTextView tmp8 = txtDestinationData;
						tmp8.Value = tmpString;
						break;

					case Transliterate_Type.latin2ukrainian:
										tmpString = tmpUkrainian.Transliterated2Ukrainian(tmpText);
						NSTextView tmp9 = txtDestinationData;
						tmp9.Value = tmpString;
						break;
			}
			}
			
			// Pane mode copies any result to the clipboard; an empty destination means nothing was
			// produced.
			if (txtDestinationData.Value.Length > 0 && ckProcessFullFile.State == NSCellStateValue.Off)
			{
				tmpH.SetClipboardText(txtDestinationData.Value);
				tmpH.MessageBox(this, "Results have been copied to the clipboard1", "", false, false);
			}
			else if (txtDestinationData.Value.Length == 0 && ckProcessFullFile.State == NSCellStateValue.Off)
			{
				tmpH.MessageBox(this, "No transliteration could be generated", "", false, false);
			}
			else if (ckProcessFullFile.State == NSCellStateValue.On)
			{
				// Gives the editor helper the saved original and the rewritten copy before
				// reporting and closing this window.
				tmpH.SetSpecialUndo(gEditor, 1, origFile, copyFile);
				tmpH.MessageBox(gEditor, "Updated file has been loaded.", "", false, false);
				this.Close();
			}

		}

		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}


		//strongly typed window accessor
		public new frmTransliterate Window
		{
			get
			{
				// Casts the base window to the nib's window class; the cast throws if the window
				// is of another type.
				return (frmTransliterate)base.Window;
			}
		}

		//Public Methods

		public void LoadData(string sSource)
		{
			// Null or empty input leaves the source pane as it was.
			if (!string.IsNullOrEmpty(sSource))
			{
				txtSourceData.Value = sSource;
			}
		}

		//Outlets
		[Outlet]
		NSBox box1 { get; set; }

		[Outlet]
		NSBox box2 { get; set; }

		[Outlet]
		NSButton ckProcessFullFile { get; set; }

		[Outlet]
		NSButton cmdClose { get; set; }

		[Outlet]
		NSButton cmdProcess { get; set; }

		[Outlet]
		NSTextView txtDestinationData { get; set; }

		[Outlet]
		NSTextView txtSourceData { get; set; }

		/// <summary>
		/// Disposes each outlet and clears its reference; the null checks let a repeated call skip
		/// outlets already released.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ckProcessFullFile != null)
			{
				ckProcessFullFile.Dispose();
				ckProcessFullFile = null;
			}

			if (box1 != null)
			{
				box1.Dispose();
				box1 = null;
			}

			if (box2 != null)
			{
				box2.Dispose();
				box2 = null;
			}

			if (cmdClose != null)
			{
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (cmdProcess != null)
			{
				cmdProcess.Dispose();
				cmdProcess = null;
			}

			if (txtDestinationData != null)
			{
				txtDestinationData.Dispose();
				txtDestinationData = null;
			}

			if (txtSourceData != null)
			{
				txtSourceData.Dispose();
				txtSourceData = null;
			}
		}

	}
}
