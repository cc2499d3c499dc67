/*
 * Runs MARC edit task lists from the console. A task file holds one tab-separated action per line,
 * with the action name first and positional arguments after it. RunTask is the main path:
 * ParseTaskList reads the file, fills in the {inputbox_...}, {current_file} and {current_filename}
 * placeholders, expands nested task_list entries and records helper file paths on the TaskManager.
 * The broker then runs the flattened lines and the result is written to the destination.
 * RunTaskOld instead applies each action directly through meedit60 calls, passing one buffer
 * string from each step to the next. Both share tasks_in_process to stop a list from re-entering
 * itself, and PrepTask clears it between runs.
 */
using System;
using System.Linq;

namespace cmarcedit
{
	internal static class TaskClass {
		/// <summary>
		/// Path of the file being edited. RunTask sets it and ParseTaskList substitutes it for
		/// {current_file} and {current_filename}, so calling ParseTaskList on its own uses whatever
		/// the last RunTask stored.
		/// </summary>
		private static string Loaded_File = "";
		/// <summary>
		/// Status text returned by the broker. RunTask prints it or writes it to the log file after
		/// the run.
		/// </summary>
		private static string TaskStatusMessage="";
		/// <summary>
		/// Full task-list paths (task data folder plus file name) currently being expanded, each
		/// mapped to its action name. A nested task_list whose path is already present is skipped,
		/// and ParseTaskList removes its own path when it finishes.
		/// </summary>
		private static System.Collections.Hashtable tasks_in_process = new System.Collections.Hashtable();

		/// <summary>
		/// Empties the nested-list guard so that entries left over from an earlier run cannot block
		/// a list from running again.
		/// </summary>
		internal static void PrepTask()
		{
            tasks_in_process.Clear();
		}

		/// <summary>
		/// Applies every action in a task file in order, feeding the string returned by each
		/// meedit60 call into the next one as buffer. The task path is always resolved inside the
		/// task data folder, and a rooted path keeps only its file name. Blank lines are dropped on
		/// reading and lines starting with # are ignored. An exception from any step ends the
		/// remaining actions without any output.
		/// </summary>
		internal static void RunTaskOld(string sSource, string sDest, string lpath, bool bSilent = false) {
			string buffer = sSource;
			try
			{
				string data = "";
				string d;
				string criteria;
				meedit60.meedit60 med = new meedit60.meedit60("");

				System.Collections.ArrayList holder = new System.Collections.ArrayList();
				if (System.IO.Path.IsPathRooted(lpath))
				{
					lpath = System.IO.Path.Combine(helpers.TaskDataPath(false) , System.IO.Path.GetFileName(lpath));
				} else
				{
					lpath = System.IO.Path.Combine(helpers.TaskDataPath(false), lpath);
				}

				System.IO.StreamReader sr = new System.IO.StreamReader(lpath);
				while((sr.Peek()>-1))
				{
					d  =sr.ReadLine();
					if(d.Trim().Length >0)
					{
						holder.Add(d);
					}
				}
				sr.Close();
				if(!bSilent) {
					Console.WriteLine("Prepping Tasks...");
				}

				for(int i=0; i< holder.Count; i++)
				{
					string start = (string)holder[i];

					if(start.StartsWith("#")==false)
					{
						// Each {inputbox_name} prompts once on the console, showing the name after
						// the prefix. An empty answer blanks the whole line, which then splits to
						// an empty action name and falls through to default. For example, pressing
						// Enter at the prompt for "add\t{inputbox_Tag}..." cancels that add.
						while(System.Text.RegularExpressions.Regex.IsMatch(start,@"\{inputbox_[^}]*\}")==true)
						{
							string key= System.Text.RegularExpressions.Regex.Match(start,@"\{inputbox_[^}]*\}").ToString();
							string Holder = "";
							Console.WriteLine("Enter data for " + key.Replace("{inputbox_","").Replace("}",""));
							Holder=Console.ReadLine();
							if(Holder.Trim().Length >0)
							{
								start = start.Replace(key,Holder);
							} else {
								start = "";
							}
						}
						while(start.IndexOf("{current_file}")>-1)
						{
							start = start.Replace("{current_file}",sSource);
						}
						// The finally block strips any {current_filename} left over, including
						// when GetFileName throws, so this loop runs at most once.
						while(start.IndexOf("{current_filename}")>-1)
						{
							try
							{
								try{
									start = start.Replace("{current_filename}",System.IO.Path.GetFileName(sSource));
								}
								catch{}
							}
							finally
							{
								start = start.Replace("{current_filename}","");
							}
						}
						// Fields are tab-separated: carray[0] is the action and the later indexes
						// are its positional arguments, read per case below. A missing required
						// index throws and ends the run.
						string[] carray = start.Split("\t".ToCharArray());
						if(!bSilent) {
							Console.WriteLine("Processing action: " + carray[0]);
						}

						switch(carray[0].ToLower().Trim())
						{	
							// A nested list is resolved into the task data folder and run through
							// RunTask with the current buffer as its source. Because suppress is
							// set and no tmplog is given, it prints no summary and writes no log.
							// A path already in tasks_in_process only prints a message and waits
							// for Enter.
							case "task_list":
								string Task_List = carray[2];
								if (System.IO.Path.IsPathRooted(Task_List))
								{
									Task_List = System.IO.Path.GetFileName(Task_List);
								}

								Task_List = helpers.TaskDataPath(false) + Task_List;

								if (tasks_in_process.ContainsKey(Task_List))
								{
									System.Console.WriteLine("You are attempting to run a task that is already running.\nTask: " + carray[1] + "\nThis task will not be run.  Click Enter to continue.");
									System.Console.ReadLine();
								}
								else
								{
									tasks_in_process.Add(Task_List, carray[0]);
									if (System.IO.File.Exists(Task_List))
									{
										RunTask(buffer, sDest, Task_List, true);
									}
								}
								break;
							// Takes find, replace and a required integer in carray[3], then an
							// optional condition and number. If carray[5] is missing or not an
							// integer, the catch leaves which at -1 and the condition is not used.
							// For example, "replace\tfoo\tbar\t0\t245\t1" gives con =
							// fixRegEx("245") and wh = 1 instead of 0.
							case "replace":
								string find = carray[1];
								string replace = carray[2];
								string condition ="";
								int which=-1;
								if(carray.Length>4)
								{
									try
									{
										condition=carray[4];
										which=System.Convert.ToInt32(carray[5]);
									}
									catch{}
								}
								string output = "";
								string con = string.Empty;
								int wh=System.Convert.ToInt32(carray[3]);
								if(which > -1)
								{
									con = condition;
									con = med.fixRegEx(con);
									wh = System.Convert.ToInt32(which);
								}
								int filtered = 0;
								output=med.Replace_Special(ref buffer, ref find, ref replace, 0, ref con, wh, out filtered, true);
								// The result replaces buffer only when at least one change was
								// counted and the output is not empty. The copy, add and delete
								// cases below accept either condition instead of requiring both.
								if(filtered >0 && output.Length > 0)
								{
									buffer = output;
								}
								Console.WriteLine("Replace Results:\nFind: " + find + "\nReplace: " + replace + "\nResults: " + filtered.ToString() + " modifications were made.\n\n");
								break;
							// holder_data is built as ["=" + criteria, source field, destination,
							// overwrite text, subfield]. A source of "245$a" splits into field
							// "245" and subfield "a"; without $ the subfield stays empty. The
							// overwrite value defaults to the text "false" unless carray[6] is
							// present.
							case "copy":
								criteria = carray[1];
								string holder_mlnk = "";
								string[] holder_data = new string[5];
								string option = "";
								string fieldVal = carray[2];
								string dest = carray[3];
								string overwrite ="false";
								if(carray.Length>=5)
								{
									if(carray[4]!=null)
									{
										option = carray[4];
									}
								}

								if(carray.Length>=6)
								{
									if(carray[5]!=null)
									{
										string invert = carray[5];
									}
								}
								if(carray.Length>=7)
								{
									if(carray[6]!=null)
									{
										overwrite=carray[6];
									}
								}
								holder_data[3]="false";
								holder_data[4]="";
								holder_data[0] = "=" + criteria;
								if(fieldVal.IndexOf("$")>-1)
								{							
									holder_data[4] = fieldVal.Split("$".ToCharArray())[1];
									holder_data[1] = fieldVal.Split("$".ToCharArray())[0];
								} else{
									holder_data[1] = fieldVal;
								}
								holder_data[2] = dest;
								holder_data[3] =overwrite;
								int outt =0;
								holder_mlnk = med.Copy_Fields(ref buffer,ref holder_data,ref option,out outt,true);
								// Either a non-blank result or a positive count is enough to adopt
								// the result.
								if(holder_mlnk.Trim().Length >0 || outt > 0)
								{
									buffer = holder_mlnk;
								}
								Console.WriteLine("Copy Field Results:\n" + outt.ToString() + " modifications were made.\n\n");
								break;
							case "add":
								int fieldX =0;
								string indicator  ="";
								criteria = carray[1];
								data = carray[2];
								fieldX = System.Convert.ToInt32(carray[3]);
								if(carray.Length>4)
								{
									indicator = carray[4];
								}
								int fix =0;
								// The new field line is built as "=" + tag + two spaces + data, so
								// tag "500" and data "$aNote" give "=500  $aNote". carray[3] is
								// passed as an integer and carray[4], when present, as the
								// indicator text.
								criteria = "=" + criteria + "  " + data;
								string resp = med.AddField(ref buffer,ref criteria,fieldX,indicator,out fix,true);
								if(resp.Trim().Length > 0 || fix >0)
								{
									buffer = resp;
								}
								Console.WriteLine("Add Field Results:\nCriteria: " + criteria + "\n" + fix.ToString() + " modifications were made.\n\n");
								break;
							case "delete":
								int position  =0;
								bool invert_ = false;
								bool matchCase = false;
								criteria = carray[1];
								data = carray[2];
								position = System.Convert.ToInt32(carray[3]);
								// The optional invert and match-case flags go through
								// Convert.ToBoolean, so they must read true or false. A value such
								// as 1 or 0 throws a FormatException, and the outer catch then
								// stops the whole task.
								if(carray.Length>4)
								{
									invert_ = System.Convert.ToBoolean(carray[4]);
									if(carray.Length>5)
									{
										matchCase = System.Convert.ToBoolean(carray[5]);
									}
								}
								int fix_ =0;
								string resp_ = med.DeleteField(ref buffer,ref criteria,ref data,position,invert_,matchCase,out fix_,true);
								if(resp_.Trim().Length > 0 || fix_ >0)
								{
									buffer = resp_;
								}

								Console.WriteLine("Delete Field Results:\nCriteria: " + criteria + "\n" + fix_.ToString() + " modifications were made.\n\n");
								break;
							// subfield_edit and the five case actions share one dispatch.
							// subfield_edit takes criteria, subfield, find text, replacement and
							// an operation code in carray[5]. The case actions build a regex pair
							// from a field$subfield argument.
							case "subfield_edit":
							case "lowercase":
							case "uppercase":
							case "titlecase":
							case "initialcase":
							case "initialcharactercase":					
								int[] intArray = new int[2];
								string[] sr_advanced = new string[4];

								if(carray[0].ToLower()=="subfield_edit")
								{
									criteria = carray[1];
									string subfield = carray[2];
									data = carray[3];
									string op = carray[4];
									intArray[0] = 0;
									sr_advanced[0] = "=" + criteria;
									sr_advanced[1] = subfield;
									sr_advanced[2] = data;
									sr_advanced[3] = op;
									int op_type = 0;
									int ret = 0;
									// carray[5] is either a single number, taken as the compare
									// mode with operation 0, or "op|mode" with empty parts read as
									// 0. For example, "103|2" gives intArray = {103, 2} and "|"
									// gives {0, 0}.
									string[] temp = carray[5].Split("|".ToCharArray());
									if(temp.Length ==1)
									{
										op_type = 0;
										ret = Convert.ToInt32(temp[0]);
									}
									else
									{
										if(temp[0] == "")
										{
											temp[0] = "0";
										}
										op_type = Convert.ToInt32(temp[0]);
										if(temp[1]=="")
										{
											temp[1] = "0";
										}
										ret = Convert.ToInt32(temp[1]);
									}
									intArray[1] = Convert.ToInt32(ret);
									intArray[0] =Convert.ToInt32(op_type);
								}
								else
								{
									// Case actions always use regex comparison with operation 0.
									// carray[1] must contain $, as in "245$a", which gives field
									// 245 and subfield a. A value without $ skips the line through
									// continue.
									intArray[0] = 0;
									intArray[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
									string subfield ="";
									string op ="";
									string[] l = carray[1].Split("$".ToCharArray());

									if(l.Length >1)
									{
										subfield = l[0];
										op = l[1];
									} else{
										continue;
									}

									sr_advanced[0] = "=" + subfield;
									sr_advanced[1] = op;
									string Target = carray[0].ToLower();
									switch(Target)
									{
										case "lowercase":
											string exp = "(.)(.*)";
											string exp1 = "$1lcase($+)";
											sr_advanced[2] = exp;
											sr_advanced[3] = exp1;
										break;
										case "uppercase":
											string exp2 = "(.)(.*)";
											string exp3 = "$1ucase($+)";
											sr_advanced[2] = exp2;
											sr_advanced[3] = exp3;
										break;
										case "titlecase":
											string exp4 = "(.)(.*)";
											string exp5 = "$1titlecase($2)";
											sr_advanced[2] = exp4;
											sr_advanced[3] = exp5;
										break;
										case "initialcase":
											string exp6 = "(.)(.)(.*)";
											string exp7 = "$1ucase($2)lcase($3)";
											sr_advanced[2] = exp6;
											sr_advanced[3] = exp7;
										break;
										case "initialcharactercase":
											string exp8 = "(^.)(.)";
											string exp9 = "$1ucase($2)";
											sr_advanced[2] = exp8;
											sr_advanced[3] = exp9;
										break;
									}
								}
								string filteredVal="";
								int holdit =0;
								// Only regular-expression edits get their replacement passed through
								// fixRegEx.
								if(intArray[1] == Convert.ToInt32(meedit60.meedit60.TextCompare.regex))
								{
									sr_advanced[3] = med.fixRegEx(sr_advanced[3]);
								}
								// The leading = is skipped to get the tag. LDR and numeric tags
								// below 10 go to Edit_ControlField, unless operation 103 sends
								// them to Advanced_Edit. All other tags, numeric or not, have $
								// stripped from the subfield code and go to Edit_Subfield, or to
								// Advanced_Edit for 103. For example, "=008" reaches
								// Edit_ControlField, while "=245" with "$a" reaches Edit_Subfield
								// with "a".
								if(helpers.IsNumeric(sr_advanced[0].Substring(1),"") || sr_advanced[0].Substring(1).ToLower()=="ldr")
								{
									if(sr_advanced[0].Substring(1).ToLower()=="ldr" || Convert.ToInt32(sr_advanced[0].Substring(1)) <10)
									{
										if(intArray[0]==103)
										{
											filteredVal = med.Advanced_Edit(ref buffer,ref sr_advanced,ref intArray, out holdit,true);
										}
										else
										{
											filteredVal = med.Edit_ControlField(ref buffer,ref sr_advanced,out holdit,true);
										}
									}
									else
									{
										if(sr_advanced[1].IndexOf("$")>-1)
										{
											sr_advanced[1] = sr_advanced[1].Replace("$","");
										}
										if(intArray[0]==103)
										{
											intArray[0]=103;
											filteredVal = med.Advanced_Edit(ref buffer,ref sr_advanced,ref intArray, out holdit,true);
										}
										else
										{
											filteredVal = med.Edit_Subfield(ref buffer,ref sr_advanced,ref intArray, out holdit,true);
										}
									}
								} else{
									if(sr_advanced[1].IndexOf("$")>-1)
									{
										sr_advanced[1] = sr_advanced[1].Replace("$","");
									}
									if(intArray[0]==103)
									{
										intArray[0]=103;
										filteredVal = med.Advanced_Edit(ref buffer,ref sr_advanced,ref intArray, out holdit,true);
									}
									else
									{
										filteredVal = med.Edit_Subfield(ref buffer,ref sr_advanced,ref intArray, out holdit,true);
									}
								}
								// As with replace, both a positive count and a non-blank result
								// are needed before buffer takes the edited text.
								if(holdit >0 && filteredVal.Trim().Length>0)
								{
									buffer = filteredVal;
								}
								Console.WriteLine("Edit Subfield Results:\n" + holdit.ToString() + " modifications were made.\n\n");
								break;
							// Takes criteria, subfield and data, then carray[4] as
							// "option|inverter" or as a single inverter with option 0, with empty
							// parts read as 0. Option 107 selects Remove_Subfield and any other
							// value selects Remove_Subfield_Text. The result line is printed only
							// when something was removed and the result is not blank.
							case "subfield_remove":
								criteria = carray[1];
								string subfield2 = carray[2];
								data = carray[3];
								int option2 = 0;
								int inverter = 0;
								int[] int2 = new int[2];
								int2[0] =0;
								string[] sr3 = new string[4];

								sr3[1]="".PadRight(2);
								sr3[3]="".PadRight(2);
								sr3[0] = "=" + criteria;
								sr3[1] = subfield2;
								sr3[2] = data;
								string[] t = carray[4].Split("|".ToCharArray());
								if(t.Length >1)
								{
									if(t[0]=="")
									{
										t[0]="0";
									}
									option2 = System.Convert.ToInt32(t[0]);
									if(t[1]=="")
									{
										t[1] ="0";
									}
									inverter = System.Convert.ToInt32(t[1]);
								} else{
									option2=0;
									inverter=System.Convert.ToInt32(t[0]);
								}
								int2[1]=inverter;
								int2[0] = option2;
								int output2 = 0;
								string res = "";
								if(int2[0]==107)
								{
									 res = med.Remove_Subfield(ref buffer,ref sr3,ref int2,out output2,true);
								} else
								{
									res = med.Remove_Subfield_Text(ref buffer,ref sr3,ref int2,out output2,true);
								}
								if(output2 > 0 && res.Trim().Length > 0)
								{
									Console.WriteLine("Delete Subfield Results:\n" + output2.ToString() + " modifications were made.\n\n");
								}
								break;
							// Takes field, second field value, an integer condition in carray[3],
							// the new value and an optional subfield. For LDR or numeric tags
							// below 10 the subfield is appended after |, so "008" with "x" becomes
							// "008|x", or "008|" when no subfield is given.
							case "editfield":
								string fieldVal2 ="", newSubfield ="";
								string newFieldVal="";
								int condition2=0;
								fieldVal = carray[1];
								fieldVal2 = carray[2];
								newFieldVal = carray[4];
								condition2= Convert.ToInt32(carray[3]);
								if(carray.Length>5)
								{
									newSubfield = carray[5];
								}
								if((helpers.IsNumeric(fieldVal,"") && Convert.ToInt32(fieldVal) <10) || fieldVal.ToLower()=="ldr")
								{
									fieldVal = fieldVal + "|" + newSubfield;
								}
								int filteredErrors = 0;
								string output3 = med.Edit_Field(ref buffer,ref fieldVal,ref fieldVal2,ref newFieldVal,condition2,out filteredErrors,true);
								if(filteredErrors > 0 && output3.Trim().Length > 0)
								{
									buffer = output3;
								}
								Console.WriteLine("Edit Field Process Complete\n" + filteredErrors.ToString() + " modifications made.");
								break;
							// carray[1] to carray[3] are read as integers and turned into
							// booleans, so 0 is off and any other number is on. OCLC and F3xx
							// default to off and the OCLC field to "001". RULESFILE is set only
							// when linked_data_profile.xml exists in the config folder, and sDest
							// is passed to BuildLinks along with the options.
							case "linkeddata":
								string VIAF ="99";
								string OCLC ="0";
								string Autosubject ="99";
								string LCSH = "99";
								string F3xx = "0";
								string LIMIT = "001";
								LCSH= carray[1];
								Autosubject= carray[2];
								VIAF=carray[3];
								if(carray.Length >4)
								{
									OCLC = carray[4];
								}
								if(carray.Length >5)
								{
									LIMIT = carray[5];
								}
								if(carray.Length >6)
								{
									F3xx = carray[6];
								}
								System.Collections.Hashtable holdings = new System.Collections.Hashtable();
								holdings["option1"] = LCSH;
								holdings["option2"] = Autosubject;
								holdings["option3"] = VIAF;
								holdings["option4"] = OCLC;
								holdings["option5"] = LIMIT;
								holdings["option6"] = F3xx;
								med.MARCEDIT_VERSION = "6.2";
								System.Collections.Hashtable options_ = new System.Collections.Hashtable();
								options_["VIAF"] = System.Convert.ToBoolean(System.Convert.ToInt32(holdings["option3"]));
								options_["VIAFINDEX"]="";
								options_["LCID"] = System.Convert.ToBoolean(System.Convert.ToInt32(holdings["option1"]));
								options_["OCLCWORKID"] = System.Convert.ToBoolean(System.Convert.ToInt32(holdings["option4"]));
								options_["AUTOSUBJECT"] = System.Convert.ToBoolean(System.Convert.ToInt32(holdings["option2"]));
								options_["OCLCFIELD"]=(string)holdings["option5"];
								options_["F3xx"] = System.Convert.ToBoolean(System.Convert.ToInt32(holdings["option6"]));
								options_["LIMITCOLLECTION"] = "";
								if(System.IO.File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
								{
									options_["RULESFILE"] = helpers.ConfigDataPath() + "linked_data_profile.xml";
								}
								string output__4 = med.BuildLinks(buffer,sDest,options_,true);
								if(output__4.Trim().Length >0)
								{
									buffer = output__4;
								}
								Console.WriteLine("Build Links Process has completed.\n");
								break;
							// Takes the pattern, an escape flag and a replace-if-found flag, then
							// optional if-not-present and always-add flags. If the always-add
							// value is missing or fails to parse, the catch keeps it at 0 while an
							// already parsed if-not-present stays set.
							case "buildnewfield":
								System.Collections.Hashtable info_ = new System.Collections.Hashtable();
								info_["pattern"] = "0";
								info_["isEscaped"]=0;
								info_["ReplaceIfFound"]=0;
								info_["ifNotPresent"]=0;
								info_["AlwayAdd"]=0;
								info_["pattern"]=carray[1];
								info_["isEscaped"]=Convert.ToInt32(carray[2]);
								info_["ReplaceIfFound"]=Convert.ToInt32(carray[3]);
								if(carray.Length>4)
								{
									try
									{
										info_["ifNotPresent"] = Convert.ToInt32(carray[4]);
										info_["AlwayAdd"] = Convert.ToInt32(carray[5]);
									} catch{}
								}
								System.Collections.ArrayList proxyParams = new System.Collections.ArrayList();
								string st = (string)info_["pattern"];
								// Collects the field references in the pattern for proxyParams:
								// any three characters in braces, optionally with $ and up to
								// eight subfield characters, optionally followed by .name(...).
								// The surrounding braces are trimmed, so "{245$a}" adds "245$a"
								// and "{100.upper()}" adds "100.upper()".
								string pp = @"(\{.{3}\$[^\}]{1,8}\.[a-z]*\([^{]*\)\})|(\{.{3}\.[a-z]*\([^{]*\)\})|(\{.{3}\$[^\}]{1,8}\})|(\{.{3}\})";
								foreach(System.Text.RegularExpressions.Match s1 in System.Text.RegularExpressions.Regex.Matches(st,pp))
								{
									proxyParams.Add(s1.ToString().Trim("{}".ToCharArray()));
								}
								info_["proxyParams"]=proxyParams;
								int pF =0;
								string ro = med.BuildNewField(buffer,info_,out pF,true);
								if(pF >0 && ro.Trim().Length >0)
								{
									buffer = ro;
								}
								Console.WriteLine("Build New Field Task has completed.\nCritiera: " + (string)info_["pattern"] + "\n" + pF.ToString() + " modifications have been made.");


								break;
							// carray[1] is a |-separated list of 0/1 flags read by position into
							// RDAFields, with position 16 taken as text for f040b. Without any |
							// the action does nothing. Positions past 16 are ignored, and a
							// non-number in positions 0 to 15 throws.
							case "rdahelper":
								meedit60.meedit60.RDAFields data_ = new meedit60.meedit60.RDAFields();
								if(carray[1].IndexOf("|")>-1)
								{
									string[] checkList = carray[1].Split("|".ToCharArray());
									for(int j=0; j < checkList.Length; j++)
									{
										switch(j)
										{
											case 0:
												data_.f336 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 1:
												data_.f337_338 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 2:
												data_.f344 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 3:
												data_.f344 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 4:
												data_.f346 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 5:
												data_.f347 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 6:
												data_.f380 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 7:
												data_.f381 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 8:
												data_.fQualified_Info = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 9:
												data_.f040 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 10:
												data_.f260 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 11:
												data_.dGMD = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 12:
												data_.fGMD = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 13:
												data_.fAbbrev = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 14:
												data_.f264_sign = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 15:
												data_.f502 = Convert.ToBoolean(Convert.ToInt32(checkList[j]));
											break;
											case 16:
												data_.f040b = checkList[j];
											break;
										}
									}
									// The abbreviation and field rule files are looked up by fixed
									// names in the config folder.
									string Abr = helpers.ConfigDataPath() + "rda_abbrev.txt";
									string Auth = helpers.ConfigDataPath() + "rda_fields.txt";
									int outputNum=0;
									med.AACR2TwoRDA(buffer,sDest,data_,Abr,Auth,out outputNum,true);
									buffer = sDest;

									Console.WriteLine("RDA Process has completed.");
								}
								break;
							// Builds the four-slot array from the criteria with =, the indicator
							// value in carray[2], an empty subfield and the action text in
							// carray[4]. Change_Indicators receives buffer by reference.
							case "indicator":
								criteria = carray[1];
								data = carray[3];
								string subfield3 = "";
								string ind = carray[2];
								string action = carray[4];
								string[] sr5 = new string[4];
								int output4 =0;
								sr5[1]="".PadRight(2);
								sr5[3]="".PadRight(2);
								sr5[0] = "=" + criteria;
								sr5[1] = ind;
								sr5[2] = subfield3;
								sr5[3] = action;
								med.Change_Indicators(ref buffer, ref sr5,out output4,true);
								break;
							// carray[1] to carray[9] are required: four source values, three
							// target values, then two integers. Indexes 10 to 14 optionally give
							// the instance (default 1), a value for valB[3], the
							// include-indicators flag, a time flag, and a flag stored as text in
							// valA[4]. An empty second source value becomes "**", and a nonzero
							// time flag becomes "True" in valB[4].
							case "swap":
								string swapA1 = carray[1];
								string swapA2 = carray[2];
								string swapA3 = carray[3];
								string swapA4 = carray[4];
								string swapB1 = carray[5];
								string swapB2 = carray[6];
								string swapB3 = carray[7];
								string data_ret ="";
								int cF = Convert.ToInt32(carray[8]);
								int lB = Convert.ToInt32(carray[9]);
								int instance =1;
								int includeIndicators=0;
								int time_ =0;
								int mk952 =0;
								if(carray.Length>=11)
								{
									instance=Convert.ToInt32(carray[10]);
								}
								if(carray.Length>=12)
								{
									data_ret = carray[11];
								}
								if(carray.Length>=13)
								{
									includeIndicators = Convert.ToInt32(carray[12]);
								}
								if(carray.Length>=14)
								{
									time_ = Convert.ToInt32(carray[13]);
								}
								if(carray.Length>=15)
								{
									mk952 = Convert.ToInt32(carray[14]);
								}
								string[] valA = new string[5];
								string[] valB = new string[5];
								int[] intVal = new int[4];
								int filtered_ = 0;
								valA[0] = swapA1;
								valA[1] = swapA2;
								valA[2] = swapA3;
								valA[3] = swapA4;
								valA[4] = mk952.ToString();
								if(valA[1].Length==0)
								{
									valA[1]="**";
								}
								valB[0] = swapB1;
								valB[1] = swapB2;
								valB[2] = swapB3;
								valB[3] = data_ret;
								if(time_==0)
								{
									valB[4] =false.ToString();
								} else{
									valB[4] =true.ToString();
								}

								intVal[0] = cF;
								intVal[1] = lB;
								intVal[2] = instance;
								intVal[3] = includeIndicators;
								string outputO1 = med.Swap_Fields(ref buffer,ref valA,ref valB,ref intVal,out filtered_,true);
								if(filtered_ >0 && outputO1.Trim().Length > 0)
								{
									buffer = outputO1;
								}
								Console.WriteLine("Swap Field Function Completed.\n" + filtered_.ToString() + " modifications were made.");

								break;
							// carray[1] is expected in the form field:c1:c2:c3:c4, and a value
							// with no colon prints a message and skips the line.
							// ConvertToDecimalDegrees receives the whole unsplit string, and
							// buffer changes only when it reports conversions.
							case "converttodecimal":
								if(carray[1] != "" && carray[1]!= null)
								{
									string[] coold = new string[4];
									string[] t2 = carray[1].Split(":".ToCharArray());
									if(t2.Length >1)
									{
										string dr = t2[0];
										coold[0]=t2[1];
										coold[1] = t2[2];
										coold[2] = t2[3];
										coold[3] = t2[4];
									} else{
										System.Console.WriteLine("Convert degrees to decimal degrees failed. Function requires the definition of a field and four coordinates.");
										continue;
									}
									int converted=0;
									string resulter = med.ConvertToDecimalDegrees(buffer,carray[1],out converted,true);
									if(converted >0)
									{
										buffer = resulter;
										Console.WriteLine("Convert to Decimal Degrees completed.\n" + converted.ToString() + " modifications made.");
									}
								} else{
									Console.WriteLine("Convert degrees to decimal degrees failed. Task provided no field data for evaluation.");
								}
								break;
							// Reads a tab-separated map file, named in carray[1], from the config
							// folder as UTF-8. A # line mentioning regex switches the key prefix
							// to #regex_ for every later line, while a # line mentioning basic
							// leaves the prefix as it is. The first value for a key wins, so after
							// a regex header the line "x\ty" is stored with key "#regex_x" and
							// value "y".
							case "cleansmartcharacters":
								System.Collections.Hashtable processor = new System.Collections.Hashtable();
								System.IO.StreamReader oz = new System.IO.StreamReader(helpers.ConfigDataPath() + carray[1] ,System.Text.Encoding.UTF8,false);

								string line="";
								string prefix ="";
								while(oz.Peek()> -1)
								{
									line = oz.ReadLine();
									if(line.Trim().Length >0)
									{
										if(line.StartsWith("#")==true && line.ToLower().IndexOf("basic")>-1)
										{
										} else{
											if(line.StartsWith("#") && line.ToLower().IndexOf("regex") >-1){
												prefix = "#regex_";
											}
										}
										if(line.IndexOf("\t")>-1)
										{
											string[] Split = line.Split("\t".ToCharArray());
											if(processor.ContainsKey(prefix + Split[0])==false)
											{
												processor.Add(prefix + Split[0],Split[1]);
											}
										}
									}
								}
								oz.Close();
								string output_ = "";
								int replaced = 0;
								bool processed = false;
								output_ = med.CleanSmartCharaters(buffer,processor,out processed,out replaced,true);
								// Buffer changes only when the cleaner reports that it processed
								// the text.
								if(processed)
								{
									buffer = output_;
									Console.WriteLine("Smart Character Clean-up has completed. Characters Changed: " + replaced.ToString());
								}
								break;
							// Buffer takes the result only when lines were removed and the output
							// is not blank.
							case "removeblanklines":
								int p=0;
								string responses = med.RemoveBlankLines(ref buffer,out p,true);
								if(p>0 && responses.Trim().Length > 0)
								{
									buffer = responses;
								}
								Console.WriteLine("Remove Blank Lines Processed.\n" + p.ToString() + " modifications made.");
								break;
							default:
								break;
						}
					}

				}
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// Flattens a task file into tab-joined lines for the TaskManager and records on it the
		/// files that some actions need. It keeps all non-# lines plus the #STARTLOOP:r,
		/// #STARTLOOP:x and #ENDLOOP markers, while a #OVERRIDE# line only sets OverrideBroker. A
		/// nested task_list contributes its own lines first, followed by the task_list line itself.
		/// An exception is printed, and the lines collected so far are returned.
		/// </summary>
		internal static System.Collections.Generic.List<string> ParseTaskList(string lpath, me_taskbroker.TaskManager taskBroker) 
		{
			System.Collections.Generic.List<string> holder = new System.Collections.Generic.List<string>();
			try
			{
				string data = "";
				
				System.Collections.ArrayList original_holder = new System.Collections.ArrayList();
				if (System.IO.Path.IsPathRooted(lpath))
				{
					// The path is rebuilt by plain concatenation with the task data folder, the
					// same form used for nested keys, so the final Remove matches the key its
					// caller added. The starting list's own path is not added here, only removed
					// at the end.
					lpath = helpers.TaskDataPath(false) + System.IO.Path.GetFileName(lpath);
				}
				else
				{
					lpath = helpers.TaskDataPath(false) + lpath;
				} 
				
				System.IO.StreamReader sr = new System.IO.StreamReader(lpath);
				while ((sr.Peek() > -1))
				{
					data = sr.ReadLine();
					if (data.Trim().Length > 0)
					{
						original_holder.Add(data);
					}
				}
				sr.Close();

				for (int i = 0; i < original_holder.Count; i++)
				{
					string start = (string)original_holder[i];

					if (start == "#OVERRIDE#")
					{
						taskBroker.OverrideBroker = true;
						continue;
					}

					if (start.StartsWith("#") == false || start.StartsWith("#STARTLOOP:r") || start.StartsWith("#STARTLOOP:x") || start.StartsWith("#ENDLOOP"))
					{
						// Here an empty answer only removes the placeholder, and the line is kept.
						while (System.Text.RegularExpressions.Regex.IsMatch(start, @"\{inputbox_[^}]*\}") == true)
						{
							string key = System.Text.RegularExpressions.Regex.Match(start, @"\{inputbox_[^}]*\}").ToString();
							string Holder = "";
							Console.WriteLine("Enter data for " + key.Replace("{inputbox_", "").Replace("}", ""));
							Holder = Console.ReadLine();
							start = start.Replace(key, Holder);
						}
						while (start.IndexOf("{current_file}") > -1)
						{
							start = start.Replace("{current_file}", Loaded_File);
						}
						// With no loaded file, the finally block removes the placeholder, which
						// also ends the loop after one pass.
						while (start.IndexOf("{current_filename}") > -1)
						{
							try
							{
								if (Loaded_File != null && Loaded_File.Trim().Length > 0)
								{
									start = start.Replace("{current_filename}", System.IO.Path.GetFileName(Loaded_File));
								}
							}
							catch { }
							finally
							{
								start = start.Replace("{current_filename}", "");
							}
						}
						string[] carray = start.Split("\t".ToCharArray());
						switch (carray[0].ToLower().Trim())
						{
							case "task_list":
								string Task_List = carray[2];
                                if (System.IO.Path.IsPathRooted(Task_List))
                                {
                                    Task_List = System.IO.Path.GetFileName(Task_List);
                                }

                                Task_List = helpers.TaskDataPath(false) + Task_List;

                                // A repeated list is reported and skipped without waiting for
                                // input, and the task_list line itself is still added below.
                                if (tasks_in_process.ContainsKey(Task_List))
                                {
                                    System.Console.WriteLine("You are attempting to run a task that is already running.\nTask: " + carray[1] + "\nThis task will not be run.  Click OK to continue.");
                                }
                                else
                                {
                                    tasks_in_process.Add(Task_List, carray[0]);
                                    if (System.IO.File.Exists(Task_List))
                                    {
										holder.AddRange(ParseTaskList(Task_List,taskBroker));
                                    }
                                }
                                break;
							// These actions only record file paths on the broker here; their lines
							// still pass through below for the broker to run.
							case "rdahelper":
								taskBroker.AbbrevFieldFile = helpers.ConfigDataPath() + "rda_fields.txt";
								taskBroker.AbbrevFile = helpers.ConfigDataPath() + "rda_abbrev.txt";
								break;
							case "cleansmartcharacters":
								taskBroker.SmartCharactersFile = helpers.ConfigDataPath() + carray[1];
								break;
							case "removeisbd":
								taskBroker.RemoveISBDFile = helpers.ConfigDataPath() + carray[1];
								break;
						}
					
						// Lines are rejoined with tabs after placeholder substitution, and no
						// field is changed otherwise.
						holder.Add(String.Join("\t",carray));
					}
				}
			}
			catch(Exception er)
			{
				Console.WriteLine(er.ToString());
			}
			tasks_in_process.Remove(lpath);
			return holder;
		}
		
		/// <summary>
		/// Broker of the run in progress, read by the record event handlers. _pTaskCount counts the
		/// records completed in that run.
		/// </summary>
		private static me_taskbroker.TaskManager _pTaskObject = null;
		private static int _pTaskCount = 0;
		/// <summary>
		/// Runs a task list through the TaskManager and writes the result to sDest. Input that
		/// helpers.IsMARC accepts is converted through mengine60 into a temporary file and
		/// converted back on output. Other input is passed as is, and the broker output is moved
		/// into place. sDest is replaced only when the broker returns true with at least one
		/// record, and failures while writing are ignored. With suppress false the status goes to
		/// the console; otherwise it goes to tmplog when one is given.
		/// </summary>
		internal static void RunTask(string sSource, string sDest, string lpath, bool suppress, string tmplog = null, bool bSilent = false)
		{
            bool isMARC = false;
			_pTaskCount = 0;
			Loaded_File = sSource;
            me_taskbroker.TaskManager taskBroker = new me_taskbroker.TaskManager();
            // The broker is stored before the handlers are attached, because both handlers read
            // it.
            _pTaskObject = taskBroker;
            taskBroker.StartedRecord += new me_taskbroker.ProcessedRecord(TaskBroker_StartedRecord);
            taskBroker.CompletedRecord += new me_taskbroker.ProcessedRecord(TaskBroker_CompletedRecord);

            var sqt = new System.Collections.Generic.List<string>();
			try
			{
				// Parsing may prompt for inputbox values before any record is touched.
				sqt.AddRange(ParseTaskList(lpath,taskBroker));
				System.Console.WriteLine("Task Processed: " + sqt.Count().ToString());
				if(sqt.Count() > 0)
				{
					string sSource_ = "";
                    if (helpers.IsMARC(sSource))
                    {
                        sSource_ = System.IO.Path.GetTempFileName();
                        mengine60.mengine60 m_engine = helpers.CreateMARCEngine();
                        int probability = 0;
                        m_engine.ReadMarc(ref sSource, ref sSource_, out probability);
                        isMARC = true;
                    } else
                    {
                        sSource_ = sSource;
                    }
					string of = "";
					int records =0;
					string errors_ ="";
					System.Collections.ArrayList os = new System.Collections.ArrayList();
                    // Each flattened line is split back into a string array, the form
                    // RunTaskBroker takes.
                    foreach (string holdT in sqt)
                    {
                        os.Add(holdT.Split("\t".ToCharArray()));
                    }
					// of receives the path of the edited output, errors_ the status text, and
					// records the number of records processed.
					bool do_edit = taskBroker.RunTaskBroker(sSource_,os,ref of,ref  errors_, ref records);
					TaskClass.TaskStatusMessage = errors_;
					if(do_edit && records > 0)
					{     
                        try
                        {
                            // The existing destination is deleted first because File.Move throws
                            // when the target already exists.
                            if (System.IO.File.Exists(sDest))
                            {
                                System.IO.File.Delete(sDest);
                            }
                            
                            if (isMARC)
                            {
                                mengine60.mengine60 m_engine = helpers.CreateMARCEngine();
                                int probability = 0;
                                m_engine.ReadMnemonic(ref of, ref sDest, out probability);
                            } else
                            {
                                System.IO.File.Move(of, sDest);
                            }
                        }
                        catch
                        {
                        }
					}
				}
			}
				
			catch(Exception er)
			{
				if(suppress==false)
				{
					Console.WriteLine(er.ToString());
				}
			}


			if(suppress==false)
			{
				if(TaskClass.TaskStatusMessage.Length >0)
				{
					TaskClass.TaskStatusMessage = "Your Task has completed.  Information about changes from the task are as follows:\n\n" + TaskClass.TaskStatusMessage;
					Console.WriteLine(TaskClass.TaskStatusMessage);
				} else{
					Console.WriteLine("Task has completed.");
				}
			} else{
				// In suppressed mode the status is only kept when a log path is supplied, and the
				// file is overwritten rather than appended.
				if(!string.IsNullOrEmpty(tmplog))
				{
					System.IO.StreamWriter svd = new System.IO.StreamWriter(tmplog,false);
					svd.WriteLine(TaskClass.TaskStatusMessage);
					svd.Close();
				}
			}
		}

		/// <summary>
		/// Announces a task as it starts, but only when the broker processes by file and names a
		/// current task.
		/// </summary>
		private static void TaskBroker_StartedRecord(object sender, EventArgs e)
        {
            if (_pTaskObject.ProcessByFile)
            {
                if (_pTaskObject.CurrentTaskProcess.Length > 0)
                {
                    Console.WriteLine(_pTaskObject.CurrentTaskProcess + " started processing.");
                }
            }
        }

        /// <summary>
        /// Counts every completed record. When processing by record, the third call prints "Record
        /// #: 3 has been completed."; in by-file mode it announces the finished task name instead.
        /// </summary>
        private static void TaskBroker_CompletedRecord(object sender, EventArgs e)
        {
            _pTaskCount++;

            if (_pTaskObject.ProcessByFile)
            {
                if (_pTaskObject.CurrentTaskProcess.Length > 0)
                {
                    Console.WriteLine(_pTaskObject.CurrentTaskProcess + " has been completed.");
                }
            }
            else
            {
                Console.WriteLine("Record #: " + _pTaskCount.ToString() + " has been completed.");
            }
        }

	}
}
