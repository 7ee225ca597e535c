using NHibernate;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Security;

namespace Ident.PersistenceAccess.Factories
{
    // ReSharper disable once InconsistentNaming
    public interface IAuditTrailRepositoryFactory
    {
        /// <summary>
        /// Creates a repository for <see cref="IAuditTrailEntry"/>s.
        /// </summary>
        IAuditTrailRepository CreateRepository(ISessionFactory sessionFactory, ISessionController sessionController,
            IApplicationIdService applicationIdService, IRalsatraLoggerFacade logger,
            ISystemConstantsService systemConstantsService);
    }
}
