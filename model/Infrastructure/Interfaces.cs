/*
 * Declares the library's persistence contracts. These are services that pick databases by name,
 * report database usage and map experiments to production or archive databases, plus one
 * repository interface per stored type, each built on the generic IRepository. Most repositories
 * only add named lookups. The experiment proxy extends the single-database experiment repository
 * with Archive and with overloads that take a queryArchives flag. The Configuration alias makes
 * every Configuration in this file NHibernate's configuration type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ident.Infrastructure.TransferObjects;
using Ident.ObjectModel.ApplicationErrorMessages;
using Ident.ObjectModel.ApplicationSettings;
using Ident.ObjectModel.AuditTrail;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Enumerations;
using Ident.ObjectModel.Experiments;
using Ident.ObjectModel.Instrument;
using Ident.ObjectModel.Instrument.Rotor;
using Ident.ObjectModel.Plugin;
using Ident.ObjectModel.Profiles;
using Ident.ObjectModel.Profiles.Assay;
using Ident.ObjectModel.Profiles.Report;
using Ident.ObjectModel.Versioning;
using Ident.ObjectModel.Worklists;
using NHibernate;
using NHibernate.Engine;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Internationalization;
using Configuration = NHibernate.Cfg.Configuration;

namespace Ident.Infrastructure.Interfaces
{
	/// <summary>
	/// Extends NHibernate's ISessionFactoryImplementor, so it can be used wherever NHibernate
	/// expects a session factory. It also hands out a factory or a unit of work for a named data
	/// source; the overloads with ambientSession take an existing session alongside the name.
	/// </summary>
	public interface ISessionFactoryProxy : ISessionFactoryImplementor
	{
		IUnitOfWork GetAttachedUnitOfWork(string dataSourceName, ISession ambientSession);

		ISessionFactory GetFactory(string dataSourceName);

		ISessionFactory GetFactory(string dataSourceName, ISession ambientSession);
	}

	/// <summary>
	/// ProgramContainer calls this before Initialize. GetConnectionStringFor returns a string that
	/// it feeds to MySqlConnectionStringBuilder, and CreateEmptyClonedDatabase receives the name
	/// taken from the configured connection string.
	/// </summary>
	public interface IPersistenceInitializationService
	{
		void Initialize();

		string GetConnectionStringFor(string databaseName);

		bool IsProductionDatabaseName(string databaseName);

		/// <summary>
		/// One overload takes no name and the other takes a database name; both return an
		/// NHibernate Configuration.
		/// </summary>
		Configuration ConfigurePersistence();

		Configuration ConfigurePersistence(string databaseName);

		void CreateEmptyClonedDatabase(string databaseName);
	}

	public interface IDatabaseUsageService
	{
		int GetUsedSpace(string databaseName);

		double GetUsedSpacePercentage(string databaseName);

		bool IsMainDatabaseFull();

		int DatabaseUsageUpperLimit { get; }
	}

	/// <summary>
	/// Names the database (production or archive) that holds an experiment; the program hands it in.
	/// A null or empty name stands for the production database.
	/// </summary>
	public interface IArchiveDatabaseService
	{
		/// <summary>
		/// The example ArchiveDatabaseService returns whatever was assigned here, null by default.
		/// </summary>
		string CurrentArchiveDatabaseName { get; }

		IEnumerable<string> ActiveArchiveDatabaseNames { get; }

		string GetDatabaseNameFor(string experimentName);

		string GetDatabaseNameFor(int experimentId);

		string GetDatabaseNameFor(Experiment experiment);

		IEnumerable<string> GetDatabaseNamesForTimeSpan(DateTime startDate, DateTime endDate);
	}

	public interface IApplicationVersionRepository : IRepository<ApplicationVersion>
	{
		ApplicationVersion GetApplicationVersion();
	}

	public interface IPluginRepository : IRepository<PluginKey>
	{
	}

	public interface IFirmwareVersionRepository : IRepository<FirmwareVersion>
	{
	}

	public interface IShootLocationRepository : IRepository<ShootLocation>
	{
	}

	public interface IReportProfileRepository : IRepository<ReportProfile>
	{
		ReportProfile GetByName(string reportProfileName);
	}

	public interface ILegacyMDxCyclerRepository : IRepository<LegacyMDxCycler>
	{
		LegacyMDxCycler GetBySerialNumber(string serialNumber);
	}

	public interface IQIAsymphonyAutoImportErrorRepository : IRepository<QIAsymphonyAutoImportError>
	{
		/// <summary>
		/// A property rather than a method, so it is read without parentheses.
		/// </summary>
		IEnumerable<QIAsymphonyAutoImportError> GetAllByApplicationId { get; }
	}

	public interface ILocalSettingsRepository : IRepository<LocalSettings>
	{
		LocalSettings GetLocalSettingsForCurrentApplicationPrefetched();
	}

	public interface IOpticalConfigurationRepository : IRepository<OpticalConfiguration>
	{
		OpticalConfiguration GetOpticalConfigurationByOpticalId(int opticalId);

		string GetOpticalConfigurationNameByOpticalId(int opticalId);
	}

	public interface IRotorTypeRepository : IRepository<RotorType>
	{
		RotorType GetByName(string rotorTypeName);

		RotorType GetByRotorGeneId(int rotorGeneId);
	}

	public interface IInstrumentRepository : IRepository<InstrumentBase>
	{
		/// <summary>
		/// Two serial-number lookups, the plain one and the SystemWide one. GetCyclerBySerialNumber
		/// returns the narrower Cycler type.
		/// </summary>
		InstrumentBase GetBySerialNumber(string serialNumber);

		InstrumentBase GetBySerialNumberSystemWide(string serialNumber);

		IEnumerable<InstrumentBase> GetAllActivated();

		Cycler GetCyclerBySerialNumber(string serialNumber);
	}

	public interface ISystemSettingsRepository : IRepository<SystemSettings>
	{
		/// <summary>
		/// One prefetching getter per section property of SystemSettings, plus the first one, which
		/// names no section.
		/// </summary>
		SystemSettings GetSystemSettingsPrefetched();

		SystemSettings GetSystemSettingsByReportSettingsPrefetched();

		SystemSettings GetSystemSettingsByAnalysisSystemSettingsPrefetched();

		SystemSettings GetSystemSettingsByCalibrationSettingsPrefetched();

		SystemSettings GetSystemSettingsByWorklistSettingsPrefetched();

		SystemSettings GetSystemSettingsByUserManagementSettingsPrefetched();

		SystemSettings GetSystemSettingsByExperimentSettingsPrefetched();

		SystemSettings GetSystemSettingsByFinishRunSettingsPrefetched();
	}

	public interface IWorklistRepository : IRepository<Worklist>
	{
		/// <summary>
		/// Every lookup by name and every listing takes an ApplicationMode; the id-based methods do
		/// not.
		/// </summary>
		Worklist GetByNameIgnoreCase(string worklistName, ApplicationMode applicationMode);

		Worklist GetByNamePrefetched(string worklistName, ApplicationMode applicationMode);

		Worklist GetByIdPrefetched(int id);

		IList<Worklist> GetAllWorklistsPrefetched(ApplicationMode applicationMode);

		IList<Worklist> GetManualWorklistsByStatus(WorklistRunStatus status, ApplicationMode applicationMode);

		IList<Worklist> GetAutoGeneratedWorklists(ApplicationMode applicationMode);

		/// <summary>
		/// Returns one WorklistAssaySummaryTO per row, each carrying a long count.
		/// </summary>
		IList<WorklistAssaySummaryTO> GetWorklistsAssaysSummaryById(int id);

		bool GetIfIsOpticalRestrictedById(int id);

		IList<int> GetAllowedOpticalConfigurationsById(int id);

		IList<ObjectLock> GetLockedWorklists(ApplicationMode applicationMode);
	}

	public interface IAssayProfileRepository : IRepository<AssayProfile>
	{
		/// <summary>
		/// An assay profile is identified by name, version and mode, passed either as one
		/// AssayProfileKey or as three separate arguments.
		/// </summary>
		AssayProfile GetByNameVersionAndMode(AssayProfileKey assayProfileKey);

		AssayProfile GetByNameVersionAndMode(string assayProfileName, RalsatraVersion assayProfileVersion, ApplicationMode assayProfileMode);

		AssayProfile GetByNameVersionAndModePrefetched(AssayProfileKey assayProfileKey);

		AssayProfile GetByNameVersionAndModeWithRotorTypeAndReactionVolumesPrefetched(AssayProfileKey assayProfileKey);

		AssayProfile GetByNameVersionAndModeWithRunProfilePrefetched(AssayProfileKey assayProfileKey);

		IEnumerable<AssayProfile> GetByIdList(ICollection<int> assayIdList);

		IList<AssayProfile> GetAllActiveAssayProfiles(ApplicationMode applicationMode);

		IList<AssayProfile> GetAllActiveAssayProfiles(ApplicationMode applicationMode, IEnumerable<string> assayParameterSetNames);

		IList<AssayProfile> GetAllActiveAssayProfilesByApplicationMode(ApplicationMode applicationMode);

		IList<AssayProfile> GetAllActiveAssayProfilesMetadata(ApplicationMode applicationMode);

		IList<AssayProfile> GetAllAssayProfiles(ApplicationMode applicationMode);

		IList<AssayProfile> GetAllAssayProfilesWithAllowedKitMaterialNumbers();

		IList<AssayProfile> GetAllAssayProfilesWithSampleProfiles(ApplicationMode applicationMode);

		IList<AssayProfile> GetAllManualAssayProfiles(ApplicationMode applicationMode);

		/// <summary>
		/// A property, unlike the methods around it.
		/// </summary>
		IList<PluginKey> GetAllPluginKeysRequiredByNotExpiredAssayProfiles { get; }

		IList<string> GetAllAssayProfileNames(ApplicationMode applicationMode);

		PluginKey GetPluginKeyForAssayProfileKey(AssayProfileKey assayProfileKey);

		RalsatraVersion GetActiveAssayProfileVersion(string assayProfileName, ApplicationMode assayProfileMode);
	}

	public interface IAuditTrailRepository : IRepository<AuditTrailMessage>
	{
		void LogUserChanges(string userId, RalsatraMessage message);

		void LogSessionChanges(string userId, RalsatraMessage message);

		void Log(AuditTrailContext context, RalsatraMessageBase message);

		void Log(AuditTrailContext context, RalsatraMessageBase message, Experiment experiment);

		void Log(AuditTrailContext context, RalsatraMessageBase message, Experiment experiment, bool signatureRelated);

		void Log(AuditTrailContext context, RalsatraMessageBase message, bool signatureRelated);

		/// <summary>
		/// The fullest overload without a user id. Its parameters after the message match the
		/// AuditTrailMessage constructor that takes experimentId, experimentName and
		/// signatureRelated.
		/// </summary>
		void Log(AuditTrailContext context, RalsatraMessageBase message, int? experimentId, string experimentName, bool signatureRelated);

		void Log(string userId, AuditTrailContext context, RalsatraMessageBase message);

		void Log(string userId, AuditTrailContext context, RalsatraMessageBase message, Experiment experiment);

		void Log(string userId, AuditTrailContext context, RalsatraMessageBase message, Experiment experiment, bool signatureRelated);

		void Log(string userId, AuditTrailContext context, RalsatraMessageBase message, bool signatureRelated);

		void Log(AuditTrailMessage auditTrailMessage);

		IList<AuditTrailMessage> GetAllAuditTrailMessageByExperimentId(int experimentId);

		IList<AuditTrailMessage> GetAllAuditTrailMessageForExperimentId(int experimentId);

		IEnumerable<AuditTrailMessage> GetNonExperimentAuditTrailsByDate(DateTime startDate, DateTime endDate);

		IEnumerable<AuditTrailMessage> GetAuditTrailsByFilter(AuditTrailFilterTO filter, out bool wasRestricted);
	}

	/// <summary>
	/// Every call that the experiment repository proxy makes on one database's repository.
	/// </summary>
	public interface IExperimentRepository : IRepository<Experiment>
	{
		Experiment GetByName(string experimentName);

		Experiment GetByNamePrefetched(string experimentName);

		Experiment GetByNameIgnoreCase(string experimentName);

		Experiment GetByAssayId(int assayId);

		Experiment GetByAssay(AssayTO assayTo);

		Experiment GetFullExperimentByName(string experimentName);

		AssayReleaseStatus? GetAssayReleaseStatus(int assayId, string experimentName);

		/// <summary>
		/// The date-interval and filter queries return transfer objects rather than experiments and
		/// report a restriction flag through an out parameter.
		/// </summary>
		IList<AssayTO> GetReleasedAssaysByDateInterval(DateTime startDate, DateTime endDate, ApplicationMode applicationMode, out bool wasRestricted);

		IList<AssayTO> GetUnreleasedAssaysByDateInterval(DateTime startDate, DateTime endDate, ApplicationMode applicationMode, out bool wasRestricted);

		IList<AssayTO> GetAssaysByAdvancedFilter(AssayAdvancedFilterTO advancedFilter, ApplicationMode applicationMode, out bool wasRestricted);

		Assay GetAssayWithSamplesPrefetchedByAssayId(string experimentName, int assayId);

		void SaveOrUpdateSamples(IList<Sample> samples);

		IEnumerable<Experiment> GetNonArchivedExperiments();

		bool CanBeArchived(int id);

		bool CanBeExported(string experimentName);

		IList<Experiment> GetByAssayStatusPrefetched(AssayStatus assayStatus, ApplicationMode applicationMode);
	}

	public interface IExperimentRepositoryProxy : IExperimentRepository
	{
		void Archive(Experiment experiment);

		/// <summary>
		/// These overloads add a queryArchives flag before the out parameter. The inherited
		/// versions without the flag remain callable through the proxy.
		/// </summary>
		IList<AssayTO> GetReleasedAssaysByDateInterval(DateTime startDate, DateTime endDate, ApplicationMode applicationMode, bool queryArchives, out bool wasRestricted);

		IList<AssayTO> GetAssaysByAdvancedFilter(AssayAdvancedFilterTO advancedFilter, ApplicationMode applicationMode, bool queryArchives, out bool wasRestricted);

		/// <summary>
		/// Both return IQueryable, so a caller can compose further operators before the query is
		/// enumerated.
		/// </summary>
		IQueryable<Experiment> GetAll(bool queryArchives);

		IQueryable<Experiment> GetAllAsLinq(bool queryArchives);
	}
}
