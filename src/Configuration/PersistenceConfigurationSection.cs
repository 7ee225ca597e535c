using System.Configuration;


namespace Ident.PersistenceAccess.Configuration
{
	/// <summary>
	/// Provides access to the persistence sections of the application configuration file.
	/// </summary>
	public class PersistenceConfigurationSection : ConfigurationSection
	{
		/// <summary>
		/// The name under which the section is registered in the application configuration file.
		/// </summary>
		public const string SectionName = "persistenceConfigurationSection";

		/// <summary>
		/// Optional attribute; when it is absent the property returns the empty default, so callers
		/// must handle an empty name.
		/// </summary>
		[ConfigurationProperty("ConnectionStringName", DefaultValue = "", IsRequired = false)]
		public string ConnectionStringName => (string) base["ConnectionStringName"];

		[ConfigurationProperty("MembershipDatabaseName", DefaultValue = "", IsRequired = false)]
		public string MembershipDatabaseName => (string) base["MembershipDatabaseName"];

		/// <summary>
		/// The default is written as text; the configuration system converts it to bool.
		/// </summary>
		[ConfigurationProperty("IsSqlCeExpressConnection", DefaultValue = "false", IsRequired = false)]
		public bool IsSqlCeExpressConnection => (bool) base["IsSqlCeExpressConnection"];
	}
}
