using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace meparsemarkup
{
	public delegate void ProcessedRecord(object sender, EventArgs e);

	public static class helpers
	{
		public static bool IsNumeric(string s)
		{
			return !string.IsNullOrEmpty(s) && s.All(char.IsDigit);
		}

		/// <summary>A text file is delimited when its first lines have the same number (more than one) of tab-separated columns.</summary>
		public static bool IsDelimited(string path, ref int columns)
		{
			columns = -1;
			var lines = File.ReadLines(path).Where(l => l.Trim().Length > 0).Take(5).ToList();
			if (lines.Count == 0) return false;
			int n = lines[0].Split('\t').Length;
			if (n < 2 || lines.Any(l => l.Split('\t').Length != n)) return false;
			columns = n;
			return true;
		}
	}

	/// <summary>
	/// Turns delimited text, XML or JSON into mnemonic MARC records through a field map. XML and JSON
	/// records (the elements or objects named by the record node) are read as rows: each column is a
	/// leaf path below the record, in the order first seen, repeated values joined by ";".
	/// </summary>
	public class delimitedText
	{
		public struct T_Fields
		{
			public int lng_Tab;
			public string str_MARC_Field;
			public string str_Indicators;
			public string str_Punc;
			public int lng_Constant;
			public int lng_Repeatable;
		}

		public event ProcessedRecord UpdateStatus;
		public string TextQualifier { get; set; } = "";
		public string Delimiter { get; set; } = "\t";
		public string LastError { get; set; } = "";
		public string LDR { get; set; } = "00000nam  2200000Ia 4500";

		#region rows from XML and JSON
		class Table
		{
			public readonly List<string> Columns = new List<string>();
			public readonly List<Dictionary<string, List<string>>> Rows = new List<Dictionary<string, List<string>>>();
			public void Add(Dictionary<string, List<string>> row)
			{
				foreach (var k in row.Keys) if (!Columns.Contains(k)) Columns.Add(k);
				Rows.Add(row);
			}
			public string Line(int i) => string.Join("\t", Columns.Select(c => Rows[i].TryGetValue(c, out var v) ? string.Join(";", v) : ""));
		}

		static void Put(Dictionary<string, List<string>> row, string key, string value)
		{
			if (!row.TryGetValue(key, out var l)) row[key] = l = new List<string>();
			l.Add(value.Replace("\t", " ").Replace("\r", " ").Replace("\n", " ").Trim());
		}

		static void Leaves(XmlElement e, string path, Dictionary<string, List<string>> row)
		{
			foreach (XmlAttribute a in e.Attributes)
				if (!a.Name.StartsWith("xmlns")) Put(row, path + "@" + a.LocalName, a.Value);
			var kids = e.ChildNodes.OfType<XmlElement>().ToList();
			if (kids.Count == 0) { if (path.Length > 0) Put(row, path, e.InnerText); return; }
			foreach (var k in kids) Leaves(k, path.Length == 0 ? k.LocalName : path + "/" + k.LocalName, row);
		}

		static Table ReadXml(string file, string recordNode, int max)
		{
			var t = new Table();
			var doc = new XmlDocument { XmlResolver = null };
			doc.Load(file);
			string name = recordNode.Split('/').Last().Trim();
			foreach (XmlElement rec in doc.GetElementsByTagName("*").OfType<XmlElement>().Where(x => x.LocalName == name || x.Name == name).ToList())
			{
				var row = new Dictionary<string, List<string>>();
				Leaves(rec, "", row);
				t.Add(row);
				if (max > 0 && t.Rows.Count >= max) break;
			}
			return t;
		}

		static void Leaves(JToken tok, string path, Dictionary<string, List<string>> row)
		{
			if (tok is JObject o) foreach (var p in o.Properties()) Leaves(p.Value, path.Length == 0 ? p.Name : path + "/" + p.Name, row);
			else if (tok is JArray a) foreach (var i in a) Leaves(i, path, row);
			else if (path.Length > 0) Put(row, path, tok.ToString());
		}

		static Table ReadJson(string file, string recordNode, int max)
		{
			var t = new Table();
			var root = JToken.Parse(File.ReadAllText(file));
			string name = recordNode.Split('/').Last().Trim();
			IEnumerable<JToken> found = name.Length == 0 ? new[] { root } : root.SelectTokens("$.." + name);
			foreach (var rec in found.SelectMany(x => x is JArray a ? a.Children() : (IEnumerable<JToken>)new[] { x }))
			{
				var row = new Dictionary<string, List<string>>();
				Leaves(rec, "", row);
				t.Add(row);
				if (max > 0 && t.Rows.Count >= max) break;
			}
			return t;
		}

		static string[] Preview(Table t)
		{
			var lines = new List<string> { string.Join("\t", t.Columns) };
			for (int i = 0; i < t.Rows.Count; i++) lines.Add(t.Line(i));
			return lines.ToArray();
		}

		/// <summary>The column names, then the first records as delimited rows.</summary>
		public string[] parseXMLAsDelimitedPreview(string file, string recordNode, int count, bool unused)
		{
			return Preview(ReadXml(file, recordNode, count));
		}
		public string[] parseJsonAsDelimitedPreview(string file, string recordNode, int count)
		{
			return Preview(ReadJson(file, recordNode, count));
		}
		#endregion

		#region mapping
		/// <summary>The mnemonic record that the field map makes of one row.</summary>
		string MakeRecord(string[] data, T_Fields[] map)
		{
			string ldr = LDR;
			var fields = new List<string>();
			foreach (var m in map)
			{
				string spec = m.str_MARC_Field ?? "";
				if (spec.Trim().Length < 3) continue;
				string tag = spec.Substring(0, 3), sub = spec.Substring(3), ind = string.IsNullOrEmpty(m.str_Indicators) ? "\\\\" : m.str_Indicators;
				string punc = m.str_Punc ?? "";
				bool constant = m.lng_Constant == 1 || m.lng_Tab < 0;
				var values = new List<string>();
				if (constant) values.Add("");
				else if (m.lng_Tab < data.Length && data[m.lng_Tab].Trim().Length > 0)
				{
					string v = data[m.lng_Tab];
					if (TextQualifier.Length > 0) v = v.Trim().Trim(TextQualifier[0]);
					values.AddRange(m.lng_Repeatable == 1 ? v.Split(';').Where(x => x.Trim().Length > 0) : new[] { v });
				}
				foreach (string v in values)
				{
					if (tag == "LDR") { ldr = v.Length > 0 ? v : ldr; continue; }
					if (sub.Length == 0) { fields.Add("=" + tag + "  " + v + punc); continue; }
					int at = m.lng_Repeatable == 1 ? -1 : fields.FindLastIndex(f => f.StartsWith("=" + tag + "  " + ind));
					if (at > -1 && fields[at].IndexOf(sub, 8, StringComparison.Ordinal) == -1) fields[at] += sub + v + punc;
					else fields.Add("=" + tag + "  " + ind + sub + v + punc);
				}
			}
			fields.Sort((a, b) => string.CompareOrdinal(a.Substring(1, 3), b.Substring(1, 3)));
			return "=LDR  " + ldr + Environment.NewLine + string.Join(Environment.NewLine, fields) + Environment.NewLine + Environment.NewLine;
		}

		string[] Split(string line)
		{
			var cells = line.Split(new[] { Delimiter }, StringSplitOptions.None);
			return TextQualifier.Length == 0 ? cells : cells.Select(c => c.Trim().Trim(TextQualifier[0])).ToArray();
		}

		/// <summary>Writes the mnemonic records of a delimited text file (one record a line).</summary>
		public bool processFile2MARC(string source, string dest, T_Fields[] map, string filterFile, bool skipHeader)
		{
			try
			{
				using (var sw = new StreamWriter(dest, false, new UTF8Encoding(false)))
				{
					bool first = true;
					foreach (string line in File.ReadLines(source))
					{
						if (first && skipHeader) { first = false; continue; }
						first = false;
						if (line.Trim().Length == 0) continue;
						sw.Write(MakeRecord(Split(line), map));
						UpdateStatus?.Invoke(this, EventArgs.Empty);
					}
				}
				return true;
			}
			catch (Exception e) { LastError = e.Message; return false; }
		}

		/// <summary>
		/// Runs a profile the XML profile wizard saved (#RECORD_NODE= and one map line a field, parts
		/// split by U+001E: column, indicators, field, punctuation, constant, repeatable) over an XML or
		/// JSON file, writing mnemonic records.
		/// </summary>
		public bool ProcessProfile(string source, string dest, string profile, string filterFile)
		{
			try
			{
				string node = "";
				var map = new List<T_Fields>();
				foreach (string l in File.ReadAllLines(profile))
				{
					if (l.StartsWith("#RECORD_NODE=")) node = l.Substring("#RECORD_NODE=".Length).Trim();
					else if (l.StartsWith("#") || l.Trim().Length == 0 || l.StartsWith("***")) continue;
					else
					{
						var p = l.Split(l.IndexOf('\u001E') > -1 ? '\u001E' : '\t');
						map.Add(new T_Fields
						{
							lng_Tab = Convert.ToInt32(p[0]), str_Indicators = p[1], str_MARC_Field = p[2], str_Punc = p.Length > 3 ? p[3] : "",
							lng_Constant = p.Length > 4 ? Convert.ToInt32(p[4]) : 0, lng_Repeatable = p.Length > 5 ? Convert.ToInt32(p[5]) : 0
						});
					}
				}
				string head = File.ReadLines(source).FirstOrDefault(x => x.Trim().Length > 0) ?? "";
				Table t = head.TrimStart().StartsWith("<") ? ReadXml(source, node, 0) : ReadJson(source, node, 0);
				using (var sw = new StreamWriter(dest, false, new UTF8Encoding(false)))
				{
					for (int i = 0; i < t.Rows.Count; i++)
					{
						sw.Write(MakeRecord(t.Line(i).Split('\t'), map.ToArray()));
						UpdateStatus?.Invoke(this, EventArgs.Empty);
					}
				}
				return true;
			}
			catch (Exception e) { LastError = e.Message; return false; }
		}
		#endregion
	}
}
