/*
 * Runs a command-line front end for record conversion, validation, reporting and linking. It turns
 * switches into one operation name plus settings, then sends that name to calls on mengine60,
 * meedit60 and marcvalidator objects, timing most of them and printing counts or error numbers.
 * Main scans args left to right: each switch either sets the process string or fills a setting,
 * and valued switches consume the next argument. With no arguments, or at -console, it prompts for
 * source, destination and break or make instead. One if/else chain then runs the branch for the
 * last operation switch seen, remapping the shared codepageID and breakType values before the
 * engine call. Private helpers resolve support folders, sniff binary records, quote child-process
 * arguments, walk folders into pipe-delimited file lists and chain engine calls to convert
 * character encodings.
 */
using System;
using ObjCRuntime;
using System.Linq;
using System.Text;
using mengine60;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections;
using AppKit;
using Foundation;
using System.Data;
using System.Xml;
using meedit60;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Static holder for the entry point and its helpers. Apart from icount, every setting lives in
    /// Main's locals, so each operation branch sees only the values the argument loop left behind.
    /// </summary>
    public static class cmarcedit
    {
        /// <summary>
        /// Running count of progress callbacks from the linking step. It is reset to 0 just before
        /// BuildLinks, so the first callback prints record 1 and a second run in the same process
        /// does not continue the old count.
        /// </summary>
        private static int icount;

		[DllImport("__Internal", EntryPoint = "xamarin_get_original_working_directory_path")]
		public static extern nint xamarin_get_original_working_directory_path();
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		public static void Main(string[] args)
        {

            // Relative names given to -s, -rules, -mxslt, -xslt and -d fall back to this launch
            // directory when they can't be found as given. The separator is appended once here so
            // later code can concatenate; for example /work plus in.mrc gives /work/in.mrc.
            var path = Runtime.OriginalWorkingDirectory;
            if (!path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                path += System.IO.Path.DirectorySeparatorChar.ToString();

			// Supplies IsMARC, IsNumeric, XSLTPath and CreateMEditObject to several branches. Some
			// branches call this object's IsMARC, while others call the private static IsMARC
			// declared at the end of this class.
			helpers objHelper = new helpers();
            // Records per output file for -split. -records replaces it through Convert.ToInt32, so
            // a non-numeric value there throws a FormatException before any operation starts.
            int iRecordCount = 1000;
            string Date_String = "";
            System.IO.FileInfo objFileInfo = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Builds year/month/day from the executable file's last write time, with no zero
            // padding. It is used only inside the banner text.
            Date_String = "" + objFileInfo.LastWriteTime.Year + "/" + objFileInfo.LastWriteTime.Month + "/" + objFileInfo.LastWriteTime.Day;

            string source = "", ext = "", rulesfile = "", mxslt = "", xslt = "", taskfile = "";
            bool PrettyPrint = false;

            string process = "";
            // Delimiter spec for -export_delimited: a comma-separated list whose first, second and
            // third entries fill slots 0, 2 and 3 of the export options array. It defaults to a
            // single tab character.
            string delim_options = "\t";
            bool bNormal = false;
            // Field used as the record identifier by the bibframe transform. -idfield replaces it,
            // and it is passed on as the idfield extra argument.
            string recid = "001";
            // Base URI handed to the bibframe transform as its baseuri argument unless -baseuri
            // replaces it.
            string bibframedest = "http://www.example.com";
            // options holds the comma list for -buildlinks. batch holds the -view buffer size as
            // text: a number, the word all, or the default 2000.
            string options = "", batch = "2000";
            // Encoding name used by break, marcxml and marctoxml to set a custom encoding; the
            // value marc8 means none is set. For -character it must be a source,destination pair,
            // so this default, which has no comma, makes that branch print usage.
            string breakType = "marc8";
            bool Recursive = false, bValidationClean = false;
            // Semicolon list of file-name endings used when -recursive collects files for join and
            // character. Matching is a case-sensitive EndsWith, so .mrc does not pick up a file
            // ending in .MRC.
            string extListing = ".mrc";
            // Banner printed in interactive mode and before help. It shows the version constant
            // and the date built above.
            string StartText = "***************************************************************\n" +
                "* MarcEdit " + clsGlobal.VERSION_NUMBER + " Application                         \n" +
                "* By Alex Brirerex                                                \n" +
                "* email: author@example.com\t\t\t\t\t\t\n" +
                "* Modified: " + Date_String + "                                \n" +
                "***************************************************************\n";

            int codepageID = 0;
            DateTime before, after;
            TimeSpan ts;
            // Shared engine used by most branches. marccount, fieldcount, export_delimited, view
            // and buildlinks create their own mengine60 instances, so switches applied to this
            // object, such as -pd or a custom encoding, do not reach those branches.
            mengine60.mengine60 obj = new global::mengine60.mengine60();
            // The attached handler is empty, so per-record progress from this engine is received
            // and dropped.
            obj.UpdateStatus += new mengine60.ProcessedRecord(ObjMarc_UpdateStatus);
            obj.IsCOM = true;
            int iErrNo = 0;
            int iRecords = 0;
            bool bBatch = false;
            bool bUsage = false;
            string mode = "tab";
            // Default codepage selector. Each branch remaps it: -raw sets 2, -marc8 sets 3 and
            // -utf8 sets 4 further down, and whichever of those appears last wins.
            codepageID = 1;



            // Switches are matched by exact, case-sensitive comparison, and unrecognised arguments
            // are skipped without a message. A valued switch reads args[i + 1] and advances i, so
            // the value is not tested as a switch on the next pass.
            if (args.Length != 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-pd")
                    {
                        // Set before any engine call, so it applies to every call made through
                        // obj. Engines created later in other branches do not get it.
                        obj.PanicDump = true;
                    }
                    else if (args[i] == "-dups?")
                    {
                        process = "dups?";
                    }
                    else if (args[i] == "-marccount")
                    {
                        process = "marccount";
                    } 
                    else if (args[i] == "-fieldcount")
                    {
                        process = "fieldcount";
                        // The catch absorbs the out-of-range read when -fieldcount is the last
                        // argument. In that case mode keeps its default of tab.
                        try
                        {
                            if (!args[i + 1].StartsWith("-"))
                            {
                                // Only tab, xml or html are taken as the report mode and consumed.
                                // Any other word that doesn't start with a dash is left for the
                                // loop to test on its next pass, and mode stays tab.
                                switch (args[i + 1])
                                {
                                    case "tab":
                                        mode = "tab";
                                        i += 1;
                                        break;
                                    case "xml":
                                        mode = "xml";
                                        i += 1;
                                        break;
                                    case "html":
                                        mode = "html";
                                        i += 1;
                                        break;
                                    default:
                                        break;
                                }

                                
                            }
                        } catch { }
                    }
                    else if (args[i] == "-filter")
                    {
                        // Replaces the default .mrc suffix list with a semicolon list such as
                        // .mrc;.dat, used when -recursive gathers files.
                        extListing = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-recursive")
                    {
                        Recursive = true;
                    }
                    else if (args[i] == "-validate")
                    {
                        process = "validate";
                    }
                    else if (args[i] == "-batch")
                    {
                        bBatch = true;
                    }
                    else if (args[i] == "-filter")
                    {
                        extListing = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-ext")
                    {
                        ext = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-clean")
                    {
                        // Turns on cleaning in the validator calls: CheckFile for binary input,
                        // ValidateMnemonic for other input.
                        bValidationClean = true;
                        i += 1;
                    }
                    else if (args[i] == "-buffer")
                    {
                        // Stored as text and read only by the view branch, where it is either a
                        // positive count of characters or the word all.
                        batch = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-silent")
                    {

                    }
                    else if (args[i] == "-pretty")
                    {
                        PrettyPrint = true;
                    }
                    else if (args[i] == "-collections")
                    {
                        process = "collections";
                    }
                    else if (args[i] == "-view")
                    {
                        process = "view";
                    }
                    else if (args[i] == "-rules")
                    {
                        rulesfile = args[i + 1];
                        // If the name isn't found as given but exists under the launch directory,
                        // that full path is used. Otherwise the name is kept as typed, and the
                        // branch's own File.Exists checks decide what happens.
                        if (!System.IO.File.Exists(rulesfile))
                        {
                            if (System.IO.File.Exists(path + rulesfile))
                                rulesfile = path + rulesfile;
                        }
                        i += 1;
                    }
                    else if (args[i] == "-s")
                    {
                        source = args[i + 1];
                        // Same fallback as -rules: a source that exists as given is used
                        // unchanged, for example /data/in.mrc; otherwise /work/in.mrc is tried
                        // when it exists.
                        if (!System.IO.File.Exists(source))
                        {
                            if (System.IO.File.Exists(path + source))
                                source = path + source;
                        }
                        i += 1;
                    }
                    else if (args[i] == "-mxslt")
                    {
                        // Unlike -s and -rules, a stylesheet found in neither place stops the
                        // program right here with a message.
                        mxslt = args[i + 1];
                        if (!System.IO.File.Exists(mxslt))
                        {
                            if (System.IO.File.Exists(path + mxslt))
                            {
                                mxslt = path + mxslt;
                            }
                            else
                            {
                                System.Console.WriteLine(mxslt + " was unable to be located.  Stopping.");
                                return;
                            }
                            i += 1;
                        }

                    }
                    else if (args[i] == "-xslt")
                    {
                        // Stylesheet for the xml, marctoxml and xmltomarc branches. A missing file
                        // stops the program in the same way as -mxslt.
                        xslt = args[i + 1];
                        if (!System.IO.File.Exists(xslt))
                        {
                            if (System.IO.File.Exists(path + xslt))
                            {
                                xslt = path + xslt;
                            }
                            else
                            {
                                System.Console.WriteLine(xslt + " was unable to be located.  Stopping.");
                                return;
                            }
                            i += 1;
                        }
                    }
                    else if (args[i] == "-d")
                    {
                        // A bare name, or one whose folder doesn't exist, is placed under the
                        // launch directory; for example out.mrk becomes /work/out.mrk. File.Create
                        // then creates or empties the destination while the arguments are being
                        // parsed, before any operation runs. Errors, such as a name that is a
                        // folder, are swallowed and the name is kept.
                        ext = args[i + 1];
                        try
                        {
                            var filePath = System.IO.Path.GetDirectoryName(ext);
                            if (String.IsNullOrEmpty(filePath) || !System.IO.Directory.Exists(filePath))
                            {
                                ext = path + ext;
                            }

                            System.IO.File.Create(ext).Close();
                        }
                        catch { }
                        i += 1;
                    }
                    else if (args[i] == "-export_delimited")
                    {
                        process = "export_delimited";
                    }
                    else if (args[i] == "-D" | args[i] == "-delimiter")
                    {
                        // The value is split on commas later by the export branch; a literal
                        // backslash-t entry there becomes a tab character.
                        delim_options = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-normalize")
                    {
                        // Passed to the export as slot 1 of its options array, as the text True or
                        // False.
                        bNormal = true;
                    }
                    else if (args[i] == "-notask")
                    {
                        // Selects the task branch and stores the task file path that is handed to
                        // the child process.
                        process = "task";
                        taskfile = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-bibframe")
                    {
                        process = "bibframe";
                    }
                    else if (args[i] == "-baseuri")
                    {
                        bibframedest = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-idfield")
                    {
                        recid = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-output")
                    {
                        string outputType = args[i + 1];
                        i += 1;
                    }
                    else if (args[i] == "-buildlinks")
                    {
                        process = "buildlinks";
                    }
                    else if (args[i] == "-options")
                    {
                        // Holds the comma list of linking keys that the buildlinks branch splits,
                        // such as lcid,viaf:lc,oclcworkid:001.
                        options = args[i + 1];
                    }
                    else if (args[i] == "-break")
                    {
                        process = "break";
                    }
                    else if (args[i] == "-encoding")
                    {
                        // Encoding name for most branches. For -character it is a pair such as
                        // 1252,utf8 that gives the source and destination encodings.
                        breakType = args[i + 1];
                        i += 1;

                    }
                    else if (args[i] == "-make")
                    {
                        process = "make";
                    }
                    else if (args[i] == "-marcxml")
                    {
                        process = "marcxml";
                    }
                    else if (args[i] == "-xmlmarc")
                    {
                        process = "xmlmarc";
                    }
                    else if (args[i] == "-marctoxml")
                    {
                        process = "marctoxml";
                    }
                    else if (args[i] == "-xmltomarc")
                    {
                        process = "xmltomarc";
                    }
                    else if (args[i] == "-json2marc")
                    {
                        process = "json2marc";
                    }
                    else if (args[i] == "-marc2json")
                    {
                        process = "marc2json";
                    } 
                    else if (args[i] == "-xml")
                    {
                        process = "xml";
                    }
                    else if (args[i] == "-xml2json")
                    {
                        process = "xml2json";
                    }
                    else if (args[i] == "-split")
                    {
                        process = "split";
                    }
                    else if (args[i] == "-join")
                    {
                        process = "join";
                    }
                    else if (args[i] == "-character")
                    {
                        process = "character";
                    }
                    else if (args[i] == "-raw")
                    {
                        // The three codepage switches overwrite one another, so only the last of
                        // -raw, -marc8 or -utf8 counts.
                        codepageID = 2;
                    }
                    else if (args[i] == "-utf8")
                    {
                        codepageID = 4;
                    }
                    else if (args[i] == "-marc8")
                    {
                        codepageID = 3;
                    }
                    else if (args[i] == "-records")
                    {
                        // Only the split branch reads this count.
                        iRecordCount = System.Convert.ToInt32(args[i + 1]);
                        i += 1;
                    }
                    else if (args[i] == "-recursive")
                    {
                        Recursive = true;
                    }
                    else if (args[i] == "-console")
                    {
                        
						// Interactive prompts run here, and break leaves the for loop, so
						// arguments after -console are ignored while switches before it keep their
						// effect. If an earlier switch already set process, the prompt loop is
						// skipped; otherwise only break or make is accepted.
						Console.Write(StartText);
						Console.Write("Source File: ");
						source = Console.ReadLine();
						Console.Write("Destination File: ");
						ext = Console.ReadLine();

						while (process.Length == 0)
						{
							Console.Write("Type of operation: (break/make): ");
							process = Console.ReadLine().Trim();
							if (process != "break" && process != "make")
							{
								Console.WriteLine("You must enter \"make\" or \"break\"...\n");
								process = "";
							}
						}

						break;
                    }
                    else if (args[i] == "-help" | args[i] == "-h")
                    {
                        
						// Help prints the banner and the switch list, then returns without running
						// any operation, wherever -help appears in the arguments.
						Console.Write(StartText);
                        Console.WriteLine("Arguments:");
                        Console.WriteLine("\t-console:\tStarts the console mode without arguments on a MacOS");
						Console.WriteLine("\t-s:\tPath to file to be processed.\n\t\t\tIf calling the join utility, source must be files \n\t\t\tdelimited by the \";\" character");
						Console.WriteLine("\t-d:\tPath to destination file.\n\t\t\t  If call the split utility, dest should specify a folder \n\t\t\twhere split files will be saved.\n\t\t\tIf this folder doesn't exist, one will be created.");
                        Console.WriteLine("\t-export_delimited:\tExport Tab Delimited Records function");
                        Console.WriteLine("\t-D or -delimiter:\tSet the delimiter.  \n\t\t[format]delimiter1,[delimiter2],[delimiter3] \n\t\t[options: \t = tab, [character]");
                        Console.WriteLine("\t-normalize:\tSets the normalization options when exporting tab delimited data.  This is turn off by default");
                        Console.WriteLine("\t-rules:\tRules file for the MARC Validator or Linked Data Tool or export_delimited (depending on context).");
                        Console.WriteLine("\t-view:\t View the specified file.  Use -buffer to designate # of bytes, and -pretty to output as mnemonic");
                        Console.WriteLine("\t-buffer:\t [optional] sets buffer used for -view.  Default is 2000 bytes");
                        Console.WriteLine("\t-pretty:\t [optional] sets mnemonic output for all file types (if possible) when using view.");
                        Console.WriteLine("\t-mxslt:\tPath to the MARCXML XSLT file.");
                        Console.WriteLine("\t-xslt:\tPath to the XML XSLT file.");
                        Console.WriteLine("\t-batch:\tSpecifies Batch Processing Mode");
                        Console.WriteLine("\t-encoding:\tSpecifies the file encoding when translating to UTF8 or XML.  Must be a windows codepage");
                        Console.WriteLine("\t-character:\tSpecifies character conversion mode.");
                        Console.WriteLine("\t-recursive:\tSpecifies recursive processing of subdirectories");
                        Console.WriteLine("\t-break:\tSpecifies MarcBreaker algorithm");
                        Console.WriteLine("\t-make:\tSpecifies MarcMaker algorithm");
                        Console.WriteLine("\t-marcxml:\tSpecifies MARCXML algorithm");
                        Console.WriteLine("\t-xmlmarc:\tSpecifics the MARCXML to MARC algorithm");
                        Console.WriteLine("\t-marctoxml:\tSpecifies MARC to XML algorithm");
                        Console.WriteLine("\t-xmltomarc:\tSpecifies XML to MARC algorithm");
                        Console.WriteLine("\t-xml:\tSpecifies the XML to XML algorithm");
                        Console.WriteLine("\t-xml2json:\tSpecifies the XML to Json algorithm");
                        Console.WriteLine("\t-marc2json:\tSpecifies the MARC 2 JSON algorithm");
                        Console.WriteLine("\t-json2marc:\tSpecifies the JSON 2 MARC algorithm");
                        Console.WriteLine("\t-validate:\tSpecifies the MARCValidator algorithm.  If -rules options is present, validation validates against rules.  Without, it validates structure");
                        Console.WriteLine("\t-clean:\tIf present with the -validate option, the program will clean invalid records from the file.  If not set, the program will just return structure errors.");
						Console.WriteLine("\t-task:\tPath of a task file to run.  Must have a -s and -d values defined");
                        Console.WriteLine("\t-join:\tSpecifies join MARC File algorithm");
                        Console.WriteLine("\t-split:\tSpecifies split MARC File algorithm");
                        Console.WriteLine("\t-filter:\tSemicolon list of extensions [used with join, character]");
                        Console.WriteLine("\t-records:\tSpecifies number of records per file [used with split command].");
                        Console.WriteLine("\t-raw:\t[Optional] Turns of mnemonic processing (returns raw data)");
                        Console.WriteLine("\t-utf8:\t[Optional] Turns on UTF-8 processing");
                        Console.WriteLine("\t-marc8:\t[Optional] Turns on MARC-8 processing");
                        Console.WriteLine("\t-pd:\t[Optional] When a Malformed record is encountered, it will modify the process from a stop process to one where an error is simply noted and a stub note is added to the result file.");
                        Console.WriteLine("\t-bibframe:\tSpecifies the current bibframe transformation.  Currently, bibframe2.\n\t\tExample: >>cmarcedit.exe -s [yourfile] -d [output file] -bibframe -idfield 001 -baseuri http://www.example.com \n-output rdfxml");
                        Console.WriteLine("\t-idfield:\t[Optional] Pairs with the bibframe conversion, sets the id field.  Defaults to 001.  Can be a field and subfield combination: i.e.: 035$a");
                        Console.WriteLine("\t-baseuri:\t[Optional] Pairs with the bibframe conversion, sets the base uri.  Defaults to example.com");
                        Console.WriteLine("\t-output:\t[Optional] Pairs with the bibframe conversion, sets schema output. Valid values: rdfxml");
                        Console.WriteLine("\t-collections:\tPrints available collections being processed by the linked data tool.");
                        Console.WriteLine("\t-buildlinks:\tSpecifies the Semantic Linking algorithm\nThis function needs to be paired with the -options parameter");
                        Console.WriteLine("\t-options\tSpecifies linking options to use: example: lcid,viaf:lc,oclcworkid:001,autodetect,3xx\t\tlcid: utilizes id.loc.gov to link 1xx/7xx data\n\t\tautodetect: autodetects subjects and links to know values\n\t\toclcworkid: inserts link to oclc work id if present\n\t\t3xx: autodetects values in 3xx fields and links to known values\n\t\tviaf: linking 1xx/7xx using viaf.  Specify index after colon. If no index is provided, lc is assumed.\n\t\t\tVIAF Index Values:\n\t\t\tall -- all of viaf\n\t\t\tnla -- Australia's national index\n\t\t\tvlacc -- Belgium's Flemish file\n\t\t\tlac -- Canadian national file\n\t\t\tbnc -- Catalunya\n\t\t\tnsk -- Croatia\n\t\t\tnkc -- Czech.\n\t\t\tdbc -- Denmark (dbc)\n\t\t\tegaxa -- Egypt\n\t\t\tbnf -- France (BNF) \n\t\t\tsudoc -- France (SUDOC)\n\t\t\tdnb -- Germany\n\t\t\tjpg -- Getty (ULAN)\n\t\t\tbnc+bne -- Hispanica\n\t\t\tnszl -- Hungary\n\t\t\tisni -- ISNI\n\t\t\tndl -- Japan (NDL) \n\t\t\tnli -- Israel \n\t\t\ticcu -- Italy \n\t\t\tLNB -- Latvia \n\t\t\tLNL -- Lebannon \n\t\t\tlc -- LC (NACO)\n\t\t\tnta -- Netherlands\n\t\t\tbibsys -- Norway\n\t\t\tperseus -- Perseus\n\t\t\tnlp -- Polish National Library\n\t\t\tnukat -- Poland (Nukat)\n\t\t\tptbnp -- Portugal\n\t\t\tnlb -- Singapore\n\t\t\tbne -- Spain\n\t\t\tselibr -- Sweden\n\t\t\tswnl -- Swiss National Library\n\t\t\tsrp -- Syriac\n\t\t\trero -- Swiss RERO\n\t\t\trsl -- Russian \n\t\t\tbav -- Vatican\n\t\t\twkp -- Wikipedia\n");
                        Console.WriteLine("\t-help:\tReturns usage information");
                        return;
                    }
                }
            }
            else
            {
                
				// With no arguments, the same interactive prompts collect the source, the
				// destination and a break or make choice.
				Console.Write(StartText);
				Console.Write("Source File: ");
				source = Console.ReadLine();
				Console.Write("Destination File: ");
				ext = Console.ReadLine();

				while (process.Length == 0)
				{
					Console.Write("Type of operation: (break/make): ");
					process = Console.ReadLine().Trim();
					if (process != "break" && process != "make")
					{
						Console.WriteLine("You must enter \"make\" or \"break\"...\n");
						process = "";
					}
				}
			}
            // From here on exactly one branch runs, chosen by the final value of process; any
            // value not listed falls through to the error message at the end.
            Console.WriteLine("Beginning Process...");
            if (process == "break")
            {
                before = System.DateTime.Now;

                // In batch mode BatchProcess returns the number of files generated. Only a
                // positive count is reported as success; zero or a negative count prints iErrNo.
                if (bBatch)
                {
                    iRecords = obj.BatchProcess(ref source, ref ext, mengine60.mengine60.BATCH_FUNCTIONS.MARC8_to_Mnemonic, out iErrNo);
                    after = System.DateTime.Now;
                    if (iRecords > 0)
                    {
                        ts = after.Subtract(before);
                        if (obj.COMOutput != "")
                            Console.WriteLine(obj.COMOutput);
                        Console.WriteLine(iRecords.ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");

                    }
                    else
                    {
                        Console.WriteLine("An error occurred during the batch process.\nError Number: " + iErrNo.ToString());
                        Console.WriteLine("You can use the -pd switch to force output of malformed data");
                    }



                }
                else
                {
                    // This branch has its own mapping: -marc8 (3) becomes 5, -utf8 (4) stays 4,
                    // and -raw (2) or the default (1) become 1. So -marc8 here passes 5 to
                    // ReadMarc, while the other branches send -marc8 as 3 and -utf8 as 2.
                    if (codepageID == 3)
                    {
                        codepageID = 5;
                    }
                    else if (codepageID == 4)
                    {
                        codepageID = 4;
                    }
                    else
                    {
                        codepageID = 1;
                    }

                    // A custom encoding is only applied when -utf8 was given and -encoding named
                    // something other than marc8. If Encoding.GetEncoding rejects the name, the
                    // program prints a message and stops before ReadMarc runs.
                    if (codepageID == 4 & breakType != "marc8")
                    {
                        try
                        {
                            var e = System.Text.Encoding.GetEncoding(breakType);
                            obj.UserDefined_Encoding = e;
                        }
                        catch
                        {
                            Console.WriteLine("Provided encoding: " + breakType + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                            return;
                        }
                    }

                    // ReadMarc returns a record count and an error number. A positive error number
                    // wins; with no error, a count of zero is still reported as a failure.
                    iRecords = obj.ReadMarc(ref source, ref ext, out iErrNo, codepageID);
                    after = System.DateTime.Now;
                    if (iErrNo > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                        Console.WriteLine("You can use the -pd switch to force output of malformed data");
                    }
                    else
                    {
                        ts = after.Subtract(before);

                        if (obj.COMOutput != "")
                            Console.WriteLine(obj.COMOutput);
                        if (iRecords > 0)
                        {
                            Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                        }
                        else
                        {
                            Console.WriteLine("An error has occurred while processing your file.\nYou can use the -pd switch to force output of malformed data");
                        }
                    }
                }
            }
            else if (process == "marcxml")
            {
                before = System.DateTime.Now;
                if (bBatch)
                {
                    // Here the custom encoding depends only on -encoding; the codepage switches
                    // play no part in the marcxml branch.
                    if (breakType != "marc8")
                    {
                        try
                        {
                            var e = System.Text.Encoding.GetEncoding(breakType);
                            obj.UserDefined_Encoding = e;
                        }
                        catch
                        {
                            Console.WriteLine("Provided encoding: " + breakType + " is not valid.  Valid codepages are found in the " +
                                "Windows Knowledge-Base...stopping");
                            return;
                        }
                    }

                    iRecords = obj.BatchProcess(ref source, ref ext, mengine60.mengine60.BATCH_FUNCTIONS.MARC8_to_MARCXML, out iErrNo);
                    after = System.DateTime.Now;
                    if (iRecords > 0)
                    {
                        ts = after.Subtract(before);
                        Console.WriteLine(iRecords.ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");

                    }
                    else
                    {
                        Console.WriteLine("An error occurred during the batch process.\nError Number: " + iErrNo.ToString());
                    }

                }
                else
                {
                    if (breakType != "marc8")
                    {
                        try
                        {
                            var e = System.Text.Encoding.GetEncoding(breakType);
                            obj.UserDefined_Encoding = e;
                        }
                        catch
                        {
                            Console.WriteLine("Provided encoding: " + breakType + " is not valid.  Valid codepages are found in the " +
                                "Windows Knowledge-Base...stopping");
                            return;
                        }
                    }

                    // Success is judged by iErrNo alone, so a zero record count with no error is
                    // still printed as processed.
                    iRecords = obj.ReadMARCXML(ref source, ref ext, true, out iErrNo);
                    after = System.DateTime.Now;

                    if (iErrNo > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                    }
                    else
                    {
                        ts = after.Subtract(before);

                        if (obj.COMOutput != "")
                            Console.WriteLine(obj.COMOutput);
                        Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }
            }
            else if (process == "xmlmarc")
            {
                before = System.DateTime.Now;
                if (bBatch)
                {

                    iRecords = obj.BatchProcess(ref source, ref ext, ref mxslt, mengine60.mengine60.BATCH_FUNCTIONS.MARC8_to_MARCXML, out iErrNo);
                    after = System.DateTime.Now;
                    if (iRecords > 0)
                    {
                        ts = after.Subtract(before);
                        Console.WriteLine(iRecords.ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");

                    }
                    else
                    {
                        Console.WriteLine("An error occurred during the batch process.\nError Number: " + iErrNo.ToString());
                    }

                }
                else
                {
                    // Common mapping used by xmlmarc, marctoxml, xmltomarc and make: -marc8 stays
                    // 3, -utf8 becomes 2, and anything else becomes 1. For example, -utf8 -xmlmarc
                    // calls ReadMARCXMLtoMARC with 2.
                    if (codepageID == 3)
                    {
                        codepageID = 3;
                    }
                    else if (codepageID == 4)
                    {
                        codepageID = 2;
                    }
                    else
                    {
                        codepageID = 1;
                    }

                    iRecords = obj.ReadMARCXMLtoMARC(ref source, ref ext, ref mxslt, false, out iErrNo, codepageID);
                    after = System.DateTime.Now;
                    if (iErrNo > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                    }
                    else
                    {
                        ts = after.Subtract(before);
                        Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }

            }
            else if (process == "xml")
            {
                before = System.DateTime.Now;
                // The xml branch has no batch mode. It passes the -xslt stylesheet and a null
                // final argument to the engine.
                iRecords = obj.ReadXMLtoXML(ref source, ref ext, ref xslt, out iErrNo, null);
                after = System.DateTime.Now;
                if (iErrNo > 0)
                {
                    Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                }
                else
                {
                    ts = after.Subtract(before);
                    Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                }
            }
            else if (process == "marctoxml")
            {
                before = System.DateTime.Now;
                // Same codepage mapping as xmlmarc, applied before the encoding check so both
                // values are ready for either path.
                if (codepageID == 3)
                {
                    codepageID = 3;
                }
                else if (codepageID == 4)
                {
                    codepageID = 2;
                }
                else
                {
                    codepageID = 1;
                }

                if (breakType != "marc8")
                {
                    try
                    {
                        var e = System.Text.Encoding.GetEncoding(breakType);
                        obj.UserDefined_Encoding = e;
                    }
                    catch
                    {
                        Console.WriteLine("Provided encoding: " + breakType + " is not valid.  Valid codepages are found in the " +
                            "Windows Knowledge-Base...stopping");
                        return;
                    }
                }

                // In batch mode source must be a folder, and ext changes meaning: it becomes a
                // semicolon list of suffixes that select which files in that folder to convert.
                if (bBatch)
                {
                    iRecords = 0;
                    string[] sArray;
                    string sFileSelect = "";
                    iErrNo = 0;
                    if (!System.IO.Directory.Exists(source))
                    {
                        iRecords = -1;
                    }

                    string sSep = System.IO.Path.DirectorySeparatorChar.ToString();
                    try
                    {
                        // The separator is appended first so the processed_files output folder is
                        // created inside source and not beside it.
                        if (!source.EndsWith(sSep))
                            source += sSep;
                        System.IO.Directory.CreateDirectory(source + "processed_files");
                    }
                    catch (System.Exception e)
                    {
                        iRecords = -1;
                        System.Console.WriteLine(e.ToString());
                        return;
                    }

                    // An empty ext splits into a single empty entry, which selects every file.
                    // Otherwise matching ignores case: with .mrc;.dat, a file named A.MRC matches.
                    sArray = ext.Split(";".ToCharArray());
                    foreach (string fx in System.IO.Directory.GetFiles(source))
                    {
                        sFileSelect = "";
                        if (sArray.Length == 1 && sArray[0] == "")
                        {
                            sFileSelect = fx;
                        }

                        if (sFileSelect.Length == 0)
                        {
                            foreach (String sExt in sArray)
                            {
                                if (fx.ToLower().EndsWith(sExt.ToLower()))
                                {
                                    sFileSelect = fx;
                                    break;
                                }
                            }
                        }

                        string fo = "";

                        if (sFileSelect != "")
                        {
                            // Each selected file is written to source/processed_files under its
                            // base name with .xml; for example /in/A.MRC gives
                            // /in/processed_files/A.xml.
                            fo = source + "processed_files" + sSep + System.IO.Path.GetFileNameWithoutExtension(fx) + ".xml";
                            // Record counts are summed across files, while iErrNo keeps only the
                            // last file's error number, and that value decides the final message.
                            iRecords += obj.ReadMARCtoXML(ref sFileSelect, ref fo, ref xslt, false, out iErrNo);
                        }
                    }
                }
                else
                {
                    iRecords = obj.ReadMARCtoXML(ref source, ref ext, ref xslt, false, out iErrNo);
                }
                after = System.DateTime.Now;
                if (iErrNo > 0)
                {
                    Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                }
                else
                {
                    ts = after.Subtract(before);
                    Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                }


            }
            else if (process == "xmltomarc")
            {
                string[] sArray;
                string sFileSelect = "";

                before = System.DateTime.Now;
                // Same codepage mapping as the other XML branches; ReadXMLtoMARC receives it as
                // its last argument.
                if (codepageID == 3)
                {
                    codepageID = 3;
                }
                else if (codepageID == 4)
                {
                    codepageID = 2;
                }
                else
                {
                    codepageID = 1;
                }
                if (bBatch)
                {
                    iRecords = 0;
                    sArray = ext.Split(";".ToCharArray());
                    iErrNo = 0;
                    if (!System.IO.Directory.Exists(ext))
                    {
                        iRecords = -1;
                        return;
                    }

                    string sSep = System.IO.Path.DirectorySeparatorChar.ToString();
                    try
                    {
                        if (!source.EndsWith(sSep))
                            source += sSep;
                        System.IO.Directory.CreateDirectory(source + "processed_files");
                    }
                    catch (System.Exception e)
                    {
                        iRecords = -1;
                        System.Console.WriteLine(e.ToString());
                        return;
                    }



                    foreach (string fx in System.IO.Directory.GetFiles(source))
                    {


                        sFileSelect = "";
                        if (sArray.Length == 1 && sArray[0] == "")
                        {
                            sFileSelect = fx;
                        }

                        if (sFileSelect.Length == 0)
                        {
                            foreach (String sExt in sArray)
                            {
                                if (fx.ToLower().EndsWith(sExt.ToLower()))
                                {
                                    sFileSelect = fx;
                                    break;
                                }
                            }
                        }

                        string fo = "";

                        if (sFileSelect != "")
                        {
                            fo = source + "processed_files" + sSep + System.IO.Path.GetFileNameWithoutExtension(fx) + ".xml";
                            iRecords += obj.ReadXMLtoMARC(ref source, ref ext, ref xslt, ref mxslt, false, out iErrNo, codepageID);
                        }
                    }
                }

                else
                {
                    // Takes both the -xslt and the -mxslt stylesheet paths.
                    iRecords = obj.ReadXMLtoMARC(ref source, ref ext, ref xslt, ref mxslt, false, out iErrNo, codepageID);
                }

                after = System.DateTime.Now;
                if (iErrNo > 0)
                {
                    Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                }
                else
                {
                    ts = after.Subtract(before);
                    Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                }
            }
            else if (process == "make")
            {
                before = System.DateTime.Now;
                if (bBatch)
                {
                    // Batch make mirrors batch break and uses the Mnemonic_to_MARC8 function. A
                    // positive file count means success.
                    iRecords = obj.BatchProcess(ref source, ref ext, mengine60.mengine60.BATCH_FUNCTIONS.Mnemonic_to_MARC8, out iErrNo);
                    after = System.DateTime.Now;
                    if (iRecords > 0)
                    {
                        ts = after.Subtract(before);
                        Console.WriteLine(iRecords.ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");

                    }
                    else
                    {
                        Console.WriteLine("An error occurred during the batch process.\nError Number: " + iErrNo.ToString());
                    }
                }
                else
                {
                    if (codepageID == 3)
                    {
                        codepageID = 3;
                    }
                    else if (codepageID == 4)
                    {
                        codepageID = 2;
                    }
                    else
                    {
                        codepageID = 1;
                    }

                    // ReadMnemonic is the engine call this make path uses; the remapped codepage
                    // is passed as its fourth argument.
                    iRecords = obj.ReadMnemonic(ref source, ref ext, out iErrNo, codepageID);
                    after = System.DateTime.Now;
                    if (iErrNo > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                    }
                    else
                    {
                        ts = after.Subtract(before);
                        Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }
            }
            else if (process == "xml2json")
            {
                before = System.DateTime.Now;

                // The return value is not kept. Any non-zero error number, including a negative
                // one, counts as failure here, whereas most other branches test for greater than
                // zero.
                obj.ReadXMLtoJSON(ref source, ref ext, out iErrNo);
                after = System.DateTime.Now;
                if (iErrNo != 0)
                {
                    Console.WriteLine("An error occurred during the process.\nError Number: " + iErrNo.ToString());
                }
                else
                {
                    ts = after.Subtract(before);
                    Console.WriteLine("Records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                }
            }
            else if (process == "json2marc")
            {
                if (bUsage)
                {
                    Console.WriteLine("Usage: cmarcedit.exe -json2marc\n\t-s: Required: Source File\n\t-d: Destination File" +
                        "\n\t-pd: [Optional] -- stops process on marc error");
                    return;
                }

                before = System.DateTime.Now;
                // JSON input is turned into records with the standard engine, and the count and
                // error number are handled like the other single-file conversions.
                iRecords = obj.ReadJSONtoMARC(ref source, ref ext, out iErrNo);
                after = System.DateTime.Now;
                if (iErrNo > 0)
                {
                    Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                }
                else
                {
                    ts = after.Subtract(before);
                    Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                }
            }
            else if (process == "marc2json")
            {
                if (bUsage)
                {
                    Console.WriteLine("Usage: cmarcedit.exe -marc2json\n\t-s: Required: Source File\n\t-d: Destination File" +
                        "\n\t-pd: [Optional] -- stops process on marc error");
                    return; 
                }
                before = System.DateTime.Now;
                iRecords = obj.ReadMARCtoJSON(ref source, ref ext, out iErrNo);
                after = System.DateTime.Now;
                if (iErrNo > 0)
                {
                    Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrNo.ToString());
                }
                else
                {
                    ts = after.Subtract(before);
                    Console.WriteLine(iRecords.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                }
            }
            else if (process == "split")
            {
                before = System.DateTime.Now;
                Console.WriteLine("Source: " + source + "\nDest: " + ext + "\nrecords: " + iRecordCount.ToString());
                // The value returned by Split_MARCFile is stored in iErrNo and printed plus one as
                // the file count; a return of 4 prints 5 files. -d names the output folder and
                // -records sets the records per file.
                iErrNo = obj.Split_MARCFile(ref source, ref ext, iRecordCount);

                after = System.DateTime.Now;
                ts = after.Subtract(before);
                Console.WriteLine((iErrNo + 1).ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds");


            }
            else if (process == "join")
            {
                before = System.DateTime.Now;
                if (Recursive)
                {
                    // With -recursive, source must be a folder and is replaced by the
                    // pipe-terminated list of matching files found at every depth, for example
                    // /in/a.mrc|/in/sub/b.mrc|.
                    source = ProcessDirectory(source, extListing.Split(";".ToCharArray()));
                }

                // A user list such as a.mrc;b.mrc becomes a.mrc|b.mrc, the pipe-separated form
                // that Join_MARCFile receives. A recursive list is already in that form, so
                // nothing changes.
                source = source.Replace(";", "|");
                obj.Join_MARCFile(ref source, ref ext);
                after = System.DateTime.Now;
                ts = after.Subtract(before);
                Console.WriteLine("Files have been joined in " + ts.TotalSeconds.ToString("0.000000") + " seconds");

            }
            else if (process == "task")
            {
                before = System.DateTime.Now;
                ProcessStartInfo pInfo = new ProcessStartInfo();
                // GetTempFileName creates an empty file, so the path exists before the child
                // starts. The child's output in that file is printed afterwards.
                var SaveErrorFile = System.IO.Path.GetTempFileName();
                // Each value goes through QuoteArgument so paths with spaces or quotes arrive as
                // single arguments in the child; a task path /a b/t.txt is sent as "/a b/t.txt".
                pInfo.Arguments = "/task " + QuoteArgument(taskfile) + " " + QuoteArgument(source) + " " + QuoteArgument(ext) + " " + QuoteArgument(SaveErrorFile);
                pInfo.FileName = "\"" + path + "MarcEdit.exe\"";
                Console.WriteLine(pInfo.FileName);
                Console.WriteLine(pInfo.Arguments);
                // UseShellExecute false starts the executable directly, which lets the quoted
                // FileName and the argument string be used as built.
                pInfo.UseShellExecute = false;

                Process objAppPath = new Process { StartInfo = pInfo };
                objAppPath.Start();
                // Blocks until the child exits, so the error file is complete when it is read
                // below.
                objAppPath.WaitForExit();
                if (System.IO.File.Exists(SaveErrorFile))
                {
                    System.IO.StreamReader objReader = new global::System.IO.StreamReader(SaveErrorFile);
                    Console.WriteLine(objReader.ReadToEnd());
                    objReader.Close();
                    try
                    {
                        System.IO.File.Delete(SaveErrorFile);
                    }
                    catch { }
                }


            }
            else if (process == "dups?")
            {
                if (!System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source File does not exist...Stopping.");
                    return;

                }

                // The binary-detection result is passed as the test's second argument. A message
                // is printed only when Quick_Dup_Test returns true; otherwise nothing is printed.
                bool bMnemonic = IsMARC(source);

                marcvalidator.Validator objValidate = new global::marcvalidator.Validator();
                if (objValidate.Quick_Dup_Test(source, bMnemonic))
                {
                    Console.WriteLine("This file likely has duplicate records. Duplicates determined by using the following criteria: " + objValidate.CONTROL_FIELDS + " as match points.");
                    return;
                }
            }
            else if (process == "marccount")
            {
                //Usage: cmarcedit.exe -s [source] -marccount
                if (bUsage)
                {
                    Console.WriteLine("Usage: cmarcedit.exe -s [source] -marccount");
                    return;

                }

                if (!System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source File does not exist...Stopping.");
                    return;

                }

                // The converted output goes to a throwaway temp file that is deleted afterwards;
                // only the returned count matters.
                var TempName = System.IO.Path.GetTempFileName();
                bool isMARC = IsMARC(source);
                int i = 0;

                // The conversion used to count depends on the sniffed format: binary input goes
                // through ReadMarc, anything else through ReadMnemonic, each on a fresh engine
                // without the -pd setting.
                if (isMARC)
                {
                    i = new mengine60.mengine60().ReadMarc(ref source, ref TempName, out iErrNo);

                }
                else
                {
                    i = new mengine60.mengine60().ReadMnemonic(ref source, ref TempName, out iErrNo);

                }

                // Any negative return prints -1, so scripts reading the output see either a count
                // or -1.
                if (i > -1)
                {
                    Console.WriteLine(i.ToString());
                }
                else
                {
                    Console.WriteLine("-1");
                }

                try
                {
                    System.IO.File.Delete(TempName);
                }
                catch { }

                return;

            }
            else if (process == "fieldcount")
            {
                //Usage: cmarcedit.exe -s [source] -d [dest] -fieldcount [tab|xml|html]"
                if (bUsage)
                {
                    Console.WriteLine("Usage: cmarcedit.exe -s [source] -d [dest] -fieldcount [tab|xml|html]");
                    return;

                }

                if (!System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source File does not exist...Stopping.");
                    return;

                }

                var SystemFile = "";
                // Binary input is first converted with ReadMarc into a temp file, and the report
                // is built from that file. A negative return stops with the error code.
                if (objHelper.IsMARC(source))
                {
                    var m = new mengine60.mengine60();
                    SystemFile = System.IO.Path.GetTempFileName();
                    int ret = m.ReadMarc(ref source, ref SystemFile, out iErrNo);
                    if (ret > -1)
                    {
                        source = SystemFile;
                    }
                    else
                    {
                        Console.WriteLine("Error processing MARC file");
                        Console.WriteLine("ErrorCode: " + iErrNo.ToString());
                        return;
                    }
                }

                // Maps the mode word parsed after -fieldcount to a report type; anything other
                // than xml or html gives tab.
                meedit60.meedit60.ReportType fileHandler = new meedit60.meedit60.ReportType();
                if (mode == "xml")
                {
                    fileHandler = meedit60.meedit60.ReportType.xml;
                } 
                else if (mode == "html")
                {
                    fileHandler = meedit60.meedit60.ReportType.html;
                } else
                {
                    fileHandler = meedit60.meedit60.ReportType.tab;
                }

                var meObj = new meedit60.meedit60("");
                try
                {
                    Console.WriteLine(source);
                    // The report is written to the -d path. The temp file from a binary source is
                    // deleted only after the report succeeds.
                    meObj.GenerateFieldCountReport(source, ext, fileHandler);
                    Console.WriteLine("Field Report Process has completed.");
                    Console.WriteLine("Report saved to: " + ext);
                    if (!String.IsNullOrEmpty(SystemFile))
                    {
                        if (System.IO.File.Exists(SystemFile))
                        {
                            try
                            {
                                System.IO.File.Delete(SystemFile);
                            }
                            catch { }
                        }
                    }
                } 
                catch (Exception ex) {
                    Console.WriteLine("Field Report Process encountered an error");
                    Console.WriteLine("Error Information: \n" + ex.ToString());
                }
                return;
            }
            else if (process == "validate")
            {
                if (!System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source File does not exist...Stopping.");
                    return;

                }
                // A -rules path that was given but doesn't exist stops validation. With no -rules,
                // structure checks run instead.
                if (!String.IsNullOrEmpty(rulesfile))
                {
                    if (!System.IO.File.Exists(rulesfile))
                    {
                        Console.WriteLine("Rules file cannot be left blank....Stopping.");
                        return;

                    }
                }
                if (!String.IsNullOrEmpty(rulesfile))
                {
                    var isMARC = objHelper.IsMARC(source);
                    var objmarcvalidator = new marcvalidator.Validator();
                    int ioErrno = 0;
                    // Validate_Tags returns the path of a report file, which is then copied over
                    // the -d destination, replacing any file already there.
                    var outputReport = objmarcvalidator.Validate_Tags(rulesfile, source, isMARC, out ioErrno);
                    objmarcvalidator.UpdateStatus += new marcvalidator.ProcessedRecord(ObjValidator_UpdateStatus);
                    if (System.IO.File.Exists(outputReport))
                    {
                        try
                        {
                            System.IO.File.Copy(outputReport, ext, true);
                            Console.WriteLine("Validation has been completed.  Report has been saved to: " + ext);
                        }
                        catch
                        {
                            Console.WriteLine("Validation could not be completed...stopping.");
                        }

                        return;
                    }
                }
                else if (objHelper.IsMARC(source))
                {
                    Console.WriteLine("File identified as: Binary MARC...starting Validation Process.");
                    marcvalidator.Validator objValidate = new global::marcvalidator.Validator();
                    objValidate.UpdateStatus += new marcvalidator.ProcessedRecord(ObjValidator_UpdateStatus);
                    // CheckFile returns file paths. Entry 0 is the report; when three entries come
                    // back, cleaning ran, entry 1 is the error file and entry 2 the cleaned file.
                    string[] Results = objValidate.CheckFile(source, bValidationClean);
                    Console.WriteLine("Validation Complete...generating results");
                    iErrNo = Results.Length;
                    // Prints the number of entries CheckFile returned: 1 for a plain check, 3
                    // after cleaning.
                    Console.WriteLine(iErrNo.ToString());
                    if (System.IO.File.Exists(Results[0]))
                    {
                        if (Results.Length == 3)
                        {
                            Console.WriteLine("File has been cleaned." + Environment.NewLine + "Cleaned File: " + Results[2] + Environment.NewLine + "Error File: " + Results[1] + Environment.NewLine + Environment.NewLine);
                        }

                        // The report is read as Windows-1252 text and printed whole to the
                        // console.
                        System.IO.StreamReader objReader = new global::System.IO.StreamReader(Results[0], System.Text.Encoding.GetEncoding(1252), false);
                        Console.WriteLine(objReader.ReadToEnd());
                        objReader.Close();
                    }
                }
                else
                {
                    // Input that doesn't sniff as binary is treated as mnemonic text and validated
                    // by ReadMnemonicFile, which gets the -clean flag.
                    ReadMnemonicFile(source, bValidationClean);
                }
            }
            else if (process == "character")
            {
                Console.WriteLine("in the right function");
                string sUse = "Usage: cmarcedit.exe -character\n\t-s: Required: Source File [Can be a file or directory]" +
                "\n\t-d: Required: Destination File[Can be a file or directory]" + "\n\t\t: *NOTE* if recursion is used, -s and -d must be directories" + "\n\t-recursive: [Optional] If a directory is in the source, \n\t\t this will process all files in a directory.";
                // Plain string comparison only: two different spellings of the same path pass this
                // check.
                if (source == ext)
                {
                    Console.WriteLine("The Source file and Destination file cannot be identical.");
                    return;
                }
                if (Recursive)
                {
                    if (!System.IO.Directory.Exists(source))
                    {
                        Console.Write("Specified Directory: " + source + " for batch process doesn't appear to exist");
                        return;
                    }
                    // A file already at the destination path is removed so a folder of that name
                    // can be created. The trailing separator is added before CreateDirectory and
                    // is kept in ext for building per-file names later.
                    if (System.IO.File.Exists(ext))
                    {
                        try
                        {
                            System.IO.File.Delete(ext);
                        }
                        catch
                        {
                        }
                    }

                    if (!System.IO.Directory.Exists(ext))
                    {
                        try
                        {
                            if (!ext.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                            {
                                ext += System.IO.Path.DirectorySeparatorChar;
                            }
                            Console.WriteLine(ext);
                            System.IO.Directory.CreateDirectory(ext);
                        }
                        catch (System.Exception e)
                        {
                            Console.WriteLine("Unable to access/create directory: " + ext + "...stopping");
                            Console.WriteLine(e.ToString());
                            return;
                        }
                    }
                }
                else if (!System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source File does not exist...Stopping.");
                    return;

                }

                if (String.IsNullOrEmpty(ext)) {
                    Console.WriteLine("Destintation File/Folder must be defined");
                    return;
                }

                if (String.IsNullOrEmpty(breakType))
                {
                    Console.WriteLine(sUse);
                    return;
                }

                // -character needs -encoding as a comma pair such as 1252,utf8. A value without a
                // comma, including the default marc8, prints the usage text and stops.
                if (breakType.IndexOf(",") == -1)
                {
                    Console.WriteLine(sUse);
                    return;
                }

                // The first entry names the source encoding and the second the destination; any
                // entries after the second are ignored.
                string[] sCodePageSet = breakType.Split(",".ToCharArray());
                string s1 = sCodePageSet[0].Trim();
                string s2 = sCodePageSet[1].Trim();

                int i1 = 0;
                int i2 = 0;

                // A numeric value is taken as a codepage number. Otherwise the text up to the
                // character before the opening parenthesis is parsed, so 1252 (Western) gives
                // IndexOf 5, Substring(0, 4) and codepage 1252.
                if (s2 != "" & s2.ToLower() != "marc8" & s2.ToLower() != "utf8")
                {
                    if (objHelper.IsNumeric(s2, ""))
                    {
                        i2 = Convert.ToInt32(s2);
                    }
                    else
                    {
                        s2 = s2.Substring(0, s2.IndexOf("(") - 1).Trim();
                        i2 = Convert.ToInt32(s2);
                    }
                }
                else
                {
                    // Names map to selector codes: utf8 gives 1, and marc8 or an empty entry gives
                    // 0. For example, 1252,utf8 ends with i1 = 1252 and i2 = 1.
                    switch (s2.ToLower())
                    {
                        case "utf8":
                            i2 = 1;
                            break;
                        case "marc8":
                            i2 = 0;
                            break;
                        default:
                            i2 = 0;
                            break;
                    }
                }


                if (s1 != "" & s1.ToLower() != "marc8" & s1.ToLower() != "utf8")
                {
                    if (objHelper.IsNumeric(s1, ""))
                    {
                        i1 = Convert.ToInt32(s1);
                    }
                    else
                    {
                        s1 = s1.Substring(0, s1.IndexOf("(") - 1).Trim();
                        i1 = Convert.ToInt32(s1);
                    }
                }
                else
                {
                    switch (s1.ToLower())
                    {
                        case "utf8":
                            i1 = 1;
                            break;
                        case "marc8":
                            i1 = 0;
                            break;
                        default:
                            i1 = 0;
                            break;
                    }
                }


                if (Recursive)
                {
                    source = ProcessDirectory(source, extListing.Split(";".ToCharArray()));
                }

                // Recursive mode yields a pipe-terminated list, whose empty final entry is skipped
                // by the length check below. A single file name has no pipe and becomes a one-item
                // list.
                string[] sSplitter = source.Split("|".ToCharArray());
                string strFileTo = ext;

                foreach (string fx in sSplitter)
                {
                    if (fx.Trim().Length != 0)
                    {
                        // Each recursively found file is written flat into the ext folder under
                        // its own name, so files with the same name in different subfolders
                        // overwrite one another.
                        if (Recursive)
                        {
                            strFileTo = ext;
                            if (!ext.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                            {
                                strFileTo = ext + System.IO.Path.DirectorySeparatorChar.ToString();
                            }
                            strFileTo += System.IO.Path.GetFileName(fx);
                        }
                        Console.WriteLine("Starting to process " + fx + "\nSaving to: " + strFileTo);
                        ConvertEncoding(fx, strFileTo, i1, i2);
                        Console.WriteLine("Completed processing file: " + fx);
                    }
                }

                Console.WriteLine("\nProcess has been completed.");
            }
            else if (process == "export_delimited")
            {
                bool Is_MARC = false;
                string TempFile = "";
                if (!System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source file not defined.  \nUsage: MarcEdit.exe - s[source] - d[dest] -export_delimited -rules [file] -D [delimiter options]" + "\nYou must define linking options.  Type -help for linking option values.");
                    return;

                }

                if (!System.IO.File.Exists(rulesfile))
                {
                    Console.WriteLine("The rules file for exporting delimiter data must be defined. " + "\nUsage: MarcEdit.exe - s[source] - d[dest] -export_delimited -rules [file] -D [delimiter options]" + "\nYou must define linking options.  Type -help for linking option values.");
                    return;
                }
                // Tells Delimited_Output whether the source holds binary records or mnemonic text.
                Is_MARC = IsMARC(source);
                TempFile = System.IO.Path.GetTempFileName();
                mengine60.mengine60 obj_export = new mengine60.mengine60();
                string[] o;
                o = new string[4];


                // Splits the -D value on commas. For example \t,,; gives a tab in slot 0, a comma
                // in slot 2 (the blank entry) and a semicolon in slot 3. Entries after the third
                // are ignored.
                var abc = delim_options.Split(",".ToCharArray());
                for (int i = 0; i < abc.Length; i++)
                {
                    // Compares with the two-character text backslash-t, so typing \t on the
                    // command line produces a real tab.
                    if (abc[i] == "\\t")
                    {
                        abc[i] = "\t";
                    }
                    else if (abc[i].Trim().Length == 0)
                    {
                        abc[i] = ",";
                    }

                    switch (i)
                    {
                        case 0:
                            o[0] = abc[i];
                            break;
                        case 1:
                            o[2] = abc[i];
                            break;
                        case 2:
                            o[3] = abc[i];
                            break;
                    }
                }

                string sFields = "";
                string sField = "";

                // Slot 1 carries the normalize setting as text, True or False.
                o[1] = bNormal.ToString();

                // The rules file is read as UTF-8. A line holding #NORMAL:# sets bNormal from
                // whether the rest is exactly true; every other non-blank line is taken as one
                // field spec.
                System.IO.StreamReader oSR = new System.IO.StreamReader(rulesfile, System.Text.Encoding.UTF8);
                string sLine = "";
                while (oSR.Peek() > -1)
                {
                    sLine = oSR.ReadLine();
                    if (sLine.IndexOf("#NORMAL:#") > -1)
                    {
                        sLine = sLine.Replace("#NORMAL:#", "").Trim();
                        if (sLine == "true")
                        {
                            bNormal = true;
                        }
                        else
                        {
                            bNormal = false;
                        }
                    }
                    else if (sLine.Trim().Length > 0)
                    {
                        sField = sLine;
                        if (sField.StartsWith("LDR"))
                        {
                            // LDR specs are renamed to tag 000, so LDR/06 becomes 000/06.
                            sField = "000" + sField.Substring(3);
                        }
                        sFields = sFields + sField + ",";
                    }
                }
                oSR.Close();
                if (sFields.Length > 0)
                {
                    // Drops the trailing comma left by the loop, so 245,000/06, becomes
                    // 245,000/06.
                    sFields = sFields.Substring(0, sFields.Length - 1);
                }

                // The final true argument and the options array go straight to the engine. The
                // returned value is stored but the success message prints either way.
                iErrNo = obj_export.Delimited_Output(ref source, ref ext, ref sFields, Is_MARC, ref o, true);
                Console.WriteLine("Items have been outputted to: " + ext);
            }
            else if (process == "view")
            {
                bool bTempFile = false;
                if (!System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source file not defined.  Usage: MarcEdit.exe -s [file] -view [optional: -buffer all|#]");
                    return;
                }

                // Default number of characters shown. It changes only when -buffer holds a
                // positive integer.
                int buffer = 2000;
                // With -pretty and binary input, the file is converted by ReadMarc into a temp
                // file, and that file is shown when ReadMarc returns non-zero.
                if (PrettyPrint && IsMARC(source))
                {
                    string tmpName = System.IO.Path.GetTempFileName();
                    var objMarc = new mengine60.mengine60();
                    int pRecords = 0;
                    int succeed = objMarc.ReadMarc(ref source, ref tmpName, out pRecords);
                    bTempFile = true;
                    if (succeed != 0)
                    {
                        source = tmpName;

                    }
                }
                // A numeric -buffer shows that many characters from the start, read as
                // Windows-1252. 500 shows 500 characters, while 0 fails the positive check and
                // keeps 2000. A value that is neither a number nor all shows nothing.
                if (batch.Trim().Length > 0 && IsNumeric(batch))
                {
                    int requested;
                    if (int.TryParse(batch.Trim(), out requested) && requested > 0)
                    {
                        buffer = requested;
                    }
                    System.IO.StreamReader objReader = new global::System.IO.StreamReader(source, System.Text.Encoding.GetEncoding(1252), false);
                    char[] cbuffer = new char[buffer];
                    objReader.ReadBlock(cbuffer, 0, cbuffer.Length);
                    // Prints the whole array, so for a file shorter than the buffer the unfilled
                    // slots are written as null characters.
                    Console.WriteLine(cbuffer);
                    objReader.Close();

                }
                else if (batch.ToLower() == "all")
                {
                    // -buffer all reads the entire file and prints it.
                    System.IO.StreamReader objReader = new global::System.IO.StreamReader(source, System.Text.Encoding.GetEncoding(1252), false);
                    Console.WriteLine(objReader.ReadToEnd());
                    objReader.Close();
                }

                if (PrettyPrint)
                {
                    if (bTempFile)
                    {
                        try
                        {
                            System.IO.File.Delete(source);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            else if (process == "collections")
            {
                // With no -rules, the profile in the user configs folder is used. If that file is
                // missing, nothing is printed.
                if (rulesfile.Trim().Length == 0)
                {
                    rulesfile = ConfigDataPath() + "linked_data_profile.xml";
                }

                if (System.IO.File.Exists(rulesfile))
                {
                    string sData = global::System.IO.File.ReadAllText(rulesfile, System.Text.Encoding.UTF8);
                    XmlDocument objLinkedXML = new global::System.Xml.XmlDocument();
                    // With no resolver, external DTDs and entities named in the profile are not
                    // fetched while it loads.
                    objLinkedXML.XmlResolver = null;
                    objLinkedXML.LoadXml(sData);
                    // For each collection node, the name is printed and then every label child on
                    // its own line, followed by a blank line.
                    XmlNodeList objNdList = objLinkedXML.SelectNodes("/marcedit_linked_data_profile/collections/collection");

                    Console.WriteLine("Linked Data Resources Profiled:");
                    foreach (System.Xml.XmlNode objNode in objNdList)
                    {
                        XmlNode objNameNode = objNode.SelectSingleNode("name");
                        XmlNodeList objLabelList = objNode.SelectNodes("label");

                        XmlNode objUri = objNode.SelectSingleNode("uri");
                        XmlNode objPath = objNode.SelectSingleNode("path");
                        XmlNode objPattern = objNode.SelectSingleNode("pattern");

                        if (objLabelList != null)
                        {
                            Console.WriteLine("Collection Name: " + objNameNode.InnerText);
                            foreach (XmlNode objLabel in objLabelList)
                            {
                                Console.WriteLine("Collection Identifier: " + objLabel.InnerText);
                            }
                        }
                        Console.WriteLine("");
                    }
                }
            }
            else if (process == "buildlinks")
            {
                string[] sArr = null;
                if (!String.IsNullOrEmpty(options))
                {
                    sArr = options.Split(",".ToCharArray());
                }
                else
                {

                    Console.WriteLine("Usage: MarcEdit.exe -s [source] -d [dest] -buildlinks -options [options]" + "\nYou must define linking options.  Type -help for linking option values.");

                    Console.WriteLine("\n");

                    return;

                }
                // Builds the option table for BuildLinks from the comma list. Unknown tokens are
                // ignored without a message.
                Hashtable objLinkOption = new Hashtable();
                foreach (string s in sArr)
                {
                    // Exact tokens set their keys, and continue moves to the next token, so the
                    // prefix checks below only see tokens that didn't match a case. Plain
                    // oclcworkid sets the field to 001.
                    switch (s)
                    {
                        case ("lcid"):
                            objLinkOption["LCID"] = true;
                            continue;
                        case ("autodetect"):
                            objLinkOption["AUTOSUBJECT"] = true;
                            continue;
                        case ("oclcworkid"):
                            objLinkOption["OCLCWORKID"] = true;
                            objLinkOption["OCLCFIELD"] = "001";
                            continue;
                        case ("3xx"):
                            objLinkOption["F3xx"] = true;
                            continue;
                    }

                    // A prefixed form such as oclcworkid:035 sets the work-id key and takes the
                    // text after the first colon as the field, giving 035.
                    if (s.StartsWith("oclcworkid"))
                    {
                        objLinkOption["OCLCWORKID"] = true;
                        var i = s.Split(":".ToCharArray())[1];
                        objLinkOption["OCLCFIELD"] = i;
                    }
                    // viaf:all sets an empty index, viaf:bnf sets bnf, and plain viaf falls back
                    // to the KnownValues constant.
                    if (s.StartsWith("viaf"))
                    {
                        objLinkOption["VIAF"] = true;
                        if (s.IndexOf(":") > -1)
                        {
                            var i = s.Split(":".ToCharArray())[1];
                            if (i == "all")
                            {
                                objLinkOption["VIAFINDEX"] = "";
                            }
                            else
                            {
                                objLinkOption["VIAFINDEX"] = i;
                            }
                        }
                        else
                        {
                            objLinkOption["VIAFINDEX"] = melinked_data.KnownValues.VIAF_INDEX_LC_NACO;
                        }
                    }
                }

                mengine60.mengine60 objMarc = new mengine60.mengine60();
                if (ext.Trim().Length == 0)
                {
                    Console.WriteLine("Save File cannot be left blank.");
                    Console.WriteLine("\n");
                    return;
                }

                if (source.Trim().Length == 0)
                {
                    Console.WriteLine("Source file cannot be left blank.");
                    Console.WriteLine("\n");
                    return;
                }

                if (!System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source file doesn't appear to exist.");
                    Console.WriteLine("\n");
                    return;
                }



                // The output path starts as the destination itself, so mnemonic input is linked
                // straight into ext.
                string sTempFile = ext;
                bool Is_MARC = false;


                Is_MARC = false;
                // Binary input is converted with ReadMarc into a temp file, and the converted file
                // becomes the source only when ReadMarc returns a positive value. BuildLinks then
                // writes to a second temp file, which is finished below.
                if (objHelper.IsMARC(source))
                {
                    Is_MARC = true;
                    string sTempFileOUT = System.IO.Path.GetTempFileName();
                    sTempFile = System.IO.Path.GetTempFileName();
                    int iErr = 0;

                    iErrNo = objMarc.ReadMarc(ref source, ref sTempFileOUT, out iErr);
                    if (iErrNo > 0)
                    {
                        source = sTempFileOUT;
                    }
                }


                //move file to the Application Support directory so that appropriate rights exist
                try
                {
                    // Keeps the user's profile in step with the shadow copy: it is copied when
                    // missing, and overwritten when the two files differ in length. Any error is
                    // swallowed and linking goes on with whatever is there.
                    if (!System.IO.File.Exists(ConfigDataPath() + "linked_data_profile.xml"))
                    {
                        if (System.IO.File.Exists(ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar.ToString() + "linked_data_profile.xml"))
                        {
                            System.IO.File.Copy(ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar.ToString() + "linked_data_profile.xml", ConfigDataPath() + "linked_data_profile.xml", true);
                        }
                    }
                    else if (new System.IO.FileInfo(ConfigDataPath() + "linked_data_profile.xml").Length != new System.IO.FileInfo(ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar.ToString() + "linked_data_profile.xml").Length)
                    {
                        System.IO.File.Copy(ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar.ToString() + "linked_data_profile.xml", ConfigDataPath() + "linked_data_profile.xml", true);
                    }
                }
                catch { }

                icount = 0;

                var objE = objHelper.CreateMEditObject(null);
                objE.UpdateStatus += new meedit60.ProcessedRecord(objE_UpdateStatus);
                // BuildLinks returns the path it wrote, or an empty string when it fails; in that
                // case the process stops and reports that no changes were made.
                sTempFile = objE.BuildLinks(source, sTempFile, objLinkOption, true);
                if (sTempFile == "")
                {
                    Console.WriteLine("Linked data process could not be completed..No changes were made.");
                    Console.WriteLine("\n");
                    return;
                }
                // For binary input, a destination not ending in .mrk is run through ReadMnemonic
                // into ext, while a .mrk destination receives the linked temp file by copy, after
                // which the temp file is deleted.
                if (Is_MARC)
                {
                    if (!ext.ToLower().EndsWith(".mrk"))
                    {
                        int y = 0;
                        int i = objMarc.ReadMnemonic(ref sTempFile, ref ext, out y);
                    }
                    else
                    {
                        try
                        {
                            System.IO.File.Copy(sTempFile, ext, true);
                            System.IO.File.Delete(sTempFile);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // For mnemonic input with a .mrc destination, the linked output already in ext
                    // is copied to a temp file and run through ReadMnemonic back into ext. The
                    // temp file is then removed.
                    if (ext.ToLower().EndsWith(".mrc"))
                    {
                        sTempFile = System.IO.Path.GetTempFileName();
                        System.IO.File.Copy(ext, sTempFile, true);
                        int y = 0;
                        int i = objMarc.ReadMnemonic(ref sTempFile, ref ext, out y);
                        try
                        {
                            System.IO.File.Delete(sTempFile);
                        }
                        catch
                        {
                        }
                    }
                }
                Console.WriteLine("Linked Data Process has been completed.");
            }
            else if (process == "bibframe")
            {
                var extraArgs = new Hashtable();
                // The bundled stylesheet always replaces any -mxslt value for this branch.
                mxslt = objHelper.XSLTPath() + "bibframe2" + System.IO.Path.DirectorySeparatorChar.ToString() + "marc2bibframe2.xsl";


                if (String.IsNullOrEmpty(source) || !System.IO.File.Exists(source))
                {
                    Console.WriteLine("Source file must be valid and exist." + "\nUsage Example: >>cmarcedit.exe " + "-s [your source] -d [your output] -bibframe [optional -idfield -baseuri -output]");

                    return;

                }

                if (ext.Trim().Length == 0)
                {

                    Console.WriteLine("Destination file must be valid." + "\nUsage Example: >>cmarcedit.exe " + "-s [your source] -d [your output] -bibframe [optional -idfield -baseuri -output]");

                    return;

                }


                // Binary input is first converted with ReadMARCXML into a temp file. The temp file
                // replaces the source only when a positive record count comes back.
                if (IsMARC(source))
                {
                    var newSource = System.IO.Path.GetTempFileName();
                    int iErr = 0;
                    iRecords = obj.ReadMARCXML(ref source, ref newSource, true, out iErr);
                    if (iRecords > 0)
                    {
                        source = newSource;
                    }
                }

                // Extra transform arguments: the -baseuri and -idfield values, plus a fixed rdfxml
                // serialization.
                extraArgs["baseuri"] = bibframedest;
                extraArgs["serialization"] = "rdfxml";
                extraArgs["idfield"] = recid;

                Console.WriteLine("Starting Conversion Process....");
                int i = 0;
                // Any return above -1 counts as success. On failure the engine's XSLTError text is
                // printed.
                if (obj.ReadXMLtoXML(ref source, ref ext, ref mxslt, false, out i, extraArgs, null) > -1)
                {
                    Console.WriteLine("Process has been completed.");
                }
                else
                {
                    Console.WriteLine("Transformation Error: " + obj.XSLTError);
                }
            }
            else
            {
                // Reached when no operation switch was recognised, for example when only -s and -d
                // were given.
                Console.WriteLine("Error: Couldn't discern break type.\n\n");
            }
            Console.Write("\n");
            return;
        }

        /// <summary>
        /// Wraps a value in double quotes using the rules that Windows-style command-line parsing
        /// expects. Backslashes are counted and only written once the next character is known: a
        /// run before a quote is doubled plus one to escape the quote, a run before any other
        /// character is written as is, and a trailing run is doubled so it doesn't escape the
        /// closing quote. So a"b gives "a\"b", C:\dir\ gives "C:\dir\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                value = "";

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Receives progress events from the shared engine and ignores them, so conversions print
        /// no per-record lines.
        /// </summary>
        private static void ObjMarc_UpdateStatus(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Receives validator progress events and ignores them.
        /// </summary>
        private static void ObjValidator_UpdateStatus(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Base directory of the application domain, always ending in a separator; ShadowPath
        /// builds on it.
        /// </summary>
        private static String AppPath()
        {
            String sPath = System.AppDomain.CurrentDomain.BaseDirectory;

			if (!sPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				sPath = sPath + System.IO.Path.DirectorySeparatorChar;

            return sPath;
        }

        /// <summary>
        /// True only when every character is numeric by Char.IsNumber, or appears in allowed. For
        /// example, 12a gives false with no allowed characters and true with allowed a. Null or
        /// empty input is false, and an allowed string of only spaces counts as none.
        /// </summary>
        private static bool IsNumeric(string s, string allowed = "")
        {
            if (string.IsNullOrEmpty(s))
                return false;

            for (int i = 0; i < s.Length; i++)
            {
                if (!Char.IsNumber(s[i]))
                {
                    if (allowed.Trim().Length != 0)
                    {
                        if (allowed.IndexOf(s[i]) == -1)
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;

        }
        /// <summary>
        /// Reads up to 1024 characters as Windows-1252 and reports binary only when the first five
        /// are digits, such as the five-digit record length that opens a MARC leader. A file
        /// shorter than five characters leaves null slots, which fail the digit test, so the result
        /// is false.
        /// </summary>
        private static bool IsMARC(string sSource)
        {
            char[] cBuffer = new char[1024];

            System.IO.FileStream objReader = new System.IO.FileStream(sSource, System.IO.FileMode.Open);
            System.IO.StreamReader sourceFile = new System.IO.StreamReader(objReader, System.Text.Encoding.GetEncoding(1252));
            sourceFile.Read(cBuffer, 0, 1024);
            sourceFile.Close();
            objReader.Close();

            for (int i = 0; i < 5; i++)
            {
                if (!char.IsNumber(cBuffer[i]))
                    return false;

            }
            return true;
        }
        /// <summary>
        /// User configs folder, built on UserDataPath; the linked data profile is read from and
        /// copied into it.
        /// </summary>
        private static string ConfigDataPath()
        {

            return UserDataPath() + "configs" + System.IO.Path.DirectorySeparatorChar.ToString();
        }
        /// <summary>
        /// shadow folder under the application base directory, which holds the bundled configs used
        /// as a fallback.
        /// </summary>
        private static String ShadowPath()
        {
            return AppPath() + "shadow" + System.IO.Path.DirectorySeparatorChar.ToString();
        }
        /// <summary>
        /// Starts from the ApplicationData folder. The marcedit subfolder is added only when that
        /// path lacks a trailing separator, and if the resulting folder doesn't exist the shadow
        /// folder is returned instead.
        /// </summary>
        private static String UserDataPath()
        {
            string userDataPath = "";
            userDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!userDataPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                userDataPath = userDataPath + System.IO.Path.DirectorySeparatorChar + "marcedit" + System.IO.Path.DirectorySeparatorChar;
            }

            if (!System.IO.Directory.Exists(userDataPath))
            {
                userDataPath = ShadowPath();
            }

            return userDataPath;
        }

        /// <summary>
        /// Validates a mnemonic file and prints the result. When bprint is set, the printed text
        /// first names the clean and error files derived from the source name, such as
        /// in.mrk_clean_rev.mrk.
        /// </summary>
        private static void ReadMnemonicFile(string sSource, bool bprint = false)
        {
            if (!System.IO.File.Exists(sSource))
            {
                Console.WriteLine("Unable to check file.");
                return;
            }

            string sFilename = "";

            marcvalidator.Validator objValidate = new global::marcvalidator.Validator();
            objValidate.UpdateStatus += new marcvalidator.ProcessedRecord(ObjValidator_UpdateStatus);
            Console.WriteLine("Starting Validation...");
            // ValidateMnemonic returns the path of the report it wrote, and everything below works
            // from that file.
            sFilename = objValidate.ValidateMnemonic(sSource, bprint);
            Console.WriteLine("Validation Complete...outputing report information");

            string s = "";
            if (bprint)
            {
                s = "File has been cleaned." + Environment.NewLine + "Cleaned File: " +
            sSource + "_clean_rev.mrk" + Environment.NewLine + "Error File: " + sSource + "_errors_rev.mrk" +
            Environment.NewLine + Environment.NewLine;
            }

            var objFile = new global::System.IO.FileInfo(sFilename);
            // Reports over 10260 bytes are moved into the user data folder under a name ending in
            // the current millisecond (0 to 999) and only their size and location are printed.
            // Smaller reports are printed in full.
            if (objFile.Length > 10260)
            {
                //*** create log file ***
                string strFailLog = UserDataPath() + "valiatorlog" + DateTime.Now.Millisecond.ToString() + ".log";

                if (System.IO.File.Exists(strFailLog))
                {
                    try
                    {
                        System.IO.File.Delete(strFailLog);
                        System.IO.File.Move(sFilename, UserDataPath() + "valiatorlog" + System.DateTime.Now.Millisecond.ToString() + ".log");
                        Console.WriteLine(s + "Log file generated is " + objFile.Length.ToString() + "\nLog file can be found at: " + strFailLog);
                    }
                    catch
                    {
                        Console.WriteLine(s + "Log file generated is " + objFile.Length.ToString() + "\nLog file can be found at: " + sFilename);
                    }
                }
                else
                {
                    try
                    {
                        System.IO.File.Move(sFilename, UserDataPath() + "valiatorlog" + System.DateTime.Now.Millisecond.ToString() + ".log");
                        Console.WriteLine(s + "Log file generated is " + objFile.Length.ToString() + "\nLog file can be found at: " + strFailLog);
                    }
                    catch
                    {
                        Console.WriteLine(s + "Log file generated is " + objFile.Length.ToString() + "\nLog file can be found at: " + sFilename);
                    }
                }
            }
            else
            {

                string MyErrorSource = "";
                System.IO.StreamReader objReader = new global::System.IO.StreamReader(sFilename, System.Text.Encoding.GetEncoding(1252), false);
                MyErrorSource = objReader.ReadToEnd();
                objReader.Close();

                Console.WriteLine(s + MyErrorSource);
            }
        }
        /// <summary>
        /// Walks a folder depth-first, files before subfolders, and returns one pipe-terminated
        /// string of matching paths, for example /in/a.mrc|/in/sub/b.mrc|. An empty folder returns
        /// an empty string.
        /// </summary>
        private static string ProcessDirectory(string targetDirectory, string[] extensions)
        {

            string sReturn = "";
            // Process the list of files found in the directory.
            string[] fileEntries = System.IO.Directory.GetFiles(targetDirectory);
            foreach (string fileName in fileEntries)
            {

                sReturn += ProcessFile(fileName, extensions);
            }

            // Recurse into subdirectories of this directory.
            string[] subdirectoryEntries = System.IO.Directory.GetDirectories(targetDirectory);
            foreach (string subdirectory in subdirectoryEntries)
            {
                sReturn += ProcessDirectory(subdirectory, extensions);
            }

            return sReturn;

        }

        /// <summary>
        /// Appends the path followed by a pipe once for each extension it ends with,
        /// case-sensitively. A path matching two listed extensions therefore appears twice.
        /// </summary>
        private static string ProcessFile(string path, string[] extensions)
        {
            string sReturn = "";
            foreach (string extension in extensions)
            {
                if (path.EndsWith(extension))
                {
                    sReturn += path + "|";
                }
            }
            return sReturn;

        }
        /// <summary>
        /// Converts one file between encodings by chaining engine calls through temp files;
        /// codepage values come from the -character pair, where 0 means marc8, 1 means utf8 and
        /// anything else is a numeric codepage.
        /// </summary>
        private static void ConvertEncoding(string s,
            string d,
            int codepage,
            int destcodepage)
        {
            helpers objHelper = new global::Mac_MarcEdit.helpers();
            string source = s;
            string dest = d;
            string TempFile = "";
            string TempFile2 = System.IO.Path.GetTempFileName();
            string SaveTempFile = System.IO.Path.GetTempFileName();
            bool bMARC = false;
            int err = 0;
            string MyDataFile = s;

            var marcObject = new mengine60.mengine60();
            // Non-binary input is first run through ReadMnemonic into a temp file. bMARC records
            // whether the final output must be converted back by ReadMarc, which happens unless
            // the destination ends in mrc.
            if (!objHelper.IsMARC(source))
            {
                bMARC = true;
                if (d.ToLower().EndsWith("mrc"))
                {
                    bMARC = false;
                }
                marcObject.ReadMnemonic(ref source, ref TempFile2, out err);
                source = TempFile2;
                TempFile2 = System.IO.Path.GetTempFileName();
            }
            else
            {
                source = MyDataFile;
            }

            // Binary data is then run through ReadMarc into a fresh temp file, with a fourth
            // argument picked by the source code: 4 for marc8, none for utf8 and 2 for any numeric
            // codepage. A non-zero error stops with a message.
            if (objHelper.IsMARC(source))
            {
                if (codepage == 0)
                {
                    marcObject.ReadMarc(ref source, ref TempFile2, out err, 4);
                }
                else if (codepage == 1)
                {
                    marcObject.ReadMarc(ref source, ref TempFile2, out err);
                }
                else
                {
                    marcObject.ReadMarc(ref source, ref TempFile2, out err, 2);
                }
                source = TempFile2;
                TempFile2 = System.IO.Path.GetTempFileName();

                if (err != 0)
                {
                    Console.WriteLine("An Error occurred while attempting to process the records.  Generally, " + "these kinds of errors are related to data formatting issues.  Please use the MarcValidator to Identify " + "Record Structure Errors to determine if the problem is format related.");
                    return;
                }
            }
            err = 0;
            //*** What is data encoded in, what is the destination?
            if (codepage == 0 && destcodepage == 1)
            {
                marcObject.ReadMnemonic(ref source, ref dest, out err);
            }
            else if (codepage == 0 && destcodepage != 1)
            {
                marcObject.ReadMnemonic(ref TempFile, ref TempFile2, out err, 2);
                marcObject.ReadMarc(ref TempFile2, ref SaveTempFile, out err);
                TempFile = marcObject.ConvertCustomEncoding(ref TempFile2, destcodepage);
                marcObject.ReadMnemonic(ref TempFile2, ref dest, out err);
            }
            else if (codepage != 0 && codepage != 1 && destcodepage == 0)
            {
                TempFile = marcObject.ConvertCustomEncodingEx(ref source, codepage, 1);
                marcObject.ReadMnemonic(ref TempFile, ref dest, out err, 3);
            }
            else if (codepage != 0 && codepage != 1 && destcodepage == 1)
            {
                TempFile = marcObject.ConvertCustomEncodingEx(ref source, codepage, destcodepage);
                marcObject.ReadMnemonic(ref TempFile, ref dest, out err);

            }
            else if (codepage == 1 && destcodepage == 0)
            {
                marcObject.ReadMnemonic(ref source, ref dest, out err);
            }
            else if (codepage == 1 && destcodepage != 0)
            {
                TempFile = marcObject.ConvertCustomEncodingEx(ref source, codepage, destcodepage);
                marcObject.ReadMnemonic(ref TempFile, ref dest, out err);
            }
            else
            {
                TempFile = marcObject.ConvertCustomEncodingEx(ref source, codepage, destcodepage);
                marcObject.ReadMnemonic(ref TempFile, ref dest, out err);
            }

            // When the output must be converted back, ReadMarc writes it to a temp file that
            // replaces the destination only on success. A failed delete or move is swallowed and
            // leaves the first output in place.
            if (bMARC)
            {
                string OutPut = System.IO.Path.GetTempFileName();
                marcObject.ReadMarc(ref dest, ref OutPut, out err);
                if (err == 0)
                {
                    try
                    {
                        System.IO.File.Delete(dest);
                        System.IO.File.Move(OutPut, dest);
                    }
                    catch
                    {
                    }
                }
            }


            //**** need to clean up temp files
            if (err == 0)
            {
                // Temp files are removed only when the last step reported no error; a failed
                // delete is ignored.
                try
                {
                    if (System.IO.File.Exists(TempFile2))
                    {
                        System.IO.File.Delete(TempFile2);
                    }

                    if (System.IO.File.Exists(SaveTempFile))
                    {
                        System.IO.File.Delete(SaveTempFile);
                    }

                    if (System.IO.File.Exists(TempFile))
                    {
                        System.IO.File.Delete(TempFile);
                    }
                }
                catch
                {
                    //*** continue, no need to address it
                }
            }
        }

        /// <summary>
        /// Progress handler for BuildLinks: each callback bumps the shared counter and prints it,
        /// so a run over three records prints 1, 2 and 3.
        /// </summary>
        private static void objE_UpdateStatus(object sender, EventArgs e)
        {
            icount += 1;
            Console.WriteLine("Processing Record #: " + icount.ToString() + "...Please Wait.");
        }
    }
}
