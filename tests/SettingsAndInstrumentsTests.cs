/*
 * Tests settings, instrument and lookup repositories in one unit of work whose transaction is
 * never committed. Entities are saved through the current session, then flushed so their rows
 * exist for the repository queries, and cleared so the repositories load new instances instead of
 * returning the saved objects from the session cache. Unique names and numbers keep the lookups
 * apart from rows written by other tests, and rows of other applications check the per-application
 * filters.
 */
using System;
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.ObjectModel.ApplicationErrorMessages;
using Ident.ObjectModel.ApplicationSettings;
using Ident.ObjectModel.Instrument;
using Ident.ObjectModel.Instrument.Rotor;
using Ident.ObjectModel.Plugin;
using Ident.ObjectModel.Profiles.Report;
using Ident.PersistenceAccess.Tests.Harness;
using NHibernate;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	/// <summary>
	/// Rows are flushed to MariaDB in a transaction that is never committed, so no other test sees them.
	/// </summary>
	[Collection("Program")]
	public class SettingsAndInstrumentsTests
	{
		private readonly ProgramFixture program;

		public SettingsAndInstrumentsTests(ProgramFixture program)
		{
			this.program = program;
		}

		/// <summary>
		/// The session bound by the open unit of work, so it is only used inside Uncommitted.
		/// </summary>
		private ISession Session => Resolve<ISessionFactory>().GetCurrentSession();

		private Guid CurrentApplication => Resolve<IApplicationIdService>().GetApplicationId();

		private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N");

		/// <summary>
		/// Masking the sign bit gives a non-negative number: a hash of -1 becomes 2147483647.
		/// </summary>
		private static int UniqueNumber() => Guid.NewGuid().GetHashCode() & int.MaxValue;

		private void Uncommitted(Action test)
		{
			using (var unitOfWork = program.UnitOfWork())
			using (unitOfWork.StartTransaction())
			{
				test();
			}
		}

		private T Resolve<T>() => program.Resolve<T>();

		private void Store(params object[] entities)
		{
			foreach (var entity in entities)
			{
				Session.Save(entity);
			}

			FlushAndClear();
		}

		private void FlushAndClear()
		{
			Session.Flush();
			// Clear detaches all entities, so later reads go to the database.
			Session.Clear();
		}

		private static SystemSettings NewSystemSettings() => new SystemSettings
		{
			AnalysisSystemSettings = new AnalysisSystemSettings(),
			CalibrationSystemSettings = new CalibrationSystemSettings(),
			WorklistSystemSettings = new WorklistSystemSettings(),
			UserManagementSystemSettings = new UserManagementSystemSettings(),
			ReportSystemSettings = new ReportSystemSettings(),
			ExperimentSystemSettings = new ExperimentSystemSettings(),
			FinishRunSystemSettings = new FinishRunSystemSettings()
		};

		/// <summary>
		/// Same order as the section variants in the test below: index k-1 belongs to variant k.
		/// </summary>
		private static object[] Sections(SystemSettings s) => new object[]
		{
			s.AnalysisSystemSettings, s.CalibrationSystemSettings, s.WorklistSystemSettings, s.UserManagementSystemSettings,
			s.ReportSystemSettings, s.ExperimentSystemSettings, s.FinishRunSystemSettings
		};

		[Fact]
		public void SystemSettingsComeWithAllOrOneSectionFetched()
		{
			Uncommitted(() =>
			{
				var stored = NewSystemSettings();
				Session.Save(stored);
				Session.Flush();
				// The section ids are taken while stored is still attached, before the loop clears
				// the session.
				var storedSectionIds = Sections(stored).Select(s => Session.GetIdentifier(s)).ToList();
				var repository = Resolve<ISystemSettingsRepository>();

				// The first fetches all sections; the k-th of the others fetches section k of Sections() and
				// leaves the rest as proxies.
				var variants = new Func<SystemSettings>[]
				{
					repository.GetSystemSettingsPrefetched,
					repository.GetSystemSettingsByAnalysisSystemSettingsPrefetched, repository.GetSystemSettingsByCalibrationSettingsPrefetched,
					repository.GetSystemSettingsByWorklistSettingsPrefetched, repository.GetSystemSettingsByUserManagementSettingsPrefetched,
					repository.GetSystemSettingsByReportSettingsPrefetched, repository.GetSystemSettingsByExperimentSettingsPrefetched,
					repository.GetSystemSettingsByFinishRunSettingsPrefetched
				};
				for (var k = 0; k < variants.Length; k++)
				{
					// Cleared each round, so sections fetched by an earlier variant cannot appear
					// initialized.
					Session.Clear();
					var loaded = variants[k]();
					Assert.Equal(stored.Id, loaded.Id);
					// For k = 0 all seven sections must be initialized; for k = 3 only the third,
					// the worklist section.
					Assert.Equal(Enumerable.Range(1, 7).Select(j => k == 0 || j == k), Sections(loaded).Select(NHibernateUtil.IsInitialized));
					// The ids must match even for sections that were left as proxies.
					Assert.Equal(storedSectionIds, Sections(loaded).Select(s => Session.GetIdentifier(s)));
				}
			});
		}

		[Fact]
		public void InstrumentRepositoriesFindWhatWasStored()
		{
			Uncommitted(() =>
			{
				var serial = Unique("SN");
				var cycler = new Cycler { SerialNumber = serial, OwningApplication = CurrentApplication, Enabled = true };
				var disabled = new Cycler { SerialNumber = Unique("SN"), OwningApplication = CurrentApplication, Enabled = false };
				// Enabled but owned by another application, so the per-application lookup must
				// skip it.
				var foreign = new Cycler { SerialNumber = Unique("SN"), OwningApplication = Guid.NewGuid(), Enabled = true };
				// Shares the serial number with the cycler but is read through its own repository.
				var legacy = new LegacyMDxCycler { SerialNumber = serial };
				var optics = new OpticalConfiguration { OpticalId = UniqueNumber(), Name = Unique("Optics") };
				var rotor = new RotorType { Name = Unique("Rotor"), RotorGeneId = UniqueNumber() };
				Store(cycler, disabled, foreign, legacy, optics, rotor);

				var instruments = Resolve<IInstrumentRepository>();
				Assert.Equal(cycler.Id, Assert.IsAssignableFrom<Cycler>(instruments.GetBySerialNumber(serial)).Id);
				Assert.Equal(cycler.Id, instruments.GetBySerialNumberSystemWide(serial).Id);
				Assert.Null(instruments.GetBySerialNumber(foreign.SerialNumber));
				// Restricted to this test's three cyclers, because other activated instruments may
				// exist.
				Assert.Equal(new[] { cycler.Id }, instruments.GetAllActivated().Select(i => i.Id).Where(new[] { cycler.Id, disabled.Id, foreign.Id }.Contains));
				Assert.Equal(cycler.Id, instruments.GetCyclerBySerialNumber(serial).Id);
				Assert.Equal(legacy.Id, Resolve<ILegacyMDxCyclerRepository>().GetBySerialNumber(serial).Id);

				var optical = Resolve<IOpticalConfigurationRepository>();
				Assert.Equal(optics.Id, optical.GetOpticalConfigurationByOpticalId(optics.OpticalId).Id);
				Assert.Equal(optics.Name, optical.GetOpticalConfigurationNameByOpticalId(optics.OpticalId));
				Assert.Null(optical.GetOpticalConfigurationNameByOpticalId(-1));

				var rotorTypes = Resolve<IRotorTypeRepository>();
				Assert.Equal(rotor.Id, rotorTypes.GetByName(rotor.Name).Id);
				Assert.Equal(rotor.Name, rotorTypes.GetByRotorGeneId(rotor.RotorGeneId).Name);
			});
		}

		[Fact]
		public void LookupRepositoriesReturnWhatWasStored()
		{
			Uncommitted(() =>
			{
				var localSettings = new LocalSettings { ApplicationId = CurrentApplication };
				var error = new QIAsymphonyAutoImportError { ApplicationId = CurrentApplication };
				var report = new ReportProfile { Name = Unique("Report") };
				var otherApplication = Guid.NewGuid();
				// Rows for another application, which the current-application lookups must leave
				// out.
				Store(localSettings, error, report, new LocalSettings { ApplicationId = otherApplication }, new QIAsymphonyAutoImportError { ApplicationId = otherApplication });

				Assert.Equal(localSettings.Id, Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched().Id);
				Assert.Equal(error.Id, Resolve<IQIAsymphonyAutoImportErrorRepository>().GetAllByApplicationId.Single().Id);
				Assert.Equal(report.Id, Resolve<IReportProfileRepository>().GetByName(report.Name).Id);

				var plugins = Resolve<IPluginRepository>();
				var key = new PluginKey { PluginName = Unique("Plugin"), PublicToken = "token-1" };
				plugins.SaveOrUpdate(key);
				FlushAndClear();
				// A new, detached instance with the same id; this works only because the session
				// was cleared, so no other instance with that id is attached.
				plugins.Update(new PluginKey { Id = key.Id, PluginName = key.PluginName, PublicToken = "token-2" });
				FlushAndClear();
				Assert.Equal("token-2", plugins.GetById(key.Id).PublicToken);
				Assert.Contains(plugins.GetAll(), p => p.Id == key.Id && p.PluginName == key.PluginName);
				// This repository throws instead of offering a LINQ query.
				Assert.Throws<NotSupportedException>(() => plugins.GetAllAsLinq());
				plugins.Delete(plugins.GetById(key.Id));
				FlushAndClear();
				Assert.Null(plugins.GetById(key.Id));
			});
		}
	}
}
