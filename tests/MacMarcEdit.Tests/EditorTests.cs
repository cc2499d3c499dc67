using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using Mac_MarcEdit;
using Xunit;

// The windows share one app (its windows, alerts and panels are static): no two tests at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MacMarcEdit.Tests
{
	/// <summary>Opens the editor as the main window does and drives it through its menus.</summary>
	static class Ed
	{
		static bool started;
		internal static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		internal static string Temp(string ext) => Path.Combine(Path.GetTempPath(), "macme_" + Guid.NewGuid().ToString("N") + ext);

		/// <summary>Main window, MarcEditor button, File/Open on a copy of the data file.</summary>
		internal static void Start()
		{
			if (!started) { typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }); started = true; }
		}

		internal static frmMarcEditorController Open(string data = "editor.mrk")
		{
			Start();
			NSSavePanel.Answers.Clear(); NSAlert.Shown.Clear(); NSAlert.NextResponse = 1000; NSApplication.WhileModal = null;
			var ed = NewWindow<frmMarcEditorController>(() => NibLoader.Outlet<NSButton>(clsGlobal.global_main_window_object, "MarcEditorButton").PerformClick(null));
			string copy = Temp(Path.GetExtension(data));
			File.Copy(Data(data), copy);
			NSSavePanel.NextAnswer = new[] { copy };
			Press(ed, "mnuFileOpen");
			Assert.Equal(copy, ed.Loaded_File);
			return ed;
		}

		internal static void Press(object owner, string item) => NibLoader.Outlet<NSMenuItem>(owner, item).AccessibilityPerformPress();
		internal static void Click(object owner, string button) => NibLoader.Outlet<NSButton>(owner, button).PerformClick(null);
		internal static void Set(object owner, string field, string value) => NibLoader.Outlet<NSTextField>(owner, field).StringValue = value;
		internal static void Check(object owner, string box) => NibLoader.Outlet<NSButton>(owner, box).State = NSCellStateValue.On;
		internal static string Text(frmMarcEditorController ed) => ed.EditForm.Value.Replace("\r", "");
		internal static string[] Lines(frmMarcEditorController ed) => Text(ed).Split('\n').Where(l => l.Length > 0).ToArray();
		internal static string[] Ids(string text) => text.Replace("\r", "").Split('\n').Where(l => l.StartsWith("=001")).Select(l => l.Substring(6)).ToArray();

		/// <summary>The window controller of type T that the action opens.</summary>
		internal static T NewWindow<T>(Action a) where T : NSWindowController
		{
			var before = NSApplication.SharedApplication.Windows;
			a();
			return NSApplication.SharedApplication.Windows.Except(before).Select(w => w.WindowController).OfType<T>().Last();
		}

		/// <summary>Answers the next input boxes in order (null keeps the offered default).</summary>
		internal static void Answer(params string[] answers)
		{
			var q = new Queue<string>(answers);
			NSApplication.WhileModal = w =>
			{
				if (!(w.WindowController is frmInputboxController ib) || q.Count == 0) return;
				string a = q.Dequeue();
				if (a != null) Set(ib, "txtInput", a);
				Click(ib, "cmdOK");
			};
		}
		internal static string LastAlert => NSAlert.Shown.LastOrDefault() ?? "";
	}

	/// <summary>Leaves no dialog answers behind for the next test.</summary>
	public abstract class EditorTest : IDisposable
	{
		public void Dispose() { NSSavePanel.Answers.Clear(); NSAlert.NextResponse = 1000; NSApplication.WhileModal = null; }
	}

	public class EditorFileTests : EditorTest
	{
		[Fact]
		public void OpenEditSave_WritesTheTypedChange()
		{
			var ed = Ed.Open();
			Assert.Contains("=245  10$aCATS AND dogs", Ed.Text(ed));
			int at = ed.EditForm.Value.IndexOf("Birds of");
			ed.EditForm.ReplaceCharactersInRangewithString(new Foundation.NSRange(at, 5), "Owls");
			Ed.Press(ed, "mnuFileSave");
			Assert.Contains("=245  10$aOwls of the north", File.ReadAllText(ed.Loaded_File));

			string other = Ed.Temp(".mrk");
			NSSavePanel.NextAnswer = new[] { other };
			Ed.Press(ed, "mnuFileSaveAs");
			Assert.Equal(File.ReadAllText(ed.Loaded_File).Replace("\r", ""), File.ReadAllText(other).Replace("\r", ""));
		}

		[Fact]
		public void OpenRecent_ReopensTheLastFile()
		{
			var first = Ed.Open("records.mrk");
			var ed = Ed.NewWindow<frmMarcEditorController>(() => Ed.Click(clsGlobal.global_main_window_object, "MarcEditorButton"));
			var item = NibLoader.Outlet<NSMenuItem>(ed, "OpenRecentItem1");
			Assert.Equal(Path.GetFileName(first.Loaded_File), item.Title);
			item.AccessibilityPerformPress();
			Assert.Equal(first.Loaded_File, ed.Loaded_File);
			Assert.Equal(Ed.Text(first), Ed.Text(ed));
		}

		[Fact]
		public void ClosingWithAnEdit_AsksAndSaves()
		{
			var ed = Ed.Open();
			string file = ed.Loaded_File;
			int at = ed.EditForm.Value.IndexOf("Birds of");
			ed.EditForm.ReplaceCharactersInRangewithString(new Foundation.NSRange(at, 5), "Hawks");
			NSAlert.NextResponse = 1001;
			ed.Window.PerformClose(null);
			Assert.True(ed.Window.IsVisible);
			NSAlert.NextResponse = 1000;
			ed.Window.PerformClose(null);
			Assert.False(ed.Window.IsVisible);
			Assert.Equal("There is unsaved content in the MarcEditor.", Ed.LastAlert);
			Assert.Contains("=245  10$aHawks of the north", File.ReadAllText(file));
		}

		[Fact]
		public void PackageForDebugging_ZipsTheEditorsWorkFiles()
		{
			var ed = Ed.Open();
			Ed.Answer("650$a");
			Ed.Press(ed, "mnuEditChangeCasetoUpper");
			Ed.Press(ed, "mnuFilePackage4Debugging");
			string zip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "debugging.zip");
			Assert.Contains("Debug file created at: " + zip, Ed.LastAlert);
			using (var z = System.IO.Compression.ZipFile.OpenRead(zip))
				Assert.Contains(z.Entries, e => new StreamReader(e.Open()).ReadToEnd().Contains("=650  \\0$aCats."));
		}

		[Fact]
		public void Compile_MakesMarcThatBreaksBackToTheRecords()
		{
			var ed = Ed.Open();
			string mrc = Ed.Temp(".mrc");
			NSSavePanel.NextAnswer = new[] { mrc };
			Ed.Press(ed, "mnuFileCompile");
			byte[] b = File.ReadAllBytes(mrc);
			Assert.Equal(3, b.Count(x => x == 0x1D));

			var ed2 = Ed.Open();
			NSSavePanel.NextAnswer = new[] { mrc };
			Ed.Press(ed2, "mnuFileOpen");
			Assert.Equal(Ed.Ids(Ed.Text(ed)), Ed.Ids(Ed.Text(ed2)));
			Assert.Contains("=245  14$aThe apples /$cCarl Miller.", Ed.Text(ed2));
		}
	}

	public class EditorCompileEncodingTests : EditorTest
	{
		[Theory]
		// MARC-8 puts the accent before its letter; UTF-8 is decomposed, as the utfnotation setting (kd) asks
		[InlineData("mnuFileCompileToMARC8", ' ', new byte[] { 0x63, 0x61, 0x66, 0xE2, 0x65 })]
		[InlineData("mnuFileCompileToUTF8", 'a', new byte[] { 0x63, 0x61, 0x66, 0x65, 0xCC, 0x81 })]
		public void CompileTo_WritesTheCharacterSetAndMarksTheLeader(string item, char ldr9, byte[] cafe)
		{
			var ed = Ed.Open("records.mrk");
			string mrc = Ed.Temp(".mrc");
			NSSavePanel.NextAnswer = new[] { mrc };
			Ed.Press(ed, item);
			byte[] b = File.ReadAllBytes(mrc);
			Assert.Equal((byte)ldr9, b[9]);
			string hex = BitConverter.ToString(b);
			Assert.Equal(BitConverter.ToString(cafe), hex.Substring(hex.IndexOf("63-61-66"), cafe.Length * 3 - 1));
		}
	}

	public class EditorSelectedRecordsTests : EditorTest
	{
		[Fact]
		public void ModifySelected_EditsOnlyTheChosenRecord_AndSaveMergesItBack()
		{
			var ed = Ed.Open();
			string file = ed.Loaded_File;
			var sel = Ed.NewWindow<frmSelectRecordsController>(() => Ed.Press(ed, "mnuFileExtractSelected"));
			// the list's two columns, as the absent nib gives them
			foreach (var c in new[] { "column1", "column2" }) NibLoader.Outlet<NSTableView>(sel, "tableRecordList").AddColumn(new NSTableColumn(c));
			Ed.Click(sel, "cmdImport");
			Ed.Set(sel, "txtSearch", "cats");
			Ed.Click(sel, "cmdSearch");
			Assert.Contains("1 records have been selected", Ed.LastAlert);
			Ed.Click(sel, "cmdExportSelected");
			Assert.Equal(new[] { "ed001" }, Ed.Ids(Ed.Text(ed)));
			int at = ed.EditForm.Value.IndexOf("dogs");
			ed.EditForm.ReplaceCharactersInRangewithString(new Foundation.NSRange(at, 4), "mice");
			Ed.Press(ed, "mnuFileSave");
			string saved = File.ReadAllText(file);
			Assert.Equal(new[] { "ed003", "ed001", "ed002" }, Ed.Ids(saved));
			Assert.Contains("=245  10$aCATS AND mice /$cBob Adams.", saved);
		}
	}

	public class EditorFindReplaceTests : EditorTest
	{
		static frmFindReplaceController Replace(frmMarcEditorController ed, string find, string replace, bool regex)
		{
			var fr = Ed.NewWindow<frmFindReplaceController>(() => Ed.Press(ed, "mnuEditReplace"));
			Ed.Set(fr, "txtReplaceFind", find);
			Ed.Set(fr, "txtReplaceReplace", replace);
			if (regex) Ed.Click(fr, "ckReplaceUseRegularExpressions");
			Ed.Click(fr, "cmdReplaceAll");
			return fr;
		}

		[Fact]
		public void ReplaceAll_ChangesEveryMatch_AndSpecialUndoTakesItBack()
		{
			var ed = Ed.Open();
			string orig = Ed.Text(ed);
			Replace(ed, "cats", "Lions", false);
			Assert.Contains("2 modifications", Ed.LastAlert);
			Assert.Contains("=245  10$aLions AND dogs", Ed.Text(ed));
			Assert.Contains("=650  \\0$aLions.", Ed.Text(ed));
			Ed.Press(ed, "mnuEditSpecialUndo");
			Assert.Equal(orig.Trim(), Ed.Text(ed).Trim());
		}

		[Fact]
		public void ReplaceAll_WithRegex_UsesGroups()
		{
			var ed = Ed.Open();
			Replace(ed, @"(=100  1\\\$a)(\w+), (\w+)\.", "$1$3 $2.", true);
			Assert.Contains("=100  1\\$aAnna Zimmer.", Ed.Text(ed));
			Assert.Contains("=100  1\\$aCarl Miller.", Ed.Text(ed));
		}

		[Fact]
		public void FindAll_ListsEachMatchingRecord()
		{
			var ed = Ed.Open();
			var fr = Ed.NewWindow<frmFindReplaceController>(() => Ed.Press(ed, "mnuEditFind"));
			Ed.Set(fr, "txtFindFindText", "cats");
			var jl = Ed.NewWindow<frmJumpListController>(() => Ed.Click(fr, "cmdFindAll"));
			Assert.Equal(2, jl.enums.Count);
			Assert.All(jl.enums.Cast<meedit60.meedit60.Find_Enum>(), f => Assert.Equal(2, f.record_number));
		}
	}

	public class EditorPagingTests : EditorTest
	{
		[Fact]
		public void Pages_NextLastFirst_AndAnEditOnPageTwoIsSaved()
		{
			Ed.Start();
			string keep = clsGlobal.RECORDS_PER_PAGE;
			clsGlobal.RECORDS_PER_PAGE = "2";
			try
			{
				var ed = Ed.Open();
				Assert.Equal(new[] { "ed003", "ed001" }, Ed.Ids(Ed.Text(ed)));
				Ed.Answer("3");
				Ed.Press(ed, "mnuEditJump2Record");
				Assert.Equal(new[] { "ed002" }, Ed.Ids(Ed.Text(ed)));
				Ed.Click(ed, "cmdFirst");
				Ed.Click(ed, "cmdNext");
				Assert.Equal(new[] { "ed002" }, Ed.Ids(Ed.Text(ed)));
				int at = ed.EditForm.Value.IndexOf("apples");
				ed.EditForm.ReplaceCharactersInRangewithString(new Foundation.NSRange(at, 6), "pears");
				Ed.Click(ed, "cmdFirst");
				Assert.Equal(new[] { "ed003", "ed001" }, Ed.Ids(Ed.Text(ed)));
				Ed.Click(ed, "cmdLast");
				Assert.Contains("The pears", Ed.Text(ed));
				Ed.Click(ed, "cmdPrevious");
				Assert.Equal(new[] { "ed003", "ed001" }, Ed.Ids(Ed.Text(ed)));
				// a report saves every page to read them all, and the editor then pages from that copy
				Ed.NewWindow<frmFieldCountController>(() => Ed.Press(ed, "mnuReportsFieldCount"));
				Ed.Click(ed, "cmdLast");
				Assert.Contains("The pears", Ed.Text(ed));
				Ed.Press(ed, "mnuFileSave");
				string saved = File.ReadAllText(ed.Loaded_File);
				Assert.Equal(new[] { "ed003", "ed001", "ed002" }, Ed.Ids(saved));
				Assert.Contains("=245  14$aThe pears /", saved);
			}
			finally { clsGlobal.RECORDS_PER_PAGE = keep; }
		}

		[Fact]
		public void ReplaceAll_OnAPagedFile_ChangesEveryPage_AndJumpToPageShowsIt()
		{
			Ed.Start();
			string keep = clsGlobal.RECORDS_PER_PAGE;
			clsGlobal.RECORDS_PER_PAGE = "2";
			try
			{
				var ed = Ed.Open();
				var fr = Ed.NewWindow<frmFindReplaceController>(() => Ed.Press(ed, "mnuEditReplace"));
				Ed.Set(fr, "txtReplaceFind", "$c");
				Ed.Set(fr, "txtReplaceReplace", "$cby ");
				Ed.Click(fr, "cmdReplaceAll");
				Assert.Contains("3 modifications", Ed.LastAlert);
				Assert.Equal(new[] { "ed003", "ed001" }, Ed.Ids(Ed.Text(ed)));
				Ed.Answer("2");
				Ed.Press(ed, "mnuEditJump2Page");
				Assert.Equal(new[] { "=245  14$aThe apples /$cby Carl Miller." }, Ed.Lines(ed).Where(l => l.StartsWith("=245")));
				Ed.Press(ed, "mnuFileSave");
				string saved = File.ReadAllText(ed.Loaded_File);
				Assert.Equal(new[] { "ed003", "ed001", "ed002" }, Ed.Ids(saved));
				Assert.Equal(3, saved.Split('\n').Count(l => l.Contains("$cby ")));
			}
			finally { clsGlobal.RECORDS_PER_PAGE = keep; }
		}
	}

	public class EditorFixedFieldTests : EditorTest
	{
		static void Caret(frmMarcEditorController ed, string at) => ed.EditForm.SetSelectedRange(new Foundation.NSRange(ed.EditForm.Value.IndexOf(at) + 8, 0));

		[Fact]
		public void Edit008_ChangesOnlyTheLanguage()
		{
			var ed = Ed.Open();
			string old008 = Ed.Lines(ed).First(l => l.StartsWith("=008"));
			Caret(ed, "=008");
			var fe = Ed.NewWindow<frmFixedElementsController>(() => Ed.Press(ed, "mnuEdit006Edit"));
			Assert.Equal("eng", NibLoader.Outlet<NSTextField>(fe, "txtLang").StringValue);
			Ed.Set(fe, "txtLang", "fre");
			Ed.Click(fe, "cmdProcess");
			var lines = Ed.Lines(ed);
			Assert.Equal(old008.Replace("eng", "fre"), lines[2]);
			Assert.Equal("=001  ed003", lines[1]);
			Assert.Equal("=020  \\\\$a0306406152", lines[3]);
		}

		[Fact]
		public void Insert006Book_AddsTheFieldAboveTheCaretLine()
		{
			var ed = Ed.Open();
			Caret(ed, "=020");
			Ed.Answer("006");
			var fe = Ed.NewWindow<frmFixedElementsController>(() => Ed.Press(ed, "mnuEdit006Book"));
			foreach (var f in new[] { "txtbType", "txtbills1", "txtbills2", "txtbills3", "txtbills4", "txtbAudn", "txtbForm", "txtbCont1", "txtbCont2", "txtbCont3", "txtbCont4", "txtbGPub", "txtbConf", "txtbFest", "txtbIndx", "txtbLitF", "txtbBiog" })
				Ed.Set(fe, f, "\\");
			Ed.Set(fe, "txtbType", "a");
			Ed.Set(fe, "txtbLitF", "1");
			Ed.Click(fe, "cmdProcess");
			var lines = Ed.Lines(ed);
			Assert.Equal("=006  a\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\1\\", lines[3]);
			Assert.StartsWith("=020", lines[4]);
		}
	}

	public class EditorBatchEditTests : EditorTest
	{
		static frmMarcEditorBatchEditsController Batch(frmMarcEditorController ed, string item) => Ed.NewWindow<frmMarcEditorBatchEditsController>(() => Ed.Press(ed, item));
		static string[] Saved(frmMarcEditorController ed, string file)
		{
			Ed.Press(ed, "mnuFileSave");
			return File.ReadAllText(file).Replace("\r", "").Split('\n');
		}

		[Fact]
		public void AddField_AddsToEveryRecord_AndSaveWritesTheOpenedFile()
		{
			var ed = Ed.Open();
			string file = ed.Loaded_File;
			var b = Batch(ed, "mnuToolsAddDeleteField");
			Ed.Set(b, "cmdAddDeleteField", "590");
			Ed.Set(b, "txtAddDeleteFieldData", "\\\\$aLocal copy.");
			Ed.Click(b, "cmdAddDelete_AddField");
			Assert.Contains("3 fields were added", Ed.LastAlert);
			Assert.Equal(3, Ed.Lines(ed).Count(l => l == "=590  \\\\$aLocal copy."));
			Assert.Equal(file, ed.Loaded_File);
			Assert.Equal(3, Saved(ed, file).Count(l => l == "=590  \\\\$aLocal copy."));
		}

		[Fact]
		public void DeleteField_RemovesOnlyTheMatchingField()
		{
			var ed = Ed.Open();
			var b = Batch(ed, "mnuToolsAddDeleteField");
			Ed.Set(b, "cmdAddDeleteField", "650");
			Ed.Set(b, "txtAddDeleteFieldData", "Cats");
			Ed.Click(b, "cmdAddDelete_DeleteField");
			Assert.Contains("1 fields were deleted", Ed.LastAlert);
			var l650 = Ed.Lines(ed).Where(l => l.StartsWith("=650")).ToArray();
			Assert.Equal(new[] { "=650  \\0$aBirds.", "=650  \\0$aFish." }, l650);
			Assert.DoesNotContain("=650  \\0$aCats.", l650);
		}

		[Fact]
		public void EditField_ReplacesTextInTheField()
		{
			var ed = Ed.Open();
			var b = Batch(ed, "mnuToolsEditFields");
			Ed.Set(b, "txtEditFieldField", "245");
			Ed.Set(b, "txtEditFieldFind", "dogs");
			Ed.Set(b, "txtEditFieldReplace", "mice");
			Ed.Click(b, "cmdEditFieldProcess");
			Assert.Contains("=245  10$aCATS AND mice /$cBob Adams.", Ed.Lines(ed));
		}

		[Fact]
		public void EditIndicators_SetsNewIndicators()
		{
			var ed = Ed.Open();
			var b = Batch(ed, "mnuToolsEditIndicators");
			Ed.Set(b, "txtEditIndicatorsField", "650");
			Ed.Set(b, "txtEditIndicatorsIndicator", "\\0");
			Ed.Set(b, "txtEditIndicatorsReplaceIndicators", "\\7");
			Ed.Click(b, "cmdEditIndicatorsProcess");
			Assert.Equal(3, Ed.Lines(ed).Count(l => l.StartsWith("=650  \\7$a")));
		}

		[Fact]
		public void EditSubfield_ReplacesTextInTheSubfieldOnly()
		{
			var ed = Ed.Open();
			var b = Batch(ed, "mnuToolsEditSubfields");
			Ed.Set(b, "txtEditSubfieldField", "245");
			Ed.Set(b, "txtEditSubfieldSubfield", "c");
			Ed.Set(b, "txtEditSubfieldFieldData", "Anna");
			Ed.Set(b, "txtEditSubfieldReplaceWith", "A.");
			Ed.Click(b, "cmdEditSubfieldsReplaceText");
			Assert.Contains("=245  10$aBirds of the north /$cA. Zimmer.", Ed.Lines(ed));
			Assert.Contains("=100  1\\$aZimmer, Anna.", Ed.Lines(ed));
		}

		[Fact]
		public void SwapField_Moves100To700()
		{
			var ed = Ed.Open();
			var b = Batch(ed, "mnuToolsSwapFields");
			Ed.Set(b, "txtSwapFieldsOrigField", "100");
			Ed.Set(b, "txtSwapFieldsOrigSubfields", "a");
			Ed.Set(b, "txtSwapFieldsModField", "700");
			Ed.Set(b, "txtSwapFieldsModSubfields", "a");
			Ed.Click(b, "cmdSwapFieldsProcess");
			var lines = Ed.Lines(ed);
			Assert.Contains(lines, l => l.StartsWith("=700") && l.EndsWith("$aZimmer, Anna."));
			Assert.Equal(3, lines.Count(l => l.StartsWith("=700")));
		}

		[Fact]
		public void CopyField_CopiesIntoANewTag()
		{
			var ed = Ed.Open();
			var b = Batch(ed, "mnuToolsCopyField");
			Ed.Set(b, "txtCopySource", "650");
			Ed.Set(b, "txtCopyDestination", "690");
			Ed.Click(b, "cmdCopyProcess");
			var lines = Ed.Lines(ed);
			Assert.Contains("=690  \\0$aCats.", lines);
			Assert.Contains("=650  \\0$aCats.", lines);
		}
	}

	public class EditorTaskTests : EditorTest
	{
		[Fact]
		public void TaskBuiltInTheManager_RunsFromTheEditorsTaskMenu()
		{
			var ed = Ed.Open();
			string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
			var tm = Ed.NewWindow<frmTaskManagerController>(() => Ed.Press(ed, "mnuToolsManageTasks"));
			var actions = NibLoader.Outlet<NSComboBox>(tm, "cmb_Actions");
			var list = NibLoader.Outlet<NSTableView>(tm, "TaskListTableView");
			Ed.Answer(name);
			actions.SelectItem(3);
			Ed.Click(tm, "cmdRunAction");
			var rows = (TableControllerDataSource)list.DataSource;
			int row = Enumerable.Range(0, rows.objList.Count).Single(i => rows.GetItem(i, 0) == name);
			list.SelectRow(row, false);
			actions.SelectItem(2);
			var te = Ed.NewWindow<frmTaskEditorController>(() => Ed.Click(tm, "cmdRunAction"));

			NibLoader.Outlet<NSComboBox>(te, "cmbTaskCommand").SelectItem(0);
			var fr = Ed.NewWindow<frmFindReplaceController>(() => Ed.Click(te, "cmdTaskAdd"));
			Ed.Set(fr, "txtReplaceFind", "Birds");
			Ed.Set(fr, "txtReplaceReplace", "Owls");
			Ed.Click(fr, "cmdReplaceAll");
			NibLoader.Outlet<NSComboBox>(te, "cmbTaskCommand").SelectItem(1);
			var b = Ed.NewWindow<frmMarcEditorBatchEditsController>(() => Ed.Click(te, "cmdTaskAdd"));
			Ed.Set(b, "cmdAddDeleteField", "590");
			Ed.Set(b, "txtAddDeleteFieldData", "\\\\$aTask ran.");
			Ed.Click(b, "cmdAddDelete_AddField");
			b = Step<frmMarcEditorBatchEditsController>(te, 2);
			Ed.Set(b, "cmdAddDeleteField", "650");
			Ed.Set(b, "txtAddDeleteFieldData", "Cats");
			Ed.Click(b, "cmdAddDelete_DeleteField");
			b = Step<frmMarcEditorBatchEditsController>(te, 3);
			Ed.Set(b, "txtEditFieldField", "100");
			Ed.Set(b, "txtEditFieldFind", "Miller");
			Ed.Set(b, "txtEditFieldReplace", "Mueller");
			Ed.Click(b, "cmdEditFieldProcess");
			b = Step<frmMarcEditorBatchEditsController>(te, 4);
			Ed.Set(b, "txtEditIndicatorsField", "245");
			Ed.Set(b, "txtEditIndicatorsIndicator", "10");
			Ed.Set(b, "txtEditIndicatorsReplaceIndicators", "00");
			Ed.Click(b, "cmdEditIndicatorsProcess");
			b = Step<frmMarcEditorBatchEditsController>(te, 8);
			Ed.Set(b, "txtEditSubfieldField", "245");
			Ed.Set(b, "txtEditSubfieldSubfield", "c");
			Ed.Set(b, "txtEditSubfieldFieldData", "Anna");
			Ed.Set(b, "txtEditSubfieldReplaceWith", "A.");
			Ed.Click(b, "cmdEditSubfieldsReplaceText");
			Ed.Click(te, "cmdSave");
			Ed.Click(tm, "cmdClose");

			var item = NibLoader.Outlet<NSMenu>(ed, "mnuTaskMenu").Items.Single(i => i.Title == name);
			item.AccessibilityPerformPress();
			var lines = Ed.Lines(ed);
			Assert.Contains("=245  00$aOwls of the north /$cA. Zimmer.", lines);
			Assert.Contains("=650  \\0$aOwls.", lines);
			Assert.Equal(3, lines.Count(l => l == "=590  \\\\$aTask ran."));
			Assert.DoesNotContain("=650  \\0$aCats.", lines);
			Assert.Contains("=100  1\\$aMueller, Carl.", lines);
			Assert.Contains("=245  14$aThe apples /$cCarl Miller.", lines);
		}

		/// <summary>Picks a step kind in the task editor and presses Add: the step's dialog opens.</summary>
		static T Step<T>(frmTaskEditorController te, int kind) where T : NSWindowController
		{
			NibLoader.Outlet<NSComboBox>(te, "cmbTaskCommand").SelectItem(kind);
			return Ed.NewWindow<T>(() => Ed.Click(te, "cmdTaskAdd"));
		}
	}

	public class EditorTransliterateTests : EditorTest
	{
		[Fact]
		public void FromRussian_OnTheWholeFile_AddsTheLinked880()
		{
			var ed = Ed.Open("russian.mrk");
			var tr = Ed.NewWindow<frmTransliterateController>(() => Ed.Press(ed, "fromRussianMenu"));
			Ed.Click(tr, "ckProcessFullFile");
			Ed.Click(tr, "cmdProcess");
			var lines = Ed.Lines(ed);
			Assert.Contains("=245  10$6880-01$aВойна и мир /$cЛев Толстой.", lines);
			Assert.Contains("=880  10$6245-01$aVoĭna i mir /$cLev Tolstoĭ.", lines);
			Assert.Contains("=650  \\0$aNovels.", lines);
		}

		[Fact]
		public void FromRussian_OfTheSelectedText()
		{
			var ed = Ed.Open("russian.mrk");
			int at = ed.EditForm.Value.IndexOf("Война");
			ed.EditForm.SetSelectedRange(new Foundation.NSRange(at, 11));
			var tr = Ed.NewWindow<frmTransliterateController>(() => Ed.Press(ed, "fromRussianMenu"));
			Ed.Click(tr, "cmdProcess");
			Assert.Equal("Voĭna i mir", NibLoader.Outlet<NSTextView>(tr, "txtDestinationData").Value);
			Assert.Equal("Voĭna i mir", NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString));
		}
	}

	public class EditorSortTests : EditorTest
	{
		[Theory]
		[InlineData("mnuRecordOrderAuthor", "ed001,ed002,ed003")]
		[InlineData("mnuRecordOrderTitle", "ed002,ed003,ed001")]
		[InlineData("mnuRecordOrderControlNumber", "ed001,ed002,ed003")]
		public void RecordOrder_SortsTheRecords(string item, string order)
		{
			var ed = Ed.Open();
			Ed.Press(ed, item);
			Assert.Equal(order, string.Join(",", Ed.Ids(Ed.Text(ed))));
		}

		[Fact]
		public void SortWithinAllFields_PutsTheTagsInOrder()
		{
			var ed = Ed.Open("unsorted.mrk");
			Ed.Press(ed, "mnuRecordSortWithinAllFields");
			var tags = Ed.Lines(ed).Select(l => l.Substring(1, 3)).ToArray();
			Assert.Equal(new[] { "LDR", "001", "008", "020", "035", "100", "245", "650" }, tags);
		}

		[Fact]
		public void SortWithin0xxFields_MovesOnlyThe0xxFields()
		{
			var ed = Ed.Open("unsorted.mrk");
			Ed.Press(ed, "mnuRecordSortWithin0xxFields");
			var tags = Ed.Lines(ed).Select(l => l.Substring(1, 3)).ToArray();
			Assert.Equal(new[] { "LDR", "245", "001", "008", "650", "020", "100", "035" }, tags);
		}
	}

	public class EditorCaseTests : EditorTest
	{
		[Theory]
		[InlineData("editor.mrk", "mnuEditChangeCasetoUpper", "650$a", "=650  \\0$aCATS.")]
		[InlineData("editor.mrk", "mnuEditChangeCasetoLower", "650$a", "=650  \\0$acats.")]
		[InlineData("editor.mrk", "mnuEditChangeCaseTitle", "245$a", "=245  10$aCats And Dogs /$cBob Adams.")]
		[InlineData("editor.mrk", "mnuEditChangeCaseInitial", "245$a", "=245  10$aCats and dogs /$cBob Adams.")]
		[InlineData("shortcuts.mrk", "mnuEditChangeCaseCapitalizeInitial", "246$a", "=246  3\\$aA title without subjects")]
		public void ChangeCase_OfOneSubfield(string data, string item, string field, string expected)
		{
			var ed = Ed.Open(data);
			string other = Ed.Lines(ed).First(l => l.StartsWith("=001"));
			Ed.Answer(field);
			Ed.Press(ed, item);
			Assert.Contains(expected, Ed.Lines(ed));
			Assert.Contains(other, Ed.Lines(ed));
		}
	}

	public class EditorShortcutTests : EditorTest
	{
		[Fact]
		public void ReplaceHtmlEntities_OnAPagedFile_AfterABatchEditThatChangedNothing()
		{
			Ed.Start();
			string keep = clsGlobal.RECORDS_PER_PAGE;
			clsGlobal.RECORDS_PER_PAGE = "2";
			try
			{
				var ed = Ed.Open();
				var b = Ed.NewWindow<frmMarcEditorBatchEditsController>(() => Ed.Press(ed, "mnuToolsAddDeleteField"));
				Ed.Set(b, "cmdAddDeleteField", "999");
				Ed.Click(b, "cmdAddDelete_DeleteField");
				Assert.Contains("0 fields were deleted", Ed.LastAlert);
				Ed.Press(ed, "mnuEditShortCutsReplaceHTMLEntities");
				Assert.Contains("=500  \\\\$aSee & read.", Ed.Lines(ed));
				Ed.Press(ed, "mnuFileSave");
				string saved = File.ReadAllText(ed.Loaded_File);
				Assert.Equal(new[] { "ed003", "ed001", "ed002" }, Ed.Ids(saved));
				Assert.Contains("=500  \\\\$aSee & read.", saved);
			}
			finally { clsGlobal.RECORDS_PER_PAGE = keep; }
		}

		[Fact]
		public void ClearSmartCharacters_WithTheShippedList()
		{
			var ed = Ed.Open("shortcuts.mrk");
			NSAlert.NextResponse = 1001;
			Ed.Press(ed, "mnuEditShortCutsClearSmartCharacters");
			Assert.Contains("=100  1\\$aSmith, \"John\" {Jr.}", Ed.Lines(ed));
			Assert.Contains(Ed.Lines(ed), l => l.StartsWith("=245  10$aCats 'and' dogs"));
		}

		[Fact]
		public void MnemonicErrors_EscapesTheStrayBraceOnly()
		{
			var ed = Ed.Open("shortcuts.mrk");
			Ed.Press(ed, "mnuEditShortCutMnemonicErrors");
			Assert.Contains("=245  10$aCats ‘and’ dogs {lcub}1{rcub} {lcub}sic$b", Ed.Lines(ed));
			Assert.Contains("=100  1\\$aSmith, “John” {Jr.}", Ed.Lines(ed));
		}

		[Fact]
		public void LimitFieldNumber_DropsTheExtraFieldsOnly()
		{
			var ed = Ed.Open("shortcuts.mrk");
			Ed.Answer("650=1");
			Ed.Press(ed, "mnuEditFieldEditsLimitFieldNumber");
			var lines = Ed.Lines(ed);
			Assert.Equal(new[] { "=650  \\0$aCats." }, lines.Where(l => l.StartsWith("=650")));
			Assert.Equal(2, lines.Count(l => l == "=LDR  00000nam a2200000 a 4500"));
			Assert.Equal(new[] { "sc001", "sc002" }, Ed.Ids(Ed.Text(ed)));
		}

		[Fact]
		public void DecimalDegrees_ConvertsTheCoordinates()
		{
			var ed = Ed.Open("shortcuts.mrk");
			Ed.Answer((string)null);
			Ed.Press(ed, "mnuEditEditShortCutsMathToDecimalDegrees");
			Assert.Contains("=034  1\\$aa$d-077.5000$e-077.0000$f+041.5000$g+041.0000", Ed.Lines(ed));
		}

		[Fact]
		public void FindRecordsMissingAField_ListsThem()
		{
			var ed = Ed.Open("shortcuts.mrk");
			Ed.Answer("650");
			var jl = Ed.NewWindow<frmJumpListController>(() => Ed.Press(ed, "mnuEditFieldEditsFindRecords"));
			Assert.Single(jl.enums);
			Ed.Answer("650");
			jl = Ed.NewWindow<frmJumpListController>(() => Ed.Press(ed, "mnuEditEditShortcutsFindDuplicateTags"));
			Assert.Single(jl.enums);
		}

		[Fact]
		public void ClipboardToMarc8Mnemonics_AndBackToUtf8()
		{
			var ed = Ed.Open();
			var pb = NSPasteboard.GeneralPasteboard;
			new helpers().SetClipboardText("=245  00$aCafé");
			Ed.Press(ed, "mnuEditConvertClipboard2Marc8");
			string marc8 = pb.GetStringForType(NSPasteboard.NSPasteboardTypeString);
			Assert.Equal("=245  00$aCaf{acute}e", marc8);
			Ed.Press(ed, "mnuEditConvertClipboard2UTF8");
			Assert.Equal("=245  00$aCafé", pb.GetStringForType(NSPasteboard.NSPasteboardTypeString).Normalize());
		}

		[Fact]
		public void DeleteRecordsWithBadUnicode_MovesThemToTheBadFile()
		{
			var ed = Ed.Open("badutf8.mrk");
			Ed.Answer("24x");
			Ed.Press(ed, "mnuEditDeleteRecordByBadUTF8");
			Assert.Equal(new[] { "bu001" }, Ed.Ids(Ed.Text(ed)));
			string bad = Directory.GetFiles(Path.GetDirectoryName(ed.Loaded_File), Path.GetFileName(ed.Loaded_File) + "_bad*.mrk").Single();
			Assert.Equal(new[] { "bu002" }, Ed.Ids(File.ReadAllText(bad)));
		}

		[Fact]
		public void PairedIsbn13_FollowsTheIsbn10()
		{
			var ed = Ed.Open();
			Ed.Answer("020$a");
			Ed.Press(ed, "mnuEditShortCutISBN13");
			var lines = Ed.Lines(ed);
			int at = Array.IndexOf(lines, "=020  \\\\$a0306406152");
			Assert.Equal("=020  \\\\$a9780306406157", lines[at + 1]);
		}

		[Fact]
		public void InsertGenericLdr_GoesOnlyIntoTheRecordWithout()
		{
			var ed = Ed.Open("noldr.mrk");
			Ed.Answer((string)null);
			Ed.Press(ed, "mnuEditShortcutsFieldInsertGenericLDR");
			var lines = Ed.Lines(ed);
			Assert.Equal(2, lines.Count(l => l.StartsWith("=LDR")));
			Assert.Equal("=LDR  00000nam  2200000   45e0", lines[Array.IndexOf(lines, "=001  nl002") - 1]);
		}

		[Fact]
		public void DeleteRecordsByRange_KeepsTheOthers()
		{
			var ed = Ed.Open();
			Ed.Answer("1,3");
			Ed.Press(ed, "mnuEditDeleteRecordByRange");
			Assert.Equal(new[] { "ed001" }, Ed.Ids(Ed.Text(ed)));
		}
	}

	public class EditorReportTests : EditorTest
	{
		[Fact]
		public void FieldCount_CountsOccurrencesAndRecords()
		{
			var ed = Ed.Open();
			var fc = Ed.NewWindow<frmFieldCountController>(() => Ed.Press(ed, "mnuReportsFieldCount"));
			var lines = fc.FieldCount.Cast<string>().ToArray();
			Assert.Contains("Field 650: 3 occurrences.  Found in 3 records.", lines);
			Assert.Contains("Field 020: 1 occurrences.  Found in 1 records.", lines);
		}

		[Fact]
		public void MaterialTypes_CountsTheBooks()
		{
			var ed = Ed.Open();
			var r = Ed.NewWindow<frmResultsController>(() => Ed.Press(ed, "mnuReportsMaterialTypesGenerateReport"));
			Assert.Matches(@"Books\D*3", r.StringValue());
			var jl = Ed.NewWindow<frmJumpListController>(() => Ed.Press(ed, "mnuReportsMaterialTypeBooks"));
			Assert.Equal(3, jl.enums.Count);
		}
	}

	public class EditorCustomReportTests : EditorTest
	{
		[Fact]
		public void SearchForReport_CountsTheMatchingFields()
		{
			var ed = Ed.Open();
			string report = Ed.Temp(".txt");
			var c = Ed.NewWindow<frmCustomReportController>(() => Ed.Press(ed, "mnuReportsCustomReporting"));
			Ed.Set(c, "txtSearchFor", "=650");
			Ed.Set(c, "txtSearchForSave", report);
			Ed.Check(c, "ckGroupBy");
			Ed.Check(c, "ckTotalCount");
			Ed.Click(c, "cmdGenerate");
			var lines = File.ReadAllLines(report);
			Assert.Equal("Key (=650)\tTotal\t", lines[0]);
			Assert.Contains("=650  \\0$aBirds.\t1\t", lines);
			Assert.Contains("=650  \\0$aCats.\t1\t", lines);
		}
	}

	public class EditorIsbnReportTests : EditorTest
	{
		[Fact]
		public void ValidateIsbns_ListsOnlyTheRecordWithTheBadNumber()
		{
			var ed = Ed.Open("isbn.mrk");
			Ed.Answer("020");
			var r = Ed.NewWindow<frmResultsController>(() => Ed.Press(ed, "mnuReportsValidateISBNs"));
			string text = r.StringValue().Replace("\r", "");
			Assert.Contains("Record # 2\n\t0306406153", text);
			Assert.DoesNotContain("0306406152", text);
		}
	}

	public class EditorValidateTests : EditorTest
	{
		[Fact]
		public void ValidateRecords_ReportsTheEditorsBadSubfield()
		{
			var ed = Ed.Open();
			int at = ed.EditForm.Value.IndexOf("$cBob Adams.");
			ed.EditForm.ReplaceCharactersInRangewithString(new Foundation.NSRange(at, 0), "$zoops");
			var v = Ed.NewWindow<frmValidatorController>(() => Ed.Press(ed, "mnuToolsValidateRecords"));
			Ed.Set(v, "txtRules", new helpers().ConfigPath() + "marcrules.txt");
			NibLoader.Outlet<NSButtonCell>(v, "rdValidate").State = NSCellStateValue.On;
			var results = Ed.NewWindow<frmResultsController>(() => Ed.Click(v, "cmdProcess"));
			Assert.Contains("ed001", results.StringValue());
			Assert.Contains("$z", results.StringValue());
			Assert.DoesNotContain("ed002", results.StringValue());
		}
	}

	public class EditorAutoSaveTests : EditorTest
	{
		[Fact]
		public void AutoSave_KeepsTheEdit_AndTheListOpensIt()
		{
			var h = new helpers();
			Ed.Start();
			cxmlini.SaveSettings(h.XMLPath(), "settings", "autosave", "1");
			try
			{
				var ed = Ed.Open();
				int at = ed.EditForm.Value.IndexOf("Birds of");
				ed.EditForm.ReplaceCharactersInRangewithString(new Foundation.NSRange(at, 5), "Crows");
				// what the editor's five-minute timer runs
				typeof(frmMarcEditorController).GetMethod("AutoBackup", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(ed, null);
				string saved = (string)typeof(frmMarcEditorController).GetField("pAutoSaveFile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ed);
				Assert.Contains("=245  10$aCrows of the north", File.ReadAllText(saved));
				Assert.DoesNotContain("Crows", File.ReadAllText(ed.Loaded_File));

				var ed2 = Ed.NewWindow<frmMarcEditorController>(() => Ed.Click(clsGlobal.global_main_window_object, "MarcEditorButton"));
				Assert.False(NibLoader.Outlet<NSButton>(ed2, "cmdShowAutoSave").Hidden);
				var list = Ed.NewWindow<frmListAutoSaveController>(() => Ed.Click(ed2, "cmdShowAutoSave"));
				var table = NibLoader.Outlet<NSTableView>(list, "tableAutoSave");
				var rows = (TableController)table.DataSource;
				table.SelectRow(Enumerable.Range(0, (int)table.RowCount).Single(i => rows.GetItem(i, 0) == Path.GetFileName(saved)), false);
				Ed.Click(list, "cmdOpen");
				Assert.Contains("=245  10$aCrows of the north /$cAnna Zimmer.", Ed.Lines(ed2));

				Ed.Press(ed, "mnuFileSave");
				Assert.False(File.Exists(saved));
			}
			finally
			{
				cxmlini.SaveSettings(h.XMLPath(), "settings", "autosave", "-1");
				((System.Timers.Timer)typeof(frmMarcEditorController).GetField("timer", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null))?.Stop();
			}
		}
	}

	public class EditorToolsTests : EditorTest
	{
		[Fact]
		public void GenerateControlNumbers_NumbersEveryRecord()
		{
			var ed = Ed.Open();
			var g = Ed.NewWindow<frmGenerateControlNumberController>(() => Ed.Press(ed, "mnuToolsGenerateControlNumbers"));
			Ed.Set(g, "txtControlField", "035");
			Ed.Set(g, "txtControlPrefix", "(loc)");
			Ed.Set(g, "txtControlStartDigit", "7");
			Ed.Set(g, "txtControlDigitalLength", "4");
			Ed.Check(g, "ckGenerateInFile");
			Ed.Click(g, "cmdProcess");
			var lines = Ed.Lines(ed);
			Assert.Equal(new[] { "=035  (loc)0007", "=035  (loc)0008", "=035  (loc)0009" }, lines.Where(l => l.StartsWith("=035")));
			Assert.StartsWith("=100", lines[Array.IndexOf(lines, "=035  (loc)0009") + 1]);
			Assert.Equal(new[] { "ed003", "ed001", "ed002" }, Ed.Ids(Ed.Text(ed)));
		}

		[Fact]
		public void LcCutters_FromTheMainEntry()
		{
			var ed = Ed.Open();
			var c = Ed.NewWindow<frmGenerateCuttersController>(() => Ed.Press(ed, "mnuToolsGenerateCutters"));
			Ed.Set(c, "txtCutterField", "090$b");
			Ed.Click(c, "rdMainEntry");
			Ed.Click(c, "cmdProcess");
			Assert.Equal(new[] { "=090  \\\\$b.Z56", "=090  \\\\$b.A33", "=090  \\\\$b.M55" }, Ed.Lines(ed).Where(l => l.StartsWith("=090")));
		}

		[Fact]
		public void RdaHelper_AddsTheContentTypesToTheEditorsRecords()
		{
			var ed = Ed.Open();
			var r = Ed.NewWindow<frmRDAHelperController>(() => Ed.Press(ed, "mnuToolsRDAHelper"));
			Ed.Check(r, "ck336");
			Ed.Check(r, "ck337338");
			Ed.Click(r, "cmdProcess");
			var lines = Ed.Lines(ed);
			Assert.Equal(3, lines.Count(l => l.StartsWith("=336")));
			Assert.Equal(3, lines.Count(l => l.StartsWith("=338")));
			Assert.Equal(new[] { "ed003", "ed001", "ed002" }, Ed.Ids(Ed.Text(ed)));
		}

		[Fact]
		public void MarcFromUrl_AppendsARecordForThePage()
		{
			var ed = Ed.Open();
			var web = new System.Net.HttpListener();
			string url = "http://127.0.0.1:" + new Random().Next(20000, 40000) + "/owls/";
			web.Prefixes.Add(url);
			web.Start();
			web.BeginGetContext(r =>
			{
				var c = web.EndGetContext(r);
				byte[] page = System.Text.Encoding.UTF8.GetBytes("<html><head><title>Owls at night</title><meta name=\"description\" content=\"A page on owls.\" /></head><body>Owls</body></html>");
				c.Response.OutputStream.Write(page, 0, page.Length);
				c.Response.Close();
			}, null);
			try
			{
				Ed.Answer(url);
				Ed.Press(ed, "mnuToolsGenerateMARCfromURL");
			}
			finally { web.Stop(); }
			var lines = Ed.Lines(ed);
			Assert.Contains("=245  00$aOwls at night$h[electronic resource]", lines);
			Assert.Contains("=856  40$qtext/html$u" + url, lines);
			Assert.Equal(new[] { "ed003", "ed001", "ed002" }, Ed.Ids(Ed.Text(ed)));
		}

		[Fact]
		public void BuildNewField_MakesAFieldFromOtherFields()
		{
			var ed = Ed.Open();
			var b = Ed.NewWindow<frmBuildNewFieldController>(() => Ed.Press(ed, "mnuToolsBuildNewField"));
			Ed.Set(b, "txtPattern", "=909  \\\\$a{001} {100$a}");
			Ed.Check(b, "ckAlwaysAdd");
			Ed.Click(b, "cmdProces");
			Assert.Contains("3 fields added", Ed.LastAlert);
			Assert.Contains("=909  \\\\$aed001 Adams, Bob.", Ed.Lines(ed));
		}
	}
}
