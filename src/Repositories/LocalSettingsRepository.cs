/*
 * Fetches the single LocalSettings row that belongs to the running application, filtering on the
 * application id supplied by the injected IApplicationIdService.
 */
using System;

using Ident.Infrastructure.Services;
using Ident.ObjectModel.ApplicationSettings;

using NHibernate;
using NHibernate.Criterion;

using Ralsatra.ApplicationFramework.NH.Persistence;

namespace Ident.PersistenceAccess.Repositories
{
    public class LocalSettingsRepository : RepositoryBase<LocalSettings, int>, Ident.Infrastructure.Interfaces.ILocalSettingsRepository
    {
        readonly IApplicationIdService _applicationIdService;

        public LocalSettingsRepository(ISessionFactory sessionFactory, IApplicationIdService applicationIdService)
            : base(sessionFactory)
        {
            _applicationIdService = applicationIdService;
        }

        /// <summary>
        /// Get the local Settings for the current ApplicationId
        /// </summary>
        public LocalSettings GetLocalSettingsForCurrentApplicationPrefetched()
        {
            // UniqueResult gives null when no row matches and throws when more than one row has
            // the same ApplicationId, so that id must be unique in the table.
            return Session
                .CreateCriteria<LocalSettings>()
                .Add(Restrictions.Eq("ApplicationId", _applicationIdService.GetApplicationId()))
                .UniqueResult<LocalSettings>();
        }
    }
}
