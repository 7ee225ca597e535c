/*
 * Checks the start-up wiring: after Initialize the session factory resolves to the proxy, and the
 * unit-of-work factory is also the session lifetime observer. It also checks per-database
 * connection strings and mappings, archive factories with units of work attached to the ambient
 * session, the version check dialog and the plugin token check. Tests that need changed settings
 * or a new Initialize build their own container, so the shared fixture stays as it was.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.ObjectModel.Plugin;
using Ident.PersistenceAccess.Example;
using Ident.PersistenceAccess.Tests.Harness;
using NHibernate;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Ralsatra.ApplicationFramework.NH.Persistence;
using Ralsatra.ApplicationFramework.Presentation.Dialogs;
using Unity;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	[Collection("Program")]
	public class StartupTests
	{
		private readonly ProgramFixture program;

		public StartupTests(ProgramFixture program)
		{
			this.program = program;
		}

		private IPersistenceInitializationService InitializationService
		{
			get { return program.Resolve<IPersistenceInitializationService>(); }
		}

		[Fact]
		public void InitializeRegistersTheProxyAndReachesTheProductionDatabase()
		{
			Assert.IsAssignableFrom<ISessionFactoryProxy>(program.Resolve<ISessionFactory>());
			Assert.Same(program.Resolve<IUnitOfWorkFactory>(), program.Resolve<ISessionLifetimeObserver>());
			using (program.UnitOfWork())
			{
				var version = program.Resolve<IApplicationVersionRepository>().GetApplicationVersion().ApplicationNewVersion;
				// The version stored when the fixture created the production database.
				Assert.Equal("3.2.1.0", version.ToString());
			}
		}

		[Fact]
		public void ConnectionStringsAndConfigurationFollowTheDatabaseName()
		{
			Assert.Contains("Initial Catalog=ident_archive_x", InitializationService.GetConnectionStringFor("ident_archive_x"));
			Assert.Contains("Initial Catalog=ident_production", InitializationService.GetConnectionStringFor(null));
			// The production name is recognized in any letter case.
			Assert.True(InitializationService.IsProductionDatabaseName("IDENT_Production"));
			Assert.False(InitializationService.IsProductionDatabaseName("ident_archive_x"));
			// PluginMeasurement is mapped only when a registered plugin assembly contains it, and
			// this test assembly is added below.
			Assert.Null(InitializationService.ConfigurePersistence().GetClassMapping(typeof(PluginMeasurement)));

			var pluginManager = (PluginManager)program.Resolve<IPluginManager>();
			pluginManager.Assemblies.Add(typeof(StartupTests).Assembly);
			try
			{
				var configuration = InitializationService.ConfigurePersistence("ident_archive_x");
				Assert.Contains("Initial Catalog=ident_archive_x", configuration.GetProperty("connection.connection_string"));
				Assert.NotNull(configuration.GetClassMapping(typeof(PluginMeasurement)));
			}
			finally
			{
				// Empties the shared list again so other tests configure without this assembly.
				pluginManager.Assemblies.Clear();
			}
		}

		[Fact]
		public void ArchiveDatabasesGetTheirOwnFactoryAndAttachedUnitsOfWork()
		{
			InitializationService.CreateEmptyClonedDatabase("ident_startup_archive");
			var proxy = program.Resolve<ISessionFactoryProxy>();
			IUnitOfWork attached;
			ISession ambient;
			using (program.UnitOfWork())
			{
				ambient = proxy.GetCurrentSession();
				// The production name in any case yields the ambient session's own factory, with
				// no unit of work attached.
				Assert.Same(ambient.SessionFactory, proxy.GetFactory("IDENT_PRODUCTION", ambient));
				Assert.Null(proxy.GetAttachedUnitOfWork("IDENT_PRODUCTION", ambient));

				var archiveFactory = proxy.GetFactory("ident_startup_archive", ambient);
				// The archive factory is cached: the same instance is returned with or without a
				// session.
				Assert.Same(archiveFactory, proxy.GetFactory("ident_startup_archive"));
				Assert.NotSame(ambient.SessionFactory, archiveFactory);
				attached = proxy.GetAttachedUnitOfWork("ident_startup_archive", ambient);
				var archiveSession = ((ISessionOwner)attached).ManagedSession;
				Assert.Same(archiveSession, archiveFactory.GetCurrentSession());
				// The cloned archive is empty, so it has no version rows.
				Assert.Equal(0, archiveSession.CreateQuery("select count(*) from ApplicationVersion").UniqueResult<long>());

				// Another thread asks again: the same unit of work, bound there too.
				var otherThreadSession = Task.Run(() => proxy.GetFactory("ident_startup_archive", ambient).GetCurrentSession()).Result;
				Assert.Same(archiveSession, otherThreadSession);
				Assert.Same(attached, proxy.GetAttachedUnitOfWork("ident_startup_archive", ambient));
			}

			// Disposing the outer unit of work detached the archive unit of work and closed its
			// session.
			Assert.Null(proxy.GetAttachedUnitOfWork("ident_startup_archive", ambient));
			Assert.False(((ISessionOwner)attached).ManagedSession.IsOpen);
		}

		[Fact]
		public void AVersionMismatchShowsTheDialogWithTheMessage()
		{
			// A fresh container with a changed application version, so the mismatch does not touch
			// the fixture.
			var container = ProgramContainer.Create();
			((SecurityConfiguration)container.Resolve<ISecurityConfiguration>()).ApplicationVersion = "4.0.0";
			container.Resolve<IPersistenceInitializationService>().Initialize();

			var shown = ((InformationDialog)container.Resolve<IInformationDialogViewModel>()).Shown;
			Assert.Equal("Information: The database version 3.2.1.0 does not match the application version 4.0.0.", Assert.Single(shown));
			// The fixture's own dialog showed nothing.
			Assert.Empty(((InformationDialog)program.Resolve<IInformationDialogViewModel>()).Shown);
		}

		[Fact]
		public void APluginWhosePublicTokenDiffersFromTheDatabaseIsRefused()
		{
			var name = "Plugin " + Guid.NewGuid();
			using (var unitOfWork = program.UnitOfWork())
			using (var transaction = unitOfWork.StartTransaction())
			{
				// Committed, so the fresh container's Initialize reads this token from the
				// database.
				program.Resolve<IPluginRepository>().SaveOrUpdate(new PluginKey { PluginName = name, PublicToken = "aaaa" });
				transaction.Commit();
			}

			var container = ProgramContainer.Create();
			var plugins = ((PluginManager)container.Resolve<IPluginManager>()).Plugins;
			// A plugin unknown to the database and one with a matching token both pass Initialize.
			plugins.Add(new Plugin(new PluginKey { PluginName = "Other " + name, PublicToken = "cccc" }));
			plugins.Add(new Plugin(new PluginKey { PluginName = name, PublicToken = "aaaa" }));
			container.Resolve<IPersistenceInitializationService>().Initialize();

			// The same plugin name with a different token makes the next Initialize throw.
			plugins.Add(new Plugin(new PluginKey { PluginName = name, PublicToken = "bbbb" }));
			var exception = Assert.Throws<RalsatraException>(() => container.Resolve<IPersistenceInitializationService>().Initialize());
			Assert.Equal("The public token of the plugin " + name + " does not match the public token stored in the database.", exception.Message);
		}

		/// <summary>
		/// A minimal plugin module that only carries its key.
		/// </summary>
		private class Plugin : IPluginModule
		{
			public Plugin(PluginKey pluginKey)
			{
				PluginKey = pluginKey;
			}

			public PluginKey PluginKey { get; private set; }
		}
	}
}
