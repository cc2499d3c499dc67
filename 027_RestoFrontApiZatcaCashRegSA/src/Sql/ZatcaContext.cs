/*
 * Keeps cheque tasks in a SQL Server Compact file through a LINQ to SQL DataContext and reads back
 * the PIH of the latest completed one. CreateDB must run first: it picks a folder from Id,
 * archives and deletes an oversized database file when all cafe sessions are closed, builds the
 * one shared context through GetInstance and creates the database if absent. The instance methods
 * work on that shared _instance, and each passes its work to ExecuteDatabaseOperation. That method
 * runs calls one at a time under a lock, writes debug start and end lines, and turns any failure
 * into a generic exception. An order row is inserted as not completed, later marked completed with
 * a timestamp, and unfinished rows can be listed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.ZatcaCashRegSA.Subscribtions;

using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Sql
{
    public class ZatcaContext : DataContext
    {
        #region static helpers

        /// <summary>
        /// Volatile so that a thread reading _instance outside the lock in GetInstance sees a fully
        /// constructed context once another thread has set it.
        /// </summary>
        private static volatile ZatcaContext _instance;
        private static readonly object _lock = new object();

        /// <summary>
        /// The file name carries PluginHelpers.VersionDB, so a different version string points at a
        /// separate database file.
        /// </summary>
        private static readonly string dbName = $"zatca_{PluginHelpers.VersionDB}.sdf";
        private const long mBytes = 100L;
        private const long maxSizeInBytes = 104927600L;
        private static bool debug;

        /// <summary>
        /// A missing or unreadable file makes FileInfo.Length throw; the catch leaves size at 0, so
        /// such a file is never critical. Only a length strictly above maxSizeInBytes counts.
        /// </summary>
        private static bool DbSizeIsCritical(string fname)
        {
            bool result = false;
            long size = 0;

            try
            {
                size = new FileInfo(fname)?.Length ?? 0;
            }
            catch { }

            if (size > maxSizeInBytes)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Проверка размера БД с предупреждением пользователя
        /// </summary>
        public static void CheckDbSize(string fname)
        {
            // Only shows a three-minute warning; archiving itself happens only in CreateDB.
            if (DbSizeIsCritical(fname))
            {
                PluginContext.Operations.AddWarningMessage("Размер базы данных плагина превышает допустимый размер . Для создания архива необходимо закрыть смены на ФР, перезапустить фронт.", PluginHelpers.FrontName, TimeSpan.FromMinutes(3));
            }
        }

        public static void CreateDB(Guid? Id, bool _debug, ref ZatcaContext instance)
        {
            debug = _debug;
            // With an Id the database lives in a subfolder named after that Guid; with null it
            // sits directly in the plugin data directory.
            var fpath = Id != null ? Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{Id}") : PluginContext.Integration.GetDataStorageDirectoryPath();
            if (!Directory.Exists(fpath))
            {
                Directory.CreateDirectory(fpath);
            }
            var fname = Path.Combine(fpath, dbName);
            // если файл превысил допустимый размер, то он архивируется и удаляется
            if (DbSizeIsCritical(fname))
            {
                // архивируем только если все смены закрыты
                if (PluginContext.Operations.IsAllCafeSessionsClosed())
                {
                    // создаем архив и удаляем файл с БД
                    try
                    {
                        // This branch runs only when every cafe session is closed; otherwise a
                        // warning is shown and the oversized file stays in use. The archive name
                        // appends the local time as yy.MM.dd.HH.mm.ss to the database name, giving
                        // each archive its own file.
                        var archName = Path.Combine(fpath, $"{dbName}.{DateTime.Now:yy.MM.dd.HH.mm.ss}.zip");
                        using (var zip = ZipFile.Open(archName, ZipArchiveMode.Create))
                        {
                            // The entry is stored under the plain database name, so extracting it
                            // yields a file with the name CreateDB opens.
                            zip.CreateEntryFromFile(fname, dbName);
                        }

                        // Deleting after zipping lets the code below create a fresh, empty
                        // database at the same path; if zipping throws, the delete is skipped and
                        // the old file remains.
                        File.Delete(fname);
                        PluginContext.Log.Info($"CreateDB :: old db has been archived to {archName}");
                    }
                    catch (Exception exc)
                    {
                        PluginContext.Log.Error($"CreateDB :: Error on create archive.", exc);
                    }
                    PluginContext.Operations.AddNotificationMessage("DB backup completed .", PluginHelpers.FrontName, TimeSpan.FromSeconds(30));
                }
                else
                {
                    PluginContext.Operations.AddWarningMessage("DB backup failed. Shift is open. Close all shifts and send all unsending data!", PluginHelpers.FrontName, TimeSpan.FromMinutes(3));
                }
            }

            PluginContext.Log.Info($"CreateDB :: Database path : {fpath}");

            // In SQL Server Compact terms this lets the file grow to 2048 MB, waits up to 300000
            // ms for locks, and flushes committed changes to disk every second.
            var connection = $"Persist Security Info = False; Data Source = \"{fname}\"; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

            // GetInstance returns any context already created, so on a later call this connection
            // string, and the folder chosen from Id, are ignored and the first database stays in
            // use.
            instance = GetInstance(connection);

            try
            {
                // For a new file, CreateDatabase builds the tables from the attribute mapping of
                // entity classes such as Orders. Any error here is rethrown as
                // CannotCreateEntityException carrying only the message.
                var exist = _instance.DatabaseExists();
                if (!exist)
                {
                    _instance.CreateDatabase();

                    _instance.SubmitChanges();
                    PluginContext.Log.Info($"Database {dbName} v.{PluginHelpers.VersionDB} not found and created successful.");
                }
                PluginContext.Log.Info($"Database found. Connection successful.");
            }
            catch (Exception exc)
            {
                throw new CannotCreateEntityException(exc.Message);
            }
        }

        /// <summary>
        /// Double-checked locking: the unlocked check avoids the lock once the context exists, and
        /// the check inside the lock stops two threads that both saw null from creating two
        /// contexts.
        /// </summary>
        public static ZatcaContext GetInstance(string connection)
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new ZatcaContext(connection);
                    }
                }
            }
            return _instance;
        }

        #endregion

        /// <summary>
        /// Every ExecuteDatabaseOperation call on this object waits on this lock, so its queries
        /// and SubmitChanges calls never overlap.
        /// </summary>
        private object lockShiftControlDBContext = new object();

        #region constructors

        public ZatcaContext(string connection) : base(connection, mappingSource) { }
        public ZatcaContext(IDbConnection connection) : base(connection, mappingSource) { }
        public ZatcaContext(string connection, MappingSource mappingSource) : base(connection, mappingSource) { }
        public ZatcaContext(IDbConnection connection, MappingSource mappingSource) : base(connection, mappingSource) { }

        #endregion
        // minimal mapping source -> if you haven't got attribute mapped
        private static MappingSource mappingSource = new AttributeMappingSource();

        #region sql public functions

        public Table<Orders> Orders => GetTable<Orders>();

        /// <summary>
        /// The row is saved as not completed with no DateTime, and a cancellation is stored as a
        /// refund. The shift and the cheque task are kept as UTF-8 JSON bytes through ToJsonBinary,
        /// and a null shift leaves Data null.
        /// </summary>
        internal void AddRequestBeforeSend(Front.Api.Data.Device.Tasks.ChequeTask chequeTask, ShiftData shift)
        {
            ExecuteDatabaseOperation<object>(() =>
            {
                _instance.Orders.InsertOnSubmit(new Orders
                {
                    OrderId = chequeTask.OrderId,
                    IsRefund = chequeTask.IsRefund || chequeTask.IsCancellation,
                    Data = shift?.ToJsonBinary(),
                    ChequeTask = chequeTask.ToJsonBinary(),
                    Completed = false
                });

                _instance.SubmitChanges();
                return null;
            });
        }

        internal string GetLastHash()
        {
            return ExecuteDatabaseOperation(() =>
            {
                // Only completed rows with a DateTime count, newest first by the DateTime that
                // UpdateRequest sets. With no such row, or a null PIH on the newest one,
                // ZatcaSignClass.NullPIH is returned.
                var sourceData = _instance.Orders?.Where(x => x.DateTime != null && x.Completed).OrderByDescending(x => x.DateTime).FirstOrDefault()?.PIH;
                return sourceData ?? ZatcaSignClass.NullPIH;
            });
        }

        /// <summary>
        /// отмечаем в базе DB что запрос выполнен
        /// </summary>
        /// <param name="chequeTask"></param>
        internal void UpdateRequest(Front.Api.Data.Device.Tasks.ChequeTask chequeTask)
        {
            ExecuteDatabaseOperation<object>(() =>
            {
                // The row is matched by OrderId, by the same refund-or-cancellation flag used on
                // insert, and by not yet being completed. If none matches nothing changes; if
                // several match, only the first returned is marked.
                var exist = _instance.Orders.FirstOrDefault(x => x.IsRefund == (chequeTask.IsRefund || chequeTask.IsCancellation) && x.OrderId == chequeTask.OrderId && !x.Completed);

                if (exist != null)
                {
                    // This local time is what GetLastHash sorts on to find the newest completed
                    // order.
                    exist.DateTime = DateTime.Now;
                    exist.Completed = true;

                    _instance.SubmitChanges();
                }

                return null;
            });
        }

        /// <summary>
        /// Возвращает сформированные чеки, которые не отмечены как выполненные.
        /// </summary>
        /// <returns></returns>
        public List<Orders> GetNotFinishedOrders()
        {
            return ExecuteDatabaseOperation(() =>
            {
                // Returns an empty list when no row is unfinished.
                return _instance.Orders.Where(o => !o.Completed)?.ToList() ?? new List<Orders>();
            });
        }

        #endregion

        #region helpers

        private T ExecuteDatabaseOperation<T>(Func<T> func)
        {
            // Frame 1 of the stack is the method that called this helper, such as GetLastHash, and
            // its name prefixes every log line.
            string e = new StackTrace().GetFrame(1).GetMethod().Name;
            T result;

            try
            {
                lock (lockShiftControlDBContext)
                {
                    PluginHelpers.Debug(Log, $"Sql.{e} :: started.");

                    result = func.Invoke();

                    PluginHelpers.Debug(Log, $"Sql.{e} :: finished.");
                }
            }
            catch (Exception exc)
            {
                // The full exception chain is logged, but callers receive only a new Exception
                // with the text "Database Error." and no inner exception.
                Log.Error($"Sql.{e} :: Database operation failed: {ExceptionMessages(exc)}");
                throw new Exception("Database Error.");
            }

            return result;
        }

        private static string ExceptionMessages(Exception ex)
        {
            // Recursion walks the InnerException chain, appending each level's ToString after the
            // outer one.
            if (ex.InnerException == null)
                return ex.ToString();

            return $"{ex}  {ExceptionMessages(ex.InnerException)}";
        }

        private static ILog Log => PluginContext.Log;
        #endregion
    }
}
