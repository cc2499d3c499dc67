/*
 * Runs one Datanorm file either as a unit-code check or as an import, and exposes progress in
 * public properties that another thread can poll. The Start methods refuse to start while a check
 * or import is running. They then set State and FileName and launch a static thread procedure that
 * calls RunCheck or RunImport on the same instance. An import can also run on the caller's thread.
 * Both runs build a reader from the file header, open the file, connect a database of their own,
 * read past the header line and feed each later line to the reader. If another thread changes
 * State, the loop stops before its next line.
 */
namespace CraftsStammDatanorm
{
    using craftsMgt;
    using craftsMgt.Database;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Stats for a single thread to log progress.
    /// </summary>
    class DatanormThread
    {
        /// <summary>
        /// Other threads poll this value, and both run loops test it before every line, so setting
        /// another state stops a run early.
        /// </summary>
        public DatanormThreadState State { get; set; }

        public int Percent { get; set; }

        public int LinesTotal { get; set; }

        public string FileName { get; set; }

        public bool Success { get; set; }

        public string Lkz { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// EndTime is refreshed during a run, so Duration grows while the file is processed.
        /// </summary>
        public TimeSpan Duration { get { return EndTime - StartTime; } }

        public string LastError { get; set; }

        /// <summary>
        /// Unit codes the check does not recognise are added here by reader.CheckLine. StartCheck
        /// does not clear the dictionary.
        /// </summary>
        public Dictionary<string, string> UndefinedUnitCodes { get; set; }

        public DatanormThread()
        {
            StartTime = DateTime.Now;
            EndTime = DateTime.Now;
            State = DatanormThreadState.waiting;
            UndefinedUnitCodes = new Dictionary<string, string>();
            LinesTotal = 0;
            Percent = 0;
        }

        /// <summary>
        /// Die Prüfung der Mengeneinheiten in einem eigenen Thread starten.
        /// </summary>
        /// <param name="bsFileName">Die zu prüfende Datei</param>
        /// <returns></returns>
        public bool StartCheck(string bsFileName)
        {
            // Any state other than a running check or import allows a new start, including the
            // completed and canceled states.
            if (State != DatanormThreadState.import_running 
                && State != DatanormThreadState.check_unitcodes_running)
            {
                // ok, else do nothing
                Percent = 0;
                State = DatanormThreadState.check_unitcodes_running;
                FileName = bsFileName;
                Success = false;
                LastError = null;
                // Start the thread that will produce the data.
                Thread thread = new Thread(ThreadProc_Check);
                thread.SetApartmentState(ApartmentState.MTA);
                // The instance itself is passed as the thread parameter. The static procedure
                // casts it back.
                thread.Start(this);
                return true;
            }
            return false;
        }

        private static void ThreadProc_Check(object param)
        {
            DatanormThread info = (DatanormThread)param;
            info.RunCheck(false);
        }

        private void RunCheck(bool enableMessages = false)
        {
            State = DatanormThreadState.check_unitcodes_running;
            Percent = 0;
            StartTime = DateTime.Now;
            EndTime = DateTime.Now;
            IDatanormFileReader reader = DatanormFileHelper.CreateReader(FileName);
            // A null reader means the header was empty or unrecognised, or the version was 30. The
            // run ends as canceled, and EndTime stays equal to StartTime.
            if (reader == null)
            {
                State = DatanormThreadState.check_unitcodes_canceled;
                return;
            }
            craftsMgt.craftsMgtTextFile textFile = new craftsMgt.craftsMgtTextFile();
            textFile.OEMCode = true;        // as in datanorm file
            textFile.FileName = FileName;
            if (!textFile.Open(false))
            {
                State = DatanormThreadState.check_unitcodes_canceled;
                return;
            }

            // A separate ClassicDatabase is created and connected for this run. Its unit cache is
            // filled once before the loop so CheckLine can look codes up.
            craftsMgt.Database.ClassicDatabase localDatabase = new craftsMgt.Database.ClassicDatabase();
            localDatabase.Connect(GlobalSettings.selectedConfig.sqlConnectString);
            CMengeneinheiten MengenCache = localDatabase.Mengeneinheiten();
            MengenCache.InitCache(true);

            Percent = textFile.Percent;
            bool bResult = true;
            // This first read consumes the header line, which is never passed to the reader.
            // LinesTotal counts only the lines after it.
            string lastLine = textFile.NextLine;
            int counter = 0;
            // bResult is never changed in this loop, so the loop ends at end of file or when State
            // is changed from outside.
            while (bResult && !textFile.EOF &&  State == DatanormThreadState.check_unitcodes_running)
            {
                lastLine = textFile.NextLine;
                LinesTotal++;
                reader.CheckLine(lastLine, MengenCache, false, UndefinedUnitCodes);
                // update status
                if (Percent != textFile.Percent)
                {
                    // Progress is published only when the percentage changes. The 1 ms sleep
                    // therefore happens about once per percent, not once per line.
                    Percent = textFile.Percent;
                    EndTime = DateTime.Now;
                    Thread.Sleep(1);    // get some time to other threads
                }
                if (++counter >= 200)
                {
                    // Every 200 lines, EndTime and the reader's last error are refreshed even if
                    // the percentage has not moved.
                    counter = 0;
                    EndTime = DateTime.Now;
                    LastError = reader.LastError;
                }
            }
            Percent = textFile.Percent;
            textFile.Close();
            EndTime = DateTime.Now;
            State = DatanormThreadState.check_unitcodes_completed;
            // Completion is set before the sleep, so a polling thread sees the final state while
            // this thread pauses.
            Thread.Sleep(200);  // get some time to other threads to react to completion
        }

        /// <summary>
        /// Das Einlesen in einem eigenen Thread starten.
        /// </summary>
        /// <param name="bsFileName">Die zu lesende Datei</param>
        /// <param name="inForeGround">Bei true wird die aktuelle Routine bis zum Thread-Ende blockiert</param>
        /// <returns></returns>
        public bool StartImport(string bsFileName, bool inForeGround = false)
        {
            if (State != DatanormThreadState.import_running
                && State != DatanormThreadState.check_unitcodes_running)
            {
                // ok, else do nothing
                Percent = 0;
                State = DatanormThreadState.import_running;
                FileName = bsFileName;
                Success = false;
                LastError = null;
                // In foreground, the import runs synchronously on the caller's thread with
                // messages enabled. The background path passes false.
                if (inForeGround)
                {
                    // Do it FOREGROUND
                    RunImport(true);
                    return true;
                }
                // else
                Thread thread = new Thread(ThreadProc_Import);
                thread.SetApartmentState(ApartmentState.MTA);
                thread.Start(this);
                // Start the thread that will produce the data.
                return true;

            }
            return false;
        }

        private static void ThreadProc_Import(object param)
        {
            DatanormThread info = (DatanormThread)param;
            info.RunImport(false);
        }

        /// <summary>
        /// Liest die Datei ein und schreibt die Datanormzeilen per
        /// Sql-Anweisung in die Datenbank.
        /// </summary>
        private void RunImport(bool enableMessages = false)
        {
            State = DatanormThreadState.import_running;
            Percent = 0;
            StartTime = DateTime.Now;
            EndTime = DateTime.Now;
            IDatanormFileReader reader = DatanormFileHelper.CreateReader(FileName);
            if (reader == null)
            {
                State = DatanormThreadState.import_canceled;
                return;
            }
            craftsMgt.craftsMgtTextFile textFile = new craftsMgt.craftsMgtTextFile();
            textFile.OEMCode = true;        // as in datanorm file
            textFile.FileName = FileName;
            if (!textFile.Open(false))
            {
                State = DatanormThreadState.import_canceled;
                return;
            }

            craftsMgt.Database.ClassicDatabase localDatabase = new craftsMgt.Database.ClassicDatabase();
            localDatabase.Connect(GlobalSettings.selectedConfig.sqlConnectString);
            // The handler takes the Lkz property, so Lkz must be set before StartImport. The
            // handler uses it for the supplier lookup and for every row.
            DatanormHandler handler = new DatanormHandler(Lkz, localDatabase);
            handler.enableMessages = enableMessages;

            Percent = textFile.Percent;
            bool bResult = true;
            string lastLine = textFile.NextLine;
            int counter = 0;
            while (bResult && !textFile.EOF && State == DatanormThreadState.import_running)
            {
                lastLine = textFile.NextLine;
                LinesTotal++;
                // A false from ProcessLine ends the loop after this line. The handler is still
                // flushed below.
                bResult = reader.ProcessLine(lastLine, handler);
                // update status
                if (Percent != textFile.Percent)
                {
                    Percent = textFile.Percent;
                    EndTime = DateTime.Now;
                    Thread.Sleep(1);    // get some time to other threads
                }
                if (++counter >= 200)
                {
                    counter = 0;
                    EndTime = DateTime.Now;
                    LastError = reader.LastError;
                }
            }
            // The final flush sends any pending texts and buffered statements, whether the loop
            // reached end of file, was stopped or hit a false result.
            handler.Flush();
            // The error is copied once more because the last refresh inside the loop can be up to
            // 199 lines old.
            LastError = reader.LastError;
            Percent = textFile.Percent;
            textFile.Close();
            EndTime = DateTime.Now;
            State = DatanormThreadState.import_completed;
            Thread.Sleep(200);  // get some time to other threads to react to completion
        }
    }
}
