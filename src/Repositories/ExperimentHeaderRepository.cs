using Ident.ObjectModel.Experiments;
using NHibernate;
using NHibernate.Criterion;
using Ralsatra.ApplicationFramework.NH.Persistence;

namespace Ident.PersistenceAccess.Repositories
{
    /// <summary>
    /// The experiments' headers in the database of its session factory (production for the program):
    /// which database holds each experiment.
    /// </summary>
    public class ExperimentHeaderRepository : RepositoryBase<ExperimentHeader, int>, IExperimentHeaderRepository
    {
        public ExperimentHeaderRepository(ISessionFactory sessionFactory) : base(sessionFactory)
        {
        }

        public ExperimentHeader GetByName(string experimentName)
        {
            return Session.CreateCriteria<ExperimentHeader>()
                .Add(Restrictions.Eq("Name", experimentName))
                .UniqueResult<ExperimentHeader>();
        }

        public string GetByDatabaseByName(string experimentName)
        {
            // Null both for an unknown name and for an experiment that the database itself holds.
            return Session.CreateCriteria<ExperimentHeader>()
                .Add(Restrictions.Eq("Name", experimentName))
                .SetProjection(Projections.Property("DatabasePath"))
                .UniqueResult<string>();
        }

        public string GetByDatabaseById(int id)
        {
            return Session.CreateCriteria<ExperimentHeader>()
                .Add(Restrictions.IdEq(id))
                .SetProjection(Projections.Property("DatabasePath"))
                .UniqueResult<string>();
        }
    }
}
