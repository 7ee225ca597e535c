// Stand-in for SQL Server that hands the work on to MariaDB: NHibernate driver that rewrites SQL Server built-ins.
using System.Data.Common;
using NHibernate.Driver.MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>MySqlConnector driver that lets GETUTCDATE() and EXEC sp_spaceused run on MariaDB.</summary>
    public class MariaDbDriver : MySqlConnectorDriver
    {
        public override void AdjustCommand(DbCommand command)
        {
            base.AdjustCommand(command);
            string text = command.CommandText;
            string rewritten = SqlServerBuiltIns.Rewrite(text);
            if (rewritten != text) command.CommandText = rewritten;
        }
    }
}
