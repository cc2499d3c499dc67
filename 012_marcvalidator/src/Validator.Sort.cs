using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace marcvalidator
{
	public partial class Validator
	{
		public enum SORT_TYPE { SORT_IDENFITY, SORT_RECORD }

		/// <summary>
		/// Regroups a Validate_Tags report: with SORT_IDENFITY each distinct error is listed once, with
		/// the records ("Record #n (title)") that have it below. Returns the new report's path, or ""
		/// when the report can't be read.
		/// </summary>
		public string ResortOutputFile(string report, SORT_TYPE type)
		{
			if (type != SORT_TYPE.SORT_IDENFITY || !File.Exists(report)) return "";
			var groups = new SortedDictionary<string, List<string>>();
			string record = null, tail = "";
			foreach (string line in File.ReadLines(report, Encoding.UTF8))
			{
				if (line.StartsWith("Record #")) record = line;
				else if (line.StartsWith("\t") && record != null)
				{
					if (!groups.ContainsKey(line.Trim())) groups[line.Trim()] = new List<string>();
					groups[line.Trim()].Add(record);
				}
				else if (line.Trim().Length > 0) tail = line;
			}
			string sorted = Path.GetTempFileName();
			using (var w = new StreamWriter(sorted, false, new UTF8Encoding(false)))
			{
				foreach (var g in groups)
				{
					w.WriteLine(g.Key);
					foreach (string r in g.Value) w.WriteLine("\t" + r);
					w.WriteLine();
				}
				w.WriteLine(tail);
			}
			return sorted;
		}
	}
}
