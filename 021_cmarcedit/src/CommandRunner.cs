/*
 * Runs the command-line tool. It first loads Unicode-normalization and record-format settings into
 * helpers and creates one shared engine. It then turns the switch list, or interactive answers,
 * into local settings and a single operation name. An if/else chain on that name runs one branch,
 * which calls the engine, validator, editor, URL checker or task runner and prints results through
 * Print2Console. All switches are parsed before any branch runs, so their order mostly does not
 * matter. The static bSilent flag, set by -silent, gates most output.
 */
using System;
using System.IO;

using System.Reflection;
using System.Text;
using System.Collections;

namespace cmarcedit
{
    /// <summary>
    /// Entry-point class. Main holds nearly all the state in locals. Only the progress counter and
    /// the silent flag are static, because event handlers with no extra parameters must reach them.
    /// </summary>
    class CommandRunner
    {
        /// <summary>
        /// Counts progress events raised while links are built. The buildlinks branch resets it to
        /// 0 before BuildLinks, and objE_UpdateStatus increments it once per event to number its
        /// progress lines.
        /// </summary>
        private static int icount = 0;

        /// <summary>
        /// Set to true by -silent during parsing. Messages printed before that switch is reached
        /// are still shown. objE_UpdateStatus reads this field directly. ReadMnemonicFile has a
        /// parameter of the same name that hides it inside that method.
        /// </summary>
        private static bool bSilent = false;

        //Helper function
        private static bool IsMARC(string sSource)
        {
            // Reads up to 1024 characters in code page 1252, but only the first five are tested. A
            // file counts as MARC when all five are digits: text starting "00714" passes, while
            // text starting "=LDR" fails at the first character. A file shorter than five
            // characters leaves the unread slots as '\0', which are not digits, so an empty file
            // returns false.
            char[] iMarcCode = new char[1024];
            // FileMode.Open throws FileNotFoundException for a missing path. Every caller in Main
            // runs inside the outer try, so such a failure ends as an "Unhandled Exception"
            // message.
            FileStream objFile = new FileStream(sSource, FileMode.Open);
            StreamReader objStreamReader = new StreamReader(objFile, Encoding.GetEncoding(1252));
            objStreamReader.Read(iMarcCode, 0, 1024);
            // The reader is closed before the underlying stream. Both must be released so later
            // steps can open, copy or delete the same source file.
            objStreamReader.Close();
            objFile.Close();

            bool bReturn = true;
            // Stops at the first non-digit. The result is true only if all five positions pass.
            for (int i = 0; i < 5; i++)
            {
                //verify the first 5 characters are numbers
                if (Char.IsNumber(iMarcCode[i]) == false)
                {
                    bReturn = false;
                    break;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Marks the process's main thread as single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The settings reader takes a default ("kd" here) and writes the stored or default
            // value into argsVal by reference.
            string argsVal = "";
            helpers.GetSettings(helpers.XMLPath(), "settings", "utfnotation", "kd", ref argsVal);

            // Only the exact value "kd" selects decomposed normalization (FormD). Any other stored
            // value, including an empty one, selects composed FormC.
            if (argsVal == "kd")
                helpers.UTFNormalization = NormalizationForm.FormD;
            else
                helpers.UTFNormalization = NormalizationForm.FormC;

            // Clears the previous setting's value before the next lookup reuses the same variable.
            argsVal = "";

            // The format flag defaults to "1". Only the exact string "1" counts as MARC21 format.
            helpers.GetSettings(helpers.XMLPath(), "settings", "marc21_format", "1", ref argsVal);

            if (argsVal == "1")
            {
                helpers.IsMARC21Format = true;

                // The 880 special-rules setting is consulted only in MARC21 mode. Outside that
                // mode it is forced on below without reading the setting.
                helpers.GetSettings(helpers.XMLPath(), "settings", "b880NormalizationSpecialRulesEx", "1", ref argsVal);
                if (argsVal == "1")
                    helpers.g880SpecialRules = true;
                else
                    helpers.g880SpecialRules = false;
            
            }
            else
            {
                // For non-MARC21 formats the 880 special rules are always enabled, whatever the
                // stored setting says.
                helpers.IsMARC21Format = false;
                helpers.g880SpecialRules = true;

            }
            // Runs after the format and normalization values are stored on helpers, and before any
            // argument parsing or engine work.
            helpers.SetLinkedDataHost();
            // CMarcEdit arguments
            int inRecords = 1000;
            // Set from the assembly's last-write date and shown in the banner.
            string sVersion = "";

            // Uses the running assembly file's last-write time. The year/month/day parts are
            // joined with "/" and not zero-padded, so single-digit months and days print as one
            // digit.
            FileInfo oInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
            sVersion = oInfo.LastWriteTime.Year.ToString() + "/" + oInfo.LastWriteTime.Month.ToString() + "/" + oInfo.LastWriteTime.Day.ToString();


            // sSource and sDest are filled by -s and -d. sDest can also be set by -ext. Depending
            // on the branch, they may hold files, directories, or ";" lists.
            string sSource = "";
            string sDest = "";
            string sExt = "";

            // Rules, XML-to-XML XSLT, and MARCXML XSLT paths. The -rules, -xslt and -mxslt parsers
            // check that these exist or stop the program.
            string sRules = "";
            string sXSLT = "";
            string sMxslt = "";

            // Holds a backslash followed by "t" as two characters, not a tab. export_delimited
            // turns that two-character form into a real tab.
            string sDelim = "\\t";
            // Number of characters -view prints. It stays a string so the view branch can test
            // whether it is numeric.
            string sBuffer = "2000";
            // "marc8" works as a sentinel. The conversion branches apply a user encoding only when
            // the value is something else. The character branch needs a "source,destination" pair
            // here, so this default, which has no comma, makes it print usage.
            string sEncoding = "marc8";

            // bPretty makes -view break MARC into readable text first. bNormal becomes the
            // normalization flag passed to delimited export.
            bool bPretty = false;
            bool bNormal = false;

            // Chooses the branch after parsing. If it stays empty, -help prints the full argument
            // list; otherwise the "Couldn't discern" message is printed.
            string sOperation = "";
            // Default base URI for the bibframe conversion; -baseuri overrides it.
            string sBaseURI = "http://www.example.com";
            // Identifier field passed to the bibframe conversion as "idfield"; -idfield overrides
            // it.
            string sIDField = "001";
            // Extension filter used by join and character in recursive mode and by task in batch
            // mode. Because it defaults to ".mrc", task batch mode processes only names ending in
            // ".mrc" unless -filter changes it.
            string sFileExt = ".mrc";
            bool bRecursive = false;
            bool bHelp = false;
            // Field-count report format. Only "tab", "xml" or "html" are accepted after
            // -fieldcount; anything else leaves "tab".
            string sunicode = "tab";
            // Report type for -verify-url. Values other than "html" and "xml" fall back to html in
            // that branch.
            string shtml = "html";
            // Display field handed to the URL checker. A blank value is reset to "245" before use.
            string sDisplayField = "245";

            bool IsDir = IsWindows();

            string sTask = "";
            // Banner shown in interactive mode and on the main help screen. It embeds the
            // assembly's build date computed above.
            string sconv = "***************************************************************\n* MarcEdit 7.3.x                        \n* By Terry Brirerex                                                \n* email: reeset@gmail.com\t\t\t\t\t\t\n* Modified: " + sVersion + "                                \n***************************************************************\n";

            // Character-format code. It is set to 1 below before parsing, so 1 means "no charset
            // switch given". -raw sets 2, -marc8 sets 3 and -utf8 sets 4, and each branch remaps
            // these codes before calling the engine.
            int inMarcCharFormat = 0;

            // Start and stop times. Each branch sets them around its engine call and reports the
            // difference in seconds to six decimals.
            DateTime oStartTime = new DateTime();
            DateTime oStopTime = new DateTime();
            TimeSpan oProcessTime = new TimeSpan();



            bool bIsFile = false;
            // bBatch sends break, make, marcxml and xmlmarc through BatchProcess, and sends
            // marctoxml, xmltomarc and task through their own directory loops. bCleanup asks the
            // validator to write cleaned output.
            bool bBatch = false;
            bool bCleanup = false;
            // Engine shared by most branches. marccount, fieldcount, view, export_delimited,
            // buildlinks and TransformDocument each create their own engine with the same factory.
            mengine60.mengine60 objMarc = helpers.CreateMARCEngine();
            // The subscribed handler has an empty body, so progress events from this engine
            // produce no output.
            objMarc.UpdateStatus += new mengine60.ProcessedRecord(ObjMarc_UpdateStatus);
            // After a run, branches print objMarc.COMOutput when it is non-empty.
            objMarc.IsCOM = true;

            // Filled through out parameters. Most branches treat a value above 0 as failure;
            // xml2json treats any non-zero value as failure.
            int errorCode = 0;
            int iRet = 0;
            // Sets the default code before parsing, so a run with no -raw, -utf8 or -marc8 switch
            // uses code 1.
            inMarcCharFormat = 1;

            // With arguments, switches are parsed. With none, the user is prompted for source,
            // destination and operation.
            if (args.Length != 0)
            {

                // Comparisons are exact and case-sensitive. Unknown words are ignored. When a
                // switch repeats, the later value wins, and the last operation switch decides
                // sOperation. Switches that take a value read args[inI + 1] and advance inI
                // themselves so the value is not examined as a switch.
                for (int inI = 0; inI < args.Length; inI++)
                {

                    // Sets the engine's PanicDump flag.
                    if (args[inI] == "-pd")
                        objMarc.PanicDump = true;
                    else if (args[inI] == "-marccount")
                    {
                        // marccount reports the engine's record count for the source.
                        sOperation = "marccount";
                    }
                    else if (args[inI] == "-verify-url")
                        sOperation = "verify_url";
                    else if (args[inI] == "-verify-url-display-field")
                        sDisplayField = args[inI + 1];
                    else if (args[inI] == "-verify-url-xslt")
                        sMxslt = args[inI + 1];
                    else if (args[inI] == "-verify-url-report-type")
                        shtml = args[inI + 1];
                    else if (args[inI] == "-fieldcount")
                    {
                        // The report format after -fieldcount is optional. The next word is
                        // consumed only if it does not start with "-" and is exactly tab, xml or
                        // html. Otherwise it is left to be parsed as a normal switch.
                        sOperation = "fieldcount";

                        try
                        {
                            // When -fieldcount is the last argument, args[inI + 1] throws
                            // IndexOutOfRangeException. The empty catch below absorbs it, so the
                            // default format "tab" stays.
                            if (!args[inI + 1].StartsWith("-"))
                            {
                                switch (args[inI + 1])
                                {
                                    case "tab":
                                        sunicode = "tab";
                                        inI++;
                                        break;
                                    case "xml":
                                        sunicode = "xml";
                                        inI++;
                                        break;
                                    case "html":
                                        sunicode = "html";
                                        inI++;
                                        break;
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    else if (args[inI] == "-filter")
                    {

                        // The value may be a ";"-separated list such as ".mrc;.dat". join and
                        // character split it on ";", while task batch mode compares it as one
                        // suffix.
                        sFileExt = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-recursive")
                        bRecursive = true;
                    else if (args[inI] == "-validate")
                        sOperation = "validate";
                    else if (args[inI] == "-dups?")
                        sOperation = "dups?";
                    else if (args[inI] == "-batch")
                        bBatch = true;
                    else if (args[inI] == "-ext")
                    {
                        // Writes into sDest, the same variable -d uses, so whichever of -ext or -d
                        // comes later wins.
                        sDest = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-clean")
                    {
                        // Sets cleanup for -validate. The following inI++ also skips the word
                        // after -clean, so that word is never examined as a switch.
                        bCleanup = true;
                        inI++;
                    }
                    else if (args[inI] == "-rules")
                    {
                        // The path is tried as given, then as CurrentDirectory plus separator plus
                        // the value. If neither exists, the program prints a message and returns
                        // before any operation runs.
                        sRules = args[inI + 1];
                        if (File.Exists(sRules) == false)
                        {
                            if (File.Exists(Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + sRules))
                                sRules = Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + sRules;

                        }

                        // Re-checks after the fallback. For example, "-rules r.txt" run from a
                        // folder containing r.txt resolves to that folder's full path, while a
                        // missing file stops here.
                        if (!(File.Exists(sRules)))
                        {
                            Print2Console("Specified Rules files: " + sRules + "\ndoes not exist.", bSilent);
                            Print2Console("Stopping.", bSilent);
                            return;
                        }
                        inI++;
                    }
                    else if (args[inI] == "-s")
                    {
                        // Resolved the same way as -rules, but a missing path is kept unchanged
                        // rather than rejected. Directories and ";"-separated file lists for join
                        // therefore pass through as typed.
                        sSource = args[inI + 1];

                        // The current-directory fallback only applies when the value is not
                        // already an existing file.
                        if (File.Exists(sSource) == false)
                        {
                            if (File.Exists(Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + sSource))
                                sSource = Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + sSource;

                        }

                        inI++;
                    }
                    else if (args[inI] == "-mxslt")
                    {
                        // Tried as given, then relative to the current directory. If both fail,
                        // the program stops with a "unable to be located" message.
                        sMxslt = args[inI + 1];
                        if (!(File.Exists(sMxslt)))
                        {
                            if (File.Exists(Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + sMxslt))
                                sMxslt = Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + sMxslt;
                            else
                            {
                                Print2Console(sMxslt + " was unable to be located.  Stopping.", bSilent);
                                return;
                            }
                            inI++;
                        }
                    }
                    else if (args[inI] == "-xslt")
                    {

                        // Same lookup as -mxslt, applied to the XML-to-XML stylesheet used by
                        // -xml, -marctoxml and -xmltomarc.
                        sXSLT = args[inI + 1];
                        if (!(File.Exists(sXSLT)))
                        {
                            if (File.Exists(Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + sXSLT))
                                sXSLT = Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + sXSLT;
                            else
                            {
                                Print2Console(sXSLT + " was unable to be located.  Stopping.", bSilent);
                                return;
                            }
                            inI++;
                        }

                    }
                    else if (args[inI] == "-d")
                    {
                        // The destination is recorded here and may be changed later. A value not
                        // ending in the directory separator is created immediately as an empty
                        // file, truncating any existing file at that path, before any operation
                        // runs.
                        sDest = args[inI + 1];
                        try
                        {
                            // A trailing separator marks the value as a folder, as split and the
                            // batch modes expect, so no file is created for it.
                            if (sDest.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
                            { //then it's not a dir
                                // Any exception is swallowed, such as a missing parent folder or a
                                // path that is an existing directory. The finally block still
                                // consumes the value.
                                System.IO.File.Create(sDest).Close();
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            inI = inI + 1;
                        }
                    }
                    else if (args[inI] == "-export_delimited")
                        sOperation = "export_delimited";
                    else if (args[inI] == "-D" || args[inI] == "-delimiter")
                    {
                        // Raw delimiter spec, for example "tab" or ";,|". export_delimited splits
                        // it on "," into up to three delimiters.
                        sDelim = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-normalize")
                        bNormal = true;
                    else if (args[inI] == "-interactive")
                        return;
                    else if (args[inI] == "-task")
                    {
                        // Task file path; the task branch passes it unchanged to
                        // TaskClass.RunTask.
                        sOperation = "task";
                        sTask = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-experimental")
                    {
                    }
                    else if (args[inI] == "-silent")
                        bSilent = true;
                    else if (args[inI] == "-view")
                        sOperation = "view";
                    else if (args[inI] == "-buffer")
                    {
                        // Kept as text here. The view branch replaces a non-numeric value with
                        // "2000".
                        sBuffer = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-pretty")
                        bPretty = true;
                    else if (args[inI] == "-collections")
                        sOperation = "collections";
                    else if (args[inI] == "-buildlinks")
                        sOperation = "buildlinks";
                    else if (args[inI] == "-options")
                        sExt = args[inI + 1];
                    else if (args[inI] == "-break")
                        sOperation = "break";
                    else if (args[inI] == "-bibframe")
                        sOperation = "bibframe";
                    else if (args[inI] == "-baseuri")
                    {
                        sBaseURI = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-idfield")
                    {
                        sIDField = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-output")
                    {
                        string sOutput = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-encoding")
                    {
                        // Encoding name, or a "source,destination" pair for -character. Its
                        // meaning depends on the branch that reads it.
                        sEncoding = args[inI + 1];
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-make") //section that goes from mnemonic to MARC
                        sOperation = "make";
                    else if (args[inI] == "-marcxml") //section that goes from mnemonic to MARCXML
                        sOperation = "marcxml";
                    else if (args[inI] == "-xmlmarc")  //section that goes from MARCXML to MARC
                        sOperation = "xmlmarc";
                    else if (args[inI] == "-marctoxml") //section that goes from MARC to XML
                        sOperation = "marctoxml";
                    else if (args[inI] == "-xmltomarc")  //section that goes from XML to MARC
                        sOperation = "xmltomarc";
                    else if (args[inI] == "-marc2json")
                        sOperation = "marc2json";
                    else if (args[inI] == "-json2marc")
                        sOperation = "json2marc";
                    else if (args[inI] == "-xml2json")
                        sOperation = "xml2json";
                    else if (args[inI] == "-xml") //transform between XMLs
                        sOperation = "xml";
                    else if (args[inI] == "-split") //split a marcfile
                        sOperation = "split";
                    else if (args[inI] == "-join") //join a marcfile
                        sOperation = "join";
                    else if (args[inI] == "-character") //character translation mode
                        sOperation = "character";
                    else if (args[inI] == "-raw")
                        inMarcCharFormat = 2;
                    else if (args[inI] == "-utf8")
                        inMarcCharFormat = 4;
                    else if (args[inI] == "-marc8")
                        inMarcCharFormat = 3;
                    else if (args[inI] == "-records")
                    {
                        // Convert.ToInt32 throws FormatException for non-numeric text. This
                        // parsing loop sits outside the try, so that exception is not caught by
                        // the operation handler.
                        inRecords = Convert.ToInt32(args[inI + 1]);
                        inI = inI + 1;
                    }
                    else if (args[inI] == "-help" || args[inI] == "-h")
                        bHelp = true;

                }

            }
            else
            {
                // Interactive mode offers only break and make. It shows the banner and reads the
                // source and destination paths as typed.
                System.Console.Write(sconv);
                System.Console.Write("Source File: ");
                sSource = System.Console.ReadLine();
                System.Console.Write("Destination File: ");
                sDest = System.Console.ReadLine();
                // Re-prompts until the trimmed answer is exactly "break" or "make". Any other
                // answer is cleared and asked again.
                while (sOperation.Length == 0)
                {
                    System.Console.Write("Type of operation: (break/make): ");
                    sOperation = System.Console.ReadLine().Trim();
                    if (sOperation != "break" && sOperation != "make")
                    {
                        Print2Console("You must enter \"make\" or \"break\"...\n", bSilent);
                        sOperation = "";
                    }
                }

            }

            //main help message
            if (bHelp == true && sOperation.Length == 0)
            {
                // The full argument list is shown only when -help is given without an operation.
                // With an operation, -help prints that branch's own usage and returns.
                System.Console.Write(sconv);
                Print2Console("Arguments:", bSilent);
                Console.WriteLine("\t-s:\tPath to file to be processed.\n\t\t\tIf calling the join utility, source must be files \n\t\t\tdelimited by the \";\" character");
                Console.WriteLine("\t-d:\tPath to destination file.\n\t\t\t  If call the split utility, dest should specify a folder \n\t\t\twhere split files will be saved.\n\t\t\tIf this folder doesn't exist, one will be created.");
                Print2Console("\t-export_delimited:\tExport Tab Delimited Records function", bSilent);
                Console.WriteLine("\t-D or -delimiter:\tSet the delimiter.  \n\t\t[format]delimiter1,[delimiter2],[delimiter3] \n\t\t[options: |t = tab, [character]");
                Print2Console("\t-verify-url: \tSpecifies the check url function.", bSilent);
                Print2Console("\t-verify-url-display-field: \tSpecifies the display field [optional -- default is 245", bSilent);
                Print2Console("\t-verify-url-xslt: \tSpecifies the XSLT path [optional]", bSilent);
                Print2Console("\t-verify-url-report-type:\tSpecifies the report type:\n\t\tValid Values [default: html]: \n\t\t\thtml \n\t\t\txml \n", bSilent);
                Print2Console("\t-normalize:\tSets the normalization options when exporting tab delimited data.  This is turn off by default", bSilent);
                Print2Console("\t-rules:\tRules file for the MARC Validator or Linked Data Tool or export_delimited (depending on context).", bSilent);
                Print2Console("\t-view:\tView the specified source file.  Default, 2K will be printed.", bSilent);
                Print2Console("\t-buffer:\tAmount of data to be viewed.  This is an optional Parameter.", bSilent);
                Print2Console("\t-pretty:\tWhen paired with the -view command, will always output data in mnemonic format if data is MARC", bSilent);
                Print2Console("\t-fieldcount:\tGenerate Field Count Report [optional value [(default)tab|xml|html]", bSilent);
                Print2Console("\t-mxslt:\tPath to the MARCXML XSLT file.", bSilent);
                Print2Console("\t-xslt:\tPath to the XML XSLT file.", bSilent);
                Print2Console("\t-batch:\tSpecifies Batch Processing Mode", bSilent);
                Print2Console("\t-encoding:\tSpecifies the file encoding when translating to UTF8 or XML.  Must be a windows codepage", bSilent);
                Print2Console("\t-character:\tSpecifies character conversion mode.", bSilent);
                Print2Console("\t-break:\tSpecifies MarcBreaker algorithm", bSilent);
                Print2Console("\t-make:\tSpecifies MarcMaker algorithm", bSilent);
                Print2Console("\t-marcxml:\tSpecifies MARCXML algorithm", bSilent);
                Print2Console("\t-xmlmarc:\tSpecifies the MARCXML to MARC algorithm", bSilent);
                Print2Console("\t-marc2json:\tSpecifies the MARC 2 JSON algorithm", bSilent);
                Print2Console("\t-json2marc:\tSpecifies the JSON 2 MARC algorithm", bSilent);
                Print2Console("\t-xml2json:\tSpecifies the XML to JSON algorithm", bSilent);
                Print2Console("\t-marctoxml:\tSpecifies MARC to XML algorithm", bSilent);
                Print2Console("\t-xmltomarc:\tSpecifies XML to MARC algorithm", bSilent);
                Print2Console("\t-xml:\tSpecifies the XML to XML algorithm", bSilent);
                Print2Console("\t-validate:\tSpecifies the MARCValidator algorithm.  If -rules options is present, validation validates against rules.  Without, it validates structure", bSilent);
                Print2Console("\t-dups?: \tWill report if duplicate records are likely.", bSilent);
                Print2Console("\t-clean:\tIf present with the -validate option, the program will clean invalid records from the file.  If not set, the program will just return structure errors.", bSilent);
                Print2Console("\t-task:\tPath of a task file to run.  Must have a -s and -d values defined.  -silent is optional", bSilent);
                Print2Console("\t-silent:\tRemoves all dialogs when running tasks.", bSilent);
                Print2Console("\t-join:\tSpecifies join MARC File algorithm", bSilent);
                Print2Console("\t\t-filter: sets file extension if using recurisve process", bSilent);
                Print2Console("\t\t-recursive: process data in all subdirectors", bSilent);
                Print2Console("\t-split:\tSpecifies split MARC File algorithm", bSilent);
                Print2Console("\t-records:\tSpecifies number of records per file [used with split command].", bSilent);
                Print2Console("\t-raw:\t[Optional] Turns of mnemonic processing (returns raw data)", bSilent);
                Print2Console("\t-utf8:\t[Optional] Turns on UTF-8 processing", bSilent);
                Print2Console("\t-marc8:\t[Optional] Turns on MARC-8 processing", bSilent);
                Console.WriteLine("\t-pd:\t[Optional] When a Malformed record is encountered, it will modify the process from a stop process to one where an error is simply noted and a stub note is added to the result file.");
                Console.WriteLine("\t-bibframe:\tSpecifies the current bibframe transformation.  Currently, bibframe2.\n\t\tExample: >>cmarcedit.exe -s [yourfile] -d [output file] -bibframe -idfield 001 -baseuri http://www.example.com \n-output rdfxml");
                Console.WriteLine("\t-idfield:\t[Optional] Pairs with the bibframe conversion, sets the id field.  Defaults to 001.  Can be a field and subfield combination: i.e.: 035$a");
                Print2Console("\t-baseuri:\t[Optional] Pairs with the bibframe conversion, sets the base uri.  Defaults to example.com", bSilent);
                Print2Console("\t-output:\t[Optional] Pairs with the bibframe conversion, sets schema output. Valid values: rdfxml", bSilent);
                Print2Console("\t-collections:\tPrint out all Linked Data Collections currently profiled.", bSilent);
                Console.WriteLine("\t-buildlinks:\tSpecifies the Semantic Linking algorithm\nThis function needs to be paired with the -options parameter");
                Console.WriteLine("\t-options\tSpecifies linking options to use: example: lcid,viaf:lc,oclcworkid:001,autodetect,3xx" +
                    "\t\tlcid: autodetects main entry\n" +
                    "\t\tautodetect: autodetects subjects and links to know values\n" +
                    "\t\toclcworkid: inserts link to oclc work id if present\n" +
                    "\t\t3xx: autodetects values in 3xx fields and links to known values\n" +
                    "\t\tlimit: limits values to specific defined collections.  Example: limit:mesh (limits to just mesh headings" +
                    "\t\trules: path to the linked data rules file." +
                    "\t\tviaf: linking 1xx/7xx using viaf.  Specify index after colon. If no index is provided, lc is assumed.\n" +
                    "\t\t\tVIAF Index Values:\n" +
                    "\t\t\tall -- all of viaf\n" +
                    "\t\t\tnla -- Australia's national index\n" +
                    "\t\t\tvlacc -- Belgium's Flemish file\n" +
                    "\t\t\tlac -- Canadian national file\n" +
                    "\t\t\tbnc -- Catalunya\n" +
                    "\t\t\tnsk -- Croatia\n" +
                    "\t\t\tnkc -- Czech.\n" +
                    "\t\t\tdbc -- Denmark (dbc)\n" +
                    "\t\t\tegaxa -- Egypt\n" +
                    "\t\t\tbnf -- France (BNF) \n" +
                    "\t\t\tsudoc -- France (SUDOC)\n" +
                    "\t\t\tdnb -- Germany\n" +
                    "\t\t\tjpg -- Getty (ULAN)\n" +
                    "\t\t\tbnc+bne -- Hispanica\n" +
                    "\t\t\tnszl -- Hungary\n" +
                    "\t\t\tisni -- ISNI\n" +
                    "\t\t\tndl -- Japan (NDL) \n" +
                    "\t\t\tnli -- Israel \n" +
                    "\t\t\ticcu -- Italy \n" +
                    "\t\t\tLNB -- Latvia \n" +
                    "\t\t\tLNL -- Lebannon \n" +
                    "\t\t\tlc -- LC (NACO)\n" +
                    "\t\t\tnta -- Netherlands\n" +
                    "\t\t\tbibsys -- Norway\n" +
                    "\t\t\tperseus -- Perseus\n" +
                    "\t\t\tnlp -- Polish National Library\n" +
                    "\t\t\tnukat -- Poland (Nukat)\n" +
                    "\t\t\tptbnp -- Portugal\n" +
                    "\t\t\tnlb -- Singapore\n" +
                    "\t\t\tbne -- Spain\n" +
                    "\t\t\tselibr -- Sweden\n" +
                    "\t\t\tswnl -- Swiss National Library\n" +
                    "\t\t\tsrp -- Syriac\n" +
                    "\t\t\trero -- Swiss RERO\n" +
                    "\t\t\trsl -- Russian \n" +
                    "\t\t\tbav -- Vatican\n" +
                    "\t\t\twkp -- Wikipedia\n");
                Print2Console("\t-help:\tReturns usage information", bSilent);
            }
            else
            {
                // Any exception thrown inside an operation branch is caught at the end of this try
                // and printed as "Unhandled Exception" with its details.
                try
                {
                    // Printed before the operation is known to be valid, so it also appears ahead
                    // of "Couldn't discern break type".
                    Print2Console("Beginning Process...", bSilent);
                    // break converts binary MARC into text through ReadMarc, or processes a folder
                    // through BatchProcess with the breaker function.
                    if (sOperation == "break") //call break_process
                    {
                        // Each branch checks bHelp first and returns after printing usage, so no
                        // file is touched.
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -break\n" +
                                "\t-s: Required: File to break\n" +
                                "\t-d: Destination File\n" +
                                "\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n" +
                                "\t-batch: [Optional] -- sets batch option\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }
                        // The start time is taken before batch or single processing, so the
                        // reported seconds include all engine work.
                        oStartTime = System.DateTime.Now;

                        // In batch mode sSource and sDest go to BatchProcess, which returns a
                        // count of generated files. A count of 0 or less is reported with
                        // errorCode.
                        if (bBatch)
                        {
                            // The charset switches are not remapped on this path; only the
                            // single-file path below applies them.
                            iRet = objMarc.BatchProcess(ref sSource, ref sDest, mengine60.mengine60.BATCH_FUNCTIONS.breaker, out errorCode, false, "");
                            oStopTime = System.DateTime.Now;
                            // Success is judged by the returned file count, not by errorCode.
                            if (iRet > 0)
                            {
                                oProcessTime = oStopTime.Subtract(oStartTime);
                                if (objMarc.COMOutput != "")
                                    Print2Console(objMarc.COMOutput, bSilent);
                                Print2Console(iRet.ToString() + " files have been generated in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);

                            }
                            else
                            {
                                Print2Console("An error occurred during the batch process.\nError Number: " + errorCode.ToString(), bSilent);
                                Print2Console("You can use the -pd switch to force output of malformed data", bSilent);
                            }



                        }
                        else
                        {
                            // Remaps the parsed code for ReadMarc: 1 stays 1, -marc8 (3) becomes
                            // 5, -utf8 (4) stays 4, and -raw (2) or anything else becomes 1. For
                            // example, "-break -marc8" passes 5.
                            switch (inMarcCharFormat)
                            {
                                case 1:
                                    inMarcCharFormat = 1;
                                    break;
                                case 3:
                                    inMarcCharFormat = 5;
                                    break;
                                case 4:
                                    inMarcCharFormat = 4;
                                    break;
                                default:
                                    inMarcCharFormat = 1;
                                    break;
                            }

                            // A custom encoding is applied only with -utf8 and a non-default
                            // -encoding. Any other combination leaves the engine's encoding
                            // untouched.
                            if (inMarcCharFormat == 4 && sEncoding != "marc8")
                            {

                                try
                                {
                                    // Encoding.GetEncoding throws for an unknown name. The catch
                                    // reports it and ends the program before any conversion.
                                    Encoding enc = Encoding.GetEncoding(sEncoding);
                                    objMarc.UserDefined_Encoding = enc;

                                }
                                catch
                                {
                                    Print2Console("Provided encoding: " + sEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping", bSilent);
                                    return;
                                }
                            }

                            // Returns the record count. errorCode above 0 means failure. A zero or
                            // negative count with errorCode 0 is reported as a general processing
                            // error.
                            iRet = objMarc.ReadMarc(ref sSource, ref sDest, out errorCode, inMarcCharFormat);
                            oStopTime = System.DateTime.Now;

                            // The -pd hint is printed because PanicDump changes how malformed
                            // records are handled.
                            if (errorCode > 0)
                            {
                                Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);
                                Print2Console("You can use the -pd switch to force output of malformed data", bSilent);
                            }
                            else
                            {
                                oProcessTime = oStopTime.Subtract(oStartTime);
                                if (objMarc.COMOutput != "")
                                    Print2Console(objMarc.COMOutput, bSilent);

                                // Reached only when errorCode is 0, so a count of 0 still means
                                // nothing was processed.
                                if (iRet > 0)
                                    Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                                else
                                    Print2Console("An error has occurred while processing your file.\nYou can use the -pd switch to force output of malformed data", bSilent);
                            }
                        }
                    }
                    else if (sOperation == "marcxml") // only conducts the :MARC to MARCXML"
                    {
                        // marcxml turns MARC, or text that fails the IsMARC test, into MARCXML,
                        // one file at a time or in batch.
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -marcxml\n" +
                                "\t-s: Required: File to break\n" +
                                "\t-d: Destination File\n" +
                                "\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n" +
                                "\t-batch: [Optional] -- sets batch option\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }

                        oStartTime = System.DateTime.Now;

                        if (bBatch)
                        {
                            // Unlike break, marcxml applies any non-"marc8" encoding whatever
                            // charset switch was given, in both batch and single-file mode.
                            if (sEncoding != "marc8")
                            {

                                try
                                {
                                    Encoding enc = Encoding.GetEncoding(sEncoding);
                                    objMarc.UserDefined_Encoding = enc;

                                }
                                catch
                                {
                                    Print2Console("Provided encoding: " + sEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping", bSilent);
                                    return;
                                }
                            }

                            // Batch marcxml uses the same BatchProcess overload as break, with the
                            // marcxml function.
                            iRet = objMarc.BatchProcess(ref sSource, ref sDest, mengine60.mengine60.BATCH_FUNCTIONS.marcxml, out errorCode, false, "");
                            oStopTime = System.DateTime.Now;
                            if (iRet > 0)
                            {
                                oProcessTime = oStopTime.Subtract(oStartTime);

                                Print2Console(iRet.ToString() + " files have been generated in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);

                            }
                            else
                                Print2Console("An error occurred during the batch process.\nError Number: " + errorCode.ToString(), bSilent);
                        }
                        else
                        {
                            // Same encoding rule as the batch path: any value other than "marc8"
                            // must be a valid encoding name or the run stops.
                            if (sEncoding != "marc8")
                            {

                                try
                                {
                                    Encoding enc = Encoding.GetEncoding(sEncoding);
                                    objMarc.UserDefined_Encoding = enc;

                                }
                                catch
                                {
                                    Print2Console("Provided encoding: " + sEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping", bSilent);
                                    return;
                                }
                            }
                            // tempFile stays empty unless a conversion is needed. The cleanup
                            // below keys off that emptiness, so the user's own source is never
                            // deleted.
                            string tempFile = "";
                            // A source whose first five characters are not all digits is treated
                            // as text. It is compiled into a temporary MARC file first, and that
                            // file becomes the input to ReadMARCXML.
                            if (IsMARC(sSource) == false)
                            {
                                tempFile = Path.GetTempFileName();
                                // On a compile error the temporary file is deleted and the branch
                                // returns without writing sDest.
                                iRet = objMarc.ReadMnemonic(ref sSource, ref tempFile, out errorCode);
                                if (errorCode != 0)
                                {
                                    Print2Console("An error occurred while processing mnemonic file. Error number: " + errorCode.ToString(), bSilent);
                                    if (!string.IsNullOrEmpty(tempFile))
                                    {
                                        try
                                        {
                                            File.Delete(tempFile);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    return;
                                }
                                errorCode = 0;
                                sSource = tempFile;
                            }


                            // The source here is either the original MARC file or the compiled
                            // temporary file.
                            iRet = objMarc.ReadMARCXML(ref sSource, ref sDest, true, out errorCode);

                            // The temporary compiled file is removed whether the conversion
                            // succeeded or not. Deletion errors are ignored.
                            if (string.IsNullOrEmpty(tempFile) == false)
                            {
                                try
                                {
                                    File.Delete(tempFile);

                                }
                                catch { }
                            }
                            oStopTime = System.DateTime.Now;
                            if (errorCode > 0)
                            {
                                Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);

                            }
                            else
                            {
                                oProcessTime = oStopTime.Subtract(oStartTime);
                                if (objMarc.COMOutput != "")
                                    Print2Console(objMarc.COMOutput, bSilent);
                                Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                            }
                        }

                    }
                    else if (sOperation == "xmlmarc")  //only converts MARCXML to MARC
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -xmlmarc\n" +
                                "\t-s: Required: File to break\n" +
                                "\t-d: Destination File\n" +
                                "\t-xslt: XSLT path of transformation\n" +
                                "\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n" +
                                "\t-batch: [Optional] -- sets batch option\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }
                        oStartTime = System.DateTime.Now;

                        if (bBatch)
                        {
                            // Batch xmlmarc uses the BatchProcess overload that also takes sMxslt,
                            // and passes the marcxml function value.
                            iRet = objMarc.BatchProcess(ref sSource, ref sDest, ref sMxslt, mengine60.mengine60.BATCH_FUNCTIONS.marcxml, out errorCode, false, "");
                            oStopTime = System.DateTime.Now;
                            if (iRet > 0)
                            {
                                oProcessTime = oStopTime.Subtract(oStartTime);
                                Print2Console(iRet.ToString() + " files have been generated in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);

                            }
                            else
                                Print2Console("An error occurred during the batch process.\nError Number: " + errorCode.ToString(), bSilent);
                        }
                        else
                        {

                            // Remap shared by xmlmarc, marctoxml, xmltomarc and make: 1 stays 1,
                            // -marc8 (3) stays 3, -utf8 (4) becomes 2, and -raw (2) or anything
                            // else becomes 1. So "-utf8" passes 2 here but 4 in break.
                            switch (inMarcCharFormat)
                            {
                                case 1:
                                    inMarcCharFormat = 1;
                                    break;
                                case 3:
                                    inMarcCharFormat = 3;
                                    break;
                                case 4:
                                    inMarcCharFormat = 2;
                                    break;
                                default:
                                    inMarcCharFormat = 1;
                                    break;
                            }


                            // Converts MARCXML to MARC with the optional -mxslt stylesheet and the
                            // remapped charset code.
                            iRet = objMarc.ReadMARCXMLtoMARC(ref sSource, ref sDest, ref sMxslt, false, out errorCode, inMarcCharFormat);
                            oStopTime = System.DateTime.Now;
                            if (errorCode > 0)
                                Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);
                            else
                            {
                                oProcessTime = oStopTime.Subtract(oStartTime);
                                Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                            }
                        }
                    }
                    else if (sOperation == "xml") //transform an XML file to another XML format
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -xml\n" +
                                "\t-s: Required: File to break\n" +
                                "\t-d: Destination File\n" +
                                "\t-xslt: Path to xslt translation\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }
                        oStartTime = System.DateTime.Now;
                        // Applies the -xslt stylesheet to sSource and writes sDest. The parser
                        // already stopped the run if a given -xslt path could not be found.
                        iRet = objMarc.ReadXMLtoXML(ref sSource, ref sDest, ref sXSLT, out errorCode, null);



                        oStopTime = System.DateTime.Now;
                        if (errorCode > 0)
                            Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);
                        else
                        {
                            oProcessTime = oStopTime.Subtract(oStartTime);
                            Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                        }
                    }
                    else if (sOperation == "marctoxml") //read a MARC file and transform it to XML using a specified XSLT
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -marctoxml\n" +
                                "\t-s: Required: File to break\n" +
                                "\t-d: Destination File\n" +
                                "\t-mxslt: [Optional] Path to translation from mnemonic MARCXML to mnemonic\n" +
                                "\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n" +
                                "\t-batch: [Optional] -- sets batch option\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }
                        oStartTime = System.DateTime.Now;

                        // Same remap as xmlmarc, placed ahead of the encoding check.
                        switch (inMarcCharFormat)
                        {
                            case 1:
                                inMarcCharFormat = 1;
                                break;
                            case 3:
                                inMarcCharFormat = 3;
                                break;
                            case 4:
                                inMarcCharFormat = 2;
                                break;
                            default:
                                inMarcCharFormat = 1;
                                break;
                        }

                        // Any non-default -encoding is applied before either batch or single-file
                        // processing. An invalid name stops the run.
                        if (sEncoding != "marc8")
                        {

                            try
                            {
                                Encoding enc = Encoding.GetEncoding(sEncoding);
                                objMarc.UserDefined_Encoding = enc;

                            }
                            catch
                            {
                                Print2Console("Provided encoding: " + sEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping", bSilent);
                                return;
                            }
                        }

                        // In batch mode sSource must be a folder, and sDest is read as a ";" list
                        // of extensions rather than a path. Results go to a "processed_files"
                        // subfolder of the source as .xml files.
                        if (bBatch)
                        {
                            iRet = 0;
                            if (!(Directory.Exists(sSource)))
                                iRet = -1;


                            // The separator is appended to sSource when missing, so
                            // "processed_files" is built as a child of the folder rather than
                            // glued onto its name.
                            char cSep = System.IO.Path.DirectorySeparatorChar;
                            string sSeparator = cSep.ToString();


                            try
                            {
                                if (sSource.EndsWith(sSeparator) == false)
                                    sSource = sSource + sSeparator;
                                // CreateDirectory does nothing if the folder already exists. Any
                                // failure prints the exception and returns.
                                Directory.CreateDirectory(sSource + "processed_files");
                            }
                            catch (Exception ex)
                            {
                                iRet = -1;
                                Print2Console(ex.ToString(), bSilent);
                                return;
                            }



                            // For example "-d .mrc;.dat" gives [".mrc", ".dat"], and a file
                            // "a.MRC" matches because both sides are lowercased.
                            string[] sExtArray = sDest.Split(";".ToCharArray());
                            string sFileName = "";
                            string sfullPath = "";
                            errorCode = 0;
                            // GetFiles lists only the folder's top level, so files inside
                            // processed_files or other subfolders are never picked up.
                            foreach (string sFile in Directory.GetFiles(sSource))
                            {
                                sFileName = "";
                                // An empty -d yields one empty extension, and every file in the
                                // folder is accepted.
                                if ((sExtArray.Length == 1) && (sExtArray[0] == ""))
                                    sFileName = sFile;

                                if (sFileName.Length == 0)
                                {
                                    foreach (string sEXT in sExtArray)
                                    {
                                        if (sFile.ToLower().EndsWith(sEXT.ToLower()))
                                        {
                                            sFileName = sFile;
                                            break;
                                        }
                                    }
                                }
                                sfullPath = "";
                                if (sFileName != "")
                                {
                                    // The output name drops the source extension and adds ".xml".
                                    // "a.mrc" and "a.dat" would therefore both write
                                    // processed_files/a.xml, and the later one overwrites the
                                    // earlier.
                                    sfullPath = sSource + "processed_files" + sSeparator + Path.GetFileNameWithoutExtension(sFile) + ".xml";
                                    // iRet adds up the per-file counts. errorCode is overwritten
                                    // on each call, so after the loop it holds the last file's
                                    // code.
                                    iRet = iRet + objMarc.ReadMARCtoXML(ref sFileName, ref sfullPath, ref sXSLT, false, out errorCode);
                                }
                            }

                        }
                        else
                            iRet = objMarc.ReadMARCtoXML(ref sSource, ref sDest, ref sXSLT, false, out errorCode);
                        // Shared reporting for batch and single-file marctoxml: an error code
                        // above 0 prints the error, otherwise the total count and elapsed seconds.
                        oStopTime = System.DateTime.Now;
                        if (errorCode > 0)
                            Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);
                        else
                        {
                            oProcessTime = oStopTime.Subtract(oStartTime);
                            Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                        }
                    }
                    else if (sOperation == "xmltomarc") //takes XML and makes it MARC using MARCXML
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -xmltomarc\n" +
                                "\t-s: Required: File to break\n" +
                                "\t-d: Destination File\n" +
                                "\t-mxslt: Path to MARCXML to mnemonic transformation\n" +
                                "\t-xslt: Path from XML to MARCXML\n" +
                                "\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n" +
                                "\t-batch: [Optional] -- sets batch option\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }
                        string[] sExtArray;
                        string sFileName = "";
                        string sFullPath = "";

                        oStartTime = System.DateTime.Now;
                        switch (inMarcCharFormat)
                        {
                            case 1:
                                inMarcCharFormat = 1;
                                break;
                            case 3:
                                inMarcCharFormat = 3;
                                break;
                            case 4:
                                inMarcCharFormat = 2;
                                break;
                            default:
                                inMarcCharFormat = 1;
                                break;
                        }
                        // Batch mode returns without a message unless sDest names an existing
                        // directory. Files are read from sSource and written under sSource's
                        // processed_files folder.
                        if (bBatch)
                        {
                            iRet = 0;
                            sExtArray = sDest.Split(";".ToCharArray());

                            errorCode = 0;
                            // iRet is set to -1 and the branch returns, so the trailing newline is
                            // not printed either.
                            if (!(Directory.Exists(sDest)))
                            {
                                iRet = -1;
                                return;
                            }

                            char cSep = System.IO.Path.DirectorySeparatorChar;
                            string sSeperator = cSep.ToString();

                            try
                            {
                                if (sSource.EndsWith(sSeperator) == false)
                                    sSource = sSource + sSeperator;
                                Directory.CreateDirectory(sSource + "processed_files");
                            }
                            catch (Exception ex)
                            {
                                iRet = -1;
                                Print2Console(ex.ToString(), bSilent);
                                return;
                            }

                            foreach (string sFile in Directory.GetFiles(sSource))
                            {
                                sFileName = "";
                                if ((sExtArray.Length == 1) && (sExtArray[0] == ""))
                                    sFileName = sFile;

                                if (sFileName.Length == 0)
                                {
                                    foreach (string sEXT in sExtArray)
                                    {
                                        if (sFile.ToLower().EndsWith(sEXT.ToLower()))
                                        {
                                            sFileName = sFile;
                                            break;
                                        }
                                    }
                                }

                                if (sFileName != "")
                                {
                                    // As in marctoxml, the output keeps the base name and takes an
                                    // .xml extension, even though this branch produces MARC.
                                    sFullPath = sSource + "processed_files" + sSeperator + Path.GetFileNameWithoutExtension(sFile) + ".xml";
                                    iRet = iRet + objMarc.ReadXMLtoMARC(ref sFileName, ref sFullPath, ref sXSLT, ref sMxslt, false, out errorCode, inMarcCharFormat, null);
                                }
                            }
                        }
                        else
                            iRet = objMarc.ReadXMLtoMARC(ref sSource, ref sDest, ref sXSLT, ref sMxslt, false, out errorCode, inMarcCharFormat, null);

                        oStopTime = System.DateTime.Now;
                        if (errorCode > 0)
                            Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);
                        else
                        {
                            oProcessTime = oStopTime.Subtract(oStartTime);
                            Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                        }
                    }
                    else if (sOperation == "make")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -make\n" +
                                "\t-s: Required: Source File\n" +
                                "\t-d: Destination File\n" +
                                "\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n" +
                                "\t-batch: [Optional] -- sets batch option\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }
                        oStartTime = System.DateTime.Now;

                        if (bBatch)
                        {
                            // Batch make uses BatchProcess with the maker function; the charset
                            // switches are not applied on this path.
                            iRet = objMarc.BatchProcess(ref sSource, ref sDest, mengine60.mengine60.BATCH_FUNCTIONS.maker, out errorCode, false, "");
                            oStopTime = System.DateTime.Now;
                            if (iRet > 0)
                            {
                                oProcessTime = oStopTime.Subtract(oStartTime);
                                Print2Console(iRet.ToString() + " files have been generated in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);

                            }
                            else
                                Print2Console("An error occurred during the batch process.\nError Number: " + errorCode.ToString(), bSilent);
                        }
                        else
                        {
                            // Same remap as xmlmarc, so "-make -utf8" passes 2 to ReadMnemonic.
                            switch (inMarcCharFormat)
                            {
                                case 1:
                                    inMarcCharFormat = 1;
                                    break;
                                case 3:
                                    inMarcCharFormat = 3;
                                    break;
                                case 4:
                                    inMarcCharFormat = 2;
                                    break;
                                default:
                                    inMarcCharFormat = 1;
                                    break;
                            }

                            // Compiles text into MARC. A nonzero return count with errorCode 0 is
                            // reported as processed records.
                            iRet = objMarc.ReadMnemonic(ref sSource, ref sDest, out errorCode, inMarcCharFormat);
                            oStopTime = System.DateTime.Now;
                            if (errorCode > 0)
                                Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);
                            else
                            {
                                oProcessTime = oStopTime.Subtract(oStartTime);
                                Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                            }
                        }
                    }
                    else if (sOperation == "xml2json")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -xml2json\n" +
                                "\t-s: Required: Source file\n" +
                                "\t-d: Required: Destination file", bSilent);
                            return;
                        }
                        oStartTime = System.DateTime.Now;


                        // The return value is discarded, so the success message reports timing
                        // without a record count.
                        objMarc.ReadXMLtoJSON(ref sSource, ref sDest, out errorCode);



                        oStopTime = System.DateTime.Now;
                        // This branch treats any non-zero code, including negative ones, as an
                        // error.
                        if (errorCode != 0)
                            Print2Console("An error occurred during the process.\nError Number: " + errorCode.ToString(), bSilent);
                        else
                        {
                            oProcessTime = oStopTime.Subtract(oStartTime);
                            Print2Console("Records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                        }
                    }
                    else if (sOperation == "json2marc")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -json2marc\n" +
                                "\t-s: Required: Source File\n" +
                                "\t-d: Destination File\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }
                        oStartTime = System.DateTime.Now;


                        // JSON to MARC. Only errorCode above 0 counts as failure, and the returned
                        // count is printed.
                        iRet = objMarc.ReadJSONtoMARC(ref sSource, ref sDest, out errorCode);



                        oStopTime = System.DateTime.Now;
                        if (errorCode > 0)
                            Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);
                        else
                        {
                            oProcessTime = oStopTime.Subtract(oStartTime);
                            Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                        }
                    }
                    else if (sOperation == "marc2json")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -marc2json\n" +
                                "\t-s: Required: Source File\n" +
                                "\t-d: Destination File\n" +
                                "\t-pd: [Optional] -- stops process on marc error", bSilent);
                            return;
                        }
                        oStartTime = System.DateTime.Now;


                        // MARC to JSON, with the same success rule as json2marc.
                        iRet = objMarc.ReadMARCtoJSON(ref sSource, ref sDest, out errorCode);



                        oStopTime = System.DateTime.Now;
                        if (errorCode > 0)
                            Print2Console("An error occurred during the breaking process.\nError Number: " + errorCode.ToString(), bSilent);
                        else
                        {
                            oProcessTime = oStopTime.Subtract(oStartTime);
                            Print2Console(iRet.ToString() + " records have been processed in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds.", bSilent);
                        }
                    }
                    else if (sOperation == "split")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -split\n" +
                               "\t-s: Required: Source File\n" +
                               "\t-d: Destination Directory\n", bSilent);
                            return;
                        }
                        oStartTime = System.DateTime.Now;

                        // Printed through Console directly, so it appears even with -silent.
                        System.Console.WriteLine("Source: " + sSource + "\nDest: " + sDest + "\nrecords: " + inRecords.ToString());

                        // inRecords comes from -records and defaults to 1000. sDest names the
                        // folder for the split files.
                        iRet = objMarc.Split_MARCFile(ref sSource, ref sDest, inRecords);
                        oStopTime = System.DateTime.Now;
                        oProcessTime = oStopTime.Subtract(oStartTime);

                        // The reported count is the engine's return value plus one. A return of 4
                        // prints "5 files".
                        iRet = iRet + 1;
                        Print2Console(iRet.ToString() + " files have been generated in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds", bSilent);

                    }
                    else if (sOperation == "join")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -join\n" +
                                "\t-s: Required: Source File [Can be a file or directory]\n" +
                                "\t-d: Destination File\n" +
                                "\t-filter: [Optional] Extension to process if used in batch mode\n" +
                                "\t-recursive: [Optional] If a directory is in the source, this will join all subdirectory", bSilent);
                            return;
                        }

                        oStartTime = System.DateTime.Now;

                        // With -recursive, the source folder is expanded by ProcessDirectory using
                        // the -filter list (".mrc" by default), and the result replaces sSource.
                        if (bRecursive)
                        {
                            sSource = helpers.ProcessDirectory(sSource, sFileExt.Split(";".ToCharArray()));
                        }

                        // Any ";" separators in the source list become "|" before Join_MARCFile
                        // receives it. "a.mrc;b.mrc" reaches the engine as "a.mrc|b.mrc".
                        sSource = sSource.Replace(";", "|");
                        // The return value is not checked, so the "joined" message prints whatever
                        // the engine did.
                        objMarc.Join_MARCFile(ref sSource, ref sDest);
                        oStopTime = System.DateTime.Now;
                        oProcessTime = oStopTime.Subtract(oStartTime);

                        Print2Console("Files have been joined in " + oProcessTime.TotalSeconds.ToString("0.000000") + " seconds", bSilent);
                    }
                    else if (sOperation == "task")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe\n" +
                                "\t-task: Required: Path to task to run\n" +
                                "\t-s: Required: Source File [Can be a file or directory]\n" +
                                "\t-d: Destination File [can be a file or directory]\n" +
                                "\t-batch: [Optional] initiate batch mode\n" +
                                "\t-ext: [Optional] Extension to process if used in batch mode\n", bSilent);
                            return;
                        }

                        oStartTime = System.DateTime.Now;

                        try
                        {
                            // A single task run passes the source and destination paths unchanged
                            // to RunTask.
                            if (bBatch == false)
                            {
                                TaskClass.RunTask(sSource, sDest, sTask, false, null, false);
                            }
                            else
                            {
                                // Batch mode needs an existing source folder and a non-empty
                                // destination. Otherwise the usage text is printed and the run
                                // stops.
                                if (Directory.Exists(sSource) == false || sDest.Length == 0)
                                {
                                    Print2Console("Unable to complete request]n", bSilent);
                                    Print2Console("Usage: cmarcedit.exe\n" +
                                        "\t-task: Required: Path to task to run\n" +
                                        "\t-s: Required: Source File [Can be a file or directory]\n" +
                                        "\t-d: Destination File [can be a file or directory]\n" +
                                        "\t-batch: [Optional] initiate batch mode\n" +
                                        "\t-ext: [Optional] Extension to process if used in batch mode\n", bSilent);
                                    return;
                                }
                                else
                                {
                                    // The destination folder is created on demand. Failure to
                                    // create it stops the run with a message.
                                    if (Directory.Exists(sDest) == false)
                                    {
                                        try
                                        {
                                            Directory.CreateDirectory(sDest);
                                        }
                                        catch
                                        {
                                            Print2Console("Unable to create destination directory at: " + sDest, bSilent);
                                            return;
                                        }
                                    }

                                    // Only top-level files are processed, since GetFiles is given
                                    // no search option.
                                    string[] files = Directory.GetFiles(sSource);
                                    string sFilename = "";
                                    string sFileDest = "";
                                    foreach (string file in files)
                                    {
                                        // EndsWith here is case-sensitive, so with the default
                                        // ".mrc" filter "a.mrc" is processed and "a.MRC" is
                                        // skipped. An empty filter accepts every file.
                                        if (sFileExt.Length == 0 || file.EndsWith(sFileExt))
                                        {
                                            sFilename = Path.GetFileName(file);
                                            // Each output keeps its source file name inside the
                                            // destination folder. "in/x.mrc" becomes "out/x.mrc".
                                            sFileDest = Path.Combine(sDest, sFilename);
                                            TaskClass.RunTask(file, sFileDest, sTask, false, null, false);
                                        }
                                    }

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Task failures are caught here rather than in the outer handler, so
                            // the trailing newline is still printed.
                            Print2Console("Error processing Task.  Error Information:\n" + ex.ToString(), bSilent);
                        }
                    }
                    else if (sOperation == "dups?")
                    {
                        // dups? has no help text and needs an existing source file.
                        if (File.Exists(sSource) == false)
                        {
                            Print2Console("Source File does not exist...Stopping.", bSilent);
                            return;
                        }

                        // The IsMARC result tells the validator whether to read the file as binary
                        // MARC or as text.
                        bool bMARC = IsMARC(sSource);
                        marcvalidator.Validator validator = new marcvalidator.Validator();
                        // Prints only when duplicates are likely, listing the validator's
                        // CONTROL_FIELDS. When none are found, nothing beyond "Beginning
                        // Process..." is shown.
                        if (validator.Quick_Dup_Test(sSource, bMARC))
                        {
                            System.Console.WriteLine("This file likely has duplicate records. Duplicates determined by using the following criteria: " + validator.CONTROL_FIELDS + " as match points.");
                            return;
                        }
                    }
                    else if (sOperation == "marccount")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -s [source] -marccount", bSilent);
                            return;
                        }

                        if (File.Exists(sSource) == false)
                        {
                            Print2Console("Source File does not exist...Stopping.", bSilent);
                            return;
                        }

                        // The engine writes a converted copy to this temporary file. Only the
                        // returned count is used, and the file is deleted afterwards.
                        string sTempFile = Path.GetTempFileName();
                        bool MARC = IsMARC(sSource);
                        int iResult = 0;
                        mengine60.mengine60 e = helpers.CreateMARCEngine();
                        // MARC is counted by breaking it, text by compiling it. Either call
                        // returns the record count.
                        if (MARC)
                        {
                            iResult = e.ReadMarc(ref sSource, ref sTempFile, out errorCode);
                        }
                        else
                        {
                            iResult = e.ReadMnemonic(ref sSource, ref sTempFile, out errorCode);
                        }

                        // A count of 0 or more is printed as is; anything below prints "-1". The
                        // branch returns early, skipping the trailing newline.
                        if (iResult > -1)
                        {
                            Print2Console(iResult.ToString(), bSilent);
                        }
                        else
                        {
                            Print2Console("-1", bSilent);
                        }

                        // Deletion errors are ignored, so a locked temporary file can be left
                        // behind.
                        try
                        {
                            File.Delete(sTempFile);
                        }
                        catch { }

                        return;
                    }
                    else if (sOperation == "fieldcount")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -s [source] -d [dest] -fieldcount [tab|xml|html]", bSilent);
                            return;
                        }

                        if (File.Exists(sSource) == false)
                        {
                            Print2Console("Source File does not exist...Stopping.", bSilent);
                            return;
                        }

                        string sTempFile = "";
                        // This uses helpers.IsMARC rather than the local IsMARC. MARC input is
                        // first broken by ReadMarc into a temporary file, and that file becomes
                        // the report's source.
                        if (helpers.IsMARC(sSource))
                        {
                            mengine60.mengine60 _MarcEngine = helpers.CreateMARCEngine();
                            sTempFile = Path.GetTempFileName();
                            // A result of -1 or below stops with the error code. 0 or more is
                            // accepted and the source switches to the temporary file.
                            if (_MarcEngine.ReadMarc(ref sSource, ref sTempFile, out errorCode) > -1)
                            {
                                sSource = sTempFile;
                            }
                            else
                            {
                                Print2Console("Error processing MARC file", bSilent);
                                Print2Console("ErrorCode: " + errorCode.ToString(), bSilent);
                                return;
                            }
                        }


                        // tab is the default. The -fieldcount argument "xml" or "html" switches
                        // the report type.
                        meedit60.meedit60.ReportType r = meedit60.meedit60.ReportType.tab;
                        if (sunicode == "xml")
                        {
                            r = meedit60.meedit60.ReportType.xml;
                        }
                        else if (sunicode == "html")
                        {
                            r = meedit60.meedit60.ReportType.html;
                        }

                        meedit60.meedit60 obj = new meedit60.meedit60("");
                        try
                        {
                            Print2Console(sSource, bSilent);
                            obj.GenerateFieldCountReport(sSource, sDest, r);
                            Print2Console("Field Report Process has completed.", bSilent);
                            Print2Console("Report saved to: " + sDest, bSilent);

                            // The temporary file is removed only after a successful report. If
                            // GenerateFieldCountReport throws, the file is left behind.
                            if (!string.IsNullOrEmpty(sTempFile) && File.Exists(sTempFile))
                            {
                                try
                                {
                                    File.Delete(sTempFile);
                                }
                                catch { }
                            }

                        }
                        catch (Exception ex)
                        {
                            Print2Console("Field Report Process encountered an error", bSilent);
                            Print2Console("Error Information: \n" + ex.ToString(), bSilent);
                        }
                        return;
                    }
                    else if (sOperation == "validate")
                    {
                        if (File.Exists(sSource) == false)
                        {
                            Print2Console("Source File does not exist...Stopping.", bSilent);
                            return;
                        }
                        // -rules already stopped the program for a missing file, so a non-empty
                        // sRules that reaches here exists.
                        if (String.IsNullOrEmpty(sRules) == false && File.Exists(sRules) == false)
                        {
                            Print2Console("Rules file cannot be left blank....Stopping.", bSilent);
                            return;
                        }
                        // With a rules file, records are checked against those rules. Without one,
                        // only structure is checked: CheckFile for MARC, ValidateMnemonic for
                        // anything else.
                        if (String.IsNullOrEmpty(sRules) == false)
                        {
                            bool bMARC = IsMARC(sSource);
                            marcvalidator.Validator validator = new marcvalidator.Validator();
                            validator.UpdateStatus += new marcvalidator.ProcessedRecord(ObjValidator_UpdateStatus);
                            int recCount = 0;
                            // Returns the path of the report it wrote and the record count through
                            // recCount.
                            string outputFileName = validator.Validate_Tags(sRules, sSource, bMARC, out recCount);
                            // When no report file exists, nothing is printed and sDest is left as
                            // it was.
                            if (File.Exists(outputFileName))
                            {
                                try
                                {
                                    // Overwrites sDest with the report. A failed copy prints a
                                    // message instead.
                                    File.Copy(outputFileName, sDest, true);
                                    Print2Console("Validation has been completed.  Report has been saved to: " + sDest, bSilent);
                                    return;
                                }
                                catch
                                {
                                    Print2Console("Validation could not be completed...stopping.", bSilent);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // The structural check picks the validator method from the five-digit
                            // IsMARC test.
                            if (IsMARC(sSource))
                            {
                                marcvalidator.Validator validator = new marcvalidator.Validator();
                                // The returned array's length is printed first. Element 0 is the
                                // report path. With three elements, index 1 is printed as the
                                // error file and index 2 as the cleaned file.
                                string[] result = validator.CheckFile(sSource, bCleanup);
                                iRet = result.Length;
                                Print2Console(iRet.ToString(), bSilent);

                                // The report is printed only if the file at element 0 exists.
                                if (File.Exists(result[0]))
                                {
                                    // The cleaned-file message appears only for a three-element
                                    // result, which the printed text ties to the -clean run.
                                    if (result.Length == 3)
                                    {
                                        System.Console.WriteLine("File has been cleaned." + System.Environment.NewLine + "Cleaned File: " + result[2] + System.Environment.NewLine + "Error File: " + result[1] + System.Environment.NewLine + System.Environment.NewLine);
                                    }

                                    // The report is read as code page 1252 and printed in full
                                    // through Print2Console.
                                    StreamReader sr = new StreamReader(result[0], Encoding.GetEncoding(1252), false);
                                    Print2Console(sr.ReadToEnd(), bSilent);
                                    sr.Close();
                                }

                            }
                            else
                            {
                                // Text files are checked by ReadMnemonicFile, which receives
                                // bCleanup as its print flag and the current silent setting.
                                ReadMnemonicFile(sSource, bCleanup, bSilent);
                            }
                        }
                    }
                    else if (sOperation == "character")
                    {
                        Print2Console("in the right function", bSilent);
                        // Shared usage text, printed both for -help and when the -encoding value
                        // is missing or has no comma.
                        string sMsg = "Usage: cmarcedit.exe -character\n" +
                                       "\t-s: Required: Source File [Can be a file or directory]\n" +
                                       "\t-d: Required: Destination File[Can be a file or directory]\n" +
                                       "\t-encoding [source encoding, dest encoding] (valid values: utf8,marc8, codepage)\n" +
                                       "\t\t: *NOTE* if recursion is used, -s and -d must be directories\n" +
                                       "\t-recursive: [Optional] If a directory is in the source, \n" +
                                       "\t\t this will process all files in a directory with extension .mrc.\n" +
                                       "\t\t Use -filter to process other extensions\n" +
                                       "\t-filter: [Optional] semi-colon delimited list of file extensions\n" +
                                       "\t\t to process.  [Example: -filter .out;.mrc]";

                        if (bHelp)
                        {
                            Print2Console(sMsg, bSilent);
                            return;
                        }
                        // The two paths are compared as plain strings, so two different spellings
                        // of the same file are not caught here.
                        if (sSource == sDest)
                        {
                            Print2Console("The Source file and Destination file cannot be identical.", bSilent);
                            return;
                        }

                        // Recursive mode needs an existing source folder. A plain file at the
                        // destination path is deleted so a folder can be created there.
                        if (bRecursive)
                        {
                            if (Directory.Exists(sSource) == false)
                            {
                                Console.Write("Specified Directory: " + sSource + " for batch process doesn't appear to exist");
                                return;
                            }

                            // Deletion errors are swallowed; if the file remains, creating the
                            // folder below fails and stops the run.
                            if (File.Exists(sDest))
                            {
                                try
                                {
                                    File.Delete(sDest);

                                }
                                catch
                                {
                                }
                            }

                            // A trailing separator is added before the folder is created, so the
                            // later per-file destinations are built as children of it.
                            if (Directory.Exists(sDest) == false)
                            {
                                try
                                {
                                    if (sDest.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
                                        sDest = sDest + System.IO.Path.DirectorySeparatorChar.ToString();
                                    Print2Console(sDest, bSilent);
                                    Directory.CreateDirectory(sDest);
                                }
                                catch (Exception ex)
                                {
                                    Print2Console("Unable to access/create directory: " + sDest + "...stopping", bSilent);
                                    Print2Console(ex.ToString(), bSilent);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Non-recursive mode needs the source to be an existing file.
                            if (File.Exists(sSource) == false)
                            {
                                Print2Console("Source File does not exist...Stopping.", bSilent);
                                return;
                            }
                        }

                        if (string.IsNullOrEmpty(sDest))
                        {
                            Print2Console("Destintation File/Folder must be defined", bSilent);
                            return;
                        }


                        // The default "marc8" passes this check but fails the comma check below,
                        // so -encoding must always be given for -character.
                        if (string.IsNullOrEmpty(sEncoding))
                        {
                            Print2Console(sMsg, bSilent);
                            return;
                        }

                        // A value without a comma cannot name both sides and prints the usage
                        // text.
                        if (sEncoding.IndexOf(",") == -1)
                        {
                            Print2Console(sMsg, bSilent);
                            return;
                        }


                        // Only the first two comma parts are used. For example, "utf8,marc8" gives
                        // iCode 1 and iDest 0.
                        string[] EncodingValue = sEncoding.Split(",".ToCharArray());
                        string s1 = EncodingValue[0].Trim();
                        string s2 = EncodingValue[1].Trim();

                        int iCode = 0;
                        int iDest = 0;

                        // Each side maps "utf8" to 1 and "marc8" or blank to 0, and takes any
                        // other value as a code page number. A numeric "0" or "1" therefore means
                        // the same as marc8 or utf8.
                        if (s2 != "" && s2.ToLower() != "marc8" && s2.ToLower() != "utf8")
                        {
                            if (helpers.IsNumeric(s2, ""))
                            {
                                iDest = Convert.ToInt32(s2);
                            }
                            else
                            {
                                // A non-numeric value is cut just before "(": "1252 (Western)" has
                                // "(" at 5, so Substring(0, 4) gives "1252". A value with no "("
                                // makes Substring throw, and the outer handler reports it.
                                s2 = s2.Substring(0, s2.IndexOf("(") - 1).Trim();
                                iDest = Convert.ToInt32(s2);
                            }
                        }
                        else
                        {
                            // Case is ignored, so "UTF8" also gives 1. Everything else on this
                            // path, "marc8" or blank, gives 0.
                            switch (s2.ToLower())
                            {
                                case "utf8":
                                    iDest = 1;
                                    break;
                                default:
                                    iDest = 0;
                                    break;
                            }
                        }

                        // Same parsing for the source side. In "marc8,1252" the destination
                        // becomes 1252 and the source 0.
                        if (s1 != "" && s1.ToLower() != "marc8" && s1.ToLower() != "utf8")
                        {
                            if (helpers.IsNumeric(s1, ""))
                            {
                                iCode = Convert.ToInt32(s1);
                            }
                            else
                            {
                                s1 = s1.Substring(0, s1.IndexOf("(") - 1).Trim();
                                iCode = Convert.ToInt32(s1);
                            }
                        }
                        else
                        {
                            switch (s1.ToLower())
                            {
                                case "utf8":
                                    iCode = 1;
                                    break;
                                default:
                                    iCode = 0;
                                    break;
                            }
                        }

                        // In recursive mode the folder is expanded by ProcessDirectory with the
                        // -filter extensions, and its result replaces sSource.
                        if (bRecursive)
                        {
                            sSource = helpers.ProcessDirectory(sSource, sFileExt.Split(";".ToCharArray()));
                        }

                        // The list is split on "|". In non-recursive mode sSource is one file, so
                        // the array has one entry.
                        string[] sArray = sSource.Split("|".ToCharArray());
                        string DestFile = sDest;
                        foreach (string sForProcessing in sArray)
                        {
                            // Blank entries, such as one after a trailing "|", are skipped.
                            if (sForProcessing.Trim().Length == 0)
                                continue;

                            // In recursive mode each output goes into the destination folder under
                            // the source file's name. Otherwise every entry writes to sDest
                            // itself.
                            if (bRecursive)
                            {
                                DestFile = sDest;
                                if (sDest.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
                                    DestFile = sDest + System.IO.Path.DirectorySeparatorChar.ToString();

                                DestFile += Path.GetFileName(sForProcessing);
                            }

                            System.Console.WriteLine("Starting to process " + sForProcessing + "\nSaving to: " + DestFile);
                            // Each file runs through ConvertEncoding with the parsed source and
                            // destination codes.
                            ConvertEncoding(sForProcessing, DestFile, iCode, iDest);
                            Print2Console("Completed processing file: " + sForProcessing, bSilent);

                        }

                        Print2Console("\nProcess has been completed.", bSilent);

                    }
                    else if (sOperation == "export_delimited")
                    {
                        // Delimited export needs an existing source and an existing rules file.
                        // The rules file lists one field spec per line.
                        bool bMARC = false;

                        if (File.Exists(sSource) == false)
                        {
                            Print2Console("Source file not defined.  Usage: cmarcedit.exe -s [file] -d [file] -rules [file]" +
                                         "-export_delimited -D [delimiter options]", bSilent);
                            return;
                        }
                        if (File.Exists(sRules) == false)
                        {
                            Print2Console("The rules file for exporting delimiter data must be defined.  Usage: cmarcedit.exe -s [file] -d [file] -rules [file]" +
                                         "-export_delimited -D [delimiter options]", bSilent);
                            return;
                        }

                        //determine type
                        bMARC = IsMARC(sSource);

                        string destTemp = Path.GetTempFileName();
                        mengine60.mengine60 objMarcEngine = helpers.CreateMARCEngine();
                        string[] Options = new string[4];
                        // Any delimiter spec containing "tab" becomes the two-character escape.
                        // "-D tab,;" is therefore reduced to just the tab, and the ";" is dropped.
                        if (sDelim.IndexOf("tab") > -1)
                            sDelim = "\\t";

                        // Up to three comma-separated delimiters are used; any beyond the third
                        // are ignored. Slots with no matching part stay null.
                        string[] s = sDelim.Split(",".ToCharArray());
                        for (int i = 0; i < s.Length; i++)
                        {
                            // The two-character escape becomes a real tab, and a blank part
                            // becomes ",". "-D ;,|" gives Options[0] ";" and Options[2] "|".
                            if (s[i] == "\\t")
                                s[i] = "\t";
                            else if (s[i].Trim().Length == 0)
                                s[i] = ",";
                            // Options[1] is reserved for the normalization flag, so the second and
                            // third delimiters go to slots 2 and 3.
                            switch (i)
                            {
                                case 0:
                                    Options[0] = s[i];
                                    break;
                                case 1:
                                    Options[2] = s[i];
                                    break;
                                case 2:
                                    Options[3] = s[i];
                                    break;
                            }

                        }

                        //now open up the rules file
                        string sFields = "";
                        string sLine = "";

                        Options[1] = bNormal.ToString();

                        // The rules file is read as UTF-8, line by line, until Peek reports end of
                        // stream.
                        System.IO.StreamReader r = new System.IO.StreamReader(sRules, Encoding.UTF8);
                        while (r.Peek() > -1)
                        {
                            sLine = r.ReadLine();

                            // A "#NORMAL:#" line is a directive, not a field. Only the exact text
                            // "true" after the marker turns bNormal on.
                            if (sLine.IndexOf("#NORMAL:#") > -1)
                            {
                                sLine = sLine.Replace("#NORMAL:#", "").Trim();
                                if (sLine == "true")
                                    bNormal = true;
                                else
                                    bNormal = false;
                            }
                            else if (sLine.Trim().Length > 0)
                            {
                                string sTemp = sLine;

                                // A leading "LDR" is rewritten as "000", so the leader is
                                // requested like a numbered field: "LDR" becomes "000".
                                if (sTemp.StartsWith("LDR"))
                                    sTemp = "000" + sTemp.Substring(3);

                                // Lines are joined with commas, and the final comma is removed
                                // below. Lines "LDR" and "245$a" give "000,245$a".
                                sFields = sFields + sTemp + ",";
                            }
                        }
                        r.Close();



                        // The Length check keeps an empty rules file from making Substring run on
                        // an empty string.
                        if (sFields.Length > 0)
                            sFields = sFields.Substring(0, sFields.Length - 1);

                        // The return value is not checked; the "outputted" message prints
                        // regardless.
                        iRet = objMarcEngine.Delimited_Output(ref sSource, ref sDest, ref sFields, bMARC, ref Options, true);

                        Print2Console("Items have been outputted to: " + sDest, bSilent);

                    }
                    else if (sOperation == "view")
                    {
                        bool bIsMARC = false;
                        // A missing source prints usage only; the cleanup check below still runs
                        // but finds nothing to delete.
                        if (File.Exists(sSource) == false)
                        {
                            Print2Console("Source file not defined.  Usage: cmarcedit.exe -s [file] -view [optional: -buffer all|#]", bSilent);
                        }
                        else
                        {
                            // With -pretty, MARC input is broken into text in a temporary file,
                            // which becomes the file shown and is deleted afterwards.
                            if (bPretty == true)
                            {
                                if (IsMARC(sSource) == true)
                                {
                                    string sTempFile = Path.GetTempFileName();
                                    mengine60.mengine60 oMarc = helpers.CreateMARCEngine();
                                    int err = 0;
                                    int ret = oMarc.ReadMarc(ref sSource, ref sTempFile, out err);

                                    // Any non-zero return switches to the broken copy. A 0 result
                                    // keeps showing the raw source, and nothing is marked for
                                    // deletion.
                                    if (ret != 0)
                                    {
                                        sSource = sTempFile;
                                        bIsMARC = true;
                                    }
                                }
                            }
                            // A -buffer value that is not numeric is replaced by 2000 before the
                            // size is read.
                            if (helpers.IsNumeric(sBuffer, "") == false)
                                sBuffer = "2000";
                            if (sBuffer.Trim().Length > 0 && helpers.IsNumeric(sBuffer, ""))
                            {
                                int inBuff = Convert.ToInt32(sBuffer);
                                StreamReader sr = new StreamReader(sSource, Encoding.GetEncoding(1252), false);
                                // The buffer holds exactly the requested number of characters,
                                // read in code page 1252.
                                char[] oBuff = new char[inBuff];
                                // ReadBlock returns the number of characters actually read, so a
                                // 500-character file with the default buffer prints 500
                                // characters, not 2000.
                                int iRead = sr.ReadBlock(oBuff, 0, oBuff.Length);
                                Print2Console(new string(oBuff, 0, iRead), bSilent);
                                sr.Close();
                            }
                            else if (sBuffer.ToLower() == "all")
                            {
                                StreamReader sr = new StreamReader(sSource, Encoding.GetEncoding(1252), false);
                                Print2Console(sr.ReadToEnd(), bSilent);
                                sr.Close();
                            }
                        }

                        // Only the temporary broken copy is deleted, marked by bIsMARC. The user's
                        // source is never removed.
                        if (bPretty == true)
                        {
                            if (bIsMARC)
                            {
                                try
                                {
                                    File.Delete(sSource);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    else if (sOperation == "collections")
                    {
                        //first, look for the profile

                        if (sRules.Trim().Length == 0)
                        {
                            // Without -rules, the profile is loaded from the config data folder.
                            sRules = helpers.ConfigDataPath() + "linked_data_profile.xml";
                        }

                        // A missing profile prints nothing beyond the opening message.
                        if (File.Exists(sRules))
                        {
                            string strTemplateXML = File.ReadAllText(sRules, Encoding.UTF8);

                            System.Xml.XmlDocument tempDoc = new System.Xml.XmlDocument();
                            tempDoc.LoadXml(strTemplateXML);

                            // Each collection element under the profile's collections list is
                            // reported.
                            System.Xml.XmlNodeList rulesNodes = tempDoc.SelectNodes("/marcedit_linked_data_profile/collections/collection");
                            Print2Console("Linked Data Resources Profiled:", bSilent);

                            foreach (System.Xml.XmlNode n in rulesNodes)
                            {
                                System.Xml.XmlNode name = n.SelectSingleNode("name");
                                System.Xml.XmlNodeList labels = n.SelectNodes("label");
                                System.Xml.XmlNode uri = n.SelectSingleNode("uri");
                                System.Xml.XmlNode path = n.SelectSingleNode("path");
                                System.Xml.XmlNode pattern = n.SelectSingleNode("pattern");
                                // SelectNodes returns a list even when no labels exist, so each
                                // collection prints its name, then one identifier line per label.
                                if (labels != null)
                                {
                                    Print2Console("Collection Name: " + name.InnerText, bSilent);
                                    foreach (System.Xml.XmlNode l in labels)
                                    {
                                        Print2Console("Collection Identifier: " + l.InnerText, bSilent);
                                    }
                                }

                                // A blank line separates collections in the listing.
                                Print2Console("", bSilent);
                            }
                        }

                    }
                    else if (sOperation == "verify_url")
                    {
                        if (bHelp)
                        {
                            Print2Console("Usage: cmarcedit.exe -verify-url\n" + "\t-s: Required: Source File \n" + "\t-d: Destination File\n" +
                                "\t-verify-url-display-field: [Optional] Sets display field\n" + "\t-verify-url-xslt: [optional] path to xslt for report generation\n" +
                                "\t-verify-url-report-type: [optional - html, xml]", bSilent);
                            return;
                        }

                        oStartTime = System.DateTime.Now;

                        // The URL checker's progress events go to a handler with an empty body.
                        check_url.HTTPClass obj = new check_url.HTTPClass();
                        obj.UpdateStatus += new check_url.ProcessedRecord(objHTTP_UpdateStatus);
                        // Without an -mxslt or -verify-url-xslt value, the bundled url_verify.xsl
                        // from the XSLT folder is used.
                        if (sMxslt == "")
                            sMxslt = helpers.XSLTPath() + "url_verify.xsl";

                        if (sDisplayField.Trim().Length == 0)
                            sDisplayField = "245";

                        // A single "all" action is passed to the URL checker.
                        string[] Actions = new string[1];
                        Actions[0] = "all";

                        // The same stylesheet is given to the checker and later used by
                        // TransformDocument to build the final report.
                        obj.XSLT_PATH = sMxslt;
                        obj.MARC_Title = sDisplayField;
                        obj.IsMARC = helpers.IsMARC(sSource);
                        mengine60.mengine60.XSLT_ENGINE eType = mengine60.mengine60.XSLT_ENGINE.Net;
                        // Only "html" and "xml" are recognised; other -verify-url-report-type
                        // values fall back to html.
                        switch (shtml)
                        {
                            case "html":
                                obj.reportType = check_url.HTTPClass.REPORT_TYPE.html;
                                break;
                            case "xml":
                                obj.reportType = check_url.HTTPClass.REPORT_TYPE.xml;
                                break;
                            default:
                                obj.reportType = check_url.HTTPClass.REPORT_TYPE.html;
                                break;
                        }

                        int iRecord = 0;
                        try
                        {
                            // The checker writes its raw results to this temporary file, which is
                            // then transformed into sDest.
                            string sTempFile = Path.GetTempFileName();

                            // On success, the temporary results are transformed with the .NET XSLT
                            // engine. On failure they are copied to sDest as intermediate output.
                            if (obj.Validate_URLs(sSource, sTempFile, Actions, out iRecord))
                            {
                                string sError = "";

                                try
                                {
                                    // TransformDocument sets sError to the engine's last error
                                    // when the transform reports an error code above 0.
                                    TransformDocument(eType, sTempFile, sDest, sMxslt, out sError);
                                    // The completion message prints only for an empty error text.
                                    // A non-empty one leaves the output unreported.
                                    if (sError.Trim().Length == 0)
                                    {
                                        oStopTime = System.DateTime.Now;
                                        oProcessTime = oStopTime.Subtract(oStartTime);
                                        Print2Console("Process has completed in " + oProcessTime.TotalSeconds.ToString() + " seconds.\nResults saved to: " + sDest, bSilent);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Print2Console(ex.ToString(), bSilent);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Overwrites sDest with the intermediate results. Copy errors
                                    // are ignored.
                                    File.Copy(sTempFile, sDest, true);
                                    Print2Console("An error occurred.  Copying intermediate results to:\n" + sDest, bSilent);
                                }
                                catch { }
                            }
                        }
                        catch (Exception ex)
                        {
                            Print2Console(ex.ToString(), bSilent);
                        }
                    }
                    else if (sOperation == "bibframe")
                    {
                        Hashtable objOptions = new Hashtable();
                        // The stylesheet path is always set to the bibframe2 XSLT in the XSLT
                        // folder, replacing any -mxslt value.
                        sMxslt = helpers.XSLTPath() + "bibframe2" + System.IO.Path.DirectorySeparatorChar.ToString() + "marc2bibframe2.xsl";
                        // A source that is blank or missing stops with a usage example, printed
                        // even with -silent.
                        if (sSource.Trim().Length == 0 || !File.Exists(sSource))
                        {
                            Console.WriteLine("Source file must be valid and exist.\nUsage Example: >>cmarcedit.exe -s [your source] -d [your output] -bibframe [optional -idfield -baseuri -output]");
                            return;
                        }

                        if (sDest.Trim().Length == 0)
                        {
                            Console.WriteLine("Destination file must be valid.\nUsage Example: >>cmarcedit.exe -s [your source] -d [your output] -bibframe [optional -idfield -baseuri -output]");
                            return;
                        }

                        // MARC input is first turned into MARCXML in a temporary file. If
                        // ReadMARCXML returns 0 or less, the original source goes on unchanged.
                        if (IsMARC(sSource))
                        {
                            string tempfile = Path.GetTempFileName();
                            int ierr1 = 0;
                            // Uses the shared engine, so earlier engine settings such as PanicDump
                            // still apply.
                            iRet = objMarc.ReadMARCXML(ref sSource, ref tempfile, true, out ierr1);
                            if (iRet > 0)
                                sSource = tempfile;
                        }

                        // These three keys are passed to the stylesheet. The serialization is
                        // always "rdfxml".
                        objOptions["baseuri"] = sBaseURI;
                        objOptions["serialization"] = "rdfxml";
                        objOptions["idfield"] = sIDField;


                        Print2Console("Starting Conversion Process....", bSilent);
                        errorCode = 0;
                        // The overload that takes the options table returns -1 or less on failure,
                        // and then the engine's XSLTError text is printed.
                        if (objMarc.ReadXMLtoXML(ref sSource, ref sDest, ref sMxslt, false, out errorCode, objOptions, null) > -1)
                            Print2Console("Process has been completed.", bSilent);
                        else
                        {
                            Print2Console("Transformation Error: " + objMarc.XSLTError, bSilent);
                        }
                    }
                    else if (sOperation == "buildlinks")
                    {
                        string[] Library = null;

                        // -options is a comma list such as "lcid,viaf:lc,oclcworkid:001". Without
                        // it, usage is printed and the branch returns.
                        if (!string.IsNullOrEmpty(sExt))
                        {
                            Library = sExt.Split(",".ToCharArray());
                        }
                        else
                        {
                            Console.WriteLine("Usage: cmarcedit.exe -s [source] -d [dest] -buildlinks -options [options]\nYou must define linking options.  Type -help for linking option values.");
                            Print2Console("\n", bSilent);
                            return;
                        }


                        Hashtable objOptions = new Hashtable();

                        // Tokens are matched exactly and case-sensitively. Tokens that match no
                        // rule are ignored.
                        foreach (string s in Library)
                        {
                            // An exact keyword sets its flag, and continue jumps to the next token
                            // so the prefix checks are skipped. A bare "oclcworkid" uses field
                            // "001".
                            switch (s)
                            {
                                case "lcid":
                                    objOptions["LCID"] = true;
                                    continue;
                                case "autodetect":
                                    objOptions["AUTOSUBJECT"] = true;
                                    continue;
                                case "oclcworkid":
                                    objOptions["OCLCWORKID"] = true;
                                    objOptions["OCLCFIELD"] = "001";
                                    continue;
                                case "3xx":
                                    objOptions["F3xx"] = true;
                                    continue;
                                
                            }

                            // "oclcworkid:035" sets the flag with field "035". A token such as
                            // "oclcworkidX" with no colon makes the [1] index throw, and the outer
                            // handler reports it.
                            if (s.StartsWith("oclcworkid"))
                            {
                                objOptions["OCLCWORKID"] = true;
                                string oField = s.Split(":".ToCharArray())[1];
                                objOptions["OCLCFIELD"] = oField;
                            }

                            // "viaf" alone uses the engine's LC/NACO index constant. "viaf:all"
                            // sets an empty index, and any other suffix such as "viaf:bnf" is
                            // stored as given.
                            if (s.StartsWith("viaf"))
                            {
                                objOptions["VIAF"] = true;
                                if (s.IndexOf(":") > -1)
                                {
                                    string index = s.Split(":".ToCharArray())[1];
                                    if (index == "all")
                                    {
                                        objOptions["VIAFINDEX"] = "";
                                    }
                                    else
                                    {
                                        objOptions["VIAFINDEX"] = index;
                                    }
                                }
                                else
                                {
                                    // Default index when no colon follows "viaf".
                                    objOptions["VIAFINDEX"] = melinked_data.KnownValues.VIAF_INDEX_LC_NACO;
                                }


                            }

                            // "limit:mesh" restricts linking to the "mesh" collection. "limit"
                            // without a colon throws at the [1] index.
                            if (s.StartsWith("limit"))
                            {
                                objOptions["LIMITCOLLECTION"] = s.Split(":".ToCharArray())[1];
                            }

                        }

                        // The rules file is taken from -rules when it exists, otherwise from the
                        // config data profile if present. If neither exists, RULESFILE is left
                        // unset.
                        if (sRules != "")
                        {
                            if (File.Exists(sRules))
                            {
                                objOptions["RULESFILE"] = sRules;
                            }
                            else if (File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                            {
                                objOptions["RULESFILE"] = helpers.ConfigDataPath() + "linked_data_profile.xml";
                            }

                        }
                        else if (File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                        {
                            objOptions["RULESFILE"] = helpers.ConfigDataPath() + "linked_data_profile.xml";
                        }

                        //hook it up

                        mengine60.mengine60 objMarcEngine = helpers.CreateMARCEngine();
                        // Destination and source must be non-empty, and the source must exist.
                        // Each failure prints a message and returns.
                        if (sDest.Trim().Length == 0)
                        {
                            Print2Console("Save File cannot be left blank.", bSilent);
                            Print2Console("\n", bSilent);
                            return;
                        }

                        if (sSource.Trim().Length == 0)
                        {
                            Print2Console("Source file cannot be left blank.", bSilent);
                            Print2Console("\n", bSilent);
                            return;
                        }
                        if (File.Exists(sSource) == false)
                        {
                            Print2Console("Source file doesn't appear to exist.", bSilent);
                            Print2Console("\n", bSilent);
                            return;
                        }

                        // For text input, BuildLinks writes straight to sDest. For MARC input, the
                        // source is broken into a temporary text file and the linked output goes
                        // to another temporary file.
                        string temp = sDest;
                        bool bMARC = false;
                        // IsMARC decides both the conversion here and the reassembly path after
                        // linking.
                        if (IsMARC(sSource))
                        {
                            bMARC = true;
                            string mnemonicTemp = Path.GetTempFileName();
                            temp = Path.GetTempFileName();

                            int intErrors = 0;
                            // If ReadMarc returns 0 or less, the original MARC path is kept as the
                            // source.
                            iRet = objMarcEngine.ReadMarc(ref sSource, ref mnemonicTemp, out intErrors);
                            if (iRet > 0)
                                sSource = mnemonicTemp;
                        }

                        //check the profile location:
                        try
                        {
                            // Syncs the config profile with the copy under the shadow path's
                            // configs folder. A missing config copy is copied over, and one that
                            // exists is refreshed when its size differs.
                            if (File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml") == false)
                            {
                                if (File.Exists(helpers.ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "linked_data_profile.xml"))
                                {
                                    File.Copy(helpers.ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "linked_data_profile.xml", helpers.ConfigDataPath() + "linked_data_profile.xml", true);
                                }
                            }
                            else
                            {
                                // Only sizes are compared, so a changed profile of the same length
                                // is not refreshed. If the shadow file is missing, FileInfo.Length
                                // throws and the empty catch skips the sync.
                                if (new FileInfo(helpers.ConfigDataPath() + "linked_data_profile.xml").Length !=
                                    new FileInfo(helpers.ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "linked_data_profile.xml").Length)
                                {
                                    File.Copy(helpers.ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "linked_data_profile.xml", helpers.ConfigDataPath() + "linked_data_profile.xml", true);
                                }

                            }
                        }
                        catch { }



                        // Resets the shared counter so progress lines start at 1 for this run.
                        icount = 0;
                        meedit60.meedit60 obj = new meedit60.meedit60("");
                        obj.UpdateStatus += new meedit60.ProcessedRecord(objE_UpdateStatus);
                        // Returns the path it wrote. An empty string means linking failed.
                        temp = obj.BuildLinks(sSource, temp, objOptions, true);

                        // On failure the branch returns without touching sDest in the MARC case.
                        // In the text case, any partial output left by BuildLinks remains.
                        if (temp == "")
                        {
                            Print2Console("Linked data process could not be completed..No changes were made.", bSilent);
                            Print2Console("\n", bSilent);
                            return;

                        }


                        // For MARC input, the linked text is compiled back into MARC at sDest,
                        // unless sDest ends with ".mrk", in which case the text is copied there.
                        if (bMARC)
                        {
                            // The check is case-insensitive, so "OUT.MRK" keeps text output.
                            if (sDest.ToLower().EndsWith(".mrk") == false)
                            {
                                int cnt = 0;
                                iRet = objMarcEngine.ReadMnemonic(ref temp, ref sDest, out cnt);
                            }
                            else
                            {
                                try
                                {
                                    File.Copy(temp, sDest, true);
                                    File.Delete(temp);
                                }
                                catch { }
                            }

                        }
                        else if (sDest.ToLower().EndsWith(".mrc"))
                        {
                            // For text input with an ".mrc" destination, BuildLinks has already
                            // written text to sDest. That text is copied to a temporary file and
                            // compiled back over sDest as MARC.
                            temp = Path.GetTempFileName();
                            File.Copy(sDest, temp, true);
                            int cnt = 0;
                            iRet = objMarcEngine.ReadMnemonic(ref temp, ref sDest, out cnt);
                            try
                            {
                                File.Delete(temp);
                            }
                            catch { }
                        }

                        Print2Console("Linked Data Process has been completed.", bSilent);



                    }
                    else
                    {
                        // Reached when sOperation matches no branch, for example with no operation
                        // switch and no -help.
                        Print2Console("Error: Couldn't discern break type.\n\n", bSilent);
                    }

                    // Printed after every branch that does not return early, including the
                    // unknown-operation case.
                    Console.Write("\n");
                }
                catch (Exception ex)
                {
                    // Reports any exception not caught inside a branch, for example from
                    // Convert.ToInt32 or a missing file opened by IsMARC.
                    Print2Console("Unhandled Exception:\n\n" + ex.ToString(), bSilent);
                    Console.Write("\n");
                }
            }
        }

        /// <summary>
        /// Receives validator progress during rule validation and does nothing with it.
        /// </summary>
        private static void ObjValidator_UpdateStatus(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attached to the shared engine's status event in Main; its body is empty.
        /// </summary>
        private static void ObjMarc_UpdateStatus(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Creates its own engine and selects the .NET or XmlDoc XSLT engine, then runs an
        /// XML-to-XML transform. sError is empty on success and holds the engine's last error when
        /// the code is above 0.
        /// </summary>
        private static void TransformDocument(mengine60.mengine60.XSLT_ENGINE e_type, string source, string sdest, string sxslt, out string sError)
        {
            DateTime t = DateTime.Now;
            //Open up the engine
            mengine60.mengine60 oEngine = helpers.CreateMARCEngine();
            // Any value other than Net selects XmlDoc. The verify-url branch always passes Net.
            if (e_type == mengine60.mengine60.XSLT_ENGINE.Net)
                oEngine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.Net;
            else
                oEngine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.XmlDoc;

            int error = 0;
            // The overload with a null last argument writes sdest directly.
            oEngine.ReadXMLtoXML(ref source, ref sdest, ref sxslt, out error, null);
            // Only codes above 0 count as errors, so a negative code also leaves sError empty.
            if (error > 0)
            {
                sError = oEngine.MARCEngine_LastError;
            }
            else
                sError = "";
        }

        /// <summary>
        /// Receives URL-checker progress events during -verify-url and ignores them.
        /// </summary>
        private static void objHTTP_UpdateStatus(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Converts a file's character encoding. codepage and destcodepage use 0 for marc8, 1 for
        /// utf8, and any other value as a Windows code page. Text input is compiled to MARC first
        /// and broken to text, then compiled to dest through the branch chosen by the code pair.
        /// When the input was text and dest does not end in "mrc", dest is broken back to text at
        /// the end.
        /// </summary>
        private static void ConvertEncoding(string s, string d, int codepage, int destcodepage)
        {
            string source = s;
            string dest = d;
            string sTemp = "";
            // Two temporary files are reserved up front. sTemp2 is replaced with a fresh name each
            // time its contents become the next step's source, so no step overwrites its own
            // input.
            string sTemp2 = Path.GetTempFileName();
            string sTemp3 = Path.GetTempFileName();
            // Set when the input is text, so the output can be turned back into text. A
            // destination ending in "mrc" clears it and keeps MARC output.
            bool bDeleteDest = false;
            int errors = 0;
            string sourceX = s;


            mengine60.mengine60 oMarc = helpers.CreateMARCEngine();
            // helpers.IsMARC decides whether the input must first be compiled from text.
            if (helpers.IsMARC(source) == false)
            {
                bDeleteDest = true;
                if (d.ToLower().EndsWith("mrc"))
                    bDeleteDest = false;

                // The compiled MARC becomes the source. sTemp2 then gets a new name so the next
                // write does not overwrite it.
                oMarc.ReadMnemonic(ref source, ref sTemp2, out errors);
                source = sTemp2;
                // The compiled file keeps its old temporary name and is not in the cleanup list
                // below.
                sTemp2 = Path.GetTempFileName();
            }
            else
                source = sourceX;

            //OK, now if not already utf8, set to UTF8
            if (helpers.IsMARC(source))
            {
                // The break call depends on the source code: 0 passes charset 4, 1 uses the
                // default overload, and any code page passes 2. For example, "1252,utf8" breaks
                // with 2.
                if (codepage == 0)
                    oMarc.ReadMarc(ref source, ref sTemp2, out errors, 4);
                else if (codepage == 1)
                    oMarc.ReadMarc(ref source, ref sTemp2, out errors);
                else
                    oMarc.ReadMarc(ref source, ref sTemp2, out errors, 2);

                source = sTemp2;
                // Moves on to a fresh temporary name before the branch below writes into sTemp2
                // again.
                sTemp2 = Path.GetTempFileName();


                // Any break error prints a message and returns. Temporary files are kept and dest
                // is not written.
                if (errors != 0)
                {
                    System.Console.WriteLine("An Error occurred while attempting to process the records.  Generally, these kinds of errors are related to data formatting issues.  Please use the MarcValidator to Identify Record Structure Errors to determine if the problem is format related.");
                    return;
                }
            }

            // Cleared so the final cleanup test reflects only the conversion steps below.
            errors = 0;

            // marc8 to utf8: the broken text is compiled straight into dest with the default
            // overload.
            if ((codepage == 0) && (destcodepage == 1))
            {
                oMarc.ReadMnemonic(ref source, ref dest, out errors);
            }
            else if ((codepage == 0) && (destcodepage != 1))
            {
                // marc8 to a code page: compile with 2, break to sTemp3, ConvertCustomEncoding to
                // the target page into a new file (sTemp), then compile that into dest.
                oMarc.ReadMnemonic(ref source, ref sTemp2, out errors, 2);
                oMarc.ReadMarc(ref sTemp2, ref sTemp3, out errors);
                sTemp = oMarc.ConvertCustomEncoding(ref sTemp3, destcodepage);
                oMarc.ReadMnemonic(ref sTemp, ref dest, out errors);
            }
            else if ((codepage != 0) && (codepage != 1) && (destcodepage == 0))
            {
                // Code page to marc8: ConvertCustomEncodingEx converts from the source page with
                // target 1, and the result is compiled into dest with charset 3.
                sTemp = oMarc.ConvertCustomEncodingEx(ref source, codepage, 1);
                oMarc.ReadMnemonic(ref sTemp, ref dest, out errors, 3);
            }
            else if ((codepage != 0) && (codepage != 1) && (destcodepage == 1))
            {
                // Code page to utf8: the custom conversion goes straight to code 1, then the
                // result is compiled with the default overload.
                sTemp = oMarc.ConvertCustomEncodingEx(ref source, codepage, destcodepage);
                oMarc.ReadMnemonic(ref sTemp, ref dest, out errors);
            }
            else if ((codepage == 1) && (destcodepage == 0))
            {
                // utf8 to marc8 needs no custom conversion; the text is compiled into dest with
                // charset 3.
                oMarc.ReadMnemonic(ref source, ref dest, out errors, 3);

            }
            else if ((codepage == 1) && (destcodepage != 0))
            {
                // utf8 to a code page: the custom conversion goes from 1 to the target page, then
                // the result is compiled into dest.
                sTemp = oMarc.ConvertCustomEncodingEx(ref source, codepage, destcodepage);
                oMarc.ReadMnemonic(ref sTemp, ref dest, out errors);
            }
            else
            {
                // The earlier branches cover every pair with 0 or 1 as the source, plus a code
                // page to 0 or 1. Only a code page to another code page reaches this branch.
                sTemp = oMarc.ConvertCustomEncodingEx(ref source, codepage, destcodepage);
                oMarc.ReadMnemonic(ref sTemp, ref dest, out errors);
            }

            // dest currently holds compiled MARC, but the input was text. It is broken back into a
            // temporary file, which replaces dest only when that break reports no errors.
            if (bDeleteDest)
            {
                //we need to process the character translation...but destination was mnemonic
                string sDestTemp = Path.GetTempFileName();

                // The temporary name for the broken output is not added to the cleanup list;
                // File.Move consumes it on success.
                oMarc.ReadMarc(ref dest, ref sDestTemp, out errors);

                if (errors == 0)
                {
                    try
                    {
                        File.Delete(dest);
                        File.Move(sDestTemp, dest);
                    }
                    catch
                    {
                    }
                }
            }

            // Temporary files are removed only when the last step reported no errors. After a
            // failure they stay for inspection. Deletion errors are ignored.
            if (errors == 0)
            {
                try
                {
                    if (File.Exists(sTemp2))
                        File.Delete(sTemp2);

                    if (File.Exists(sTemp3))
                        File.Delete(sTemp3);

                    if (File.Exists(sTemp))
                        File.Delete(sTemp);
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads a mnemonic file into RAM, checks SIZE LIMIT to make sure we don't bog anything down
        /// </summary>
        /// <param name="sSource">Source file being processed</param>
        private static void ReadMnemonicFile(string sSource, bool bprint = false, bool bSilent = false)
        {
            // A missing file prints a message and returns without calling the validator.
            if (!(File.Exists(sSource)))
            {
                Print2Console("Unable to check file.", bSilent);
                return;
            }

            string sLine = "";
            // ValidateMnemonic returns the path of the report it wrote. bprint, which is the
            // -clean flag from Main, is passed through.
            sLine = new marcvalidator.Validator().ValidateMnemonic(sSource, bprint);

            string sReturn = "";
            if (bprint)
            {
                // With cleaning on, the message names files built from the source path plus
                // "_clean_rev.mrk" and "_errors_rev.mrk". These names are assembled here and not
                // checked for existence.
                sReturn = "File has been cleaned." + System.Environment.NewLine + "Cleaned File: " + sSource + "_clean_rev.mrk" + System.Environment.NewLine + "Error File: " + sSource + "_errors_rev.mrk" + System.Environment.NewLine + System.Environment.NewLine;
            }

            // The report's size decides whether it is printed or moved to a log.
            FileInfo oInfo = new FileInfo(sLine);
            // Reports over 10260 bytes are moved into the user data folder as a log named with the
            // current millisecond (0 to 999), instead of being printed.
            if (oInfo.Length > 10260)
            {
                //we'll dump to the log
                string llFile = helpers.UserDataPath() + "valiatorlog" + DateTime.Now.Millisecond.ToString() + ".log";
                if (File.Exists(llFile))
                {
                    try
                    {
                        File.Delete(llFile);
                        File.Move(sLine, helpers.UserDataPath() + "valiatorlog" + DateTime.Now.Millisecond.ToString() + ".log");
                        System.Console.WriteLine(sReturn + "Log file generated is " + oInfo.Length.ToString() + "\nLog file can be found at: " + llFile);

                    }
                    catch
                    {
                        System.Console.WriteLine(sReturn + "Log file generated is " + oInfo.Length.ToString() + "\nLog file can be found at: " + sLine);

                    }
                }
                else
                {
                    // These console writes bypass Print2Console, so they appear even with -silent.
                    // If the move fails, the message points to the report's original location.
                    try
                    {
                        File.Move(sLine, helpers.UserDataPath() + "valiatorlog" + DateTime.Now.Millisecond.ToString() + ".log");
                        System.Console.WriteLine(sReturn + "Log file generated is " + oInfo.Length.ToString() + "\nLog file can be found at: " + llFile);

                    }
                    catch
                    {
                        System.Console.WriteLine(sReturn + "Log file generated is " + oInfo.Length.ToString() + "\nLog file can be found at: " + sLine);

                    }

                }

            }
            else
            {
                // Smaller reports are read in code page 1252 and printed after any cleaning
                // message.
                string PrintLine = "";
                StreamReader sr = new StreamReader(sLine, Encoding.GetEncoding(1252), false);
                PrintLine = sr.ReadToEnd();
                sr.Close();
                Print2Console(sReturn + PrintLine, bSilent);
            }


        }

        /// <summary>
        /// Central routine for printing to the console
        /// </summary>
        /// <param name="sMessage">Message to be printed</param>
        /// <param name="bSilent">Silence it?</param>
        private static void Print2Console(string sMessage, bool bSilent)
        {
            // Every silent-aware message passes through here. The caller supplies the flag, and a
            // true value suppresses output.
            if (!(bSilent))
                System.Console.WriteLine(sMessage);
        }

        private static bool IsWindows()
        {
            // Returns false only when the Mono.Runtime type can be loaded, that is, when running
            // on Mono. Every other runtime counts as Windows.
            if (Type.GetType("Mono.Runtime") != null)
                return false;
            return true;
        }

        private static void objE_UpdateStatus(object sender, EventArgs e)
        {
            // Counts each BuildLinks progress event in the static icount, which the buildlinks
            // branch resets to 0 before each run.
            icount++;

            // Uses the static bSilent because the event signature has no parameter for it.
            Print2Console("Processing Record #: " + icount.ToString() + "...Please Wait.", bSilent);


        }
    }
}
