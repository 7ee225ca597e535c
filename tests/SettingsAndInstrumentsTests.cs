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
	/// Each test writes its rows in a transaction that is never committed (rolled back when the unit of
	/// work ends), flushes them to MariaDB and clears the session, so the repositories read them back
	/// from the database and no other test sees them.
	/// </summary>
	[Collection("Program")]
	public class SettingsAndInstrumentsTests
	{
		private readonly ProgramFixture program;

		public SettingsAndInstrumentsTests(ProgramFixture program)
		{
			this.program = program;
		}

		private ISession Session
		{
			get { return program.Resolve<ISessionFactory>().GetCurrentSession(); }
		}

		private Guid CurrentApplication
		{
			get { return program.Resolve<IApplicationIdService>().GetApplicationId(); }
		}

		private static string Unique(string prefix)
		{
			return prefix + Guid.NewGuid().ToString("N");
		}

		private static int UniqueNumber()
		{
			return Guid.NewGuid().GetHashCode() & int.MaxValue;
		}

		private void Store(params object[] entities)
		{
			foreach (var entity in entities)
			{
				Session.Save(entity);
			}

			Session.Flush();
			Session.Clear();
		}

		private static SystemSettings NewSystemSettings()
		{
			return new SystemSettings
			{
				AnalysisSystemSettings = new AnalysisSystemSettings(),
				CalibrationSystemSettings = new CalibrationSystemSettings(),
				WorklistSystemSettings = new WorklistSystemSettings(),
				UserManagementSystemSettings = new UserManagementSystemSettings(),
				ReportSystemSettings = new ReportSystemSettings(),
				ExperimentSystemSettings = new ExperimentSystemSettings(),
				FinishRunSystemSettings = new FinishRunSystemSettings()
			};
		}

		private static object[] Sections(SystemSettings s)
		{
			return new object[]
			{
				s.AnalysisSystemSettings, s.CalibrationSystemSettings, s.WorklistSystemSettings, s.UserManagementSystemSettings,
				s.ReportSystemSettings, s.ExperimentSystemSettings, s.FinishRunSystemSettings
			};
		}

		[Fact]
		public void SystemSettingsComeWithAllOrOneSectionFetched()
		{
			using (var unitOfWork = program.UnitOfWork())
			using (unitOfWork.StartTransaction())
			{
				var stored = NewSystemSettings();
				Session.Save(stored);
				Session.Flush();
				var storedSectionIds = Sections(stored).Select(s => Session.GetIdentifier(s)).ToList();
				Session.Clear();
				var repository = program.Resolve<ISystemSettingsRepository>();

				var all = repository.GetSystemSettingsPrefetched();
				Assert.Equal(stored.Id, all.Id);
				Assert.All(Sections(all), s => Assert.True(NHibernateUtil.IsInitialized(s)));
				Assert.Equal(storedSectionIds, Sections(all).Select(s => Session.GetIdentifier(s)));

				// In the order of Sections(): each variant fetches its own section and leaves the others as proxies.
				var variants = new Func<SystemSettings>[]
				{
					repository.GetSystemSettingsByAnalysisSystemSettingsPrefetched, repository.GetSystemSettingsByCalibrationSettingsPrefetched,
					repository.GetSystemSettingsByWorklistSettingsPrefetched, repository.GetSystemSettingsByUserManagementSettingsPrefetched,
					repository.GetSystemSettingsByReportSettingsPrefetched, repository.GetSystemSettingsByExperimentSettingsPrefetched,
					repository.GetSystemSettingsByFinishRunSettingsPrefetched
				};
				for (var i = 0; i < variants.Length; i++)
				{
					Session.Clear();
					var loaded = variants[i]();
					Assert.Equal(stored.Id, loaded.Id);
					Assert.Equal(Enumerable.Range(0, 7).Select(j => j == i), Sections(loaded).Select(NHibernateUtil.IsInitialized));
					Assert.Equal(storedSectionIds, Sections(loaded).Select(s => Session.GetIdentifier(s)));
				}
			}
		}

		[Fact]
		public void InstrumentRepositoriesFindWhatWasStored()
		{
			using (var unitOfWork = program.UnitOfWork())
			using (unitOfWork.StartTransaction())
			{
				var serial = Unique("SN");
				var cycler = new Cycler { SerialNumber = serial, OwningApplication = CurrentApplication, Enabled = true };
				var legacy = new LegacyMDxCycler { SerialNumber = serial };
				var optics = new OpticalConfiguration { OpticalId = UniqueNumber(), Name = Unique("Optics") };
				var rotor = new RotorType { Name = Unique("Rotor"), RotorGeneId = UniqueNumber() };
				rotor.ReactionVolumes.Add(new ReactionVolume { Volume = 25 });
				Store(cycler, legacy, optics, rotor);

				var instruments = program.Resolve<IInstrumentRepository>();
				Assert.IsAssignableFrom<Cycler>(instruments.GetBySerialNumber(serial));
				Assert.Equal(cycler.Id, instruments.GetBySerialNumber(serial).Id);
				Assert.Equal(cycler.Id, instruments.GetBySerialNumberSystemWide(serial).Id);
				Assert.Contains(instruments.GetAllActivated(), i => i.Id == cycler.Id);
				Assert.Equal(cycler.Id, instruments.GetCyclerBySerialNumber(serial).Id);
				Assert.Equal(legacy.Id, program.Resolve<ILegacyMDxCyclerRepository>().GetBySerialNumber(serial).Id);

				var opticalConfigurations = program.Resolve<IOpticalConfigurationRepository>();
				Assert.Equal(optics.Id, opticalConfigurations.GetOpticalConfigurationByOpticalId(optics.OpticalId).Id);
				Assert.Equal(optics.Name, opticalConfigurations.GetOpticalConfigurationNameByOpticalId(optics.OpticalId));

				var rotorTypes = program.Resolve<IRotorTypeRepository>();
				Assert.Equal(rotor.Id, rotorTypes.GetByName(rotor.Name).Id);
				var byGeneId = rotorTypes.GetByRotorGeneId(rotor.RotorGeneId);
				Assert.Equal(rotor.Name, byGeneId.Name);
				Assert.Equal(25, byGeneId.ReactionVolumes.Single().Volume);

				CheckBaseOperations(program.Resolve<IShootLocationRepository>(), new ShootLocation(), s => s.Id);
				CheckBaseOperations(program.Resolve<IFirmwareVersionRepository>(), new FirmwareVersion(), f => f.Id);
			}
		}

		private void CheckBaseOperations<T>(IRepository<T> repository, T entity, Func<T, int> id)
		{
			repository.SaveOrUpdate(entity);
			Session.Flush();
			Session.Clear();
			var loaded = repository.GetById(id(entity));
			Assert.Equal(id(entity), id(loaded));
			Assert.Contains(repository.GetAll(), e => id(e) == id(entity));
			Assert.Contains(repository.GetAllAsLinq(), e => id(e) == id(entity));
			repository.Delete(loaded);
			Session.Flush();
			Session.Clear();
			Assert.Null(repository.GetById(id(entity)));
		}

		[Fact]
		public void LookupRepositoriesReturnWhatWasStored()
		{
			using (var unitOfWork = program.UnitOfWork())
			using (unitOfWork.StartTransaction())
			{
				var localSettings = new LocalSettings { ApplicationId = CurrentApplication };
				var errors = new[] { new QIAsymphonyAutoImportError { ApplicationId = CurrentApplication }, new QIAsymphonyAutoImportError { ApplicationId = CurrentApplication } };
				var report = new ReportProfile { Name = Unique("Report") };
				Store(localSettings, errors[0], errors[1], report);

				Assert.Equal(localSettings.Id, program.Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched().Id);
				Assert.Equal(errors.Select(e => e.Id).OrderBy(i => i), program.Resolve<IQIAsymphonyAutoImportErrorRepository>().GetAllByApplicationId.Select(e => e.Id).OrderBy(i => i));
				Assert.Equal(report.Id, program.Resolve<IReportProfileRepository>().GetByName(report.Name).Id);
				Assert.Equal("3.2.1.0", program.Resolve<IApplicationVersionRepository>().GetApplicationVersion().ApplicationNewVersion.ToString());

				var plugins = program.Resolve<IPluginRepository>();
				var key = new PluginKey { PluginName = Unique("Plugin"), PublicToken = "token-1" };
				plugins.SaveOrUpdate(key);
				Session.Flush();
				Session.Clear();
				plugins.Update(new PluginKey { Id = key.Id, PluginName = key.PluginName, PublicToken = "token-2" });
				Session.Flush();
				Session.Clear();
				Assert.Equal("token-2", plugins.GetById(key.Id).PublicToken);
				Assert.Contains(plugins.GetAll(), p => p.Id == key.Id && p.PluginName == key.PluginName);
				Assert.Throws<NotSupportedException>(() => plugins.GetAllAsLinq());
				plugins.Delete(plugins.GetById(key.Id));
				Session.Flush();
				Session.Clear();
				Assert.Null(plugins.GetById(key.Id));
			}
		}

		[Fact]
		public void ApplicationScopedQueriesIgnoreOtherApplicationsWhileSystemWideOnesDoNot()
		{
			using (var unitOfWork = program.UnitOfWork())
			using (unitOfWork.StartTransaction())
			{
				var otherApplication = Guid.NewGuid();
				var serial = Unique("SN");
				var cycler = new Cycler { SerialNumber = serial, OwningApplication = otherApplication, Enabled = true };
				var error = new QIAsymphonyAutoImportError { ApplicationId = otherApplication };
				Store(cycler, error, new LocalSettings { ApplicationId = otherApplication });

				var instruments = program.Resolve<IInstrumentRepository>();
				Assert.Null(instruments.GetBySerialNumber(serial));
				Assert.DoesNotContain(instruments.GetAllActivated(), i => i.Id == cycler.Id);
				Assert.Equal(cycler.Id, instruments.GetBySerialNumberSystemWide(serial).Id);
				Assert.Equal(cycler.Id, instruments.GetCyclerBySerialNumber(serial).Id);
				Assert.DoesNotContain(program.Resolve<IQIAsymphonyAutoImportErrorRepository>().GetAllByApplicationId, e => e.Id == error.Id);
				Assert.Null(program.Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched());
			}
		}

		[Fact]
		public void DisabledInstrumentsAreLeftOutOfTheActivatedOnes()
		{
			using (var unitOfWork = program.UnitOfWork())
			using (unitOfWork.StartTransaction())
			{
				var enabled = new Cycler { SerialNumber = Unique("SN"), OwningApplication = CurrentApplication, Enabled = true };
				var disabled = new Cycler { SerialNumber = Unique("SN"), OwningApplication = CurrentApplication, Enabled = false };
				Store(enabled, disabled);

				var activated = program.Resolve<IInstrumentRepository>().GetAllActivated().ToList();
				Assert.Contains(activated, i => i.Id == enabled.Id);
				Assert.DoesNotContain(activated, i => i.Id == disabled.Id);
			}
		}

		[Fact]
		public void LookupsGiveNullWhenNothingMatches()
		{
			using (var unitOfWork = program.UnitOfWork())
			using (unitOfWork.StartTransaction())
			{
				var unnamed = new OpticalConfiguration { OpticalId = UniqueNumber() };
				Store(unnamed);
				var unknown = Unique("Unknown");
				var instruments = program.Resolve<IInstrumentRepository>();
				Assert.Null(instruments.GetBySerialNumber(unknown));
				Assert.Null(instruments.GetBySerialNumberSystemWide(unknown));
				Assert.Null(instruments.GetCyclerBySerialNumber(unknown));
				Assert.Null(program.Resolve<ILegacyMDxCyclerRepository>().GetBySerialNumber(unknown));
				Assert.Null(program.Resolve<IOpticalConfigurationRepository>().GetOpticalConfigurationByOpticalId(-1));
				Assert.Null(program.Resolve<IOpticalConfigurationRepository>().GetOpticalConfigurationNameByOpticalId(-1));
				Assert.Null(program.Resolve<IOpticalConfigurationRepository>().GetOpticalConfigurationNameByOpticalId(unnamed.OpticalId));
				Assert.Null(program.Resolve<IRotorTypeRepository>().GetByName(unknown));
				Assert.Null(program.Resolve<IRotorTypeRepository>().GetByRotorGeneId(-1));
				Assert.Null(program.Resolve<IReportProfileRepository>().GetByName(unknown));
				Assert.Null(program.Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched());
				Assert.Empty(program.Resolve<IQIAsymphonyAutoImportErrorRepository>().GetAllByApplicationId);
				Assert.Null(program.Resolve<ISystemSettingsRepository>().GetSystemSettingsPrefetched());
				Assert.Null(program.Resolve<ISystemSettingsRepository>().GetSystemSettingsByReportSettingsPrefetched());
			}
		}

		[Fact]
		public void MoreThanOneSettingsRecordIsRefused()
		{
			using (var unitOfWork = program.UnitOfWork())
			using (unitOfWork.StartTransaction())
			{
				Store(NewSystemSettings(), NewSystemSettings(), new LocalSettings { ApplicationId = CurrentApplication }, new LocalSettings { ApplicationId = CurrentApplication });

				var systemSettings = program.Resolve<ISystemSettingsRepository>();
				Assert.Throws<NonUniqueResultException>(() => systemSettings.GetSystemSettingsPrefetched());
				Assert.Throws<NonUniqueResultException>(() => systemSettings.GetSystemSettingsByFinishRunSettingsPrefetched());
				Assert.Throws<NonUniqueResultException>(() => program.Resolve<ILocalSettingsRepository>().GetLocalSettingsForCurrentApplicationPrefetched());
			}
		}
	}
}
