/*
 * Finds report profiles by name with an NHibernate criteria query; other persistence comes from
 * the base repository.
 */
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.Profiles.Report;
using Ralsatra.ApplicationFramework.NH.Persistence;
using NHibernate;
using NHibernate.Criterion;

namespace Ident.PersistenceAccess.Repositories
{
    public class ReportProfileRepository : RepositoryBase<ReportProfile, int>, IReportProfileRepository
    {
        public ReportProfileRepository(ISessionFactory sessionFactory) : base(sessionFactory)
        {
        }

        /// <summary>
        /// Exact match on Name; returns null when none matches, and the first listed row if several
        /// share the name.
        /// </summary>
        public ReportProfile GetByName(string reportProfileName)
        {
            return Session.CreateCriteria<ReportProfile>()
                .Add(Restrictions.Eq("Name", reportProfileName))
                .List<ReportProfile>().FirstOrDefault();
        }

    }
}
