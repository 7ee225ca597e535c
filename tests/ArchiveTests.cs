/*
 * Runs archiving end to end against the shared program fixture. Each test stores a fresh
 * experiment through a unit of work, points the archive service at a freshly cloned archive
 * database for one Archive call, then reads the results straight from MariaDB. The first test
 * clones its archive with the AuthenticationActivated setting switched on in the configuration
 * file, then checks the copy, the status in both databases and that a second archive adds nothing.
 * The second test clones without switching the setting on and expects the copy to fail, be wrapped
 * and be logged. The archive service's current database name is shared fixture state, so Archive
 * puts it back even when the call throws.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Experiments;
using Ident.PersistenceAccess.Example;
using Ident.PersistenceAccess.Tests.Harness;
using MySqlConnector;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	/// <summary>
	/// Archiving an experiment through the SQL Server stand-in into an archive database cloned with authentication on.
	/// </summary>
	[Collection("Program")]
	public class ArchiveTests
	{
		private readonly ProgramFixture program;
		private readonly ArchiveDatabaseService archives;

		public ArchiveTests(ProgramFixture program)
		{
			this.program = program;
			// The concrete service is kept so that Archive can switch its
			// CurrentArchiveDatabaseName.
			archives = (ArchiveDatabaseService)program.Resolve<IArchiveDatabaseService>();
		}

		[Fact]
		public void ArchiveCopiesTheExperimentIntoTheCurrentArchiveOnceAndMarksItArchived()
		{
			CloneWithAuthentication("ident_archive_current");
			// The clone must already hold all four archiving routines. COUNT(*) comes back boxed
			// as a long and Assert.Equal compares the boxed values, so the expected value has to
			// be 4L; a plain 4 would not be equal.
			Assert.Equal(4L, Scalar("ident_archive_current", "SELECT COUNT(*) FROM information_schema.routines WHERE routine_schema = DATABASE() AND routine_name IN ('usp_Experiment_CopyToArchive', 'ufn_AuditoriumFree', 'ufn_CheckArchivingState', 'usp_Experiment_SetBackForAuditorium')"));

			var experiment = Store();
			Archive(experiment, "ident_archive_current");

			Assert.Equal("Archived", Scalar("ident_archive_current", "SELECT ArchivalStatus FROM Experiment WHERE Name = @name", experiment.Name));
			// Store made one assay with two samples, so the join over that experiment's name
			// counts 2 when both were copied.
			Assert.Equal(2L, Scalar("ident_archive_current", "SELECT COUNT(*) FROM Sample s JOIN Assay a ON a.Id = s.AssayId JOIN Experiment e ON e.Id = a.ExperimentId WHERE e.Name = @name", experiment.Name));
			Assert.Equal("Archived", Scalar("ident_production", "SELECT ArchivalStatus FROM Experiment WHERE Name = @name", experiment.Name));
			// The functions' result types are not pinned down here, so Convert turns whatever
			// integer comes back into a number to compare.
			Assert.Equal(0, Convert.ToInt32(Scalar("ident_archive_current", "SELECT ufn_CheckArchivingState()")));
			Assert.True(Convert.ToInt64(Scalar("ident_archive_current", "SELECT ufn_AuditoriumFree()")) < 10485760);

			// An archived experiment cannot be archived again: the copy is skipped.
			Archive(experiment, "ident_archive_current");
			// Still one row with this name, so the second call copied nothing. The name is unique
			// per Store call, so rows from other runs cannot add to the count.
			Assert.Equal(1L, Scalar("ident_archive_current", "SELECT COUNT(*) FROM Experiment WHERE Name = @name", experiment.Name));
		}

		[Fact]
		public void AFailingCopyIsLoggedAndThrown()
		{
			// Cloned without switching AuthenticationActivated on, unlike the first test;
			// archiving into this database is expected to fail.
			program.Resolve<IPersistenceInitializationService>().CreateEmptyClonedDatabase("ident_archive_without_procedure");
			var experiment = Store();

			var exception = Assert.Throws<PersistenceException>(() => Archive(experiment, "ident_archive_without_procedure"));
			// The error is expected to arrive as SqlClient's SqlException, that is, over the SQL
			// Server connection rather than through MySqlConnector.
			Assert.IsType<SqlException>(exception.InnerException);
			// The thrown message is fixed text; the database's own message appears only in the log
			// line checked below.
			Assert.Equal("A persistence error occurred.", exception.Message);
			var lines = ((ConsoleLogger)program.Resolve<IRalsatraLoggerFacade>()).Lines;
			Assert.Contains("Error Persistence: Archiving the experiment " + experiment.Name + " failed.", lines);
			Assert.Contains("Error Persistence: " + exception.InnerException.Message, lines);
		}

		private void Archive(Experiment experiment, string archiveName)
		{
			// The previous name is restored in finally so that later tests on the shared fixture
			// see it again, even when the archive throws as in the failing-copy test.
			var previous = archives.CurrentArchiveDatabaseName;
			archives.CurrentArchiveDatabaseName = archiveName;
			try
			{
				program.Resolve<IExperimentRepositoryProxy>().Archive(experiment);
			}
			finally
			{
				archives.CurrentArchiveDatabaseName = previous;
			}
		}

		private void CloneWithAuthentication(string databaseName)
		{
			SetAuthentication("true");
			try
			{
				program.Resolve<IPersistenceInitializationService>().CreateEmptyClonedDatabase(databaseName);
			}
			finally
			{
				// Resets to "false" rather than to the value found before.
				SetAuthentication("false");
			}
		}

		private static void SetAuthentication(string value)
		{
			var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			// The setting must already exist in the configuration file, or indexing gives null and
			// the assignment throws.
			configuration.AppSettings.Settings["AuthenticationActivated"].Value = value;
			configuration.Save(ConfigurationSaveMode.Modified);
			// ConfigurationManager caches appSettings; without the refresh the saved value would
			// not be read back in this process.
			ConfigurationManager.RefreshSection("appSettings");
		}

		private Experiment Store()
		{
			// A fresh Guid in the name keeps each stored experiment apart, so the name queries
			// match only this one.
			var experiment = new Experiment { Name = "archive-" + Guid.NewGuid().ToString("N"), RunDate = DateTime.UtcNow.Date, ArchivalStatus = ArchivalStatus.NotArchived };
			var assay = new Assay { Experiment = experiment, Status = AssayStatus.Finished, ReleaseStatus = AssayReleaseStatus.Released };
			assay.Samples.Add(new Sample { Assay = assay, Name = "first" });
			assay.Samples.Add(new Sample { Assay = assay, Name = "second" });
			experiment.Assays.Add(assay);
			// The unit of work binds its session as current, so GetCurrentSession below must run
			// inside it.
			using (var unitOfWork = program.UnitOfWork())
			using (var transaction = unitOfWork.StartTransaction())
			{
				experiment.ApplicationMode = new ApplicationMode { Name = "archive-mode-" + Guid.NewGuid().ToString("N") };
				// The new ApplicationMode is saved in the same session before the experiment that
				// refers to it.
				program.Resolve<ISessionFactoryProxy>().GetCurrentSession().Save(experiment.ApplicationMode);
				program.Resolve<IExperimentRepositoryProxy>().SaveOrUpdate(experiment);
				transaction.Commit();
			}

			return experiment;
		}

		private object Scalar(string databaseName, string sql, string name = null)
		{
			using (var connection = new MySqlConnection(program.Resolve<IPersistenceInitializationService>().GetConnectionStringFor(databaseName)))
			{
				connection.Open();
				var command = new MySqlCommand(sql, connection);
				// @name is always added, as null when unused; queries without @name ignore it.
				command.Parameters.AddWithValue("@name", name);
				return command.ExecuteScalar();
			}
		}
	}
}
