using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace marcvalidator
{
	public delegate void ProcessedRecord(object sender, EventArgs e);

	/// <summary>
	/// Checks MARC records: against a rules file (Validate_Tags), for ISO 2709 structure
	/// (CheckFile), as mnemonic text (ValidateMnemonic), and for likely duplicates
	/// (Quick_Dup_Test). Reports are text files; their path is returned.
	/// Rules file: blocks separated by blank lines; a block opens with "TAG R|NR description",
	/// then "ind1 VALUES" / "ind2 VALUES" (allowed characters, "\" for blank) and
	/// "CODE R|NR description" a subfield. "#" lines are comments.
	/// </summary>
	public partial class Validator
	{
		public event ProcessedRecord UpdateStatus;

		/// <summary>The match points of Quick_Dup_Test.</summary>
		public string CONTROL_FIELDS = "001, 020$a, 022$a, 035$a";

		private static readonly Encoding latin1 = Encoding.GetEncoding("iso-8859-1");

		private class FieldRule
		{
			public bool Repeatable;
			public string Ind1;
			public string Ind2;
			public Dictionary<char, bool> Subfields = new Dictionary<char, bool>();
		}

		/// <summary>
		/// Reads binary MARC into mnemonic-form lines ("=245  10$aTitle"); Latin-1 keeps each byte
		/// one character, and UTF-8 records (leader 09 "a") are decoded as UTF-8.
		/// </summary>
		internal static List<List<string>> ReadRecords(string src, bool isMARC)
		{
			List<List<string>> records = new List<List<string>>();
			if (!isMARC)
			{
				List<string> cur = new List<string>();
				foreach (string l in File.ReadAllLines(src, Encoding.UTF8))
				{
					if (l.Trim().Length == 0 || l.ToUpper().StartsWith("=LDR"))
					{
						if (cur.Count > 0)
							records.Add(cur);
						cur = new List<string>();
					}
					if (l.Trim().Length > 0)
						cur.Add(l);
				}
				if (cur.Count > 0)
					records.Add(cur);
				return records;
			}
			foreach (byte[] rec in SplitBinary(File.ReadAllBytes(src)))
			{
				List<string> r = new List<string>();
				string error;
				List<KeyValuePair<string, byte[]>> fields = ParseBinary(rec, out error);
				if (fields == null)
				{
					records.Add(new List<string> { "=LDR  " + latin1.GetString(rec, 0, Math.Min(24, rec.Length)) });
					continue;
				}
				Encoding enc = rec.Length > 9 && rec[9] == (byte)'a' ? Encoding.UTF8 : latin1;
				r.Add("=LDR  " + latin1.GetString(rec, 0, 24));
				foreach (var f in fields)
				{
					string d = enc.GetString(f.Value).Replace('\x1f', '$');
					if (f.Key.CompareTo("010") >= 0 && d.Length >= 2)
						d = d.Substring(0, 2).Replace(' ', '\\') + d.Substring(2);
					r.Add("=" + f.Key + "  " + d);
				}
				records.Add(r);
			}
			return records;
		}

		private static List<byte[]> SplitBinary(byte[] data)
		{
			List<byte[]> list = new List<byte[]>();
			int start = 0;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] == 0x1d)
				{
					list.Add(data.Skip(start).Take(i + 1 - start).ToArray());
					start = i + 1;
				}
			}
			if (data.Length - start > 0 && data.Skip(start).Any(b => b != '\r' && b != '\n'))
				list.Add(data.Skip(start).ToArray());
			return list;
		}

		/// <summary>Fields (tag, data without terminator) of one ISO 2709 record, or null with error.</summary>
		private static List<KeyValuePair<string, byte[]>> ParseBinary(byte[] rec, out string error)
		{
			error = "";
			if (rec.Length < 25)
			{
				error = "Record is shorter than a leader.";
				return null;
			}
			string leader = latin1.GetString(rec, 0, 24);
			int len, baseAddr;
			if (!int.TryParse(leader.Substring(0, 5), out len) || !int.TryParse(leader.Substring(12, 5), out baseAddr))
			{
				error = "Leader record length or base address is not numeric.";
				return null;
			}
			if (len != rec.Length)
				error = "Record length in the leader (" + len + ") does not match the record's length (" + rec.Length + "). ";
			if (rec[rec.Length - 1] != 0x1d)
				error += "Record terminator is missing. ";
			if (baseAddr > rec.Length || baseAddr < 25 || rec[baseAddr - 1] != 0x1e)
			{
				error += "Base address does not point past the directory.";
				return null;
			}
			List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();
			for (int p = 24; p + 12 <= baseAddr - 1; p += 12)
			{
				string entry = latin1.GetString(rec, p, 12);
				int flen, fstart;
				if (!int.TryParse(entry.Substring(3, 4), out flen) || !int.TryParse(entry.Substring(7, 5), out fstart)
					|| baseAddr + fstart + flen > rec.Length || flen < 1)
				{
					error += "Directory entry " + entry + " is invalid.";
					return null;
				}
				if (rec[baseAddr + fstart + flen - 1] != 0x1e)
					error += "Field " + entry.Substring(0, 3) + " has no field terminator. ";
				fields.Add(new KeyValuePair<string, byte[]>(entry.Substring(0, 3), rec.Skip(baseAddr + fstart).Take(flen - 1).ToArray()));
			}
			if ((baseAddr - 25) % 12 != 0)
				error += "Directory length is not a multiple of 12. ";
			return error.Length > 0 ? null : fields;
		}

		private static Dictionary<string, FieldRule> LoadRules(string rules)
		{
			Dictionary<string, FieldRule> r = new Dictionary<string, FieldRule>();
			FieldRule cur = null;
			foreach (string raw in File.ReadAllLines(rules, Encoding.UTF8))
			{
				string l = raw.Trim();
				if (l.StartsWith("#"))
					continue;
				if (l.Length == 0)
				{
					cur = null;
					continue;
				}
				string[] p = l.Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
				if (cur == null)
				{
					cur = new FieldRule { Repeatable = p.Length < 2 || p[1].ToUpper() != "NR" };
					r[p[0].ToUpper()] = cur;
				}
				else if (p[0] == "ind1")
					cur.Ind1 = p.Length > 1 ? p[1] : "\\";
				else if (p[0] == "ind2")
					cur.Ind2 = p.Length > 1 ? p[1] : "\\";
				else if (p[0].Length == 1)
					cur.Subfields[p[0][0]] = p.Length < 2 || p[1].ToUpper() != "NR";
			}
			return r;
		}

		private static string Title(List<string> rec)
		{
			string id = rec.FirstOrDefault(l => l.StartsWith("=001"));
			return id != null && id.Length > 6 ? id.Substring(6) : "";
		}

		/// <summary>Checks each record against the rules; count gets the number of records.</summary>
		public string Validate_Tags(string rules, string source, bool isMARC, out int count)
		{
			Dictionary<string, FieldRule> r = LoadRules(rules);
			List<List<string>> records = ReadRecords(source, isMARC);
			count = records.Count;
			string report = Path.GetTempFileName();
			using (StreamWriter w = new StreamWriter(report, false, new UTF8Encoding(false)))
			{
				int n = 0;
				foreach (List<string> rec in records)
				{
					n++;
					List<string> errors = new List<string>();
					foreach (var g in rec.Where(l => l.Length >= 4).GroupBy(l => l.Substring(1, 3).ToUpper()))
					{
						FieldRule fr;
						if (g.Key == "LDR")
							continue;
						if (!r.TryGetValue(g.Key, out fr))
						{
							errors.Add("Field " + g.Key + " is not defined in the rules.");
							continue;
						}
						if (!fr.Repeatable && g.Count() > 1)
							errors.Add("Field " + g.Key + " is not repeatable.");
						if (g.Key.CompareTo("010") < 0)
							continue;
						foreach (string l in g)
						{
							string d = l.Length > 6 ? l.Substring(6) : "";
							if (d.Length < 3 || d[2] != '$')
							{
								errors.Add("Field " + g.Key + " has no indicators or subfields: " + l);
								continue;
							}
							if (fr.Ind1 != null && fr.Ind1.IndexOf(d[0]) < 0)
								errors.Add("Field " + g.Key + ": indicator 1 \"" + d[0] + "\" is not valid.");
							if (fr.Ind2 != null && fr.Ind2.IndexOf(d[1]) < 0)
								errors.Add("Field " + g.Key + ": indicator 2 \"" + d[1] + "\" is not valid.");
							foreach (var s in d.Substring(3).Split('$').Where(s => s.Length > 0).GroupBy(s => s[0]))
							{
								bool rep;
								if (!fr.Subfields.TryGetValue(s.Key, out rep))
									errors.Add("Field " + g.Key + ": subfield $" + s.Key + " is not defined.");
								else if (!rep && s.Count() > 1)
									errors.Add("Field " + g.Key + ": subfield $" + s.Key + " is not repeatable.");
							}
						}
					}
					if (errors.Count > 0)
					{
						w.WriteLine("Record #" + n + " (" + Title(rec) + ")");
						foreach (string e in errors)
							w.WriteLine("\t" + e);
						w.WriteLine();
					}
					UpdateStatus?.Invoke(this, EventArgs.Empty);
				}
				w.WriteLine(count + " records checked.");
			}
			return report;
		}

		/// <summary>
		/// Structure check of a binary file: {report} or, with cleanup, {report, error file,
		/// cleaned file} (the records that fail, and those that pass).
		/// </summary>
		public string[] CheckFile(string src, bool cleanup)
		{
			string report = Path.GetTempFileName();
			string bad = src + "_errors.mrc", good = src + "_clean.mrc";
			int n = 0, errors = 0;
			using (StreamWriter w = new StreamWriter(report, false, latin1))
			using (FileStream fb = cleanup ? new FileStream(bad, FileMode.Create) : null)
			using (FileStream fg = cleanup ? new FileStream(good, FileMode.Create) : null)
			{
				foreach (byte[] rec in SplitBinary(File.ReadAllBytes(src)))
				{
					n++;
					string error;
					bool ok = ParseBinary(rec, out error) != null;
					if (!ok)
					{
						errors++;
						w.WriteLine("Record #" + n + ": " + error.Trim());
					}
					if (cleanup)
						(ok ? fg : fb).Write(rec, 0, rec.Length);
					UpdateStatus?.Invoke(this, EventArgs.Empty);
				}
				w.WriteLine(n + " records checked, " + errors + " with structure errors.");
			}
			return cleanup ? new string[] { report, bad, good } : new string[] { report };
		}

		/// <summary>
		/// Checks mnemonic text: each line "=TAG  data", a 24-character leader, two indicators
		/// and subfields in data fields. With clean, writes src_clean_rev.mrk and
		/// src_errors_rev.mrk (the records that pass and fail).
		/// </summary>
		public string ValidateMnemonic(string src, bool clean)
		{
			string report = Path.GetTempFileName();
			StringBuilder good = new StringBuilder(), bad = new StringBuilder();
			int n = 0, errors = 0;
			using (StreamWriter w = new StreamWriter(report, false, latin1))
			{
				foreach (List<string> rec in ReadRecords(src, false))
				{
					n++;
					List<string> e = new List<string>();
					if (!rec[0].ToUpper().StartsWith("=LDR") || rec[0].Length != 30)
						e.Add("The record does not open with a 24-character leader.");
					foreach (string l in rec.Skip(1))
					{
						if (l.Length < 7 || l[0] != '=' || l.Substring(4, 2) != "  ")
							e.Add("Line is not \"=TAG  data\": " + l);
						else if (l.Substring(1, 3).CompareTo("010") >= 0 && (l.Length < 10 || l[8] != '$'))
							e.Add("Field " + l.Substring(1, 3) + " has no indicators or subfields: " + l);
						else if (!helpers.IsLegalUnicode(l, null))
							e.Add("Field " + l.Substring(1, 3) + " holds invalid characters.");
					}
					foreach (string x in e)
						w.WriteLine("Record #" + n + ": " + x);
					errors += e.Count > 0 ? 1 : 0;
					(e.Count > 0 ? bad : good).Append(string.Join(Environment.NewLine, rec) + Environment.NewLine + Environment.NewLine);
					UpdateStatus?.Invoke(this, EventArgs.Empty);
				}
				w.WriteLine(n + " records checked, " + errors + " with errors.");
			}
			if (clean)
			{
				File.WriteAllText(src + "_clean_rev.mrk", good.ToString(), new UTF8Encoding(false));
				File.WriteAllText(src + "_errors_rev.mrk", bad.ToString(), new UTF8Encoding(false));
			}
			return report;
		}

		/// <summary>True when two records share a value of a match point (CONTROL_FIELDS).</summary>
		public bool Quick_Dup_Test(string src, bool isMARC)
		{
			HashSet<string> seen = new HashSet<string>();
			foreach (List<string> rec in ReadRecords(src, isMARC))
			{
				HashSet<string> keys = new HashSet<string>();
				foreach (string l in rec.Where(x => x.Length > 6))
				{
					string tag = l.Substring(1, 3);
					if (tag == "001")
						keys.Add("001" + l.Substring(6).Trim());
					else if (tag == "020" || tag == "022" || tag == "035")
					{
						foreach (string s in l.Substring(6).Split('$').Where(s => s.StartsWith("a") && s.Length > 1))
							keys.Add(tag + s.Substring(1).Trim().Split(' ')[0]);
					}
				}
				foreach (string k in keys)
				{
					if (!seen.Add(k))
						return true;
				}
			}
			return false;
		}
	}
}
