// Stands in for SQL Server Compact's exceptions (System.Data.SqlServerCe, not served).
// ErrorCode carries SQLite's own result code (e.g. 14 cannot open, 19 constraint, 26 not a
// database, on which alone the readers delete the file); nothing maps to SQL CE's 0x80004005.

#region

using System.Data.Common;
using Microsoft.Data.Sqlite;

#endregion

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        internal SqlCeException(SqliteException inner)
            : base(inner.Message, inner)
        {
            HResult = inner.SqliteErrorCode;
        }

        protected SqlCeException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// SQL CE raised it for files of an older engine version. SQLite files have one format, so it
    /// is never raised here (a file that is no database gives a SqlCeException with code 26).
    /// </summary>
    public class SqlCeInvalidDatabaseFormatException : SqlCeException
    {
        public SqlCeInvalidDatabaseFormatException(string message)
            : base(message)
        {
        }
    }
}
