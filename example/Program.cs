/*
 * Runs the library end to end against a local database server. It starts the server, wires the
 * container and creates the production database when it is missing. It then initializes
 * persistence, and in one unit of work reads the stored application version and saves and lists
 * plugin keys.
 */
using System;
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.Plugin;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Unity;

namespace Ident.PersistenceAccess.Example
{
	/// <summary>
	/// The library's start as the program does it, then a few real calls.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			// NHibernate reads HibernateWithConnectionString.cfg.xml from the working folder.
			Environment.CurrentDirectory = AppContext.BaseDirectory;
			// The using declaration keeps the server running until Main returns, which is after
			// every database call below.
			using var sqlServer = ProgramContainer.StartSqlServerStandIn();
			var container = ProgramContainer.Create();
			// Passing true leaves an existing database untouched, so repeated runs keep their
			// data.
			ProgramContainer.CreateProductionDatabase(container, true);
			// The initialization service is a container singleton, so this is the same instance
			// that CreateProductionDatabase used.
			container.Resolve<IPersistenceInitializationService>().Initialize();

			using (var unitOfWork = container.Resolve<IUnitOfWorkFactory>().Create())
			using (var transaction = unitOfWork.StartTransaction())
			{
				var version = container.Resolve<IApplicationVersionRepository>().GetApplicationVersion().ApplicationNewVersion;
				Console.WriteLine("Database version: " + version);

				var plugins = container.Resolve<IPluginRepository>();
				// The tick count gives each run's plugin name a different suffix.
				plugins.SaveOrUpdate(new PluginKey { PluginName = "Example plugin " + DateTime.UtcNow.Ticks, PublicToken = "b77a5c561934e089" });
				transaction.Commit();
				// GetAll runs after Commit, still inside the same unit of work and transaction
				// scope.
				Console.WriteLine("Plugin keys: " + string.Join(", ", plugins.GetAll().Select(key => key.PluginName + " (" + key.PublicToken + ")")));
			}
		}
	}
}
