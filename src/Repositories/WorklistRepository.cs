/*
 * Reads Worklist entities and worklist summaries through the NHibernate session inherited from
 * RepositoryBase. Most lookups filter on the application mode's name. The prefetched variants
 * first build a criteria with JoinCriteriaHelper join paths for test assignments and/or worklist
 * test profiles, then add restrictions. The remaining methods run HQL for per-assay counts,
 * optical-configuration checks, the intersection of actuator channels, and lock listings shaped by
 * a result transformer. A private helper merges two per-worklist summary lists into one.
 */
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using Ralsatra.ApplicationFramework.Foundation.Security;
using Ralsatra.ApplicationFramework.NH.Persistence;

using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ralsatra.GalteLin;
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.Worklists;
using Ident.Infrastructure.TransferObjects;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Enumerations;

namespace Ident.PersistenceAccess.Repositories
{
    /// <summary>
    /// encapsulates the Worklist PersistenceAccess mechanisms.
    /// </summary>
    public class WorklistRepository : RepositoryBase<Worklist, int>, IWorklistRepository
    {
        /// <summary>
        /// The factory goes to the base class, which supplies the Session that every query here
        /// runs on.
        /// </summary>
        public WorklistRepository(ISessionFactory sessionFactory)
            : base(sessionFactory)
        { }

        /// <summary>
        /// Matches the name case-insensitively but the mode name exactly, with no fetch paths.
        /// Returns null when nothing matches, or the first row the database returns when several
        /// do.
        /// </summary>
        public Worklist GetByNameIgnoreCase(string worklistName, ApplicationMode applicationMode)
        {
            return Session.CreateCriteria<Worklist>()
                .Add(Restrictions.And(
                    Restrictions.Eq(Worklist.NamePropertyHierarchicalName, worklistName).IgnoreCase(),
                    Restrictions.Eq(Worklist.ApplicationModeNamePropertyHierarchicalName, applicationMode.Name)))
                .List<Worklist>().FirstOrDefault();
        }

        /// <summary>
        /// Gets the worklist by name with the appropriate fetch strategy.
        /// </summary>
        /// <param name="worklistName">The name.</param>
        /// <param name="applicationMode">The application mode.</param>
        /// <returns>Worklist.</returns>
        public Worklist GetByNamePrefetched(string worklistName, ApplicationMode applicationMode)
        {
            // Both collection paths are added before CreateExecutableCriteria, so the criteria is
            // built with those joins. The name and mode restrictions are then the same as in
            // GetByNameIgnoreCase.
            return new JoinCriteriaHelper<Worklist>().AddPath(Worklist.TestAssignmentsPropertyHierarchicalName)
                                .AddPath(Worklist.WorklistTestProfilesPropertyHierarchicalName)
                                .CreateExecutableCriteria(Session)
                                .Add(Restrictions.And(
                                    Restrictions.Eq(Worklist.NamePropertyHierarchicalName, worklistName).IgnoreCase(),
                                    Restrictions.Eq(Worklist.ApplicationModeNamePropertyHierarchicalName, applicationMode.Name)))
                                .List<Worklist>().FirstOrDefault();
        }

        /// <summary>
        /// Gets the worklist by identifier with the appropriate fetch strategy.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Worklist.</returns>
        public Worklist GetByIdPrefetched(int id)
        {
            // Uses the same two join paths as GetByNamePrefetched but restricts on the identifier.
            // UniqueResult yields null when no worklist has this id.
            return new JoinCriteriaHelper<Worklist>().AddPath(Worklist.TestAssignmentsPropertyHierarchicalName)
                                .AddPath(Worklist.WorklistTestProfilesPropertyHierarchicalName)
                                .CreateExecutableCriteria(Session)
                                .Add(Restrictions.IdEq(id))
                                .UniqueResult<Worklist>();
        }

        /// <summary>
        /// Returns a <see cref="T:System.Collections.Generic.IList`1"/> containing all of the persistent <see cref="Worklist"/> including the appropriate prefetch.
        /// </summary>
        /// <returns>All worklists</returns>
        public IList<Worklist> GetAllWorklistsPrefetched(ApplicationMode applicationMode)
        {
            // Joins only the test-profiles path, not test assignments, and returns every worklist
            // of the given mode.
            return new JoinCriteriaHelper<Worklist>().AddPath(Worklist.WorklistTestProfilesPropertyHierarchicalName)
                                .CreateExecutableCriteria(Session)
                                .Add(Restrictions.Eq(Worklist.ApplicationModeNamePropertyHierarchicalName, applicationMode.Name))
                                .List<Worklist>();
        }

        public IList<Worklist> GetManualWorklistsByStatus(WorklistRunStatus status, ApplicationMode applicationMode)
        {
            // Restricts on mode name, the exact run status and a source of Manual. The
            // single-element In behaves like an equality test.
            return new JoinCriteriaHelper<Worklist>().AddPath(Worklist.WorklistTestProfilesPropertyHierarchicalName)
                                .CreateExecutableCriteria(Session)
                                .Add(Restrictions.Eq(Worklist.ApplicationModeNamePropertyHierarchicalName, applicationMode.Name))
                                .Add(Restrictions.Eq(Worklist.RunStatusPropertyHierarchicalName, status))
                                .Add(Restrictions.In(Worklist.WorklistSourcePropertyHierarchicalName, new object[] { WorklistSource.Manual }))
                                .List<Worklist>();
        }

        public IList<Worklist> GetAutoGeneratedWorklists(ApplicationMode applicationMode)
        {
            // Selects worklists whose source is ProcessControl or Automatic, whatever their run
            // status.
            return new JoinCriteriaHelper<Worklist>().AddPath(Worklist.WorklistTestProfilesPropertyHierarchicalName)
                                .CreateExecutableCriteria(Session)
                                .Add(Restrictions.Eq(Worklist.ApplicationModeNamePropertyHierarchicalName, applicationMode.Name))                                
                                .Add(Restrictions.In(Worklist.WorklistSourcePropertyHierarchicalName, new object[] {WorklistSource.ProcessControl, WorklistSource.Automatic }))
                                .List<Worklist>();
        }


        /// <summary>
        /// Emulates a full outer join on WorklistId with two left joins and a union. For example,
        /// invalid = {id 1, SampleCount 5, Invalid 2} and unclear = {id 2, SampleCount 3, Unclear
        /// 1} give {1, 5, Invalid 2, Unclear 0} from the first join and {2, 3, Invalid 0, Unclear
        /// 1} from the second. Each left row with several matches on the other side yields one row
        /// per match.
        /// </summary>
        private static List<WorklistSampleAndTubeSummaryTO> JoinForInvalidUnclearSamples(List<WorklistSampleAndTubeSummaryTO> fullOuterJoinWithInvalidSamples, List<WorklistSampleAndTubeSummaryTO> fullOuterJoinWithUnclearSamples)
        {
            // join the two operations together so units of sample that only occur in 1 list have zeros in the other list. 

            IEnumerable<WorklistSampleAndTubeSummaryTO> joinUnclearToInvalid = fullOuterJoinWithInvalidSamples.GroupJoin(fullOuterJoinWithUnclearSamples
                , invalidSample => invalidSample.WorklistId
                , unclearSample => unclearSample.WorklistId
                , (invalidSample, temp) => new { invalidSample, temp })
                .SelectMany(a => a.temp.DefaultIfEmpty(new WorklistSampleAndTubeSummaryTO() { WorklistId = a.invalidSample.WorklistId, SampleCount = a.invalidSample.SampleCount, UnclearSampleCount = 0L, InvalidSampleCount = 0L }), (a, sample) => new WorklistSampleAndTubeSummaryTO()
                {
                    WorklistId = a.invalidSample.WorklistId,
                    SampleCount = a.invalidSample.SampleCount,
                    InvalidSampleCount = a.invalidSample.InvalidSampleCount,
                    UnclearSampleCount = sample.UnclearSampleCount
                });


            // Mirrors the first join from the unclear side, so ids found only in the unclear list
            // still appear. Their invalid count comes from the zero-filled default.
            IEnumerable<WorklistSampleAndTubeSummaryTO> joinInvalidToUnclear = fullOuterJoinWithUnclearSamples.GroupJoin(fullOuterJoinWithInvalidSamples
                , unclearSample => unclearSample.WorklistId
                , invalidSample => invalidSample.WorklistId
                , (unclearSample, temp) => new { unclearSample, temp })
                .SelectMany(a => a.temp.DefaultIfEmpty(new WorklistSampleAndTubeSummaryTO() { WorklistId = a.unclearSample.WorklistId, SampleCount = a.unclearSample.SampleCount, UnclearSampleCount = 0L, InvalidSampleCount = 0L }), (a, sample) => new WorklistSampleAndTubeSummaryTO()
                {
                    WorklistId = a.unclearSample.WorklistId,
                    SampleCount = a.unclearSample.SampleCount,
                    InvalidSampleCount = sample.InvalidSampleCount,
                    UnclearSampleCount = a.unclearSample.UnclearSampleCount
                });

            // Union removes only rows that WorklistSampleAndTubeSummaryTO's equality treats as
            // equal. An id present in both lists yields a row from each join.
            return joinUnclearToInvalid.Union<WorklistSampleAndTubeSummaryTO>(joinInvalidToUnclear).ToList<WorklistSampleAndTubeSummaryTO>();
        }

        public IList<WorklistAssaySummaryTO> GetWorklistsAssaysSummaryById(int id)
        {
            // The left joins keep a worklist that has no test profiles. It then yields one group
            // with a null test name and a count of 1, because count(*) counts the joined row
            // itself. Otherwise there is one row per genetic test name with its number of profile
            // rows.
            IQuery query = Session.CreateQuery("select new Ident.Infrastructure.TransferObjects.WorklistAssaySummaryTO(w.ID, w.Name, tp.GeneticTest.Name, count(*)) from Worklist w left join "
                                + " w.WorklistTestProfiles as wtp left join wtp.TestProfile as tp where w.ID = :id" +
                                " group by w.ID, w.Name, tp.GeneticTest.Name");
            query.SetParameter<int>("id", id);
            return query.List<WorklistAssaySummaryTO>();
        }

        public bool GetIfIsOpticalRestrictedById(int id)
        {
            // The inner join means a worklist without test profiles counts 0. Only profiles with
            // OpticalConfiguration of zero or more are counted, so the result is true when at
            // least one such profile exists.
            IQuery query = Session.CreateQuery(@"select count(*) from Worklist as w
                                    inner join w.WorklistTestProfiles as wtp 
                                    where (wtp.OpticalConfiguration >= 0) AND (w.ID = :id)");
            query.SetParameter<int>("id", id);
            return query.UniqueResult<long>() > 0;
        }

        public IList<int> GetAllowedOpticalConfigurationsById(int id)
        {
            // Each distinct non-negative OpticalConfiguration found here is then used as a
            // PhysicalLocationIdentifier to look up actuator channels, with one extra query per
            // value.
            IQuery query = Session.CreateQuery(@"select distinct(wtp.OpticalConfiguration) from Worklist as w
                                    inner join w.WorklistTestProfiles as wtp 
                                    where (wtp.OpticalConfiguration >= 0) AND (w.ID = :id)");
            query.SetParameter<int>("id", id);
            IList<int> workListOpticalConfiguration = query.List<int>();

            List<int> ret = new List<int>();
            // The flag stays false until some configuration returns channels, so leading empty
            // results leave ret empty and the next non-empty result seeds it.
            bool seeded = false;
            foreach (int single_value in workListOpticalConfiguration)
            {
                // Lists the distinct channels of the optical configurations attached to actuators
                // at the location that equals the current configuration value.
                IQuery query2 = Session.CreateQuery(@"select distinct(poc.Channel) as channel from PhysicalActuator as pa
                                            inner join pa.PhysicalOpticalConfiguration as poc
                                            where pa.PhysicalLocationIdentifier = :id");
                query2.SetParameter<int>("id", single_value);
                IList<int> perOpticalLocation = query2.List<int>();

                if (!seeded)
                {
                    ret.AddRange(perOpticalLocation);
                    seeded = ret.Count > 0;
                }
                else
                {
                    // Empty results after seeding are skipped instead of emptying the
                    // intersection. For channels [1,2,3], [] and [2,3,4], the result is [1,2,3]
                    // and then [2,3].
                    if (perOpticalLocation.Count == 0)
                    {
                        continue;
                    }
                    // Intersect keeps ret's order and also drops any repeated channels.
                    ret = ret.Intersect(perOpticalLocation).ToList();
                }
            }

            // An empty list means there were no non-negative configurations, or none of them had
            // channels.
            return ret;
        }

        public IList<ObjectLock> GetLockedWorklists(ApplicationMode applicationMode)
        {
            StringBuilder hql = new StringBuilder();
            // Theta-joins Worklist to ObjectLock on WorklistId = ObjectId. TO_CHAR renders the
            // expiration time as text in the database, so each row holds the id, computer name,
            // formatted time and user name.
            hql.Append("SELECT a.WorklistId, b.ComputerName, TO_CHAR(b.ExpirationTime, 'YYYY-MM-DD hh24:mi:ss'), b.Username FROM Worklist as a, ObjectLock as b");
            hql.Append(" WHERE a.ApplicationModeName = :applicationMode AND a.WorklistId = b.ObjectId AND b.LockType = :workListType");

            IQuery query = Session.CreateQuery(hql.ToString());

            query.SetParameter("applicationMode", applicationMode.Name);
            // Limits the locks to those whose LockType is the literal "Worklist".
            query.SetParameter<string>("workListType", "Worklist");
            // The transformer receives each row in the column order of the select list above.
            // Reordering those columns changes what it is given.
            query.SetResultTransformer(Transformer.ObjectLockTransformer.Transformer);

            IList<ObjectLock> objLock = query.List<ObjectLock>();

            return objLock;
        }
    }
}
