using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace FormatHandler
{
	/// <summary>
	/// Moves mnemonic (.mrk) records to and from OpenRefine: a tab-delimited table with one row a
	/// field (record number, tag, indicators, data), or JSON (an array of records of fields).
	/// </summary>
	public class OpenRefine
	{
		public delegate void ProcessedRecord(object sender, EventArgs e);
		public event ProcessedRecord UpdateStatus;
		public enum ExportFormats { JSON, TSV }

		static IEnumerable<List<string>> Records(string mnemonicFile)
		{
			var rec = new List<string>();
			foreach (string line in File.ReadLines(mnemonicFile, Encoding.UTF8))
			{
				if (line.Trim().Length == 0) { if (rec.Count > 0) yield return rec; rec = new List<string>(); continue; }
				if (line.StartsWith("=")) rec.Add(line);
				else if (rec.Count > 0) rec[rec.Count - 1] += line;
			}
			if (rec.Count > 0) yield return rec;
		}

		/// <summary>Splits "=245  10$aTitle" into tag, indicators and data.</summary>
		static string[] Parts(string field)
		{
			string tag = field.Length >= 4 ? field.Substring(1, 3) : field.TrimStart('=');
			string rest = field.Length > 6 ? field.Substring(6) : "";
			bool control = tag == "LDR" || string.CompareOrdinal(tag, "010") < 0;
			if (control || rest.Length < 2) return new[] { tag, "", rest };
			return new[] { tag, rest.Substring(0, 2), rest.Substring(2) };
		}

		public void ExportData(string source, string dest, ref Exception err, ExportFormats format)
		{
			try
			{
				int n = 0;
				using (var sw = new StreamWriter(dest, false, new UTF8Encoding(false)))
				{
					if (format == ExportFormats.TSV)
					{
						sw.WriteLine("Record\tTag\tIndicators\tData");
						foreach (var rec in Records(source))
						{
							n++;
							foreach (string f in rec)
							{
								var p = Parts(f);
								sw.WriteLine(n + "\t" + p[0] + "\t" + p[1] + "\t" + p[2]);
							}
							UpdateStatus?.Invoke(this, EventArgs.Empty);
						}
					}
					else
					{
						var all = new List<List<Dictionary<string, string>>>();
						foreach (var rec in Records(source))
						{
							var fields = new List<Dictionary<string, string>>();
							foreach (string f in rec)
							{
								var p = Parts(f);
								fields.Add(new Dictionary<string, string> { { "tag", p[0] }, { "ind", p[1] }, { "data", p[2] } });
							}
							all.Add(fields);
							UpdateStatus?.Invoke(this, EventArgs.Empty);
						}
						sw.Write(JsonConvert.SerializeObject(all, Formatting.Indented));
					}
				}
			}
			catch (Exception e) { err = e; throw; }
		}

		/// <summary>Reads the tab-delimited table back into mnemonic records.</summary>
		public void ImportData(string source, string dest, ref Exception err)
		{
			try
			{
				using (var sw = new StreamWriter(dest, false, new UTF8Encoding(false)))
				{
					string current = null;
					bool first = true;
					foreach (string line in File.ReadLines(source, Encoding.UTF8))
					{
						if (first) { first = false; if (line.StartsWith("Record\t")) continue; }
						var c = line.Split('\t');
						if (c.Length < 4) continue;
						if (c[0].Length > 0 && c[0] != current)
						{
							if (current != null) sw.WriteLine();
							current = c[0];
							UpdateStatus?.Invoke(this, EventArgs.Empty);
						}
						sw.WriteLine("=" + c[1] + "  " + c[2] + string.Join("\t", c, 3, c.Length - 3));
					}
					if (current != null) sw.WriteLine();
				}
			}
			catch (Exception e) { err = e; throw; }
		}
	}
}

namespace Interfaces
{
	/// <summary>
	/// What a plug-in sees of the program: the MARC editor window hands itself in (helpers.RunPlugin)
	/// and the plug-in works through the editor's own members.
	/// </summary>
	public interface IHost
	{
	}
}
