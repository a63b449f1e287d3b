// Stands in for SQL Server Compact's SqlCeConnection (System.Data.SqlServerCe, not served), over
// Microsoft.Data.Sqlite. A connection opened inside a TransactionScope enlists in it: its work is
// one SQLite transaction that commits or rolls back with the scope, even when the code closes the
// connection before the scope ends. Text compares without regard to case, as SQL CE did.

#region

using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Transactions;
using Microsoft.Data.Sqlite;

#endregion

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable, IEnlistmentNotification
    {
        /// <summary>
        /// LIKE patterns already turned into expressions.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Regex> _likePatterns = new ConcurrentDictionary<string, Regex>();

        private readonly SqliteConnection _connection;

        private bool _closeRequested;

        /// <summary>
        /// Opens an existing file only (as SQL CE did); SqlCeEngine.CreateDatabase makes new ones.
        /// No pooling, so a closed file can be deleted or replaced.
        /// </summary>
        public SqlCeConnection(string connectionString)
            : this(connectionString, SqliteOpenMode.ReadWrite)
        {
        }

        internal SqlCeConnection(string connectionString, SqliteOpenMode mode)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder(connectionString);
            builder.Mode = mode;
            builder.Pooling = false;
            _connection = new SqliteConnection(builder.ToString());
        }

        internal SqliteConnection Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// The transaction of the scope this connection enlisted in, until that scope ends.
        /// </summary>
        internal SqliteTransaction ActiveTransaction { get; private set; }

        public void Open()
        {
            try
            {
                _connection.Open();
                _connection.CreateCollation("NOCASE", (x, y) => string.Compare(x, y, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase));
                _connection.CreateFunction<string, string, bool>("like", Like, true);

                Transaction ambient = Transaction.Current;
                if (ambient != null)
                {
                    ActiveTransaction = _connection.BeginTransaction();
                    ambient.EnlistVolatile(this, EnlistmentOptions.None);
                }
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        /// <summary>
        /// Inside a scope the file stays open until the scope commits or rolls back.
        /// </summary>
        public void Close()
        {
            if (ActiveTransaction != null)
            {
                _closeRequested = true;
                return;
            }

            _connection.Close();
        }

        public void Dispose()
        {
            Close();
        }

        #region IEnlistmentNotification

        /// <summary>
        /// Commits here, so that a failing commit aborts the scope instead of going unnoticed.
        /// </summary>
        void IEnlistmentNotification.Prepare(PreparingEnlistment preparingEnlistment)
        {
            try
            {
                ActiveTransaction.Commit();
                EndTransaction();
                preparingEnlistment.Prepared();
            }
            catch (Exception e)
            {
                EndTransaction();
                preparingEnlistment.ForceRollback(e);
            }
        }

        void IEnlistmentNotification.Commit(Enlistment enlistment)
        {
            enlistment.Done();
        }

        void IEnlistmentNotification.Rollback(Enlistment enlistment)
        {
            if (ActiveTransaction != null)
            {
                ActiveTransaction.Rollback();
                EndTransaction();
            }

            enlistment.Done();
        }

        void IEnlistmentNotification.InDoubt(Enlistment enlistment)
        {
            enlistment.Done();
        }

        #endregion

        private void EndTransaction()
        {
            ActiveTransaction.Dispose();
            ActiveTransaction = null;
            if (_closeRequested)
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// SQL LIKE (% and _) without regard to case beyond ASCII; SQLite calls like(pattern, text).
        /// </summary>
        private static bool Like(string pattern, string text)
        {
            if (pattern == null || text == null)
            {
                return false;
            }

            Regex regex = _likePatterns.GetOrAdd(pattern, p => new Regex(
                "^" + Regex.Escape(p).Replace("%", ".*").Replace("_", ".") + "$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant));
            return regex.IsMatch(text);
        }
    }
}
