/*
 * Builds and wires the NHibernate persistence layer from the configured connection string, and
 * prepares extra databases that are given the same mapped schema. Initialize builds a session
 * factory through ConfigurePersistence and registers it and a unit-of-work factory as container
 * singletons, linked to each other. It then checks the stored application version and plugin
 * tokens inside units of work, so those checks depend on the registrations made just before them.
 * GetConnectionStringFor and ConfigurePersistence serve both Initialize and
 * CreateEmptyClonedDatabase. The production database name is cached once at construction; other
 * connection data is reread from configuration on each call.
 */
namespace Ident.PersistenceAccess.Services
{
    using System;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;

    using Ident.Infrastructure.Interfaces;
    using Ident.Infrastructure.Services;
    using Ident.ObjectModel.DataTypes;
    using Ident.ObjectModel.Plugin;
    using Ident.PersistenceAccess.Configuration;
    using Ident.PersistenceAccess.Resources;

    using Unity;
    using Unity.Lifetime;
    using Microsoft.Practices.Unity.InterceptionExtension;

    using NHibernate.Engine;

    using Ralsatra.ApplicationFramework.Foundation.Data;
    using Ralsatra.ApplicationFramework.Foundation.Exceptions;
    using Ralsatra.ApplicationFramework.Foundation.Logging;
    using Ralsatra.ApplicationFramework.Internationalization;
    using Ralsatra.ApplicationFramework.NH.Persistence;
    using Ralsatra.ApplicationFramework.NH.Persistence.Utils;
    using Ralsatra.ApplicationFramework.Presentation.Dialogs;
    using Ralsatra.GalteLin.Services;

    using Configuration = NHibernate.Cfg.Configuration;
    using ISessionFactory = NHibernate.ISessionFactory;

    /// <summary>
    /// Service class responsible for initializing prsistence layer.
    /// </summary>
    public class PersistenceInitializationService : IPersistenceInitializationService
    {
        private readonly IUnityContainer container;
        private readonly IPluginManager pluginManager;
        private readonly ISystemConstantsService systemConstantsService;
        /// <summary>
        /// Initial catalog of the configured connection string, read once; IsProductionDatabaseName
        /// compares against this cached value.
        /// </summary>
        private readonly string productionDatabaseName;

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistenceInitializationService"/> class.
        /// </summary>
        /// <param name="container">The UnityContainer.</param>
        /// <param name="pluginManager">The plugin manager.</param>
        /// <param name="systemConstantsService">the system constant service instance</param>
        public PersistenceInitializationService(IUnityContainer container, IPluginManager pluginManager, ISystemConstantsService systemConstantsService)
        {
            this.container = container;
            this.pluginManager = pluginManager;
            this.systemConstantsService = systemConstantsService;

            // A missing section or connection string name makes the member access below throw, so
            // the service cannot be constructed without this configuration.
            var persistenceConfigurationSection = (PersistenceConfigurationSection)ConfigurationManager.GetSection("persistenceConfigurationSection");
            var connectionstring = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[persistenceConfigurationSection.ConnectionStringName].ConnectionString);
            this.productionDatabaseName = connectionstring.InitialCatalog;
        }

        #region IPersistenceService Members
        /// <summary>
        /// Initializes the persistence layer.
        /// </summary>
        [Tag("ServiceCall")]
        public void Initialize()
        {
            // Setup is skipped entirely when authentication is activated, so this method then
            // registers no session or unit-of-work factory.
            if (!SecurityConfigurationUtility.AuthenticationActivated)
            {
                var sessionFactory =
                    new SessionFactoryProxy((ConfigurePersistence().BuildSessionFactory()) as ISessionFactoryImplementor, this, this.container.Resolve<IRalsatraLoggerFacade>());

                // The same proxy is registered under both interfaces with container-controlled
                // lifetime, so every later resolve of either returns this one object.
                this.container.RegisterInstance<ISessionFactory>(sessionFactory, new ContainerControlledLifetimeManager());
                this.container.RegisterInstance<ISessionFactoryProxy>(sessionFactory, new ContainerControlledLifetimeManager());


                // Resolving ISessionFactory here returns the proxy registered just above.
                var unitOfWorkFactory = new UnitOfWorkFactory(this.container.Resolve<IRalsatraLoggerFacade>(), this.container.Resolve<ISessionFactory>());

                this.container.RegisterInstance<IUnitOfWorkFactory>(unitOfWorkFactory, new ContainerControlledLifetimeManager());

                // Also registered as the session lifetime observer and handed to the proxy, so
                // proxy and factory reference each other before the checks below open units of
                // work.
                this.container.RegisterInstance<ISessionLifetimeObserver>(unitOfWorkFactory, new ContainerControlledLifetimeManager());
                sessionFactory.InitializeUnitOfWorkFactory(unitOfWorkFactory);

                // If the user confirms the version mismatch dialog the process exits, so the
                // plugin check runs only after a matching or accepted version.
                this.MatchApplicationVersionToDatabase();

                this.MatchPluginConfigurationToDatabase();
            }
        }

        /// <summary>
        /// Returns the configured connection string, replacing its initial catalog when
        /// databaseName is non-empty and differs; for null or empty input the configured catalog
        /// stays. For example, configured catalog Prod and input Archive1 give the same settings
        /// with Initial Catalog=Archive1.
        /// </summary>
        public string GetConnectionStringFor(string databaseName)
        {
            var persistenceConfigurationSection = (PersistenceConfigurationSection)ConfigurationManager.GetSection("persistenceConfigurationSection");
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[persistenceConfigurationSection.ConnectionStringName].ConnectionString);
            if (!string.IsNullOrEmpty(databaseName) && sqlConnectionStringBuilder.InitialCatalog != databaseName)
            {
                sqlConnectionStringBuilder.InitialCatalog = databaseName;
            }

            return sqlConnectionStringBuilder.ToString();
        }

        /// <summary>
        /// Reads the catalog from configuration on every call rather than from the cached instance
        /// field; used by CreateEmptyClonedDatabase.
        /// </summary>
        private static string GetProductionDatabaseName()
        {
            var persistenceConfigurationSection = (PersistenceConfigurationSection)ConfigurationManager.GetSection("persistenceConfigurationSection");
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[persistenceConfigurationSection.ConnectionStringName].ConnectionString);

            return sqlConnectionStringBuilder.InitialCatalog;
        }

        public bool IsProductionDatabaseName(string databaseName)
        {
            // Case-insensitive through invariant upper casing, so prod matches PROD; a null
            // databaseName throws here.
            return this.productionDatabaseName.ToUpperInvariant() == databaseName.ToUpperInvariant();
        }

        public Configuration ConfigurePersistence()
        {
            return this.ConfigurePersistence(null);
        }

        /// <summary>
        /// Loads base settings from the named XML file, overrides connection string and cache
        /// provider, then adds the mappings embedded in each plugin assembly.
        /// </summary>
        public Configuration ConfigurePersistence(string databaseName)
        {
            var connectionstring = this.GetConnectionStringFor(databaseName);
            var configuration = new Configuration().Configure("HibernateWithConnectionString.cfg.xml");

            configuration.SetProperty("connection.connection_string", connectionstring);
            configuration.SetProperty("cache.provider_class", "NHibernate.Cache.HashtableCacheProvider");
            var pluginAssemblies = this.pluginManager.GetAllPluginAssemblies();

            if (pluginAssemblies != null)
            {
                foreach (Assembly assembly in pluginAssemblies)
                {
                    configuration.AddAssembly(assembly);
                }

                // Set only when a plugin assembly list exists; with a null list this property is
                // left as loaded from the file.
                configuration.SetProperty("hbm2ddl.keywords", "none");
            }

            return configuration;
        }

        /// <summary>
        /// Recreates the schema in databaseName from the configuration built for that database,
        /// then runs the embedded scripts that refer to the production database by name.
        /// </summary>
        public void CreateEmptyClonedDatabase(string databaseName)
        {
            var connectionString = this.GetConnectionStringFor(databaseName);
            var configuration = this.ConfigurePersistence(databaseName);

            new SqlServerExpressDatabaseHelper(connectionString, configuration).ReCreateDb();

            CreateArchvingSkripts(GetProductionDatabaseName(), this.systemConstantsService.MaximumProductionDatabaseSizeInPercent, connectionString);
        }

        /// <summary>
        /// The scripts run only when authentication is activated, the opposite of the condition
        /// that lets Initialize do its work.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:SqlQueryString", Justification = "XY: Input does not come from user interface.")]
        private static void CreateArchvingSkripts(string productionDatabaseName, int maximumProductionDatabaseSizeInPercent, string connectionString)
        {
            if (SecurityConfigurationUtility.AuthenticationActivated)
            {
                using var sqlConnection = new SqlConnection(connectionString);
                // Each script is a composite format string from an embedded resource; index 0
                // receives the production database name, and for the archiving-state script index
                // 1 receives the maximum size percentage.
                var sqlAuditoriumSkript = StringFormatter.Format(CultureInfo.InvariantCulture, GetCommandTextForSkript(ReferenceDbSkripts.AuditoriumSkriptName), productionDatabaseName);
                var sqlAuditoriumFreeSkript = StringFormatter.Format(CultureInfo.InvariantCulture, GetCommandTextForSkript(ReferenceDbSkripts.AuditoriumFreeSkriptName), productionDatabaseName);
                var sqlCheckArchivingStateSkript = StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        GetCommandTextForSkript(ReferenceDbSkripts.CheckArchivingStateSkriptName),
                        productionDatabaseName,
                        maximumProductionDatabaseSizeInPercent);
                var sqlSetBackForAuditoriumSkript = StringFormatter.Format(CultureInfo.InvariantCulture, GetCommandTextForSkript(ReferenceDbSkripts.SetBackForAuditoriumSkriptName), productionDatabaseName);

                using var sqlAuditorium = new SqlCommand(sqlAuditoriumSkript, sqlConnection);
                using var sqlAuditoriumFree = new SqlCommand(sqlAuditoriumFreeSkript, sqlConnection);
                using var sqlCheckArchivingState = new SqlCommand(sqlCheckArchivingStateSkript, sqlConnection);
                using var sqlSetBackForAuditorium = new SqlCommand(sqlSetBackForAuditoriumSkript, sqlConnection);
                // All four commands share one connection opened once and run in the fixed order
                // below; an exception from any of them skips the rest, and the using declarations
                // still dispose the connection and commands.
                sqlConnection.Open();

                sqlAuditorium.ExecuteNonQuery();
                sqlAuditoriumFree.ExecuteNonQuery();
                sqlCheckArchivingState.ExecuteNonQuery();
                sqlSetBackForAuditorium.ExecuteNonQuery();

                sqlConnection.Close();
            }
        }

        /// <summary>
        /// Reads a manifest resource of this assembly as text; the name must match the embedded
        /// resource name exactly, and an unknown name returns an empty string instead of throwing.
        /// </summary>
        private static string GetCommandTextForSkript(string scriptName)
        {
            var skript = string.Empty;
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(scriptName))
            {
                if (resourceStream != null)
                {
                    skript = new StreamReader(resourceStream).ReadToEnd();
                }
            }

            return skript;
        }

        /// <summary>
        /// Compares only the major, minor and maintenance parts of the version from the security
        /// configuration with the version stored in the database. For example, 3.2.1 against a
        /// stored 3.3.1 differs in minor and shows the dialog, while equal first three parts pass
        /// silently.
        /// </summary>
        private void MatchApplicationVersionToDatabase()
        {
            if (SecurityConfigurationUtility.AuthenticationActivated)
            {
                return;
            }

            // The open unit of work supplies the session used by the repository call and is
            // disposed when the block ends.
            using (this.container.Resolve<IUnitOfWorkFactory>().Create())
            {
                var fileVersion = this.container.Resolve<ISecurityConfiguration>().ApplicationVersion;
                var codedVersion = RalsatraVersion.Parse(fileVersion);
                var databasedVersion = this.container.Resolve<IApplicationVersionRepository>().GetApplicationVersion().ApplicationNewVersion;

                if (codedVersion.MajorVersion != databasedVersion.MajorVersion
                    || codedVersion.MinorVersion != databasedVersion.MinorVersion
                    || codedVersion.MaintenanceVersion != databasedVersion.MaintenanceVersion)
                {
                    var message =
                        new RalsatraMessage(ErrorMessages.MessageKeys.applicationVersionMismatchMessage, databasedVersion, fileVersion);
                    // Exits with code 0 only when the dialog returns OK; any other result lets
                    // startup continue despite the mismatch.
                    if (this.container.Resolve<IInformationDialogViewModel>().ShowInformation(message, Resources.Labels.Information_lbl) == MessageBoxResult.OK)
                    {
                        System.Environment.Exit(0);
                    }
                }
            }
        }

        private void MatchPluginConfigurationToDatabase()
        {
            if (!SecurityConfigurationUtility.AuthenticationActivated)
            {
                var pluginModules = this.pluginManager.AllPlugins;
                using (this.container.Resolve<IUnitOfWorkFactory>().Create())
                {
                    // The plugin repository is cast to its generic repository interface to call
                    // GetAll; a null result ends the check without error.
                    var dbPluginKeys = ((IRepositoryWithTypedId<PluginKey, int>)this.container.Resolve<IPluginRepository>()).GetAll();

                    if (dbPluginKeys == null)
                    {
                        return;
                    }

                    // Pairs every stored key with every loaded plugin and keeps stored keys that
                    // compare equal to a plugin's key under the == operator but carry a different
                    // PublicToken. The query is deferred, so Count and First each enumerate it
                    // again.
                    var publicTokenMismatch =
                        dbPluginKeys.SelectMany(pk => pluginModules, (pk, pm) => new { pk, pm })
                            .Where(z => (z.pk == z.pm.PluginKey) && (z.pk.PublicToken != z.pm.PluginKey.PublicToken))
                            .Select(z => z.pk);

                    if (publicTokenMismatch.Count() > 0)
                    {
                        // Only the first mismatching stored key is named in the exception message.
                        throw new RalsatraException(new RalsatraMessage(ErrorMessages.MessageKeys.PersistenceInitalizationService_PluginPublicTokenDoesntMatch, publicTokenMismatch.First().ToString()));
                    }
                }
            }
        }
        #endregion
    }
}
