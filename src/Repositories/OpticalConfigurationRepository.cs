/*
 * Looks up OpticalConfiguration entities by OpticalId and derives the configuration name from that
 * same lookup.
 */
using System.Linq;

using NHibernate;
using NHibernate.Criterion;

using Ralsatra.ApplicationFramework.NH.Persistence;

using Ident.ObjectModel.Instrument;


namespace Ident.PersistenceAccess.Repositories
{
    public class OpticalConfigurationRepository : RepositoryBase<OpticalConfiguration, int>, Ident.Infrastructure.Interfaces.IOpticalConfigurationRepository
    {
        public OpticalConfigurationRepository(ISessionFactory sessionFactory)
            : base(sessionFactory)
        {
        }

        public OpticalConfiguration GetOpticalConfigurationByOpticalId(int opticalId)
        {
            // When several rows share the OpticalId, the first one is taken; when none match, the
            // result is null.
            return Session.CreateCriteria<OpticalConfiguration>()
                .Add(Restrictions.Eq("OpticalId", opticalId))
                .List<OpticalConfiguration>().FirstOrDefault();
        }

        public string GetOpticalConfigurationNameByOpticalId(int opticalId)
        {
            var opticalConfigurationFromDb = GetOpticalConfigurationByOpticalId(opticalId);

            // Null comes back both when no configuration exists and when the stored Name is null,
            // and callers cannot tell these two cases apart.
            return (opticalConfigurationFromDb != null) ? opticalConfigurationFromDb.Name : null;
        }
    }
}
