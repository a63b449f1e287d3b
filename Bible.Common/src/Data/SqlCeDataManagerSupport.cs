#region

using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Transactions;

#endregion

namespace Bible.Common.Data
{
    /// <summary>
    /// What every data manager (Bibles, books, commentaries, dictionaries, bookmarks, notes) does
    /// with its database file: connection strings, parameters, typed reads and batches of
    /// statements.
    /// </summary>
    public static class SqlCeDataManagerSupport
    {
        /// <summary>
        /// The connection string of a database file.
        /// </summary>
        public static string CreateConnectionString(string filePath)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder["Data Source"] = filePath;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Adds a parameter: null is stored as NULL, a Version and extended properties as their
        /// text.
        /// </summary>
        public static void AddSqlParameter(SqlCeCommand command, string name, object value)
        {
            if (value is Version || value is Bible.Data.Common.ExtendedPropertyCollection)
            {
                value = value.ToString();
            }

            command.Parameters.Add(new SqlCeParameter(name, value ?? DBNull.Value));
        }

        #region Readers

        /// <summary>
        /// NULL reads as 0.
        /// </summary>
        public static int GetInt32(SqlCeDataReader reader, string columnName)
        {
            return GetNullableInt32(reader, columnName) ?? 0;
        }

        public static int? GetNullableInt32(SqlCeDataReader reader, string columnName)
        {
            object value = reader.GetValue(reader.GetOrdinal(columnName));
            return value == DBNull.Value ? (int?)null : Convert.ToInt32(value);
        }

        /// <summary>
        /// NULL reads as 0.
        /// </summary>
        public static short GetInt16(SqlCeDataReader reader, string columnName)
        {
            return (short)GetInt32(reader, columnName);
        }

        /// <summary>
        /// NULL reads as null.
        /// </summary>
        public static string GetString(SqlCeDataReader reader, string columnName)
        {
            object value = reader.GetValue(reader.GetOrdinal(columnName));
            return value == DBNull.Value ? null : Convert.ToString(value);
        }

        /// <summary>
        /// A version such as "1.20.0.0"; null when empty or not a version.
        /// </summary>
        public static Version GetVersion(SqlCeDataReader reader, string columnName)
        {
            Version version;
            return Version.TryParse(GetString(reader, columnName), out version) ? version : null;
        }

        /// <summary>
        /// NULL reads as Guid.Empty.
        /// </summary>
        public static Guid GetGuid(SqlCeDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetValue(ordinal) == DBNull.Value ? Guid.Empty : reader.GetGuid(ordinal);
        }

        /// <summary>
        /// NULL reads as null.
        /// </summary>
        public static byte[] GetData(SqlCeDataReader reader, string columnName)
        {
            return reader.GetValue(reader.GetOrdinal(columnName)) as byte[];
        }

        #endregion

        #region Statements

        /// <summary>
        /// Runs the statements in order (schema creation and upgrades).
        /// </summary>
        public static void RunNonQuerySQL(string connectionString, Collection<string> statements)
        {
            using (SqlCeConnection connection = new SqlCeConnection(connectionString))
            {
                SqlCeCommand command = new SqlCeCommand();
                command.Connection = connection;
                connection.Open();
                foreach (string statement in statements)
                {
                    command.CommandText = statement;
                    command.ExecuteNonQuery();
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Runs one statement with its parameters.
        /// </summary>
        public static void RunNonQuerySQL(string connectionString, string sql, Collection<SqlCeParameter> parameters)
        {
            Collection<Collection<SqlCeParameter>> parameterSets = new Collection<Collection<SqlCeParameter>>();
            parameterSets.Add(parameters);
            RunNonQuerySQLs(connectionString, sql, parameterSets);
        }

        /// <summary>
        /// Runs one statement once for each parameter set: all of them or none.
        /// </summary>
        public static void RunNonQuerySQLs(string connectionString, string sql, Collection<Collection<SqlCeParameter>> parameterSets)
        {
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, TransactionManager.MaximumTimeout))
            {
                using (SqlCeConnection connection = new SqlCeConnection(connectionString))
                {
                    SqlCeCommand command = new SqlCeCommand(sql, connection);
                    connection.Open();
                    foreach (Collection<SqlCeParameter> parameters in parameterSets)
                    {
                        command.Parameters.Clear();
                        foreach (SqlCeParameter parameter in parameters)
                        {
                            command.Parameters.Add(parameter);
                        }

                        command.ExecuteNonQuery();
                    }

                    connection.Close();
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// SQL CE upgraded files of an older engine here. SQLite files have one format, so there
        /// is nothing to do.
        /// </summary>
        public static void UpgradeDatabase(string filePath)
        {
        }

        #endregion
    }
}
