/*
 * Entity Framework context over a SQL Server Compact file kept in a subfolder of the host's data
 * storage directory. The connection string is rebuilt from the resolved path and a fixed size cap
 * on each access. The same string serves both the context and the standalone shrink. Constructing
 * a context registers a migrate-to-latest initializer and creates the database if it does not
 * exist.
 */
using System.Data.Entity;
using System.Data.SqlServerCe;
using System.IO;
using Resto.Front.Api.ZatcaCashRegSA.DAL.Entities;
using Resto.Front.Api.ZatcaCashRegSA.Migrations;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL;

[DbConfigurationType(typeof(DBContextConfig))]
public class PluginDbContext : DbContext
{
    /// <summary>
    /// Sent as Max Database Size in the connection string and used as the denominator for size
    /// percentages.
    /// </summary>
    private const int MaxDatabaseSizeInMB = 4091;
    private const string ConnectionStringFormat =
        "Persist Security Info = False; " +
        "Data Source = {0}; " +
        "File Mode = 'Read Write'; " +
        "Max Database Size = {1}; " +
        "SSCE:Default Lock Timeout=300000; " +
        "Flush interval = 1";

    internal static string ConnectionString =>
        string.Format(ConnectionStringFormat, DatabaseFileFullPath, MaxDatabaseSizeInMB);

    private static string _storageFolderPath;
    private static string DatabaseFileFullPath => Path.Combine(StorageFolderPath, DbFileName);

    private static string StorageFolderPath
    {
        get
        {
            if (string.IsNullOrEmpty(_storageFolderPath))
            {
                _storageFolderPath = Path.Combine(RootFolderName, SubFolderName);
            }

            // This runs on every access, not only the first, so a deleted folder is recreated; it
            // does nothing when the folder already exists.
            Directory.CreateDirectory(_storageFolderPath);
            return _storageFolderPath;
        }
    }

    /// <summary>
    /// Both this and DbFileName resolve to this assembly's name, which gives a path of the form
    /// Root/Name/Name.sdf.
    /// </summary>
    private static string SubFolderName => typeof(PluginDbContext).Assembly.GetName().Name;
    private static string DbFileName => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".sdf";
    private static string RootFolderName => PluginContext.Integration.GetDataStorageDirectoryPath();

    public DbSet<Order> Orders { get; set; }

    public DbSet<EInvoice> Invoices { get; set; }
    public DbSet<QRRecord> QRRecords { get; set; }

    /// <summary>
    /// Compacts the file through the engine, outside Entity Framework, to reclaim space freed by
    /// deletions.
    /// </summary>
    internal static void Shrink()
    {
        using var engine = new SqlCeEngine(ConnectionString);
        engine.Shrink();
    }

    public PluginDbContext() : base(ConnectionString)
    {
        Database.SetInitializer(new MigrateDatabaseToLatestVersion<PluginDbContext, Configuration>());
        Database.CreateIfNotExists();
    }

    public DBFileState GetDatabaseSizeInMB()
    {
        var fileSize = new FileInfo(DatabaseFileFullPath);
        // Divides by 1048576 bytes per MB, so a 524288000-byte file gives 500 MB; a missing file
        // makes FileInfo.Length throw.
        var sizeInMB = (decimal) fileSize.Length / 1048576;

        return new DBFileState(sizeInMB, MaxDatabaseSizeInMB);
    }

    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        // One-to-zero-or-one relationship: an Order may have an Invoice, while each EInvoice
        // requires its Order and shares its key.
        modelBuilder.Entity<Order>()
            .HasOptional(o => o.Invoice)
            .WithRequired(i => i.Order);
    }
}
