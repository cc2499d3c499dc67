using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace mengine60
{
	/// <summary>
	/// The MARC engine: binary MARC 21 (ISO 2709) to mnemonic text (.mrk, "=LDR  ..." lines) and
	/// back, MARCXML, XSLT, JSON, split/join, delimited output and MARC-8 / UTF-8 conversion.
	/// Paths come in by ref; a method returns the number of records (or files) it wrote and sets
	/// its error out-value: 0 ok, 1 source missing or unreadable, 2 not MARC / a malformed record,
	/// 6 an XSLT or XML error (XSLTError holds it).
	/// Read modes (ReadMarc): 1 as stored, 2 raw bytes, 4 to UTF-8, 5 to MARC-8.
	/// Make modes (ReadMnemonic): 1 as written, 2 to UTF-8, 3 to MARC-8.
	/// </summary>
	public partial class mengine60 : IDisposable
	{
		public enum XSLT_ENGINE { MSXML = 1, SAXON = 2, MSXML6, SAXON3, Net, XmlDoc, Saxon, XALAN }
		public enum BATCH_FUNCTIONS { breaker, maker, marcxml, MARC8_to_Mnemonic, MARC8_to_MARCXML, Mnemonic_to_MARC8, MARCBREAKER, MARCMAKER, MARC2MARCXML, MARCXML2MARC }

		public const int ERR_NOFILE = 1;
		public const int ERR_NOTMARC = 2;
		public const int ERR_XSLT = 6;

		/// <summary>Element prefix marcxml writes ("marc:" with a namespace prefix, else "").</summary>
		public static string gstem = "";
		/// <summary>Folder of the calling program, where marcxml looks for saxon/Transform.exe.</summary>
		public static string pSetParentProcessPath = "";

		public event ProcessedRecord UpdateStatus;

		public bool CorrectIncorrectMnemonics { get; set; } = true;
		public bool ReplaceSmartCharacters { get; set; }
		public bool IsMARC21 { get; set; } = true;
		public bool IsCOM { get; set; }
		public bool PanicDump { get; set; }
		public bool UsedErrorHander { get; set; }
		public bool b_CancelEvent { get; set; }
		public string local_TempPath { get; set; } = "";
		public string XSLTError { get; set; } = "";
		public string MARCEngine_LastError { get; set; } = "";
		public string COMOutput { get; set; } = "";
		public NormalizationForm UTFNormalization { get; set; } = NormalizationForm.FormD;
		public Encoding UserDefined_Encoding { get; set; }
		public XSLT_ENGINE Set_XSLT_Engine { get; set; } = XSLT_ENGINE.MSXML;

		private static readonly Encoding cp1252;
		private static readonly UTF8Encoding utf8 = new UTF8Encoding(false);
		private readonly List<string> tempFiles = new List<string>();

		static mengine60()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			cp1252 = Encoding.GetEncoding(1252);
		}

		public void Dispose()
		{
			CleanTempFiles();
		}

		public void CleanTempFiles()
		{
			foreach (string f in tempFiles)
			{
				try { File.Delete(f); } catch { }
			}
			tempFiles.Clear();
		}

		private string TempFile(string ext)
		{
			string dir = string.IsNullOrEmpty(local_TempPath) || !Directory.Exists(local_TempPath) ? Path.GetTempPath() : local_TempPath;
			string f = Path.Combine(dir, "me" + Guid.NewGuid().ToString("N") + ext);
			tempFiles.Add(f);
			return f;
		}

		private void Report(string message)
		{
			MARCEngine_LastError = message;
			if (IsCOM)
			{
				COMOutput += message + Environment.NewLine;
			}
		}

		private void RaiseStatus()
		{
			UpdateStatus?.Invoke(this, EventArgs.Empty);
		}

		private marcxml NewMarcXml()
		{
			XSLT_ENGINE e = Set_XSLT_Engine;
			bool saxon = e == XSLT_ENGINE.SAXON || e == XSLT_ENGINE.SAXON3 || e == XSLT_ENGINE.Saxon || e == XSLT_ENGINE.XALAN;
			marcxml x = new marcxml(saxon ? XSLT_ENGINE.SAXON : XSLT_ENGINE.MSXML);
			x.UTFNormalization = UTFNormalization;
			return x;
		}

		#region ISO 2709 records

		/// <summary>One field of a record: tag and the bytes before its field terminator.</summary>
		private class Field
		{
			public string Tag;
			public byte[] Data;
			public Field(string tag, byte[] data) { Tag = tag; Data = data; }
		}

		private static List<byte[]> SplitRecords(byte[] file)
		{
			List<byte[]> records = new List<byte[]>();
			int start = 0;
			for (int i = 0; i < file.Length; i++)
			{
				if (file[i] == 0x1D)
				{
					records.Add(Slice(file, start, i - start));
					start = i + 1;
				}
			}
			// Trailing line ends after the last record are not a record.
			if (start < file.Length && Array.Exists(Slice(file, start, file.Length - start), b => b > 0x20))
			{
				records.Add(Slice(file, start, file.Length - start));
			}
			return records;
		}

		private static byte[] Slice(byte[] b, int start, int length)
		{
			byte[] r = new byte[length];
			Buffer.BlockCopy(b, start, r, 0, length);
			return r;
		}

		private static bool IsDigits(byte[] b, int start, int length)
		{
			if (b.Length < start + length) return false;
			for (int i = start; i < start + length; i++)
			{
				if (b[i] < '0' || b[i] > '9') return false;
			}
			return true;
		}

		/// <summary>Reads leader and fields of one record through its directory; null if malformed.</summary>
		private static List<Field> ParseRecord(byte[] rec, out string leader)
		{
			leader = null;
			// Line ends between records (some files carry them) are not part of the next record.
			int skip = 0;
			while (skip < rec.Length && (rec[skip] == '\r' || rec[skip] == '\n')) skip++;
			if (skip > 0) rec = Slice(rec, skip, rec.Length - skip);
			if (rec.Length < 25 || !IsDigits(rec, 0, 5) || !IsDigits(rec, 12, 5)) return null;
			leader = cp1252.GetString(rec, 0, 24);
			int baseAddress = int.Parse(leader.Substring(12, 5));
			List<Field> fields = new List<Field>();
			int pos = 24;
			while (pos < rec.Length && rec[pos] != 0x1E)
			{
				if (!IsDigits(rec, pos + 3, 9)) return null;
				string tag = cp1252.GetString(rec, pos, 3);
				int len = int.Parse(cp1252.GetString(rec, pos + 3, 4));
				int start = int.Parse(cp1252.GetString(rec, pos + 7, 5));
				int from = baseAddress + start;
				if (len < 1 || from + len > rec.Length) return null;
				// The field terminator is not kept.
				int dataLen = rec[from + len - 1] == 0x1E ? len - 1 : len;
				fields.Add(new Field(tag, Slice(rec, from, dataLen)));
				pos += 12;
			}
			if (pos >= rec.Length) return null;
			return fields;
		}

		private static byte[] BuildRecord(string leader, List<Field> fields)
		{
			MemoryStream directory = new MemoryStream();
			MemoryStream data = new MemoryStream();
			foreach (Field f in fields)
			{
				byte[] tag = cp1252.GetBytes(f.Tag.PadRight(3).Substring(0, 3));
				directory.Write(tag, 0, 3);
				byte[] entry = cp1252.GetBytes((f.Data.Length + 1).ToString("0000") + data.Length.ToString("00000"));
				directory.Write(entry, 0, entry.Length);
				data.Write(f.Data, 0, f.Data.Length);
				data.WriteByte(0x1E);
			}
			directory.WriteByte(0x1E);
			int baseAddress = 24 + (int)directory.Length;
			int total = baseAddress + (int)data.Length + 1;
			char[] ldr = leader.PadRight(24).Substring(0, 24).ToCharArray();
			total.ToString("00000").CopyTo(0, ldr, 0, 5);
			baseAddress.ToString("00000").CopyTo(0, ldr, 12, 5);
			ldr[10] = '2'; ldr[11] = '2';
			"4500".CopyTo(0, ldr, 20, 4);
			MemoryStream rec = new MemoryStream();
			rec.Write(cp1252.GetBytes(ldr), 0, 24);
			directory.WriteTo(rec);
			data.WriteTo(rec);
			rec.WriteByte(0x1D);
			return rec.ToArray();
		}

		private static bool IsControlTag(string tag)
		{
			int t;
			return tag.Length == 3 && int.TryParse(tag, out t) && t < 10;
		}

		private static string SetLeaderCoding(string leader, char coding)
		{
			return leader.Substring(0, 9) + coding + leader.Substring(10);
		}

		#endregion

		#region Mnemonics

		// MARC-8 bytes and their mnemonic names, as MARCMaker writes them; the first name of a byte
		// is the one written when breaking.
		private static readonly string[] mnemonicTable = {
			"1B:esc", "24:dollar", "5C:bsol", "7B:lcub", "7D:rcub", "88:nsb", "89:nse", "8D:joiner", "8E:nonjoin",
			"A1:Lstrok", "A2:Ostrok", "A3:Dstrok", "A4:THORN", "A5:AElig", "A6:OElig", "A7:softsign", "A8:middot",
			"A9:flat", "AA:reg", "AB:plusmn", "AC:Ohorn", "AD:Uhorn", "AE:mlrhring", "B0:mllhring", "B1:lstrok",
			"B2:ostrok", "B3:dstrok", "B4:thorn", "B5:aelig", "B6:oelig", "B7:hardsign", "B8:inodot", "B9:pound",
			"BA:eth", "BC:ohorn", "BD:uhorn", "C0:deg", "C1:scriptl", "C2:phono", "C3:copy", "C4:sharp", "C5:iquest",
			"C6:iexcl", "C7:eszett", "C8:euro", "E0:hooka", "E1:grave", "E2:acute", "E3:circ", "E4:tilde", "E5:macr",
			"E6:breve", "E7:dot", "E8:uml", "E8:umlaut", "E9:caron", "EA:ring", "EB:llig", "EC:rlig", "ED:rcommaa",
			"EE:dblac", "EF:candra", "F0:cedil", "F1:ogon", "F2:dotb", "F3:dbldotb", "F4:ringb", "F5:dblunder",
			"F6:under", "F7:commab", "F8:rcedil", "F9:breveb", "FA:ldbltil", "FB:rdbltil", "FE:commaa" };
		private static Dictionary<string, byte> mnemonicBytes;
		private static Dictionary<byte, string> mnemonicNames;

		private static void LoadMnemonics()
		{
			if (mnemonicBytes != null) return;
			var bytes = new Dictionary<string, byte>();
			var names = new Dictionary<byte, string>();
			foreach (string entry in mnemonicTable)
			{
				byte b = Convert.ToByte(entry.Substring(0, 2), 16);
				string name = entry.Substring(3);
				bytes[name] = b;
				if (!names.ContainsKey(b)) names[b] = name;
			}
			mnemonicNames = names;
			mnemonicBytes = bytes;
		}

		/// <summary>Bytes of MARC-8 (or raw) data as mnemonic text: ASCII stays, the rest {name} or {XX}.</summary>
		private static string BytesToMnemonic(byte[] data, bool keepBytes)
		{
			LoadMnemonics();
			StringBuilder sb = new StringBuilder(data.Length + 16);
			foreach (byte b in data)
			{
				string name;
				if (b == 0x1F) sb.Append('$');
				else if (b == '$' || b == '{' || b == '}' || b == '\\') sb.Append('{').Append(mnemonicNames[b]).Append('}');
				else if (b >= 0x20 && b < 0x7F) sb.Append((char)b);
				else if (keepBytes) sb.Append(cp1252.GetString(new[] { b }));
				else if (mnemonicNames.TryGetValue(b, out name)) sb.Append('{').Append(name).Append('}');
				else sb.Append('{').Append(b.ToString("X2")).Append('}');
			}
			return sb.ToString();
		}

		/// <summary>Unicode data as mnemonic text: only $ { } \ and the subfield delimiter change.</summary>
		private static string UnicodeToMnemonic(string data)
		{
			StringBuilder sb = new StringBuilder(data.Length + 16);
			foreach (char c in data)
			{
				switch (c)
				{
					case '\x1F': sb.Append('$'); break;
					case '$': sb.Append("{dollar}"); break;
					case '{': sb.Append("{lcub}"); break;
					case '}': sb.Append("{rcub}"); break;
					case '\\': sb.Append("{bsol}"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Splits mnemonic text into literal runs (strings) and the bytes of its mnemonics (byte).
		/// An unknown {name} stays literal text.
		/// </summary>
		private static List<object> ParseMnemonics(string text)
		{
			LoadMnemonics();
			List<object> parts = new List<object>();
			StringBuilder run = new StringBuilder();
			int i = 0;
			while (i < text.Length)
			{
				byte b;
				int close = text[i] == '{' ? text.IndexOf('}', i + 1) : -1;
				if (close > i)
				{
					string name = text.Substring(i + 1, close - i - 1);
					if (mnemonicBytes.TryGetValue(name, out b) ||
						(name.Length == 2 && byte.TryParse(name, System.Globalization.NumberStyles.HexNumber, null, out b)))
					{
						if (run.Length > 0) { parts.Add(run.ToString()); run.Length = 0; }
						parts.Add(b);
						i = close + 1;
						continue;
					}
				}
				run.Append(text[i]);
				i++;
			}
			if (run.Length > 0) parts.Add(run.ToString());
			return parts;
		}

		#endregion

		#region Breaking (MARC to mnemonic)

		private string BreakRecord(byte[] rec, int mode, out bool malformed)
		{
			string leader;
			List<Field> fields = ParseRecord(rec, out leader);
			malformed = fields == null;
			if (malformed) return null;
			bool isUTF8 = leader[9] == 'a';
			char coding = leader[9];
			if (mode == 4) coding = 'a';
			if (mode == 5) coding = ' ';
			StringBuilder sb = new StringBuilder();
			sb.Append("=LDR  ").Append(SetLeaderCoding(leader, coding).Replace(' ', '\\')).Append(Environment.NewLine);
			foreach (Field f in fields)
			{
				string text;
				byte[] data = f.Data;
				bool control = IsControlTag(f.Tag);
				string head = "";
				if (!control && data.Length >= 2 && data[0] != 0x1F && data[1] != 0x1F)
				{
					head = cp1252.GetString(data, 0, 2).Replace(' ', '\\');
					data = Slice(data, 2, data.Length - 2);
				}
				text = DataToMnemonic(data, isUTF8, mode);
				if (control) text = text.Replace(' ', '\\');
				sb.Append('=').Append(f.Tag).Append("  ").Append(head).Append(text).Append(Environment.NewLine);
			}
			return sb.ToString();
		}

		private string DataToMnemonic(byte[] data, bool isUTF8, int mode)
		{
			if (mode == 2) return BytesToMnemonic(data, true);
			if (isUTF8)
			{
				string s = utf8.GetString(data);
				if (mode == 5) return BytesToMnemonic(new meUTF2MARC.MARC8Converter().UTF8toMARC8(s), false);
				return UnicodeToMnemonic(s);
			}
			if (UserDefined_Encoding != null && (mode == 1 || mode == 4))
			{
				return UnicodeToMnemonic(UserDefined_Encoding.GetString(data));
			}
			if (mode == 4)
			{
				marc82utf8.MARCDictionary dict = new marc82utf8.MARCDictionary();
				dict.UTFNormalize = UTFNormalization;
				return UnicodeToMnemonic(dict.MARC8UTF8(cp1252.GetString(data)));
			}
			return BytesToMnemonic(data, false);
		}

		/// <summary>Binary MARC file to mnemonic (.mrk) file.</summary>
		public int ReadMarc(ref string sSource, ref string sDest, out int lError, int mode = 1)
		{
			lError = 0;
			byte[] file;
			try { file = File.ReadAllBytes(sSource); }
			catch (Exception e) { Report(e.Message); lError = ERR_NOFILE; return -1; }
			int count = 0;
			Encoding enc = mode == 2 ? cp1252 : (Encoding)utf8;
			using (StreamWriter sw = new StreamWriter(sDest, false, enc))
			{
				int n = 0;
				foreach (byte[] rec in SplitRecords(file))
				{
					n++;
					bool malformed;
					string text = BreakRecord(rec, mode, out malformed);
					if (malformed)
					{
						Report("Record " + n + " is not a valid MARC record.");
						lError = ERR_NOTMARC;
						if (!PanicDump) break;
						continue;
					}
					sw.Write(text);
					sw.Write(Environment.NewLine);
					count++;
					RaiseStatus();
				}
			}
			return count;
		}

		/// <summary>Breaks one record (bytes carried as 1252 chars) into mnemonic text.</summary>
		public string MarcBreak(string sRecord, int mode, out int count)
		{
			count = 0;
			StringBuilder sb = new StringBuilder();
			foreach (byte[] rec in SplitRecords(cp1252.GetBytes(sRecord)))
			{
				bool malformed;
				string text = BreakRecord(rec, mode == 4 || mode == 5 || mode == 2 ? mode : 1, out malformed);
				if (malformed) continue;
				sb.Append(text).Append(Environment.NewLine);
				count++;
			}
			return sb.ToString();
		}

		#endregion

		#region Making (mnemonic to MARC)

		/// <summary>Reads a mnemonic file as UTF-8, or as 1252 when it is not valid UTF-8.</summary>
		private static string ReadText(string path, out bool rawBytes)
		{
			byte[] b = File.ReadAllBytes(path);
			rawBytes = false;
			try
			{
				string s = new UTF8Encoding(false, true).GetString(b);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
			catch (DecoderFallbackException)
			{
				rawBytes = true;
				return cp1252.GetString(b);
			}
		}

		private static List<List<string>> SplitMnemonicRecords(string text)
		{
			List<List<string>> records = new List<List<string>>();
			List<string> current = null;
			foreach (string raw in text.Split('\n'))
			{
				string line = raw.TrimEnd('\r');
				if (line.StartsWith("=LDR"))
				{
					current = new List<string>();
					records.Add(current);
				}
				if (line.StartsWith("=") && line.Length >= 4)
				{
					if (current == null) { current = new List<string>(); records.Add(current); }
					current.Add(line);
				}
			}
			return records;
		}

		private byte[] MakeRecord(List<string> lines, int mode, bool rawBytes)
		{
			string leader = "00000nam a2200000 a 4500";
			List<Field> fields = new List<Field>();
			foreach (string line in lines)
			{
				string tag = line.Substring(1, 3);
				string content = line.Length > 6 ? line.Substring(6) : "";
				if (tag == "LDR")
				{
					leader = content.Replace('\\', ' ').PadRight(24).Substring(0, 24);
					continue;
				}
				if (IsControlTag(tag))
				{
					fields.Add(new Field(tag, FieldBytes(content.Replace('\\', ' '), mode, rawBytes)));
					continue;
				}
				string ind = "";
				if (content.Length >= 2 && content[0] != '$' && content[1] != '$')
				{
					ind = content.Substring(0, 2).Replace('\\', ' ');
					content = content.Substring(2);
				}
				MemoryStream ms = new MemoryStream();
				ms.Write(cp1252.GetBytes(ind), 0, ind.Length);
				string[] subfields = content.Split('$');
				for (int i = 0; i < subfields.Length; i++)
				{
					if (i > 0) ms.WriteByte(0x1F);
					byte[] b = FieldBytes(subfields[i], mode, rawBytes);
					ms.Write(b, 0, b.Length);
				}
				fields.Add(new Field(tag, ms.ToArray()));
			}
			if (mode == 2) leader = SetLeaderCoding(leader, 'a');
			if (mode == 3) leader = SetLeaderCoding(leader, ' ');
			return BuildRecord(leader, fields);
		}

		/// <summary>Mnemonic text of one subfield (or control field) to the bytes of the output coding.</summary>
		private byte[] FieldBytes(string text, int mode, bool rawBytes)
		{
			if (mode == 3 && ReplaceSmartCharacters)
			{
				text = text.Replace('\u201C', '"').Replace('\u201D', '"').Replace('\u2018', '\'').Replace('\u2019', '\'');
			}
			byte[] b = TextToBytes(text, mode, rawBytes);
			if (mode != 2) return b;
			// To UTF-8: the MARC-8 bytes are decoded; characters MARC-8 lacks came as &#x...; references.
			marc82utf8.MARCDictionary dict = new marc82utf8.MARCDictionary();
			dict.UTFNormalize = UTFNormalization;
			string s = NewMarcXml().CatchEntities(dict.MARC8UTF8(cp1252.GetString(b)), 0);
			return utf8.GetBytes(s);
		}

		/// <summary>
		/// Mnemonics become their bytes. Other text: mode 1 writes UTF-8 (or the 1252 bytes of a file
		/// that was not UTF-8); modes 2 and 3 write MARC-8 through meUTF2MARC.
		/// </summary>
		private static byte[] TextToBytes(string text, int mode, bool rawBytes)
		{
			MemoryStream ms = new MemoryStream();
			foreach (object part in ParseMnemonics(text))
			{
				if (part is byte)
				{
					ms.WriteByte((byte)part);
					continue;
				}
				string run = (string)part;
				byte[] b;
				if (mode == 1) b = rawBytes ? cp1252.GetBytes(run) : utf8.GetBytes(run);
				else b = new meUTF2MARC.MARC8Converter().UTF8toMARC8(run);
				ms.Write(b, 0, b.Length);
			}
			return ms.ToArray();
		}

		/// <summary>Mnemonic (.mrk) file to binary MARC file.</summary>
		public int ReadMnemonic(ref string sSource, ref string sDest, out int lError, int mode = 1)
		{
			lError = 0;
			string text;
			bool rawBytes;
			try { text = ReadText(sSource, out rawBytes); }
			catch (Exception e) { Report(e.Message); lError = ERR_NOFILE; return -1; }
			int count = 0;
			using (FileStream fs = new FileStream(sDest, FileMode.Create, FileAccess.Write))
			{
				foreach (List<string> lines in SplitMnemonicRecords(text))
				{
					byte[] rec = MakeRecord(lines, mode, rawBytes);
					fs.Write(rec, 0, rec.Length);
					count++;
					RaiseStatus();
				}
			}
			if (count == 0)
			{
				lError = ERR_NOTMARC;
				Report(sSource + " holds no mnemonic records.");
			}
			return count;
		}

		/// <summary>Makes MARC (bytes carried as 1252 chars) from mnemonic text.</summary>
		public string ReadMnemonicString(string sText, out int count, int mode = 1)
		{
			count = 0;
			StringBuilder sb = new StringBuilder();
			foreach (List<string> lines in SplitMnemonicRecords(sText))
			{
				sb.Append(cp1252.GetString(MakeRecord(lines, mode, false)));
				count++;
			}
			return sb.ToString();
		}

		#endregion
	}
}
