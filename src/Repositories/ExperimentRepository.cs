using System;
using System.Collections.Generic;
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.Infrastructure.TransferObjects;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Experiments;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using Ralsatra.ApplicationFramework.NH.Persistence;

namespace Ident.PersistenceAccess.Repositories
{
    /// <summary>
    /// Experiments, their assays and samples in one database, on that database's session factory.
    /// </summary>
    public class ExperimentRepository : RepositoryBase<Experiment, int>, IExperimentRepository
    {
        private readonly ISystemConstantsService systemConstantsService;

        public ExperimentRepository(ISessionFactory sessionFactory, IObjectLockService objectLockService, ISystemConstantsService systemConstantsService)
            : base(sessionFactory)
        {
            this.systemConstantsService = systemConstantsService;
        }

        public Experiment GetByName(string experimentName)
        {
            // Null when no experiment has this name.
            return Session.CreateCriteria<Experiment>()
                .Add(Restrictions.Eq("Name", experimentName))
                .UniqueResult<Experiment>();
        }

        public Experiment GetByNamePrefetched(string experimentName)
        {
            // The assays are loaded in the same query; the join repeats the experiment once per
            // assay, and the helper's criteria gives each experiment once.
            return new JoinCriteriaHelper<Experiment>().AddPath("Assays")
                .CreateExecutableCriteria(Session)
                .Add(Restrictions.Eq("Name", experimentName))
                .List<Experiment>().FirstOrDefault();
        }

        public Experiment GetByNameIgnoreCase(string experimentName)
        {
            return Session.CreateCriteria<Experiment>()
                .Add(Restrictions.Eq("Name", experimentName).IgnoreCase())
                .List<Experiment>().FirstOrDefault();
        }

        public Experiment GetByAssayId(int assayId)
        {
            IQuery query = Session.CreateQuery("select a.Experiment from Assay a where a.Id = :assayId");
            query.SetParameter<int>("assayId", assayId);
            return query.UniqueResult<Experiment>();
        }

        public Experiment GetByAssay(AssayTO assayTo)
        {
            // Both the assay id and the experiment name must match.
            IQuery query = Session.CreateQuery("select a.Experiment from Assay a where a.Id = :assayId and a.Experiment.Name = :experimentName");
            query.SetParameter<int>("assayId", assayTo.AssayId);
            query.SetParameter<string>("experimentName", assayTo.ExperimentName);
            return query.UniqueResult<Experiment>();
        }

        public Experiment GetFullExperimentByName(string experimentName)
        {
            // Assays and their samples are loaded in the same query ("Assays.Samples" joins
            // "Assays" too).
            return new JoinCriteriaHelper<Experiment>().AddPath("Assays.Samples")
                .CreateExecutableCriteria(Session)
                .Add(Restrictions.Eq("Name", experimentName))
                .List<Experiment>().FirstOrDefault();
        }

        public AssayReleaseStatus? GetAssayReleaseStatus(int assayId, string experimentName)
        {
            // Null when the experiment has no assay with this id.
            IQuery query = Session.CreateQuery("select a.ReleaseStatus from Assay a where a.Id = :assayId and a.Experiment.Name = :experimentName");
            query.SetParameter<int>("assayId", assayId);
            query.SetParameter<string>("experimentName", experimentName);
            return query.UniqueResult<AssayReleaseStatus?>();
        }

        public IList<AssayTO> GetReleasedAssaysByDateInterval(DateTime startDate, DateTime endDate, ApplicationMode applicationMode, out bool wasRestricted)
        {
            ICriteria criteria = CreateAssayCriteria(startDate, endDate, applicationMode)
                .Add(Restrictions.Eq("a.ReleaseStatus", AssayReleaseStatus.Released));
            return ListAssays(criteria, out wasRestricted);
        }

        public IList<AssayTO> GetUnreleasedAssaysByDateInterval(DateTime startDate, DateTime endDate, ApplicationMode applicationMode, out bool wasRestricted)
        {
            ICriteria criteria = CreateAssayCriteria(startDate, endDate, applicationMode)
                .Add(Restrictions.Not(Restrictions.Eq("a.ReleaseStatus", AssayReleaseStatus.Released)));
            return ListAssays(criteria, out wasRestricted);
        }

        public IList<AssayTO> GetAssaysByAdvancedFilter(AssayAdvancedFilterTO advancedFilter, ApplicationMode applicationMode, out bool wasRestricted)
        {
            // The filter's interval, whatever the assays' release status.
            ICriteria criteria = CreateAssayCriteria(advancedFilter.StartDate, advancedFilter.EndDate, applicationMode);
            return ListAssays(criteria, out wasRestricted);
        }

        public Assay GetAssayWithSamplesPrefetchedByAssayId(string experimentName, int assayId)
        {
            return new JoinCriteriaHelper<Assay>().AddPath("Samples")
                .CreateExecutableCriteria(Session)
                .CreateAlias("Experiment", "e")
                .Add(Restrictions.IdEq(assayId))
                .Add(Restrictions.Eq("e.Name", experimentName))
                .List<Assay>().FirstOrDefault();
        }

        public void SaveOrUpdateSamples(IList<Sample> samples)
        {
            foreach (Sample sample in samples)
            {
                Session.SaveOrUpdate(sample);
            }
        }

        public IEnumerable<Experiment> GetNonArchivedExperiments()
        {
            return Session.CreateCriteria<Experiment>()
                .Add(Restrictions.Not(Restrictions.Eq("ArchivalStatus", ArchivalStatus.Archived)))
                .List<Experiment>();
        }

        public bool CanBeArchived(int id)
        {
            // An experiment not yet archived, with no assay or none in a protocol edit cycle, can be
            // archived; an archived experiment or an unknown id cannot.
            IQuery query = Session.CreateQuery(@"select count(*) from Experiment e where e.Id = :id and e.ArchivalStatus <> :archived
                                    and not exists (from Assay a where a.Experiment = e and a.Status = :editCycle)");
            query.SetParameter<int>("id", id);
            query.SetParameter("archived", ArchivalStatus.Archived);
            query.SetParameter("editCycle", AssayStatus.ProtocolEditCycle);
            return query.UniqueResult<long>() > 0;
        }

        public bool CanBeExported(string experimentName)
        {
            // As CanBeArchived, and besides every assay must have been released.
            IQuery query = Session.CreateQuery(@"select count(*) from Experiment e where e.Name = :experimentName
                                    and not exists (from Assay a where a.Experiment = e and (a.Status = :editCycle or a.ReleaseStatus <> :released))");
            query.SetParameter<string>("experimentName", experimentName);
            query.SetParameter("editCycle", AssayStatus.ProtocolEditCycle);
            query.SetParameter("released", AssayReleaseStatus.Released);
            return query.UniqueResult<long>() > 0;
        }

        public IList<Experiment> GetByAssayStatusPrefetched(AssayStatus assayStatus, ApplicationMode applicationMode)
        {
            // Experiments with at least one assay in this status; all of their assays are loaded,
            // not only those in the status.
            DetachedCriteria withStatus = DetachedCriteria.For<Assay>()
                .Add(Restrictions.Eq("Status", assayStatus))
                .SetProjection(Projections.Property("Experiment.Id"));
            return new JoinCriteriaHelper<Experiment>().AddPath("Assays")
                .CreateExecutableCriteria(Session)
                .CreateAlias("ApplicationMode", "m")
                .Add(Restrictions.Eq("m.Name", applicationMode.Name))
                .Add(Subqueries.PropertyIn("Id", withStatus))
                .List<Experiment>();
        }

        /// <summary>
        /// Assays ("a") of the experiments ("e") of the application mode that ran in the interval,
        /// both ends included.
        /// </summary>
        private ICriteria CreateAssayCriteria(DateTime startDate, DateTime endDate, ApplicationMode applicationMode)
        {
            return Session.CreateCriteria<Assay>("a")
                .CreateAlias("a.Experiment", "e")
                .CreateAlias("e.ApplicationMode", "m")
                .Add(Restrictions.Between("e.RunDate", startDate, endDate))
                .Add(Restrictions.Eq("m.Name", applicationMode.Name));
        }

        /// <summary>
        /// The assays as transfer objects ordered by run date, at most
        /// GetAssaysForApprovalAndArchiveMaxQuerySize of them; wasRestricted tells whether more matched.
        /// </summary>
        private IList<AssayTO> ListAssays(ICriteria criteria, out bool wasRestricted)
        {
            int maxQuerySize = this.systemConstantsService.GetAssaysForApprovalAndArchiveMaxQuerySize;
            List<AssayTO> result = criteria
                .SetProjection(Projections.ProjectionList()
                    .Add(Projections.Property("a.Id"), "AssayId")
                    .Add(Projections.Property("e.Name"), "ExperimentName")
                    .Add(Projections.Property("e.RunDate"), "RunDate"))
                .AddOrder(Order.Asc("e.RunDate"))
                .AddOrder(Order.Asc("a.Id"))
                .SetResultTransformer(Transformers.AliasToBean<AssayTO>())
                // One more than the limit is read to tell whether the result was cut.
                .SetMaxResults(maxQuerySize + 1)
                .List<AssayTO>().ToList();

            wasRestricted = result.Count > maxQuerySize;
            if (wasRestricted)
            {
                result.RemoveRange(maxQuerySize, result.Count - maxQuerySize);
            }

            return result;
        }
    }
}
