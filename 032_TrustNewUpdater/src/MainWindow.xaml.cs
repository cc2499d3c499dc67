/*
 * Runs a staged update of a locally installed web application from one WPF window and shows each
 * stage's progress as a styled icon. The install button first checks for an internet connection
 * and administrator rights, then asks the serials server whether an update is allowed, checks free
 * space on C: and backs up files and database. A BackgroundWorker then downloads and extracts the
 * package, starts its PowerShell script, runs its SQL, copies its program files and reports the
 * new version. The worker thread talks to the UI only through ReportProgress step numbers 1 to 6,
 * and passes outcomes through static fields and Application.Current.Properties.
 */
using FontAwesome.WPF;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;

namespace TrustNewUpdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// When true at load time, MainWindow_Loaded shows a please-wait notice; nothing shown here
        /// sets it, so it stays false unless outside code changes it before the window loads.
        /// </summary>
        public bool AppNeedUpdate = false;
        static readonly string connectionStringSerialsDB = "Data Source=sql.example;Initial Catalog=serials;User Id=<user>;Password=<password>";
        /// <summary>
        /// Root folder whose files are summed for the backup space check and which is passed to the
        /// database backup; the PowerShell script path in worker_DoWork is also under this folder.
        /// </summary>
        private static readonly string envPath = @"C:\inetpub\wwwroot\Trust\";
        /// <summary>
        /// Set from the third item of the CheckValidity result when the server accepts the update,
        /// and read by worker_DoWork as the package address; it is static, so it keeps its last
        /// value across runs in the same process.
        /// </summary>
        static string updateUrl = "";
        /// <summary>
        /// Set by UpdateVersion once the server accepts the version change, and read by
        /// worker_RunWorkerCompleted to decide between the success and failure messages.
        /// </summary>
        private static bool done = false;
        /// <summary>
        /// Set by worker_DoWork when the download would not fit on C:, so the completion handler
        /// can show the storage message instead of the generic failure message.
        /// </summary>
        private static bool storageError = false;
        /// <summary>
        /// Win32 call that reports whether the machine has a network connection; the connection
        /// flags come back in Description, and ReservedValue must be 0.
        /// </summary>
        [DllImport("wininet.dll")]
        static extern
             bool InternetGetConnectedState(out int Description, int ReservedValue);
        /// <summary>
        /// Becomes true once ExtractZipFile has written at least one file entry; it is an instance
        /// field and is never reset, so it keeps its value from an earlier run.
        /// </summary>
        private bool ExtractZipFileSuccess;

        #region
        public MainWindow()
        {
            // The Loaded handler is attached before the XAML is loaded, so it runs once the window
            // is first laid out, using the sizes set by InitializeComponent.
            this.Loaded += MainWindow_Loaded;
            InitializeComponent();
            AddVersionNumber();
            // The static UpdateManager1 script runner is started during construction, before the
            // window is shown and before any of the checks in install_Click1.
            UpdateManager1.RunPowerShellCommand();
            Task.Delay(1000);
        }
        #endregion

        private static bool IsConnectedToInternet()
        {
            // The connection flags are discarded; only the boolean result matters to checkingStep.
            return InternetGetConnectedState(out _, 0);
        }
        public string ConnectedStatus { get; set; }
        #region
        /// <summary>
        /// Sums the sizes in bytes of every file under envPath, subfolders included, as part of the
        /// estimate of how much room a backup needs; any I/O error, such as a missing folder, is
        /// rethrown to the caller.
        /// </summary>
        private decimal calculateBackupFilesSize()
        {
            try
            {
                decimal folderSize_Bytes = 0;
                var Folder = new DirectoryInfo(envPath);
                // EnumerateFiles streams entries lazily and Sum adds the long lengths before the
                // cast to decimal, so a folder of 1,000 and 2,500 byte files gives 3500.
                folderSize_Bytes = (decimal)Folder.EnumerateFiles("*", SearchOption.AllDirectories).Sum(fi => fi.Length);
                Console.WriteLine(folderSize_Bytes.ToString());
                return folderSize_Bytes;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Asks SQL Server for the size of the DBTAccounting database through sp_spaceused and
        /// returns it in bytes; 0 is returned if the second result set has no rows.
        /// </summary>
        private decimal calculateBackupDataBaseSize()
        {
            try
            {
                decimal dbSize = 0;
                // With @updateusage = 'true', sp_spaceused refreshes its usage counts first, then
                // returns two result sets: the database totals, and then a row whose first column
                // is the reserved space as text such as "2048 KB".
                var sql = "USE DBTAccounting " +
                "   EXEC sp_spaceused @updateusage = 'true'";
                using (SqlConnection connecLocal = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalDB"]))
                {
                    SqlCommand spaceused = new SqlCommand(sql, connecLocal);
                    connecLocal.Open();
                    SqlDataReader rs = spaceused.ExecuteReader();
                    // The first Read consumes the totals row, and NextResult moves to the second
                    // set, so the loop below parses the reserved-space column.
                    if (rs.Read() && rs.NextResult())
                    {
                        while (rs.Read())
                        {
                            // Strips the " KB" suffix and converts to bytes: "2048 KB" becomes
                            // 2048 × 1024 = 2,097,152; text in any other form makes decimal.Parse
                            // throw.
                            dbSize = decimal.Parse(rs[0].ToString().Replace(" KB", "")) * 1024;
                        }

                    }

                }
                Console.WriteLine(dbSize.ToString());
                return dbSize;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Returns true only when the database size plus the envPath file size is strictly less
        /// than the free space on C:; for example 2 MB plus 3 MB against 10 MB free gives true, and
        /// exactly 5 MB free gives false.
        /// </summary>
        private Boolean checkSpaceFoBackUp()
        {
            try
            {
                DriveInfo driveC = new DriveInfo("C:\\");
                decimal cFreeSpace = (decimal)driveC.AvailableFreeSpace;
                Console.WriteLine(cFreeSpace.ToString());
                // Both size helpers run here, so a failed SQL query or a missing folder surfaces
                // as an exception from this check rather than as a false result.
                if ((calculateBackupDataBaseSize() + calculateBackupFilesSize()) < (cFreeSpace))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Compares the announced package size with the free space on C:; a missing Content-Length
        /// header reaches here as 0, so the check then passes.
        /// </summary>
        private Boolean checkSpaceForDownload(long downloadedFileSize)
        {
            try
            {
                DriveInfo driveC = new DriveInfo("C:\\");
                decimal cFreeSpace = (decimal)driveC.AvailableFreeSpace;
                if (downloadedFileSize < (cFreeSpace))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        #endregion
        private void AddVersionNumber()
        {
            FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The configured versionNumber setting is appended to the window title; a missing
            // setting appends an empty version.
            Title += "     v." + ConfigurationManager.AppSettings["versionNumber"];
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                double screenHeight = System.Windows.SystemParameters.WorkArea.Height;
                double screenWidth = System.Windows.SystemParameters.WorkArea.Width;

                // Centres the window within the desktop work area, the screen minus the taskbar;
                // any exception in this handler is silently swallowed, leaving the window where
                // WPF placed it.
                Top = (screenHeight - this.Height) / 2;
                Left = (screenWidth - this.Width) / 2;
                if (AppNeedUpdate == true)

                {
                    MessageBox.Show("يرجى الانتظار يتم حاليا تحديث البرنامج ");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts the local customer id and version to the serials server's update check endpoint
        /// and returns the boolean the server sends back; a non-success status throws from
        /// EnsureSuccessStatusCode.
        /// </summary>
        public async Task<bool> CheckingUpdateAvailability()
        {
            try
            {
                var clientIdAndVer = GetClinetIdAndVersion();
                HttpClient client = new HttpClient();
                var valueObj = new
                {
                    CustomerId = clientIdAndVer.Item1,
                    Version = clientIdAndVer.Item2
                };

                HttpResponseMessage response = await client.PostAsJsonAsync(ConfigurationManager.AppSettings["serialsServerUrl"] + "/api/setting/CheckingUpdateAvailability", valueObj);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsAsync<bool>();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// Starts the given script in a hidden PowerShell window with the profile skipped and the
        /// execution policy bypassed, and asks for elevation through the runas verb.
        /// </summary>
        public Boolean RunPowerShellCommand(string filePath)
        {
            try
            {
                // Returns true both when the script is started and when no script file exists, so
                // a package without a script is not treated as a failure by worker_DoWork.
                if (File.Exists(filePath))
                {
                    Process process = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.FileName = "powershell.exe";
                    startInfo.Arguments = $"-NoProfile -ExecutionPolicy ByPass -File \"{filePath}\"";
                    startInfo.Verb = "runas";
                    process.StartInfo = startInfo;
                    // The process is started but not waited on, so a true result means the script
                    // was launched, not that it finished or succeeded.
                    process.Start();
                    return true;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failed start, such as the user refusing the elevation prompt, marks the
                // ExecutingExecutable step as failed before the exception is passed on.
                ManageStepsStyles("ExecutingExecutable", "error");
                Application.Current.Properties["CurrentStep"] = "ExecutingExecutable";
                Application.Current.Properties["CurrentStepAction"] = "error";
                throw;
            }
        }

        /// <summary>
        /// Checks whether the current Windows identity holds the Administrator role; under UAC a
        /// non-elevated process gets false even for an administrator account.
        /// </summary>
        private Boolean IsRunAsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent())
                .IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Reports the local customer id and version to the server's changeVersionNumber endpoint,
        /// then sets done and the Done/done step markers that worker_RunWorkerCompleted looks for.
        /// </summary>
        private static async void UpdateVersion()
        {
            try
            {
                // The version is read from the local Settings table at this point, so it is
                // whatever value the SQL step or copied files left there.
                var clientIdAndVer = GetClinetIdAndVersion();
                HttpClient client = new HttpClient();
                var valueObj = new
                {
                    CustomerId = clientIdAndVer.Item1,
                    Version = clientIdAndVer.Item2
                };

                HttpResponseMessage response = await client.PostAsJsonAsync(ConfigurationManager.AppSettings["serialsServerUrl"] + "/api/customer/changeVersionNumber", valueObj);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsAsync<bool>();
                done = true;
                Application.Current.Properties["CurrentStep"] = "Done";
                Application.Current.Properties["CurrentStepAction"] = "done";
            }
            catch (Exception ex)
            {
                // On failure the step markers record Done/error and done is cleared; because the
                // method is async void, the rethrown exception does not reach the caller's try
                // block.
                Application.Current.Properties["CurrentStep"] = "Done";
                Application.Current.Properties["CurrentStepAction"] = "error";
                done = false;
                throw ex;
            }
        }

        /// <summary>
        /// Reads the Version and IDClient values from the local Settings table, each on its own
        /// connection, and returns them as (IDClient, version); a missing row leaves that item as
        /// an empty string.
        /// </summary>
        static Tuple<string, string> GetClinetIdAndVersion()
        {
            try
            {
                var version = "";
                var IDClient = "";
                using (SqlConnection conlocal = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalDB"]))
                {
                    conlocal.Open();
                    var getVerForIDClient = new SqlCommand("select [Value] from Settings where [Key] = 'Version'", conlocal);
                    SqlDataReader resVer = getVerForIDClient.ExecuteReader();
                    if (resVer.Read())
                    {
                        version = resVer[0].ToString();
                    }
                }
                using (SqlConnection conlocal = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalDB"]))
                {
                    var getVerForIDClient = new SqlCommand("select [Value] from Settings where [Key] = 'IDClient'", conlocal);
                    conlocal.Open();
                    SqlDataReader resVer = getVerForIDClient.ExecuteReader();
                    if (resVer.Read())
                    {
                        IDClient = resVer[0].ToString();
                    }
                }
                return new Tuple<string, string>(IDClient, version);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Wraps the two paths as DirectoryInfo objects and copies the whole source tree over the
        /// target; any failure marks the InstallUpdates step as failed and is rethrown.
        /// </summary>
        public void Copy(string sourceDirectory, string targetDirectory)
        {
            try
            {
                DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
                DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

                CopyAll(diSource, diTarget);
            }
            catch (Exception ex)
            {
                ManageStepsStyles("InstallUpdates", "error");
                throw ex;
            }
        }

        /// <summary>
        /// Recursively copies every file and subfolder from source into target, overwriting files
        /// of the same name; files already in the target that the source lacks are left in place.
        /// </summary>
        public void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists, so copying onto an
                // existing installation is allowed.
                Directory.CreateDirectory(target.FullName);


                // Copy each file into the new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    fi.CopyTo(System.IO.Path.Combine(target.FullName, fi.Name), true);
                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    DirectoryInfo nextTargetSubDir =
                        target.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir);
                }
            }
            catch (Exception)
            {
                ManageStepsStyles("InstallUpdates", "error");
                throw;
            }

        }

        /// <summary>
        /// Lists the name of every database on the server named by connectionStringLocalServerDB;
        /// SQLInstall uses the list to decide whether a DBTAccounting database exists.
        /// </summary>
        public static List<string> GetDatabaseList()
        {
            try
            {
                var result = new List<string>();
                using (var connection = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalServerDB"]))
                {
                    connection.Open();

                    using (var command = new SqlCommand("SELECT name from sys.databases", connection))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            result.Add(reader[0].ToString());
                }


                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks the server's checkValidity endpoint whether this customer and version may update,
        /// and returns (isValid, code, updateUrl) read from the JSON reply.
        /// </summary>
        private async Task<Tuple<bool, int, string>> CheckValidity()
        {
            try
            {
                Application.Current.Properties["CurrentStep"] = "CheckValidity";
                Application.Current.Properties["CurrentStepAction"] = "start";
                // GetDatabaseList runs first, so an unreachable local server fails this check
                // before any request is sent.
                var list = GetDatabaseList();
                var Version = "";
                var IDClient = "";
                using (SqlConnection conlocal = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalDB"]))
                {
                    var getVerForIDClient = new SqlCommand("select [Value] from Settings where [Key] = 'Version'", conlocal);
                    conlocal.Open();
                    SqlDataReader resVer = getVerForIDClient.ExecuteReader();
                    if (resVer.Read())
                    {
                        Version = resVer[0].ToString();
                    }
                }

                using (SqlConnection conlocal = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalDB"]))
                {
                    var getVerForIDClient = new SqlCommand("select [Value] from Settings where [Key] = 'IDClient'", conlocal);
                    conlocal.Open();
                    SqlDataReader resVer = getVerForIDClient.ExecuteReader();
                    if (resVer.Read())
                    {
                        IDClient = resVer[0].ToString();
                    }
                }

                HttpClient client = new HttpClient();
                var valueObj = new
                {
                    CustomerId = IDClient,
                    Version = Version
                };
                HttpResponseMessage response = await client.PostAsJsonAsync(ConfigurationManager.AppSettings["serialsServerUrl"] + "/api/customer/checkValidity", valueObj);
                response.EnsureSuccessStatusCode();

                JObject responseObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                client.Dispose();
                // The three JSON fields are required: a missing field makes the indexer return
                // null and ToString throw, and a non-boolean or non-integer value makes the Parse
                // call throw; install_Click1 treats code -1 as already up to date.
                return new Tuple<bool, int, string>(bool.Parse(responseObject["isValid"].ToString()), int.Parse(responseObject["code"].ToString()), responseObject["updateUrl"].ToString());
            }
            catch (Exception ex)
            {
                // Any failure, network or parsing, marks CheckValidity as failed both in the
                // shared step markers and in the UI before the exception reaches install_Click1.
                Application.Current.Properties["CurrentStep"] = "CheckValidity";
                Application.Current.Properties["CurrentStepAction"] = "error";
                ManageStepsStyles("CheckValidity", "error");
                throw ex;
            }
        }

        /// <summary>
        /// Extracts every file entry of the archive under outFolder, keeping the entry's relative
        /// path, and sets ExtractZipFileSuccess after each file written.
        /// </summary>
        public void ExtractZipFile(string archiveFilenameIn, string outFolder)
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);
                foreach (ZipEntry zipEntry in zf)
                {

                    // Folder entries are skipped because each file's parent folders are created
                    // from its own path just below.
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    String entryFileName = zipEntry.Name;

                    // A fresh 4,096-byte buffer per entry is the chunk size StreamUtils.Copy uses
                    // while writing the file.
                    byte[] buffer = new byte[4096];
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    // The entry name is joined to outFolder as it stands, so an entry named
                    // Program/app.dll lands in outFolder\Program\app.dll.
                    String fullZipToPath = Path.Combine(outFolder, entryFileName);
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // Unzip file in buffered chunks.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                    ExtractZipFileSuccess = true;
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block runs on both success and failure, so the archive file is
                // released before worker_DoWork tries to delete it.
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }

        /// <summary>
        /// Runs the given SQL text through the connectionStringLocalDB connection once for every
        /// server database whose name contains DBTAccounting; when no name matches, nothing runs
        /// and no error is raised.
        /// </summary>
        private void SQLInstall(string query)
        {
            try
            {
                var list = GetDatabaseList();
                foreach (var item in list)
                {
                    if (item.Contains("DBTAccounting"))
                    {
                        using (SqlConnection conlocal = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalDB"]))
                        {
                            SqlCommand cmd = new SqlCommand(query, conlocal);
                            conlocal.Open();
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed query marks the DatabaseUpdate step as failed before the exception is
                // passed on to worker_DoWork.
                ManageStepsStyles("DatabaseUpdate", "error");
                throw ex;
            }
        }

        #region
        /// <summary>
        /// Runs the file backup and then the database backup through UpdateManager1, returning
        /// false as soon as either reports failure, so the database is not backed up if the file
        /// backup fails.
        /// </summary>
        private bool Backup()
        {
            try
            {
                Application.Current.Properties["CurrentStep"] = "Backup";
                Application.Current.Properties["CurrentStepAction"] = "start";

                if (!UpdateManager1.BackUpFiles())
                {
                    return false;
                }

                if (!UpdateManager1.BackUpDB(ConfigurationManager.AppSettings["trustLocalServerUrl"],
                   ConfigurationManager.AppSettings["connectionStringLocalDB"], envPath))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion

        private async void cancelUpdate_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Changes the look of one progress step: "start" recolours its label, "done" shows a check
        /// icon and fills its bar, and "error" shows a cross; unknown names or actions change
        /// nothing.
        /// </summary>
        private async void ManageStepsStyles(string elementName, string action)
        {
            // Being async void, each call returns to its caller at the first await, so "start" and
            // "done" changes appear about one second later, while most "error" changes happen at
            // once.
            switch (elementName)
            {
                case "CheckValidity":
                    switch (action)
                    {
                        case "start":
                            await Task.Delay(1000);
                            CheckValidityStep.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6237A");
                            break;
                        case "done":
                            await Task.Delay(1000);
                            CheckValidityStep.Icon = FontAwesomeIcon.CheckCircle;
                            CheckValidityProgress.Value = 100;
                            break;
                        case "error":
                            CheckValidityStep.Icon = FontAwesomeIcon.Remove;
                            break;
                        default:
                            break;
                    }
                    break;
                case "Backup":
                    switch (action)
                    {
                        case "start":
                            await Task.Delay(1000);
                            BackupStep.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6237A");
                            break;
                        case "done":
                            await Task.Delay(1000);
                            BackupStep.Icon = FontAwesomeIcon.CheckCircle;
                            BackupProgress.Value = 100;
                            break;
                        case "error":
                            BackupStep.Icon = FontAwesomeIcon.Remove;
                            break;
                        default:
                            break;
                    }
                    break;
                case "DFiles":
                    switch (action)
                    {
                        case "start":
                            await Task.Delay(1000);
                            DFilesStep.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6237A");
                            break;
                        case "done":
                            await Task.Delay(1000);
                            DFilesStep.Icon = FontAwesomeIcon.CheckCircle;
                            DFilesProgress.Value = 100;
                            break;
                        case "error":
                            DFilesStep.Icon = FontAwesomeIcon.Remove;
                            break;
                        default:
                            break;
                    }

                    break;
                case "ExFiles":
                    switch (action)
                    {
                        case "start":
                            await Task.Delay(1000);
                            ExFilesStep.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6237A");
                            break;
                        case "done":
                            await Task.Delay(1000);
                            ExFilesStep.Icon = FontAwesomeIcon.CheckCircle;
                            ExFilesProgress.Value = 100;
                            break;
                        case "error":
                            ExFilesStep.Icon = FontAwesomeIcon.Remove;
                            break;
                        default:
                            break;
                    }

                    break;
                case "InstallUpdates":
                    switch (action)
                    {
                        case "start":
                            await Task.Delay(1000);
                            InstallUpdatesStep.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6237A");
                            break;
                        case "done":
                            await Task.Delay(1000);
                            InstallUpdatesStep.Icon = FontAwesomeIcon.CheckCircle;
                            InstallUpdatesProgress.Value = 100;
                            break;
                        case "error":
                            // Unlike the other steps, the InstallUpdates error icon also waits one
                            // second before it is shown.
                            await Task.Delay(1000);
                            InstallUpdatesStep.Icon = FontAwesomeIcon.Remove;
                            break;
                        default:
                            break;
                    }

                    break;
                case "ExecutingExecutable":
                    switch (action)
                    {
                        case "start":
                            await Task.Delay(1000);
                            ExecutingExecutableStep.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6237A");
                            break;
                        case "done":
                            await Task.Delay(1000);
                            ExecutingExecutableStep.Icon = FontAwesomeIcon.CheckCircle;
                            ExecutingExecutableProgress.Value = 100;
                            break;
                        case "error":
                            ExecutingExecutableStep.Icon = FontAwesomeIcon.Remove;
                            break;
                        default:
                            break;
                    }
                    break;
                case "DatabaseUpdate":
                    switch (action)
                    {
                        case "start":
                            await Task.Delay(1000);
                            DatabaseUpdateStep.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6237A");
                            break;
                        case "done":
                            await Task.Delay(1000);
                            DatabaseUpdateStep.Icon = FontAwesomeIcon.CheckCircle;
                            DatabaseUpdateProgress.Value = 100;
                            break;
                        case "error":
                            DatabaseUpdateStep.Icon = FontAwesomeIcon.Remove;
                            break;
                        default:
                            break;
                    }

                    break;
                case "Done":
                    switch (action)
                    {
                        case "start":
                            await Task.Delay(1000);
                            DoneStep.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6237A");
                            break;
                        case "done":
                            await Task.Delay(1000);
                            DoneStep.Icon = FontAwesomeIcon.CheckCircle;
                            // The extra one-second wait after the Done check icon has no visible
                            // effect, since no caller waits on this method.
                            await Task.Delay(1000);
                            break;
                        case "error":
                            DoneStep.Icon = FontAwesomeIcon.Remove;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns two flags, index 0 for the internet connection and index 1 for administrator
        /// rights, each 1 when the check passes and 0 when it fails.
        /// </summary>
        int[] checkingStep() // 0 == false 1 == true
        {
            return new int[] {
                IsConnectedToInternet() == true ? 1 : 0,
                IsRunAsAdministrator() == true ? 1 : 0
            };
        }

        #region
        /// <summary>
        /// Runs the checks and backup on the UI thread, then hands the download and install stages
        /// to a BackgroundWorker; any exception before that point is appended to log.txt and
        /// reported with a generic failure message.
        /// </summary>
        private async void install_Click1(object sender, RoutedEventArgs e)
        {
            try
            {

                int[] checkingTheStep = checkingStep();

                // The internet check comes before the administrator check, so a user missing both
                // sees only the connection message.
                if (checkingTheStep[0] == 0)
                {
                    MessageBox.Show("الرجاء التأكد من الاتصال بالانترنت قبل البدء بالتحديث");
                    return;
                }
                if (checkingTheStep[1] == 0)
                {
                    MessageBox.Show("الرجاء إعادة تشغيل البرنامج بصلاحيات administrator");
                    return;
                }

                ManageStepsStyles("CheckValidity", "start");
                // Turns off the HTTP 100-Continue handshake for requests made after this point, so
                // POST bodies are sent without waiting for an interim reply.
                ServicePointManager.Expect100Continue = false;
                install.IsEnabled = false;
                Tuple<bool, int, string> checkValidityResult = await CheckValidity();
                var checkValidity = checkValidityResult.Item1;
                // A valid reply keeps the package address for the worker; an invalid one stops
                // here, with code -1 meaning the system is already up to date and any other code
                // meaning the update period has ended.
                if (checkValidity == true)
                {
                    updateUrl = checkValidityResult.Item3;
                    Application.Current.Properties["CurrentStep"] = "CheckValidity";
                    Application.Current.Properties["CurrentStepAction"] = "done";
                    ManageStepsStyles("CheckValidity", "done");
                }
                else
                {

                    Application.Current.Properties["CurrentStep"] = "CheckValidity";
                    Application.Current.Properties["CurrentStepAction"] = "error";
                    ManageStepsStyles("CheckValidity", "error");
                    if (checkValidityResult.Item2 == -1)
                    {
                        MessageBox.Show("النظام الخاص بك محدث.");
                        return;
                    }
                    MessageBox.Show("انتهت مدة التحديثات المخصصة للبرنامج، يرجى التواصل مع شركة المثال للبرمجيات للتجديد.");
                    return;
                }

                ManageStepsStyles("Backup", "start");
                // The space check runs before any backup is written, so a full drive stops the
                // update with nothing changed.
                if (!checkSpaceFoBackUp())
                {
                    Application.Current.Properties["CurrentStep"] = "Backup";
                    Application.Current.Properties["CurrentStepAction"] = "error";
                    ManageStepsStyles("Backup", "error");
                    MessageBox.Show("لا يوجد مساحة للنسخ الاحتياطي .");
                    return;
                }
                if (!Backup())
                {
                    Application.Current.Properties["CurrentStep"] = "Backup";
                    Application.Current.Properties["CurrentStepAction"] = "error";
                    ManageStepsStyles("Backup", "error");
                    MessageBox.Show("حدث خظا اثناء النسخ الاحتياطي, الرجاء المحاولة مرة اخرى.");
                    return;
                }


                Application.Current.Properties["CurrentStep"] = "Backup";
                Application.Current.Properties["CurrentStepAction"] = "done";
                ManageStepsStyles("Backup", "done");


                // The worker runs worker_DoWork on a pool thread; its ProgressChanged and
                // RunWorkerCompleted events come back on the UI thread that created it, so only
                // those handlers should touch the window.
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
                worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
                worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText("log.txt", builder.ToString());
                builder.Clear();
                MessageBox.Show("فشل في التحديث ،الرجاء المحاولة لاحقاً");
            }

        }

        /// <summary>
        /// Removes leftover update files, then chooses the closing message from the Done/done
        /// markers, storageError and done; an exception thrown by worker_DoWork is not read from
        /// e.Error here.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (Directory.Exists("..\\..\\wwwroot\\Update"))
            {
                Directory.Delete("..\\..\\wwwroot\\Update", true);
            }
            if (Directory.Exists("..\\..\\wwwroot\\Update\\Query.txt"))
            {
                Directory.Delete("..\\..\\wwwroot\\Update\\Query.txt", true);
            }
            if (Directory.Exists("..\\..\\wwwroot\\Update.zip"))
            {
                Directory.Delete("..\\..\\wwwroot\\Update.zip", true);
            }
            // Success needs both the markers set by UpdateVersion and the done flag; if the
            // markers are not Done/done, a storage error shows the space message, and otherwise
            // the failure message appears only when done is false.
            if (!(Application.Current.Properties["CurrentStep"].ToString() == "Done" && Application.Current.Properties["CurrentStepAction"].ToString() == "done"))
            {
                if (storageError == true)
                {
                    MessageBox.Show("لا يوجد مساحة كافية لتحميل التحديثات .");
                    return;
                }
                if (done == false)
                {
                    MessageBox.Show("فشل في التحديث ، الرجاء المحاولة لاحقاً ");
                }
            }
            else if (done == true)
            {
                MessageBox.Show(" تم التحديث بنجاح ");
            }
        }

        /// <summary>
        /// Maps the worker's step numbers to step names: 1 download, 2 extraction, 3 script, 4
        /// database, 5 file install, 6 version report; the UserState text is passed on as the
        /// action.
        /// </summary>
        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case 1:
                    ManageStepsStyles("DFiles", e.UserState.ToString());
                    break;
                case 2:
                    ManageStepsStyles("ExFiles", e.UserState.ToString());
                    break;
                case 3:
                    ManageStepsStyles("ExecutingExecutable", e.UserState.ToString());
                    break;
                case 4:
                    ManageStepsStyles("DatabaseUpdate", e.UserState.ToString());
                    break;
                case 5:
                    ManageStepsStyles("InstallUpdates", e.UserState.ToString());
                    break;
                case 6:
                    ManageStepsStyles("Done", e.UserState.ToString());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the update stages in a fixed order, each reporting start and then done or error
        /// through its step number; every stage except the download size check rethrows after
        /// logging, which ends the worker and skips later stages.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            // All update paths are relative to the current working directory, two levels up from
            // it; old Update folders and packages are cleared so extraction starts from an empty
            // folder.
            if (!Directory.Exists("..\\..\\wwwroot"))
            {
                // Try to create the directory.
                Directory.CreateDirectory("..\\..\\wwwroot");
            }
            else
            {
                if (Directory.Exists("..\\..\\wwwroot\\Update"))
                {
                    Directory.Delete("..\\..\\wwwroot\\Update", true);
                }
                if (Directory.Exists("..\\..\\wwwroot\\Update\\Query.txt"))
                {
                    Directory.Delete("..\\..\\wwwroot\\Update\\Query.txt", true);
                }
                if (Directory.Exists("..\\..\\wwwroot\\Update.zip"))
                {
                    Directory.Delete("..\\..\\wwwroot\\Update.zip", true);
                }
            }

            (sender as System.ComponentModel.BackgroundWorker).ReportProgress(1, "start");

            #region
            try
            {
                using (var client = new WebClient())
                {
                    // TLS 1.0, 1.1 and 1.2 are enabled process-wide before the first request to
                    // the package address.
                    ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Tls |
                    SecurityProtocolType.Tls11 |
                    SecurityProtocolType.Tls12;
                    // The first request is made only to read the response headers; Content-Length
                    // gives the package size in bytes, and a missing header becomes 0.
                    client.OpenRead(updateUrl);
                    long responseLength = Convert.ToInt64(client.ResponseHeaders["Content-Length"]);
                    if (!checkSpaceForDownload(responseLength))
                    {
                        (sender as System.ComponentModel.BackgroundWorker).ReportProgress(1, "error");
                        // The return ends the worker without an exception, and the completion
                        // handler then shows the storage message because of this flag.
                        storageError = true;
                        return;
                    }
                    client.DownloadFile(new Uri(updateUrl), "..\\..\\wwwroot\\Update.zip");
                    client.Dispose();
                }

            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText("log.txt", builder.ToString());
                builder.Clear();
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(1, "error");
                throw ex;
            }


            // A missing package only reports an error here; work goes on, and the extraction stage
            // below then throws when it cannot open the file.
            if (File.Exists("..\\..\\wwwroot\\Update.zip"))
            {
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(1, "done");
            }
            else
            {
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(1, "error");
            }
            #endregion

            #region
            try
            {
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(2, "start");
                // The package is deleted right after extraction, so only the extracted Update
                // folder is kept for the later stages.
                ExtractZipFile("..\\..\\wwwroot\\Update.zip", "..\\..\\wwwroot\\Update");

                if (File.Exists("..\\..\\wwwroot\\Update.zip"))
                {
                    File.Delete("..\\..\\wwwroot\\Update.zip");
                }

                if (ExtractZipFileSuccess == true)
                {
                    (sender as System.ComponentModel.BackgroundWorker).ReportProgress(2, "done");
                }
                else
                {
                    (sender as System.ComponentModel.BackgroundWorker).ReportProgress(2, "error");
                }
            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText("log.txt", builder.ToString());
                builder.Clear();
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(2, "error");
                throw ex;
            }
            #endregion

            #region
            try
            {
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(3, "start");
                // This script path is absolute while the extraction folder is relative to the
                // working directory, so the script is found only when both point at the same
                // Update folder; with no script, RunPowerShellCommand still returns true.
                var fileWithSql = @"C:\inetpub\wwwroot\Trust\wwwroot\Update\cmd.ps1";
                if (RunPowerShellCommand(fileWithSql))
                {
                    (sender as System.ComponentModel.BackgroundWorker).ReportProgress(3, "done");
                }
                else
                {
                    (sender as System.ComponentModel.BackgroundWorker).ReportProgress(3, "error");
                    return;
                }
            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText("log.txt", builder.ToString());
                builder.Clear();
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(3, "error");
                throw ex;
            }
            #endregion

            var sourceDirectory = "..\\..\\wwwroot\\Update\\Program";
            var targetDirectory = "..\\..\\";
            var queryPath = "..\\..\\wwwroot\\Update\\Query.txt";



            #region
            try
            {
                // Only the first process named dotnet is killed, before the SQL runs and the
                // program files are replaced.
                var pname = Process.GetProcessesByName("dotnet");
                if (pname.Length != 0)
                    pname[0].Kill();
                // Query.txt is optional: without it step 4 reports nothing and the worker goes
                // straight to the file install.
                if (File.Exists(queryPath))
                {
                    (sender as System.ComponentModel.BackgroundWorker).ReportProgress(4, "start");
                    using (TextReader tr = new StreamReader(queryPath))
                    {
                        var sqlQuery = tr.ReadToEnd();
                        SQLInstall(sqlQuery);
                    }
                    if (File.Exists(queryPath))
                    {
                        File.Delete(queryPath);
                    }

                    (sender as System.ComponentModel.BackgroundWorker).ReportProgress(4, "done");
                }


            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText("log.txt", builder.ToString());
                builder.Clear();
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(4, "error");
                throw ex;
            }
            #endregion

            #region
            try
            {

                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(5, "start");
                // The ClientApp folder in the target is deleted first so files dropped from the
                // new package do not remain; other existing files are only overwritten.
                if (Directory.Exists("..\\..\\ClientApp"))
                {
                    Directory.Delete("..\\..\\ClientApp", true);
                }

                Copy(sourceDirectory, targetDirectory);
                // The three-second pauses give the UI time to show the step change, since
                // ManageStepsStyles delays its own updates by one second.
                Thread.Sleep(3000);
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(5, "done");
                Thread.Sleep(3000);
            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText("log.txt", builder.ToString());
                builder.Clear();
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(5, "error");
                throw ex;
            }
            #endregion

            #region
            try
            {
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(6, "start");
                // UpdateVersion is async void and is not awaited, so the Update folder is deleted
                // and the step reported while the server call may still be running; its markers
                // are read later in worker_RunWorkerCompleted.
                UpdateVersion();
                Directory.Delete("..\\..\\wwwroot\\Update", true);
                Thread.Sleep(3000);
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(6, "done");
                Thread.Sleep(3000);
            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText("log.txt", builder.ToString());
                builder.Clear();
                (sender as System.ComponentModel.BackgroundWorker).ReportProgress(6, "error");
                throw ex;
            }
            #endregion

        }






        #endregion
    }
}
