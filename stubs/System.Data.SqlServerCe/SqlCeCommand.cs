// Stands in for SQL Server Compact's SqlCeCommand (System.Data.SqlServerCe, not served), over
// Microsoft.Data.Sqlite. The SQL CE statements the program uses are rewritten for SQLite first
// (SqlCeSyntax); parameters stay with the command when its text changes, as in SQL CE.

#region

using Microsoft.Data.Sqlite;

#endregion

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand
    {
        public SqlCeCommand()
        {
            Parameters = new SqlCeParameterCollection();
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
            : this()
        {
            CommandText = commandText;
            Connection = connection;
        }

        public SqlCeConnection Connection { get; set; }

        public string CommandText { get; set; }

        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            string sql = SqlCeSyntax.ToSqlite(CommandText);
            if (sql == null)
            {
                return 0;
            }

            using (SqliteCommand command = CreateCommand(sql))
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    throw new SqlCeException(e);
                }
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            SqliteCommand command = CreateCommand(SqlCeSyntax.ToSqlite(CommandText));
            try
            {
                return new SqlCeDataReader(command, command.ExecuteReader());
            }
            catch (SqliteException e)
            {
                command.Dispose();
                throw new SqlCeException(e);
            }
        }

        private SqliteCommand CreateCommand(string sql)
        {
            SqliteCommand command = Connection.Connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = Connection.ActiveTransaction;
            foreach (SqlCeParameter parameter in Parameters)
            {
                // SQLite takes the type from the value; a Guid is stored as its text everywhere.
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            }

            return command;
        }
    }
}
