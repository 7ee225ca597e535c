/*
 * Checks the database usage service against the real size of the production database, measured
 * directly with MySqlConnector from information_schema. The service's used space must equal the
 * measured megabytes times 1024, rounded down, and its percentage must follow from that used
 * space. The full-database check is flipped by lowering the shared percentage limit to zero and
 * restoring it afterwards.
 */
using System;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.PersistenceAccess.Example;
using Ident.PersistenceAccess.Tests.Harness;
using MySqlConnector;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	[Collection("Program")]
	public class DatabaseUsageTests
	{
		private readonly ProgramFixture program;

		public DatabaseUsageTests(ProgramFixture program)
		{
			this.program = program;
		}

		[Fact]
		public void UsedSpaceAndPercentageComeFromTheDatabasesRealSize()
		{
			var service = program.Resolve<IDatabaseUsageService>();
			var connectionString = program.Resolve<IPersistenceInitializationService>().GetConnectionStringFor(null);
			decimal megabytes;
			using (var connection = new MySqlConnection(connectionString))
			{
				connection.Open();
				// Bytes of data and indexes divided by 1048576 gives megabytes, cast to two
				// decimals before the service's value is compared.
				var size = new MySqlCommand("SELECT CAST(SUM(data_length + index_length) / 1048576 AS DECIMAL(20,2)) FROM information_schema.tables WHERE table_schema = @name", connection);
				size.Parameters.AddWithValue("@name", connection.Database);
				megabytes = (decimal)size.ExecuteScalar();
			}

			var used = service.GetUsedSpace("ident_production");
			Assert.True(used > 0);
			// Two-decimal megabytes times 1024, floored: for example 0.53 gives 542.72, so the
			// service must report 542.
			Assert.Equal((int)Math.Floor(1024m * megabytes), used);
			// The percentage is checked as used * 100 / 10485760 in double arithmetic; with 542
			// used that is about 0.00517.
			Assert.Equal(used * 100d / 10485760, service.GetUsedSpacePercentage("ident_production"));
		}

		[Fact]
		public void TheMainDatabaseIsFullOnlyAboveTheLimit()
		{
			// Cast to the concrete class so the limit can be set; the finally block restores it
			// because the fixture and its services are shared by every test in the collection.
			var constants = (SystemConstants)program.Resolve<ISystemConstantsService>();
			var service = program.Resolve<IDatabaseUsageService>();
			var limit = constants.MaximumProductionDatabaseSizeInPercent;
			try
			{
				// A database of some hundred kilobytes uses a small fraction of one percent.
				Assert.False(service.IsMainDatabaseFull());
				// With a zero limit any used space above zero must count as full.
				constants.MaximumProductionDatabaseSizeInPercent = 0;
				Assert.True(service.IsMainDatabaseFull());
			}
			finally
			{
				constants.MaximumProductionDatabaseSizeInPercent = limit;
			}
		}

		[Fact]
		public void AMissingDatabaseGivesTheSizeQueryError()
		{
			// An unknown database name must surface as this exception, not as a raw driver error.
			var exception = Assert.Throws<RalsatraException>(() => program.Resolve<IDatabaseUsageService>().GetUsedSpace("ident_missing"));
			Assert.StartsWith("The size of the database ident_missing could not be queried: ", exception.Message);
		}
	}
}
