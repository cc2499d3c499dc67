/*
 * Saves, pages and loads the MARC editor's text for this controller. SaveFile chooses a path by
 * file extension. Mnemonic and other text files are either rebuilt from the paged source by
 * Consolidate_TempFiles or written straight from the editor. XML targets are made by running the
 * editor text through the MARC engine. Paging rests on shared state: File_Positions holds each
 * page's byte range in the source, Page_Table maps a page index to a temp file holding that page's
 * edited text, and MaxPage, TotalRecords and CurrentPage describe the view; RecordCount_Legacy
 * fills File_Positions, ReadRichTextStream_Legacy shows one page, and RePageDocument resets
 * everything and reloads.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using AppKit;
using Foundation;
namespace Mac_MarcEdit {
	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost {
			
		/// <summary>
		/// Writes the editor contents to sfilename in a format chosen by its extension, then
		/// updates the loaded-file name and change flags. showstatus controls the timing message,
		/// setFileName makes sfilename the loaded file, bSetPages keeps the paging state for
		/// non-mnemonic text saves, and AutoSave leaves paging state and txt_change untouched so
		/// background saves do not disturb the open session.
		/// </summary>
		public void SaveFile(string sfilename, bool showstatus = true, bool setFileName = true, bool bSetPages = false, bool AutoSave = false){
			string sMessage = "";
			// Records per page, kept as a string and converted to int at each use; a non-numeric
			// setting makes Convert.ToInt32 throw.
			string lines_pp = clsGlobal.RECORDS_PER_PAGE;
			helpers h = new helpers();
			if (sfilename.EndsWith(".mrk") || sfilename.EndsWith(".mrk8")){
				DateTime dtTime1 = new DateTime(); 
				DateTime dtTime2 = new DateTime(); 
				TimeSpan ts = new TimeSpan();
		
				dtTime1 = DateTime.Now;
                        // A non-empty File_Positions means the file is shown a page at a time, so
                        // the editor holds only one page and the full file has to be stitched
                        // together from the source and the edited pages.
                        if (File_Positions.Count > 0){
                               
						string source = sfilename;
                        // The initial value sfilename is always overwritten: the working copy in
                        // gModFile is used when it exists, otherwise the originally loaded file.
                        if (gModFile != "" && File.Exists(gModFile) == true){	
							source = gModFile;
						}else{
							source = Loaded_File;
						}
                        // Flushes pending edits on the current page before consolidation, so the
                        // page being edited is included in the output.
                        if (txt_change == true || manual_change == true){
                                CheckChanges();
                        }
                
                        // Rebuilds the complete file at sfilename from source, substituting edited
                        // pages.
                        Consolidate_TempFiles(source, sfilename, Convert.ToInt32(lines_pp), AutoSave);
                        // The old page counts are kept in the pback_ fields, and MaxPage,
                        // TotalRecords and Page_Table are cleared so the next load pages the saved
                        // file from scratch.
                        if (AutoSave == false){
                                pback_maxpage = MaxPage;
                                pback_currentpage = CurrentPage;
                                pback_totalrecords = TotalRecords;
                                MaxPage = 0;
                                TotalRecords = 0;
                                Page_Table.Clear();
                              }

                }else{
                                      // With no paging, the editor text is the whole file and is
                                      // written directly.
                                      WriteRichTextStream(rEdit, sfilename);
                }
                                         
                dtTime2 = DateTime.Now;
                ts = dtTime2.Subtract(dtTime1);

                if (showstatus == true){
                                        sMessage = Path.GetFileName(sfilename) + " saved in " +  ts.TotalSeconds.ToString("0.000000") + " seconds.";
                                        lbStatus.StringValue = sMessage;
                }

                // Marks the editor as holding mnemonic text.
                edit_stream = file_types.mrk;

            }else if (sfilename.EndsWith(".xml") || sfilename.EndsWith(".mrcx")){
                string temp_file = h.GenerateTempFile();
                string xml_file = h.GenerateTempFile();
                string temp_file2 = h.GenerateTempFile();
                int intError = 0;
                mengine60.mengine60 obj = h.CreateMARCEngine();
                DateTime startTime = new DateTime();
                DateTime endTime;
                TimeSpan span;
                // Works out which XML flavour the target should be from sfilename.
                g_enumXML = GetXMLTypes(sfilename);
                if (g_enumXML == helpers.XMLTYPES.marc21xml){
                    startTime = DateTime.Now;
                    WriteRichTextStream(rEdit, temp_file);
                    // Converts mnemonic to MARCXML; any nonzero intError is shown and the save
                    // stops.
                    obj.ReadMnemonic(ref temp_file, ref xml_file, out intError);

                    if (intError != 0){
                                sMessage = "Error Number: " + intError;
                                h.MessageBox(this, sMessage, "Processing Error");
                                return;
                    }

                    intError = 0;
                    string XSLTLocation = clsGlobal.MARCXMLPath;
                    // For MARC21 XML, the MARCXML goes straight into the target file.
                    obj.ReadMARCXML(ref xml_file, ref sfilename, true, out intError);

                    if (intError != 0){
                                sMessage = "Error Number: " + intError;
                                h.MessageBox(this, sMessage, "Processing Error");
                                return;
                    }

            
                }else if (g_enumXML == helpers.XMLTYPES.mods3){
                        startTime = DateTime.Now;
                        WriteRichTextStream(rEdit, temp_file);
                        obj.ReadMnemonic(ref temp_file, ref xml_file, out intError);

                        if (intError != 0){
                                sMessage = "Error Number: " + intError;
                                h.MessageBox(this, sMessage, "Processing Error");
                        
                                return;
                        }

                        intError = 0;
                        string XSLTLocation = clsGlobal.MARCXMLPath;
                        // For MODS, the MARCXML goes to a second temp file, which is then
                        // transformed with the stylesheet named under translations/mods/toxml in
                        // the XML settings.
                        obj.ReadMARCXML(ref xml_file, ref temp_file2, true, out intError);

                        if (intError != 0){
                                sMessage = "Error Number: " + intError;
                                h.MessageBox(this, sMessage, "Processing Error");
                                return;
                        }

                        string storage = "";
                        cxmlini.GetSettings(h.XMLPath(), "xslt", "translations/mods/toxml", "", ref storage);
                        obj.ReadXMLtoXML(ref temp_file2, ref sfilename, ref storage, out intError, null);

                        if (intError != 0){
                                sMessage = "Error Number: " + intError;
                                h.MessageBox(this, sMessage, "Processing Error");
                                return;
                        }
                }else if (g_enumXML == helpers.XMLTYPES.unknown){
                        startTime = DateTime.Now;
                        WriteRichTextStream(rEdit, sfilename);
                }

                        
                        if (File.Exists(temp_file)){
                            File.Delete(temp_file);
                        }
                        
                        if (File.Exists(xml_file)){
                            File.Delete(xml_file);

                        }
                        
                        if (File.Exists(temp_file2)){
                            File.Delete(temp_file2);
                        }
                        
                        endTime = DateTime.Now;
						span = endTime.Subtract(startTime);

                        if (showstatus == true){
                                sMessage = Path.GetFileName(sfilename) + " saved in " + span.TotalSeconds.ToString("0.000000") + " seconds.";
                                lbStatus.StringValue = sMessage;
                        }

            }else{

                        // Any other extension follows the same paged-or-direct logic as the .mrk
                        // branch; the only difference is that bSetPages can also keep the paging
                        // state.
                        DateTime dtTime1 = new DateTime(); 
						DateTime dtTime2 = new DateTime(); 
						TimeSpan ts = new TimeSpan();
		
                        dtTime1 = DateTime.Now;
                        if (File_Positions.Count > 0){
                                string source = sfilename;
                                if (gModFile != "" && File.Exists(gModFile) == true){	
									source = gModFile;
								}else{
									source = Loaded_File;
								}
                                if (txt_change == true || manual_change == true){
                                        CheckChanges();
                                } 
                
                                Consolidate_TempFiles(source, sfilename, Convert.ToInt32(lines_pp), AutoSave);
                                if (bSetPages == false && AutoSave == false){
                                        pback_maxpage = MaxPage;
                                        pback_currentpage = CurrentPage;
                                        pback_totalrecords = TotalRecords;
                                        MaxPage = 0;
                                        TotalRecords = 0;
                                        Page_Table.Clear();
                                }
                        }else{
                                        WriteRichTextStream(rEdit, sfilename);
                        }
                        dtTime2 = DateTime.Now;
                        ts = dtTime2.Subtract(dtTime1);

                        if (showstatus == true){
                                        sMessage = Path.GetFileName(sfilename) + " saved in " +  ts.TotalSeconds.ToString("0.000000") + " seconds.";
                                        lbStatus.StringValue = sMessage;
                        }

                        // Marks the editor as holding plain text rather than mnemonic.
                        edit_stream = file_types.txt;
            }
			
			if (setFileName == true){
					Loaded_File = sfilename;
			}
			
			// After a manual edit, a copy of the saved file becomes the new working file, and the
			// document is re-paged from it so File_Positions matches the saved content.
			if (manual_change == true && AutoSave == false){
				string tempfile = h.GenerateTempFile();
				File.Copy(sfilename, tempfile, true);
				h.UpdateModFile(this, tempfile);
				RePageDocument(tempfile);
				manual_change = false;
			}
			
			if (setFileName == true){
					txt_change = false;
			}
			
			if (AutoSave == false){
					txt_change = false;
			}
			
			// Forces a garbage collection after the save.
			GC.Collect();
		
		}
		
		public string GetTempFile(){
			helpers h = new helpers();
			return h.GenerateTempFile();
		}
		
		/// <summary>
		/// Deletes sfilename if it exists; any failure of the delete surfaces as a new IOException
		/// with no inner exception.
		/// </summary>
		public void DeleteFile(string sfilename){
		
			if (File.Exists(sfilename)){
				try {
					File.Delete(sfilename);
				}catch {
					throw new IOException();
				}	
			}
		
		}
		
		/// <summary>
		/// Opens sfilename for reading. "utf8" (case-insensitive) gives UTF-8 without a BOM and
		/// "ansi" gives code page 1252. A numeric string is passed to Encoding.GetEncoding as an
		/// encoding name, and if that throws, null is returned; any other value also returns null.
		/// </summary>
		public StreamReader ReadFile(string sfilename, string encoding = "utf8"){
			 helpers h = new helpers();
			 FileStream fs = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
            switch (encoding.ToLower()){
              case "utf8":
                    UTF8Encoding utf8 = new UTF8Encoding(false);
                    return new StreamReader(fs, utf8);
              case "ansi":
                    return new StreamReader(fs, System.Text.Encoding.GetEncoding(1252));
              default:
				if (h.IsNumeric(encoding)){
					try {
					return new StreamReader(fs, System.Text.Encoding.GetEncoding(encoding));
					}catch{
					return null;
					}
				}
				return null; 
			}
		}
		
		/// <summary>
		/// Creates or truncates sfilename for writing, and picks the encoding by the same rules as
		/// ReadFile, including the null results for an unusable encoding.
		/// </summary>
		public StreamWriter WriteFile(string sfilename, string encoding = "utf8"){
			helpers h = new helpers();
			FileStream fs = new FileStream(sfilename, FileMode.Create, FileAccess.Write);
            switch (encoding.ToLower()){
              case "utf8":
                    UTF8Encoding utf8 = new UTF8Encoding(false);
                    return new StreamWriter(fs, utf8);
              case "ansi":
                    return new StreamWriter(fs, System.Text.Encoding.GetEncoding(1252));
              default:
                  	if (h.IsNumeric(encoding)){
					try{
					return new StreamWriter(fs, System.Text.Encoding.GetEncoding(encoding));
					}catch{
					return null;
					}
				}
				return null ; 
		}
		}
		
		/// <summary>
		/// Thin wrappers around the stream calls, so callers of IHost can work line by line through
		/// the streams returned above.
		/// </summary>
		public string ReadLine(StreamReader reader){
			return reader.ReadLine();
		}
		
		public void WriteLine(StreamWriter writer, string s){
			writer.WriteLine(s);
		}
		
		public void CloseFile(StreamReader reader){
			reader.Close();
		}

		public void CloseFile(StreamWriter writer){
			writer.Close();
		}
			
		/// <summary>
		/// Reloads sfilename with all paging state cleared, so page positions and record counts are
		/// recomputed from that file.
		/// </summary>
		internal void RePageDocument(string sfilename){
			helpers h = new helpers();
				
				// A manual edit is carried into txt_change so it survives the reload.
				if (manual_change == true){
						txt_change = true;
				}
				
				// txt_change is held here, cleared around the LoadFile call, and restored
				// afterwards. loadSilent is set for the duration of the load.
				bool storage_change = txt_change;				
				loadSilent = true;
				
				Page_Table.Clear();
				MaxPage = 0;
				TotalRecords = 0;
				CurrentPage = 0;
				pback_totalrecords = 0;
				pback_maxpage = 0;
				pback_currentpage = 0;
                
                txt_change = false;
				LoadFile(sfilename, false, false, false);
				
				txt_change = storage_change;
				manual_change = false;
				loadSilent = false;
		}

		/// <summary>
		/// Writes a full file to sfilename by walking File_Positions in page order. Page index i
		/// takes its bytes from the temp file in Page_Table under key i.ToString() when one exists,
		/// and otherwise from the byte range [start_position, end_position) of ssource. Each chunk
		/// goes through WrapNormalization with pEncoding. For example, with three pages and only
		/// page 1 edited, the output is source page 0, then page 1's temp file, then source page 2.
		/// </summary>
		private void Consolidate_TempFiles_Legacy(string ssource, string sfilename, int recs_per_page){

			helpers h = new helpers();
			if (Page_Table.Count > 0){
				// Output is built in a temp file and only moved onto sfilename once finished,
				// because ssource can be the same path as sfilename.
				string sTempFile = h.GenerateTempFile();

				FileStream fs_source = new FileStream(ssource, FileMode.Open, FileAccess.Read);
				FileStream fs_output = new FileStream(sTempFile, FileMode.Create, FileAccess.ReadWrite);
				byte[] temp;
                long counter = 0;
				int bytes = 0;

				foreach (Page_Positions pp in File_Positions){
					if (Page_Table[counter.ToString()] != null){
						FileStream fs_temp = new FileStream(Page_Table[counter.ToString()].ToString(), FileMode.Open, FileAccess.Read);
						temp = new byte[fs_temp.Length];
						bytes = fs_temp.Read(temp, 0, (Int32)fs_temp.Length);
						fs_temp.Close();
						byte[] wrapped = StringExtensions.WrapNormalization(temp, pEncoding, bytes);
						fs_output.Write(wrapped, 0, wrapped.Length);
						fs_output.Flush();
					}else{
						fs_source.Seek(pp.start_position, SeekOrigin.Begin);
						temp = new byte[pp.end_position - pp.start_position];
						bytes = fs_source.Read(temp, 0, temp.Length);
						byte[] wrapped = StringExtensions.WrapNormalization(temp, pEncoding, bytes);
						fs_output.Write(wrapped, 0, wrapped.Length);
						fs_output.Flush();
        			}
					counter++;
				}

                fs_output.Close();
 				fs_source.Close();
				
				if (File.Exists(sfilename)){
					File.Delete(sfilename);
					File.Move(sTempFile, sfilename);				
				}else{
					File.Move(sTempFile, sfilename);				
				}
			}else{
				if (ssource != sfilename)
					StringExtensions.NormalizeFile(ssource, sfilename, pEncoding);
			}

		}
		
		/// <summary>
		/// When isFileName is true, counts mnemonic records in the file source and fills
		/// File_Positions with one byte range per page of lpages records. Otherwise source is text,
		/// and the result is the number of newline characters plus one. A null source returns 0.
		/// </summary>
		private long RecordCount_Legacy(string source, bool isFileName, long lpages, Encoding read_encoding){
			helpers h = new helpers();

			if (source != null){
				string possible_delimiter = "";
				string sNext;
				byte[] bytes = new byte[2];
				string previous = "";
				long charpos = 0;
				long counter = 0;
				File_Positions.Clear();
				Page_Table.Clear();
			    string line = source;
				
				long RecCount = 0;
				if (isFileName == true){
					string output = "";
					cxmlini.GetSettings(h.XMLPath(), "settings", "marceditor_enhanced_loading", "1", ref output);
					// offset is the newline width found in the file, and possible_delimiter is the
					// newline text itself. Both are used to turn line lengths back into byte
					// offsets.
					int offset = DetermineNewLine(source, out possible_delimiter);
					int recordKeys = 0;
					FileStream temp = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
					StreamReader reader = new StreamReader(source, Encoding.GetEncoding(1252));
					        
							BinaryReader br = new BinaryReader(temp);
			                Page_Positions pp = new Page_Positions(-1, -1);
					// Files up to 19200*1024 bytes (19,660,800) are read whole when the
					// marceditor_enhanced_loading setting is "1"; larger files, or the setting
					// off, use the streaming loop below.
					if (temp.Length <= 19200*1024 && output == "1"){
						string[] lines = File.ReadAllLines(source, Encoding.GetEncoding(1252));
						int l = 0;
							for (int i = 0; i < lines.Length; i++){
							l++;
							line = lines[i];
							charpos = counter;
							// counter becomes the byte offset just past this line's text, and
							// charpos keeps where the line began.
							counter += Encoding.GetEncoding(1252).GetByteCount(line);
							// Peeks at the two bytes after the line to learn how long its newline
							// actually was. With a CRLF file, a 10-byte line puts counter at 10;
							// bytes 10 and 11 are "\r\n", so counter moves to 12, the start of the
							// next line. A lone newline in a CRLF file adds only 1.
							br.BaseStream.Seek(counter, System.IO.SeekOrigin.Begin);
	                        bytes = br.ReadBytes(2);
							sNext = Encoding.GetEncoding(1252).GetString(bytes);
							
							if (offset == 2){
									if (sNext != possible_delimiter && possible_delimiter.Length == 2){
											counter += (offset-1);
									}else{
										counter += offset;
									}
								}else{
									if (sNext == "\r\n"){
											counter += (offset+1);
									}else{
										counter += offset;
									}
								}
								
								
								// A blank line inside an open page closes it only when RecCount is
								// a multiple of lpages. With lpages 100, records 1 to 100 form
								// page 0 and its range ends after the blank line that follows
								// record 100.
								if (line.Trim().Length == 0 && pp.start_position > -1){
										//reached the end of a record
										if (RecCount % lpages == 0){
													pp.end_position = counter;
													File_Positions.Add(pp);
													pp = new Page_Positions(-1, -1);
										}else{
											//There are a few times when a file will end with more than one trailing line
													if (l == lines.Length && pp.start_position > -1){
															pp.end_position = counter;
															File_Positions.Add(pp);
															pp = new Page_Positions(-1, -1);
													}
												
                        					}
                                }else if (line.Trim().Length > 0 && l == lines.Length && pp.start_position > -1){
                                            pp.end_position = counter;
                                            File_Positions.Add(pp);
                                            pp = new Page_Positions(-1, -1);
                                } else{
									if (line.Trim().Length == 0 && pp.start_position == -1){
											//do nothing
									}else{
										//Find a new record key
											String tmpLine = line.Length >= 4 ? line.Substring(0, 4) : line;
										// A record starts at an =LDR or =000 line whose preceding
										// line is blank; previous starts out empty, so a key on
										// the first line counts too. Only the first key of a page
										// sets start_position.
										if (tmpLine == "=LDR" || tmpLine ==  "=000"){
												if (previous.Trim().Length == 0){
														recordKeys++;
														if (pp.start_position == -1){
																pp.start_position = charpos;
														} 
														RecCount++;
	                                }	
										}
									}
							}
								previous = line;
                        }
					}else{
						// Streaming path: positions come from GetCharpos on the reader, and Peek()
						// == -1 stands in for the last-line test of the in-memory loop.
						while (reader.Peek() > -1){
						        charpos = GetCharpos(reader);
						        line = reader.ReadLine();
						        counter = GetCharpos(reader);
						        if (line.Trim().Length == 0 && pp.start_position > -1){
						            //reached the end of a record
						            if (RecCount % lpages == 0){
						                pp.end_position = counter;
						                File_Positions.Add(pp);
						                pp = new Page_Positions(-1, -1);
						            }else{
						                //There are a few times when a file will end with more than one trailing line
						                if (reader.Peek() == -1 && pp.start_position > -1){
						                    pp.end_position = counter;
						                    File_Positions.Add(pp);
						                    pp = new Page_Positions(-1, -1);
						                }

						            }
						        }else if (line.Trim().Length > 0 && reader.Peek() == -1 && pp.start_position > -1){
						            pp.end_position = counter;
						            File_Positions.Add(pp);
						            pp = new Page_Positions(-1, -1);
						
						        }else{
						            if (line.Trim().Length == 0 && pp.start_position == -1){
						                //do nothing
						            }else{
						                //Find a new record key
										if (line.Length >= 4){
						                	if (line.Substring(0, 4) == "=LDR" || line.Substring(0, 4) == "=000"){
						                    	if (previous.Trim().Length == 0){
						                        	recordKeys++;
						                        	if (pp.start_position == -1){
						                            	pp.start_position = charpos;
						                        	} 
						                        	RecCount++;
						                    	}	
										}
									}
						        	}
								}
								previous = line;
						    }
						}
						
						//Clean Up
                        reader.Close();
                        br.Close();
                        temp.Close();

                        return RecCount;
                }else{
					// Text mode counts lines: "a\nb\nc" has two newline characters, so it returns
					// 3.
					return new System.Text.RegularExpressions.Regex("\n", System.Text.RegularExpressions.RegexOptions.Multiline).Matches(source).Count + 1;
                }
            }        
                return 0;
		
		}
		
		/// <summary>
		/// Loads sfilename into objRich, either the whole file, one page of a mnemonic file, or a
		/// preview block. It also sets IsPreview, File_Positions and the page counts to match.
		/// </summary>
		private void ReadRichTextStream_Legacy(NSTextView objRich, string sfilename){
			helpers h = new helpers();
                        pbHasRight2Left = false;
                        string lower = sfilename.ToLower();
			objRich.Value = "";
                        int encoding = 1252;
                        // Mnemonic, temp and XML files are read as UTF-8 unless pEncoding names
                        // another code page; .bmrk and .txt use 1252; every other extension uses
                        // UTF-8.
                        if (lower.EndsWith(".mrk") || lower.EndsWith(".mrk8") || lower.EndsWith(".tmp") || lower.EndsWith(".xml") || lower.EndsWith(".mrcx")){
						if (pEncoding == null || pEncoding.CodePage == CP_UTF8) {
							encoding = CP_UTF8;
						}else{							
							encoding = pEncoding.CodePage;
						}
                        }else if (lower.EndsWith(".bmrk")){
                                encoding = 1252;
                        }else if (lower.EndsWith(".txt")){
                                encoding = 1252;
                        }else{
                                encoding = CP_UTF8;
                        }
                
                        long size = 0;
						FileStream fs1 = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
						fs1.Seek(0, SeekOrigin.Begin);
						byte[] bom = new byte[1];
						fs1.Read(bom, 0, 1);
						fs1.Close();
						// A first byte of 0xEF is taken as the start of a UTF-8 byte order mark,
						// and FilterBom is run on the file before it is read.
						if (bom[0] == 0xEF){
						    h.FilterBom(sfilename);
						}

						FileStream fs = new FileStream(sfilename, FileMode.Open, FileAccess.Read, FileShare.Read); 
						size = fs.Length;
						fs.Close();
                
                string prev = "";
				cxmlini.GetSettings(h.XMLPath(), "settings", "usePreview", "no", ref prev);
				prev = prev.ToLower();
				// An existing preview flag forces preview mode; otherwise every setting value
				// except "no" turns preview on.
				if (IsPreview == true){
					prev = "yes";
				}
				switch (prev) {
					case "yes":
						IsPreview = true;
						break;

					case "no":
						IsPreview = false;
						break;

					default:
						IsPreview = true;
						break;
				   }	
				
				string s_buffer_size = "";
				cxmlini.GetSettings(h.XMLPath(), "settings", "usePreviewSize", clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref s_buffer_size);
                string lines_pp = clsGlobal.RECORDS_PER_PAGE;
                lbTotalPages.StringValue = lines_pp;

				// A non-numeric usePreviewSize falls back to the default preview buffer size.
				if (h.IsNumeric(s_buffer_size) == false){
					s_buffer_size = clsGlobal.PREVIEW_BUFFER_SIZE.ToString();
				}

                // The whole file is loaded when preview is off, LoadOverride is set, or the file
                // is no larger than the preview size in bytes; otherwise only a leading block is
                // shown.
                if (IsPreview == false || LoadOverride == true || size <= Convert.ToInt32(s_buffer_size)){
					IsPreview = false;
                    try{
                        int buffer_size = 1048576;
                        var enc = Encoding.GetEncoding(encoding);
			if (h.IsMnemonicFile(sfilename) == true){
				// The record count and page ranges are computed only on the first load; later
				// loads, such as page changes, reuse TotalRecords and File_Positions.
				if (MaxPage <= 0){
						TotalRecords = RecordCount_Legacy(sfilename, true, Convert.ToInt32(lines_pp), enc);
						SetMaxPage(Convert.ToInt32(lines_pp), TotalRecords);
				}else{
					SetMaxPage(Convert.ToInt32(lines_pp), TotalRecords);
				}
				
				StringBuilder sb = new StringBuilder();
					StreamReader sr = new StreamReader(sfilename, enc);
					 // A single page means the whole file is shown and File_Positions is emptied,
					 // which SaveFile later reads as "not paged".
					 if (MaxPage <= 1){
						//No sense in stressing the system, just read the whole file.
                        if (sr.CurrentEncoding == Encoding.UTF8) {
                            objRich.Value = Right2Left(sr.ReadToEnd());
                        }else{
						    objRich.Value = sr.ReadToEnd();
                        }
					    File_Positions = new ArrayList();
					}else{
						old_start_position = sr.BaseStream.Position;
						int lpages = Convert.ToInt32(lines_pp);
						long nextpage = 0;
						if (CurrentPage > 0){
							nextpage = CurrentPage;
						}
						Page_Positions ppnext = new Page_Positions();
						// CurrentPage indexes File_Positions directly; its byte range is read and
						// decoded with the reader's encoding. Right2Left is applied only when that
						// encoding is Encoding.UTF8.
						ppnext = (Page_Positions)File_Positions[Convert.ToInt32(CurrentPage)];
						sr.BaseStream.Seek(ppnext.start_position, SeekOrigin.Begin);
						sr.BaseStream.Position = ppnext.start_position;
						byte[] buffer = new byte[ppnext.end_position - ppnext.start_position];
						sr.BaseStream.Read(buffer, 0, buffer.Length);
                        string message = sr.CurrentEncoding.GetString(buffer);
                        if (sr.CurrentEncoding == Encoding.UTF8){ 
                            message = Right2Left(message);                        
						    objRich.Value = message;
						}else{
						    objRich.Value = message;
						}
					}
			}else{
			
				int more = 0;
				File_Positions = new ArrayList();
				// Non-mnemonic files are appended to the editor in 1,048,576-byte blocks, each
				// decoded separately.
				while (fs.Position != fs.Length){
					byte[] buffer = new byte[buffer_size];
					string value = "";

					if (fs.Read(buffer, 0, buffer_size) > 0){
						value = enc.GetString(buffer);
						objRich.Value += value;
						if (more >= 4){
							more = 0;
						}else{
							more++;
						}
					}
				}
			}
                    }catch(Exception){
						StreamReader sr = new StreamReader(sfilename, pEncoding);
						objRich.Value = sr.ReadToEnd();
						sr.Close();
                    }
                    try{fs.Close();}catch{}
					
                }else{
                // Preview mode: paging is dropped, and only the first s_buffer_size - 1 characters
                // are placed in the editor.
                if (File_Positions.Count > 0){ File_Positions.Clear();}
                                        StringBuilder sb = new StringBuilder();
                                        char[] block = new char[Convert.ToInt32(s_buffer_size)];
                                        StreamReader sr = new StreamReader(sfilename, pEncoding);
                                        sr.ReadBlock(block, 0, block.Length - 1);
                                        objRich.Value = sb.Append(block).ToString();
                                        IsPreview = true;
										sr.Close();
										try{fs.Close();}catch{}
                }
		}
    }
}
