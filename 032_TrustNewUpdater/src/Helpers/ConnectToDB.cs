using System.Configuration;
using System.Data.SqlClient;

namespace TrustNewUpdater.Helpers
{
    /// <summary>The local Trust database (connectionStringLocalDB): its Settings and Store tables.</summary>
    public static class ConnectToDB
    {
        private static int Execute(string sql)
        {
            using (var connection = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalDB"]))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static int InsertToDB(string sql) => Execute(sql);

        public static int DeleteFromDB(string sql) => Execute(sql);

        public static string getValuesFromStore(string key)
        {
            using (var connection = new SqlConnection(ConfigurationManager.AppSettings["connectionStringLocalDB"]))
            using (var command = new SqlCommand("select [Value] from [dbo].[Store] where [Key] = @key", connection))
            {
                command.Parameters.AddWithValue("@key", key);
                connection.Open();
                return command.ExecuteScalar()?.ToString() ?? "";
            }
        }
    }
}
