// Part of the stand-in for SQL Server Compact (System.Data.SqlServerCe, not served): rewrites the
// SQL CE forms the program's SQL uses into SQLite's. Text columns compare without regard to case
// (SqlCeConnection makes NOCASE Unicode-aware).

#region

using System.Text.RegularExpressions;

#endregion

namespace System.Data.SqlServerCe
{
    internal static class SqlCeSyntax
    {
        private static readonly Regex _addConstraint = new Regex(
            @"^ALTER\s+TABLE\s+(?<table>\S+)\s+ADD\s+CONSTRAINT\s+(?<name>\S+)\s+(?<kind>PRIMARY\s+KEY|UNIQUE|FOREIGN\s+KEY)(\s+NONCLUSTERED)?\s*(?<columns>\([^)]*\))",
            RegexOptions.IgnoreCase);

        private static readonly Regex _deleteWithoutFrom = new Regex(@"^DELETE\s+(?!FROM\b)", RegexOptions.IgnoreCase);

        private static readonly Regex _nonClusteredIndex = new Regex(@"^CREATE\s+NONCLUSTERED\s+INDEX\s+", RegexOptions.IgnoreCase);

        private static readonly Regex _columnType = new Regex(@"(?<=\]\s+)(nvarchar\s*\(\s*\d+\s*\)|(ntext|uniqueidentifier|image)\b)", RegexOptions.IgnoreCase);

        /// <summary>
        /// The statement for SQLite, or null when SQLite has nothing to do (a foreign key added
        /// afterwards: SQLite cannot add one, and does not enforce them by default).
        /// </summary>
        internal static string ToSqlite(string sql)
        {
            string text = sql.Trim();

            Match constraint = _addConstraint.Match(text);
            if (constraint.Success)
            {
                if (constraint.Groups["kind"].Value.StartsWith("FOREIGN", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                return string.Format("CREATE UNIQUE INDEX {0} ON {1} {2};", constraint.Groups["name"].Value, constraint.Groups["table"].Value, constraint.Groups["columns"].Value);
            }

            text = _deleteWithoutFrom.Replace(text, "DELETE FROM ");
            // IF NOT EXISTS lets the version upgrades re-create an index that is already there.
            text = _nonClusteredIndex.Replace(text, "CREATE INDEX IF NOT EXISTS ");
            if (text.StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase))
            {
                text = _columnType.Replace(text, ColumnType);
            }

            return text;
        }

        /// <summary>
        /// nvarchar and ntext compare without regard to case; a Guid is stored as its text.
        /// </summary>
        private static string ColumnType(Match type)
        {
            switch (char.ToLowerInvariant(type.Value[0]))
            {
                case 'n':
                    return "TEXT COLLATE NOCASE";
                case 'u':
                    return "TEXT";
                default:
                    return "BLOB";
            }
        }
    }
}
