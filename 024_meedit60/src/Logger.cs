/*
 * Reads a tab-separated change log whose first column is a record number and second a process
 * type, and collects the affected record numbers as Hashtable keys. It then walks a record file to
 * copy those records out and, optionally, gather chosen subfield values, which are appended as
 * extra tab columns to the matching log lines. PreProcessLog fills the keys, ProcessRecordFile the
 * values, and UpdateLog reads them, so they must run in that order.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

namespace meedit60
{
	internal class Logger
	{
		internal meedit60 parent;

		public void ProcessLog(ref string logfile, ref string recordfile, ref string changed_records, ref string field_options)
		{
			Hashtable loggedRecords = PreProcessLog(logfile);
			// The parent is optional; when set it is pumped between stages.
			if (parent != null)
			{
				parent.EventPump("");
			}

			ProcessRecordFile(recordfile, changed_records, ref loggedRecords, field_options);
			if (parent != null)
			{
				parent.EventPump("");
			}

			if (!string.IsNullOrEmpty(field_options))
			{
				if (parent != null)
				{
					parent.EventPump("");
				}
				UpdateLog(logfile, ref loggedRecords);
			}
		}

		/// <summary>
		/// Rewrites the log through a temp file in the same 1252 encoding; if copying over the
		/// original fails, the error is swallowed and the log stays unchanged.
		/// </summary>
		private void UpdateLog(string logfile, ref Hashtable hash)
		{
			StreamReader sr = new StreamReader(logfile, Encoding.GetEncoding(1252), false);
			string tempFile = helpers.GenerateTempFile();
			StreamWriter sw = new StreamWriter(tempFile, false, Encoding.GetEncoding(1252));
			string sLine = "";

			while (sr.Peek() > -1)
			{
				sLine = sr.ReadLine();
				// Empty lines are dropped from the rewritten log.
				if (sLine.Length > 0)
				{
					string[] lineSet = sLine.Split('\t');
					// Lines numbered -1 get no extra columns.
					if (lineSet[0] != "-1" && hash.ContainsKey(Convert.ToInt32(lineSet[0])))
					{
						sLine = string.Join("\t", lineSet) + "\t" + hash[Convert.ToInt32(lineSet[0])]?.ToString();
					}
					sw.WriteLine(sLine);
				}
			}
			sr.Close();
			sw.Close();

			try
			{
				File.Copy(tempFile, logfile, true);
				File.Delete(tempFile);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Records are counted by their header lines, so the nth record matches log number n; each
		/// is read up to its first blank line.
		/// </summary>
		private void ProcessRecordFile(string recordfile, string changed_records, ref Hashtable hash, string fieldoptions = null)
		{
			int rCount = 0;
			StringBuilder sb = new StringBuilder();
			string line = "";
			string[] extend = null;
			string[] extendedSelections = null;

			if (!string.IsNullOrEmpty(fieldoptions))
			{
				extend = fieldoptions.Split(';');
				extendedSelections = new string[extend.Length];
			}

			StreamReader sr = new StreamReader(recordfile, Encoding.GetEncoding(1252), false);
			StreamWriter sw = null;
			if (!string.IsNullOrEmpty(changed_records))
			{
				sw = new StreamWriter(changed_records, false, Encoding.GetEncoding(1252));
			}

			while (sr.Peek() > -1)
			{
				line = sr.ReadLine();
				if (line.ToLower().StartsWith("=ldr") || line.StartsWith("=000"))
				{
					rCount++;
					if (hash.ContainsKey(rCount))
					{
						sb.AppendLine(line);
						while (line.Trim().Length > 0)
						{
							line = sr.ReadLine();
							if (line.Trim().Length > 0)
							{
								sb.AppendLine(line);
								if (extend != null && extend.Length > 0)
								{
									int fCount = 0;

									// An option's first three characters are compared with the tag
									// after the leading '=', and its fourth character is the code
									// sought at the start of each '$'-separated piece; fCount
									// keeps each result in the slot matching the option's
									// position.
									foreach (string f in extend)
									{
										if (line.Substring(1, 3) == f.Substring(0, 3) && f.IndexOf("$") > -1)
										{
											string fSelect = f.Substring(3, 1);
											string[] subs = line.Split('$');
											foreach (string sub in subs)
											{
												if (sub.StartsWith(fSelect))
												{
													if (extendedSelections[fCount] != "")
													{
														extendedSelections[fCount] = sub;
													}
													else
													{
														extendedSelections[fCount] += ";" + sub;
													}
													break;
												}
											}
										}
										fCount++;
									}
								}
							}
							else if (sr.Peek() == -1 || line.Trim().Length == 0)
							{
								break;
							}
						}

						if (!string.IsNullOrEmpty(fieldoptions))
						{
							hash[rCount] = string.Join("\t", extendedSelections);
						}

						if (sw != null)
						{
							// The text already ends in a newline, so WriteLine leaves a blank line
							// between copied records.
							sw.WriteLine(sb.ToString());
						}
						sb.Clear();
						line = "";
					}
				}
			}
			sr.Close();
			if (sw != null)
			{
				sw.Close();
			}
		}

		/// <summary>
		/// Groups consecutive log lines of one process type with rising record numbers, so an undo
		/// can remove just the latest group.
		/// </summary>
		private Hashtable PreProcessLog(string logfile)
		{
			Hashtable loggedRecords = new Hashtable();
			ArrayList lastSet = new ArrayList();
			StreamReader sr = new StreamReader(logfile, Encoding.GetEncoding(1252), false);
			string sLine = "";
			string process_type = "";
			int lastKey = -1;

			while (sr.Peek() > -1)
			{
				sLine = sr.ReadLine();
				if (sLine.Length > 0)
				{
					string[] lineSet = sLine.Split('\t');
					if (lineSet.Length == 1)
					{
						lineSet = new string[] { lineSet[0], "" };
					}

					// For example, 5 sort, 7 sort, then -1 special undo removes 5 and 7; a number
					// logged before that group is not in lastSet and survives the undo.
					if (lineSet[1].ToLower() == "special undo")
					{
						if (lastSet.Count > 0)
						{
							foreach (int p in lastSet)
							{
								loggedRecords.Remove(p);
							}

							lastSet.Clear();
						}
					}
					else if (lineSet[1].ToLower() != "run task: start" && lineSet[1].ToLower() != "run task: end")
					{
						// A new group starts when the type changes or the number does not rise.
						if (process_type != lineSet[1].ToLower() || lastKey == Convert.ToInt32(lineSet[0]) || lastKey > Convert.ToInt32(lineSet[0]))
						{
							lastSet.Clear();
							if (!loggedRecords.ContainsKey(Convert.ToInt32(lineSet[0])))
							{
								loggedRecords.Add(Convert.ToInt32(lineSet[0]), "");
								lastSet.Add(Convert.ToInt32(lineSet[0]));
							}
						}
						else
						{
							if (lineSet[0] != "-1")
							{
								if (!loggedRecords.ContainsKey(Convert.ToInt32(lineSet[0])))
								{
									loggedRecords.Add(Convert.ToInt32(lineSet[0]), "");
									lastSet.Add(Convert.ToInt32(lineSet[0]));
								}
							}
						}
					}

					process_type = lineSet[1].ToLower();
					lastKey = Convert.ToInt32(lineSet[0]);
				}
			}

			if (sr != null)
			{
				sr.Close();
			}

			return loggedRecords;
		}
	}
}
