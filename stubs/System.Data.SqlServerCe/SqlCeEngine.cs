// Stands in for SQL Server Compact's SqlCeEngine (System.Data.SqlServerCe, not served): creates an
// empty SQLite file; the callers then create the tables.

#region

using Microsoft.Data.Sqlite;

#endregion

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            using (SqlCeConnection connection = new SqlCeConnection(_connectionString, SqliteOpenMode.ReadWriteCreate))
            {
                connection.Open();
            }
        }
    }
}
