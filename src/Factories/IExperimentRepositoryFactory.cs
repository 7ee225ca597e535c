using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using NHibernate;

namespace Ident.PersistenceAccess.Factories
{
    // ReSharper disable once InconsistentNaming
    public interface IExperimentRepositoryFactory
    {
        /// <summary>
        /// Creates a repository for <see cref="IExperiment"/>s.
        /// </summary>
        IExperimentRepository CreateRepository(ISessionFactory sessionFactory, IObjectLockService objectLockService,
            ISystemConstantsService systemConstantsService);
    }
}
