/*
 * Starts the program once per test run and shares it through the "Program" collection: it starts a
 * TDS endpoint, builds the container, creates a new production database and runs Initialize.
 */
using System;
using Ident.Infrastructure.Interfaces;
using Ident.PersistenceAccess.Example;
using Ralsatra.ApplicationFramework.Foundation.Data;
using SqlServerStandIn;
using Unity;
using Xunit;

namespace Ident.PersistenceAccess.Tests.Harness
{
	/// <summary>
	/// The program's start, once for the test run: a new production database, then Initialize().
	/// </summary>
	public class ProgramFixture
	{
		public ProgramFixture()
		{
			// Relative paths used during start-up then resolve against the test output directory.
			Environment.CurrentDirectory = AppContext.BaseDirectory;
			SqlServer = ProgramContainer.StartSqlServerStandIn();
			Container = ProgramContainer.Create();
			ProgramContainer.CreateProductionDatabase(Container, false);
			Container.Resolve<IPersistenceInitializationService>().Initialize();
		}

		public IUnityContainer Container { get; private set; }

		public TdsEndpoint SqlServer { get; private set; }

		public T Resolve<T>()
		{
			return Container.Resolve<T>();
		}

		public IUnitOfWork UnitOfWork()
		{
			// Each call creates a new unit of work, which the caller disposes.
			return Container.Resolve<IUnitOfWorkFactory>().Create();
		}
	}

	/// <summary>
	/// Every class tagged with the "Program" collection receives this single fixture instance.
	/// </summary>
	[CollectionDefinition("Program")]
	public class ProgramCollection : ICollectionFixture<ProgramFixture>
	{
	}
}
