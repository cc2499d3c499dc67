/*
 * COM-visible entry point that creates documents, converters, print objects and PDF readers, and
 * starts the separate belveVelGUI.exe for preview and printing. Document and reader classes are
 * loaded at run time from module assemblies in subfolders beside this assembly through
 * CreateObjectFromLibrary. The constructor registers one process-wide AssemblyResolve handler so
 * that those modules' own dependencies are found in the belveVel.Pdf folder. The static
 * LicenseDate, set through SetLicenseDate, is passed to the GUI with "/l" and tested by
 * CheckLicense against today's date.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using belveVel.Interfaces;
using System.Diagnostics;

#pragma warning disable CS1591

namespace belveVel
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients see only the members of IbelveVel_Env.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [Guid("829c05be-dd89-42e2-be9e-940898d75c00")]
    [ComVisible(true)]

    public sealed class belveVelEnv : IbelveVel_Env
    {
        /// <summary>
        /// The value is static, so one license date set on any instance applies to all of them and
        /// to CheckLicense.
        /// </summary>
        internal static string LicenseDate { get; set; }

        public string GetVersion()
        {
            string[] nVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.');
            string bsVersion = "";
            foreach (string pn in nVersion)
            {
                bsVersion += "." + pn.PadLeft(2, '0');
            }
            return bsVersion.TrimStart('.');
        }

        public string GetInfo()
        {
            return "Example Software print services";
        }

        public IbelveVel_Document CreateDocument(string bsFileName)
        {
            // belveVel.Pdf::CPdfDocument liegt PdfSharpCore zugrunde,
            // es liegt auch belveVel.Xps::CXpsDocument zur Verfügung, allerdings vorerst noch in Entwicklung

            if (!Path.HasExtension(bsFileName))
            {
                bsFileName += ".xps";   // default config: XML Paper Specification
            }

            // The extension is lowercased, so "Out.PDF" selects the PDF branch. Any existing file
            // of that name is deleted before Init. Other extensions, a null object or a failed
            // Init end in the "Dokument == null" message and return null.
            string bsExtension = Path.GetExtension(bsFileName).ToLower();
            try
            {
                switch (bsExtension)
                {
                    case ".xps":
                        File.Delete(bsFileName);
                        // CreateObjectFromLibrary returns null when the module cannot be loaded.
                        // An object that does not implement IbelveVel_Document makes the cast
                        // throw, which is caught below.
                        IbelveVel_Document doc_xps = (IbelveVel_Document)CreateObjectFromLibrary("belveVel.Xps", "belveVel.Xps.CXpsDocument"); // in development
                        if (doc_xps!=null && doc_xps.Init(bsFileName))
                        {
                            return doc_xps;
                        }
                        break;
                    case ".pdf":
                        File.Delete(bsFileName);
                        IbelveVel_Document doc_pdf = (IbelveVel_Document)CreateObjectFromLibrary("belveVel.Pdf", "belveVel.Pdf.CPdfDocument");
                        if (doc_pdf!=null && doc_pdf.Init(bsFileName))
                        {
                            return doc_pdf;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a locked file that cannot be deleted, are shown to the user,
                // and null is returned.
                MessageBox.Show(ex.Message, "belveVelEnv::CreateDocument");
                return null;
            }
            MessageBox.Show("Dokument == null", "belveVelEnv::CreateDocument");
            return null;
        }

        public IbelveVel_Converter CreateConverter()
        {
            return new Prt.CConverter();
        }

        public bool ShowPreviewDialog(string bsFileName, bool bModal, bool bUnlinkFile)
        {
            // In modal mode the preview runs in this process and the return value reports whether
            // it printed. Otherwise the GUI program is started, and true only means that the
            // process was launched.
            if (bModal)
            {
                Preview.Forms.MainForm form = new Preview.Forms.MainForm();
                if (!string.IsNullOrEmpty(bsFileName))
                {
                    form.SetSourceFile(bsFileName, bUnlinkFile);
                }
                form.ShowDialog();
                return form.Printed;
            }
            string bsAppName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "belveVelGUI.exe");

            // With a license date, an unlinked file C:\work\a.xps and working directory C:\work,
            // the arguments read `/l <date> /w "C:\work" /u "C:\work\a.xps"`. Without a date the
            // string begins with a space.
            string bsOptions = string.IsNullOrEmpty(LicenseDate) ? "" : ("/l " + LicenseDate);
            bsOptions += " /w \"" + Directory.GetCurrentDirectory() + "\"";
            if (bUnlinkFile)
            {
                bsOptions += " /u";
            }
            bsOptions += " \"" + bsFileName + "\"";

            try
            {
                Process.Start(new ProcessStartInfo(bsAppName, bsOptions)
                {
                    WorkingDirectory = Directory.GetCurrentDirectory(),
                    UseShellExecute = false
                });
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ShowPreviewDialog", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }

        public IbelveVel_XpsPrint CreateXpsPrint()
        {
            return new Print.CXpsPrint();
        }

        public void SetLicenseDate(string bsOdbcDate)
        {
            LicenseDate = bsOdbcDate;
        }

        public bool PrintToAlias(string bsFileName, string bsAlias, int nMinPage, int nMaxPage)
        {
            // callable by applications
            string bsAppName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "belveVelGUI.exe");

            string bsOptions = string.IsNullOrEmpty(LicenseDate) ? "" : "/l " + LicenseDate;
            bsOptions = bsOptions + " /p \"" + bsAlias + "\"";
            bsOptions = bsOptions + " /s " + nMinPage + ":" + nMaxPage;
            bsOptions = bsOptions + " /w \"" + Directory.GetCurrentDirectory() + "\"";
            bsOptions = bsOptions + " \"" + bsFileName + "\"";

            try
            {
                Process.Start(new ProcessStartInfo(bsAppName, bsOptions)
                {
                    WorkingDirectory = Directory.GetCurrentDirectory(),
                    UseShellExecute = false
                });
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ShowPreviewDialog", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }

        public IbelveVel_Reader CreatePdfReader()
        {
            try
            {
                // Load failures and an unknown class give null from CreateObjectFromLibrary. A
                // failed cast to IbelveVel_Reader is caught here, so callers only need to test for
                // null.
                return (IbelveVel_Reader)CreateObjectFromLibrary("belveVel.Pdf", "belveVel.Pdf.CPdfDocumentReader");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Modules live in a subfolder named after the module next to this assembly, e.g.
        /// "&lt;bin&gt;\belveVel.Pdf\belveVel.Pdf.dll"; a load failure returns null silently, while
        /// an instantiation failure shows a message box.
        /// </summary>
        public object CreateObjectFromLibrary(string bsModuleName, string bsClassName)
        {
            string binDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A trailing backslash is ensured so the module folder can be appended directly.
            if (binDirectory.Substring(binDirectory.Length-1) != "\\")
            {
                binDirectory += "\\";
            }

            string BinDirectoryModules = binDirectory + bsModuleName + "\\";        // specific bin directory for modules
             
            string bsDllName = BinDirectoryModules + bsModuleName + ".dll";

            Assembly assemblyLib;
            try
            {
                assemblyLib = Assembly.LoadFrom(bsDllName);
            }
            catch
            {
                return null;
            }

            // The module and class names head the message shown if instantiation throws.
            StringBuilder sb = new StringBuilder(string.Format("{0}\r\n{1}\r\n\r\n", bsModuleName, bsClassName));
            try
            {
                // Assembly.CreateInstance returns null without an exception when the class name is
                // not found, so that case reaches the caller with no message.
                return assemblyLib.CreateInstance(bsClassName);
            }
            catch (Exception ex)
            {
                sb.AppendLine(ex.Message);
                if (ex.InnerException != null)
                {
                    sb.AppendLine(ex.InnerException.Message);
                }
                MessageBox.Show(sb.ToString(), "belveVelEnv::CreateDocumentFromLibrary");
                return null;
            }
        }

        // resolvers: allow an appDomain-related approach to initializer loading

        private static bool m_ResolverCreated=false;

        private void CreatePdfSharpResolver()
        {
            // The flag is static, so the handler is attached once per process even when several
            // instances are created. The handler stays bound to the first instance.
            if (!m_ResolverCreated)
            {
                m_ResolverCreated = true;
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            }
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Init one appDomain only: loads modules,
            // resolve references of the assemblies
            // basically used by the usage of PdfSharpCore.dll

            Assembly ExecutingAssembly = Assembly.GetExecutingAssembly();
            // A request for this assembly itself is answered directly, without touching the file
            // system.
            if (ExecutingAssembly.GetName().FullName == args.Name)
            {
                return ExecutingAssembly;
            }
            string binDirectory = Path.GetDirectoryName(ExecutingAssembly.Location);
            if (binDirectory.Substring(binDirectory.Length-1) != "\\")
            {
                binDirectory += "\\";
            }

            // The simple name before the first comma becomes the file name; only the interface DLL
            // is looked up beside this assembly, and every other name is looked up in the
            // belveVel.Pdf folder.
            string dllName = args.Name.Split(',')[0] + ".dll";
            string lpName;
            Assembly moduleAssembly = null;
            if (dllName == "belveVel.Interfaces.dll")
            {
                lpName = binDirectory + dllName;
                if (File.Exists(lpName))
                {
                    moduleAssembly = Assembly.LoadFrom(lpName);
                }
            } else
            {
                lpName = binDirectory + "belveVel.Pdf\\" + dllName;
                if (File.Exists(lpName))
                {
                    moduleAssembly = Assembly.LoadFrom(lpName);
                }
            }
            // Returning null tells the runtime that this handler could not resolve the name, and
            // the load fails as usual.
            if (moduleAssembly != null)
            {
                return moduleAssembly;
            }
            return null;
        }

        public belveVelEnv()
        {
            // The PdfSharp binaries are in their own directory rather than next to the assembly that uses it. 
            // Therefore we need to register an AssemblyResolve handler to let the runtime find the PdfSharpCore.dll when needed.
            CreatePdfSharpResolver();
        }

        internal static bool CheckLicense()
        {
            // The first ten characters must have the form "dddd-dd-dd". Anything else, including
            // null or a shorter string, gives false.
            if (!string.IsNullOrEmpty(LicenseDate) &&
                LicenseDate.Length >= 10 &&
                LicenseDate[4] == '-' &&
                LicenseDate[7] == '-' &&
                LicenseDate[0] >= '0' && LicenseDate[0] <= '9' &&
                LicenseDate[1] >= '0' && LicenseDate[1] <= '9' &&
                LicenseDate[2] >= '0' && LicenseDate[2] <= '9' &&
                LicenseDate[3] >= '0' && LicenseDate[3] <= '9' &&
                LicenseDate[5] >= '0' && LicenseDate[5] <= '9' &&
                LicenseDate[6] >= '0' && LicenseDate[6] <= '9' &&
                LicenseDate[8] >= '0' && LicenseDate[8] <= '9' &&
                LicenseDate[9] >= '0' && LicenseDate[9] <= '9')
            {
                // Zero-padded "yyyy-MM-dd" strings sort in date order character by character. The
                // result is therefore true while today is on or before the stored date, including
                // the day itself.
                return (Global.StringCompare(DateTime.Today.ToString("yyyy-MM-dd"), LicenseDate) <= 0);
            }
            return false;
        }
    }
}
