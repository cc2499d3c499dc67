/*
 * Manages plugins through two tables: one lists plugins returned by helpers.GetAvailablePlugins,
 * the other lists .dll assemblies in the user data plugins folder. Installed assemblies are cached
 * in the shared static helpers.domains, keyed by assembly name, so an assembly already loaded is
 * reused rather than loaded again. Remove writes the selected plugins to _remove.txt in that
 * folder, and LoadInstalledPlugins reads the same name-tab-path lines to leave them out of the
 * list. Download either passes a plugin's web address to Process.Start or hands it to
 * helpers.DownloadPluginFile.
 */
using System;
using Foundation;
using AppKit;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace Mac_MarcEdit
{
    [Register("frmPluginManagerController")]
    public class frmPluginManagerController : NSWindowController
    {
        #region Methods
        /// <summary>
        /// Wrap the two NSTableViews; they are built in AwakeFromNib, so no table method works
        /// before the nib loads.
        /// </summary>
        TableController tableAvailablePluginsController;
        TableController tableInstalledPluginsController;
        public frmPluginManagerController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmPluginManagerController(NSCoder coder) : base(coder)
        {
        }

        public frmPluginManagerController() : base("frmPluginManager")
        {
        }

        /// <summary>
        /// The table controllers must exist before LoadAvailablePlugins and LoadInstalledPlugins
        /// run, which is why they are created first and the loads come last.
        /// </summary>
        public override void AwakeFromNib()
        {
            Window.BackgroundColor = AppKit.NSColor.White;
            base.AwakeFromNib();
            helpers h = new helpers();
            h.SizeLabels(Window, null);
            tableAvailablePluginsController = new TableController(tbAvailablePlugins);
            tableInstalledPluginsController = new TableController(tbInstalledPlugins);


            cmdClose.Activated += CmdClose_Activated;
            cmdRemove.Activated += CmdRemove_Activated;
            cmdDownload.Activated += CmdDownload_Activated;

            LoadAvailablePlugins();
            LoadInstalledPlugins();    
        }

        /// <summary>
        /// Parses newline-separated lines of tab-separated fields. The first three fields fill
        /// column1 to column3 and an optional fourth fills column4, so "a\tb\tc" gives three
        /// columns. Blank lines are skipped. A line with fewer than three fields raises an
        /// exception, which ends the loop and is shown in a message box; rows added before it stay.
        /// </summary>
        private void LoadAvailablePlugins()
        {
            helpers h = new helpers();
            tableAvailablePluginsController.ClearItems();


            try
            {
                foreach (string s in h.GetAvailablePlugins().Split("\n".ToCharArray()))
                {
                    if (s.Trim().Length > 0)
                    {
                        string[] data = s.Split("\t".ToCharArray());
                        TObject ti = new TObject("", "", "", "", "", "", "", "", "", "");
                        ti.column1 = data[0];
                        ti.column2 = data[1];
                        ti.column3 = data[2];
                        if (data.Length > 3)
                        {
                            ti.column4 = data[3];
                        }
                        tableAvailablePluginsController.Add(ti);
                    }
                }
            }
            catch (Exception ex)
            {
                h.MessageBox(this, ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the installed table from the plugins folder, leaving out assemblies named in
        /// _remove.txt and registering each listed assembly in helpers.domains.
        /// </summary>
        private void LoadInstalledPlugins()
        {
            helpers h = new helpers();
            Hashtable disabled = new Hashtable();
            tableInstalledPluginsController.ClearItems();

            // Each line of _remove.txt is name, tab, path; the first entry for a name wins and
            // later duplicates are ignored.
            if (File.Exists(h.UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "_remove.txt"))
            {
                StreamReader sr = new StreamReader(h.UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "_remove.txt");
                while (sr.Peek() > -1)
                {
                    string s = sr.ReadLine();
                    if (s.Trim().Length > 0)
                    {
                        string[] data = s.Split("\t".ToCharArray());
                        if (!disabled.ContainsKey(data[0]))
                        {
                            disabled.Add(data[0], data[1]);
                        }
                    }
                }
                sr.Close();
            }

            string pathname = h.UserDataPath() + "plugins" + Path.DirectorySeparatorChar;
            // Creating the folder lets GetFiles below succeed on a first run; a failure to create
            // it is swallowed here.
            try
            {
                if (!Directory.Exists(pathname))
                    Directory.CreateDirectory(pathname);
            }
            catch { }
            string[] files = Directory.GetFiles(pathname);


            tableInstalledPluginsController.ClearItems();
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            foreach (string f in files)
            {
                // Only file names ending in "dll" are considered, and the check is case-sensitive.
                if (f.EndsWith("dll"))
                {
                    try
                    {
                        // A reflection-only load reads the assembly's name without running its
                        // code, so the cache can be checked before a full load.
                        Assembly Test = Assembly.ReflectionOnlyLoadFrom(f);
                        Assembly pluginLoad = null;
                        FileInfo info = new FileInfo(f);
                      

                        TObject ti = new TObject("", "", "", "", "", "", "", "", "", "");

                        //Check if we already have this assembly loaded...

                        if (helpers.domains.ContainsKey(Test.GetName().Name))
                        {
                            // Reusing the cached assembly avoids loading the same plugin a second
                            // time into the app domain.
                            pluginLoad = ((helpers.plugin_funct)helpers.domains[Test.GetName().Name]).assembly;
                        }
                        else
                        {
                            pluginLoad = Assembly.LoadFile(f);
                        }
                        helpers.plugin_funct tmpstring = new helpers.plugin_funct();
                        string titlename = "";
                        // The title comes from AssemblyTitleAttribute; an assembly without one
                        // shows an empty title.
                        foreach (var attribute in pluginLoad.GetCustomAttributes(false))
                        {
                            if (attribute.GetType() == Type.GetType("System.Reflection.AssemblyTitleAttribute"))
                            {
                                titlename = ((AssemblyTitleAttribute)attribute).Title;
                            }
                        }

                        // Disabled plugins are still loaded above, but they are neither listed nor
                        // added to helpers.domains.
                        if (disabled.ContainsKey(pluginLoad.GetName().Name))
                        {
                            continue;
                        }
                        ti.column1 = titlename;
                        ti.column2 = pluginLoad.GetName().Name;
                        ti.column3 = pluginLoad.GetName().Version.Major +
                            "." + pluginLoad.GetName().Version.Minor +
                            "." + pluginLoad.GetName().Version.Build;

                        tableInstalledPluginsController.Add(ti);
                        tmpstring.name = titlename;
                        tmpstring.obj_name = pluginLoad.GetName().Name;
                        tmpstring.path = f;
                        tmpstring.assembly = pluginLoad;

                        // Only the first registration for a name is kept, so an entry from an
                        // earlier load stays in place.
                        if (!helpers.domains.ContainsKey(pluginLoad.GetName().Name))
                        {
                            helpers.domains.Add(pluginLoad.GetName().Name, tmpstring);
                        }
                    }
                    catch (System.BadImageFormatException)
                    {
                        //do nothing
                    }
                    catch (Exception ex)
                    {
                        // Any failure other than BadImageFormatException is shown here and the
                        // loop continues with the next file. BadImageFormatException is raised for
                        // files that are not .NET assemblies, and those are skipped silently.
                        h.MessageBox(this, ex.ToString());
                    }
                }
            }
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens _remove.txt with append off, UTF-8 without a byte order mark, so the file ends up
        /// listing only the rows selected in this click, one name-tab-path line each. The plugins
        /// leave the table now and are left out on the next LoadInstalledPlugins.
        /// </summary>
        private void CmdRemove_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            
            StreamWriter sw = new StreamWriter(h.UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "_remove.txt", false, new System.Text.UTF8Encoding(false));
            ArrayList toRemove = new ArrayList();
            for (int i = 0; i < tableInstalledPluginsController.GetRowCount(); i++)
            {
                if (tableInstalledPluginsController.IsSelected(i))
                {
                    // The value in column index 1 is used as the key into helpers.domains, which
                    // LoadInstalledPlugins keys by assembly name.
                    helpers.plugin_funct obj = (helpers.plugin_funct)helpers.domains[tableInstalledPluginsController.GetItem(i, 1)];
                    sw.WriteLine(obj.obj_name + "\t" + obj.path);
                    toRemove.Add(i);
                }
            }

            sw.Flush();
            if (toRemove.Count > 0)
            {
                // toRemove holds indexes in ascending order, so rows are deleted from the highest
                // index down to keep the remaining indexes valid; with rows 1 and 3 selected, row
                // 3 goes first.
                for (int i = toRemove.Count - 1; i >= 0; i--)
                {
                    h.MessageBox(this, i.ToString());
                    tableInstalledPluginsController.DeleteItem((int)toRemove[i]);
                }
            }
            sw.Close();
            h.MessageBox(this, "These plugins will be removed the next time your restart MarcEdit");
        }

        /// <summary>
        /// Handles every selected row of the available table, reading its address from column index
        /// 1.
        /// </summary>
        private void CmdDownload_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            for (int i = 0; i < tableAvailablePluginsController.GetRowCount(); i++)
            {
                if (tableAvailablePluginsController.IsSelected(i))
                {
                    string url = tableAvailablePluginsController.GetItem(i, 1);
                    // Addresses without the marker substring go to Process.Start only when they
                    // parse as absolute http or https URIs and are otherwise ignored. Addresses
                    // containing it are downloaded and installed on restart.
                    if (url.IndexOf("plugins.example") == - 1)
                    {
                        Uri target;
                        if (Uri.TryCreate(url, UriKind.Absolute, out target) &&
                            (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                        {
                            Process.Start(url);
                        }
                    }
                    else
                    {
                        h.DownloadPluginFile(url);
                        h.MessageBox(this, "This plugin will be installed when MarcEdit restarts.");
                    }
                }
            }
        }

        #endregion;

        //strongly typed window accessor
        public new frmPluginManager Window
        {
            get
            {
                // A direct cast, so it throws InvalidCastException if the nib's window is of
                // another class.
                return (frmPluginManager)base.Window;
            }
        }

        [Outlet]
        NSButton cmdClose { get; set; }

        [Outlet]
        NSButton cmdDownload { get; set; }

        [Outlet]
        NSButton cmdRemove { get; set; }

        [Outlet]
        NSTableView tbAvailablePlugins { get; set; }

        [Outlet]
        NSTableView tbInstalledPlugins { get; set; }

        /// <summary>
        /// Disposes each outlet's wrapper and nulls the property, so a second call skips it.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cmdDownload != null)
            {
                cmdDownload.Dispose();
                cmdDownload = null;
            }

            if (cmdRemove != null)
            {
                cmdRemove.Dispose();
                cmdRemove = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (tbAvailablePlugins != null)
            {
                tbAvailablePlugins.Dispose();
                tbAvailablePlugins = null;
            }

            if (tbInstalledPlugins != null)
            {
                tbInstalledPlugins.Dispose();
                tbInstalledPlugins = null;
            }
        }
        
    }
}
