// Stand-in for SQL Server that hands the work on to MariaDB: NHibernate dialect that knows MariaDB's TO_CHAR and LONGTEXT.
using System.Data;
using NHibernate;
using NHibernate.Dialect;
using NHibernate.Dialect.Function;

namespace SqlServerStandIn
{
    /// <summary>
    /// MySQL 5.7 dialect that also declares TO_CHAR (MariaDB 10.6 and later), so that HQL may select it:
    /// NHibernate refuses a function of unknown type in a select clause. Strings longer than MEDIUMTEXT holds
    /// (a CLOB, NVARCHAR(MAX) on SQL Server) are LONGTEXT, where MySQL's dialect falls back to VARCHAR(255).
    /// </summary>
    public class MariaDbDialect : MySQL57Dialect
    {
        public MariaDbDialect()
        {
            RegisterFunction("to_char", new StandardSQLFunction("to_char", NHibernateUtil.String));
            RegisterColumnType(DbType.String, int.MaxValue, "LONGTEXT");
        }
    }
}
