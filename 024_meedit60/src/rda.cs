using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static meedit60.meedit60;

namespace meedit60
{
	/// <summary>
	/// Turns one AACR2 record into RDA form: abbreviations spelled out, GMD removed, 33X content,
	/// media and carrier fields, 040 $e rda, 260 to 264, relator terms and the 502 thesis parts.
	/// The abbreviation file holds "abbreviation (a regular expression) TAB full form" lines; the
	/// fields file lists the tags the abbreviations are spelled out in.
	/// </summary>
	internal class rda
	{
		internal meedit60 parent_Object = null;
		internal bool IsRegExError = false;
		internal string RegExError = "";

		private readonly List<KeyValuePair<string, string>> abbreviations = new List<KeyValuePair<string, string>>();
		private readonly HashSet<string> abbrevFields = new HashSet<string> { "250", "254", "255", "260", "264", "300", "490", "500", "502", "504" };

		public rda(string abbrevFile, string fieldsFile)
		{
			if (!string.IsNullOrEmpty(abbrevFile) && File.Exists(abbrevFile))
			{
				foreach (string l in File.ReadAllLines(abbrevFile, Encoding.UTF8))
				{
					string[] p = l.Split('\t');
					if (p.Length > 1 && p[0].Trim().Length > 0 && !l.StartsWith("#"))
						abbreviations.Add(new KeyValuePair<string, string>(p[0], p[1]));
				}
			}
			if (!string.IsNullOrEmpty(fieldsFile) && File.Exists(fieldsFile))
			{
				abbrevFields.Clear();
				foreach (string t in File.ReadAllText(fieldsFile).Split(new char[] { ',', ';', '\n', '\r', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries))
					abbrevFields.Add(t.TrimStart('='));
			}
		}

		public string AACR2TwoRDA(string record, RDAFields Options, long position)
		{
			List<string> r = record.Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0).ToList();
			string ldr = r.FirstOrDefault(l => helpers.Tag(l).ToUpper() == "LDR") ?? "";
			char type = ldr.Length > 12 ? ldr[12] : 'a';
			string f007 = r.Where(l => helpers.Tag(l) == "007").Select(helpers.Data).FirstOrDefault() ?? "";

			for (int i = 0; i < r.Count; i++)
			{
				string tag = helpers.Tag(r[i]);
				if (Options.fAbbrev && abbrevFields.Contains(tag))
					r[i] = Spell(r[i]);
				if (tag == "245" && (Options.dGMD || Options.fGMD))
					r[i] = Regex.Replace(r[i], @"\s*\$h[^$]*", "");
				if (tag == "040" && Options.f040)
				{
					if (r[i].IndexOf("$b") < 0)
						r[i] = Regex.Replace(r[i], @"(\$a[^$]*)", "$1$b" + Options.f040b);
					if (r[i].IndexOf("$erda") < 0)
						r[i] = Regex.Replace(r[i], @"(\$[ab][^$]*)(?!.*\$[ab])", "$1$erda");
				}
				if (tag == "100" && Options.f100_e && r[i].IndexOf("$e") < 0 && r[i].IndexOf("$4") < 0)
					r[i] = r[i].TrimEnd('.') + ",$eauthor.";
				if (tag == "260" && Options.f260)
				{
					r[i] = "=264  " + r[i].Substring(6, 1) + "1" + r[i].Substring(8);
					if (Options.f264_sign)
					{
						Match c = Regex.Match(r[i], @"\$c[^$]*?c(\d{4})");
						if (c.Success)
						{
							r[i] = r[i].Replace(c.Value, c.Value.Substring(0, c.Value.Length - 5) + "[" + c.Groups[1].Value + "]");
							r.Insert(i + 1, "=264  \\4$c©" + c.Groups[1].Value);
						}
					}
				}
				if (tag == "502" && Options.f502 && r[i].IndexOf("$b") < 0)
				{
					Match m = Regex.Match(r[i], @"\$aThesis \(([^)]*)\)--\s*([^,]*),\s*(\d{4})");
					if (m.Success)
						r[i] = r[i].Substring(0, 8) + "$bThesis (" + m.Groups[1].Value + ")$c" + m.Groups[2].Value + ",$d" + m.Groups[3].Value + ".";
				}
			}

			string media = f007.Length > 0 ? Media(f007[0]) : "unmediated\tn\tvolume\tnc";
			string[] m3 = media.Split('\t');
			if (Options.f336 && !r.Any(l => helpers.Tag(l) == "336"))
				Add(r, "=336  \\\\$a" + Content(type) + "$2rdacontent");
			if (Options.f337_338 && !r.Any(l => helpers.Tag(l) == "337"))
				Add(r, "=337  \\\\$a" + m3[0] + "$b" + m3[1] + "$2rdamedia");
			if (Options.f337_338 && !r.Any(l => helpers.Tag(l) == "338"))
				Add(r, "=338  \\\\$a" + m3[2] + "$b" + m3[3] + "$2rdacarrier");
			return string.Join(Environment.NewLine, r) + Environment.NewLine;
		}

		private string Spell(string line)
		{
			foreach (var a in abbreviations)
			{
				try
				{
					line = line.Substring(0, 8) + Regex.Replace(line.Substring(8), a.Key, a.Value);
				}
				catch (ArgumentException ex)
				{
					IsRegExError = true;
					if (RegExError.IndexOf(a.Key) < 0)
						RegExError += a.Key + ": " + ex.Message + Environment.NewLine;
				}
			}
			return line;
		}

		private static void Add(List<string> r, string field)
		{
			int pos = r.FindIndex(l => string.CompareOrdinal(helpers.Tag(l), helpers.Tag(field)) > 0 && helpers.Tag(l).ToUpper() != "LDR");
			r.Insert(pos < 0 ? r.Count : pos, field);
		}

		// Leader/06 to the RDA content term and code.
		private static string Content(char type)
		{
			switch (type)
			{
				case 'c': case 'd': return "notated music$bntm";
				case 'e': case 'f': return "cartographic image$bcri";
				case 'g': return "two-dimensional moving image$btdi";
				case 'i': return "spoken word$bspw";
				case 'j': return "performed music$bprm";
				case 'k': return "still image$bsti";
				case 'm': return "computer program$bcop";
				case 'r': return "three-dimensional form$btdf";
				case 'o': case 'p': return "other$bxxx";
				default: return "text$btxt";
			}
		}

		// 007/00 to the RDA media and carrier terms and codes.
		private static string Media(char c)
		{
			switch (c)
			{
				case 'c': return "computer\tc\tonline resource\tcr";
				case 'h': return "microform\th\tmicrofiche\the";
				case 'v': return "video\tv\tvideodisc\tvd";
				case 's': return "audio\ts\taudio disc\tsd";
				case 'g': return "projected\tg\tfilmstrip\tgf";
				default: return "unmediated\tn\tvolume\tnc";
			}
		}
	}
}
