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
using Ralsatra.ApplicationFramework.Foundation.Data;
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

		private ISession Session => Resolve<ISessionFactory>().GetCurrentSession();

		private Guid CurrentApplication => Resolve<IApplicationIdService>().GetApplicationId();

		private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N");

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
					Session.Clear();
					var loaded = variants[k]();
					Assert.Equal(stored.Id, loaded.Id);
					Assert.Equal(Enumerable.Range(1, 7).Select(j => k == 0 || j == k), Sections(loaded).Select(NHibernateUtil.IsInitialized));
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
				var legacy = new LegacyMDxCycler { SerialNumber = serial };
				var optics = new OpticalConfiguration { OpticalId = UniqueNumber(), Name = Unique("Optics") };
				var rotor = new RotorType { Name = Unique("Rotor"), RotorGeneId = UniqueNumber() };
				Store(cycler, legacy, optics, rotor);

				var instruments = Resolve<IInstrumentRepository>();
				Assert.Equal(cycler.Id, Assert.IsAssignableFrom<Cycler>(instruments.GetBySerialNumber(serial)).Id);
				Assert.Equal(cycler.Id, instruments.GetBySerialNumberSystemWide(serial).Id);
				Assert.Contains(instruments.GetAllActivated(), i => i.Id == cycler.Id);
				Assert.Equal(cycler.Id, instruments.GetCyclerBySerialNumber(serial).Id);
				Assert.Equal(legacy.Id, Resolve<ILegacyMDxCyclerRepository>().GetBySerialNumber(serial).Id);

				var optical = Resolve<IOpticalConfigurationRepository>();
				Assert.Equal(optics.Id, optical.GetOpticalConfigurationByOpticalId(optics.OpticalId).Id);
				Assert.Equal(optics.Name, optical.GetOpticalConfigurationNameByOpticalId(optics.OpticalId));

				var rotorTypes = Resolve<IRotorTypeRepository>();
				Assert.Equal(rotor.Id, rotorTypes.GetByName(rotor.Name).Id);
				Assert.Equal(rotor.Name, rotorTypes.GetByRotorGeneId(rotor.RotorGeneId).Name);

				CheckBaseOperations(Resolve<IShootLocationRepository>(), new ShootLocation(), s => s.Id);
				CheckBaseOperations(Resolve<IFirmwareVersionRepository>(), new FirmwareVersion(), f => f.Id);
			});
		}

		private void CheckBaseOperations<T>(IRepository<T> repository, T entity, Func<T, int> id)
		{
			repository.SaveOrUpdate(entity);
			FlushAndClear();
			var loaded = repository.GetById(id(entity));
			Assert.Equal(id(entity), id(loaded));
			Assert.Contains(repository.GetAll(), e => id(e) == id(entity));
			Assert.Contains(repository.GetAllAsLinq(), e => id(e) == id(entity));
			repository.Delete(loaded);
			FlushAndClear();
			Assert.Null(repository.GetById(id(entity)));
		}

		[Fact]
		public void LookupRepositoriesReturnWhatWasStored()
		{
			Uncommitted(() =>
			{
				var localSettings = new LocalSettings { ApplicationId = CurrentApplication };
				var error = new QIAsymphonyAutoImportError { ApplicationId = CurrentApplication };
				var report = new ReportProfile { Name = Unique("Report") };
				Store(localSettings, error, report);

				Assert.Equal(localSettings.Id, Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched().Id);
				Assert.Equal(error.Id, Resolve<IQIAsymphonyAutoImportErrorRepository>().GetAllByApplicationId.Single().Id);
				Assert.Equal(report.Id, Resolve<IReportProfileRepository>().GetByName(report.Name).Id);
				Assert.Equal("3.2.1.0", Resolve<IApplicationVersionRepository>().GetApplicationVersion().ApplicationNewVersion.ToString());

				var plugins = Resolve<IPluginRepository>();
				var key = new PluginKey { PluginName = Unique("Plugin"), PublicToken = "token-1" };
				plugins.SaveOrUpdate(key);
				FlushAndClear();
				plugins.Update(new PluginKey { Id = key.Id, PluginName = key.PluginName, PublicToken = "token-2" });
				FlushAndClear();
				Assert.Equal("token-2", plugins.GetById(key.Id).PublicToken);
				Assert.Contains(plugins.GetAll(), p => p.Id == key.Id && p.PluginName == key.PluginName);
				Assert.Throws<NotSupportedException>(() => plugins.GetAllAsLinq());
				plugins.Delete(plugins.GetById(key.Id));
				FlushAndClear();
				Assert.Null(plugins.GetById(key.Id));
			});
		}

		[Fact]
		public void ApplicationScopedQueriesIgnoreOtherApplicationsWhileSystemWideOnesDoNot()
		{
			Uncommitted(() =>
			{
				var otherApplication = Guid.NewGuid();
				var serial = Unique("SN");
				var cycler = new Cycler { SerialNumber = serial, OwningApplication = otherApplication, Enabled = true };
				var error = new QIAsymphonyAutoImportError { ApplicationId = otherApplication };
				Store(cycler, error, new LocalSettings { ApplicationId = otherApplication });

				var instruments = Resolve<IInstrumentRepository>();
				Assert.Null(instruments.GetBySerialNumber(serial));
				Assert.Equal(cycler.Id, instruments.GetBySerialNumberSystemWide(serial).Id);
				Assert.Equal(cycler.Id, instruments.GetCyclerBySerialNumber(serial).Id);
				Assert.DoesNotContain(Resolve<IQIAsymphonyAutoImportErrorRepository>().GetAllByApplicationId, e => e.Id == error.Id);
				Assert.Null(Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched());
			});
		}

		[Fact]
		public void ActivatedInstrumentsLeaveOutDisabledOnesAndThoseOfOtherApplications()
		{
			Uncommitted(() =>
			{
				var enabled = new Cycler { SerialNumber = Unique("SN"), OwningApplication = CurrentApplication, Enabled = true };
				var disabled = new Cycler { SerialNumber = Unique("SN"), OwningApplication = CurrentApplication, Enabled = false };
				var foreign = new Cycler { SerialNumber = Unique("SN"), OwningApplication = Guid.NewGuid(), Enabled = true };
				Store(enabled, disabled, foreign);

				Assert.Equal(new[] { enabled.Id }, Resolve<IInstrumentRepository>().GetAllActivated().Select(i => i.Id).Where(new[] { enabled.Id, disabled.Id, foreign.Id }.Contains));
			});
		}

		[Fact]
		public void LookupsGiveNullWhenNothingMatches()
		{
			Uncommitted(() =>
			{
				var unnamed = new OpticalConfiguration { OpticalId = UniqueNumber() };
				Store(unnamed);
				var unknown = Unique("Unknown");
				var instruments = Resolve<IInstrumentRepository>();
				var optical = Resolve<IOpticalConfigurationRepository>();
				Assert.Null(instruments.GetBySerialNumber(unknown));
				Assert.Null(instruments.GetBySerialNumberSystemWide(unknown));
				Assert.Null(instruments.GetCyclerBySerialNumber(unknown));
				Assert.Null(Resolve<ILegacyMDxCyclerRepository>().GetBySerialNumber(unknown));
				Assert.Null(optical.GetOpticalConfigurationByOpticalId(-1));
				Assert.Null(optical.GetOpticalConfigurationNameByOpticalId(-1));
				Assert.Null(optical.GetOpticalConfigurationNameByOpticalId(unnamed.OpticalId));
				Assert.Null(Resolve<IRotorTypeRepository>().GetByName(unknown));
				Assert.Null(Resolve<IRotorTypeRepository>().GetByRotorGeneId(-1));
				Assert.Null(Resolve<IReportProfileRepository>().GetByName(unknown));
				Assert.Null(Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched());
				Assert.Empty(Resolve<IQIAsymphonyAutoImportErrorRepository>().GetAllByApplicationId);
				Assert.Null(Resolve<ISystemSettingsRepository>().GetSystemSettingsPrefetched());
			});
		}

		[Fact]
		public void MoreThanOneSettingsRecordIsRefused()
		{
			Uncommitted(() =>
			{
				Store(NewSystemSettings(), NewSystemSettings(), new LocalSettings { ApplicationId = CurrentApplication }, new LocalSettings { ApplicationId = CurrentApplication });

				var systemSettings = Resolve<ISystemSettingsRepository>();
				Assert.Throws<NonUniqueResultException>(() => systemSettings.GetSystemSettingsPrefetched());
				Assert.Throws<NonUniqueResultException>(() => systemSettings.GetSystemSettingsByFinishRunSettingsPrefetched());
				Assert.Throws<NonUniqueResultException>(() => Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched());
			});
		}
	}
}
