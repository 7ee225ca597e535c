/*
 * Reads the single application version record through the NHibernate session that the repository
 * base class builds from the injected session factory.
 */
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.Versioning;
using Ralsatra.ApplicationFramework.NH.Persistence;
using NHibernate;

namespace Ident.PersistenceAccess.Repositories
{
    public class ApplicationVersionRepository : RepositoryBase<ApplicationVersion, int>, IApplicationVersionRepository
    {
        public ApplicationVersionRepository(ISessionFactory sessionFactory) : base(sessionFactory)
        {
        }

        public ApplicationVersion GetApplicationVersion()
        {
            // The criteria has no filter or ordering, so every row is loaded. LINQ First throws
            // when the table is empty and takes whichever row comes back first when there are
            // several.
            return Session.CreateCriteria<ApplicationVersion>()
                .List<ApplicationVersion>().First();
        }
    }
}
