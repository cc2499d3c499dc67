/*
 * Drives a search-as-you-type help box. Initialize_Help fills a phrase list and a phrase-to-target
 * map from a built-in table. Help_TextChanged rebuilds the combo box suggestions from that list as
 * the user types, and OpenOmniHelpTopic acts on the chosen phrase. A target is either an
 * NSMenuItem, which gets pressed, or a string: a token naming a window to open, something for
 * Process.Start, or several alternatives joined by tabs. The map and list belong to the caller and
 * are passed in, so Initialize_Help must fill them before the other two methods have anything to
 * match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using meedit60;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Holds no state of its own; each method creates its own helpers instance and works only on
    /// the objects passed to it.
    /// </summary>
    public class clsOmniHelp
    {
        /// <summary>
        /// Looks up topic in pContext_Hash and performs its action. Values are dispatched by exact
        /// runtime type, so a value that is neither exactly NSMenuItem nor string does nothing.
        /// Phrases missing from the map are handled only when they match the wording of the two
        /// extra entries Help_TextChanged appends.
        /// </summary>
        public void OpenOmniHelpTopic(AppKit.NSWindow parent, Dictionary<string, object> pContext_Hash, string topic)
        {
            helpers objH = new helpers();
            var DoWork = new Action(() =>
            {
                if (pContext_Hash.ContainsKey(topic))
                {
                    if (pContext_Hash[topic].GetType() == typeof(AppKit.NSMenuItem))
                    {
                        // Pressing the item through accessibility runs that menu item's own
                        // action, so a help phrase mapped to a menu item behaves like choosing it
                        // from the menu; any exception is shown in a message box instead of
                        // propagating.
                        try
                        {
                            ((AppKit.NSMenuItem)pContext_Hash[topic]).AccessibilityPerformPress();
                        }
                        catch (Exception ex) { objH.MessageBox(parent, ex.ToString()); }
                    }
                    else if (pContext_Hash[topic].GetType() == typeof(string))
                    {
                        string location = (string)pContext_Hash[topic];
                        // Each name:app or name:preference token opens a fresh instance of its
                        // window, centred and shown with the global main window as owner, then
                        // returns out of the action. Any other string falls through to the default
                        // branch.
                        switch (location)
                        {
                            case "regexstore:app":
                                frmExpressionStoreController exprstore = new frmExpressionStoreController();
                                exprstore.Window.Center();
                                exprstore.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "delimited:app":
                                frmDelimitedTextController frmDelim = new frmDelimitedTextController();
                                frmDelim.Window.Center();
                                frmDelim.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;


                            case "dedup:app":
                                frmDuplicateController dedup = new frmDuplicateController();
                                dedup.Window.Center();
                                dedup.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            // All four preference tokens open the same preferences window; nothing
                            // here selects a section inside it.
                            case "language:preference":
                            case "ils:preference":
                            case "oclc:preference":
                            case "update:preference":
                                frmPreferencesController frmPref = new frmPreferencesController();
                                frmPref.Window.Center();
                                frmPref.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "openrefine:app":
                                frmOpenRefineController orc = new frmOpenRefineController();
                                orc.Window.Center();
                                orc.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "bibframe:app":
                                frmBibFrameController bfc = new frmBibFrameController();
                                bfc.Window.Center();
                                bfc.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "sparql:app":
                                frmSPARQLController sparql = new frmSPARQLController();
                                sparql.Window.Center();
                                sparql.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "buildlinks:app":
                                frmBuildLinksController genlinks = new frmBuildLinksController();
                                genlinks.Window.Center();
                                genlinks.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "marcsql:app":
                                frmSQLExplorerController sqlexplorer = new frmSQLExplorerController();
                                sqlexplorer.Window.Center();
                                sqlexplorer.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            // Builds a plain-text diagnostics report and shows it in a results
                            // window instead of launching anything external.
                            case "version:app":
                                string OSInfo = "";
                                // The report's lines run in this order: operating system, bitness,
                                // runtime version, user data path, then the assembly lists.
                                OSInfo = "Operating System: " + Environment.OSVersion.VersionString + "\n";
                                OSInfo = OSInfo + "System Type: ";
                                // Pointer size gives the process bitness: 4 bytes yields 32-Bit
                                // and 8 yields 64-Bit. Any other size leaves the System Type line
                                // without a value or newline.
                                if (IntPtr.Size == 4)
                                {
                                    OSInfo = OSInfo + "32-Bit\n";
                                }
                                else if (IntPtr.Size == 8)
                                {
                                    OSInfo = OSInfo + "64-Bit\n";
                                }
                                // GetSystemVersion returns the version of the common language
                                // runtime loaded in the process, which is what is printed after
                                // this label.
                                OSInfo = OSInfo + ".NET Framework Version: " + System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion() + "\n";
                                OSInfo = OSInfo + "UserDataPath: \n" + objH.UserDataPath() + "\n";

                                // Each loaded assembly's full name is followed by a blank line.
                                string appDomain = "Loaded Assemblies:\n\n";
                                var assemblies = System.AppDomain.CurrentDomain.GetAssemblies();

                                for (int i = 0; i < assemblies.Length; i++)
                                {
                                    System.Reflection.Assembly asm = (System.Reflection.Assembly)assemblies[i];
                                    appDomain = appDomain + asm.FullName + "\n\n";
                                }

                                // Referenced assemblies come after a row of asterisks, in the same
                                // name-plus-blank-line format.
                                appDomain = appDomain + "\n*******************************************\nReferenced Assemblies: \n\n";
                                // These are the assemblies the running executable references,
                                // which need not match the set actually loaded into the current
                                // domain above.
                                System.Reflection.AssemblyName[] refAssem = System.Reflection.Assembly.GetExecutingAssembly().GetReferencedAssemblies();
                                for (int i = 0; i < refAssem.Length; i++)
                                {
                                    System.Reflection.AssemblyName asml = (System.Reflection.AssemblyName)refAssem[i];
                                    appDomain = appDomain + asml.FullName + "\n\n";
                                }
                                appDomain = appDomain + "\n";

                                frmResultsController frmResults = new frmResultsController();
                                frmResults.Window.Center();
                                // LoadWindow is called before LoadResultsScreen receives the
                                // combined report, and the window is shown only after the text has
                                // been handed over.
                                frmResults.LoadWindow();
                                frmResults.LoadResultsScreen(OSInfo + appDomain, frmResultsController.LOAD_TYPE.message_type);
                                frmResults.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                objH.DoEvents();
                                return;

                            // Opens a new editor window together with a harvester whose pCaller is
                            // that editor. The editor is shown first, and its window is then
                            // passed as the owner when the harvester is shown.
                            case "oai:app":
                                frmMarcEditorController exprmarc = new frmMarcEditorController();
                                frmOAIHarvesterController oaiharvester = new frmOAIHarvesterController();
                                exprmarc.Window.Center();
                                oaiharvester.pCaller = exprmarc;
                                oaiharvester.Window.Center();
                                exprmarc.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                oaiharvester.ShowWindow(exprmarc.Window);
                                return;

                            case "rda:app":
                                frmRDAHelperController rdahelper = new frmRDAHelperController();
                                rdahelper.Window.Center();
                                rdahelper.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "unimarc:app":
                                frmUnimarcController frmunimarc = new frmUnimarcController();
                                frmunimarc.Window.Center();
                                frmunimarc.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "characterset:app":
                                frmCharacterDetectionController charset = new frmCharacterDetectionController();
                                charset.Window.Center();
                                charset.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "verifyurl:app":
                                frmURLValidateController frmoomniurl = new frmURLValidateController();
                                frmoomniurl.Window.Center();
                                frmoomniurl.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "sru:app":
                                frmZ3950Controller z3950 = new frmZ3950Controller();
                                z3950.Window.Center();
                                z3950.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "validator:app":
                                frmValidatorController marcvalidator = new frmValidatorController();
                                marcvalidator.Window.Center();
                                marcvalidator.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;



                            // tabbed delimiter
                            case "tabbed:app":
                                // Tabbed export, split and join all open the same utilities
                                // controller; the tabpages value given to the constructor is the
                                // only thing that differs between these three cases.
                                frmMARCUtilitiesController tabbed = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.tabbed);
                                tabbed.Window.Center();
                                tabbed.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "extract_selected:app":
                                frmSelectRecordsController extractselectedrecords = new frmSelectRecordsController();
                                extractselectedrecords.Window.Center();
                                extractselectedrecords.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "split:app":
                                frmMARCUtilitiesController split = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.split);
                                split.Window.Center();
                                split.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "join:app":
                                frmMARCUtilitiesController join = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.join);
                                join.Window.Center();
                                join.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "merge:app":
                                frmMergeController frmmerge = new frmMergeController();
                                frmmerge.Window.Center();
                                frmmerge.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "cluster:app":
                                frmClusteringController cluster = new frmClusteringController();
                                cluster.Window.Center();
                                cluster.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            case "callnum:app":
                                frmOCLCClassifyController frmTopic = new frmOCLCClassifyController();
                                frmTopic.Window.Center();
                                frmTopic.ShowWindow((Foundation.NSObject)clsGlobal.global_main_window_object);
                                return;

                            // Any other string is passed to Process.Start, which covers the URL
                            // targets in the built-in table. Exceptions are swallowed, so a target
                            // that cannot be started silently does nothing.
                            default:
                                try
                                {
                                    if (location.IndexOf("\t") == -1)
                                    {
                                        Process.Start(location);
                                    }
                                    else
                                    {
                                        // A tab-separated value lists alternatives, and one is
                                        // picked at random on each use. Next's upper bound is
                                        // exclusive, so with 5 entries the index is 0 to 4 and
                                        // every entry can be chosen.
                                        string[] s = location.Split("\t".ToCharArray());
                                        Random rnd = new Random();
                                        int c = 0;
                                        c = rnd.Next(0, s.Length);
                                        Process.Start(s[c]);
                                    }
                                }
                                catch { }
                                break;
                        }
                    }
                }
                else
                {
                    // The two phrases matched here are the extra entries Help_TextChanged adds;
                    // matching is case-insensitive and by substring, so the text the user typed
                    // after the prefix does not affect it.
                    if (topic.ToLowerInvariant().IndexOf("search youtube for") > -1)
                    {
                        // Everything after the first colon becomes the query, with spaces turned
                        // into plus signs. For example, "Search YouTube for: batch edit" gives "
                        // batch edit", which becomes "+batch+edit" appended after the marcedit+
                        // prefix.
                        string value = topic.Substring(topic.IndexOf(":") + 1);
                        System.Diagnostics.Process.Start("https://www.youtube.com/results?search_query=marcedit+" + value.Replace(" ", "+"));
                        return;
                    }
                    else if (topic.ToLowerInvariant().IndexOf("ask a question on the listserv") > -1)
                    {
                        string value = topic.Substring(topic.IndexOf(":") + 1);
                        System.Diagnostics.Process.Start("https://listserv.gmu.edu/cgi-bin/wa?A0=marcedit-l");
                        return;
                    }
                }
            });
            // BeginInvokeOnMainThread only queues DoWork, so the windows are created and shown
            // later on the main thread, as AppKit requires, and this method returns before the
            // topic is acted on.
            parent.BeginInvokeOnMainThread(() => { DoWork(); });
        }

        /// <summary>
        /// Fills the caller's map and phrase list from the built-in table. The toolbar argument is
        /// not read.
        /// </summary>
        public void Initialize_Help(AppKit.NSToolbar menuStrip1, ref Dictionary<string, object> pContext_Hash, ref List<string> pContextHelp_Collection)
        {
            helpers objHelper = new helpers();
            List<AppKit.NSMenuItem> ctrl_Collection = new List<AppKit.NSMenuItem>();

            Initalize_Local_KB(ref pContext_Hash, ref pContextHelp_Collection);
            // Sorting matters because Help_TextChanged takes matches in list order and stops at
            // five, so suggestions come out in alphabetical order.
            pContextHelp_Collection.Sort();
        }



        /// <summary>
        /// Defines every built-in phrase and its target in a local Hashtable, then copies into the
        /// caller's map and list only the phrases the map does not already have. Hashtable.Add
        /// throws on a repeated key, so each phrase below must be unique; targets may repeat
        /// freely.
        /// </summary>
        public void Initalize_Local_KB(ref Dictionary<string, object> pContext_Hash, ref List<string> pContext_Collection)
        {

            Hashtable ht = new Hashtable();
            // A value ending in :app or :preference must match a case in OpenOmniHelpTopic's
            // switch; a token without a case would instead be handed to Process.Start.
            ht.Add("Regular Expression Store", "regexstore:app");

            // Plain URL targets are opened through Process.Start, and several phrases can share
            // the same page.
            ht.Add("Getting Started with MarcEdit", "https://help.example/marcedit-101-workshop");

            // Global tools
            ht.Add("Deduplicate MARC File", "dedup:app");

            // Display
            ht.Add("How do I change font sizes?", "https://help.example/updating-fonts-and-window-sizes-in-marcedit");
            ht.Add("Where can I get a unicode font?", "https://help.example/updating-fonts-and-window-sizes-in-marcedit");
            ht.Add("Set Font Size", "language:preference");
            ht.Add("Change Language Settings", "language:preference");

            // OpenRefine
            ht.Add("How can I integrate with OpenRefine", "openrefine:app");
            ht.Add("How can I use openrefine with MarcEdit?", "openrefine:app");
            ht.Add("Exporting data to OpenRefine from MarcEdit", "openrefine:app");
            ht.Add("Importing data from OpenRefine to MarcEdit", "openrefine:app");


            // ILS Preferences

            ht.Add("Koha Integration", "ils:preference");
            ht.Add("Integrated Library System (ILS) Integration", "ils:preference");
            ht.Add("Can I add my Integrated Library System (ILS) to MarcEdit", "https://blog.example/archives/2133");


            ht.Add("Alma Integration", "ils:preference");

            ht.Add("OCLC Integration", "oclc:preference");
            ht.Add("WorldCat Integration", "oclc:preference");

            // Automatic Updates
            ht.Add("Setting up Automatic Updates", "update:preference");

            // BIBFRAME Tools
            ht.Add("BIBFRAME Support in MarcEdit", "bibframe:app");
            ht.Add("MarcEdit's SPARQL Browser", "sparql:app");
            ht.Add("Insert Linked Data", "buildlinks:app");
            ht.Add("Can MarcEdit add URIs/URLs to my records", "buildlinks:app");
            ht.Add("Adding $0's to MARC records", "buildlinks:app");

            // SQL Explorer
            ht.Add("SQL Support: MARC SQL Explorer", "marcsql:app");

            // COM API
            ht.Add("MarcEdit COM API", ("https://help.example/marcedit-com-api-documents"));

            // Task Broker
            ht.Add("What is a task/macro?", "https://youtu.be/D7ila1Vcozw");

            ht.Add("How do I create a task?", "https://youtu.be/D7ila1Vcozw");

            ht.Add("How do I create a macro?", "https://youtu.be/D7ila1Vcozw");

            // Help References
            ht.Add("How do I use regular expressions in MarcEdit", "https://help.example/learning_marcedit/book-iii-the-marceditor/chapter-2-regular-expressions-01/");

            ht.Add("Regular Expression Language Reference", "https://msdn.microsoft.com/en-us/library/az24scfc(v=vs.110).aspx");

            ht.Add("Troubleshooting the delimited text translator", "https://help.example/troubleshooting-the-delimited-text-translator");

            ht.Add("How do I submit/report a bug report", "https://help.example/how-to-submit-a-bug-request");

            ht.Add("How do I submit/suggest a new feature", "https://help.example/how-to-submit-an-enhancement");
            ht.Add("How do I submit/suggest an enhancement", "https://help.example/how-to-submit-an-enhancement");

            ht.Add("What is my version of MarcEdit", "version:app");


            ht.Add("Using MarcEdit on the command line", "https://help.example/learning_marcedit/book-v-features-for-developers/chapter-4-working-with-marcedits-command-line-tools/");
            ht.Add("Working with MarcEdit in the Terminal", "https://help.example/learning_marcedit/book-v-features-for-developers/chapter-4-working-with-marcedits-command-line-tools/");

            ht.Add("What does Error Number n mean?", "https://help.example/what-does-this-error-message-mean");
            ht.Add("The MarcEditor is opening but not showing", "https://help.example/what-does-this-error-message-mean");
            ht.Add("Why are my preferences are not saving", "https://help.example/what-does-this-error-message-mean");
            ht.Add("Is MarcEdit Open Source?", "https://help.example/is-marcedit-open-source");

            ht.Add("Convert Excel to MARC", "delimited:app");

            // Generic Help
            ht.Add("How can I get Help?", "https://help.example/help");

            ht.Add("How can I get to the MarcEdit ListServ", "https://listserv.gmu.edu/cgi-bin/wa?A0=marcedit-l");

            ht.Add("How can I signup for the ListServ", "https://listserv.gmu.edu/cgi-bin/wa?A0=marcedit-l");

            ht.Add("Can MarcEdit run in MacOS/OSX?", "https://help.example/downloads");

            // Generic Contexts
            ht.Add("Translate [XML] to MARC", "http://guides.library.illinois.edu/c.php?g=463460&p=3168159");
            ht.Add("Translate MARC to [XML] format", "http://guides.library.illinois.edu/c.php?g=463460&p=3168159");

            // Things that are funny
            ht.Add("What's the mean of life?", "https://en.wikipedia.org/wiki/42_(number)");
            // Joining several targets with tab characters makes OpenOmniHelpTopic pick one of them
            // at random each time the phrase is chosen.
            ht.Add("Can you explain bibframe?", "https://en.wikipedia.org/wiki/Mostly_Harmless" + "\t" +
                "https://www.youtube.com/watch?v=CqmlSRSGDdo");

            ht.Add("Where can I learn more about Linked Data", "https://wiki.duraspace.org/display/ld4lGW/Linked+Data+for+Libraries+%28LD4L%29+Gateway");

            ht.Add("Entertain me", "https://youtu.be/hZzBZQf_7Tk?list=RDx-yjQ7zJTjo" + "\t" +
                             "https://youtu.be/u2pWMeAPrG4?list=RDu2pWMeAPrG4" + "\t" +
                             "https://youtu.be/GgIsyoxZ7Uw?list=PLNNJ0Cmoul4Lcg8RkZDAWwL0NnI-7lQwo" + "\t" +
                             "https://youtu.be/B0yoiBYbT2I?list=PLvCvQKDJNRNY8rTuYvAEnereF4AGQf9hs" + "\t" +
                             "https://www.youtube.com/watch?v=vGJTaP6anOU&list=PLJ09XAF7PcS5i4mteNumP6YMjcch0E9pS");

            // Reuses the value already stored under another phrase, so that phrase has to be added
            // above this line.
            ht.Add("Play some cataloging music", ht["Entertain me"]);

            ht.Add("How can I contact the author (Alex)", "https://author.example/contact/");

            ht.Add("Show me pictures of cats", "https://www.google.com/search?biw=1920&bih=935&site=imghp&tbm=isch&sa=1&q=library+cats&oq=library+cats&gs_l=img.3..0j0i8i30k1j0i24k1l4.2581.4114.0.4241.12.11.0.0.0.0.169.1198.0j10.10.0....0...1.1.64.img..2.10.1194...0i67k1.nmGANKb8Pbo" + "\t" +
                "https://www.google.com/search?biw=1920&bih=935&site=imghp&tbm=isch&sa=1&q=cats+and+books&oq=cats+and+books&gs_l=img.3..0l6j0i10k1j0l3.12970.14598.0.14747.14.8.0.0.0.0.418.733.3-1j1.2.0....0...1.1.64.img..12.2.732...0i67k1.t4JLaysTLKs" + "\t" +
                "https://www.google.com/search?biw=1920&bih=935&site=imghp&tbm=isch&sa=1&q=cats+in+space&oq=cats&gs_l=img.3.1.0i67k1l2j0j0i67k1l2j0j0i67k1j0j0i67k1l2.3193.3770.0.7950.4.4.0.0.0.0.121.441.0j4.4.0....0...1.1.64.img..0.4.439.mrhE-96HKBg" + "\t" +
                "https://www.google.com/search?q=cats+in+costumes&tbm=isch&tbo=u&source=univ&sa=X&ved=0ahUKEwiGsL-WpPDTAhUGSyYKHdyhBEcQsAQIJg&biw=1920&bih=935" + "\t" +
                "https://www.google.com/search?biw=1920&bih=935&tbm=isch&sa=1&q=cats+in+boxes+that+are+too+small&oq=cats+in+boxes+&gs_l=img.3.5.0l8j0i30k1l2.2182.2182.0.5400.1.1.0.0.0.0.97.97.1.1.0....0...1.1.64.img..0.1.96.28RqWhZ1m-0" + "\t" +
                "https://www.google.com/search?biw=1920&bih=935&tbm=isch&sa=1&q=cats+with+hats&oq=cats+with+hats&gs_l=img.3..0l10.4171.15312.0.15525.34.28.5.0.0.0.303.3643.6j14j3j1.24.0....0...1.1.64.img..10.24.2603...0i67k1j0i30k1j0i5i30k1.ESu4U12JA24");

            // OAI Protocol
            ht.Add("Harvest OAI Data", "oai:app");

            // RDA Helper
            ht.Add("RDA Helper", "rda:app");

            // Unimarc
            ht.Add("Process data to/from UNIMARC", "unimarc:app");

            // Export Tool
            ht.Add("Convert the record characterset", "characterset:app");

            ht.Add("Why are my diacritics not showing up correctly?", "https://blog.example/archives/2532");


            // Verify URL
            ht.Add("Verify URL", "verifyurl:app");

            // Z39.50 Form
            ht.Add("Z39.50/SRU Client", "sru:app");

            // MARCValidator
            ht.Add("MARCValidator: Validate MARC records", "validator:app");

            // Assorted Utilities
            ht.Add("Export MARC Records in Tab Delimited Format", "tabbed:app");
            ht.Add("Extracted Selected Records", "extract_selected:app");
            ht.Add("Split a large MARC file", "split:app");
            ht.Add("Join MARC files together", "join:app");
            ht.Add("Merge MARC records together", "merge:app");
            ht.Add("Clustering Data tools", "cluster:app");

            // OCLC Classify API
            ht.Add("Automatically Generate Call Numbers", "callnum:app");


            // Keys already present in the caller's map are left untouched, so entries the caller
            // registered earlier, such as menu items, take precedence over the same phrase here.
            // This loop also never adds a phrase to the list twice. Hashtable enumeration order is
            // unspecified, which is why Initialize_Help sorts the list afterwards.
            foreach (string s in ht.Keys)
            {
                if (!pContext_Hash.ContainsKey(s))
                {
                    pContext_Collection.Add(s);
                    // Every value in the table is a string, so this cast holds; the map stores it
                    // as object, which is what OpenOmniHelpTopic's type checks rely on.
                    pContext_Hash.Add(s, (string)ht[s]);
                }
            }

        }

        /// <summary>
        /// Rebuilds the combo box drop-down from the typed text: up to five matching phrases, then
        /// a separator and two fixed entries. It runs only while no item is selected (SelectedIndex
        /// -1), so picking a suggestion does not rebuild the list underneath it.
        /// </summary>
        public void Help_TextChanged(ref AppKit.NSComboBox OmniBox, ref List<string> pContextHelp_Collection)
        {
            helpers objHelp = new helpers();

            if (OmniBox.SelectedIndex == -1)
            {
                // The list is cleared first, and DoEvents is called before the current text is
                // read for matching.
                OmniBox.RemoveAll();
                objHelp.DoEvents();
                string searchTerm = OmniBox.StringValue;

                int iCounter = 0;
                // First pass is a case-insensitive substring match in list order. An empty term
                // matches every phrase, which gives the first five entries of the sorted list. The
                // counter rises even for a phrase already listed, so five hits end the pass either
                // way.
                foreach (string s in pContextHelp_Collection)
                {
                    if (s.ToLower().IndexOf(searchTerm.ToLower()) > -1)
                    {
                        // Checking the combo box's existing items keeps the same phrase from being
                        // listed twice across both passes.
                        if (OmniBox.IndexOf(Foundation.NSObject.FromObject(s)) == -1)
                        {
                            OmniBox.Add(Foundation.NSObject.FromObject(s));
                        }
                        iCounter++;
                        if (iCounter >= 5) { break; }
                    }
                }

                //search deep
                if (iCounter < 5)
                {
                    foreach (string s in pContextHelp_Collection)
                    {
                        if (searchTerm.FuzzyEquals_Optimized(s, 65))
                        {
                            if (OmniBox.IndexOf(Foundation.NSObject.FromObject(s)) == -1)
                            {
                                OmniBox.Add(Foundation.NSObject.FromObject(s));
                            }
                            iCounter++;
                            if (iCounter >= 5) { break; }
                        }
                    }
                }
                // For a blank term, only the matches are kept. If the separator is listed, the
                // last two items are removed and the method returns before the fixed entries are
                // added.
                if (searchTerm.Trim().Length == 0)
                {
                    if (OmniBox.IndexOf(Foundation.NSObject.FromObject("-----------------")) != -1)
                    {

                        for (int i = 0; i < 2; i++)
                        {
                            if (OmniBox.Count > 0)
                            {
                                OmniBox.RemoveAt(OmniBox.Count - 1);
                            }
                        }
                        return;
                    }
                }
                else
                {
                    // For a non-blank term, the separator is added if it is absent; if it is
                    // already present, the last item is removed instead.
                    if (OmniBox.IndexOf(Foundation.NSObject.FromObject("-----------------")) == -1)
                    {
                        OmniBox.Add(Foundation.NSObject.FromObject("-----------------"));
                    }
                    else
                    {
                        for (int i = 0; i < 1; i++)
                        {
                            if (OmniBox.Count > 0)
                            {
                                OmniBox.RemoveAt(OmniBox.Count - 1);
                            }
                        }
                    }


                    // These two entries are not keys in the map. OpenOmniHelpTopic recognises them
                    // by their wording, and the search entry carries the typed term after its
                    // colon for use in the search URL.
                    if (OmniBox.IndexOf(Foundation.NSObject.FromObject("Search YouTube for: ")) == -1)
                    {
                        OmniBox.Add(Foundation.NSObject.FromObject("Search YouTube for: " + searchTerm));
                    }

                    if (OmniBox.IndexOf(Foundation.NSObject.FromObject("Ask a question on the ListServ")) == -1)
                    {
                        OmniBox.Add(Foundation.NSObject.FromObject("Ask a question on the ListServ"));
                    }

                }

            }
        }
    }
}
