// Stand-in for SQL Server that hands the work on to MariaDB: rewrites the SQL Server built-ins the project uses.
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>Rewrites the two SQL Server built-ins used by the project into MariaDB SQL.</summary>
    public static class SqlServerBuiltIns
    {
        private static readonly Regex UtcDate = new Regex(@"\bGETUTCDATE\s*\(\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex SpaceUsed = new Regex(@"^\s*EXEC\s+sp_spaceused\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>One row, one string column database_size such as "12.34 MB" for the current database.</summary>
        public const string SpaceUsedQuery =
            "SELECT CONCAT(CAST(COALESCE(SUM(data_length + index_length), 0) / 1048576 AS DECIMAL(20,2)), ' MB') AS database_size " +
            "FROM information_schema.tables WHERE table_schema = DATABASE()";

        public static string Rewrite(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            if (SpaceUsed.IsMatch(sql)) return SpaceUsedQuery;
            return UtcDate.Replace(sql, "UTC_TIMESTAMP()");
        }
    }
}
