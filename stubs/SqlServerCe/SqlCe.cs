// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe) and its Entity Framework 6 provider
// (EntityFramework.SqlServerCompact), which are not served and run only on Windows. The database file named
// by "Data Source" in a SQL CE connection string is kept as a SQLite database: System.Data.SQLite 2.0.4 (the
// system's libsqlite3, see System.Data.SQLite.dll.config) with the query and update SQL of System.Data.SQLite.EF6;
// the migrations the plug-in ships are written as SQLite statements here.
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    /// <summary>The engine's maintenance calls; Shrink gives the file's free pages back (SQLite VACUUM).</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString) { this.connectionString = connectionString; }

        public void Shrink()
        {
            using (var connection = SqlCeConnectionFactory.Open(connectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "VACUUM";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose() { }
    }

    /// <summary>Turns a SQL CE connection string into a SQLite connection on the same file.</summary>
    public sealed class SqlCeConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var ce = new DbConnectionStringBuilder { ConnectionString = nameOrConnectionString };
            return new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = (string)ce["Data Source"], ForeignKeys = true }.ConnectionString);
        }

        internal static DbConnection Open(string connectionString)
        {
            var connection = new SqlCeConnectionFactory().CreateConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}

namespace System.Data.Entity.SqlServerCompact
{
    using System.Collections.Generic;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Common;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Data.Entity.Infrastructure.DependencyResolution;
    using System.Data.Entity.Migrations.Model;
    using System.Data.Entity.Migrations.Sql;
    using System.Data.SqlServerCe;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// The EF6 provider registered under "System.Data.SqlServerCe.4.0": SQLite's provider services. Reading it
    /// also joins SQLite to that name in the configuration being built: SQL CE connection strings open SQLite
    /// connections, SQLite's factory answers to the SQL CE invariant name, and migrations are written as SQLite SQL.
    /// </summary>
    public static class SqlCeProviderServices
    {
        public const string InvariantName = "System.Data.SqlServerCe.4.0";
        private static bool joined;

        public static System.Data.Entity.Core.Common.DbProviderServices Instance
        {
            get
            {
                if (!joined) DbConfiguration.Loaded += (sender, e) =>
                {
                    e.AddDependencyResolver(new SingletonDependencyResolver<IDbConnectionFactory>(new SqlCeConnectionFactory()), true);
                    e.AddDependencyResolver(new SingletonDependencyResolver<System.Data.Common.DbProviderFactory>(SQLiteFactory.Instance, InvariantName), true);
                    e.AddDependencyResolver(new SingletonDependencyResolver<IProviderInvariantName>(new Invariant(), k => k is SQLiteFactory), true);
                    e.AddDependencyResolver(new SingletonDependencyResolver<IDbProviderFactoryResolver>(new FactoryResolver(e.DependencyResolver.GetService<IDbProviderFactoryResolver>())), true);
                    e.AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(() => new SqliteMigrationSqlGenerator(), InvariantName), true);
                };
                joined = true;
                return services;
            }
        }

        private static readonly SqliteServices services = new SqliteServices();

        private sealed class Invariant : IProviderInvariantName { public string Name => InvariantName; }

        private sealed class FactoryResolver : IDbProviderFactoryResolver
        {
            private readonly IDbProviderFactoryResolver other;
            public FactoryResolver(IDbProviderFactoryResolver other) { this.other = other; }
            public DbProviderFactory ResolveProviderFactory(DbConnection connection) => connection is SQLiteConnection ? SQLiteFactory.Instance : other.ResolveProviderFactory(connection);
        }
    }

    /// <summary>
    /// SQLite's EF6 provider services (System.Data.SQLite.EF6), with the provider manifest built here: the served
    /// System.Data.SQLite 2.0.4 no longer has the internals its constructor reads. A database is its file.
    /// </summary>
    internal sealed class SqliteServices : System.Data.Entity.Core.Common.DbProviderServices
    {
        private static readonly Type ManifestType = typeof(System.Data.SQLite.EF6.SQLiteProviderFactory).Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
        private readonly System.Data.Entity.Core.Common.DbProviderServices inner =
            (System.Data.Entity.Core.Common.DbProviderServices)((IServiceProvider)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance).GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices));
        private readonly Lazy<System.Data.Entity.Core.Common.DbProviderManifest> manifest = new Lazy<System.Data.Entity.Core.Common.DbProviderManifest>(CreateManifest);

        protected override string GetDbProviderManifestToken(DbConnection connection) => "ISO8601";

        protected override System.Data.Entity.Core.Common.DbProviderManifest GetDbProviderManifest(string manifestToken) => manifest.Value;

        /// <summary>SQLite's SQL for the tree, fitted to the system's SQLite: its row count check names a function of
        /// SQLite's own native build, here changes().</summary>
        protected override System.Data.Entity.Core.Common.DbCommandDefinition CreateDbCommandDefinition(System.Data.Entity.Core.Common.DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var definition = (System.Data.Entity.Core.Common.DbCommandDefinition)typeof(System.Data.Entity.Core.Common.DbProviderServices)
                .GetMethod("CreateDbCommandDefinition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(System.Data.Entity.Core.Common.DbProviderManifest), typeof(DbCommandTree) }, null)
                .Invoke(inner, new object[] { providerManifest, commandTree });
            var command = definition.CreateCommand();
            command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
            // SQLite takes OFFSET only after a LIMIT; a Skip without Take gets the unbounded one.
            command.CommandText = System.Text.RegularExpressions.Regex.Replace(command.CommandText, @"(?<!LIMIT [^\n]*)\bOFFSET\b", "LIMIT -1 OFFSET");
            return CreateCommandDefinition(command);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) => IO.File.Exists(DataSource(connection));

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var created = new SQLiteConnection(connection.ConnectionString)) created.Open();
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) => IO.File.Delete(DataSource(connection));

        private static string DataSource(DbConnection connection) => new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;

        /// <summary>SQLite's manifest (its ProviderManifest.xml, ISO 8601 dates, binary GUIDs) without its token parser.</summary>
        private static System.Data.Entity.Core.Common.DbProviderManifest CreateManifest()
        {
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            object created = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(ManifestType);
            var baseConstructor = typeof(System.Data.Entity.Core.Common.DbXmlEnabledProviderManifest).GetConstructor(flags, null, new[] { typeof(System.Xml.XmlReader) }, null);
            var init = new System.Reflection.Emit.DynamicMethod("init", null, new[] { typeof(object), typeof(System.Xml.XmlReader) }, ManifestType, true);
            var il = init.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
            il.Emit(System.Reflection.Emit.OpCodes.Call, baseConstructor);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            using (var stream = ManifestType.Assembly.GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"))
                ((Action<object, System.Xml.XmlReader>)init.CreateDelegate(typeof(Action<object, System.Xml.XmlReader>)))(created, System.Xml.XmlReader.Create(stream));
            var format = ManifestType.GetField("_dateTimeFormat", flags);
            format.SetValue(created, Enum.ToObject(format.FieldType, SQLiteDateFormats.ISO8601));
            ManifestType.GetField("_dateTimeKind", flags).SetValue(created, DateTimeKind.Unspecified);
            ManifestType.GetField("_binaryGuid", flags).SetValue(created, true);
            return (System.Data.Entity.Core.Common.DbProviderManifest)created;
        }
    }

    /// <summary>Writes the migration operations the plug-in's migrations use as SQLite statements.</summary>
    public sealed class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            foreach (var operation in migrationOperations)
            {
                foreach (var sql in Sql(operation))
                    yield return new MigrationStatement { Sql = sql, SuppressTransaction = false };
            }
        }

        private IEnumerable<string> Sql(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation create:
                    var keys = create.PrimaryKey?.Columns ?? new List<string>();
                    var columns = create.Columns.Select(c => Column(c, keys.Count == 1 && keys[0] == c.Name)).ToList();
                    if (keys.Count > 1)
                        columns.Add($"PRIMARY KEY ({string.Join(", ", keys.Select(Quote))})");
                    yield return $"CREATE TABLE {Name(create.Name)} ({string.Join(", ", columns)})";
                    break;
                case AddColumnOperation add:
                    yield return $"ALTER TABLE {Name(add.Table)} ADD COLUMN {Column(add.Column, false)}";
                    break;
                case DropColumnOperation drop:
                    yield return $"ALTER TABLE {Name(drop.Table)} DROP COLUMN {Quote(drop.Name)}";
                    break;
                case RenameColumnOperation rename:
                    yield return $"ALTER TABLE {Name(rename.Table)} RENAME COLUMN {Quote(rename.Name)} TO {Quote(rename.NewName)}";
                    break;
                case DropTableOperation dropTable:
                    yield return $"DROP TABLE {Name(dropTable.Name)}";
                    break;
                case CreateIndexOperation index:
                    yield return $"CREATE {(index.IsUnique ? "UNIQUE " : "")}INDEX {Quote(index.Table.Split('.').Last() + "_" + index.Name)} ON {Name(index.Table)} ({string.Join(", ", index.Columns.Select(Quote))})";
                    break;
                case DropIndexOperation dropIndex:
                    yield return $"DROP INDEX IF EXISTS {Quote(dropIndex.Table.Split('.').Last() + "_" + dropIndex.Name)}";
                    break;
                case HistoryOperation history:
                    foreach (var tree in history.CommandTrees) yield return History(tree);
                    break;
                case SqlOperation sql:
                    yield return sql.Sql;
                    break;
                case AddForeignKeyOperation _:
                case DropForeignKeyOperation _:
                case AddPrimaryKeyOperation _:
                case DropPrimaryKeyOperation _:
                    break; // SQLite keeps keys in CREATE TABLE only; the ones EF adds later are not enforced here.
                default:
                    throw new NotSupportedException($"Migration operation {operation.GetType().Name} is not supported by the SQLite stand-in.");
            }
        }

        private static string History(DbModificationCommandTree tree)
        {
            string table = Quote(((DbScanExpression)tree.Target.Expression).Target.Table ?? ((DbScanExpression)tree.Target.Expression).Target.Name);
            switch (tree)
            {
                case DbInsertCommandTree insert:
                    var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return $"INSERT INTO {table} ({string.Join(", ", sets.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name)))}) VALUES ({string.Join(", ", sets.Select(c => Literal(((DbConstantExpression)c.Value).Value)))})";
                case DbDeleteCommandTree delete:
                    return $"DELETE FROM {table} WHERE {Predicate(delete.Predicate)}";
            }
            throw new NotSupportedException(tree.GetType().Name);
        }

        private static string Predicate(DbExpression expression)
        {
            switch (expression)
            {
                case DbAndExpression and: return $"({Predicate(and.Left)} AND {Predicate(and.Right)})";
                case DbComparisonExpression equal: return $"{Predicate(equal.Left)} = {Predicate(equal.Right)}";
                case DbPropertyExpression property: return Quote(property.Property.Name);
                case DbConstantExpression constant: return Literal(constant.Value);
            }
            throw new NotSupportedException(expression.GetType().Name);
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case string text: return "'" + text.Replace("'", "''") + "'";
                case byte[] bytes: return "X'" + string.Concat(bytes.Select(b => b.ToString("X2"))) + "'";
                case Guid guid: return Literal(guid.ToByteArray());
                case bool flag: return flag ? "1" : "0";
                case DateTime time: return "'" + time.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
                case IFormattable number: return number.ToString(null, CultureInfo.InvariantCulture);
            }
            return "'" + value + "'";
        }

        private static string Column(ColumnModel column, bool primaryKey)
        {
            string type;
            switch (column.Type)
            {
                case PrimitiveTypeKind.Boolean: case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.Int16: case PrimitiveTypeKind.Int32: case PrimitiveTypeKind.Int64: case PrimitiveTypeKind.SByte:
                    type = column.Type == PrimitiveTypeKind.Boolean ? "bit" : column.Type == PrimitiveTypeKind.Int64 ? "integer" : "int"; break;
                case PrimitiveTypeKind.Binary: type = "blob"; break;
                case PrimitiveTypeKind.DateTime: case PrimitiveTypeKind.DateTimeOffset: type = "datetime"; break;
                case PrimitiveTypeKind.Decimal: type = "decimal"; break;
                case PrimitiveTypeKind.Double: case PrimitiveTypeKind.Single: type = "real"; break;
                case PrimitiveTypeKind.Guid: type = "uniqueidentifier"; break;
                default: type = column.MaxLength.HasValue ? $"nvarchar({column.MaxLength})" : "text"; break;
            }
            if (primaryKey && column.IsIdentity) type = "integer";
            string sql = $"{Quote(column.Name)} {type}";
            if (primaryKey) sql += column.IsIdentity ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY";
            if (column.IsNullable == false) sql += " NOT NULL";
            if (column.IsNullable == false && !primaryKey && column.DefaultValue == null)
                sql += " DEFAULT " + (column.ClrDefaultValue is DateTime ? "'0001-01-01 00:00:00'" : Literal(column.ClrDefaultValue));
            else if (column.DefaultValue != null) sql += " DEFAULT " + Literal(column.DefaultValue);
            return sql;
        }

        private static string Name(string name) => Quote(name.Split('.').Last());
        private static string Quote(string name) => "\"" + name + "\"";
    }
}
