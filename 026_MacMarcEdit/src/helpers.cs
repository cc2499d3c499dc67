using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	/// <summary>
	/// The application's shared helper: folders and settings files, file type detection, the engine
	/// factories, dialogs, the clipboard, settings encryption, web calls, backups and plug-ins.
	/// </summary>
	public class helpers
	{
		public enum xml_type { marc = 0, xmlmarc = 1, other = 2 }
		public enum XMLTYPES { none, mods3, dc, marc21xml, unknown }
		public enum YAZ_STATUS { installed, missing, not_universal }
		/// <summary>The ReadMarc modes the console passes.</summary>
		public static class ReadInFormats { public const int MARC8 = 5; }

		/// <summary>One XSLT function of MARC Tools (a line of function_list.dat).</summary>
		public struct xml_funct
		{
			public string sname;
			public string spath;
			public xml_type start;
			public xml_type end;
			public string toMarc8;
			public string getRemote;
			public int lEngine;
		}

		/// <summary>A loaded plug-in.</summary>
		public struct plugin_funct
		{
			public string name;
			public string obj_name;
			public string path;
			public string version;
			public Assembly assembly;
		}

		/// <summary>Loaded plug-ins by assembly name.</summary>
		public static Hashtable domains = new Hashtable();
		/// <summary>Temporary files made this session.</summary>
		public static string[] TmpColl = new string[0];

		static string Sep => Path.DirectorySeparatorChar.ToString();

		#region paths
		public string InstallPath()
		{
			string s = AppDomain.CurrentDomain.BaseDirectory;
			return s.EndsWith(Sep) ? s : s + Sep;
		}
		public string UserDataPath()
		{
			string s = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			if (string.IsNullOrEmpty(s)) s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".config");
			return Path.Combine(s, "marcedit_mac") + Sep;
		}
		public string ConfigPath() { return UserDataPath() + "configs" + Sep; }
		public string XMLPath() { return ConfigPath() + "config.xml"; }
		public string IntegrationConfigPath() { return ConfigPath() + "integrations.xml"; }
		public string MEBatchPath() { return ConfigPath() + "mebatch_db.xml"; }
		public string XSLTPath() { return UserDataPath() + "xslt" + Sep; }
		public string ShadowPath() { return InstallPath() + "shadow" + Sep; }
		public string LogDataPath() { return UserDataPath() + "logs" + Sep; }
		public string BackUpDataPath() { return UserDataPath() + "backups" + Sep; }
		public string AutoSavePath() { return UserDataPath() + "autosave" + Sep; }
		public string TaskListPath() { return TaskDataPath(true) + "tasklists" + Sep; }

		/// <summary>The task folder: the configured network folder when it exists, else the local one.</summary>
		public string TaskDataPath(bool bforce_local = false)
		{
			string local = UserDataPath() + "macros" + Sep;
			if (bforce_local) return local;
			string sPath = "";
			cxmlini.GetSettings(XMLPath(), "network", "task_folder", local, ref sPath);
			if (!sPath.EndsWith(Sep)) sPath += Sep;
			return Directory.Exists(sPath) ? sPath : local;
		}

		public string GetTempPath()
		{
			string sTemp = "";
			cxmlini.GetSettings(XMLPath(), "settings", "TempPath", Path.GetTempPath(), ref sTemp);
			if (!Directory.Exists(sTemp)) sTemp = Path.GetTempPath();
			return sTemp.EndsWith(Sep) ? sTemp : sTemp + Sep;
		}

		public string GenerateTempFile()
		{
			string s = GetTempPath() + "me_" + Guid.NewGuid().ToString("N") + ".tmp";
			TmpColl = TmpColl.Concat(new[] { s }).ToArray();
			return s;
		}

		/// <summary>The path itself when free, else the first "name (n).ext" that is.</summary>
		/// <summary>A new log file (date and time in its name) in the folder.</summary>
		public string GenerateLogFile(string folder)
		{
			if (string.IsNullOrEmpty(folder)) folder = LogDataPath();
			Directory.CreateDirectory(folder);
			return NextAvailableFilename(Path.Combine(folder, "marcedit_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log"));
		}

		/// <summary>Deletes the file; with bQuiet a file that can't be deleted is left alone.</summary>
		public bool DeleteFile(string path, bool bQuiet = true)
		{
			try { if (File.Exists(path)) File.Delete(path); return true; }
			catch { if (!bQuiet) throw; return false; }
		}

		public string NextAvailableFilename(string path)
		{
			if (!File.Exists(path) && !Directory.Exists(path)) return path;
			string dir = Path.GetDirectoryName(path), name = Path.GetFileNameWithoutExtension(path), ext = Path.GetExtension(path);
			for (int i = 1; ; i++)
			{
				string p = Path.Combine(dir, name + " (" + i + ")" + ext);
				if (!File.Exists(p) && !Directory.Exists(p)) return p;
			}
		}
		#endregion

		#region settings
		/// <summary>
		/// Copies the shipped settings (the shadow folder) into the user's folders: on a first run all
		/// of them; on an upgrade (bupgrade) the configuration files are refreshed too, after a backup.
		/// </summary>
		public void ExtractProgramSettings(bool bupgrade)
		{
			Directory.CreateDirectory(UserDataPath());
			if (bupgrade && Directory.Exists(ConfigPath())) CreateAutoBackup();
			foreach (var d in new[] { ConfigPath(), XSLTPath(), LogDataPath(), BackUpDataPath(), AutoSavePath(), TaskDataPath(true), UserDataPath() + "plugins" + Sep })
				Directory.CreateDirectory(d);
			// The shadow folder's own files are configuration files; its folders are copied as they are.
			if (Directory.Exists(ShadowPath()))
			{
				foreach (string f in Directory.GetFiles(ShadowPath()))
					if (bupgrade || !File.Exists(ConfigPath() + Path.GetFileName(f))) File.Copy(f, ConfigPath() + Path.GetFileName(f), true);
				foreach (string d in Directory.GetDirectories(ShadowPath()))
					CopyFolder(d, UserDataPath() + Path.GetFileName(d), bupgrade);
			}
			string xslt = InstallPath() + "xslt" + Sep;
			if (Directory.Exists(xslt)) CopyFolder(xslt, XSLTPath(), bupgrade);
		}

		/// <summary>Writes the given settings into config.xml, making the file when it is missing.</summary>
		public void SetDefaultConfigs(IDictionary settings)
		{
			if (!File.Exists(XMLPath()))
			{
				Directory.CreateDirectory(ConfigPath());
				File.WriteAllText(XMLPath(), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<appsettings><settings /></appsettings>");
			}
			foreach (DictionaryEntry kv in settings)
			{
				string[] parts = kv.Key.ToString().Split('|');
				string value = Convert.ToString(kv.Value);
				if (parts.Length == 2) cxmlini.SaveSettings(XMLPath(), parts[0], parts[1], value);
				else cxmlini.SaveSettings(XMLPath(), "settings", parts[0], value);
			}
		}

		public void CopyFolder(string source, string dest, bool overwrite)
		{
			if (!dest.EndsWith(Sep)) dest += Sep;
			Directory.CreateDirectory(dest);
			foreach (string f in Directory.GetFiles(source))
			{
				string target = dest + Path.GetFileName(f);
				if (overwrite || !File.Exists(target)) File.Copy(f, target, true);
			}
			foreach (string d in Directory.GetDirectories(source))
				CopyFolder(d, dest + Path.GetFileName(d), overwrite);
		}

		/// <summary>Writes the named embedded resources of the assembly into the folder.</summary>
		public void ExtractEmbeddedResource(string outputDir, string resourceLocation, string[] files)
		{
			foreach (string file in files)
			{
				using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceLocation + "." + file))
				{
					if (s == null) continue;
					Directory.CreateDirectory(outputDir);
					using (var fs = new FileStream(Path.Combine(outputDir, file), FileMode.Create)) s.CopyTo(fs);
				}
			}
		}

		/// <summary>Zips the configuration and task folders into the backup folder.</summary>
		public void CreateAutoBackup()
		{
			Directory.CreateDirectory(BackUpDataPath());
			string zip = BackUpDataPath() + "backup_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
			var fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
			string tmp = GetTempPath() + "me_backup_" + Guid.NewGuid().ToString("N") + Sep;
			if (Directory.Exists(ConfigPath())) CopyFolder(ConfigPath(), tmp + "configs", true);
			if (Directory.Exists(TaskDataPath(true))) CopyFolder(TaskDataPath(true), tmp + "macros", true);
			Directory.CreateDirectory(tmp);
			fz.CreateZip(zip, tmp, true, null);
			try { Directory.Delete(tmp, true); } catch { }
		}

		/// <summary>The newest backup's name and whether it was made within the last week.</summary>
		public Tuple<string, bool> GetLastBackup()
		{
			if (!Directory.Exists(BackUpDataPath())) return Tuple.Create("No backup", false);
			var last = new DirectoryInfo(BackUpDataPath()).GetFiles("*.zip").OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
			if (last == null) return Tuple.Create("No backup", false);
			return Tuple.Create(last.Name + " (" + last.LastWriteTime.ToString("g") + ")", (DateTime.Now - last.LastWriteTime).TotalDays < 7);
		}
		#endregion

		#region detection
		public bool IsNumeric(string s, string allowed = "")
		{
			if (string.IsNullOrEmpty(s)) return false;
			foreach (char c in s)
				if (!char.IsNumber(c) && (allowed == null || allowed.IndexOf(c) == -1)) return false;
			return true;
		}

		public bool IsNetworkDrive(string sPath)
		{
			try { return new DriveInfo(Path.GetPathRoot(sPath)).DriveType == DriveType.Network; }
			catch { return false; }
		}

		string Head(string path, int n)
		{
			char[] b = new char[n];
			using (var sr = new StreamReader(path, Encoding.GetEncoding(1252)))
			{
				int r = sr.Read(b, 0, n);
				return new string(b, 0, r);
			}
		}

		/// <summary>A MARC file starts with a leader whose first five characters (its length) are digits.</summary>
		public bool IsMARC(string sSource)
		{
			try { return IsMARCString(Head(sSource, 24)); }
			catch { return false; }
		}
		public bool IsMARCString(string s)
		{
			return s != null && s.Length >= 5 && IsNumeric(s.Substring(0, 5));
		}
		public bool IsMARCXML(string s)
		{
			if (string.IsNullOrEmpty(s)) return false;
			if (File.Exists(s)) { try { s = Head(s, 4096); } catch { return false; } }
			return s.IndexOf("http://www.loc.gov/MARC21/slim", StringComparison.OrdinalIgnoreCase) > -1 || s.IndexOf("<marc:record", StringComparison.OrdinalIgnoreCase) > -1;
		}
		public bool IsMODSRecord(string s)
		{
			return !string.IsNullOrEmpty(s) && s.IndexOf("http://www.loc.gov/mods/", StringComparison.OrdinalIgnoreCase) > -1;
		}
		/// <summary>Mnemonic (.mrk) text starts its records with "=LDR" (or "=000").</summary>
		public bool IsMnemonicStream(string s)
		{
			if (string.IsNullOrEmpty(s)) return false;
			string t = s.TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
			return t.StartsWith("=LDR", StringComparison.OrdinalIgnoreCase) || t.StartsWith("=000");
		}
		public bool IsMnemonicFile(string sfilename)
		{
			try { return IsMnemonicStream(Head(sfilename, 1024)); }
			catch { return false; }
		}

		/// <summary>Drops a UTF-8 byte order mark from the start of the file.</summary>
		public void FilterBom(string sfilename)
		{
			byte[] b = File.ReadAllBytes(sfilename);
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
				File.WriteAllBytes(sfilename, b.Skip(3).ToArray());
		}
		#endregion

		#region engines
		/// <summary>A MARC engine set up from the user's settings.</summary>
		public mengine60.mengine60 CreateMARCEngine()
		{
			var m = new mengine60.mengine60();
			m.UTFNormalization = clsGlobal.UTF8Normalization;
			m.IsMARC21 = clsGlobal.IsMARC21;
			m.local_TempPath = GetTempPath();
			string val = "";
			cxmlini.GetSettings(XMLPath(), "settings", "xslt_engine", "msxml", ref val);
			m.Set_XSLT_Engine = val.ToLower() == "saxon" ? mengine60.mengine60.XSLT_ENGINE.SAXON3 : mengine60.mengine60.XSLT_ENGINE.MSXML6;
			return m;
		}

		/// <summary>A record-editing object; the caller argument is what the editing run reports to.</summary>
		public meedit60.meedit60 CreateMEditObject(object caller = null)
		{
			var m = new meedit60.meedit60();
			return m;
		}
		#endregion

		#region dialogs
		static NSWindow WindowOf(object sender)
		{
			if (sender is NSWindow w) return w;
			if (sender is NSWindowController c) return c.Window;
			return null;
		}

		/// <summary>Shows a message; with yes/no it asks and returns true for Yes.</summary>
		public bool MessageBox(object sender, string message, string title = "", bool bYesNo = false, bool bModal = false)
		{
			var alert = new NSAlert();
			alert.AlertStyle = bYesNo ? NSAlertStyle.Warning : NSAlertStyle.Informational;
			alert.MessageText = string.IsNullOrEmpty(title) ? message : title;
			alert.InformativeText = string.IsNullOrEmpty(title) ? "" : message;
			if (bYesNo) { alert.AddButton("Yes"); alert.AddButton("No"); }
			else alert.AddButton("OK");
			nint r = WindowOf(sender) != null ? alert.RunSheetModal(WindowOf(sender)) : alert.RunModal();
			return r == 1000;
		}

		/// <summary>Asks for a line of text in the input box window; empty when cancelled.</summary>
		public string InputBox(object sender, string title, string message, string defaultValue = "")
		{
			var ib = new frmInputboxController();
			ib.WindowTitle = title;
			ib.WindowMessage = message;
			ib.DefaultValue = defaultValue;
			ib.UserInput = "";
			NSApplication.SharedApplication.RunModalForWindow(ib.Window);
			return ib.UserInput ?? "";
		}

		static string[] Types(string[] filter)
		{
			if (filter == null) return null;
			var t = filter.Select(f => f.Replace("*", "").TrimStart('.')).Where(f => f.Length > 0).ToArray();
			return t.Length == 0 ? null : t;
		}

		/// <summary>Asks for a file to open; empty when cancelled.</summary>
		public string OpenDialog(object sender, string title, string startPath, string[] filter, bool allowAll = true)
		{
			var p = NSOpenPanel.OpenPanel;
			p.Title = title; p.DirectoryUrl = startPath; p.CanChooseFiles = true;
			p.AllowedFileTypes = allowAll ? null : Types(filter);
			return p.RunModal() == 1 ? p.Filename : "";
		}

		/// <summary>Asks for files to open; their paths joined by tabs, empty when cancelled.</summary>
		public string OpenDialogMultipleFiles(object sender, string title, string startPath, string[] filter, bool allowAll)
		{
			var p = NSOpenPanel.OpenPanel;
			p.Title = title; p.DirectoryUrl = startPath; p.AllowsMultipleSelection = true;
			p.AllowedFileTypes = allowAll ? null : Types(filter);
			return p.RunModal() == 1 ? string.Join("\t", p.Filenames) : "";
		}

		/// <summary>Asks for a folder; empty when cancelled.</summary>
		public string OpenFolderDialog(object sender, string title, string startPath)
		{
			var p = NSOpenPanel.OpenPanel;
			p.Title = title; p.DirectoryUrl = startPath; p.CanChooseFiles = false; p.CanChooseDirectories = true;
			if (p.RunModal() != 1) return "";
			string f = p.Filename;
			return f.EndsWith(Sep) ? f : f + Sep;
		}
		public string SelectFolder(object sender, string title, string startPath) { return OpenFolderDialog(sender, title, startPath); }

		/// <summary>Asks for a file to save to; empty when cancelled.</summary>
		public string SaveDialog(object sender, string title, string startPath, string[] filter)
		{
			var p = NSSavePanel.SavePanel;
			p.Title = title; p.DirectoryUrl = startPath; p.AllowedFileTypes = Types(filter); p.CanCreateDirectories = true;
			return p.RunModal() == 1 ? p.Filename : "";
		}

		/// <summary>Labels are laid out by the window; nothing to size without one.</summary>
		public void SizeLabels(NSWindow window, object font = null) { }

		/// <summary>Lets the interface catch up; there is no event queue to run here.</summary>
		public void DoEvents() { NSRunLoop.Current.WakeUp(); }

		public void SetClipboardText(string s)
		{
			NSPasteboard.GeneralPasteboard.ClearContents();
			NSPasteboard.GeneralPasteboard.SetStringForType(s ?? "", NSPasteboard.NSPasteboardTypeString);
		}
		public string GetClipboardText()
		{
			return NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString) ?? "";
		}

		/// <summary>Undoes the URL escaping of a value (a resumption token).</summary>
		public string UnEscapeString(string s) { return Uri.UnescapeDataString(s ?? ""); }

		public void OpenHelp() { System.Diagnostics.Process.Start("https://help.example/"); }
		#endregion

		#region editor
		/// <summary>
		/// Keeps the editor's file before a global edit as its special-undo point and shows the edited
		/// file in the editor. The two files come in either order: the one that holds the edit is the
		/// one written last.
		/// </summary>
		public void SetSpecialUndo(frmMarcEditorController editor, int changes, string source, string result)
		{
			if (editor == null || changes <= 0 || !File.Exists(result)) return;
			string before = source, after = result;
			if (File.Exists(source) && File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(result)) { before = result; after = source; }
			// a caller that deleted its copy first still gets the edit shown, without an undo point
			if (File.Exists(before))
			{
				string undo = GenerateTempFile();
				File.Copy(before, undo, true);
				editor.gTempSpecial = undo;
			}
			editor.LoadFile(after, false, false, true);
			UpdateModFile(editor, after);
		}

		/// <summary>
		/// Makes a copy of the given file (the editor's whole text, just saved) the editor's mod file,
		/// that its pages are read from; true when the editor is paged, so the caller repages the
		/// document.
		/// </summary>
		public bool UpdateModFile(frmMarcEditorController editor, string sfile, object extra = null)
		{
			if (editor == null || editor.File_Positions.Count == 0 || !File.Exists(sfile)) return false;
			string mod = GenerateTempFile();
			File.Copy(sfile, mod, true);
			editor.gModFile = mod;
			return true;
		}

		/// <summary>Writes one line to the editor's log when logging is on.</summary>
		public void LogString(StreamWriter log, string record, string field, string data, string action)
		{
			if (log == null) return;
			try { log.WriteLine(DateTime.Now.ToString("s") + "\t" + record + "\t" + field + "\t" + data + "\t" + action); log.Flush(); }
			catch { }
		}
		#endregion

		#region encryption
		static byte[] Salt = Encoding.UTF8.GetBytes("Mac_MarcEdit.helpers");
		static SymmetricAlgorithm Cipher(string key)
		{
			var aes = Aes.Create();
			var kd = new Rfc2898DeriveBytes(key ?? "", Salt, 1000);
			aes.Key = kd.GetBytes(32);
			aes.IV = kd.GetBytes(16);
			return aes;
		}
		/// <summary>AES under a key derived from the pass phrase; base64 text.</summary>
		public string Encrypt(string text, string key)
		{
			if (string.IsNullOrEmpty(text)) return "";
			using (var c = Cipher(key))
			{
				byte[] b = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(c.CreateEncryptor().TransformFinalBlock(b, 0, b.Length));
			}
		}
		/// <summary>The text Encrypt made with the same key; empty when it can't be read.</summary>
		public string Decrypt(string text, string key)
		{
			if (string.IsNullOrEmpty(text)) return "";
			try
			{
				using (var c = Cipher(key))
				{
					byte[] b = Convert.FromBase64String(text);
					return Encoding.UTF8.GetString(c.CreateDecryptor().TransformFinalBlock(b, 0, b.Length));
				}
			}
			catch { return ""; }
		}
		#endregion

		#region web
		/// <summary>The page at the address, or "Error: ..." when it can't be fetched.</summary>
		public string GetURL(string url)
		{
			try
			{
				using (var wc = new WebClient())
				{
					wc.Headers[HttpRequestHeader.UserAgent] = "MarcEdit Mac " + clsGlobal.VERSION_NUMBER;
					byte[] b = wc.DownloadData(url);
					// Text in its charset (UTF-8 when it reads as UTF-8); other data (a zip) as Windows-1252,
					// whose characters the caller writes back byte for byte.
					var m = System.Text.RegularExpressions.Regex.Match(wc.ResponseHeaders?[HttpResponseHeader.ContentType] ?? "", @"charset=([\w-]+)");
					if (m.Success) return Encoding.GetEncoding(m.Groups[1].Value).GetString(b).TrimStart('\uFEFF');
					try { return new UTF8Encoding(false, true).GetString(b).TrimStart('\uFEFF'); }
					catch (DecoderFallbackException) { return Encoding.GetEncoding(1252).GetString(b); }
				}
			}
			catch (Exception e) { return "Error: " + e.Message; }
		}
		public string GetWebContent(string url) { return GetURL(url); }

		/// <summary>Posts the form fields; the answer, or "Error: ..." on failure.</summary>
		public string PostURL(string url, IDictionary<string, string> fields)
		{
			try
			{
				using (var wc = new WebClient())
				{
					var nv = new System.Collections.Specialized.NameValueCollection();
					foreach (var kv in fields) nv.Add(kv.Key, kv.Value);
					return Encoding.UTF8.GetString(wc.UploadValues(url, nv));
				}
			}
			catch (Exception e) { return "Error: " + e.Message; }
		}

		/// <summary>The MARC record of an id.loc.gov authority (its .marcxml.xml form) as mnemonic text.</summary>
		public string DownloadLCCN(string uri)
		{
			string xml = GetURL(uri.TrimEnd('/') + ".marcxml.xml");
			if (xml.StartsWith("Error")) return "";
			int err;
			return CreateMARCEngine().ReadMARCXMLStreamtoMnemonic(xml, null, false, out err) ?? "";
		}

		/// <summary>The address of an outside service: its entry in the services section of integrations.xml, else the given one.</summary>
		public string ServiceURL(string name, string sDefault)
		{
			string v = "";
			cxmlini.GetSettings(IntegrationConfigPath(), "services", name, sDefault, ref v);
			return string.IsNullOrEmpty(v) ? sDefault : v;
		}

		/// <summary>The address on the host (scheme, host and port) that the services entry names, else as given.</summary>
		public string ServiceHost(string name, string url)
		{
			string host = ServiceURL(name, "");
			return host.Length == 0 ? url : host.TrimEnd('/') + new Uri(url).PathAndQuery;
		}

		/// <summary>A linked-data address on the linked_data_host setting (scheme, host and port) when config.xml holds one.</summary>
		public string LinkedDataAddress(string uri)
		{
			string host = "";
			cxmlini.GetSettings(XMLPath(), "settings", "linked_data_host", "", ref host);
			return host.Length == 0 ? uri : host.TrimEnd('/') + new Uri(uri).PathAndQuery;
		}

		/// <summary>Points the linked-data label services at the linked_data_host setting.</summary>
		public void SetLinkedDataHost()
		{
			var services = melinked_data.resolve_element.LabelServices;
			foreach (var k in new List<melinked_data.resolve_element.LinkResolverService>(services.Keys))
				services[k] = LinkedDataAddress(services[k]);
		}

		/// <summary>Asks each linked-data service of the rules file whether it answers (any HTTP answer); shows the result.</summary>
		public void PingLinkedDataServers(NSWindow window)
		{
			var sb = new StringBuilder();
			string profile = ConfigPath() + "linked_data_profile.xml";
			if (File.Exists(profile))
			{
				var doc = new System.Xml.XmlDocument();
				doc.Load(profile);
				foreach (System.Xml.XmlNode n in doc.SelectNodes("//collection"))
				{
					string uri = n.SelectSingleNode("uri")?.InnerText;
					if (string.IsNullOrEmpty(uri)) continue;
					bool answers;
					try { using (WebRequest.Create(LinkedDataAddress(uri)).GetResponse()) answers = true; }
					catch (WebException e) { answers = e.Response != null; }
					sb.AppendLine(n.SelectSingleNode("name")?.InnerText + ": " + (answers ? "available" : "unavailable"));
				}
			}
			MessageBox(window, sb.Length > 0 ? sb.ToString() : "No linked data services are defined.", "Linked Data Services", false, false);
		}

		/// <summary>Whether the Z39.50 library is present; the Z39.50 client here is always built in.</summary>
		public YAZ_STATUS Check4Z3950() { return YAZ_STATUS.installed; }
		#endregion

		/// <summary>The keys of the current OCLC profile (integrations.xml, section oclcapi).</summary>
		public class oclc_profile
		{
			public string search_key = "", metadata_key = "", secret_key = "", inst_code = "", holdings_code = "";
		}
		public oclc_profile LoadCurrentOCLCProfile()
		{
			string prefix = "", v = "";
			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", "current_profile", "", ref prefix);
			if (prefix == "default") prefix = "";
			var p = new oclc_profile();
			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", prefix + "searchkey", "", ref v); p.search_key = v;
			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", prefix + "metadatakey", "", ref v); p.metadata_key = Decrypt(v, clsGlobal.Encryption_Key);
			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", prefix + "secretkey", "", ref v); p.secret_key = Decrypt(v, clsGlobal.Encryption_Key);
			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", prefix + "instcode", "", ref v); p.inst_code = v;
			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", prefix + "holdingscode", "", ref v); p.holdings_code = v;
			return p;
		}

		#region plugins
		string PluginPath() { return UserDataPath() + "plugins" + Sep; }

		/// <summary>Loads each plug-in assembly of the plug-in folder into <see cref="domains"/>.</summary>
		public void LoadPlugins()
		{
			if (!Directory.Exists(PluginPath())) return;
			foreach (string f in Directory.GetFiles(PluginPath(), "*.dll"))
			{
				try
				{
					Assembly a = Assembly.LoadFile(f);
					string name = a.GetName().Name;
					if (domains.ContainsKey(name)) continue;
					var title = a.GetCustomAttribute<AssemblyTitleAttribute>();
					domains.Add(name, new plugin_funct { name = title?.Title ?? name, obj_name = name, path = f, version = a.GetName().Version.ToString(), assembly = a });
				}
				catch { }
			}
		}

		/// <summary>Runs a plug-in: its public method that takes the host (Interfaces.IHost).</summary>
		public void RunPlugin(Assembly assembly, object host)
		{
			foreach (Type t in assembly.GetExportedTypes())
			{
				foreach (MethodInfo m in t.GetMethods())
				{
					var ps = m.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType == typeof(Interfaces.IHost))
					{
						object target = m.IsStatic ? null : Activator.CreateInstance(t);
						m.Invoke(target, new[] { host });
						return;
					}
				}
			}
			MessageBox(host, "The plug-in has no entry point for this host.", "", false, false);
		}

		/// <summary>The plug-in list published at the plug-in address setting: name, url, description, version by tabs.</summary>
		public string GetAvailablePlugins()
		{
			string url = "";
			cxmlini.GetSettings(XMLPath(), "settings", "plugin_list_url", "https://marcedit.example/software/mac_plugins.txt", ref url);
			string data = GetURL(url);
			return data.StartsWith("Error") ? "" : data;
		}

		/// <summary>Downloads a plug-in into the folder that is installed at the next start.</summary>
		public void DownloadPluginFile(string url)
		{
			string tmp = PluginPath() + "tmp" + Sep;
			Directory.CreateDirectory(tmp);
			using (var wc = new WebClient()) wc.DownloadFile(url, tmp + Path.GetFileName(new Uri(url).LocalPath));
		}

		/// <summary>Moves the downloaded plug-ins (plugins/tmp) into the plug-in folder; zips are unpacked.</summary>
		public void InstallPlugins()
		{
			string tmp = PluginPath() + "tmp" + Sep;
			foreach (string f in Directory.GetFiles(tmp))
			{
				try
				{
					if (f.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
						new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(f, PluginPath(), null);
					else
						File.Copy(f, PluginPath() + Path.GetFileName(f), true);
					File.Delete(f);
				}
				catch { }
			}
		}

		/// <summary>Deletes the plug-ins listed (assembly name, tab, path a line) in plugins/_remove.txt.</summary>
		public void UnInstallPlugins()
		{
			string list = PluginPath() + "_remove.txt";
			foreach (string line in File.ReadAllLines(list))
			{
				string name = line.Split('\t')[0].Trim();
				if (name.Length == 0) continue;
				foreach (string f in Directory.GetFiles(PluginPath(), name + ".*"))
					try { File.Delete(f); } catch { }
			}
			File.Delete(list);
		}
		#endregion
	}
}
