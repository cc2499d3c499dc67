/*
 * Registers the SQL Server Compact 4.0 factory in the process's DbProviderFactories table at
 * runtime by editing the DataSet that ConfigurationManager returns for the system.data section. An
 * existing row with the same invariant name is removed before the new row is added, so repeated
 * calls replace the entry rather than duplicate it. A ConstraintException from the table is logged
 * as not connected instead of thrown.
 */
using System.Configuration;
using System.Data;

namespace SQLCompact
{
    /// <summary>
    /// Регистрация провайдера SQL Server Compact 4.0
    /// </summary>
    internal static class SQL40
    {
        public static void Initialize()
        {
            try
            {
                var providerName = "Microsoft SQL Server Compact Data Provider 4.0";
                var invariantName = "System.Data.SqlServerCe.3.5";
                var description = ".NET Framework Data Provider for Microsoft SQL Server Compact";
                var factoryType = "System.Data.SqlServerCe.SqlCeProviderFactory, System.Data.SqlServerCe, Version=4.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";

                var dataSet = ConfigurationManager.GetSection("system.data") as DataSet;
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    var providers = dataSet.Tables[0];
                    foreach (DataRow row in providers.Rows)
                    {
                        if (row["InvariantName"] as string == invariantName)
                        {
                            // The loop breaks right after Remove, because changing the Rows
                            // collection while enumerating it would make the next iteration throw.
                            providers.Rows.Remove(row);
                            break;
                        }
                    }
                    providers.Rows.Add(new object[] { providerName, description, invariantName, factoryType });
                }
                Resto.Front.Api.PluginContext.Log.Info("Microsoft SQL Server Compact Data Provider 4.0 connected");
            }
            catch (ConstraintException)
            {
                Resto.Front.Api.PluginContext.Log.Info("Microsoft SQL Server Compact Data Provider 4.0 not connected");
            }
        }
    }
}
