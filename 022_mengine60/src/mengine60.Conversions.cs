using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mengine60
{
	/// <summary>
	/// The engine's XML, XSLT, JSON, file and character jobs (see mengine60.cs for the codes).
	/// </summary>
	public partial class mengine60
	{
		#region MARCXML and XSLT

		/// <summary>Binary MARC file to MARCXML; bNamespace writes the marc: prefix.</summary>
		public int ReadMARCXML(ref string sSource, ref string sDest, bool bNamespace, out int lError)
		{
			lError = 0;
			byte[] file;
			try { file = File.ReadAllBytes(sSource); }
			catch (Exception e) { Report(e.Message); lError = ERR_NOFILE; return -1; }
			gstem = bNamespace ? "marc:" : "";
			marcxml x = NewMarcXml();
			int count = 0;
			// marcxml hands back UTF-8 bytes carried as 1252 chars, so the writer is 1252.
			using (StreamWriter sw = new StreamWriter(sDest, false, cp1252))
			{
				sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
				sw.Write(bNamespace
					? "<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.loc.gov/MARC21/slim http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd\">\n"
					: "<collection xmlns=\"http://www.loc.gov/MARC21/slim\">\n");
				int n = 0;
				foreach (byte[] rec in SplitRecords(file))
				{
					n++;
					string leader;
					if (ParseRecord(rec, out leader) == null)
					{
						Report("Record " + n + " is not a valid MARC record.");
						lError = ERR_NOTMARC;
						if (!PanicDump) break;
						continue;
					}
					string sRecord = cp1252.GetString(rec).TrimStart('\r', '\n');
					string xml = "";
					x.sXMLFile(sRecord, ref xml, UserDefined_Encoding);
					sw.Write(xml);
					count++;
					RaiseStatus();
				}
				sw.Write("</" + gstem + "collection>\n");
			}
			return count;
		}

		private int Transform(marcxml x, string sSource, string sDest, string sXSLT, bool bRemote, Hashtable vars, out int lError)
		{
			lError = 0;
			if (x.TransformXSLT(sSource, sDest, sXSLT, bRemote, vars) != 0)
			{
				XSLTError = x.sXSLTError;
				Report(XSLTError);
				lError = ERR_XSLT;
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// MARCXML to binary MARC: through the given XSLT (MARCXML to mnemonic), or marcxml's own
		/// reader when none is given, then ReadMnemonic in the given mode.
		/// </summary>
		public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, ref string sXSLT, bool bRemote, out int lError, int mode = 1)
		{
			lError = 0;
			if (!File.Exists(sSource)) { lError = ERR_NOFILE; Report(sSource + " not found."); return -1; }
			string mrk = TempFile(".mrk");
			marcxml x = NewMarcXml();
			if (string.IsNullOrEmpty(sXSLT) || (!File.Exists(sXSLT) && !sXSLT.StartsWith("http")))
			{
				if (x.ReadMARCXML(sSource, mrk) < 0)
				{
					XSLTError = x.sXSLTError;
					lError = ERR_XSLT;
					return -1;
				}
			}
			else if (Transform(x, sSource, mrk, sXSLT, bRemote, null, out lError) < 0)
			{
				return -1;
			}
			return ReadMnemonic(ref mrk, ref sDest, out lError, mode == 2 || mode == 3 ? mode : 1);
		}

		public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, ref string sXSLT, out int lError, int mode = 1)
		{
			return ReadMARCXMLtoMARC(ref sSource, ref sDest, ref sXSLT, false, out lError, mode);
		}

		public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, out int lError, int mode = 1)
		{
			string xslt = "";
			return ReadMARCXMLtoMARC(ref sSource, ref sDest, ref xslt, false, out lError, mode);
		}

		/// <summary>MARCXML text to MARC, handed back as bytes carried by 1252 chars.</summary>
		public string ReadMARCXMLStreamtoMARC(string sXML, string sXSLT, bool bRemote, out int lError, int mode = 1)
		{
			string src = TempFile(".xml");
			string dest = TempFile(".mrc");
			File.WriteAllText(src, sXML, utf8);
			if (ReadMARCXMLtoMARC(ref src, ref dest, ref sXSLT, bRemote, out lError, mode) < 0) return "";
			return cp1252.GetString(File.ReadAllBytes(dest));
		}

		/// <summary>MARCXML text to mnemonic text (read mode as in ReadMarc).</summary>
		public string ReadMARCXMLStreamtoMnemonic(string sXML, string sXSLT, bool bRemote, out int lError, int mode = 1)
		{
			string mrc = ReadMARCXMLStreamtoMARC(sXML, sXSLT, bRemote, out lError, 1);
			int count;
			return MarcBreak(mrc, mode, out count);
		}

		/// <summary>Binary MARC through MARCXML and the given XSLT to any XML.</summary>
		public int ReadMARCtoXML(ref string sSource, ref string sDest, ref string sXSLT, bool bRemote, out int lError)
		{
			string xml = TempFile(".xml");
			int count = ReadMARCXML(ref sSource, ref xml, true, out lError);
			if (count < 0 || lError != 0) return count;
			if (Transform(NewMarcXml(), xml, sDest, sXSLT, bRemote, null, out lError) < 0) return -1;
			return count;
		}

		public int ReadMARCtoXML(ref string sSource, ref string sDest, ref string sXSLT, out int lError)
		{
			return ReadMARCtoXML(ref sSource, ref sDest, ref sXSLT, false, out lError);
		}

		/// <summary>Any XML through sXSLT to MARCXML, then through sMARCXSLT to binary MARC.</summary>
		public int ReadXMLtoMARC(ref string sSource, ref string sDest, ref string sXSLT, ref string sMARCXSLT, bool bRemote, out int lError, int mode = 1, Hashtable vars = null)
		{
			string xml = TempFile(".xml");
			if (Transform(NewMarcXml(), sSource, xml, sXSLT, bRemote, vars, out lError) < 0) return -1;
			return ReadMARCXMLtoMARC(ref xml, ref sDest, ref sMARCXSLT, bRemote, out lError, mode);
		}

		public int ReadXMLtoMARC(ref string sSource, ref string sDest, ref string sXSLT, ref string sMARCXSLT, out int lError, int mode = 1)
		{
			return ReadXMLtoMARC(ref sSource, ref sDest, ref sXSLT, ref sMARCXSLT, false, out lError, mode);
		}

		/// <summary>XML through an XSLT; 0 on success, -1 with XSLTError set.</summary>
		public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXSLT, bool bRemote, out int lError, Hashtable vars, Hashtable unused = null)
		{
			return Transform(NewMarcXml(), sSource, sDest, sXSLT, bRemote, vars, out lError);
		}

		public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXSLT, out int lError, Hashtable vars = null)
		{
			return ReadXMLtoXML(ref sSource, ref sDest, ref sXSLT, false, out lError, vars);
		}

		#endregion

		#region JSON (MARC-in-JSON)

		private string DataToUnicode(byte[] data, bool isUTF8)
		{
			if (isUTF8) return utf8.GetString(data);
			if (UserDefined_Encoding != null) return UserDefined_Encoding.GetString(data);
			marc82utf8.MARCDictionary dict = new marc82utf8.MARCDictionary();
			dict.UTFNormalize = UTFNormalization;
			return dict.MARC8UTF8(cp1252.GetString(data));
		}

		private JObject RecordToJson(string leader, List<Field> fields)
		{
			bool isUTF8 = leader[9] == 'a';
			JArray jfields = new JArray();
			foreach (Field f in fields)
			{
				string text = DataToUnicode(f.Data, isUTF8);
				if (IsControlTag(f.Tag) || text.Length < 2)
				{
					jfields.Add(new JObject(new JProperty(f.Tag, text)));
					continue;
				}
				JArray subfields = new JArray();
				string[] parts = text.Substring(2).Split('\x1F');
				for (int i = 1; i < parts.Length; i++)
				{
					if (parts[i].Length > 0) subfields.Add(new JObject(new JProperty(parts[i].Substring(0, 1), parts[i].Substring(1))));
				}
				jfields.Add(new JObject(new JProperty(f.Tag, new JObject(
					new JProperty("subfields", subfields), new JProperty("ind1", text.Substring(0, 1)), new JProperty("ind2", text.Substring(1, 1))))));
			}
			return new JObject(new JProperty("leader", SetLeaderCoding(leader, 'a')), new JProperty("fields", jfields));
		}

		/// <summary>Binary MARC to a JSON array of MARC-in-JSON records (UTF-8).</summary>
		public int ReadMARCtoJSON(ref string sSource, ref string sDest, out int lError)
		{
			lError = 0;
			byte[] file;
			try { file = File.ReadAllBytes(sSource); }
			catch (Exception e) { Report(e.Message); lError = ERR_NOFILE; return -1; }
			JArray records = new JArray();
			foreach (byte[] rec in SplitRecords(file))
			{
				string leader;
				List<Field> fields = ParseRecord(rec, out leader);
				if (fields == null)
				{
					lError = ERR_NOTMARC;
					if (!PanicDump) break;
					continue;
				}
				records.Add(RecordToJson(leader, fields));
				RaiseStatus();
			}
			File.WriteAllText(sDest, records.ToString(Newtonsoft.Json.Formatting.Indented), utf8);
			return records.Count;
		}

		/// <summary>MARC-in-JSON (one record or an array) to binary MARC in UTF-8.</summary>
		public int ReadJSONtoMARC(ref string sSource, ref string sDest, out int lError)
		{
			lError = 0;
			JToken root;
			try { root = JToken.Parse(File.ReadAllText(sSource, Encoding.UTF8)); }
			catch (Exception e) { Report(e.Message); lError = File.Exists(sSource) ? ERR_NOTMARC : ERR_NOFILE; return -1; }
			JArray records = root as JArray ?? new JArray(root);
			int count = 0;
			using (FileStream fs = new FileStream(sDest, FileMode.Create, FileAccess.Write))
			{
				foreach (JToken r in records)
				{
					List<Field> fields = new List<Field>();
					foreach (JObject jf in r["fields"])
					{
						foreach (JProperty p in jf.Properties())
						{
							if (p.Value.Type == JTokenType.String)
							{
								fields.Add(new Field(p.Name, utf8.GetBytes((string)p.Value)));
								continue;
							}
							StringBuilder sb = new StringBuilder();
							sb.Append(((string)p.Value["ind1"] ?? " ").PadRight(1).Substring(0, 1));
							sb.Append(((string)p.Value["ind2"] ?? " ").PadRight(1).Substring(0, 1));
							foreach (JObject sf in p.Value["subfields"])
							{
								foreach (JProperty sp in sf.Properties())
								{
									sb.Append('\x1F').Append(sp.Name).Append((string)sp.Value);
								}
							}
							fields.Add(new Field(p.Name, utf8.GetBytes(sb.ToString())));
						}
					}
					byte[] rec = BuildRecord(SetLeaderCoding(((string)r["leader"] ?? "00000nam a2200000 a 4500").PadRight(24), 'a'), fields);
					fs.Write(rec, 0, rec.Length);
					count++;
				}
			}
			return count;
		}

		/// <summary>Any XML to JSON; returns the number of record elements.</summary>
		public int ReadXMLtoJSON(ref string sSource, ref string sDest, out int lError)
		{
			lError = 0;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			try { doc.Load(sSource); }
			catch (Exception e) { XSLTError = e.Message; lError = File.Exists(sSource) ? ERR_XSLT : ERR_NOFILE; return -1; }
			File.WriteAllText(sDest, JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented), utf8);
			return doc.SelectNodes("//*[local-name()='record']").Count;
		}

		#endregion

		#region Files

		/// <summary>Splits a MARC file into files of perFile records in the folder sDest; returns the last file's index.</summary>
		public int Split_MARCFile(ref string sSource, ref string sDest, int perFile, int files2Save = -1, string prefix = "", int missing = 0)
		{
			byte[] file;
			try { file = File.ReadAllBytes(sSource); }
			catch (Exception e) { Report(e.Message); return -1; }
			if (perFile < 1) perFile = 1;
			Directory.CreateDirectory(sDest);
			List<byte[]> records = SplitRecords(file);
			int index = -1;
			for (int i = 0; i < records.Count; i += perFile)
			{
				if (files2Save > 0 && index + 1 >= files2Save) break;
				index++;
				string name = Path.Combine(sDest, (string.IsNullOrEmpty(prefix) ? "msplit" : prefix) + index.ToString("00000000") + ".mrc");
				using (FileStream fs = new FileStream(name, FileMode.Create, FileAccess.Write))
				{
					for (int j = i; j < Math.Min(i + perFile, records.Count); j++)
					{
						fs.Write(records[j], 0, records[j].Length);
						fs.WriteByte(0x1D);
					}
				}
			}
			return index;
		}

		/// <summary>Joins the files of a '|'-separated list into sDest.</summary>
		public void Join_MARCFile(ref string sSource, ref string sDest)
		{
			using (FileStream fs = new FileStream(sDest, FileMode.Create, FileAccess.Write))
			{
				foreach (string f in sSource.Split('|'))
				{
					if (f.Trim().Length == 0 || !File.Exists(f.Trim())) continue;
					byte[] b = File.ReadAllBytes(f.Trim());
					fs.Write(b, 0, b.Length);
				}
			}
		}

		private List<KeyValuePair<string, List<Field>>> LoadRecords(byte[] data, bool isMarc)
		{
			if (!isMarc)
			{
				bool raw;
				string tmp = TempFile(".mrk");
				File.WriteAllBytes(tmp, data);
				string text = ReadText(tmp, out raw);
				MemoryStream ms = new MemoryStream();
				foreach (List<string> lines in SplitMnemonicRecords(text))
				{
					byte[] rec = MakeRecord(lines, 1, raw);
					ms.Write(rec, 0, rec.Length);
				}
				data = ms.ToArray();
			}
			var result = new List<KeyValuePair<string, List<Field>>>();
			foreach (byte[] rec in SplitRecords(data))
			{
				string leader;
				List<Field> fields = ParseRecord(rec, out leader);
				if (fields != null) result.Add(new KeyValuePair<string, List<Field>>(leader, fields));
			}
			return result;
		}

		/// <summary>
		/// One line a record with the fields of the list ("245$a,100,000" where 000 is the leader).
		/// Options: [0] field delimiter, [1] normalize (NFC), [2] subfield delimiter, [3] repeat delimiter.
		/// </summary>
		private string DelimitedText(byte[] data, string sFields, bool isMarc, string[] options, bool bHeader)
		{
			string fieldDelim = Option(options, 0, "\t");
			bool normalize = Option(options, 1, "false").ToLower() == "true";
			string subDelim = Option(options, 2, " ");
			string repeatDelim = Option(options, 3, "; ");
			string[] specs = sFields.Split(',');
			StringBuilder sb = new StringBuilder();
			if (bHeader) sb.Append(string.Join(fieldDelim, specs)).Append(Environment.NewLine);
			foreach (var rec in LoadRecords(data, isMarc))
			{
				bool isUTF8 = rec.Key[9] == 'a';
				List<string> columns = new List<string>();
				foreach (string spec in specs)
				{
					string tag = spec.Trim().Length >= 3 ? spec.Trim().Substring(0, 3) : spec.Trim();
					string codes = spec.IndexOf('$') > -1 ? spec.Substring(spec.IndexOf('$') + 1) : "";
					List<string> values = new List<string>();
					if (tag == "000") values.Add(rec.Key);
					foreach (Field f in rec.Value)
					{
						if (f.Tag != tag) continue;
						string text = DataToUnicode(f.Data, isUTF8);
						if (IsControlTag(tag)) { values.Add(text); continue; }
						List<string> parts = new List<string>();
						string[] subs = text.Split('\x1F');
						for (int i = 1; i < subs.Length; i++)
						{
							if (subs[i].Length > 0 && (codes.Length == 0 || codes.IndexOf(subs[i][0]) > -1)) parts.Add(subs[i].Substring(1));
						}
						if (parts.Count > 0) values.Add(string.Join(subDelim, parts));
					}
					string value = string.Join(repeatDelim, values);
					columns.Add(normalize ? value.Normalize(NormalizationForm.FormC) : value);
				}
				sb.Append(string.Join(fieldDelim, columns)).Append(Environment.NewLine);
			}
			return sb.ToString();
		}

		private static string Option(string[] options, int i, string fallback)
		{
			return options != null && options.Length > i && !string.IsNullOrEmpty(options[i]) ? options[i] : fallback;
		}

		/// <summary>Delimited export of a MARC or mnemonic file; 0 on success, -1 when the source can't be read.</summary>
		public int Delimited_Output(ref string sSource, ref string sDest, ref string sFields, bool isMarc, ref string[] options, bool bHeader)
		{
			byte[] data;
			try { data = File.ReadAllBytes(sSource); }
			catch (Exception e) { Report(e.Message); return -1; }
			File.WriteAllText(sDest, DelimitedText(data, sFields, isMarc, options, bHeader), utf8);
			return 0;
		}

		public int Delimited_Output(ref string sSource, ref string sDest, ref string sFields, bool isMarc, bool bHeader)
		{
			string[] options = null;
			return Delimited_Output(ref sSource, ref sDest, ref sFields, isMarc, ref options, bHeader);
		}

		/// <summary>Delimited export of MARC (bytes carried as 1252 chars) or mnemonic text.</summary>
		public string Delimited_Output_Stream(ref string sData, ref string sFields, bool isMarc, bool bHeader)
		{
			byte[] data = isMarc ? cp1252.GetBytes(sData) : utf8.GetBytes(sData);
			return DelimitedText(data, sFields, isMarc, null, bHeader);
		}

		/// <summary>Runs a job on each file of the folder sSource that matches sFilter (";"-separated); returns the files written.</summary>
		public int BatchProcess(ref string sSource, ref string sFilter, ref string sXSLT, BATCH_FUNCTIONS job, out int lError, bool subfolders = false, string type = "")
		{
			lError = 0;
			if (!Directory.Exists(sSource)) { lError = ERR_NOFILE; Report(sSource + " is not a folder."); return -1; }
			List<string> files = new List<string>();
			foreach (string pattern in (string.IsNullOrEmpty(sFilter) ? "*" : sFilter).Split(';'))
			{
				string p = pattern.Trim();
				if (p.Length == 0) continue;
				if (!p.Contains("*")) p = "*" + (p.StartsWith(".") ? p : "." + p);
				files.AddRange(Directory.GetFiles(sSource, p, subfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
			}
			int written = 0;
			foreach (string f in files)
			{
				string src = f;
				string ext;
				int err;
				int result;
				switch (job)
				{
					case BATCH_FUNCTIONS.breaker:
					case BATCH_FUNCTIONS.MARCBREAKER:
					case BATCH_FUNCTIONS.MARC8_to_Mnemonic:
						ext = ".mrk";
						break;
					case BATCH_FUNCTIONS.maker:
					case BATCH_FUNCTIONS.MARCMAKER:
					case BATCH_FUNCTIONS.Mnemonic_to_MARC8:
					case BATCH_FUNCTIONS.MARCXML2MARC:
						ext = ".mrc";
						break;
					default:
						ext = ".xml";
						break;
				}
				if (!string.IsNullOrEmpty(type) && type.StartsWith(".")) ext = type;
				string dest = Path.ChangeExtension(f, ext);
				if (dest == f) dest = f + ext;
				switch (job)
				{
					case BATCH_FUNCTIONS.breaker:
					case BATCH_FUNCTIONS.MARCBREAKER:
						result = ReadMarc(ref src, ref dest, out err);
						break;
					case BATCH_FUNCTIONS.MARC8_to_Mnemonic:
						result = ReadMarc(ref src, ref dest, out err, 5);
						break;
					case BATCH_FUNCTIONS.maker:
					case BATCH_FUNCTIONS.MARCMAKER:
						result = ReadMnemonic(ref src, ref dest, out err);
						break;
					case BATCH_FUNCTIONS.Mnemonic_to_MARC8:
						result = ReadMnemonic(ref src, ref dest, out err, 3);
						break;
					case BATCH_FUNCTIONS.MARCXML2MARC:
						result = ReadMARCXMLtoMARC(ref src, ref dest, ref sXSLT, out err);
						break;
					default:
						result = string.IsNullOrEmpty(sXSLT) ? ReadMARCXML(ref src, ref dest, true, out err) : ReadMARCtoXML(ref src, ref dest, ref sXSLT, out err);
						break;
				}
				if (err != 0) lError = err;
				if (result > 0) written++;
				RaiseStatus();
			}
			return written;
		}

		public int BatchProcess(ref string sSource, ref string sFilter, BATCH_FUNCTIONS job, out int lError, bool subfolders = false, string type = "")
		{
			string xslt = "";
			return BatchProcess(ref sSource, ref sFilter, ref xslt, job, out lError, subfolders, type);
		}

		#endregion

		#region Characters

		// 1 is UTF-8; 0 (MARC-8) text is kept in UTF-8 too, ReadMnemonic mode 3 makes the MARC-8.
		private static Encoding EncodingFor(int codepage)
		{
			return codepage <= 1 ? utf8 : Encoding.GetEncoding(codepage);
		}

		/// <summary>Binary MARC to binary MARC in another coding: 0 MARC-8, 1 UTF-8, else records read in that code page, written as UTF-8.</summary>
		public void CharacterConversion(string sSource, string sDest, int codepage)
		{
			string mrk = TempFile(".mrk");
			int err;
			if (codepage > 1) UserDefined_Encoding = Encoding.GetEncoding(codepage);
			ReadMarc(ref sSource, ref mrk, out err, codepage == 0 ? 5 : 4);
			ReadMnemonic(ref mrk, ref sDest, out err);
		}

		/// <summary>A UTF-8 mnemonic file rewritten in the code page destcodepage; returns the new file.</summary>
		public string ConvertCustomEncoding(ref string sSource, int destcodepage)
		{
			return ConvertCustomEncodingEx(ref sSource, 1, destcodepage);
		}

		/// <summary>A mnemonic file in code page codepage (1 UTF-8) rewritten in destcodepage; returns the new file.</summary>
		public string ConvertCustomEncodingEx(ref string sSource, int codepage, int destcodepage)
		{
			string dest = TempFile(".mrk");
			string text = File.ReadAllText(sSource, EncodingFor(codepage));
			File.WriteAllText(dest, text, EncodingFor(destcodepage));
			return dest;
		}

		public int RecognizeUTF8(char[] p)
		{
			return NewMarcXml().RecognizeUTF8(p);
		}

		public int RecognizeUTF8(byte[] p)
		{
			return NewMarcXml().RecognizeUTF8(p);
		}

		/// <summary>Turns &amp;#xXXXX; references into their characters (lFlag 1: UTF-8 bytes as 1252 chars).</summary>
		public string CatchEntities(string str, int lFlag, bool bMnemonics, bool bUnicode)
		{
			return NewMarcXml().CatchEntities(str, lFlag);
		}

		/// <summary>MARC-8 text (bytes carried as 1252 chars) to Unicode.</summary>
		public string ConvertMARC8String(string s)
		{
			marc82utf8.MARCDictionary dict = new marc82utf8.MARCDictionary();
			dict.UTFNormalize = UTFNormalization;
			return dict.MARC8UTF8(s);
		}

		/// <summary>Unicode text to MARC-8 (bytes carried as 1252 chars).</summary>
		public string ConvertUTF8String(string s)
		{
			return cp1252.GetString(new meUTF2MARC.MARC8Converter().UTF8toMARC8(s));
		}

		/// <summary>Mnemonics in the text become their MARC-8 bytes (carried as 1252 chars).</summary>
		public string Replace_Diacritics(string s, int lFlag)
		{
			return cp1252.GetString(TextToBytes(s, 1, true));
		}

		/// <summary>MARC-8 text (bytes carried as 1252 chars) to mnemonic text.</summary>
		public string getMnemonics(string s)
		{
			return BytesToMnemonic(cp1252.GetBytes(s), false);
		}

		/// <summary>The character set of a record's bytes (carried as 1252 chars): "encoding" and "confidence".</summary>
		public Hashtable DetectCharacterEncoding(string s)
		{
			Ude.CharsetDetector cd = new Ude.CharsetDetector();
			byte[] b = cp1252.GetBytes(s);
			cd.Feed(b, 0, b.Length);
			cd.DataEnd();
			Hashtable h = new Hashtable();
			h["encoding"] = cd.Charset ?? (Array.Exists(b, x => x > 0x7F || x == 0x1B) ? "MARC-8" : "ASCII");
			h["confidence"] = cd.Charset == null ? 0f : cd.Confidence;
			return h;
		}

		#endregion
	}
}
