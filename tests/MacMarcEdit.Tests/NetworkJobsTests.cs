using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AppKit;
using Foundation;
using Mac_MarcEdit;
using Xunit;

namespace MacMarcEdit.Tests
{
	/// <summary>
	/// The jobs that call servers, each through its window as the app opens it, against the stand-ins
	/// (stubs/MarcServices on data/services, stubs/LocalWeb for the label services) that the settings
	/// point at.
	/// </summary>
	public class NetworkJobsTests
	{
		static readonly MarcServices.Server Services = new MarcServices.Server(0, Ed.Data("services"));
		static readonly LocalWeb.Server Labels = new LocalWeb.Server(0, Ed.Data("services"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "labels.txt"));
		static readonly helpers H = new helpers();

		/// <summary>The settings point the services at the stand-ins (again for each test: other tests reset the settings).</summary>
		public NetworkJobsTests()
		{
			Tools.Main();
			try { XDocument.Load(H.IntegrationConfigPath()); }
			catch { File.Copy(H.ShadowPath() + "integrations.xml", H.IntegrationConfigPath(), true); }
			foreach (var kv in new[] { ("notification_url", Services.Address + "/software/mac3.txt"), ("rules_url", Services.Address + "/software/marcedit7/rules/"), ("linked_data_rules_url", Services.Address + "/software/linked_data_profile.xml"), ("oclc_host", Services.Address), ("lc_z3950_host", "127.0.0.1"), ("lc_z3950_port", Services.Z3950Port.ToString()) })
				cxmlini.SaveSettings(H.IntegrationConfigPath(), "services", kv.Item1, kv.Item2);
			cxmlini.SaveSettings(H.XMLPath(), "settings", "linked_data_host", Labels.Address);
			cxmlini.SaveSettings(H.IntegrationConfigPath(), "oclcapi", "searchkey", "wskey1");
			cxmlini.SaveSettings(H.IntegrationConfigPath(), "oclcapi", "instcode", "TST");
			H.SetLinkedDataHost(); // as the start does with the settings
		}

		/// <summary>Adds a server to the Z39.50/SRU list and makes it the current one.</summary>
		static void Database(string id, string type, string host, string structure = "1.1", string port = "210", string syntax = "marcxml")
		{
			if (!File.Exists(H.MEBatchPath())) File.Copy(H.ShadowPath() + "mebatch_db.xml", H.MEBatchPath());
			var doc = XDocument.Load(H.MEBatchPath());
			doc.Root.Elements("service").Where(s => (string)s.Attribute("id") == id).Remove();
			doc.Root.Add(new XElement("service", new XAttribute("id", id), new XElement("name", "Local " + type), new XElement("host", host), new XElement("port", port),
				new XElement("database", "LCDB"), new XElement("syntax", syntax), new XElement("type", type), new XElement("structure", structure), new XElement("search_syntax", "dublin core")));
			var config = doc.Root.Element("config");
			config.SetElementValue("current_id", id);
			doc.Save(H.MEBatchPath());
		}

		[Fact]
		public void Z3950Window_SearchesAnSruServer_AndSavesTheRecordsAsMarc()
		{
			Database("71", "sru", Services.Address + "/sru");
			var z = Tools.Open<frmZ3950Controller>("mnuToolsZ3950Client");
			NibLoader.Outlet<NSComboBox>(z, "list_query_type").StringValue = "Author";
			Ed.Set(z, "txtQuery", "smith");
			Ed.Set(z, "txtRecordLimit", "10");
			Ed.Click(z, "cmdSearch");
			Assert.Equal(2, (int)NibLoader.Outlet<NSTableView>(z, "tableResults").RowCount);

			string mrc = Ed.Temp(".mrc"), mrk = Ed.Temp(".mrk");
			NSSavePanel.NextAnswer = new[] { mrc };
			Ed.Click(z, "cmdDownloadRecords");
			typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-s", mrc, "-d", mrk, "-break" } });
			Assert.Equal(new[] { "1001", "1003" }, Ed.Ids(File.ReadAllText(mrk)));
		}

		[Fact]
		public void Z3950Window_SearchesAZ3950Server_AndSavesTheRecords()
		{
			Database("72", "z39.50", "127.0.0.1", "", Services.Z3950Port.ToString(), "usmarc");
			var z = Tools.Open<frmZ3950Controller>("mnuToolsZ3950Client");
			NibLoader.Outlet<NSComboBox>(z, "list_query_type").StringValue = "Author";
			Ed.Set(z, "txtQuery", "smith");
			Ed.Set(z, "txtRecordLimit", "10");
			Ed.Click(z, "cmdSearch");
			Assert.Equal(2, (int)NibLoader.Outlet<NSTableView>(z, "tableResults").RowCount);

			string mrc = Ed.Temp(".mrc"), mrk = Ed.Temp(".mrk");
			NSSavePanel.NextAnswer = new[] { mrc };
			Ed.Click(z, "cmdDownloadRecords");
			typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-s", mrc, "-d", mrk, "-break" } });
			Assert.Equal(new[] { "1001", "1003" }, Ed.Ids(File.ReadAllText(mrk)));
		}

		[Fact]
		public void GenerateLCSubjects_TakesTheHeadingsOfTheCallNumbersRecords()
		{
			var lc = Tools.Open<frmGenerateLCSHController>("mnuToolsGenerateLC");
			string output = Ed.Temp(".mrk");
			Ed.Set(lc, "txtSource", Mrk("=LDR  00000nam a2200000 a 4500|=001  x3|=050  00$aSF442$b.B7|=245  00$aKittens.||"));
			Ed.Set(lc, "txtSave", output);
			Ed.Click(lc, "cmdProcess");
			string text = File.ReadAllText(output);
			Assert.Contains("=650  \\0$aCats$xHealth.", text);
			Assert.DoesNotContain("fast", text);
		}

		[Fact]
		public void OaiHarvester_HarvestsEveryPageOfDublinCore_IntoTheEditor()
		{
			var oai = Tools.Open<frmOAIHarvesterController>("mnuToolsHarvestOAI");
			NibLoader.Outlet<NSComboBox>(oai, "cmdServer").StringValue = Services.Address + "/oai";
			NibLoader.Outlet<NSComboBox>(oai, "cmbMetadataPrefix").StringValue = "Dublin Core";
			Ed.Set(oai, "txtCrossWalkPath", H.InstallPath() + "xslt/OAIDCtoMARCXML.xsl");
			Ed.Set(oai, "txtStart", "2024-01-01");
			Ed.Click(oai, "cmdProcess");
			string text = Ed.Text(oai.pCaller);
			Assert.Contains("=245  00$aThe care of cats /", text);
			Assert.Contains("=100  1\\$aMelville, Herman,", text);
			Assert.Contains("=650  \\4$aDogs.", text);
		}

		[Fact]
		public void BuildLinks_AddsTheLabelServicesUris()
		{
			var links = Tools.Open<frmBuildLinksController>("mnuToolsBuildLinks");
			string mrk = Ed.Temp(".mrk");
			Ed.Set(links, "txtSource", Ed.Data("records.mrk"));
			Ed.Set(links, "txtSave", mrk);
			Ed.Click(links, "cmdProcess");
			string text = File.ReadAllText(mrk);
			Assert.Contains("=650  \\0$aCats.$0" + Labels.Address + "/authorities/subjects/sh85021262", text);
			Assert.Contains("=650  \\0$aDogs.$0" + Labels.Address + "/authorities/subjects/sh85038796", text);
		}

		[Fact]
		public void ValidateHeadings_ReportsTheHeadingsTheLabelServiceDoesNotKnow()
		{
			var v = Tools.Open<frmValidateHeadingsController>("mnuToolsValidateHeadings");
			Ed.Set(v, "txtSource", Mrk("=LDR  00000nam a2200000 a 4500|=001  h1|=245  00$aBeasts.|=650  \\0$aCats.|=650  \\0$aUnicorns.||"));
			Ed.Check(v, "ckAuthorize6xx");
			var results = Ed.NewWindow<frmResultsController>(() => Ed.Click(v, "cmdProcess"));
			string report = NibLoader.Outlet<NSTextView>(results, "txtResultsView").Value;
			Assert.Contains("Unicorns", report);
			Assert.DoesNotContain("Cats", report);
		}

		[Fact]
		public void VerifyUrls_ReportsEachLinkWithItsAnswer()
		{
			var v = Tools.Open<frmURLValidateController>("mnuToolsVerifyURLs");
			string mrk = Ed.Temp(".mrk"), report = Ed.Temp(".xml");
			File.WriteAllText(mrk, "=LDR  00000nam a2200000 a 4500\n=001  u1\n=245  00$aLinks.\n=856  40$u" + Labels.Address + "/records.xml\n=856  40$u" + Labels.Address + "/gone.html\n");
			Ed.Set(v, "txtSource", mrk);
			Ed.Set(v, "txtOutput", report);
			Ed.Set(v, "txtXSLT", H.InstallPath() + "xslt/url_verify.xsl");
			Ed.Set(v, "txtTimeout", "10");
			NibLoader.Outlet<NSTextView>(v, "txtFields").Value = "856";
			// the XML report: the HTML one is opened in a browser, which this machine lacks
			Tools.Pick(v, "cmbReportType", "Standard Report", "XML Report");
			NibLoader.Outlet<NSComboBox>(v, "cmbReportType").SelectItem(1);
			Ed.Click(v, "cmdProcess");
			string xml = File.ReadAllText(report);
			Assert.Contains("records.xml", xml);
			Assert.Contains("404", xml);
		}

		static string Mrk(string text)
		{
			string f = Ed.Temp(".mrk");
			File.WriteAllText(f, text.Replace("|", "\n"));
			return f;
		}

		[Fact]
		public void OclcDownloader_SavesTheNumberedRecords()
		{
			var d = Tools.Open<frmOCLCDownloaderController>("mnuOCLCDownloader");
			string mrk = Ed.Temp(".mrk");
			Ed.Set(d, "txtNumbers", "555001\n1002\n777");
			Ed.Set(d, "txtSave", mrk);
			Ed.Click(d, "cmdDownload");
			Assert.Equal(new[] { "1001", "1002" }, Ed.Ids(File.ReadAllText(mrk)));
			Assert.StartsWith("2 of 3 records", NSAlert.Shown.Last().Split('\n')[1]);
		}

		[Fact]
		public void OclcHoldings_AreSetAndRemoved()
		{
			var w = Tools.Open<frmOCLCUpdateHoldingsController>("mnuOCLCRecordsHoldings");
			Ed.Set(w, "txtSource", Mrk("=LDR  00000nam a2200000 a 4500|=001  x1|=035  \\\\$a(OCoLC)555001|=245  00$aCats.|"));
			Ed.Click(w, "cmdProcess");
			Assert.Contains("1 of 1 holdings were set.", NSAlert.Shown.Last());
			Ed.Click(w, "rdDeleteHoldings");
			Ed.Click(w, "cmdProcess");
			Assert.Contains("1 of 1 holdings were removed.", NSAlert.Shown.Last());
		}

		[Fact]
		public void OclcUpload_FromTheEditor_ThenSearchBringsTheRecordBack()
		{
			var ed = Ed.Open("records.mrk");
			var up = Ed.NewWindow<frmOCLCUploadBib2WorldCatController>(() => Ed.Press(ed, "mnuOCLCMasterWorldCatData"));
			Ed.Click(up, "cmdUpload");
			Assert.Contains("2 of 2 records were uploaded.", NSAlert.Shown.Last());

			ed.EditForm.Value = "";
			var search = Ed.NewWindow<frmSearchOCLCController>(() => Ed.Press(ed, "mnuOCLCSearch"));
			Ed.Set(search, "txtSearch", "whole story");
			NibLoader.Outlet<NSComboBox>(search, "cmbIndex").StringValue = "title";
			Ed.Click(search, "cmdSearch");
			var table = NibLoader.Outlet<NSTableView>(search, "tableResults");
			Assert.Equal(1, (int)table.RowCount);
			table.SelectRow(0, false);
			Ed.Click(search, "cmdDownload");
			Assert.Contains("=245  10$aCats :$bthe whole story /$cJohn Smith.", Ed.Text(ed));
		}

		[Fact]
		public void GenerateCallNumbers_AddsTheClassifyNumberAndFastHeadings()
		{
			var c = Tools.Open<frmOCLCClassifyController>("mnuToolGenerateCallNumbers");
			string output = Ed.Temp(".mrk");
			Ed.Set(c, "txtCallNumberField", "050");
			Ed.Set(c, "txtCallNumberIndicators", "\\4");
			Ed.Set(c, "txtCallNumberSubfield", "a");
			Ed.Check(c, "ckAlwaysFast");
			NSSavePanel.NextAnswer = new[] { Mrk("=LDR  00000nam a2200000 a 4500|=001  x2|=008  240105s2020    nyu           000 0 eng d|=020  \\\\$a9780306406157|=245  04$aThe care of cats.|=700  1\\$aJones, Ann.|") };
			NSSavePanel.NextAnswer = new[] { output };
			Ed.Click(c, "cmdClassify");
			string text = File.ReadAllText(output);
			Assert.Contains("=050  \\4$aSF442", text);
			Assert.Contains("=650  \\7$aCats.$0(OCoLC)fst00849362$2fast\n=700", text.Replace("\r", ""));
		}

		[Theory]
		[InlineData("json", "\"value\": \"http://127.0.0.1/authorities/subjects/sh85079324\"")]
		[InlineData("xml", "<uri>http://127.0.0.1/authorities/subjects/sh85079324</uri>")]
		public void SparqlWindow_AsksTheEndpoint(string format, string answer)
		{
			var next = Tools.Open<frmMARCNextController>("MARCNextButton");
			var q = Ed.NewWindow<frmSPARQLController>(() => Ed.Click(next, "cmdSparql"));
			Ed.Set(q, "txtEndpoint", Services.Address + "/sparql");
			NibLoader.Outlet<NSTextView>(q, "txtQuery").Value = "PREFIX rdfs: <http://www.w3.org/2000/01/rdf-schema#> PREFIX skos: <http://www.w3.org/2004/02/skos/core#>\n" +
				"SELECT ?b WHERE { ?s rdfs:label \"Cats\" . ?s skos:broader ?b }";
			NibLoader.Outlet<NSComboBox>(q, "cmbOutput").StringValue = format;
			Ed.Click(q, "cmdSearch");
			Assert.Contains(answer, NibLoader.Outlet<NSTextView>(q, "txtResults").Value);
		}

		/// <summary>The library system of the integration settings, its password as Preferences saves it.</summary>
		static void Ils(string name, string password = "")
		{
			string key = (string)typeof(clsGlobal).GetField("Encryption_Key", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			foreach (var kv in new[] { ("ils_name", name), ("ils_hostname", Services.Address), ("ils_username", "cataloger"), ("ils_password", H.Encrypt(password, key)) })
				cxmlini.SaveSettings(H.IntegrationConfigPath(), "integrations", kv.Item1, kv.Item2);
		}

		[Fact]
		public void LocalIls_UpdatesTheRecords_AndItsSearchLoadsThemIntoTheEditor()
		{
			Ils("local");
			var ed = Ed.Open("services/ils.mrk");
			Ed.Press(ed, "mnuILSUpdate");
			Assert.Contains("Records have been updated.", NSAlert.Shown.Last());

			var search = Ed.NewWindow<frmSearchILSGenericController>(() => Ed.Press(ed, "mnuILSSearch"));
			Ed.Set(search, "txtSearch", "owls night");
			NibLoader.Outlet<NSComboBox>(search, "txtIndex").StringValue = "title";
			Ed.Click(search, "cmdSearch");
			Ed.Click(search, "cmdSelectAll");
			Ed.Click(search, "cmdDownloadSelected");
			Assert.Contains("=901  \\\\$aL1", Ed.Text(ed));
			Assert.DoesNotContain("Moby", Ed.Text(ed));
		}

		[Fact]
		public void AlmaIls_CreatesTheNewRecord_AndUpdatesTheOneWithAnId()
		{
			Ils("alma", "alma-key");
			var ed = Ed.Open("services/ils.mrk");
			Ed.Press(ed, "mnuILSUpdate");
			Assert.Contains("Records Processed: 2", NSAlert.Shown.Last());
			Assert.Contains("(new edition)", Services.Record("1002"));
			string created = Regex.Match(H.GetClipboardText(), "<mms_id>(\\d+)</mms_id>").Groups[1].Value;
			Assert.Contains("Owls at night", Services.Record(created));
		}

		[Fact]
		public void AlmaIls_WithAWrongPassword_IsNotAuthorized()
		{
			Ils("alma");
			var ed = Ed.Open("services/ils.mrk");
			Ed.Press(ed, "mnuILSUpdate");
			Assert.StartsWith("Unable to authorize", NSAlert.Shown.Last());
		}

		/// <summary>How many records the stand-in holds that answer the query.</summary>
		static int Hits(string cql) => int.Parse(Regex.Match(new System.Net.WebClient().DownloadString(Services.Address + "/sru?query=" + Uri.EscapeDataString(cql)), "<numberOfRecords>(\\d+)").Groups[1].Value);

		[Fact]
		public void KohaIls_WithTheDefault999d_CreatesAndUpdatesRecords()
		{
			Ils("koha", "secret");
			int before = Hits("title=owls");
			cxmlini.SaveSettings(H.XMLPath(), "settings", "ils_control_field", "");
			var ed = Ed.Open("services/ils.mrk");
			Ed.Press(ed, "mnuILSUpdate");
			Assert.Contains("Records Processed: 2", NSAlert.Shown.Last());
			Assert.Contains("=999  \\\\$d1002", Services.Record("1002"));
			Assert.Equal(before + 1, Hits("title=owls"));
		}

		static T WaitFor<T>(Func<T> f) where T : class
		{
			for (int i = 0; i < 100 && f() == null; i++) System.Threading.Thread.Sleep(200);
			return f();
		}

		[Fact]
		public void Start_ShowsTheNewerBuildsNotice_AndTakesTheOnlineRulesFiles()
		{
			string dir = Ed.Data("services/software/marcedit7/rules/"), version = "rules_" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(dir);
			File.WriteAllText(dir + "rules_version.txt", version + "\n");
			using (var zip = ZipFile.Open(dir + version + ".zip", ZipArchiveMode.Create))
			using (var w = new StreamWriter(zip.CreateEntry("delimited_filing_chars.txt").Open()))
				w.Write("the\n" + version);
			var before = NSApplication.SharedApplication.Windows;
			typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });

			var notice = WaitFor(() => NSApplication.SharedApplication.Windows.Except(before).Select(x => x.WindowController).OfType<frmUpdateNotificationController>().FirstOrDefault());
			Assert.NotNull(notice);
			Assert.StartsWith("Build #9.9.1", NibLoader.Outlet<NSTextView>(notice, "txtTextEditor").Value);
			string rules = H.ConfigPath() + "delimited_filing_chars.txt";
			Assert.NotNull(WaitFor(() => File.Exists(rules) && File.ReadAllText(rules).Contains(version) ? rules : null));
		}

		[Fact]
		public void AppMenu_PingsTheLinkedDataServices_AtTheLinkedDataHost()
		{
			Tools.Main();
			var app = NSApplication.SharedApplication.Delegate;
			Ed.Press(app, "mnuSharedLinkedDataService");
			Assert.Contains("LC Subject Headings: available", NSAlert.Shown.Last());
			try
			{
				cxmlini.SaveSettings(H.XMLPath(), "settings", "linked_data_host", "http://127.0.0.1:9");
				Ed.Press(app, "mnuSharedLinkedDataService");
				Assert.Contains("LC Subject Headings: unavailable", NSAlert.Shown.Last());
			}
			finally { cxmlini.SaveSettings(H.XMLPath(), "settings", "linked_data_host", Labels.Address); }
		}

		[Fact]
		public void AppMenu_UpdatesTheLinkedDataRulesFile()
		{
			Tools.Main();
			string profile = H.ConfigPath() + "linked_data_profile.xml", served = Ed.Data("services/software/linked_data_profile.xml");
			// a file of another length than the user's (the menu takes only such a file)
			string text = File.ReadAllText(H.InstallPath() + "shadow/configs/linked_data_profile.xml") + "<!-- " + Guid.NewGuid() + " -->";
			File.WriteAllText(served, new FileInfo(profile).Length == text.Length ? text + "\n" : text);
			Ed.Press(NSApplication.SharedApplication.Delegate, "mnuSharedUpdateLinkedDataRulesFile");
			Assert.Equal("Linked Data Rules file has been updated.", NSAlert.Shown.Last());
			Assert.Equal(File.ReadAllText(served), File.ReadAllText(profile));
		}
	}
}
