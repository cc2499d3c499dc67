namespace CraftsStammDatanorm
{
    using craftsMgt;
    using System;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Datanorm import: CraftsStammDatanorm.exe [file [supplier code]] [/debugsql]. Without a file
    /// the file is asked for. The unit codes are checked first, then the file is imported into the
    /// database of the configuration "crafts" (config/crafts.cfg).
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Writes every SQL batch of the import to the log as well.
        /// </summary>
        public static bool DebugSql { get; set; }

        [STAThread]
        internal static int Main(string[] args)
        {
            DebugSql = args.Contains("/debugsql");
            var files = args.Where(a => a != "/debugsql").ToArray();
            var config = new craftsMgtConfigData();
            config.Init("crafts");
            GlobalSettings.setSelectedConfig(config);

            string bsFile = files.Length > 0 ? files[0] : DatanormFileHelper.SelectFileInteractiv();
            if (string.IsNullOrEmpty(bsFile))
                return 1;
            var thread = new DatanormThread { Lkz = files.Length > 1 ? files[1] : "" };

            thread.StartCheck(bsFile);
            Wait(thread, "Mengeneinheiten prüfen");
            if (thread.State != DatanormThreadState.check_unitcodes_completed)
            {
                Console.WriteLine("Diese Datei kann nicht verarbeitet werden.");
                Console.WriteLine(DatanormFileHelper.ReadVSatz(bsFile));
                return 2;
            }
            foreach (var unit in thread.UndefinedUnitCodes.Values)
                Console.WriteLine("Unbekannte Mengeneinheit: " + unit);

            thread.StartImport(bsFile);
            Wait(thread, "Einlesen");
            Console.WriteLine("{0} Zeilen in {1:0.0} s eingelesen.", thread.LinesTotal, thread.Duration.TotalSeconds);
            if (!string.IsNullOrEmpty(thread.LastError))
                Console.WriteLine(thread.LastError);
            return thread.State == DatanormThreadState.import_completed ? 0 : 3;
        }

        /// <summary>
        /// Shows the progress until the check or import has ended.
        /// </summary>
        static void Wait(DatanormThread thread, string bsTitle)
        {
            int nShown = -1;
            do
            {
                Thread.Sleep(100);
                if (thread.Percent != nShown)
                    Console.Write("\r{0}: {1}%", bsTitle, nShown = thread.Percent);
            }
            while (thread.State == DatanormThreadState.check_unitcodes_running || thread.State == DatanormThreadState.import_running);
            Console.WriteLine("\r{0}: {1}%", bsTitle, thread.Percent);
        }
    }
}
