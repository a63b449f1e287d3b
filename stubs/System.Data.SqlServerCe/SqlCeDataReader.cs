// Stands in for SQL Server Compact's SqlCeDataReader (System.Data.SqlServerCe, not served): a
// forward-only reader over Microsoft.Data.Sqlite's.

#region

using Microsoft.Data.Sqlite;

#endregion

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Wraps a SQLite reader and the command that made it: Read turns SQLite errors into
    /// SqlCeException, the getters pass straight through, and Dispose releases both.
    /// </summary>
    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly SqliteCommand _command;

        private readonly SqliteDataReader _reader;

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader reader)
        {
            _command = command;
            _reader = reader;
        }

        public bool Read()
        {
            try
            {
                return _reader.Read();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        public int GetOrdinal(string name)
        {
            return _reader.GetOrdinal(name);
        }

        public object GetValue(int ordinal)
        {
            return _reader.GetValue(ordinal);
        }

        public string GetString(int ordinal)
        {
            return _reader.GetString(ordinal);
        }

        public int GetInt32(int ordinal)
        {
            return _reader.GetInt32(ordinal);
        }

        public short GetInt16(int ordinal)
        {
            return _reader.GetInt16(ordinal);
        }

        public Guid GetGuid(int ordinal)
        {
            return _reader.GetGuid(ordinal);
        }

        public void Dispose()
        {
            _reader.Dispose();
            _command.Dispose();
        }
    }
}
