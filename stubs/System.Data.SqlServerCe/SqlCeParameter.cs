// Stands in for SQL Server Compact's SqlCeParameter and SqlCeParameterCollection
// (System.Data.SqlServerCe, not served). SQLite types values by themselves, so the declared
// SqlDbType, size and DbType are kept for the callers only.

#region

using System.Collections.ObjectModel;

#endregion

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, SqlDbType dbType, int size)
        {
            ParameterName = parameterName;
        }

        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }

        /// <summary>
        /// Null is stored as NULL.
        /// </summary>
        public object Value { get; set; }

        public DbType DbType { get; set; }
    }

    public sealed class SqlCeParameterCollection : Collection<SqlCeParameter>
    {
        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            SqlCeParameter parameter = new SqlCeParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }

        public void AddRange(SqlCeParameter[] values)
        {
            foreach (SqlCeParameter parameter in values)
            {
                Add(parameter);
            }
        }
    }
}
