using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Squirrel;
using System.Diagnostics;
using System.Net.Http;

namespace TrustNewUpdater
{
    /// <summary>
    /// Static helpers that back up and restore the program's files and database. Each returns true
    /// on success and rethrows any failure, so none returns false.
    /// </summary>
    public class UpdateManager1
    {
        //where app running
        public static readonly string sourcePath = @"..\..\";
        /// <summary>
        /// Both paths resolve against the process's current directory, not the executable's
        /// location; targetPath is sourcePath\oldV\files.
        /// </summary>
        public static readonly string targetPath = @"..\..\oldV\files\";
        public static void RunPowerShellCommand()
        {
            try
            {
                Process proc = new Process();
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.FileName = "cmd.exe";
                processInfo.Arguments = @"/C icacls  C:/inetpub/   /grant Everyone:(OI)(CI)F /T";

                proc.StartInfo = processInfo;
                proc.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        public static bool BackUpFiles()
        {
            bool done = false;
            try
            {
                // Emptying oldV first leaves only this run's copy in the backup.
                DirectoryInfo di = new DirectoryInfo(sourcePath + @"oldV\");
                if (di.Exists)
                {
                    foreach (System.IO.FileInfo file in di.GetFiles())
                    {
                        file.Delete();
                    }
                    foreach (System.IO.DirectoryInfo subDirectory in di.GetDirectories())
                    {
                        subDirectory.Delete(true);
                    }
                }

                // Any directory or file path containing this string is skipped in both copy
                // passes.
                string[] exclude = { sourcePath + @"..\oldV" };

                //Now Create all of the directories
                foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories)
                    .Where(x => !x.Contains(Enumerable.FirstOrDefault(exclude))))
                    Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));

                //Copy all the files & Replaces any files with the same name
                foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories)
                    .Where(x => !x.Contains(Enumerable.FirstOrDefault(exclude))))
                    File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
                done = true;
            }
            catch (Exception eee)
            {
                throw eee;
            }
            return done;

        }


        public static bool BackUpDB(string trustLocalServerUrl, string connectionStringLocalDB, string envPath)
        {
            bool done = false;
            try
            {


                DirectoryInfo di = new DirectoryInfo(envPath + @"oldV\backup\");

                if (di.Exists)
                {
                    foreach (System.IO.FileInfo file in di.GetFiles())
                    {
                        file.Delete();
                    }
                    foreach (System.IO.DirectoryInfo subDirectory in di.GetDirectories())
                    {
                        subDirectory.Delete(true);
                    }

                }
                else
                {
                    System.IO.Directory.CreateDirectory(envPath + @"oldV\backup\");
                }
                Console.WriteLine(di);
                DateTime date = DateTime.Now;
                string d = date.ToString();
                // The culture-dependent timestamp has '/', ':', '-' and spaces all turned into
                // '-', so the file name gets no characters that are illegal in paths and each run
                // gets a distinct name.
                d = d.Replace('/', ' ').Replace(':', ' ').Replace('-', ' ').Replace(' ', '-');


                // BACKUP DATABASE writes the .bak on the SQL Server machine, so the path is as
                // that server sees it.
                string q = @"BACKUP DATABASE [DBTAccounting] TO  DISK = '" + @"C:\inetpub\wwwroot\Trust\oldV\backup\updater" + d + ".bak" + "'";
                using (SqlConnection conn = new SqlConnection(connectionStringLocalDB))
                {
                    SqlCommand cmd = new SqlCommand(q, conn);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    done = true;
                }




            }
            catch (Exception)
            {
                throw;
            }

            return done;



        }

        /// <summary>
        /// This contains no await, so all the work runs synchronously before the task is returned.
        /// Files not matched in the backup are deleted first, then the backup tree is copied over
        /// what remains, overwriting same-named files.
        /// </summary>
        public static async Task<bool> RestoreFiels()
        {
            var done = false;
            try
            {


                CompareOldWithCurrentVFoldersAndDeleteTheDef();


                // from back up path to current folder
                foreach (string dirPath in Directory.GetDirectories(targetPath, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(targetPath, sourcePath));





                //Copy all the files & back to current folder from back up
                foreach (string newPath in Directory.GetFiles(targetPath, "*.*", SearchOption.AllDirectories))
                    File.Copy(newPath, newPath.Replace(targetPath, sourcePath), true);
                done = true;



            }
            catch (Exception)
            {

                throw;
            }

            return done;
        }

        //restore
        public static async Task<bool> RestoreDB(string connectionStringLocalServerDB, string wwwRoot)
        {
            bool done = false;
            try
            {





                // Use Master keeps this connection off DBTAccounting. SINGLE_USER WITH ROLLBACK
                // IMMEDIATE rolls back and disconnects other sessions so RESTORE gets exclusive
                // access. MULTI_USER reopens the database afterwards.
                string query = "Use Master " +
                   "ALTER DATABASE[DBTAccounting] SET SINGLE_USER WITH ROLLBACK IMMEDIATE " +
                  "RESTORE DATABASE[DBTAccounting] FROM DISK = @backupPath WITH REPLACE " +
                   "ALTER DATABASE[DBTAccounting] SET MULTI_USER";


                using (var connection = new SqlConnection(connectionStringLocalServerDB))
                {
                    connection.Open();
                    using (var command = new SqlCommand(query, connection))
                    {
                        // wwwRoot is the full .bak path as the server sees it; a null value is
                        // sent as an empty string.
                        command.Parameters.AddWithValue("@backupPath", (object)wwwRoot ?? string.Empty);
                        command.ExecuteNonQuery();
                    }
                }

                done = true;
            }
            catch (Exception)
            {
                throw;
            }
            return done;

        }

        /// <summary>
        /// Two files are equal when their name and length match. Folder and contents are ignored.
        /// </summary>
        private class FileCompare : IEqualityComparer<FileInfo>
        {
            public FileCompare() { }

            public bool Equals(FileInfo f1, FileInfo f2)
            {
                return (f1.Name == f2.Name &&
                        f1.Length == f2.Length);
            }

            // Return a hash that reflects the comparison criteria. According to the 
            // rules for IEqualityComparer<T>, if Equals is true, then the hash codes must
            // also be equal. Because equality as defined here is a simple value equality, not
            // reference identity, it is possible that two or more objects will produce the same
            // hash code.
            public int GetHashCode(FileInfo fi)
            {
                string s = $"{fi.Name}{fi.Length}";
                return s.GetHashCode();
            }
        }
        public static void CompareOldWithCurrentVFoldersAndDeleteTheDef()
        {
            string folder1ToBackUp = @targetPath;
            string currentFolder = @sourcePath;

            string[] exclude = { sourcePath + @"..\oldV" };

            DirectoryInfo dif1 = new DirectoryInfo(currentFolder);
            DirectoryInfo dif2 = new DirectoryInfo(folder1ToBackUp);


            FileInfo[] fi1 = dif1.GetFiles("*.*", System.IO.SearchOption.AllDirectories);

            IEnumerable<FileInfo> fi2 = dif2.GetFiles("*.*", System.IO.SearchOption.AllDirectories);

            FileCompare myFileCompare = new FileCompare();

            // A current file survives if any backup file, in any folder, has the same name and
            // length. A file whose size changed is deleted and later copied back from the backup.
            var queryListOnly = fi1.Where(x => !x.FullName.Contains(Enumerable.FirstOrDefault(exclude)))
                .Select(file => file)
                .Except(fi2, myFileCompare);


            Console.WriteLine("The following files are in list1 but not list2:");
            //delete files that are not in the back up
            foreach (var f in queryListOnly)
            {
                File.Delete(f.FullName);
            }
        }


    }

    /// <summary>
    /// Checks the feed at the autoUpdateUrl setting, then downloads and applies every pending
    /// release and restarts into the newest one.
    /// </summary>
    public static class updater
    {
        public static bool needUpdate = false;
        public static async Task checkForUpdate()
        {
            try
            {
                var autoUpdateUrl = ConfigurationManager.AppSettings["autoUpdateUrl"];
                bool restart = false;
                string latestExe = "";
                using (var manager = new UpdateManager(autoUpdateUrl))
                {
                    var updates = await manager.CheckForUpdate();

                    if (updates.ReleasesToApply.Any())
                    {
                        // Set before downloading, so the flag stays true even if the download or
                        // apply step throws.
                        needUpdate = true;
                        // The highest version among the pending releases decides which app- folder
                        // to restart into.
                        var lastVersion = updates.ReleasesToApply.OrderBy(x => x.Version).Last();


                        await manager.DownloadReleases(updates.ReleasesToApply);


                        await manager.ApplyReleases(updates);

                        // Only Major.Minor.Build are used, so version 1.4.2 gives app-1.4.2
                        // followed by the appName setting.
                        latestExe = Path.Combine("..//", Path.Combine(manager.RootAppDirectory, "app-" + lastVersion.Version.Version.Major + "." + lastVersion.Version.Version.Minor + "." + lastVersion.Version.Version.Build, ConfigurationManager.AppSettings["appName"]));
                        restart = true;


                    }



                }
                // The restart runs only after the using block has disposed the manager.
                if (restart)
                {
                    UpdateManager.RestartApp(latestExe);
                }
            }
            catch (Exception e)
            {
                // Failures are only written to the console, and the caller goes on to open the
                // main window.
                Console.WriteLine(e.Message);
            }
        }


    }
}
