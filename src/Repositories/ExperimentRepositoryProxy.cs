using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

using NHibernate;

using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Security;
using Ralsatra.ApplicationFramework.Internationalization;

using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.Infrastructure.TransferObjects;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Experiments;
using Ident.PersistenceAccess.Factories;
using Ident.PersistenceAccess.Resources;

namespace Ident.PersistenceAccess.Repositories
{
    public class ExperimentRepositoryProxy : MultipleDatabaseRepositoryProxyBase<IExperimentRepository>, IExperimentRepositoryProxy
    {
        private readonly IObjectLockService objectLockService;
        private readonly IUnitOfWorkFactory unitOfWorkFactory;
        private readonly ISystemConstantsService systemConstantsService;
        private readonly IExperimentRepositoryFactory _experimentRepositoryFactory;
        private readonly IPersistenceInitializationService persistenceInitializationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentRepositoryProxy"/> class.
        /// </summary>
        /// <param name="experimentRepositoryFactory">The factory which creates instances of IExperimentRepository.</param>
        /// <param name="archiveDatabaseService">The archive database service.</param>
        /// <param name="objectLockService">The object lock service.</param>
        /// <param name="sessionFactoryProxy">The session factory proxy.</param>
        /// <param name="archivingUnitOfWorkFactory">The archiving unit of work factory.</param>
        /// <param name="loggerFacade">The logger facade.</param>
        /// <param name="unitOfWorkFactory">The "normal" unit of work factory.</param>
        /// <param name="persistenceInitializationService">The persistence initialization service.</param>
        /// <param name="systemConstantsService">The system constants service.</param>
        public ExperimentRepositoryProxy(IExperimentRepositoryFactory experimentRepositoryFactory,
                                         IArchiveDatabaseService archiveDatabaseService,
                                         IObjectLockService objectLockService,
                                         ISessionFactoryProxy sessionFactoryProxy,
                                         IArchivingUnitOfWorkFactory archivingUnitOfWorkFactory,
                                         IRalsatraLoggerFacade loggerFacade,
                                         IUnitOfWorkFactory unitOfWorkFactory,
                                         IPersistenceInitializationService persistenceInitializationService,
                                         ISystemConstantsService systemConstantsService)
            : base(sessionFactoryProxy, archiveDatabaseService, archivingUnitOfWorkFactory, loggerFacade)
        {
            _experimentRepositoryFactory = experimentRepositoryFactory;
            this.objectLockService = objectLockService;
            this.unitOfWorkFactory = unitOfWorkFactory;
            this.systemConstantsService = systemConstantsService;
            this.persistenceInitializationService = persistenceInitializationService;

            // CreateRepository reads the factory and services assigned above, so the production
            // repository is set up only after they are in place.
            InitializeProductionRepository();
        }

        /// <summary>
        /// Gets the assay release status.
        /// </summary>
        /// <param name="assayId">The assay ID.</param>
        /// <param name="experimentName">The experiment name.</param>
        /// <returns></returns>
        public AssayReleaseStatus? GetAssayReleaseStatus(int assayId, string experimentName)
        {
            AssayReleaseStatus? result = null;

            // The database holding the experiment is resolved from its name. The lambda writes the
            // repository's answer into result, which stays null if nothing is found.
            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(experimentName);
            this.PerformInAmbient(archiveName, repository => result = repository.GetAssayReleaseStatus(assayId, experimentName));
            return result;
        }

        /// <summary>
        /// Factory method to create the repository on a specified session factory
        /// </summary>
        /// <param name="sessionFactory">The NHibernate session factory.</param>
        /// <returns>An IExperimentRepository</returns>
        protected override IExperimentRepository CreateRepository(NHibernate.ISessionFactory sessionFactory)
        {
            // Every repository, production or archive, gets the same lock and system constants
            // services.
            return _experimentRepositoryFactory.CreateRepository(sessionFactory, this.objectLockService, this.systemConstantsService);
        }

        /// <summary>
        /// Archives the specified experiment.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        public void Archive(Experiment experiment)
        {
            // The given experiment is archived first, then every experiment production still lists
            // as non-archived. Each one gets its own eligibility check.
            ArchiveInternal(experiment);

            // fetch all non-archived experiments first, so that we dont run into problems with modifiying a list 
            // that is currently being iterated over
            IEnumerable<Experiment> versions;
            using (this.unitOfWorkFactory.Create())
            {
                // ToList loads the whole list while the unit of work is still open, and before any
                // copy changes which experiments count as non-archived.
                versions = this.ProductionRepository.GetNonArchivedExperiments().ToList();
            }

            foreach (Experiment version in versions)
            {
                // A failure throws out of the loop, so the remaining experiments in the list are
                // not archived in this call. The experiment passed in may appear here again if
                // production still lists it.
                ArchiveInternal(version);
            }
        }

        private void ArchiveInternal(Experiment experiment)
        {
            bool canBeArchived = false;
            // The eligibility check runs in its own unit of work, which is closed before the copy
            // starts. The check and the stored procedure call are therefore not part of one
            // transaction.
            using (this.unitOfWorkFactory.Create())
            {
                canBeArchived = CanBeArchived(experiment);
            }

            // An experiment that is not eligible is skipped silently, with no log entry and no
            // exception.
            if (canBeArchived)
            {
                try
                {
                    // The copy always targets the current archive database, whatever the
                    // experiment's dates are, and that name is also passed to the procedure.
                    string archiveName = this.ArchiveDatabaseService.CurrentArchiveDatabaseName;
                    string connectionString = this.persistenceInitializationService.GetConnectionStringFor(archiveName);
                    int experimentId = experiment.Id;

                    // The copy runs over a plain ADO.NET connection to the archive database,
                    // outside NHibernate, and calls the stored procedure with the experiment id
                    // and archive name.
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    using (SqlCommand command = new SqlCommand("[usp_Experiment_CopyToArchive]", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        command.Parameters.Add("@experimentId", SqlDbType.Int).Value = experimentId;
                        command.Parameters.Add("@archiveName", SqlDbType.NVarChar, 255).Value = archiveName;

                        connection.Open();
                        command.ExecuteNonQuery();
                        connection.Close();
                    }
                }
                catch (Exception exception)
                {
                    // The experiment name is logged first, then the exception. The caller receives
                    // a PersistenceException with a generic message, and the original exception is
                    // kept as its inner exception.
                    LoggerFacade.Log(
                        RalsatraLogLevel.Error,
                        RalsatraLogCategory.Persistence,
                        new RalsatraMessage(LogMessages.MessageKeys.ExperimentArchivingFailed, experiment.Name));
                    LoggerFacade.Log(RalsatraLogCategory.Persistence, exception);
                    throw new PersistenceException(new FixedValueRalsatraMessage(ErrorMessages.PersistenceError), exception);
                }
            }
        }

        /// <summary>
        /// Determines whether this experiment can be archived.
        /// Only experiments not related to a protocol edit cycle or having no assay at all can be archived.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        /// <returns></returns>
        private bool CanBeArchived(Experiment experiment)
        {
            // This runs against production only, and the caller must already have a unit of work
            // open.
            return ProductionRepository.CanBeArchived(experiment.Id);
        }

        /// <summary>
        /// Gets the experiment by name.
        /// </summary>
        /// <param name="experimentName">Name of the experiment.</param>
        /// <returns>
        /// The experiment with the given name.
        /// </returns>
        public Experiment GetByName(string experimentName)
        {
            Experiment result = null;

            // The lookup goes only to the database that GetDatabaseNameFor resolves for this name.
            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(experimentName);
            this.PerformInAmbient(archiveName, repository => result = repository.GetByName(experimentName));
            return result;
        }

        /// <summary>
        /// Gets the experiment by assay id.
        /// </summary>
        /// <param name="assayId">The assay id.</param>
        /// <returns></returns>
        public Experiment GetByAssayId(int assayId)
        {
            // Only the production repository is asked; no archive database is consulted.
            return ProductionRepository.GetByAssayId(assayId);
        }

        /// <summary>
        /// Fetches the experiment corresponding to the given assay.
        /// </summary>
        /// <param name="assayTo">The assay.</param>
        /// <returns></returns>
        public Experiment GetByAssay(AssayTO assayTo)
        {
            Experiment result = null;

            // The database is chosen from the assay's experiment name, not from the assay id.
            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(assayTo.ExperimentName);
            this.PerformInAmbient(archiveName, repository => result = repository.GetByAssay(assayTo));
            return result;
        }

        /// <summary>
        /// Gets the experiment by name with prefetched assays etc.
        /// </summary>
        /// <param name="experimentName">Name of the experiment.</param>
        /// <returns>
        /// The experiment with the given name.
        /// </returns>
        public Experiment GetByNamePrefetched(string experimentName)
        {
            Experiment result = null;

            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(experimentName);
            this.PerformInAmbient(archiveName, repository => result = repository.GetByNamePrefetched(experimentName));
            return result;
        }

        /// <summary>
        /// Gets the experiment with the given name, ignoring case sensitivity.
        /// </summary>
        /// <param name="experimentName">The experiment name.</param>
        /// <returns></returns>
        public Experiment GetByNameIgnoreCase(string experimentName)
        {
            Experiment result = null;

            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(experimentName);
            this.PerformInAmbient(archiveName, repository => result = repository.GetByNameIgnoreCase(experimentName));
            return result;
        }

        /// <summary>
        /// Gets the experiment by id.
        /// </summary>
        /// <param name="id">The experiment id.</param>
        /// <returns></returns>
        public Experiment GetById(int id)
        {
            Experiment result = null;

            // Here the database is resolved from the experiment id rather than the name.
            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(id);
            this.PerformInAmbient(archiveName, repository => result = repository.GetById(id));
            return result;
        }

        #region GetReleasedAssaysByDateInterval

        /// <summary>
        /// Gets the released assays by date interval.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="applicationMode">The application operation mode.</param>
        /// <param name="wasRestricted">Out indicator whether the applicationMode restriction was applied.</param>
        /// <returns>
        /// The list of assays the instrument has.
        /// </returns>
        public IList<AssayTO> GetReleasedAssaysByDateInterval(
            DateTime startDate,
            DateTime endDate,
            ApplicationMode applicationMode,
            out bool wasRestricted)
        {
            // Without the flag, only production is queried.
            return this.GetReleasedAssaysByDateInterval(startDate, endDate, applicationMode, false, out wasRestricted);
        }

        /// <summary>
        /// Gets the released assays by date interval.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="applicationMode">The application operation mode.</param>
        /// <param name="queryArchives">if set to <c>true</c> archives will be queried.</param>
        /// <param name="wasRestricted">Out indicator whether the applicationMode restriction was applied.</param>
        /// <returns>
        /// The list of assays the instrument has.
        /// </returns>
        public IList<AssayTO> GetReleasedAssaysByDateInterval(
            DateTime startDate,
            DateTime endDate,
            ApplicationMode applicationMode,
            bool queryArchives,
            out bool wasRestricted)
        {
            if (queryArchives)
            {
                List<IList<AssayTO>> resultPool = new List<IList<AssayTO>>();

                // Only the archive databases returned for the requested start and end dates are
                // searched.
                List<string> archiveList = this.ArchiveDatabaseService.GetDatabaseNamesForTimeSpan(startDate, endDate).ToList();

                object lockObject = new object();
                bool restricted = false;
                // The production database is queried first, with no archive name. The session it
                // returns is handed to every archive call below. The production result is always
                // added, even when empty, and it sets the restriction flag before the archives can
                // only turn it on.
                ISession ambientSession = this.PerformInAmbient(null, repository =>
                    {
                        bool isRestricted;
                        IList<AssayTO> result = repository.GetReleasedAssaysByDateInterval(startDate, endDate, applicationMode, out isRestricted);
                        restricted = isRestricted;
                        resultPool.Add(result);
                    });

                // The archives are queried concurrently, so the order of the lists in resultPool
                // varies from call to call. The OrderBy below restores a stable order.
                Parallel.For(
                    0,
                    archiveList.Count,
                    i => this.PerformInAmbient(archiveList[i], ambientSession, repository =>
                    {
                        bool isRestricted;
                        IList<AssayTO> result = repository.GetReleasedAssaysByDateInterval(startDate, endDate, applicationMode, out isRestricted);
                        // The merged flag is true if production or any archive applied the
                        // application-mode restriction. Archives only ever set it, so a
                        // concurrent archive cannot turn it back off.
                        if (isRestricted)
                        {
                            restricted = true;
                        }

                        // An empty archive result adds nothing, so it is not added to the pool.
                        if (result.Count > 0)
                        {
                            // List<T>.Add is not thread-safe, so concurrent archive results are
                            // added under a shared lock.
                            lock (lockObject)
                            {
                                resultPool.Add(result);
                            }
                        }
                    }));

                wasRestricted = restricted;

                // The limit applies to the merged result, not to each database. For example, 300
                // production assays and two archives with 400 each give 1100 rows, and with a
                // limit of 500 only the 500 earliest by RunDate are returned.
                return resultPool.SelectMany(item => item).OrderBy(item => item.RunDate).Take(this.systemConstantsService.GetAssaysForApprovalAndArchiveMaxQuerySize).ToList();
            }

            // Without archives, the production result is returned as the repository produced it,
            // with no extra sort or limit applied here.
            return this.ProductionRepository.GetReleasedAssaysByDateInterval(startDate, endDate, applicationMode, out wasRestricted);
        }

        #endregion

        #region GetUnreleasedAssaysByDateInterval

        /// <summary>
        /// Gets the unreleased assays by date interval.
        /// Primary use is to determine whether an IfU assay is still linked to an experiment.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="applicationMode">The instrument operation mode.</param>
        /// <param name="wasRestricted">Out indicator whether the applicationMode restriction was applied.</param>
        /// <returns>
        /// The list of unreleased assays the instrument has.
        /// </returns>
        public IList<AssayTO> GetUnreleasedAssaysByDateInterval(
            DateTime startDate,
            DateTime endDate,
            ApplicationMode applicationMode,
            out bool wasRestricted)
        {
            // Unreleased assays are read from production only, with no archive option.
            return this.ProductionRepository.GetUnreleasedAssaysByDateInterval(startDate, endDate, applicationMode, out wasRestricted);
        }

        #endregion

        #region GetAssaysByAdvancedFilter

        /// <summary>
        /// Gets the assays by advanced filter.
        /// </summary>
        /// <param name="advancedFilter">The advanced filter transfer object.</param>
        /// <param name="applicationMode">The application operation mode.</param>
        /// <param name="wasRestricted">Out indicator whether the applicationMode restriction was applied.</param>
        /// <returns>
        /// The list of assays the instrument has matching the advanced filter.
        /// </returns>
        public IList<AssayTO> GetAssaysByAdvancedFilter(AssayAdvancedFilterTO advancedFilter, ApplicationMode applicationMode, out bool wasRestricted)
        {
            // Without the flag, only production is queried.
            return this.GetAssaysByAdvancedFilter(advancedFilter, applicationMode, false, out wasRestricted);
        }

        /// <summary>
        /// Gets the assays by advanced filter.
        /// </summary>
        /// <param name="advancedFilter">The advanced filter transfer object.</param>
        /// <param name="applicationMode">The application operation mode.</param>
        /// <param name="queryArchives">if set to <c>true</c> archives will be queried.</param>
        /// <param name="wasRestricted">Out indicator whether the applicationMode restriction was applied.</param>
        /// <returns>
        /// The list of assays the instrument has matching the advanced filter.
        /// </returns>
        public IList<AssayTO> GetAssaysByAdvancedFilter(AssayAdvancedFilterTO advancedFilter, ApplicationMode applicationMode, bool queryArchives, out bool wasRestricted)
        {
            if (queryArchives)
            {
                List<IList<AssayTO>> resultPool = new List<IList<AssayTO>>();

                // The archives are chosen from the filter's own start and end dates.
                List<string> archiveList = this.ArchiveDatabaseService.GetDatabaseNamesForTimeSpan(advancedFilter.StartDate, advancedFilter.EndDate).ToList();

                object lockObject = new object();
                bool restricted = false;
                // This follows the same sequence as GetReleasedAssaysByDateInterval: production
                // first, and its session is shared with the archive calls.
                ISession ambientSession = this.PerformInAmbient(null, repository =>
                    {
                        bool isRestricted;
                        IList<AssayTO> result = repository.GetAssaysByAdvancedFilter(advancedFilter, applicationMode, out isRestricted);
                        restricted = isRestricted;
                        resultPool.Add(result);
                    });

                // The archives are queried concurrently, so the pool order varies until the
                // RunDate sort below.
                Parallel.For(
                    0,
                    archiveList.Count,
                    i => this.PerformInAmbient(archiveList[i], ambientSession, repository =>
                    {
                        bool isRestricted;
                        IList<AssayTO> result = repository.GetAssaysByAdvancedFilter(advancedFilter, applicationMode, out isRestricted);
                        // The result is true if any database applied the restriction; archives
                        // only ever set it.
                        if (isRestricted)
                        {
                            restricted = true;
                        }

                        if (result.Count > 0)
                        {
                            lock (lockObject)
                            {
                                resultPool.Add(result);
                            }
                        }
                    }));

                wasRestricted = restricted;

                // The size limit applies to the merged, date-ordered result across all databases.
                return resultPool.SelectMany(item => item).OrderBy(item => item.RunDate).Take(this.systemConstantsService.GetAssaysForApprovalAndArchiveMaxQuerySize).ToList();
            }

            return this.ProductionRepository.GetAssaysByAdvancedFilter(advancedFilter, applicationMode, out wasRestricted);
        }

        #endregion

        #region GetAssayWithSamplesPrefetchedByAssayId

        /// <summary>
        /// Gets the assay with samples prefetched.
        /// </summary>
        /// <param name="experimentName">Name of the experiment.</param>
        /// <param name="assayId">The assay ID.</param>
        /// <returns>
        /// The assay with the given ID.
        /// </returns>
        public Assay GetAssayWithSamplesPrefetchedByAssayId(string experimentName, int assayId)
        {
            Assay result = null;

            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(experimentName);
            this.PerformInAmbient(archiveName, repository => result = repository.GetAssayWithSamplesPrefetchedByAssayId(experimentName, assayId));
            return result;
        }

        #endregion

        #region SaveOrUpdateSamples

        /// <summary>
        /// Saves or updates the given collection of samples.
        /// </summary>
        /// <param name="samples">The samples.</param>
        public void SaveOrUpdateSamples(IList<Sample> samples)
        {
            // Samples are always written to the production database.
            this.ProductionRepository.SaveOrUpdateSamples(samples);
        }
        #endregion

        #region SaveOrUpdate

        /// <summary>
        /// Saves the specified entity. If no Id has been set on the entity, it is added to the DB. Otherwise it is updated.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public void SaveOrUpdate(Experiment entity)
        {
            // Each write goes to the database resolved for this entity and runs in a single
            // transaction there.
            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(entity);
            this.PerformInSingleTransaction(archiveName, repository => repository.SaveOrUpdate(entity));
        }
        #endregion

        #region Delete

        /// <summary>
        /// Deletes the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public void Delete(Experiment entity)
        {
            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(entity);
            this.PerformInSingleTransaction(archiveName, repository => repository.Delete(entity));
        }
        #endregion

        #region Update

        /// <summary>
        /// Updates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public void Update(Experiment entity)
        {
            string archiveName = this.ArchiveDatabaseService.GetDatabaseNameFor(entity);
            this.PerformInSingleTransaction(archiveName, repository => repository.Update(entity));
        }
        #endregion

        #region GetAll

        /// <summary>
        /// Returns all items of the type represented by the repository.
        /// </summary>
        /// <returns>
        /// An IEnumerable of all items.
        /// </returns>
        public IQueryable<Experiment> GetAll()
        {
            // Without the flag, only production is queried.
            return this.GetAll(false);
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="queryArchives">if set to <c>true</c> will also query the archives.</param>
        /// <returns></returns>
        public IQueryable<Experiment> GetAll(bool queryArchives)
        {
            if (queryArchives)
            {
                List<IQueryable<Experiment>> resultPool = new List<IQueryable<Experiment>>();

                // With no date range to narrow the search, every active archive database is
                // queried.
                List<string> archiveList = this.ArchiveDatabaseService.ActiveArchiveDatabaseNames.ToList();
                object lockObject = new object();
                ISession ambientSession = this.PerformInAmbient(null, repository =>
                    {
                        IQueryable<Experiment> result = repository.GetAll();
                        resultPool.Add(result);
                    });

                Parallel.For(
                    0,
                    archiveList.Count,
                    i => this.PerformInAmbient(archiveList[i], ambientSession, repository =>
                    {
                        // Unlike the assay queries, every archive result is added, including an
                        // empty one.
                        IQueryable<Experiment> result = repository.GetAll();

                        lock (lockObject)
                        {
                            resultPool.Add(result);
                        }
                    }));

                // The merged sequence is not ordered and is built lazily. Each source query is
                // enumerated only when the caller enumerates the returned queryable.
                return resultPool.SelectMany(item => item).AsQueryable();
            }

            return ProductionRepository.GetAll();
        }

        /// <summary>
        /// Returns all items of the type represented by the repository, using the Linq provider if supported.
        /// </summary>
        /// <returns>
        /// An IQueryable of all items.
        /// </returns>
        public IQueryable<Experiment> GetAllAsLinq()
        {
            // Without the flag, only production is queried.
            return this.GetAllAsLinq(false);
        }

        /// <summary>
        /// Returns all items of the type represented by the repository, using the Linq provider if supported.
        /// </summary>
        /// <param name="queryArchives">if set to <c>true</c> archives will be queried.</param>
        /// <returns>
        /// An IQueryable of all items.
        /// </returns>
        public IQueryable<Experiment> GetAllAsLinq(bool queryArchives)
        {
            if (queryArchives)
            {
                List<IQueryable<Experiment>> resultPool = new List<IQueryable<Experiment>>();

                List<string> archiveList = this.ArchiveDatabaseService.ActiveArchiveDatabaseNames.ToList();
                object lockObject = new object();
                // This follows the same sequence as GetAll: production first, then all active
                // archives in parallel, sharing the production session.
                ISession ambientSession = this.PerformInAmbient(null, repository =>
                    {
                        IQueryable<Experiment> result = repository.GetAllAsLinq();
                        resultPool.Add(result);
                    });

                Parallel.For(
                    0,
                    archiveList.Count,
                    i => this.PerformInAmbient(archiveList[i], ambientSession, repository =>
                    {
                        IQueryable<Experiment> result = repository.GetAllAsLinq();

                        lock (lockObject)
                        {
                            resultPool.Add(result);
                        }
                    }));

                // The merged sequence is unordered and deferred, as in GetAll.
                return resultPool.SelectMany(item => item).AsQueryable();
            }

            return ProductionRepository.GetAllAsLinq();
        }

        #endregion

        /// <summary>
        /// Returns all experimentsthat are not already archived
        /// </summary>
        /// <returns>All Experiments that have not yet been archived.</returns>
        public IEnumerable<Experiment> GetNonArchivedExperiments()
        {
            // Non-archived experiments are read from production only.
            return ProductionRepository.GetNonArchivedExperiments();
        }

        /// <summary>
        /// Determines whether this experiment can be archived.
        /// Only experiments not related to a protocol edit cycle or having no assay at all can be archived.
        /// </summary>
        /// <param name="id">The experiment id.</param>
        /// <returns></returns>
        public bool CanBeArchived(int id)
        {
            return ProductionRepository.CanBeArchived(id);
        }

        /// <summary>
        /// Determines whether this experiment can be exported.
        /// Not all experiments which can be archived can also be exported, e.g. when one of its assays has not been released yet.
        /// </summary>
        /// <param name="experimentName">Name of the experiment.</param>
        /// <returns></returns>
        public bool CanBeExported(string experimentName)
        {
            // The export check runs against production only.
            return ProductionRepository.CanBeExported(experimentName);
        }

        /// <summary>
        /// Gets the full experiment (including prefetched assays) by name.
        /// </summary>
        /// <param name="experimentName">The experiment name.</param>
        /// <returns>The experiment</returns>
        public Experiment GetFullExperimentByName(string experimentName)
        {
            // The full experiment is read from production only, so an archived-only experiment is
            // not looked up here.
            return ProductionRepository.GetFullExperimentByName(experimentName);
        }

        /// <summary>
        /// Gets the experiments by assay status with fetched assay attributes.
        /// </summary>
        /// <param name="assayStatus">The assay status.</param>
        /// <param name="applicationMode">The application mode.</param>
        /// <returns></returns>
        public IList<Experiment> GetByAssayStatusPrefetched(AssayStatus assayStatus, ApplicationMode applicationMode)
        {
            return ProductionRepository.GetByAssayStatusPrefetched(assayStatus, applicationMode);
        }
    }
}
