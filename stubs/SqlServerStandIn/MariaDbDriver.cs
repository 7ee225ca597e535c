// Stand-in for SQL Server that hands the work on to MariaDB: NHibernate driver that rewrites SQL Server built-ins.
using System.Data.Common;
using System.Text.RegularExpressions;
using NHibernate.Driver.MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>MySqlConnector driver that lets GETUTCDATE() and EXEC sp_spaceused run on MariaDB.</summary>
    public class MariaDbDriver : MySqlConnectorDriver
    {
        private static readonly Regex UtcDate = new Regex(@"\bGETUTCDATE\s*\(\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex SpaceUsed = new Regex(@"^\s*EXEC\s+sp_spaceused\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>One row, one string column database_size such as "12.34 MB" for the current database.</summary>
        private const string SpaceUsedQuery =
            "SELECT CONCAT(CAST(COALESCE(SUM(data_length + index_length), 0) / 1048576 AS DECIMAL(20,2)), ' MB') AS database_size " +
            "FROM information_schema.tables WHERE table_schema = DATABASE()";

        public override void AdjustCommand(DbCommand command)
        {
            base.AdjustCommand(command);
            command.CommandText = Rewrite(command.CommandText);
        }

        private static string Rewrite(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            if (SpaceUsed.IsMatch(sql)) return SpaceUsedQuery;
            return UtcDate.Replace(sql, "UTC_TIMESTAMP()");
        }
    }
}
