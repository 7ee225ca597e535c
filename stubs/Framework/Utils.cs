// Stand-in for the company framework's database helper (Ralsatra.ApplicationFramework.NH.Persistence.Utils).
// SQL Server Express is replaced by MariaDB: the database is dropped and created over MySqlConnector, then
// NHibernate's SchemaExport creates the schema from the configuration.
using MySqlConnector;
using NHibernate.Tool.hbm2ddl;
using Configuration = NHibernate.Cfg.Configuration;

namespace Ralsatra.ApplicationFramework.NH.Persistence.Utils
{
	public class SqlServerExpressDatabaseHelper
	{
		private readonly string connectionString;
		private readonly Configuration configuration;

		public SqlServerExpressDatabaseHelper(string connectionString, Configuration configuration)
		{
			this.connectionString = connectionString;
			this.configuration = configuration;
		}

		public void ReCreateDb()
		{
			var builder = new MySqlConnectionStringBuilder(connectionString);
			var quotedName = "`" + builder.Database.Replace("`", "``") + "`";
			builder.Database = string.Empty;
			using (var connection = new MySqlConnection(builder.ConnectionString))
			{
				connection.Open();
				using (var command = new MySqlCommand("DROP DATABASE IF EXISTS " + quotedName + "; CREATE DATABASE " + quotedName, connection))
				{
					command.ExecuteNonQuery();
				}
			}

			new SchemaExport(configuration).Create(false, true);
		}
	}
}
