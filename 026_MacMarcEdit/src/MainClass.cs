using System;
using System.IO;
using AppKit;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Text;
using System.Diagnostics;
using System.Runtime;

namespace Mac_MarcEdit
{
	static class MainClass
	{
		/// <summary>
		/// Answers code page 0 (the system's own) with the default encoding. Under Mono the code-page
		/// provider the engines register can't answer it and throws, which breaks zip files and web
		/// listeners; this one is registered first, so it is asked first.
		/// </summary>
		sealed class SystemCodePage : EncodingProvider
		{
			public override Encoding GetEncoding(int codepage) { return codepage == 0 ? Encoding.Default : null; }
			public override Encoding GetEncoding(string name) { return null; }
		}

		/// <summary>
		/// Without this attribute, corrupted-state exceptions would skip the catch around the
		/// application run below.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		static void Main(string[] args)
		{
			Encoding.RegisterProvider(new SystemCodePage());
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomain_CurrentDomain_UnhandledException);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

			//fallback library shim
			try
			{
				// The library search path is only set when it is empty, so a value set by the
				// launching shell is kept.
				if ((Environment.GetEnvironmentVariable("DYLD_FALLBACK_LIBRARY_PATH") ?? String.Empty).Trim().Length == 0)
				{
                    Environment.SetEnvironmentVariable("DYLD_FALLBACK_LIBRARY_PATH", "$MONO_FRAMEWORK_PATH/lib:$DYLD_FALLBACK_LIBRARY_PATH:$(HOME)/lib:/usr/local/lib:/lib:/usr/lib", EnvironmentVariableTarget.Process);
				}
			}
			catch { }

			helpers objhelper = new helpers();
			// With no user data folder this is a first run: settings are extracted fresh and
			// stamped with the current version.
			if (!(Directory.Exists(objhelper.UserDataPath())))
			{
				objhelper.ExtractProgramSettings(false);
				cxmlini.SaveSettings(objhelper.XMLPath(), "settings", "mac_version", clsGlobal.VERSION_NUMBER);
			}
			else
			{
				string Version = "";
				cxmlini.GetSettings(objhelper.XMLPath(), "settings", "mac_version", "0.0.0", ref Version);
				try
				{
					// An unparsable stored version throws here, and the catch below skips the
					// whole upgrade.
					if (System.Version.Parse(Version) < System.Version.Parse(clsGlobal.VERSION_NUMBER))
					{
						objhelper.ExtractProgramSettings(true);
						// An empty batch file after the upgrade is refilled from the shadow copy;
						// a failed copy is ignored.
						if (new FileInfo(objhelper.MEBatchPath()).Length == 0)
						{
							try
							{
								File.Copy(objhelper.ShadowPath() + "mebatch_db.xml", objhelper.MEBatchPath(), true);
							}
							catch
							{ }
						}
						cxmlini.SaveSettings(objhelper.XMLPath(), "settings", "mac_version",
							clsGlobal.VERSION_NUMBER);
					}
				}
				catch
				{ }

				// Any existing user data folder means this is not the first run, whether or not an
				// upgrade happened.
				cxmlini.SaveSettings(objhelper.XMLPath(), "default", "firstrun", "false");
			}

			clsMigrations objMig = new clsMigrations();

			//here we want to migrate any potential program settings to the new standalone app folder, if they 
			//exist in the old location
			try
			{
				try
				{
					// The migration runs in the background, so options load before it is done and
					// may not see migrated settings.
					Task.Run(() =>
					{
						objMig.MigrateIntegrations();
					});
				}
				catch { }
				LoadOptions();

			}
			catch
			{
				LoadOptions();
			}


			// The integrations file is only copied when it is missing, so user edits are never
			// overwritten.
			if (!(File.Exists(objhelper.IntegrationConfigPath())))
			{
				try
				{
					File.Copy(objhelper.ShadowPath() + "integrations.xml", objhelper.IntegrationConfigPath());
				}
				catch
				{ }
			}


			try
			{
				Task.Run(() =>
				{
					objMig.CheckOnlineSettingsFile();
				});
			}
			catch { }


			//Clear Plugins
			if (File.Exists(objhelper.UserDataPath() + "plugins" + Path.DirectorySeparatorChar.ToString() + "_remove.txt"))
			{
				// Removal runs before installation, so a plugin listed for removal and also
				// waiting in tmp ends up installed.
				objhelper.UnInstallPlugins();
			}

			//Install Plugins
			if ((Directory.Exists(objhelper.UserDataPath() + "plugins" + Path.DirectorySeparatorChar.ToString() + "tmp" + Path.DirectorySeparatorChar.ToString())))
			{
				if ((Directory.GetFiles(objhelper.UserDataPath() +
				"plugins" + Path.DirectorySeparatorChar.ToString() +
				"tmp" + Path.DirectorySeparatorChar.ToString())).Length > 0)
					objhelper.InstallPlugins();
			}


			try
			{
				AppKit.NSApplication.Init();

				// Any of these flags sends the whole run to console mode and the window never
				// opens.
				if ((args.Length > 0))
				{
					String[] argv = new string[args.Length];
					args.CopyTo(argv, 0);

					foreach (string argument in args)
					{
						if (argument.ToLower() == "-s" || argument.ToLower() == "-d" 
							|| argument.ToLower() == "-h" || argument.ToLower() == "-help"
							|| argument.ToLower() == "-console")
						{
							cmarcedit.Main(argv);
							return;
						}
					}

					AppKit.NSApplication.Main(argv);
				}
				else
				{
					AppKit.NSApplication.Main(args);
				}
			}
			catch (Exception eM)
			{
				// Startup errors are only shown once the main window exists; earlier ones are
				// silently dropped.
				if (clsGlobal.global_main_window_object != null)
				{
					objhelper.MessageBox(clsGlobal.global_main_window_object, eM.ToString(), "Unhandled Error -- Closing", false, false);
				}
			}
			}

		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			helpers objhelper = new helpers();
            return null;
		}

		private static void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{

			helpers objhelper = new helpers();
			if (clsGlobal.global_main_window_object != null) 
			{
				objhelper.MessageBox(clsGlobal.global_main_window_object, e.ToString(), "Unhandled Error -- Closing", false, false);
			}
		}

		//This one reads the user settings and loads them into primary memory
		/// <summary>
		/// This function reads the user settings and loads them into primary memory
		/// </summary>
		internal static void LoadOptions()
		{
			//This object reads the program settings and loads them into primary memory
			helpers objhelper = new helpers();

			String strSettings = String.Empty;

			cxmlini.GetSettings(objhelper.XMLPath(), "settings", "ignore_fields_4_insert", "", ref strSettings);
			clsGlobal.Ignore_4_InsertSort = strSettings;
			// Only "kd" selects compatibility decomposition; any other value gives composed form
			// C.
			cxmlini.GetSettings(objhelper.XMLPath(), "settings", "utfnotation", "kd", ref strSettings);
			if (strSettings == "kd")
			{
				clsGlobal.UTF8Normalization = System.Text.NormalizationForm.FormKD;
			}
			else
			{
				clsGlobal.UTF8Normalization = System.Text.NormalizationForm.FormC;
			}
			//Diacritics
			cxmlini.GetSettings(objhelper.XMLPath(), "settings", "diacritics", "1", ref strSettings);
			if (strSettings == "1")
			{
				clsGlobal.UseDiacritics = true;
			}
			else
			{
				clsGlobal.UseDiacritics = false;
			}

			//marc21 format setting
			cxmlini.GetSettings(objhelper.XMLPath(), "settings", "marc21_format", "1", ref strSettings);
			// Either branch sets MARC21 to true; the b880 rule is only read when the setting is
			// "1".
			if (strSettings == "1")
			{
				clsGlobal.IsMARC21 = true;

				//b880 Specialization Rule
				cxmlini.GetSettings(objhelper.XMLPath(), "settings", "b880NormalizationSpecialRulesEx", "0", ref strSettings);
				if (strSettings == "0")
				{
					clsGlobal.b880SpecialRules = false;
				}
				else
				{
					clsGlobal.b880SpecialRules = true;
				}

			}
			else
			{
				clsGlobal.IsMARC21 = true;
			}

			//marcxml file pathing
			cxmlini.GetSettings(objhelper.XMLPath(), "xslt", "marcxml", "", ref strSettings);
			strSettings = strSettings.Replace("{XSLT}" + Path.DirectorySeparatorChar.ToString(), objhelper.XSLTPath());

			// If the configured stylesheet is missing, the bundled mnemonic stylesheet is used
			// when present; otherwise the missing path is kept.
			if (!(File.Exists(strSettings)))
			{
				if (File.Exists(objhelper.XSLTPath() + "MARC21slimMnemonic.xsl"))
				{
					strSettings = objhelper.XSLTPath() + "MARC21slimMnemonic.xsl";
				}
			}
			clsGlobal.MARCXMLPath = strSettings;



			//marcxml engine to use
			cxmlini.GetSettings(objhelper.XMLPath(), "settings", "marcxml_sax", "1", ref strSettings);
			if ((strSettings == "1"))
			{
				clsGlobal.UseNativeMARCXML = true;
			}
			else
			{
				clsGlobal.UseNativeMARCXML = false;
			}
			//namespace option
			cxmlini.GetSettings(objhelper.XMLPath(), "xslt", "namespace", "0", ref strSettings);
			if ((strSettings == "0"))
			{
				clsGlobal.UseNamespace = false;
			}
			else
			{
				clsGlobal.UseNamespace = true;
			}

			//xslt engine to use
			cxmlini.GetSettings(objhelper.XMLPath(), "settings", "xslt_engine", "msxml", ref strSettings);
			clsGlobal.XSLTENGINE = strSettings;


			cxmlini.GetSettings(objhelper.XMLPath(), "settings", "autoupdate", "1", ref strSettings);
			if (strSettings == "1") 
			{
				clsGlobal.AutoUpdate = true;
			} 
			else 
			{
				clsGlobal.AutoUpdate = false;
			}

			//-- This variable should affect the number of records loaded per page in the DB tbl
			cxmlini.GetSettings(objhelper.XMLPath(), "settings", "recordsperpage", "100", ref strSettings);
			// Kept as the raw setting string; no numeric check is made here.
			clsGlobal.RECORDS_PER_PAGE = strSettings;

			// The update notice and the linked-data services are asked at the addresses the settings name.
			clsGlobal.MacNotificationURI = objhelper.ServiceURL("notification_url", clsGlobal.MacNotificationURI);
			objhelper.SetLinkedDataHost();
		}
	}
}
