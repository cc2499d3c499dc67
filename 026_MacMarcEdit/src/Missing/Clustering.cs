using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;

namespace Mac_MarcEdit
{
	/// <summary>One heading of a cluster: its text, the text it is matched by, and the records that hold it.</summary>
	public struct cluster_data_structure
	{
		public string Label;
		public string MatchLabel;
		public int StringLength;
		public string ClusterCount;
		public string rec_ids;
	}

	/// <summary>
	/// The clustering index: a SQLite file (global_connection_string) that holds each heading of the
	/// indexed fields with the record numbers it occurs in.
	/// </summary>
	public class clsqlite
	{
		public string global_connection_string { get; set; } = "";
		public string TitleTag { get; set; } = "245$a";
		public string LastError { get; set; } = "";

		SqliteConnection Open()
		{
			var c = new SqliteConnection("Data Source=" + global_connection_string + ";Version=3;");
			c.Open();
			return c;
		}

		/// <summary>Indexes the fields (tags, or "all") of a MARC or mnemonic file.</summary>
		public void DoSQLite(string sourcefile, string[] indexed_fields)
		{
			LastError = "";
			try
			{
				string mrk = sourcefile;
				var h = new helpers();
				if (h.IsMARC(sourcefile))
				{
					mrk = h.GenerateTempFile();
					int err;
					h.CreateMARCEngine().ReadMarc(ref sourcefile, ref mrk, out err);
				}
				var tags = new HashSet<string>(indexed_fields.Select(t => t.Trim()));
				bool all = tags.Contains("all");
				if (File.Exists(global_connection_string)) File.Delete(global_connection_string);
				using (var c = Open())
				using (var tx = c.BeginTransaction())
				{
					using (var cmd = new SqliteCommand("CREATE TABLE headings (tag TEXT, heading TEXT, rec INTEGER)", c, tx)) cmd.ExecuteNonQuery();
					using (var cmd = new SqliteCommand("INSERT INTO headings (tag, heading, rec) VALUES (@tag, @heading, @rec)", c, tx))
					{
						var pTag = cmd.Parameters.Add("@tag", System.Data.DbType.String);
						var pHead = cmd.Parameters.Add("@heading", System.Data.DbType.String);
						var pRec = cmd.Parameters.Add("@rec", System.Data.DbType.Int32);
						int rec = 0;
						foreach (string line in File.ReadLines(mrk, Encoding.UTF8))
						{
							if (line.StartsWith("=LDR", StringComparison.OrdinalIgnoreCase) || line.StartsWith("=000")) { rec++; continue; }
							if (line.Length < 7 || line[0] != '=') continue;
							string tag = line.Substring(1, 3);
							if (!all && !tags.Contains(tag)) continue;
							// a heading is its subfields, from the first $ on (as the window shows and edits it)
							string data = line.Substring(6);
							pTag.Value = tag; pHead.Value = data.IndexOf('$') > -1 ? data.Substring(data.IndexOf('$')) : data; pRec.Value = rec;
							cmd.ExecuteNonQuery();
						}
					}
					tx.Commit();
				}
			}
			catch (Exception e) { LastError = e.Message; }
		}

		/// <summary>Each distinct heading of the tags: "heading TAB count TAB record numbers (comma-separated)".</summary>
		public string[] DoSQLiteQuery(string[] tags)
		{
			LastError = "";
			var rows = new List<string>();
			try
			{
				using (var c = Open())
				{
					var names = tags.Select((t, i) => "@t" + i).ToArray();
					string where = tags.Length == 0 || tags.Contains("all") ? "" : " WHERE tag IN (" + string.Join(",", names) + ")";
					using (var cmd = new SqliteCommand("SELECT heading, COUNT(*), GROUP_CONCAT(rec) FROM headings" + where + " GROUP BY heading ORDER BY heading", c))
					{
						for (int i = 0; i < tags.Length; i++) cmd.Parameters.AddWithValue(names[i], tags[i].Trim().Length > 3 ? tags[i].Trim().Substring(0, 3) : tags[i].Trim());
						using (var r = cmd.ExecuteReader())
							while (r.Read()) rows.Add(r.GetString(0) + "\t" + r.GetValue(1) + "\t" + r.GetValue(2));
					}
				}
			}
			catch (Exception e) { LastError = e.Message; }
			return rows.ToArray();
		}
	}

	/// <summary>The clusters shown in the clustering outline: groups at the top, their headings below.</summary>
	public class ClusterOutlineDataSource : NSOutlineViewDataSource
	{
		public List<ClusterObject> ClusterObjects = new List<ClusterObject>();

		public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			return item == null ? ClusterObjects.Count : ((ClusterObject)item).ClusterObjects.Count;
		}
		public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			return item == null ? ClusterObjects[(int)childIndex] : ((ClusterObject)item).ClusterObjects[(int)childIndex];
		}
		public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			return ((ClusterObject)item).IsClusterGroup;
		}
		public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			return new NSString(((ClusterObject)item).MyDescription);
		}

		/// <summary>Orders the groups by the named ClusterObject property.</summary>
		public void Sort(string key, bool ascending)
		{
			var p = typeof(ClusterObject).GetProperty(key);
			Comparison<ClusterObject> cmp = (a, b) => string.Compare(Convert.ToString(p.GetValue(a)), Convert.ToString(p.GetValue(b)), StringComparison.OrdinalIgnoreCase);
			ClusterObjects.Sort(ascending ? cmp : (a, b) => cmp(b, a));
		}

		/// <summary>Takes the item shown at the row out of its group (or the group out of the list).</summary>
		public void RemoveItem(NSOutlineView outlineView, int row)
		{
			var item = outlineView.ItemAtRow(row) as ClusterObject;
			if (item == null) return;
			if (!ClusterObjects.Remove(item))
				foreach (var g in ClusterObjects) if (g.ClusterObjects.Remove(item)) break;
		}
	}

	/// <summary>Shows each outline item's description.</summary>
	public class ClusterOutlineDelegate : NSOutlineViewDelegate
	{
		readonly ClusterOutlineDataSource source;
		public ClusterOutlineDelegate(ClusterOutlineDataSource source) { this.source = source; }
		public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			return new NSTextField { StringValue = ((ClusterObject)item).MyDescription, Editable = false, Bordered = false };
		}
	}
}
