/*
 * Converts between MARC records and MARCXML and runs XSLT or XQuery transforms over files.
 * sXMLFile splits a raw ISO 2709 record into leader, directory and data, and builds each field's
 * XML through ProcessRawMARC, ConvertUTF8 and ReplaceEntities. ReadMARCXML goes the other way: it
 * streams a MARCXML file and writes each record as mnemonic text lines ("=TAG  ...") built by the
 * Process* helpers. TransformXSLT, TransformXSLTStream and XQueryTransform use
 * XslCompiledTransform or Saxon in-process, or start a Saxon executable when the runtime name
 * contains "core". Caught failures are reported through return codes and the sXSLTError or
 * sXQueryError text.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections;
using System.Net.Http;

namespace mengine60
{
	internal class marcxml
	{
	#region Methods Porting to .NET Core
	
		/// <summary>
		/// Normalization form handed to the MARC-8 converter in ConvertUTF8; it defaults to FormD.
		/// </summary>
		public System.Text.NormalizationForm UTFNormalization
		{
			get { return pUTFNormalization; }
			set { pUTFNormalization = value; }
		}

		/// <summary>
		/// ReadMARCXML sets this once a record's datafields exceed its 70000-character budget and
		/// later fields are dropped; nothing in this class clears it, so it stays true for the
		/// instance.
		/// </summary>
		internal bool TruncatedXMLRecord
		{
			get { return pTruncatedXMLRecord; }
			set { pTruncatedXMLRecord = value; }
		}

		/// <summary>
		/// ReadMARCXML sets this when a record had no usable leader and GENERIC_LEADER was written
		/// instead; like TruncatedXMLRecord it is never cleared here.
		/// </summary>
		internal bool GenericLeaderGenerated
		{
			get { return pGenericLeaderGenerated; }
			set { pGenericLeaderGenerated = value; }
		}
		/// <summary>
		/// ConvertUTF8 sets this to true each time it runs a MARC-8 conversion; it is not reset in
		/// this class.
		/// </summary>
		public bool bool_AlreadyUTF8;
		private bool pTruncatedXMLRecord;
		private bool pGenericLeaderGenerated;
		/// <summary>
		/// Mnemonic leader line written by ReadMARCXML for records whose leader element is missing
		/// or blank.
		/// </summary>
		private const string GENERIC_LEADER = "=LDR  00000nam a2200000Ia 4500";
		private System.Text.NormalizationForm pUTFNormalization = System.Text.NormalizationForm.FormD;
		/// <summary>
		/// Returns true on success and false on a caught failure. In-process, Saxon compiles and
		/// runs the query and serializes the result to sDest. Under .NET Core, Query.exe is started
		/// and true is returned once the process exits, whatever its exit code.
		/// </summary>
		public bool XQueryTransform(string sSource, string sDest, string sXQuery, string sbaseUri, string sOutput, Hashtable hashvars)
		{
			// A lowercase substring test on the runtime description: any runtime whose name lacks
			// "net core" takes the in-process Saxon path.
			if (RuntimeInformation.FrameworkDescription.ToLower().IndexOf("net core") == -1)
			{
				try
				{
					// A null or blank output method falls back to "xml" serialization.
					if ((sOutput == null) || (sOutput.Trim().Length == 0))
					{
						sOutput = "xml";
					}
					Saxon.Api.Processor sax = new Saxon.Api.Processor(false);

					Saxon.Api.XQueryCompiler qc = sax.NewXQueryCompiler();
					// sbaseUri must be absolute; otherwise the Uri constructor throws and the
					// catch returns false with the message in sXQueryError.
					Uri ru = new Uri(sbaseUri, UriKind.Absolute);
					qc.BaseUri = ru.AbsoluteUri;

					Saxon.Api.XQueryExecutable qe = null;

					// A query path beginning with "http" is downloaded, and ReadURI is waited on
					// with .Result, which blocks this thread. Any other path is read as a local
					// file.
					if (sXQuery.StartsWith("http"))
					{
						string xquery = ReadURI(sXQuery).Result;
						qe = qc.Compile(xquery);
					}
					else
					{
						StreamReader sr = new StreamReader(sXQuery, false);
						qe = qc.Compile(sr.ReadToEnd());
						sr.Close();
					}

					Saxon.Api.XQueryEvaluator qev = qe.Load();

					// Each key becomes an external variable name, and its value is passed as a
					// string atomic value. The foreach casts every key to string, so a non-string
					// key throws and lands in the catch.
					if ((hashvars != null) && (hashvars.Count > 0))
					{
						Saxon.Api.QName[] vars = new Saxon.Api.QName[hashvars.Count];
						int i = 0;
						foreach (string concept in hashvars.Keys)
						{
							vars[i] = new Saxon.Api.QName(concept);
							qev.SetExternalVariable(vars[i], new Saxon.Api.XdmAtomicValue(hashvars[concept].ToString()).Simplify);
							i++;
						}
					}
					Saxon.Api.Serializer serializer = sax.NewSerializer();
					serializer.SetOutputProperty(Saxon.Api.Serializer.METHOD, sOutput);
					serializer.SetOutputProperty(Saxon.Api.Serializer.INDENT, "yes");
					// The destination file is created or truncated here; serializer.Close after
					// Run flushes it.
					serializer.SetOutputStream(new FileStream(sDest, FileMode.Create, FileAccess.Write));

					qev.Run(serializer);
					serializer.Close();
					return true;
				}
				catch (Exception xe)
				{
					sXQueryError = xe.ToString();
					return false;
				}
			}
			else 
			{
				try
				{
					// Builds space-separated name="value" pairs with embedded quotes
					// backslash-escaped; for example, key t with value a"b gives t="a\"b" followed
					// by a space.
					string argvars = "";
					if ((hashvars != null) && (hashvars.Count > 0))
					{
						foreach (string concept in hashvars.Keys)
						{
							argvars += concept + "=\"" + hashvars[concept].ToString().Replace("\"", "\\\"") + "\" ";
						}
					}

					// Query.exe is looked for in a saxon subfolder beside this assembly; the
					// separator check keeps the path from getting a doubled separator.
					string string_xformpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
					if (!string_xformpath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
					{
						string_xformpath += System.IO.Path.DirectorySeparatorChar + "saxon" + System.IO.Path.DirectorySeparatorChar + "Query.exe";
					}
					else
					{
						string_xformpath += "saxon" + System.IO.Path.DirectorySeparatorChar + "Query.exe";
					}
					// The placeholders are not in parameter order: {1} is the source, {0} the
					// query, {3} the output and {2} the variable pairs.
					string argstring = string.Format(
						"-s:\"{1}\" -q:\"{0}\" -o:\"{3}\" {2}",
						sXQuery,
						sSource,
						argvars,
						sDest
						);

					System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
					psi.FileName = string_xformpath;
					psi.Arguments = argstring; 
					// Nothing is redirected, so the tool's messages are not captured; only an
					// exception from Process.Start returns false.
					psi.UseShellExecute = true;
					psi.CreateNoWindow = true;
					try
					{	
						System.Diagnostics.Process.Start(psi).WaitForExit();
						return true;
					}
					catch
					{
						return false;
					}
				}
				catch 
				{
					return false;
				}
			}
		}

		/// <summary>
		/// These ServicePointManager settings apply to the whole process, not just to this class's
		/// requests.
		/// </summary>
		private void SetUp()
		{
			System.Net.ServicePointManager.Expect100Continue = true;
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
		}

		/// <summary>
		/// Fetches the text at sURL, following redirects and skipping certificate revocation
		/// checks, with the given user agent. A new HttpClient is made on each call, and exceptions
		/// from GetStringAsync reach the awaiting caller.
		/// </summary>
		internal async System.Threading.Tasks.Task<string> ReadURI(string sURL, string str_useragent = "MarcEdit 7.2")
		{
			SetUp();

			HttpClientHandler handler = new HttpClientHandler()
			{ 
				AllowAutoRedirect = true,
				CheckCertificateRevocationList = false
			};

			HttpClient client = new HttpClient(handler);
			client.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);

			return await client.GetStringAsync(sURL).ConfigureAwait(false);
		}

		/// <summary>
		/// Always returns 0. On success ret_string receives one complete record element; on empty
		/// input or any exception ret_string keeps whatever it held before.
		/// </summary>
		public int sXMLFile(string str_MARC, ref string ret_string, System.Text.Encoding custom_encoding = null)
		{
			int lDataLen = 0;
			int lDataStart = 0;
			int len = 0;
			int i = 0;

			string sTag = "".PadRight(3);

			string sLeader = "".PadRight(24);

			string sData = "";
			string sTemp = "";
			string tmpInd = "";

			int int_limit = 2;

			System.Text.StringBuilder lpStrTemp1 = new System.Text.StringBuilder(3500);
			System.Text.StringBuilder lpStrOutput = new System.Text.StringBuilder(100000);

			try
			{
				if (str_MARC.Length == 0)
				{
					return 0;
				}

				// The first 24 characters are the leader, and leader position 9 is forced to 'a'.
				// Removing them leaves the directory followed by the field data.
				lpStrTemp1.Append(str_MARC);
				sLeader = lpStrTemp1.ToString().Substring(0, 24);
				sLeader = sLeader.Substring(0, 9) + "a" + sLeader.Substring(10);
				lpStrTemp1.Remove(0, 24);

				// Leader position 10 holds the indicator count, which becomes int_limit; a
				// non-digit there falls back to 2.
				if (!IsNumeric(sLeader.Substring(10, 1)))
				{
					int_limit = 2;
				}
				else
				{
					int_limit = Convert.ToInt32(sLeader.Substring(10, 1));
				}

				// The first field terminator (0x1E) ends the directory. sTemp keeps everything
				// after it, because directory start offsets count from the first data character.
				// lpStrTemp1 is then cut down to the directory alone.
				lDataStart = lpStrTemp1.ToString().IndexOf('\x1e');
				sTemp = lpStrTemp1.ToString().Substring(lDataStart + 1);

				lpStrTemp1.Remove(lDataStart, lpStrTemp1.Length - lDataStart);

				i = 0;

				// Each directory entry has 12 characters: 3 for the tag, 4 for the length and 5
				// for the start. For example, "245" "0052" "00120" takes 51 characters of sTemp
				// from offset 120, because the length includes the field terminator, which is
				// dropped.
				sTag = lpStrTemp1.ToString(0, 3);
				i += 3;

				len = Convert.ToInt32(lpStrTemp1.ToString(i, 4));
				i += 4;
				lDataStart = Convert.ToInt32(lpStrTemp1.ToString(i, 5));
				i += 5;

				sData = sTemp.ToString().Substring(lDataStart, len - 1);

				// For numeric tags of 010 and above, blanks in the indicator positions become
				// backslashes, which ProcessRawMARC reads back as blank indicators. A non-numeric
				// tag gets the same treatment only if no subfield delimiter appears within its
				// indicator width.
				if (IsNumeric(sTag))
				{
					if (Convert.ToInt32(sTag) >= 10)
					{
						sData = sData.Substring(0, int_limit).Replace(" ", "\\") + sData.Substring(int_limit, sData.Length - int_limit);
					}

				}
				else
				{
					tmpInd = sData.Substring(0, int_limit);
					if (tmpInd.IndexOf('\x1F') < 0)
					{
						tmpInd = tmpInd.Replace(" ", "\\");
						sData = tmpInd + sData.Substring(int_limit, sData.Length - int_limit);
					}
				}

				// The first entry is handled before the loop so the record and leader elements can
				// open ahead of it. This call passes a null encoding to ProcessRawMARC and appends
				// a newline; the calls in the loop pass custom_encoding and append no newline.
				sData = ProcessRawMARC("=" + sTag + "  " + sData, int_limit, null);
				lpStrOutput.Append("<" + mengine60.gstem + "record><" + mengine60.gstem + "leader>" + ReplaceEntities(ConvertUTF8(sLeader, custom_encoding)) + "</" + mengine60.gstem + "leader>\n" + sData + "\n");

				// Reads the remaining 12-character directory entries until i reaches the end of
				// the directory text.
				while (i < lpStrTemp1.Length)
				{
					sTag = lpStrTemp1.ToString(i, 3);
					i += 3;

					len = Convert.ToInt32(lpStrTemp1.ToString(i, 4));
					i += 4;

					lDataStart = Convert.ToInt32(lpStrTemp1.ToString(i, 5));
					i += 5;

					sData = sTemp.ToString().Substring(lDataStart, len - 1);


					if (IsNumeric(sTag))
					{
						if (Convert.ToInt32(sTag) >= 10)
						{
							sData = sData.Substring(0, int_limit).Replace(" ", "\\") + sData.Substring(int_limit, sData.Length - int_limit);
						}

					}
					else
					{
						tmpInd = sData.Substring(0, int_limit);
						if (tmpInd.IndexOf('\x1F') < 0)
						{
							tmpInd = tmpInd.Replace(" ", "\\");
							sData = tmpInd + sData.Substring(int_limit, sData.Length - int_limit);
						}
					}

					sData = ProcessRawMARC("=" + sTag + "  " + sData, int_limit, custom_encoding);
					lpStrOutput.Append(sData);
				}

				// Any "{bsol}" placeholder in the built XML becomes a literal backslash.
				lpStrOutput.Replace("{bsol}", "\\");

				ret_string = lpStrOutput.ToString() + "</" + mengine60.gstem + "record>\n";
				return 0;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Input is a mnemonic line: "=", a 3-character tag, two spaces, then indicators and
		/// 0x1F-separated subfields, so the field content starts at index 6. Incrementing int_ind
		/// lets the loop over jj from 1 to int_ind-1 visit exactly the indicator count. A numeric
		/// tag below 10 gives a controlfield. A non-numeric tag is a controlfield only when index 6
		/// is a delimiter; otherwise it becomes a datafield. Setting int_flag to 9 or 20 steers the
		/// branch further down.
		/// </summary>
		public string ProcessRawMARC(string tmp_Data, int int_ind, System.Text.Encoding custom_encoding = null)
		{
			int_ind++;
			int int_flag = 0;
			int cnt = 0;
			System.Text.StringBuilder tmp_Holding = new System.Text.StringBuilder(tmp_Data.Length * 3);

			string str_FieldCode = "";
			string str_Ind = "";
			if (IsNumeric(tmp_Data.Substring(1, 3)))
			{
				int_flag = Convert.ToInt32(tmp_Data.Substring(1, 3));

				if (int_flag < 10)
				{
					tmp_Holding.Append("<" + mengine60.gstem + "controlfield tag=\"" + ReplaceEntities(tmp_Data.Substring(1, 3)) + "\">" + ReplaceEntities(ConvertUTF8(tmp_Data.Substring(6), custom_encoding)));
				}
				else
				{
					tmp_Holding.Append("<" + mengine60.gstem + "datafield tag=\"" + ReplaceEntities(tmp_Data.Substring(1, 3)) + "\"");
				}
			}
			else if (tmp_Data.Substring(6, 2).IndexOf('\x1F') == 0)
			{
				tmp_Holding.Append("<" + mengine60.gstem + "controlfield tag=\"" + ReplaceEntities(tmp_Data.Substring(1, 3)) + "\">" + ReplaceEntities(ConvertUTF8(tmp_Data.Substring(6), custom_encoding)));
				int_flag = 9;
			}
			else
			{
				tmp_Holding.Append("<" + mengine60.gstem + "datafield tag=\"" + ReplaceEntities(tmp_Data.Substring(1, 3)) + "\"");
				int_flag = 20;
			}

			string[] tmp_Split = tmp_Data.Split('\x1F');
			if (int_flag >= 10)
			{
				for (int jj = 1; jj < int_ind; jj++)
				{
					// Indicator jj is read at index 5+jj, so jj 1 reads index 6 and jj 2 reads
					// index 7; a backslash is written out as a blank indicator.
					str_Ind = tmp_Data.Substring(5 + jj, 1);
					if (str_Ind != "\\")
					{
						tmp_Holding.Append(" ind" + jj.ToString() + "=\"" + ReplaceEntities(str_Ind) + "\"");
					}
					else
					{
						tmp_Holding.Append(" ind" + jj.ToString() + "=\" \"");
					}
				}

				tmp_Holding.Append(">"); 

				// tmp_Split[0] holds the tag and indicators, so it is skipped. Empty pieces from
				// adjacent delimiters are skipped too. In every other piece the first character is
				// the subfield code and the rest is the value.
				for (cnt = 1; cnt < tmp_Split.Length; cnt++)
				{
					if (tmp_Split[cnt].Length > 0)
					{
						str_FieldCode = ReplaceEntities(tmp_Split[cnt].Substring(0, 1));
						tmp_Holding.Append("<" + mengine60.gstem + "subfield code=\"" + str_FieldCode + "\">" + ReplaceEntities(ConvertUTF8(tmp_Split[cnt].Substring(1), custom_encoding)) + "</" + mengine60.gstem + "subfield>");
					}
				}
				tmp_Holding.Append("</" + mengine60.gstem + "datafield>"); 
			}
			else
			{
				tmp_Holding.Append("</" + mengine60.gstem + "controlfield>");
			}

			return tmp_Holding.ToString();
		}
		private string ConvertUTF8(string s, System.Text.Encoding custom_encoding = null)
		{
			// Text the detector reports as UTF-8 is returned untouched. Otherwise 0x1A characters
			// are removed. A conversion then runs only if some character is ESC (27) or above 128;
			// pure ASCII comes back after the removal alone.
			if (RecognizeUTF8(s.ToString().ToCharArray(), null) == 1)
			{
				return s;
			}

			marc82utf8.MARCDictionary mdict = new marc82utf8.MARCDictionary();
			mdict.UTFNormalize = UTFNormalization;
			bool boolFlag = false;

			s = s.Replace("\x1A", "");

			for (int i = 0; i < s.Length; i++)
			{
				if (Convert.ToInt32(s[i]) == 27)
				{
					boolFlag = true;
					break;
				}

				if (Convert.ToInt32(s[i]) > 128)
				{
					boolFlag = true;
					break;
				}
			}

			if (boolFlag)
			{
				if (null == mdict)
                {
					mdict = new marc82utf8.MARCDictionary();
                }

				mdict.UTFNormalize = UTFNormalization;
				System.Text.UTF8Encoding enc1 = new System.Text.UTF8Encoding();
				// The MARC-8 text is converted to Unicode, encoded as UTF-8 bytes, and those bytes
				// are read as code page 1252, so each UTF-8 byte becomes one character. For
				// example, é becomes bytes C3 A9, which read back as "Ã©".
				s = mdict.MARC8UTF8(s);

				//Now convert the record to bytes.
				byte[] oBytes = new byte[s.Length];
				oBytes = enc1.GetBytes(s);

				s = System.Text.Encoding.GetEncoding(1252).GetString(oBytes);
				bool_AlreadyUTF8 = true;
			}
			return s;
		}
		/// <summary>
		/// The ampersand is escaped first so the entities added afterwards are not escaped again.
		/// Apostrophes are left alone, which suits the double-quoted attributes used here.
		/// </summary>
		public string ReplaceEntities(string s)
		{
			System.Text.StringBuilder s2 = new System.Text.StringBuilder(s.Length);
			s2.Append(s);
			s2 = s2.Replace("&", "&amp;");
			s2 = s2.Replace(">", "&gt;");
			s2 = s2.Replace("<", "&lt;");
			s2 = s2.Replace("\"", "&quot;");

			// Every character from 0x00 to 0x1F becomes a space, including tab, newline and the
			// MARC delimiters, since XML 1.0 does not allow most of them.
			if (staticReg.IsMatch(s2.ToString()))
			{
				return staticReg.Replace(s2.ToString(), " ");
			}
			return s2.ToString();
		}
		/// <summary>
		/// Returns sDest on success, or "" with the exception text in sXSLTError.
		/// XsltSettings(true, true) enables document() and embedded script in the stylesheet.
		/// Output is UTF-8 without a byte-order mark.
		/// </summary>
		public string TransformXSLTStream(System.IO.TextReader rSource, string sDest, string sXSLT, bool bRemote)
		{
			// Load the xml input document
			System.Xml.XmlTextReader sr = new XmlTextReader(rSource);
			// With the input reader's resolver set to null, the source document cannot pull in
			// external entities or DTDs.
			sr.XmlResolver = null;
			XmlUrlResolver xmlUrlRes = new XmlUrlResolver();

			if (!bRemote)
			{
				XmlReaderSettings xmlreadtmp = new XmlReaderSettings();
				xmlreadtmp.DtdProcessing = DtdProcessing.Ignore;
				xmlreadtmp.ValidationType = ValidationType.None;

				XmlReader xmlIn = XmlReader.Create(sr, xmlreadtmp);
				sr.DtdProcessing = DtdProcessing.Ignore;
				sr.XmlResolver = null;
			}

			// The writer is created before the try block, so a failure to open sDest throws to the
			// caller instead of returning "".
			UTF8Encoding enc = new UTF8Encoding(false);
			StreamWriter sw = new StreamWriter(sDest, false, enc);

			try
			{
				System.Xml.Xsl.XslCompiledTransform xslt = new System.Xml.Xsl.XslCompiledTransform();
				System.Xml.Xsl.XsltSettings sett = new XsltSettings(true, true);

				xslt.Load(sXSLT, sett, xmlUrlRes);
				//Process the record
				xslt.Transform(sr, null, sw);

				sr.Close();
				sw.Close();

				return sDest;
			}
			catch (Exception xe)
			{
				sXSLTError = xe.ToString();
				sr.Close();
				sw.Close();
				sr.Close();
				return "";
			}
		}

		/// <summary>
		/// Returns the number of records written, or -1 with a position in sXSLTError. Elements are
		/// matched by local name only, so records with any namespace prefix are read. The writer is
		/// opened first, so sDest is truncated even when the source cannot be opened.
		/// </summary>
		public int ReadMARCXML(string sSource, string sDest)
		{
			UTF8Encoding enc = new UTF8Encoding(false);
			StreamWriter sw = new StreamWriter(sDest, false, enc);
			System.Xml.XmlTextReader sr;
			string sOutput = "";
			string tmp_Output = "";
			int lngCounter = 0;
			bool bool_limitsize = false;
			String str_Position008 = "";
			String str008Replacement = "{ME008P38}";
			String leader = "";

			try
			{
				sr = new XmlTextReader(sSource);
				sr.XmlResolver = null;
			}
			catch (Exception el)
			{
				sXSLTError = el.ToString();
				return -1;
			}

			try
			{
				while (sr.Read())
				{
					if (sr.NodeType == XmlNodeType.Element)
					{
						if (sr.LocalName == "record")
						{
							// Reads the record's children until the first end element at this
							// level. A datafield's own inner loop consumes its subfields and its
							// end tag, so the outer loop stops at the record's end tag.
							while (sr.Read() && sr.NodeType != XmlNodeType.EndElement)
							{
								switch (sr.LocalName)
								{
									case "leader":
										if (!sr.IsEmptyElement)
										{
											//Process Leader
											tmp_Output = ProcessLeader(sr);
											// Only the last non-empty leader element in a record
											// is kept.
											leader = tmp_Output;
										}
										break;
									case "controlfield":
										if (!sr.IsEmptyElement)
										{
											tmp_Output = ProcessControlNumber(sr);
											// Index 44 of "=008  "+data is 008 position 38 (44
											// minus 6). That character is saved and replaced by a
											// placeholder until the record ends, so it can be set
											// to "s" if the record gets truncated. The length test
											// makes sure index 45 exists.
											if (tmp_Output.StartsWith("=008") && tmp_Output.Length > 45)
											{
												str_Position008 = tmp_Output.Substring(44, 1);
												tmp_Output = tmp_Output.Substring(0, 44) + str008Replacement + tmp_Output.Substring(45);
											}
											sOutput += tmp_Output;
										}
										break;
									case "datafield":
										// After the size limit is reached, later datafields are
										// skipped whole; their subfield elements then fall through
										// to the default case and are ignored.
										if (!bool_limitsize && !sr.IsEmptyElement)
										{
											tmp_Output = ProcessDataField(sr);
											while (sr.Read() && sr.NodeType != XmlNodeType.EndElement)
											{
												if (sr.LocalName == "subfield")
												{
													tmp_Output += ProcessDataSubfield(sr);
												}
											}

											try
											{
												// A field longer than 8500 characters is cut into
												// lines. Each cut goes after the last ". " before
												// index 8500 if that is at or beyond 6000, otherwise
												// at the last space plus two characters. Each
												// continuation line repeats the first 8 characters
												// (tag and indicators) and the last "$code" of the
												// text so far. For example, a 9000-character 520 $a
												// field cut near 7000 gives a second line starting
												// "=520  \\$a".
												if (tmp_Output.Length > 8500)
												{
													string tmp_Split = "";
													Int32 j = tmp_Output.LastIndexOf(". ", 8500);
													if (j < 0 || j < 6000)
													{
														j = tmp_Output.LastIndexOf(" ", 8500);
														j += 2;
													}
													else
													{
														j += 2;
													}
													tmp_Split = tmp_Output.Substring(0, j);
													tmp_Output = tmp_Output.Substring(j);

													while (tmp_Output.Length > 0)
													{
														if (tmp_Output.Length > 8500)
														{
															j = tmp_Output.LastIndexOf(". ", 8500);
															if (j < 0 || j < 6000)
															{
																j = tmp_Output.LastIndexOf(" ", 8500);
																j += 2;
															}
															else
															{
																j += 2;
															}
															Int32 dollar = (tmp_Split.LastIndexOf("$"));
															tmp_Split += "\n" + tmp_Split.Substring(0, 8) + tmp_Split.Substring(dollar, 2) + tmp_Output.Substring(0, j).TrimStart(' ');
															tmp_Output = tmp_Output.Substring(j);
														}
														else
														{
															Int32 dollar = (tmp_Split.LastIndexOf("$"));
															tmp_Split += "\n" + tmp_Split.Substring(0, 8) + tmp_Split.Substring(dollar, 2) + tmp_Output.TrimStart(' ');
															tmp_Output = "";
														}
													}
													tmp_Output = tmp_Split;
												}
											}
											catch
											{
												//This is an experimental tool still, and this is how
												//errors must get trapped. Its messy and ugly, but gets
												//the job done. The error in this case is checking for the 
												//first split of data
											}

											// Each record gets a 70000-character budget. The first
											// datafield that would go over it is dropped, the
											// flags are set, and later datafields are skipped;
											// controlfields are still added.
											if (sOutput.Length + tmp_Output.Length < 70000)
											{
												sOutput = sOutput + tmp_Output + "\n";
											}
											else
											{
												bool_limitsize = true;
												TruncatedXMLRecord = true;
											}
										}
										break;
									default:
										break;
								}
							}
						}

						// This check runs after every element, not only records, but sOutput is
						// only filled inside a record. A record with a leader and no fields writes
						// nothing and is not counted.
						if (sOutput.Trim().Length > 0)
						{
							lngCounter++;
							if (bool_limitsize )
							{
								sOutput = sOutput.Replace(str008Replacement, "s");
							}
							else
							{
								sOutput = sOutput.Replace(str008Replacement, str_Position008);
							}

							if (leader.Trim().Length == 0)
							{
								leader = GENERIC_LEADER;
								GenericLeaderGenerated = true;
							}
							sOutput = leader + Environment.NewLine + sOutput;

							sw.WriteLine(sOutput);
							bool_limitsize = false;
							str_Position008 = "";
						}
						// Per-record state is cleared so the next record starts fresh.
						leader = "";
						sOutput = "";
					}
				}

			}
			catch (System.Xml.XmlException mxml)
			{
				// Only the position of an XML parse error is recorded, not its message.
				sXSLTError = "LineNumber: " + mxml.LineNumber.ToString() + "\n";
				sXSLTError = sXSLTError + "Line Position: " + mxml.LinePosition.ToString() + "\n\n";
				sw.Close();
				sr.Close();
				return -1;
			}
			catch (Exception)
			{
				sXSLTError = "LineNumber: " + sr.LineNumber.ToString() + "\n";
				sXSLTError = sXSLTError + "Line Position: " + sr.LinePosition.ToString() + "\n\n";
				sw.Close();
				sr.Close();
				return -1;
			}

			sw.Close();
			sr.Close();
			return lngCounter;
		}

		/// <summary>
		/// Returns "$", the code, then the text, after NormalizeForMARC has turned every "$" in the
		/// text into "{dollar}" so it cannot be taken for a subfield delimiter.
		/// </summary>
		private string ProcessDataSubfield(System.Xml.XmlTextReader rd)
		{
			string tmp = "";
			string dType = "";
			dType = rd.GetAttribute("code");
			tmp = rd.ReadString();
			tmp = NormalizeForMARC(tmp);
			return "$" + dType + tmp;
		}
		/// <summary>
		/// Returns "=TAG  " plus two indicators, with blank or empty indicators written as
		/// backslashes; for example, ind1 " " and ind2 "4" give "=245  \4".
		/// </summary>
		private string ProcessDataField(System.Xml.XmlTextReader rd)
		{
			string ind1 = "";
			string ind2 = "";
			string tagType = "";
			tagType = rd.GetAttribute("tag");
			ind1 = rd.GetAttribute("ind1");
			ind2 = rd.GetAttribute("ind2");
			if (ind1.Trim().Length == 0)
			{
				ind1 = "\\";
			}
			if (ind2.Trim().Length == 0)
			{
				ind2 = "\\";
			}

			ind1 = ind1.Replace(" ", "\\");
			ind2 = ind2.Replace(" ", "\\");
			return "=" + tagType + "  " + ind1 + ind2;
		}

		private string ProcessControlNumber(System.Xml.XmlTextReader rd)
		{
			string tagType = "";
			string tmp = "";
			string output = "";

			tagType = rd.GetAttribute("tag");
			tmp = rd.ReadString();

			// A blank controlfield gives an empty string, so it adds no line.
			if (tmp.Trim().Length != 0)
			{
				output = "=" + tagType + "  " + NormalizeForMARC(tmp) + "\n";
			}

			return output;
		}

		/// <summary>
		/// Line breaks, tabs and the Unicode line and paragraph separators become spaces, which
		/// keeps each field on one output line.
		/// </summary>
		private string NormalizeForMARC(string tmp)
		{
			tmp = tmp.Replace("$", "{dollar}").Replace("\n"," ").Replace("\r"," ").Replace("\t"," ").Replace('\u2028',' ').Replace('\u2029',' ');
			return tmp;
		}

		private string ProcessLeader(System.Xml.XmlTextReader rd)
		{
			string tmp = "";
			string output = "";
			tmp = rd.ReadString();
			if (tmp.Trim().Length != 0)
			{
				// Leader position 9 is forced to 'a', as sXMLFile does; the text must be at least
				// 10 characters long for these Substring calls.
				output = "=LDR  " + tmp.Substring(0, 9) + "a" + tmp.Substring(10) + "\n";
			}
			else
			{
				output = "";
			}

			return output;
		}
		internal int TransformXSLT(string sSource, string sDest, string sXSLT)
		{
			// Runs a local transform with the default destfile, pdate and sourcefile parameters.
			return TransformXSLT(sSource, sDest, sXSLT, false, null);
		}
		/// <summary>
		/// Returns 0 on success or -6 with details in sXSLTError. The source FileStream is opened
		/// before the try block, so a missing sSource throws to the caller. DTDs are parsed only
		/// when bRemote is true; otherwise they are ignored and no resolver is used for the input.
		/// </summary>
		internal int TransformXSLT(string sSource, string sDest, string sXSLT, bool bRemote, Hashtable custom_vars = null)
		{
			// Load the xml input document
			System.IO.FileStream mFile = new System.IO.FileStream(sSource, System.IO.FileMode.Open);
			System.Xml.XmlTextReader xIn = new XmlTextReader(mFile);
			xIn.XmlResolver = null;
			System.Xml.XmlReaderSettings xml_rSet = null;

			xml_rSet = new System.Xml.XmlReaderSettings();
			xml_rSet.ConformanceLevel = System.Xml.ConformanceLevel.Document;
			xml_rSet.CloseInput = true;
			xml_rSet.DtdProcessing = System.Xml.DtdProcessing.Parse;
			
			if (!bRemote)
			{
				xml_rSet.DtdProcessing = DtdProcessing.Ignore;
				xml_rSet.XmlResolver = null;
				xIn.XmlResolver = null;

			}

			System.Xml.XmlReader xmlInput = System.Xml.XmlReader.Create(xIn, xml_rSet);
			UTF8Encoding enc = new UTF8Encoding(false);
			StreamWriter sw = new StreamWriter(sDest, false, enc);

			try
			{
				switch (ty_Processor)
				{
					case mengine60.XSLT_ENGINE.MSXML:
					default:
						// TrustedXslt enables document() and script. For remote stylesheets the
						// stylesheet itself is also read through xml_rSet.
						System.Xml.Xsl.XslCompiledTransform xslt = new System.Xml.Xsl.XslCompiledTransform();
						if (bRemote)
						{
							XmlReader xslReader = XmlReader.Create(sXSLT, xml_rSet);
							xslt.Load(xslReader, System.Xml.Xsl.XsltSettings.TrustedXslt, new XmlUrlResolver());
						}
						else
						{
							xslt.Load(sXSLT, System.Xml.Xsl.XsltSettings.TrustedXslt, new XmlUrlResolver());
						}

						System.Xml.Xsl.XsltArgumentList xslArg = new System.Xml.Xsl.XsltArgumentList();
						// When custom_vars is supplied it replaces the three default parameters
						// entirely instead of adding to them.
						if (custom_vars == null)
						{
							xslArg.AddParam("destfile", "", sDest);
							xslArg.AddParam("pdate", "", staticDate);
							xslArg.AddParam("sourcefile", "", sSource);
						}
						else
						{
							foreach (string concept in custom_vars.Keys)
							{
								xslArg.AddParam(concept, "", custom_vars[concept].ToString());
							}
						}

						xslt.Transform(xmlInput, xslArg, sw);
						sw.Close();
						xmlInput.Close();
						xIn.Close();
						mFile.Close();
						break;
					case mengine60.XSLT_ENGINE.SAXON:
						string fd = RuntimeInformation.FrameworkDescription;
						string tfm = System.AppContext.TargetFrameworkName;
						if (fd == null)
						{
							fd = "";
						}
						if (tfm == null)
						{
							tfm = "";
						}
						// In-process Saxon is used only when neither the runtime description nor
						// the target framework name contains "core".
						if (fd.ToLower().IndexOf("core") == -1 && tfm.ToLower().IndexOf("core") == -1)
						{
							if (!bRemote)
							{
								xIn.XmlResolver = null;
							}

							Saxon.Api.Processor sax = new Saxon.Api.Processor(false);
							Saxon.Api.XsltCompiler comp = sax.NewXsltCompiler();
							Saxon.Api.XdmNode r = sax.NewDocumentBuilder().Build(xmlInput);
							Saxon.Api.XsltTransformer transform = null;

							// A stylesheet path that exists on disk is compiled through
							// CustomeResolver and SaxonUri; anything else is treated as a URI for
							// the compiler to fetch.
							if (System.IO.File.Exists(sXSLT))
							{
								comp.XmlResolver = new CustomeResolver();
								transform = comp.Compile(new SaxonUri(new Uri(sXSLT, UriKind.Absolute))).Load();
							}
							else
							{
								transform = sax.NewXsltCompiler().Compile(new Uri(sXSLT)).Load();
							}

							transform.InitialContextNode = r;
							Saxon.Api.Serializer rx = sax.NewSerializer();
							TextWriter tx = new StringWriter();
							rx.SetOutputWriter(tx);

							if (custom_vars == null)
							{
								transform.SetParameter(new Saxon.Api.QName("", "", "destfile"), new Saxon.Api.XdmAtomicValue(sDest));
								transform.SetParameter(new Saxon.Api.QName("", "", "pdate"), new Saxon.Api.XdmAtomicValue(staticDate));
								transform.SetParameter(new Saxon.Api.QName("", "", "sourcefile"), new Saxon.Api.XdmAtomicValue(sSource));
							}
							else
							{
								foreach (string concept in custom_vars.Keys)
								{
									transform.SetParameter(new Saxon.Api.QName("", "", concept), new Saxon.Api.XdmAtomicValue(custom_vars[concept].ToString()));
								}
							}

							transform.Run(rx);

							string output = tx.ToString();
							// Removes spaces between a newline and "=LDR ", so records in indented
							// output start at the beginning of a line; for example, "\n   =LDR "
							// becomes "\n=LDR ".
							System.Text.RegularExpressions.Regex m = new System.Text.RegularExpressions.Regex("\\n +=LDR ");
							output = m.Replace(output, "\n=LDR ");

							sw.Write(output);
							sw.Close();
							tx.Close();
							xmlInput.Close();
							xIn.Close();
							mFile.Close();
						}
						else
						{
							//Use older Transform.exe from .Net Framework with Core
							try
							{
								// All handles are closed first, because the StreamWriter holds
								// sDest open and the external tool writes to that same file.
								sw.Close();
								xmlInput.Close();
								mFile.Close();
								xIn.Close();

								// Uses pSetParentProcessPath when it names an existing file. When
								// it is blank, the assembly folder is used instead. When it is set
								// but missing, it is treated as a folder and saxon/Transform.exe
								// is appended to it.
								string string_xformpath = mengine60.pSetParentProcessPath;
								if (String.IsNullOrEmpty(string_xformpath) || !System.IO.File.Exists(string_xformpath))
								{
									if (String.IsNullOrEmpty(string_xformpath))
									{
										string_xformpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
									}
									if (!string_xformpath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
									{
										string_xformpath += System.IO.Path.DirectorySeparatorChar + "saxon" + System.IO.Path.DirectorySeparatorChar + "Transform.exe";
									}
									else
									{
										string_xformpath += "saxon" + System.IO.Path.DirectorySeparatorChar + "Transform.exe";
									}
								}


								string argstring = string.Format(
									"-s:\"{1}\" -xsl:\"{0}\" -o:\"{2}\"",
									sXSLT,
									sSource,
									sDest
									);

								System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
								psi.FileName = string_xformpath;
								psi.Arguments = argstring;
								psi.UseShellExecute = false;
								psi.CreateNoWindow = true;
								psi.RedirectStandardError = true;
								psi.RedirectStandardOutput = true;

								System.Diagnostics.Process p = new System.Diagnostics.Process();
								p.StartInfo = psi;

								try
								{
									p.Start();
									p.WaitForExit();
									string output = "";
									// Any text on standard output or standard error is treated as
									// failure and returned as -6 with that text in sXSLTError, so
									// warnings count as errors too.
									output = p.StandardOutput.ReadToEnd();
									output += p.StandardError.ReadToEnd().Trim();
									p.CloseMainWindow();
									p.Kill();
									p.Close();
									if (output.Trim().Length > 0)
									{
										sXSLTError = output;
										return -6;
									}

									return 0;
								}
								catch
								{
									if (p != null)
									{
										p.Kill();
										p.Close();
									}
									return -6;
								}
							}
							catch
							{
								return -6;
							}
						}

						break;
				}
			}
			catch (System.Xml.Xsl.XsltCompileException sCom)
			{
				// Compile errors record their position followed by the full exception text.
				sXSLTError = "LineNumber: " + sCom.LineNumber.ToString() + "\n";
				sXSLTError = sXSLTError + "Line Position: " + sCom.LinePosition.ToString() + "\n\n";
				sXSLTError = sXSLTError + sCom.ToString();
				sw.Close();
				xmlInput.Close();
				xIn.Close();
				mFile.Close();
				return -6;
			}
			catch (System.Xml.Xsl.XsltException xe)
			{
				sXSLTError = "LineNumber: " + xe.LineNumber.ToString() + "\n";
				sXSLTError = sXSLTError + "Line Position: " + xe.LinePosition.ToString() + "\n\n";
				sXSLTError = sXSLTError + xe.ToString();
				sw.Close();
				xmlInput.Close();
				xIn.Close();
				mFile.Close();
				return -6;
			}
			catch (Exception ex)
			{
				// This appends to sXSLTError rather than replacing it, so text from an earlier
				// call may come before it.
				sXSLTError = sXSLTError + ex.ToString();
				sw.Close();
				xmlInput.Close();
				xIn.Close();
				mFile.Close();
				return -6;
			}

			return 0;
		}
 
		private void LeaveDotsAndSlashesEscaped()
		{
			// Uses reflection on non-public UriParser members: it clears one flag bit on the http
			// and https parsers and then calls SetUpdatableFlags(0). Each step returns early or is
			// skipped when the member it needs does not exist on the running framework.
			MethodInfo method = typeof(UriParser).GetMethod("GetSyntax", BindingFlags.Static | BindingFlags.NonPublic);

			if (method == null)
				return;

			MethodInfo getSyntax = typeof(UriParser).GetMethod("GetSyntax", BindingFlags.Static | BindingFlags.NonPublic);
			FieldInfo flagsField = typeof(UriParser).GetField("m_Flags", BindingFlags.Instance | BindingFlags.NonPublic);
			if (getSyntax != null && flagsField != null)
			{
				foreach (string scheme in new[] { "http", "https" })
				{
					UriParser parser = (UriParser)getSyntax.Invoke(null, new object[] { scheme });
					if (parser != null)
					{
						int flagsValue = (int)flagsField.GetValue(parser);
						if ((flagsValue & 0x1000000) != 0)
							flagsField.SetValue(parser, flagsValue & ~0x1000000);
					}
				}
			}

			object uriParser = method.Invoke(null, new object[] { "http" }); // scheme doesn't matter
			MethodInfo setupUpdatableFlags = uriParser.GetType().GetMethod("SetUpdatableFlags", BindingFlags.Instance | BindingFlags.NonPublic);
			if (setupUpdatableFlags == null)
				return;
			setupUpdatableFlags.Invoke(uriParser, new object[] { 0 });
		}

		// The following 2 methods are required to detect UTF8
		public int RecognizeUTF8(char[] p, System.Text.Encoding encoding = null)
		{
			// Turns the characters back into bytes with code page 1252 by default, so a string
			// that holds UTF-8 bytes as 1252 characters, as ConvertUTF8 produces, is tested as raw
			// bytes.
			if (encoding == null)
			{
				encoding = System.Text.Encoding.GetEncoding(1252);
			}
			byte[] bytes = encoding.GetBytes(p, 0, p.Length);
			return this.RecognizeUTF8(bytes);
		}
		/// <summary>
		/// Returns 1 for UTF-8. The Ude detector is tried first; if it gives no UTF-8 answer, the
		/// bytes are scanned by hand. The scan returns 1 if it finds at least one valid multi-byte
		/// sequence, 3 for an invalid lead byte, 4 for a bad continuation byte, and 0 for pure
		/// ASCII. Callers in this class only test for 1.
		/// </summary>
		public int RecognizeUTF8(byte[] p)
		{
			int utf8 = 0;

			try
			{
				Ude.CharsetDetector cd = new Ude.CharsetDetector();
				System.IO.MemoryStream ms = new System.IO.MemoryStream(p);
				cd.Feed(ms);
				cd.DataEnd();
				if (cd.Charset != null)
				{
					if (cd.Charset.ToLower() == "utf-8")
					{
						utf8 = 1;
					}
				}
				else
				{
					utf8 = 0;
				}
			}
			catch
			{
				// We allow for a single error here, but if the error exists - we stop running
				// Ude because otherwise it just freezes and eats up CPU
			}

			if (utf8 == 0)
			{
				int i;
				int n = 0;

				try
				{
					for (i = 0; i < p.Length; i++)
					{
						if (p[i] <= 0x7F)    // 7 bit ascii
						{
							continue;
						}

						if ((p[i] & 0xE0) == 0xC0)
						{
							n = 2;
						}
						else if ((p[i] & 0xF0) == 0xE0) 
						{
							n = 3;
						}
						else if ((p[i] & 0xF8) == 0xF0) 
						{
							n = 4;
						}
						else if ((p[i] & 0xFC) == 0xF8) 
						{
							n = 5;
						}
						else if ((p[i] & 0xFE) == 0xFC) 
						{
							n = 6;
						}
						else 
						{
							return (3);
						}

						// Checks the n-1 continuation bytes of a sequence; for example, C3 A9
						// gives n 2, and A9 masked with C0 equals 80, so utf8 becomes 1. An index
						// past the end lands in the catch, and utf8 keeps its value.
						do 
						{
							++i; 
							if (i > p.Length) 
							{
								return (4);
							}
							if ((p[i] & 0xC0) != 0x80)
							{
								return (4);
							}
						} while (--n > 1); 

						utf8 = 1;
					}
				}
				catch
				{
					// utf8 keeps its current value
				}
			}
			return utf8;
		}
		
		// this function simply checks to see if the string is a number or not
		private bool IsNumeric(string s)
		{
			// An empty string is not numeric; every character must pass Char.IsNumber.
			if (s.Length == 0) return false;
			for (int i = 0; i < s.Length; i++)
			{
				if (!Char.IsNumber(s[i])) return false;
			}
			return true;
		}
		// This function is used to catch the latin char entities in order to translate them
		// into UTF8 as the translation process will be unable to decode them
		internal string CatchEntities(string str, int lFlag)
		{
			// Each "&#x...;" match is replaced by the character with that hex value; for example,
			// "&#x41;" becomes "A". A match that is not valid hex throws, is skipped and stays as
			// it was. Replace changes all equal matches at once, so repeated matches do nothing.
			// With lFlag 1 the result is the string's UTF-8 bytes read as code page 1252
			// characters.
			System.Text.RegularExpressions.MatchCollection mcMatch = staticReg2.Matches(str, 0);
			if (0 < mcMatch.Count)
			{
				foreach (System.Text.RegularExpressions.Match mCurrent in mcMatch)
				{
					try
					{
						str = str.Replace(mCurrent.Value, ((char)Convert.ToInt32(mCurrent.Groups["chars"].Value, 16)).ToString());
					}
					catch
					{
					}
				}
				if (lFlag == 1)
				{
					byte[] utfBytes = System.Text.Encoding.UTF8.GetBytes(str);
					System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(1252), utfBytes);
					return System.Text.Encoding.GetEncoding(1252).GetString(utfBytes);
				}
				else
				{
					return str;
				}
			}
			return str;
		}
		#endregion
		/// <summary>
		/// Chooses the engine in TransformXSLT; any value other than SAXON uses
		/// XslCompiledTransform.
		/// </summary>
		internal mengine60.XSLT_ENGINE ty_Processor = mengine60.XSLT_ENGINE.MSXML;
		internal string sXSLTError = "";
		/// <summary>
		/// Matches the control characters ReplaceEntities turns into spaces.
		/// </summary>
		internal System.Text.RegularExpressions.Regex staticReg = new System.Text.RegularExpressions.Regex(@"[\x00-\x1F]"
		            , System.Text.RegularExpressions.RegexOptions.Compiled);
		/// <summary>
		/// The chars group allows any letter, not just hex digits, so CatchEntities must survive
		/// conversion errors.
		/// </summary>
		internal System.Text.RegularExpressions.Regex staticReg2 = new System.Text.RegularExpressions.Regex("(?<start>\\&#x)(?<chars>[a-zA-Z0-9]*)(?<end>;)", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.Compiled);
		// Used for translating
		internal string staticDate = String.Concat(DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString());
		internal string sXQueryError = "";

		public marcxml()
		{
			// Register encoding provider for getting access to code pages in .Net Framework
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
			// Registering CodePagesEncodingProvider makes GetEncoding(1252) available on .NET
			// Core, where ConvertUTF8, RecognizeUTF8 and CatchEntities need it.
			ty_Processor = mengine60.XSLT_ENGINE.MSXML;
		}
		public marcxml(mengine60.XSLT_ENGINE ty)
		{
			// Register encoding provider for getting access to code pages in .Net Framework
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
			this.ty_Processor = ty;
		}
		internal string FixLocalUri(System.Uri u)
		{
			string[] tmp = u.AbsoluteUri.Split("/".ToCharArray());
			for (int i = 0; i < tmp.Length; i++)
			{
				if (System.Text.RegularExpressions.Regex.IsMatch(tmp[i], "%20[0-9]"))
				{
					tmp[i] = ".";
				}
			}
			return String.Join("/", tmp);
		}
	}
}
