using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace me_taskbroker
{
	/// <summary>
	/// Runs a parsed task list (one string[] of tab fields a line: the action, then its arguments)
	/// over a mnemonic file through the record editor. By default each record takes every task in
	/// turn (StartedRecord/CompletedRecord a record); with OverrideBroker the whole file takes
	/// one task after another (the events then fire a task, CurrentTaskProcess naming it).
	/// </summary>
	public partial class TaskManager
	{
		public event ProcessedRecord StartedRecord;
		public event ProcessedRecord CompletedRecord;

		public string CurrentTaskProcess { get; set; } = "";
		public bool OverrideBroker { get; set; }
		public bool ProcessByFile { get { return OverrideBroker; } }
		public string AbbrevFile { get; set; } = "";
		public string AbbrevFieldFile { get; set; } = "";
		public string SmartCharactersFile { get; set; } = "";
		public string RemoveISBDFile { get; set; } = "";

		private int[] changes;

		private static readonly Dictionary<string, string[]> CasePatterns = new Dictionary<string, string[]>
		{
			{ "lowercase", new string[] { "(.)(.*)", "$1lcase($+)" } },
			{ "uppercase", new string[] { "(.)(.*)", "$1ucase($+)" } },
			{ "titlecase", new string[] { "(.)(.*)", "$1titlecase($2)" } },
			{ "initialcase", new string[] { "(.)(.)(.*)", "$1ucase($2)lcase($3)" } },
			{ "initialcharactercase", new string[] { "(^.)(.)", "$1ucase($2)" } },
		};

		/// <summary>
		/// sOutFile gets the path of the edited mnemonic file, sErrors the task messages, and
		/// records the number of records. Returns false when the source can't be read or a task
		/// fails.
		/// </summary>
		public bool RunTaskBroker(string sSource, ArrayList tasks, ref string sOutFile, ref string sErrors, ref int records)
		{
			changes = new int[tasks.Count];
			records = 0;
			try
			{
				meedit60.meedit60 med = Configure(new meedit60.meedit60(""));
				Encoding enc = med.FileEncoding;
				sOutFile = Path.GetTempFileName();
				if (ProcessByFile)
				{
					string buffer = sSource;
					for (int i = 0; i < tasks.Count; i++)
					{
						CurrentTaskProcess = ((string[])tasks[i])[0];
						StartedRecord?.Invoke(this, EventArgs.Empty);
						buffer = RunTask(med, (string[])tasks[i], buffer, true, i);
						CompletedRecord?.Invoke(this, EventArgs.Empty);
					}
					File.Copy(buffer, sOutFile, true);
					records = CountRecords(File.ReadAllText(sOutFile, enc));
				}
				else
				{
					using (StreamWriter w = new StreamWriter(sOutFile, false, enc))
					{
						foreach (string rec in SplitRecords(File.ReadAllText(sSource, enc)))
						{
							string buffer = rec;
							StartedRecord?.Invoke(this, EventArgs.Empty);
							for (int i = 0; i < tasks.Count; i++)
							{
								CurrentTaskProcess = ((string[])tasks[i])[0];
								buffer = RunTask(med, (string[])tasks[i], buffer, false, i);
							}
							w.Write(buffer.TrimEnd('\r', '\n') + Environment.NewLine + Environment.NewLine);
							records++;
							CompletedRecord?.Invoke(this, EventArgs.Empty);
						}
					}
				}
				sErrors = Messages(tasks);
				return true;
			}
			catch (Exception ex)
			{
				sErrors = Messages(tasks) + ex.Message;
				return false;
			}
		}

		// One line a task that changed something, e.g. "replace: 2 modifications were made."
		private string Messages(ArrayList tasks)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < tasks.Count; i++)
			{
				if (changes[i] > 0)
					sb.AppendLine(((string[])tasks[i])[0] + ": " + changes[i].ToString() + " modifications were made.");
			}
			return sb.ToString();
		}

		// Each record keeps the blank line that closes it in a file.
		private static List<string> SplitRecords(string text)
		{
			List<string> list = new List<string>();
			foreach (string r in text.Replace("\r\n", "\n").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (r.Trim().Length > 0)
					list.Add(r.Trim('\n').Replace("\n", Environment.NewLine) + Environment.NewLine + Environment.NewLine);
			}
			return list;
		}

		private static int CountRecords(string text)
		{
			return SplitRecords(text).Count;
		}

		private static string Arg(string[] c, int i, string def = "")
		{
			return c.Length > i && c[i] != null ? c[i] : def;
		}

		private static int Num(string[] c, int i, int def = 0)
		{
			int n;
			return int.TryParse(Arg(c, i), out n) ? n : def;
		}

		// "op|value" or a bare value, e.g. "103|1"; a blank part counts as 0.
		private static int[] Pair(string s)
		{
			string[] p = s.Split('|');
			int a, b;
			if (p.Length == 1)
				return new int[] { 0, int.TryParse(p[0], out b) ? b : 0 };
			return new int[] { int.TryParse(p[0], out a) ? a : 0, int.TryParse(p[1], out b) ? b : 0 };
		}

		/// <summary>
		/// Applies one task line to buffer (a file path, or the record text) and returns the new
		/// buffer; a task that changes nothing or is not known leaves it as it was.
		/// </summary>
		private string RunTask(meedit60.meedit60 med, string[] c, string buffer, bool isFile, int index)
		{
			string action = c[0].ToLower().Trim();
			string result = "";
			int n = 0;
			string field, find, data;
			switch (action)
			{
				case "replace":
					find = Arg(c, 1);
					string replace = Arg(c, 2);
					string con = "";
					int which = -1;
					if (c.Length > 5)
					{
						con = med.fixRegEx(c[4]);
						which = Num(c, 5, -1);
					}
					result = med.Replace_Special(ref buffer, ref find, ref replace, Num(c, 3), ref con, which, out n, isFile);
					break;
				case "add":
					field = "=" + Arg(c, 1) + "  " + Arg(c, 2);
					result = med.AddField(ref buffer, ref field, Num(c, 3), Arg(c, 4), out n, isFile);
					break;
				case "delete":
					field = Arg(c, 1);
					find = Arg(c, 2);
					result = med.DeleteField(ref buffer, ref field, ref find, Num(c, 3), Arg(c, 4).ToLower() == "true", Arg(c, 5).ToLower() == "true", out n, isFile);
					break;
				case "copy":
					string[] copy = new string[] { "=" + Arg(c, 1), Arg(c, 2).Split('$')[0], Arg(c, 3), Arg(c, 6, "false"), Arg(c, 2).IndexOf('$') > -1 ? Arg(c, 2).Split('$')[1] : "" };
					string option = Arg(c, 4);
					result = med.Copy_Fields(ref buffer, ref copy, ref option, out n, isFile);
					break;
				case "subfield_edit":
					string[] edit = new string[] { "=" + Arg(c, 1), Arg(c, 2).Replace("$", ""), Arg(c, 3), Arg(c, 4) };
					int[] opts = Pair(Arg(c, 5, "0"));
					string tag = Arg(c, 1).ToLower();
					if (opts[0] == 103)
						result = med.Advanced_Edit(ref buffer, ref edit, ref opts, out n, isFile);
					else if (tag == "ldr" || (tag.Length == 3 && string.Compare(tag, "010") < 0))
						result = med.Edit_ControlField(ref buffer, ref edit, out n, isFile);
					else
						result = med.Edit_Subfield(ref buffer, ref edit, ref opts, out n, isFile);
					break;
				case "lowercase":
				case "uppercase":
				case "titlecase":
				case "initialcase":
				case "initialcharactercase":
					// "245$a": a regular-expression edit of the subfield whose replacement
					// names the case function.
					string[] fs = Arg(c, 1).Split('$');
					if (fs.Length < 2)
						break;
					string[] pattern = CasePatterns[action];
					string[] ce = new string[] { "=" + fs[0], fs[1], pattern[0], med.fixRegEx(pattern[1]) };
					int[] co = new int[] { 0, (int)meedit60.meedit60.TextCompare.regex };
					result = med.Edit_Subfield(ref buffer, ref ce, ref co, out n, isFile);
					break;
				case "subfield_remove":
					string[] rem = new string[] { "=" + Arg(c, 1), Arg(c, 2), Arg(c, 3), "" };
					int[] ropts = Pair(Arg(c, 4, "0"));
					if (ropts[0] == 107)
						result = med.Remove_Subfield(ref buffer, ref rem, ref ropts, out n, isFile);
					else
						result = med.Remove_Subfield_Text(ref buffer, ref rem, ref ropts, out n, isFile);
					break;
				case "editfield":
					field = Arg(c, 1);
					if (field.ToLower() == "ldr" || (field.Length == 3 && string.Compare(field, "010") < 0))
						field = field + "|" + Arg(c, 5);
					find = Arg(c, 2);
					data = Arg(c, 4);
					result = med.Edit_Field(ref buffer, ref field, ref find, ref data, Num(c, 3), out n, isFile);
					break;
				case "indicator":
					string[] ind = new string[] { "=" + Arg(c, 1), Arg(c, 2), "", Arg(c, 4) };
					result = med.Change_Indicators(ref buffer, ref ind, out n, isFile);
					break;
				case "swap":
					string[] a = new string[] { Arg(c, 1), Arg(c, 2).Length == 0 ? "**" : Arg(c, 2), Arg(c, 3), Arg(c, 4), Arg(c, 14, "0") };
					string[] b = new string[] { Arg(c, 5), Arg(c, 6), Arg(c, 7), Arg(c, 11), (Num(c, 13) != 0).ToString() };
					int[] iv = new int[] { Num(c, 8), Num(c, 9), Num(c, 10, 1), Num(c, 12) };
					result = med.Swap_Fields(ref buffer, ref a, ref b, ref iv, out n, isFile);
					break;
				case "buildnewfield":
					Hashtable info = new Hashtable();
					info["pattern"] = Arg(c, 1);
					info["isEscaped"] = Num(c, 2);
					info["ReplaceIfFound"] = Num(c, 3);
					info["ifNotPresent"] = Num(c, 4);
					info["AlwayAdd"] = Num(c, 5);
					ArrayList proxy = new ArrayList();
					foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(Arg(c, 1), @"(\{.{3}\$[^\}]{1,8}\.[a-z]*\([^{]*\)\})|(\{.{3}\.[a-z]*\([^{]*\)\})|(\{.{3}\$[^\}]{1,8}\})|(\{.{3}\})"))
						proxy.Add(m.ToString().Trim("{}".ToCharArray()));
					info["proxyParams"] = proxy;
					result = med.BuildNewField(buffer, info, out n, isFile);
					break;
				case "linkeddata":
					Hashtable lo = new Hashtable();
					lo["LCID"] = Num(c, 1) != 0;
					lo["AUTOSUBJECT"] = Num(c, 2) != 0;
					lo["VIAF"] = Num(c, 3) != 0;
					lo["VIAFINDEX"] = "";
					lo["OCLCWORKID"] = Num(c, 4) != 0;
					lo["OCLCFIELD"] = Arg(c, 5, "001");
					lo["F3xx"] = Num(c, 6) != 0;
					lo["LIMITCOLLECTION"] = "";
					lo["RULESFILE"] = LinkedDataRulesFilePath;
					result = med.BuildLinks(buffer, "", lo, isFile);
					n = result.Length > 0 ? 1 : 0;
					break;
				case "rdahelper":
					if (Arg(c, 1).IndexOf('|') < 0)
						break;
					string[] f = Arg(c, 1).Split('|');
					Func<int, bool> flag = i => i < f.Length && f[i] == "1";
					meedit60.meedit60.RDAFields r = new meedit60.meedit60.RDAFields();
					r.f336 = flag(0); r.f337_338 = flag(1); r.f344 = flag(2) || flag(3); r.f346 = flag(4);
					r.f347 = flag(5); r.f380 = flag(6); r.f381 = flag(7); r.fQualified_Info = flag(8);
					r.f040 = flag(9); r.f260 = flag(10); r.dGMD = flag(11); r.fGMD = flag(12);
					r.fAbbrev = flag(13); r.f264_sign = flag(14); r.f502 = flag(15);
					r.f040b = f.Length > 16 ? f[16] : "";
					result = med.AACR2TwoRDA(buffer, "", r, AbbrevFile, AbbrevFieldFile, out n, isFile);
					// The converted records are kept as they come (they are not counted on text).
					if (n == 0 && result.Trim().Length > 0 && result != buffer)
						n = 1;
					break;
				case "cleansmartcharacters":
					bool changed;
					result = med.CleanSmartCharaters(buffer, ReadTable(SmartCharactersFile), out changed, out n, isFile);
					break;
				case "removeisbd":
					Hashtable isbd = new Hashtable();
					foreach (DictionaryEntry de in ReadTable(RemoveISBDFile))
					{
						string[] p = de.Value.ToString().Split('\t');
						meedit60.meedit60.ISBD_Options o = new meedit60.meedit60.ISBD_Options();
						o.IsRegEx = de.Key.ToString().StartsWith("#regex_");
						o.spattern = p[0];
						o.sreplacement = p.Length > 1 ? p[1] : "";
						isbd[o.IsRegEx ? de.Key.ToString().Substring(7) : de.Key] = new meedit60.meedit60.ISBD_Options[] { o };
					}
					bool changed2;
					result = med.CleanISBDCharaters(buffer, isbd, out changed2, out n, isFile);
					break;
				case "converttodecimal":
					result = med.ConvertToDecimalDegrees(buffer, Arg(c, 1), out n, isFile);
					break;
				case "removeblanklines":
					result = med.RemoveBlankLines(ref buffer, out n, isFile);
					break;
				default:
					return buffer;
			}
			changes[index] += n;
			return n > 0 && result.Trim().Length > 0 ? result : buffer;
		}

		/// <summary>
		/// A tab table (key TAB value...), "#" lines are headers: after a "regex" header the keys
		/// are patterns ("#regex_" prefix). The first mapping of a key wins.
		/// </summary>
		private static Hashtable ReadTable(string path)
		{
			Hashtable t = new Hashtable();
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return t;
			string prefix = "";
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				if (line.StartsWith("#"))
				{
					prefix = line.ToLower().IndexOf("regex") > -1 ? "#regex_" : "";
					continue;
				}
				int tab = line.IndexOf('\t');
				if (tab > 0 && !t.ContainsKey(prefix + line.Substring(0, tab)))
					t.Add(prefix + line.Substring(0, tab), line.Substring(tab + 1));
			}
			return t;
		}
	}
}
