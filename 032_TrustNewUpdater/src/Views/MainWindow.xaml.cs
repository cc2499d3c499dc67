/*
 * Runs an in-place update of a locally installed web application from a WPF window. The install
 * button checks for an internet connection and administrator rights. It then posts the client id
 * and version, read from the local Settings table, to a validity endpoint that answers with a
 * download URL, checks free space on C:, and runs a backup. The remaining work goes to a
 * BackgroundWorker: download a zip into a relative wwwroot folder, extract it, start a PowerShell
 * script, run an optional SQL script, copy program files over the installation, and report the new
 * version. Each stage reports progress 1 to 6 with "start", "done" or "error", and
 * ManageStepsStyles turns that into icon and colour changes. Step status is also kept in
 * Application.Current.Properties and in the static done and storageError flags, which the
 * completion handler reads to choose its final message.
 */
using FontAwesome.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
namespace TrustNewUpdater.Views
{
    public partial class mainWindow : Window
    {
        #region 
        #region Properties
        /// <summary>
        /// Read only by the Loaded handler: when true at load time, the window shows a please-wait
        /// message.
        /// </summary>
        public bool AppNeedUpdate = false;

        private static readonly string connectionStringSerialsDB = "Data Source=sql.serials.example;Initial Catalog=SerialsDb;User Id=<db-user>;Password=<db-password>";



        /// <summary>
        /// Root of the installed application: the backup space estimate sums every file under it,
        /// and Backup passes it to the database backup call.
        /// </summary>
        private static readonly string envPath = @"C:\inetpub\wwwroot\Trust\";

        /// <summary>
        /// Set true only when ExtractZipFile returns without an exception; the worker reads it to
        /// report step 2 as done or error.
        /// </summary>
        private bool ExtractZipFileSuccess = false;
        /// <summary>
        /// Static because worker_DoWork reads it on the worker thread; install_Click1 must assign
        /// it from the validity response before the worker starts.
        /// </summary>
        private static string updateUrl = "";
        /// <summary>
        /// Becomes true only when UpdateVersion gets a successful response; the completion handler
        /// uses it to choose between the success and failure messages.
        /// </summary>
        private static bool done = false;
        /// <summary>
        /// Set by the worker when the download would not fit on C:; the completion handler checks
        /// it first so the user gets the space message rather than the generic failure.
        /// </summary>
        private static bool storageError = false;

        #endregion

        #region Check Connectivity
        /// <summary>
        /// Win32 call in wininet.dll that reports whether the system believes it has an internet
        /// connection; Description receives connection-type flags.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        private static bool IsConnectedToInternet()
        {
            int Desc;
            // The flags written to Desc are ignored; only the boolean result is used, through
            // checkingStep.
            return InternetGetConnectedState(out Desc, 0);
        }
        #endregion

        #region spaceStorage
        public string ConnectedStatus { get; set; }

        // [Check backup Files Size] 
        decimal calculateBackupFilesSize()
        {
            // Returns the total size in bytes of every file under envPath, subfolders included.
            // For example, files of 1,000 and 2,500 bytes give 3,500. A missing envPath makes the
            // enumeration throw, and the exception is rethrown.
            try
            {
                decimal filesSize = new decimal();


                DirectoryInfo di = new DirectoryInfo(envPath);
                // Sum over FileInfo.Length gives a long, which widens to decimal when assigned.
                filesSize = di.EnumerateFiles("*", SearchOption.AllDirectories).Sum(fi => fi.Length);
                Console.WriteLine(filesSize.ToString());
                return filesSize;

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Estimates the size of the DBTAccounting database in bytes, using the connection string
        /// in the connectionStringLocalDB app setting; checkSpaceFoBackUp adds the result to the
        /// file total.
        /// </summary>
        decimal calculateBackupDataBaseSize()
        {
            try
            {

                decimal DbSize = new decimal();
                // sp_spaceused with @updateusage = 'true' refreshes usage counts first. It returns
                // two result sets: the database summary, then a row whose first column is the
                // reserved size as text such as "2048 KB".
                var queryString = "USE DBTAccounting    EXEC sp_spaceused @updateusage = 'true'";
                using (var con = new SqlConnection((ConfigurationManager.AppSettings["connectionStringLocalDB"])))
                {


                    SqlCommand cmdtemp = new SqlCommand(queryString, con);
                    con.Open();
                    SqlDataReader sqldr = cmdtemp.ExecuteReader();
                    while (sqldr.Read())
                    {
                        // After the first row of the first set, NextResult moves to the second
                        // set. The inner loop consumes it, so the next outer Read finds nothing
                        // and the loop ends. With no second set, DbSize stays 0.
                        if (sqldr.NextResult())
                        {
                            while (sqldr.Read())
                            {
                                // Strips the " KB" suffix and converts to bytes: "2048 KB" becomes
                                // 2048 * 1024 = 2,097,152. The parse follows the current culture's
                                // number format.
                                DbSize = (decimal.Parse(sqldr[0].ToString().Replace(" KB", "")) * 1024);

                            }
                        }

                    }
                }

                Console.WriteLine(DbSize.ToString());
                return DbSize;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// True only when database size plus file size is strictly less than the free space
        /// available to the user on C:. For example, 2 GB plus 3 GB against 4 GB free returns
        /// false. Any failure in the size calculations propagates to the caller.
        /// </summary>
        bool checkSpaceFoBackUp()
        {

            try
            {
                DriveInfo c = new DriveInfo(@"C:\");
                decimal free = (Decimal)c.AvailableFreeSpace;
                Console.WriteLine(free.ToString());
                if (((calculateBackupDataBaseSize() + calculateBackupFilesSize()) < free))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Compares the announced download size in bytes with the free space on C:; equal sizes
        /// fail. A missing Content-Length header converts to 0, so the check then passes.
        /// </summary>
        bool checkSpaceForDownload(long downloadedFileSize)
        {
            try
            {
                DriveInfo c = new DriveInfo(@"C:\");
                decimal free = (Decimal)c.AvailableFreeSpace;
                if (downloadedFileSize < free)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Called from the constructor after InitializeComponent, so Title already holds the XAML
        /// value when the versionNumber app setting is appended to it.
        /// </summary>
        void AddVersionNumber()
        {

            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Title = Title + "     v." + ConfigurationManager.AppSettings["versionNumber"];

        }

        /// <summary>
        /// Centres the window in the work area, which excludes the taskbar, and shows the waiting
        /// message when AppNeedUpdate is set.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                double height = System.Windows.SystemParameters.WorkArea.Height;
                double width = System.Windows.SystemParameters.WorkArea.Width;
                // Example: a work-area height of 1040 and a window height of 600 give Top = (1040
                // - 600) / 2 = 220.
                this.Top = ((height) - (this.Height)) / 2;

                this.Left = ((width) - (this.Width)) / 2;
                if (AppNeedUpdate)
                {
                    MessageBox.Show("يرجى الانتظار يتم حاليا تحديث البرنامج ");
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        /// Posts the client id and version to the serialsServerUrl setting plus
        /// "/api/setting/CheckingUpdateAvailability" and returns the boolean in the response body.
        /// A non-success status throws from EnsureSuccessStatusCode.
        /// </summary>
        public async Task<bool> CheckingUpdateAvailability()
        {
            try
            {
                var clientIdAndVersion = GetClinetIdAndVersion();
                HttpClient client = new HttpClient();

                // Item1 of the tuple is the client id and Item2 the version, so the id is the
                // first constructor argument.
                k<string, string> getVersion = new k<string, string>(clientIdAndVersion.Item1, clientIdAndVersion.Item2);
                HttpResponseMessage response = await client.PostAsJsonAsync(ConfigurationManager.AppSettings["serialsServerUrl"] + "/api/setting/CheckingUpdateAvailability", getVersion);
                response.EnsureSuccessStatusCode();
                bool isUpToDate = await response.Content.ReadAsAsync<bool>();
                return isUpToDate;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Starts powershell.exe with no profile and a bypassed execution policy to run the given
        /// script in a hidden window, requesting elevation. It returns true when the file is
        /// missing as well as when the process starts.
        /// </summary>
        public bool RunPowerShellCommand(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    Process run = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.FileName = "powershell.exe";
                    startInfo.Arguments = "-NoProfile -ExecutionPolicy ByPass -File \"" + filePath + "\"";

                    // The runas verb asks the shell to start the process elevated, which can bring
                    // up a UAC prompt.
                    startInfo.Verb = "runas";
                    run.StartInfo = startInfo;
                    // Start returns as soon as the process launches; the script runs alongside the
                    // worker's following steps and its exit code is never read.
                    run.Start();
                    return true;
                }
                return true;
            }
            catch (Exception)
            {

                // On a failed start, for example when elevation is declined, the step is marked
                // with an error icon and the shared step state is set before the exception is
                // rethrown to the worker.
                ManageStepsStyles("ExecutingExecutable", "error");
                Application.Current.Properties["CurrentStep"] = "ExecutingExecutable";
                Application.Current.Properties["CurrentStepAction"] = "error";
                throw;
            }
        }
        /// <summary>
        /// With UAC enabled, membership in the built-in Administrators role counts only when the
        /// process token is elevated, so this is false for an admin user running unelevated.
        /// </summary>
        private bool IsRunAsAdministrator()
        {
            var wi = WindowsIdentity.GetCurrent();
            var wp = new WindowsPrincipal(wi);

            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// Reports the installed client id and version to the serialsServerUrl setting plus
        /// "api/customer/changeVersionNumber". Only a successful response sets done and the
        /// Done/done step state that the completion handler treats as success. It is async void, so
        /// the caller continues without waiting for the response.
        /// </summary>
        static async void UpdateVersion()
        {
            try
            {
                var clientIdAndVersion = GetClinetIdAndVersion();

                HttpClient client = new HttpClient();

                k<string, string> getVersion = new k<string, string>(clientIdAndVersion.Item1, clientIdAndVersion.Item2);
                HttpResponseMessage response = await client.PostAsJsonAsync(ConfigurationManager.AppSettings["serialsServerUrl"] + "api/customer/changeVersionNumber", getVersion);
                response.EnsureSuccessStatusCode();
                bool isUpToDate = await response.Content.ReadAsAsync<bool>();
                done = true;
                Application.Current.Properties["CurrentStep"] = "Done";
                Application.Current.Properties["CurrentStepAction"] = "done";
            }
            catch (Exception ex)
            {
                // On failure the step state records Done/error and done is cleared, so the
                // completion handler shows the failure message.
                Application.Current.Properties["CurrentStep"] = "Done";
                Application.Current.Properties["CurrentStepAction"] = "error";
                done = false;
                throw ex;
            }

        }
        /// <summary>
        /// Reads the Version and IDClient rows of the local Settings table over two separate
        /// connections and returns (client id, version). Either value is an empty string when its
        /// row is absent.
        /// </summary>
        static Tuple<string, string> GetClinetIdAndVersion()
        {
            try
            {
                string ClientVersion = "";
                string ClientIdNumber = "";

                using (SqlConnection connection = new SqlConnection((ConfigurationManager.AppSettings["connectionStringLocalDB"])))
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand("select [Value] from Settings where [Key] = 'Version'", connection);
                    SqlDataReader rdrSetting = cmd.ExecuteReader();
                    if (rdrSetting.Read())
                    {
                        ClientVersion = rdrSetting[0].ToString();
                    }
                }
                using (SqlConnection connection = new SqlConnection((ConfigurationManager.AppSettings["connectionStringLocalDB"])))
                {
                    SqlCommand cmd1 = new SqlCommand("select [Value] from Settings where [Key] = 'IDClient'", connection);
                    connection.Open();
                    SqlDataReader rdrSetting = cmd1.ExecuteReader();
                    if (rdrSetting.Read())
                    {
                        ClientIdNumber = rdrSetting[0].ToString();
                    }
                }
                var Tuble = new Tuple<string, string>(ClientIdNumber, ClientVersion);
                return Tuble;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Wraps CopyAll with DirectoryInfo objects; any failure marks the InstallUpdates step with
        /// an error icon before rethrowing.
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
        /// Recursively copies the source tree into the target, creating folders as needed and
        /// overwriting files of the same name. Target files with no counterpart in the source are
        /// left in place.
        /// </summary>
        public void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                Directory.CreateDirectory(target.FullName);

                // Copy each file into the new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    // Example: Program\app.dll becomes target\app.dll, and Program\bin\x.dll is
                    // handled by the recursive call as target\bin\x.dll.
                    fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    DirectoryInfo nextTargetSubDir =
                        target.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir);
                }
            }
            catch (Exception ex)
            {
                // Because each recursion level catches and rethrows, the error styling is applied
                // once for every level the exception passes through.
                ManageStepsStyles("InstallUpdates", "error");
                throw;
            }
        }
        /// <summary>
        /// Maps a step name and an action to visual changes on that step's controls. "start" paints
        /// the label pink after one second. "done" shows a check icon and fills the progress bar
        /// after one second. "error" shows a cross icon. Unknown names or actions change nothing.
        /// It is async void, so callers continue while the delays run.
        /// </summary>
        async void ManageStepsStyles(string elementName, string action)
        {
            try
            {
                switch (elementName)
                {
                    case "CheckValidity":
                        switch (action)
                        {
                            case "start":
                                await Task.Delay(1000);
                                CheckValidityStep.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FFE6237A"));
                                break;
                            case "done":
                                await Task.Delay(1000);
                                CheckValidityStep.Icon = FontAwesomeIcon.CheckCircle;
                                CheckValidityProgress.Value = 100;
                                break;
                            case "error":
                                CheckValidityStep.Icon = FontAwesomeIcon.Times;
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
                                BackupStep.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FFE6237A"));
                                break;
                            case "done":
                                await Task.Delay(1000);
                                BackupStep.Icon = FontAwesomeIcon.CheckCircle;
                                BackupProgress.Value = 100;
                                break;
                            case "error":
                                BackupStep.Icon = FontAwesomeIcon.Times;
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
                                DFilesStep.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FFE6237A"));
                                break;
                            case "done":
                                await Task.Delay(1000);
                                DFilesStep.Icon = FontAwesomeIcon.CheckCircle;
                                DFilesProgress.Value = 100;
                                break;
                            case "error":
                                DFilesStep.Icon = FontAwesomeIcon.Times;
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
                                ExFilesStep.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FFE6237A"));
                                break;
                            case "done":
                                await Task.Delay(1000);
                                ExFilesStep.Icon = FontAwesomeIcon.CheckCircle;
                                ExFilesProgress.Value = 100;
                                break;
                            case "error":
                                ExFilesStep.Icon = FontAwesomeIcon.Times;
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
                                InstallUpdatesStep.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FFE6237A"));
                                break;
                            case "done":
                                await Task.Delay(1000);
                                InstallUpdatesStep.Icon = FontAwesomeIcon.CheckCircle;
                                InstallUpdatesProgress.Value = 100;
                                break;
                            // Unlike the other steps, the InstallUpdates error icon also waits one
                            // second before it appears.
                            case "error":
                                await Task.Delay(1000);
                                InstallUpdatesStep.Icon = FontAwesomeIcon.Times;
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
                                ExecutingExecutableStep.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FFE6237A"));
                                break;
                            case "done":
                                await Task.Delay(1000);
                                ExecutingExecutableStep.Icon = FontAwesomeIcon.CheckCircle;
                                ExecutingExecutableProgress.Value = 100;
                                break;
                            case "error":
                                ExecutingExecutableStep.Icon = FontAwesomeIcon.Times;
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
                                DatabaseUpdateStep.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FFE6237A"));
                                break;
                            case "done":
                                await Task.Delay(1000);
                                DatabaseUpdateStep.Icon = FontAwesomeIcon.CheckCircle;
                                DatabaseUpdateProgress.Value = 100;
                                break;
                            case "error":
                                DatabaseUpdateStep.Icon = FontAwesomeIcon.Times;
                                break;
                            default:
                                break;
                        }
                        break;
                    // The final step has no progress bar, so "done" only swaps the icon and then
                    // waits another second.
                    case "Done":
                        switch (action)
                        {
                            case "start":
                                await Task.Delay(1000);
                                DoneStep.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FFE6237A"));
                                break;
                            case "done":
                                await Task.Delay(1000);
                                DoneStep.Icon = FontAwesomeIcon.CheckCircle;
                                await Task.Delay(1000);
                                break;
                            case "error":
                                DoneStep.Icon = FontAwesomeIcon.Times;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Returns [connected, administrator] as 1 or 0; install_Click1 reads index 0 first and
        /// then index 1.
        /// </summary>
        int[] checkingStep() {
            int isConnected = IsConnectedToInternet() ? 1 : 0;
            int isRunAsAdministrator = IsRunAsAdministrator() ? 1 : 0;

            return new int[] { isConnected, isRunAsAdministrator };

        }
        /// <summary>
        /// Lists the name of every database on the server reached through the
        /// connectionStringLocalServerDB setting, which is separate from the
        /// connectionStringLocalDB setting used for queries.
        /// </summary>
        public static List<string> GetDatabaseList()
        {
            try
            {
                List<string> Databases = new List<string>();
                using (SqlConnection conn = new SqlConnection((ConfigurationManager.AppSettings["connectionStringLocalServerDB"])))
                {
                    conn.Open();
                    string query = "SELECT name from sys.databases";
                    using (SqlCommand cmd = new SqlCommand(query, conn))
                    {
                        using (IDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Databases.Add(dr[0].ToString());
                            }
                        }
                    }
                }
                return Databases;

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Records CheckValidity/start and reads the version and client id with the same queries as
        /// GetClinetIdAndVersion. It then posts them to the validity endpoint and returns (isValid,
        /// code, updateUrl) from the JSON reply.
        /// </summary>
        async Task<Tuple<bool, int, string>> CheckValidity()
        {

            try
            {
                Application.Current.Properties["CurrentStep"] = "CheckValidity";
                Application.Current.Properties["CurrentStepAction"] = "start";

                var Databases = GetDatabaseList();
                string ClientVersion = "";
                string ClientIdNumber = "";
                using (SqlConnection connection = new SqlConnection((ConfigurationManager.AppSettings["connectionStringLocalDB"])))
                {
                    SqlCommand cmd = new SqlCommand("select [Value] from Settings where [Key] = 'Version'", connection);
                    connection.Open();
                    SqlDataReader rdrSetting = cmd.ExecuteReader();
                    if (rdrSetting.Read())
                    {
                        ClientVersion = rdrSetting[0].ToString();
                    }
                }
                using (SqlConnection connection = new SqlConnection((ConfigurationManager.AppSettings["connectionStringLocalDB"])))
                {
                    SqlCommand cmd1 = new SqlCommand("select [Value] from Settings where [Key] = 'IDClient'", connection);
                    connection.Open();
                    SqlDataReader rdrSetting = cmd1.ExecuteReader();
                    if (rdrSetting.Read())
                    {
                        ClientIdNumber = rdrSetting[0].ToString();
                    }
                }
                HttpClient client = new HttpClient();

                k<string, string> getVersion = new k<string, string>(ClientIdNumber, ClientVersion);
                HttpResponseMessage response = await client.PostAsJsonAsync("https://api.crm.updates.example/api/customer/checkValidity", getVersion);
                response.EnsureSuccessStatusCode();
                // The reply must be a JSON object containing isValid, code and updateUrl. A
                // missing field makes ToString fail on null, which the catch turns into an error
                // step and a rethrow.
                var responseContent = JObject.Parse(await response.Content.ReadAsStringAsync());

                client.Dispose();
                // Example: {"isValid": true, "code": 0, "updateUrl": "u"} gives (true, 0, "u"). A
                // JSON boolean prints as "True", which bool.Parse accepts because it ignores case.
                return new Tuple<bool, int, string>(bool.Parse(responseContent["isValid"].ToString()), int.Parse(responseContent["code"].ToString()), responseContent["updateUrl"].ToString());


            }
            catch (Exception ex)
            {
                // Any failure here, whether database, HTTP or JSON, leaves the step state at
                // CheckValidity/error and marks the icon before the exception reaches
                // install_Click1's log handler.
                Application.Current.Properties["CurrentStep"] = "CheckValidity";
                Application.Current.Properties["CurrentStepAction"] = "error";
                ManageStepsStyles("CheckValidity", "error");
                throw ex;
            }
        }
        /// <summary>
        /// ExtractToDirectory throws if a file it would write already exists under outFolder, so
        /// the worker deletes the old Update folder first.
        /// </summary>
        public void ExtractZipFile(string archiveFilenameIn, string outFolder)
        {
            try
            {

                ZipFile.ExtractToDirectory(archiveFilenameIn, outFolder);
                ExtractZipFileSuccess = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sends the whole script as one batch through the connectionStringLocalDB setting, once
        /// for each database name on the server that contains "DBTAccounting". With no match it
        /// runs zero times. Being one batch, the script cannot use GO separators.
        /// </summary>
        void SQLInstall(string query)
        {

            try
            {

                var Databases = GetDatabaseList();

                foreach (var Db in Databases)
                {
                    if (Db.Contains("DBTAccounting"))
                    {
                        using (SqlConnection conn = new SqlConnection((ConfigurationManager.AppSettings["connectionStringLocalDB"])))
                        {
                            SqlCommand cmd = new SqlCommand(query, conn);
                            conn.Open();
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ManageStepsStyles("DatabaseUpdate", "error");
                throw ex;
            }
        }
        /// <summary>
        /// Records Backup/start, then backs up files and afterwards the database; the database
        /// backup is skipped when the file backup reports false. Returns true only when both report
        /// success.
        /// </summary>
        bool Backup()
        {
            try
            {
                Application.Current.Properties["CurrentStep"] = "Backup";
                Application.Current.Properties["CurrentStepAction"] = "start";

                if (!UpdateManager1.BackUpFiles())
                {
                    return false;
                }

                if (!UpdateManager1.BackUpDB(ConfigurationManager.AppSettings["trustLocalServerUrl"], ConfigurationManager.AppSettings["connectionStringLocalDB"], envPath))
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

        #region UI Events


        /// <summary>
        /// Ticking the checkbox enables the register button and gives it the pink RGB(227, 22, 111)
        /// background.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            registerBtn.IsEnabled = true;
            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(227, 22, 111));
            registerBtn.Background = brush;
        }

        /// <summary>
        /// Unticking disables the register button and turns it gray.
        /// </summary>
        private void CheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            registerBtn.IsEnabled = false;
            registerBtn.Background = Brushes.Gray;
        }

        /// <summary>
        /// Runs the interactive part of the update: preconditions, the validity check, the space
        /// check and the backup. It then starts the worker that performs download, extraction,
        /// script, database, file copy and version report.
        /// </summary>
        private async void install_Click1(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing connection or missing admin rights shows a message and returns before
                // any step styling changes.
                int[] check = checkingStep();
                if (check[0] == 0)
                {
                    MessageBox.Show("الرجاء التأكد من الاتصال بالانترنت قبل البدء بالتحديث");
                    return;
                }
                if (check[1] == 0)
                {
                    MessageBox.Show("الرجاء إعادة تشغيل البرنامج بصلاحيات administrator");
                    return;
                }
                ManageStepsStyles("CheckValidity", "start");
                // Process-wide: later HTTP posts send their body without first sending an "Expect:
                // 100-continue" header and waiting for the server's reply.
                ServicePointManager.Expect100Continue = false;
                try
                {
                    install.IsEnabled = false;

                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message);
                }
                // Exceptions from CheckValidity skip everything below and land in the outer catch,
                // which logs them and shows a generic failure.
                var isValid = await CheckValidity();
                if (isValid.Item1)
                {
                    // Stored before the worker starts, because worker_DoWork downloads from this
                    // URL.
                    updateUrl = isValid.Item3;
                    Application.Current.Properties["CurrentStep"] = "CheckValidity";
                    Application.Current.Properties["CurrentStepAction"] = "done";

                    ManageStepsStyles("CheckValidity", "done");
                }
                else
                {
                    Application.Current.Properties["CurrentStep"] = "CheckValidity";
                    Application.Current.Properties["CurrentStepAction"] = "error";
                    ManageStepsStyles("CheckValidity", "error");
                    // With isValid false, code -1 shows an already-up-to-date message; any other
                    // code shows a message that the update period has expired.
                    if (isValid.Item2 == -1)
                    {
                        MessageBox.Show("النظام الخاص بك محدث.");
                        return;
                    }
                    else
                    {
                        MessageBox.Show("انتهت مدة التحديثات المخصصة للبرنامج، يرجى التواصل مع شركة المثال للتجديد.");
                        return;
                    }
                }
                ManageStepsStyles("Backup", "start");
                // Checks the combined database and file size against free space on C: before any
                // backup starts.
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
                else
                {
                    Application.Current.Properties["CurrentStep"] = "Backup";
                    Application.Current.Properties["CurrentStepAction"] = "done";
                    ManageStepsStyles("Backup", "done");
                    // The download and install steps run off the UI thread. Because RunWorkerAsync
                    // is called from the UI thread, ProgressChanged and RunWorkerCompleted are
                    // raised back on it. WorkerReportsProgress must be true or ReportProgress
                    // throws.
                    BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
                    worker.DoWork += (worker_DoWork);
                    worker.ProgressChanged += (worker_ProgressChanged);
                    worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                    worker.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {

                // Appends the message and stack trace to log.txt in the current directory without
                // a timestamp, then shows a generic failure message.
                StringBuilder sb = new StringBuilder();
                sb.Append(ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText(@"log.txt", sb.ToString());
                sb.Clear();
                MessageBox.Show("فشل في التحديث ،الرجاء المحاولة لاحقاً");
            }
        }

        private void cancelUpdate_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CheckValidityProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }
        /// <summary>
        /// Removes leftover update files, then chooses the final message from the shared state.
        /// When the state is not Done/done, storageError takes precedence over the failure message.
        /// Exceptions from DoWork are not read from e directly; they show only through that state.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Directory.Exists(@"..\..\wwwroot\Update"))
            {
                Directory.Delete(@"..\..\wwwroot\Update", true);
            }
            if (Directory.Exists(@"..\..\wwwroot\Update\Query.txt"))
            {
                Directory.Delete(@"..\..\wwwroot\Update\Query.txt", true);
            }
            if (File.Exists(@"..\..\wwwroot\Update.zip"))
            {
                File.Delete(@"..\..\wwwroot\Update.zip");
            }
            // The step properties are always set before the worker starts, since CheckValidity
            // writes them at its start, so ToString is not called on a missing value here.
            if (Application.Current.Properties["CurrentStep"].ToString() != "Done" || Application.Current.Properties["CurrentStepAction"].ToString() != "done")
            {
                if (storageError)
                {
                    MessageBox.Show("لا يوجد مساحة كافية لتحميل التحديثات .");
                    return;
                }
                if (!done)
                {
                    MessageBox.Show("فشل في التحديث ، الرجاء المحاولة لاحقاً ");
                    return;
                }
            }
            else
            {
                if (done)
                {
                    MessageBox.Show(" تم التحديث بنجاح ");
                    return;
                }

            }
        }
        /// <summary>
        /// ProgressPercentage carries a step number rather than a percentage: 1 download, 2
        /// extract, 3 script, 4 database, 5 file copy, 6 version report. UserState carries the
        /// action string that is passed on.
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 1)
            {
                ManageStepsStyles("DFiles", e.UserState.ToString());
            }

            if (e.ProgressPercentage == 2)
            {
                ManageStepsStyles("ExFiles", e.UserState.ToString());
            }

            if (e.ProgressPercentage == 3)
            {
                ManageStepsStyles("ExecutingExecutable", e.UserState.ToString());
            }
            if (e.ProgressPercentage == 4)
            {
                ManageStepsStyles("DatabaseUpdate", e.UserState.ToString());
            }
            if (e.ProgressPercentage == 5)
            {
                ManageStepsStyles("InstallUpdates", e.UserState.ToString());
            }
            if (e.ProgressPercentage == 6)
            {
                ManageStepsStyles("Done", e.UserState.ToString());
            }
        }
        /// <summary>
        /// All relative paths resolve against the current directory. The script path is envPath
        /// plus wwwroot\Update, which matches the relative extraction folder only when the current
        /// directory is two levels below envPath.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Creates wwwroot if it is missing; otherwise clears the previous run's Update folder
            // and zip so extraction starts from an empty folder.
            if (!Directory.Exists(@"..\..\wwwroot"))
            {
                Directory.CreateDirectory(@"..\..\wwwroot");
            }
            else
            {
                if (Directory.Exists(@"..\..\wwwroot\Update"))
                {
                    Directory.Delete(@"..\..\wwwroot\Update", true);
                }
                if (Directory.Exists(@"..\..\wwwroot\Update\Query.txt"))
                {
                    Directory.Delete(@"..\..\wwwroot\Update\Query.txt", true);
                }
                if (File.Exists(@"..\..\wwwroot\Update.zip"))
                {
                    File.Delete(@"..\..\wwwroot\Update.zip");
                }
            }
            (sender as BackgroundWorker).ReportProgress(1, "start");
            using (var client = new WebClient())
            {
                try
                {
                    // Process-wide setting that lets HTTPS requests from this point on negotiate
                    // TLS 1.0, 1.1 or 1.2.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    // This first request only reads the response headers to learn the size;
                    // DownloadFile then fetches the file with a second request.
                    client.OpenRead(updateUrl);
                    long bytes_total = Convert.ToInt64(client.ResponseHeaders["Content-Length"]);
                    // On too little space, step 1 is marked as an error and storageError is set.
                    // The worker then ends without an exception, so the completion handler shows
                    // the space message.
                    if (!checkSpaceForDownload(bytes_total))
                    {
                        (sender as BackgroundWorker).ReportProgress(1, "error");
                        storageError = true;
                        return;
                    }
                    client.DownloadFile(updateUrl, @"..\..\wwwroot\Update.zip");
                    client.Dispose();
                }
                catch (Exception ex)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                    File.AppendAllText(@"log.txt", sb.ToString());
                    sb.Clear();
                    (sender as BackgroundWorker).ReportProgress(1, "error");
                    // Rethrowing ends DoWork; the exception goes to RunWorkerCompleted, and none
                    // of the later steps run.
                    throw ex;
                }

                // Success of the download step is judged only by the zip file being present on
                // disk.
                if (File.Exists(@"..\..\wwwroot\Update.zip"))
                {
                    (sender as BackgroundWorker).ReportProgress(1, "done");
                }
                else
                {
                    (sender as BackgroundWorker).ReportProgress(1, "error");
                }
            }
            try
            {
                (sender as BackgroundWorker).ReportProgress(2, "start");
                // Extracts into wwwroot\Update and deletes the zip afterwards;
                // ExtractZipFileSuccess decides whether step 2 shows done or error.
                ExtractZipFile(@"..\..\wwwroot\Update.zip", @"..\..\wwwroot\Update");
                if (File.Exists(@"..\..\wwwroot\Update.zip"))
                {
                    File.Delete(@"..\..\wwwroot\Update.zip");
                }
                if (ExtractZipFileSuccess)
                {
                    (sender as BackgroundWorker).ReportProgress(2, "done");

                }
                else
                {
                    (sender as BackgroundWorker).ReportProgress(2, "error");

                }
            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText(@"log.txt", sb.ToString());
                sb.Clear();
                (sender as BackgroundWorker).ReportProgress(2, "error");
                throw ex;
            }

            try
            {
                (sender as BackgroundWorker).ReportProgress(3, "start");
                // Absolute path to the script inside the extracted folder; it must agree with the
                // relative extraction path.
                string cmdPath = @"C:\inetpub\wwwroot\Trust\wwwroot\Update\cmd.ps1";
                // The script is started without waiting for it to finish, so step 3 is reported
                // done as soon as PowerShell launches.
                if (RunPowerShellCommand(cmdPath))
                {

                    (sender as BackgroundWorker).ReportProgress(3, "done");
                }
                else
                {

                    (sender as BackgroundWorker).ReportProgress(3, "error");
                    return;
                }

            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText(@"log.txt", sb.ToString());
                sb.Clear();
                (sender as BackgroundWorker).ReportProgress(3, "error");
                throw ex;
            }

            #region Database Script Installation
            string SourceFolder = @"..\..\wwwroot\Update\Program";
            string DestinationFolder = @"..\..\";
            var sqlQueryTextFileDirectory = @"..\..\wwwroot\Update\Query.txt";
            try
            {
                // Only the first process named "dotnet" that is found is terminated; any others
                // keep running.
                Process[] processes = Process.GetProcessesByName("dotnet");
                if (processes.Length > 0)
                {
                    processes[0].Kill();
                }

                // The database step is optional: without Query.txt, step 4 receives no progress
                // report and its icon stays unchanged.
                if (File.Exists(sqlQueryTextFileDirectory))
                {
                    (sender as BackgroundWorker).ReportProgress(4, "start");

                    using (TextReader reader = new StreamReader(sqlQueryTextFileDirectory))
                    {
                        string scriptToExecute = reader.ReadToEnd();
                        //Install Database
                        SQLInstall(scriptToExecute);
                    }

                    // The script file is deleted after a successful run, so it is not found by the
                    // later cleanup.
                    if (File.Exists(sqlQueryTextFileDirectory))
                    {
                        File.Delete(sqlQueryTextFileDirectory);
                    }

                    (sender as BackgroundWorker).ReportProgress(4, "done");
                }

            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText(@"log.txt", sb.ToString());
                sb.Clear();
                (sender as BackgroundWorker).ReportProgress(4, "error");
                throw ex;
            }
            #endregion

            #region Moving Files
            try
            {
                (sender as BackgroundWorker).ReportProgress(5, "start");
                // ClientApp is removed entirely before copying, so afterwards it holds only what
                // the update provides. Other folders keep any file the update does not overwrite.
                if (Directory.Exists(@"..\..\ClientApp"))
                {
                    Directory.Delete(@"..\..\ClientApp", true);

                }
                // Copies the contents of Update\Program into the folder two levels up, so
                // Program\a.dll becomes ..\..\a.dll.
                Copy(SourceFolder, DestinationFolder);
                // These sleeps block only the worker thread, pausing three seconds before and
                // after the step-5 done report.
                Thread.Sleep(3000);
                (sender as BackgroundWorker).ReportProgress(5, "done");
                Thread.Sleep(3000);
            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText(@"log.txt", sb.ToString());
                sb.Clear();
                (sender as BackgroundWorker).ReportProgress(5, "error");
                throw ex;
            }

            #endregion

            #region Updating Databse Version
            try
            {
                (sender as BackgroundWorker).ReportProgress(6, "start");
                // UpdateVersion is not awaited: the worker deletes the Update folder and reports
                // step 6 done while the version request may still be pending. done and the
                // Done/done state change only when the response arrives.
                UpdateVersion();
                Directory.Delete(@"..\..\wwwroot\Update", true);
                Thread.Sleep(3000);
                (sender as BackgroundWorker).ReportProgress(6, "done");
                Thread.Sleep(3000);
            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString() + "---------" + ex.Message + "--------" + ex.StackTrace);
                File.AppendAllText(@"log.txt", sb.ToString());
                sb.Clear();
                (sender as BackgroundWorker).ReportProgress(6, "error");
                throw ex;
            }


            #endregion
        }

        /// <summary>
        /// Requires a non-empty serial and passes it to the registration helper, showing success or
        /// an inactive-key message. The text box is cleared after either answer; on an exception a
        /// generic message is shown and the text is kept.
        /// </summary>
        private async void register_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(serialCodeTB.Text))
                {
                    MessageBox.Show("الرجاء إدخال مفتاح التفعيل");
                    return;
                }

                if (await TrustNewUpdater.Helpers.TrusrtRegistration.Register(serialCodeTB.Text))
                {
                    MessageBox.Show("تم التسجيل بنجاح");
                }
                else
                {
                    MessageBox.Show("المفتاح غير فعال ");
                }
                serialCodeTB.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show("لقد جدث خطأ ما , يرجى المحاولة مرة ثانية ");
            }
        }
        #endregion

        /// <summary>
        /// Sets the data context and attaches the Loaded handler before InitializeComponent. The
        /// title suffix is added afterwards so it extends the Title set in XAML.
        /// </summary>
        public mainWindow()
        {
            DataContext = new TrustNewUpdater.ViewModel.OrgInfoVM();
            Loaded += MainWindow_Loaded;
            InitializeComponent();
            AddVersionNumber();
            UpdateManager1.RunPowerShellCommand();
            Task.Delay(1000);


        }

        #region Zatca OnBoarding
        /// <summary>
        /// Ticking the cloud-customer option makes the two URL text boxes visible.
        /// </summary>
        private void IsCloudCustomer_Checked(object sender, RoutedEventArgs e)
        {
            TrustOnlineURLTB.Visibility = Visibility.Visible;
            ClientURLTB.Visibility = Visibility.Visible;
        }
        #endregion
        #endregion
    }
}
