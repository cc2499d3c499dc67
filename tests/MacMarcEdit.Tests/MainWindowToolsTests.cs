using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using Mac_MarcEdit;
using Xunit;

namespace MacMarcEdit.Tests
{
	/// <summary>Opens the tool windows as the main window's menu items and buttons do.</summary>
	static class Tools
	{
		/// <summary>Starts the app once; resets the answers of alerts, panels and modal windows.</summary>
		internal static MainWindowController Main()
		{
			if (clsGlobal.global_main_window_object == null) typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
			NSSavePanel.Answers.Clear(); NSAlert.Shown.Clear(); NSAlert.NextResponse = 1000; NSApplication.WhileModal = null;
			return clsGlobal.global_main_window_object;
		}
		/// <summary>Presses the main window's item and returns the window it opens.</summary>
		internal static T Open<T>(string item) where T : NSWindowController => Ed.NewWindow<T>(() => Press(Main(), item));
		internal static void Press(object owner, string item)
		{
			object o = NibLoader.Outlet<object>(owner, item);
			if (o is NSMenuItem m) m.AccessibilityPerformPress(); else ((NSControl)o).PerformClick(null);
		}
		/// <summary>Gives a combo box the items of its absent nib and picks the first.</summary>
		internal static void Pick(object owner, string combo, params string[] items)
		{
			var cb = NibLoader.Outlet<NSComboBox>(owner, combo);
			foreach (string s in items) cb.Add(NSObject.FromObject(s));
			cb.SelectItem(cb.Count - items.Length);
		}
		/// <summary>The test records as a MARC file, made by the console start.</summary>
		internal static string Mrc(string mrk = null)
		{
			string mrc = Ed.Temp(".mrc");
			typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-s", mrk ?? Ed.Data("records.mrk"), "-d", mrc, "-make" } });
			return mrc;
		}
		internal static string[] Fields(string mrk) => File.ReadAllLines(mrk).Where(l => l.StartsWith("=") && !l.StartsWith("=LDR")).ToArray();
	}

	public class MarcToolsTests
	{
		[Theory]
		[InlineData(2, ".xml", "<marc:record")]
		[InlineData(4, ".json", "\"rec0002\"")]
		public void Conversion_AndItsWayBack_GiveTheRecords(int function, string ext, string mark)
		{
			var tools = Tools.Open<MarcToolsController>("MarcToolsButton");
			string mrc = Tools.Mrc(), mid = Ed.Temp(ext), back = Ed.Temp(".mrc"), mrk = Ed.Temp(".mrk");
			void Run(int f, string src, string dst)
			{
				Ed.Set(tools, "txtSource", src); Ed.Set(tools, "txtSave", dst);
				NibLoader.Outlet<NSComboBox>(tools, "cmbFunctionList").SelectItem(f);
				NibLoader.Outlet<NSComboBox>(tools, "cmb_file_encoding").StringValue = "UTF8";
				Ed.Click(tools, "cmdExecute");
			}
			Run(function, mrc, mid);
			Assert.Contains(mark, File.ReadAllText(mid));
			Run(function + 1, mid, back);
			Run(0, back, mrk);
			Assert.Equal(Tools.Fields(Ed.Data("records.mrk")), Tools.Fields(mrk));
		}

		[Fact]
		public void XmlToJson_WritesTheXmlAsJson()
		{
			var tools = Tools.Open<MarcToolsController>("MarcToolsButton");
			string xml = Ed.Temp(".xml"), json = Ed.Temp(".json");
			File.WriteAllText(xml, "<books><book id=\"7\"><title>Owls</title></book></books>");
			Ed.Set(tools, "txtSource", xml); Ed.Set(tools, "txtSave", json);
			NibLoader.Outlet<NSComboBox>(tools, "cmbFunctionList").SelectItem(6);
			NibLoader.Outlet<NSComboBox>(tools, "cmb_file_encoding").StringValue = "UTF8";
			Ed.Click(tools, "cmdExecute");
			Assert.Contains("Owls", File.ReadAllText(json));
		}

		[Fact]
		public void XsltFunction_FromTheFunctionList_TransformsTheRecords()
		{
			new helpers().ExtractProgramSettings(false); // a user folder made before the list shipped gets it
			var tools = Tools.Open<MarcToolsController>("MarcToolsButton");
			string rdf = Ed.Temp(".rdf");
			Ed.Set(tools, "txtSource", Tools.Mrc()); Ed.Set(tools, "txtSave", rdf);
			var list = NibLoader.Outlet<NSComboBox>(tools, "cmbFunctionList");
			list.SelectItem(list.IndexOf(NSObject.FromObject("MARC21XML=>BIBFRAME2")));
			NibLoader.Outlet<NSComboBox>(tools, "cmb_file_encoding").StringValue = "UTF8";
			Ed.Click(tools, "cmdExecute");
			Assert.Contains("<bf:mainTitle>Dogs and caf\u00e9.</bf:mainTitle>", File.ReadAllText(rdf));
		}

		[Fact]
		public void MissingSource_IsRefused()
		{
			var tools = Tools.Open<MarcToolsController>("MarcToolsButton");
			Ed.Set(tools, "txtSource", "/nonexistent.mrc"); Ed.Set(tools, "txtSave", Ed.Temp(".mrk"));
			Ed.Click(tools, "cmdExecute");
			Assert.Equal("Source file cannot be found.", Ed.LastAlert);
		}
	}

	public class MarcUtilitiesTests
	{
		[Fact]
		public void Split_WritesOneFilePerRecord()
		{
			var u = Tools.Open<frmMARCUtilitiesController>("mnuToolsSplit");
			string dir = Ed.Temp("") + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			Ed.Set(u, "txtSplitSource", Tools.Mrc()); Ed.Set(u, "txtSplitSaveFolder", dir); Ed.Set(u, "txtSplitRecsPerFile", "1");
			Ed.Click(u, "cmdSplitProcess");
			Assert.Equal(2, Directory.GetFiles(dir).Length);
		}

		[Fact]
		public void Join_PutsTheFilesTogether()
		{
			var u = Tools.Open<frmMARCUtilitiesController>("mnuToolsJoin");
			string a = Tools.Mrc(), b = Tools.Mrc(), joined = Ed.Temp(".mrc");
			Ed.Check(u, "ckJoinIndividualFiles");
			Ed.Set(u, "txtJoinFiles2Join", a + "|" + b); Ed.Set(u, "txtJoinSave", joined);
			Ed.Click(u, "cmdJoinProcess");
			Assert.Equal(4, File.ReadAllBytes(joined).Count(x => x == 0x1D));
		}

		[Fact]
		public void Batch_BreaksEachFileOfTheFolder()
		{
			var u = Tools.Open<frmMARCUtilitiesController>("mnuToolsBatchProcess");
			string dir = Ed.Temp("");
			Directory.CreateDirectory(dir);
			File.Copy(Tools.Mrc(), Path.Combine(dir, "a.mrc")); File.Copy(Tools.Mrc(), Path.Combine(dir, "b.mrc"));
			Ed.Set(u, "txtBatchSourceDir", dir); Ed.Set(u, "txtBatchFileTypes", "*.mrc");
			NibLoader.Outlet<NSComboBox>(u, "cmbBatchFunction").SelectItem(0);
			Ed.Click(u, "cmdBatchProcess");
			var made = Directory.GetFiles(dir, "*.mrk", SearchOption.AllDirectories);
			Assert.Equal(2, made.Length);
			Assert.Equal(Tools.Fields(Ed.Data("records.mrk")), Tools.Fields(made[0]));
		}

		[Fact]
		public void CharacterConversion_Utf8ToMarc8_WritesMarc8()
		{
			var u = Tools.Open<frmMARCUtilitiesController>("mnuCharacterSetConvert");
			string mrc = Tools.Mrc(), out8 = Ed.Temp(".mrc");
			Tools.Pick(u, "cmbCharConversionOrigEncoding", "UTF8");
			Tools.Pick(u, "cmbCharConversionFinalEncoding", "MARC8");
			Ed.Set(u, "txtCharConversionSource", mrc); Ed.Set(u, "txtCharConversionSave", out8);
			Ed.Click(u, "cmdCharConversionProcess");
			byte[] b = File.ReadAllBytes(out8);
			Assert.Contains("caf\u00E2e", System.Text.Encoding.GetEncoding(28591).GetString(b));
		}

		[Fact]
		public void ExportDelimited_WritesTheChosenFields()
		{
			var u = Tools.Open<frmMARCUtilitiesController>("mnuToolsExportDelimited");
			string tsv = Ed.Temp(".txt");
			Ed.Set(u, "txtDelimitedSource", Tools.Mrc()); Ed.Set(u, "txtDelimitedSave", tsv);
			foreach (var f in new[] { "001", "245$a" }) { Ed.Set(u, "txtFieldDelimited", f); Ed.Click(u, "cmdAddFieldDelimited"); }
			NibLoader.Outlet<NSComboBox>(u, "cmbDelimitedDelimiter").StringValue = "tab";
			Ed.Set(u, "txtDelimitedInField", ";");
			Ed.Click(u, "cmdDelimitedProcess");
			var lines = File.ReadAllLines(tsv).Where(l => l.Length > 0).ToArray();
			Assert.Contains(lines, l => l.StartsWith("rec0002\tDogs and caf"));
		}
	}

	public class ValidatorDuplicatesMergeTests
	{
		static string Mrk(string text) { string p = Ed.Temp(".mrk"); File.WriteAllText(p, text); return p; }

		[Fact]
		public void Validator_ReportsASubfieldTheRulesDoNotAllow()
		{
			var v = Tools.Open<frmValidatorController>("mnuToolsMARCValidator");
			string bad = Mrk("=LDR  00000nam a2200000 a 4500\n=001  bad0001\n=010  \\\\$aX$qnot allowed\n\n");
			Ed.Set(v, "txtSource", Tools.Mrc(bad)); Ed.Set(v, "txtRules", new helpers().ConfigPath() + "marcrules.txt");
			NibLoader.Outlet<NSButtonCell>(v, "rdValidate").State = NSCellStateValue.On;
			var results = Ed.NewWindow<frmResultsController>(() => Ed.Click(v, "cmdProcess"));
			Assert.Contains("bad0001", results.StringValue());
			Assert.Contains("$q", results.StringValue());
		}

		[Fact]
		public void Duplicates_KeepsOneRecordPerControlNumber()
		{
			var d = Tools.Open<frmDuplicateController>("mnuToolsDuplicationRecords");
			string a = Tools.Mrc(), b = Tools.Mrc(), unique = Ed.Temp(".mrk"), dups = Ed.Temp(".mrk");
			NibLoader.Outlet<NSComboBox>(d, "cmbSourceFile").Add(NSObject.FromObject(a));
			NibLoader.Outlet<NSComboBox>(d, "cmbSourceFile").Add(NSObject.FromObject(b));
			Ed.Set(d, "txtControlField", "001"); Ed.Set(d, "txtSaveFile", unique);
			Ed.Check(d, "ckSaveDedups"); Ed.Set(d, "txtSaveDedups", dups);
			Ed.Click(d, "cmdProcess");
			Assert.Equal(new[] { "rec0001", "rec0002" }, Ed.Ids(File.ReadAllText(unique)));
			Assert.Equal(new[] { "rec0001", "rec0002" }, Ed.Ids(File.ReadAllText(dups)));
		}

		[Fact]
		public void Merge_AddsTheMergeFilesFieldsToTheMatchingRecord()
		{
			var m = Tools.Open<frmMergeController>("mnuToolsMerge");
			string merge = Mrk("=LDR  00000nam a2200000 a 4500\n=001  rec0002\n=245  00$aDogs and caf\u00e9.\n=500  \\\\$aMerged note.\n\n"), outp = Ed.Temp(".mrk");
			Ed.Set(m, "txtSource", Ed.Data("records.mrk")); Ed.Set(m, "txtMerge", merge); Ed.Set(m, "txtSave", outp);
			Tools.Pick(m, "cmbMergeMethod", "001");
			NibLoader.Outlet<NSTextView>(m, "txtEditView").Value = "500";
			Ed.Check(m, "ckUnicode");
			Ed.Click(m, "cmdProcess");
			string text = File.ReadAllText(outp);
			Assert.Contains("=500  \\\\$aMerged note.", text);
			Assert.True(text.IndexOf("Merged note") > text.IndexOf("rec0002"));
		}
	}

	public class RdaAndDelimitedTextTests
	{
		[Fact]
		public void RdaHelper_Adds336And337338()
		{
			var r = Tools.Open<frmRDAHelperController>("RDAButton");
			string outp = Ed.Temp(".mrk");
			Ed.Set(r, "txtSource", Tools.Mrc()); Ed.Set(r, "txtSave", outp);
			Ed.Check(r, "ck336"); Ed.Check(r, "ck337338");
			Ed.Click(r, "cmdProcess");
			string text = File.ReadAllText(outp);
			Assert.Equal(2, text.Split('\n').Count(l => l.StartsWith("=336")));
			Assert.Contains("=338", text);
		}

		[Theory]
		[InlineData(".xlsx")]
		[InlineData(".xls")]
		public void Translator_MakesRecordsFromASpreadsheet(string ext)
		{
			string book = Ed.Temp(ext), outp = Ed.Temp(".mrk");
			NPOI.SS.UserModel.IWorkbook wb = ext == ".xls" ? (NPOI.SS.UserModel.IWorkbook)new NPOI.HSSF.UserModel.HSSFWorkbook() : new NPOI.XSSF.UserModel.XSSFWorkbook();
			var sheet = wb.CreateSheet("books");
			string[][] rows = { new[] { "001", "245$a10", "650$a\\0" }, new[] { "b1", "Owls", "Birds" }, new[] { "b2", "Cats", "Pets" } };
			for (int i = 0; i < rows.Length; i++) for (int j = 0; j < 3; j++) (sheet.GetRow(i) ?? sheet.CreateRow(i)).CreateCell(j).SetCellValue(rows[i][j]);
			using (var fs = File.Create(book)) wb.Write(fs);

			var t = Tools.Open<frmDelimitedTextController>("cmdDelimitedText");
			Ed.Set(t, "txtSource", book); Ed.Set(t, "txtSave", outp);
			NibLoader.Outlet<NSComboBox>(t, "txt_Sheet").StringValue = "books";
			Tools.Pick(t, "cmbDelimiter", "Tab", "Comma", "Semicolon", "Pipe");
			Ed.Click(t, "cmdImport");
			Ed.Click(t, "cmdAutoGenerate");
			Ed.Click(t, "cmdProcessData");
			string text = File.ReadAllText(outp);
			Assert.Equal(new[] { "b1", "b2" }, Ed.Ids(text));
			Assert.Contains("=245  10$aOwls", text);
			Assert.Contains("=650  \\0$aPets", text);
		}
	}

	public class SelectRecordsOpenRefineCharacterTests
	{
		static frmSelectRecordsController FindDogs()
		{
			var sel = Tools.Open<frmSelectRecordsController>("mnuToolsExtractDeleteSelected");
			foreach (var c in new[] { "column1", "column2" }) NibLoader.Outlet<NSTableView>(sel, "tableRecordList").AddColumn(new NSTableColumn(c));
			Ed.Set(sel, "txtSource", Tools.Mrc()); Ed.Set(sel, "txtDisplayField", "245$a");
			Ed.Click(sel, "cmdImport");
			Ed.Set(sel, "txtSearch", "Dogs");
			Ed.Click(sel, "cmdSearch");
			return sel;
		}

		[Fact]
		public void ExtractSelected_WritesTheFoundRecord()
		{
			var sel = FindDogs();
			string outp = Ed.Temp(".mrk");
			NSAlert.NextResponse = 1001;
			NSSavePanel.NextAnswer = new[] { outp };
			Ed.Click(sel, "cmdExportSelected");
			Assert.Equal(new[] { "rec0002" }, Ed.Ids(File.ReadAllText(outp)));
		}

		[Fact]
		public void DeleteSelected_KeepsTheOtherRecords()
		{
			var sel = FindDogs();
			string outp = Ed.Temp(".mrk");
			NSSavePanel.NextAnswer = new[] { outp };
			Ed.Click(sel, "cmdDelete");
			Assert.Equal(new[] { "rec0001" }, Ed.Ids(File.ReadAllText(outp)));
		}

		[Fact]
		public void OpenRefine_ExportThenImport_GivesTheRecordsBack()
		{
			var o = Tools.Open<frmOpenRefineController>("mnuToolsOpenRefineExport");
			string tsv = Ed.Temp(".tsv"), back = Ed.Temp(".mrk");
			Ed.Set(o, "txtSource", Tools.Mrc()); Ed.Set(o, "txtSave", tsv);
			Ed.Click(o, "cmdProcess");
			Assert.Contains("rec0002", File.ReadAllText(tsv));

			o = Tools.Open<frmOpenRefineController>("mnuToolsOpenRefineImport");
			Ed.Set(o, "txtSource", tsv); Ed.Set(o, "txtSave", back);
			Ed.Click(o, "cmdProcess");
			Assert.Equal(Tools.Fields(Ed.Data("records.mrk")), Tools.Fields(back));
		}

		[Fact]
		public void CharacterDetection_NamesUtf8()
		{
			var c = Tools.Open<frmCharacterDetectionController>("mnuToolsCharacterset");
			Ed.Set(c, "txtSource", Tools.Mrc());
			Ed.Click(c, "cmdDetect");
			Assert.Contains("UTF-8", NibLoader.Outlet<NSTextView>(c, "txtResults").Value, StringComparison.OrdinalIgnoreCase);
		}
	}

	public class SqlExplorerTests
	{
		[Fact]
		public void Explorer_LoadsTheRecords_QueriesAndExports()
		{
			var x = Tools.Open<frmSQLExplorerController>("mnuToolsMARCSQLExplorer");
			string db = Ed.Temp(".db"), tsv = Ed.Temp(".txt");
			Ed.Set(x, "txtPreProcessSource", Tools.Mrc()); Ed.Set(x, "txtPreProcessSave", db);
			Ed.Click(x, "cmdProcessMARC");
			Ed.Click(x, "cmdLoadDatabase");
			NibLoader.Outlet<NSTextView>(x, "txtSQLExecute").Value = "SELECT cid, field_data FROM T2xx WHERE field = '245' AND subfield = 'a' ORDER BY cid";
			Ed.Click(x, "cmdExecuteQuery");
			Assert.StartsWith("2 record found.", NibLoader.Outlet<NSTextField>(x, "txtQueryResults").StringValue);
			Assert.Equal(2, (int)NibLoader.Outlet<NSTableView>(x, "tableSQLResults").RowCount);

			NSSavePanel.NextAnswer = new[] { tsv };
			Ed.Click(x, "cmdExportData");
			var lines = File.ReadAllLines(tsv);
			Assert.Equal("cid\tfield_data", lines[0]);
			Assert.Contains("Cats", lines[1]);

			// the records themselves, from the column the input box names
			string mrc = Ed.Temp(".mrc"), mrk = Ed.Temp(".mrk");
			NibLoader.Outlet<NSTextView>(x, "txtSQLExecute").Value = "SELECT marc FROM MARC_DB";
			Ed.Click(x, "cmdExecuteQuery");
			NSSavePanel.NextAnswer = new[] { mrc };
			Ed.Answer("marc");
			Ed.Click(x, "cmdExportData");
			typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-s", mrc, "-d", mrk, "-break" } });
			Assert.Equal(Tools.Fields(Ed.Data("records.mrk")), Tools.Fields(mrk));
		}
	}

	public class ClusteringKeyboardTests
	{
		[Fact]
		public void VirtualKeyboard_LoadsTheKeyboardPage_AndCopyNeedsItsText()
		{
			var k = Tools.Open<virtualkeyboardController>("mnuToolsVirtualKeyboard");
			Assert.StartsWith("https://", NibLoader.Outlet<WebKit.WebView>(k, "webBrowser").MainFrameUrl);
			Ed.Click(k, "cmdCopy");
			Assert.Equal("Unable to copy data to the clipboard.", Ed.LastAlert);
		}

		[Fact]
		public void MarcNext_OpensItsTools()
		{
			var n = Tools.Open<frmMARCNextController>("MARCNextButton");
			Assert.NotNull(Ed.NewWindow<frmOpenRefineController>(() => Ed.Click(n, "cmdOpenRefine")));
		}

		[Fact]
		public void Clustering_GroupsTheSameSubjectSpelledApart_AndEditsItToOneForm()
		{
			var c = Tools.Open<frmClusteringController>("cmdClustering");
			string mrk = Ed.Temp(".mrk");
			File.WriteAllText(mrk, string.Concat(new[] { "Domestic cats.", "Domestic cat", "Dogs" }.Select((h, i) => "=LDR  00000nam a2200000 a 4500\n=001  r" + i + "\n=245  00$aT" + i + "\n=650  \\\\0$a" + h + "\n\n")));
			Ed.Set(c, "txtSourceFile", mrk);
			Ed.Click(c, "cmdImportData");
			NibLoader.Outlet<NSComboBox>(c, "cmbClusterField").StringValue = "Subjects (6xx)";
			Ed.Set(c, "txtClusterSubfields", "a");
			Ed.Click(c, "cmdGenerateCluster");
			var view = NibLoader.Outlet<NSOutlineView>(c, "ClusterOutlineView");
			var rows = Enumerable.Range(0, (int)view.RowCount).Select(i => ((ClusterObject)view.ItemAtRow(i)).MyDescription).ToArray();
			Assert.Single(rows);
			Assert.Contains("Domestic cat", rows[0]);

			// both headings of the cluster take one form
			string outp = Ed.Temp(".mrk");
			view.ExpandItem(view.ItemAtRow(0), false);
			view.SelectRow(1, false); view.SelectRow(2, true);
			Ed.Set(c, "txtUpdateNode", "$aDomestic cats");
			Ed.Click(c, "cmdAddNodeEdit");
			NSSavePanel.NextAnswer = new[] { outp };
			Ed.Click(c, "cmdProcessSelections");
			Assert.Equal(new[] { "=650  \\\\0$aDomestic cats", "=650  \\\\0$aDomestic cats", "=650  \\\\0$aDogs" }, File.ReadAllLines(outp).Where(l => l.StartsWith("=650")));
		}
	}

	public class ReportsAndLogsTests
	{
		[Fact]
		public void FieldCountReport_CountsFieldsAndSubfields()
		{
			string report = Ed.Temp(".txt");
			Tools.Main();
			NSSavePanel.NextAnswer = new[] { Tools.Mrc() }; NSSavePanel.NextAnswer = new[] { report };
			Tools.Press(clsGlobal.global_main_window_object, "mnuToolsGenerateReportsFieldCount");
			string text = File.ReadAllText(report);
			Assert.Contains("650\t\t2", text);
			Assert.Contains("100\t\t1", text);
		}

		[Fact]
		public void MaterialTypeReport_CountsTheBooks()
		{
			Tools.Main();
			NSSavePanel.NextAnswer = new[] { Tools.Mrc() };
			var r = Ed.NewWindow<frmResultsController>(() => Tools.Press(clsGlobal.global_main_window_object, "mnuToolsGenerateReportsMaterialTypes"));
			Assert.Contains("Books: 2", r.StringValue());
		}

		[Fact]
		public void FileCharacterization_ListsRecordCounts()
		{
			var f = Tools.Open<frmFileCharacterizationsController>("mnuToolsGenerateReportsFileCharacterizations");
			string mrc = Tools.Mrc(), report = Ed.Temp(".txt");
			Ed.Set(f, "txtSource", mrc); Ed.Set(f, "txtOutput", report);
			Ed.Click(f, "cmdProcess");
			Assert.StartsWith(Path.GetFileName(mrc) + "\t2\t", File.ReadAllLines(report)[1]);
		}

		[Fact]
		public void LogManager_ExtractsTheLoggedRecords()
		{
			var l = Tools.Open<frmLogManagerController>("mnuAdvancedLogManagement");
			string log = Ed.Temp(".log"), changed = Ed.Temp(".mrk");
			File.WriteAllText(log, "2\t245\tedited\n");
			Ed.Set(l, "txtSelectLogFile", log); Ed.Set(l, "txtRecordFile", Ed.Data("records.mrk"));
			Ed.Check(l, "ckExtractRecordsFromLogs");
			NSSavePanel.NextAnswer = new[] { changed };
			Ed.Click(l, "cmdProcess");
			Assert.Equal(new[] { "rec0002" }, Ed.Ids(File.ReadAllText(changed)));
		}
	}

	public class PreferencesPluginsAppMenuTests
	{
		static string Setting(string name) { string v = ""; cxmlini.GetSettings(new helpers().XMLPath(), "settings", name, "", ref v); return v; }

		[Fact]
		public void Preferences_SaveTheDefaultEncoding()
		{
			string config = File.ReadAllText(new helpers().XMLPath()); // Apply writes every setting the window shows
			try
			{
				var p = Tools.Open<frmPreferencesController>("cmdPreferences");
				NibLoader.Outlet<NSComboBox>(p, "cmb_file_encoding").StringValue = "UTF8";
				Ed.Click(p, "cmdApply");
				Assert.Equal("utf8", Setting("defaultencoding").ToLower());
			}
			finally { File.WriteAllText(new helpers().XMLPath(), config); }
		}

		[Fact]
		public void PluginManager_DownloadsAPlugin_ThatTheNextStartInstalls_AndRemoves()
		{
			// a plug-in and the list that publishes it, on this machine
			string name = "owl_" + Guid.NewGuid().ToString("N"), dll = Path.Combine(Path.GetTempPath(), name + ".dll"), plugins = new helpers().UserDataPath() + "plugins" + Path.DirectorySeparatorChar;
			new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = dll },
				"[assembly: System.Reflection.AssemblyTitle(\"Owl tools\")] [assembly: System.Reflection.AssemblyVersion(\"1.2.0\")] public class Owl { }");
			string before = Setting("plugin_list_url"), url = "http://127.0.0.1:" + new Random().Next(20000, 40000) + "/";
			var server = new System.Net.HttpListener();
			server.Prefixes.Add(url); server.Start();
			AsyncCallback serve = null;
			serve = ar =>
			{
				try
				{
					var ctx = server.EndGetContext(ar);
					server.BeginGetContext(serve, null);
					byte[] b = ctx.Request.Url.AbsolutePath.EndsWith(".dll") ? File.ReadAllBytes(dll) : System.Text.Encoding.UTF8.GetBytes("Owl tools\t" + url + "plugins.example/" + name + ".dll\tAdds owls\t1.2.0\n");
					ctx.Response.OutputStream.Write(b, 0, b.Length); ctx.Response.Close();
				}
				catch { }
			};
			server.BeginGetContext(serve, null);
			cxmlini.SaveSettings(new helpers().XMLPath(), "settings", "plugin_list_url", url + "plugins.txt");
			try
			{
				var m = Tools.Open<frmPluginManagerController>("mnuPluginOpenPluginManager");
				var available = NibLoader.Outlet<NSTableView>(m, "tbAvailablePlugins");
				Assert.Equal("Owl tools", ((TableController)available.DataSource).GetItem(0, 0));
				available.SelectRow(0, false);
				Ed.Click(m, "cmdDownload");
				Assert.True(File.Exists(plugins + "tmp" + Path.DirectorySeparatorChar + name + ".dll"));

				typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
				Assert.True(File.Exists(plugins + name + ".dll"));
				m = Tools.Open<frmPluginManagerController>("mnuPluginOpenPluginManager");
				var installed = NibLoader.Outlet<NSTableView>(m, "tbInstalledPlugins");
				int row = ((TableController)installed.DataSource).objList.ToList().FindIndex(o => o.column2 == name);
				installed.SelectRow(row, false);
				Ed.Click(m, "cmdRemove");
				typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
				Assert.False(File.Exists(plugins + name + ".dll"));
			}
			finally { cxmlini.SaveSettings(new helpers().XMLPath(), "settings", "plugin_list_url", before); server.Close(); }
		}

		[Fact]
		public void SettingsExportThenImport_BringsBackTheSettings()
		{
			Tools.Main();
			var app = NSApplication.SharedApplication.Delegate;
			string zip = Ed.Temp(".export"), before = Setting("utfnotation");
			var x = Ed.NewWindow<frmExportSettingsController>(() => Tools.Press(app, "mnuShareMainExport"));
			Ed.Check(x, "ckConfig");
			NSSavePanel.NextAnswer = new[] { zip };
			Ed.Click(x, "cmdExport");
			cxmlini.SaveSettings(new helpers().XMLPath(), "settings", "utfnotation", "changed");
			NSSavePanel.NextAnswer = new[] { zip };
			Tools.Press(app, "mnuSharedMainImportSettings");
			Assert.Equal(before, Setting("utfnotation"));
		}

		[Fact]
		public void ClearTemp_RemovesTheTemporaryFiles()
		{
			string dir = Ed.Temp(""), before = Setting("TempPath");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "a.tmp"), ""); File.WriteAllText(Path.Combine(dir, "keep.txt"), "");
			cxmlini.SaveSettings(new helpers().XMLPath(), "settings", "TempPath", dir);
			try
			{
				Tools.Main();
				Tools.Press(NSApplication.SharedApplication.Delegate, "mnuSharedClearTemp");
				Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).ToArray());
			}
			finally { cxmlini.SaveSettings(new helpers().XMLPath(), "settings", "TempPath", before); }
		}

		[Fact]
		public void ResetConfig_ThenRestoreFromItsBackup()
		{
			Tools.Main();
			var app = NSApplication.SharedApplication.Delegate;
			string rules = new helpers().ConfigPath() + "marcrules.txt", shipped = File.ReadAllText(rules);
			File.AppendAllText(rules, "\n999 R Local field\n");
			Tools.Press(app, "mnuShareResetConfigData");
			Assert.Equal(shipped, File.ReadAllText(rules));

			var r = Ed.NewWindow<frmRestoreFromBackupController>(() => Tools.Press(app, "mnuHelpRestoreConfigFromBackup"));
			var list = NibLoader.Outlet<NSTableView>(r, "lstBackups");
			var names = ((TableController)list.DataSource).objList.Select(o => o.column1).ToList();
			list.SelectRow(names.IndexOf(names.Max()), false);
			Ed.Click(r, "cmdRestore");
			Assert.Contains("999 R Local field", File.ReadAllText(rules));
			File.WriteAllText(rules, shipped);
		}
	}

	public class UnimarcTests
	{
		[Fact]
		public void Unimarc_ToUnimarcAndBack_KeepsTheMappedFields()
		{
			new helpers().ExtractProgramSettings(false); // a user folder made before the stylesheets shipped gets them
			string uni = Ed.Temp(".mrc"), back = Ed.Temp(".mrc"), mrk = Ed.Temp(".mrk");
			var u = Tools.Open<frmUnimarcController>("mnuToolsUnimarcTools");
			Ed.Set(u, "txtSource", Tools.Mrc()); Ed.Set(u, "txtDest", uni); Ed.Check(u, "rdMARC21");
			Ed.Click(u, "cmdProcess");
			u = Tools.Open<frmUnimarcController>("mnuToolsUnimarcTools");
			Ed.Set(u, "txtSource", uni); Ed.Set(u, "txtDest", back); Ed.Check(u, "rdUnimarc");
			Ed.Click(u, "cmdProcess");
			Assert.Equal("2 records have been processed.", Ed.LastAlert);
			typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-s", uni, "-d", mrk, "-break" } });
			Assert.Contains("=606  \\\\$aCats.", File.ReadAllText(mrk));
			Assert.Contains("=200  1\\$aCats :$ethe whole story /$fJohn Smith.", File.ReadAllText(mrk));
			mrk = Ed.Temp(".mrk");
			typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-s", back, "-d", mrk, "-break" } });
			Assert.Equal(Tools.Fields(Ed.Data("records.mrk")).Take(4), Tools.Fields(mrk).Take(4));
			Assert.Contains("=245  10$aDogs and café.", Tools.Fields(mrk));
		}
	}
}
