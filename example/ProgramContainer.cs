/*
 * Builds the container and prepares the database that the example runs against. Create registers
 * each host service as one ready-made instance and maps each library interface to a concrete
 * class. Only the persistence initialization service among the mapped types is a container
 * singleton; the others are built anew on each Resolve. CreateProductionDatabase needs a container
 * from Create, because it resolves the initialization service and the security configuration from
 * it. Main calls CreateProductionDatabase before Initialize.
 */
using System.Configuration;
using System.Data.SqlClient;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.PersistenceAccess.Configuration;
using Ident.PersistenceAccess.Factories;
using Ident.PersistenceAccess.Repositories;
using Ident.PersistenceAccess.Services;
using Microsoft.Practices.Composite.Events;
using MySqlConnector;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Presentation.Dialogs;
using SqlServerStandIn;
using Unity;
using Unity.Lifetime;

namespace Ident.PersistenceAccess.Example
{
	/// <summary>
	/// The Unity container as the program wires it: its own services and the library's repositories.
	/// </summary>
	public static class ProgramContainer
	{
		public static IUnityContainer Create()
		{
			var container = new UnityContainer();
			// RegisterInstance hands out this same object on every Resolve, so state kept on it,
			// such as logged lines or preset answers, is shared by every consumer.
			container.RegisterInstance<IRalsatraLoggerFacade>(new ConsoleLogger());
			container.RegisterInstance<ISystemConstantsService>(new SystemConstants());
			container.RegisterInstance<IApplicationIdService>(new ApplicationIdService());
			container.RegisterInstance<ISessionController>(new SessionController());
			container.RegisterInstance<IArchiveDatabaseService>(new ArchiveDatabaseService());
			container.RegisterInstance<IObjectLockService>(new ObjectLockService());
			container.RegisterInstance<IPluginManager>(new PluginManager());
			container.RegisterInstance<ISecurityConfiguration>(new SecurityConfiguration());
			container.RegisterInstance<IInformationDialogViewModel>(new InformationDialog());
			container.RegisterInstance<IEventAggregator>(new EventAggregator());

			// The container-controlled lifetime keeps one instance per container, so
			// CreateProductionDatabase and Main's Initialize call share it.
			container.RegisterType<IPersistenceInitializationService, PersistenceInitializationService>(new ContainerControlledLifetimeManager());
			// With no lifetime manager, each of these types is built anew on every Resolve, and
			// Unity fills its constructor parameters from the registrations in this method.
			container.RegisterType<IApplicationVersionRepository, ApplicationVersionRepository>();
			container.RegisterType<IPluginRepository, PluginRepository>();
			container.RegisterType<ISystemSettingsRepository, SystemSettingsRepository>();
			container.RegisterType<IInstrumentRepository, InstrumentRepository>();
			container.RegisterType<ILegacyMDxCyclerRepository, LegacyMDxCyclerRepository>();
			container.RegisterType<IOpticalConfigurationRepository, OpticalConfigurationRepository>();
			container.RegisterType<IRotorTypeRepository, RotorTypeRepository>();
			container.RegisterType<IShootLocationRepository, ShootLocationRepository>();
			container.RegisterType<IFirmwareVersionRepository, FirmwareVersionRepository>();
			container.RegisterType<ILocalSettingsRepository, LocalSettingsRepository>();
			container.RegisterType<IQIAsymphonyAutoImportErrorRepository, QIAsymphonyAutoImportErrorRepository>();
			container.RegisterType<IReportProfileRepository, ReportProfileRepository>();
			container.RegisterType<IAssayProfileRepository, AssayProfileRepository>();
			container.RegisterType<IExperimentRepositoryFactory, ExperimentRepositoryFactory>();
			container.RegisterType<IAuditTrailRepositoryFactory, AuditTrialRepositoryFactory>();
			container.RegisterType<IArchivingUnitOfWorkFactory, ArchivingUnitOfWorkFactory>();
			container.RegisterType<IExperimentRepositoryProxy, ExperimentRepositoryProxy>();
			container.RegisterType<IExperimentHeaderRepository, ExperimentHeaderRepository>();
			container.RegisterType<IDatabaseUsageService, DatabaseUsageService>();
			container.RegisterType<IWorklistRepository, WorklistRepository>();
			return container;
		}

		/// <summary>
		/// Starts the SQL Server stand-in where the application's settings say.
		/// </summary>
		public static TdsEndpoint StartSqlServerStandIn()
		{
			// A missing port setting makes int.Parse throw. The endpoint is started before it is
			// returned, so the caller owns a running endpoint and disposes it, as Main does with
			// using var.
			var endpoint = new TdsEndpoint(ConfigurationManager.AppSettings["SqlServerStandInAddress"], int.Parse(ConfigurationManager.AppSettings["SqlServerStandInPort"]));
			endpoint.Start();
			return endpoint;
		}

		/// <summary>
		/// Creates the production database with its schema and the application's version row; with
		/// <paramref name="onlyWhenMissing"/> an existing database is left as it is.
		/// </summary>
		public static void CreateProductionDatabase(IUnityContainer container, bool onlyWhenMissing)
		{
			// The database name is the Initial Catalog of the connection string that the
			// persistence section names; for example, "Initial Catalog=Lab" gives "Lab".
			var section = (PersistenceConfigurationSection)ConfigurationManager.GetSection(PersistenceConfigurationSection.SectionName);
			var name = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[section.ConnectionStringName].ConnectionString).InitialCatalog;
			var initializationService = container.Resolve<IPersistenceInitializationService>();
			// Clearing Database connects to the server without selecting a database, so the
			// existence check still works when the database is not there yet.
			var server = new MySqlConnectionStringBuilder(initializationService.GetConnectionStringFor(name)) { Database = string.Empty };
			using (var connection = new MySqlConnection(server.ConnectionString))
			{
				connection.Open();
				// A parameterized query against information_schema.schemata. MySQL returns
				// COUNT(*) as a 64-bit integer, hence the cast to long below.
				var exists = new MySqlCommand("SELECT COUNT(*) FROM information_schema.schemata WHERE schema_name = @name", connection);
				exists.Parameters.AddWithValue("@name", name);
				// With onlyWhenMissing false, the && short-circuits: the count never runs and the
				// database is created in any case. With true and a count of 1, the method returns
				// before anything is created. In both cases using closes the connection.
				if (onlyWhenMissing && (long)exists.ExecuteScalar() > 0)
				{
					return;
				}
			}

			// After creating the database, the method opens a connection to it to insert one
			// ApplicationVersion row.
			initializationService.CreateEmptyClonedDatabase(name);
			var version = RalsatraVersion.Parse(container.Resolve<ISecurityConfiguration>().ApplicationVersion);
			using (var connection = new MySqlConnection(initializationService.GetConnectionStringFor(name)))
			{
				connection.Open();
				// Each version part is passed as its own parameter into its own column.
				var insert = new MySqlCommand("INSERT INTO ApplicationVersion (MajorVersion, MinorVersion, MaintenanceVersion, BuildVersion) VALUES (@major, @minor, @maintenance, @build)", connection);
				insert.Parameters.AddWithValue("@major", version.MajorVersion);
				insert.Parameters.AddWithValue("@minor", version.MinorVersion);
				insert.Parameters.AddWithValue("@maintenance", version.MaintenanceVersion);
				insert.Parameters.AddWithValue("@build", version.BuildVersion);
				insert.ExecuteNonQuery();
			}
		}
	}
}
