/*
 * Returns the QIAsymphonyAutoImportError rows recorded for the running application, filtering on
 * the id from the injected IApplicationIdService.
 */
using System;
using System.Collections.Generic;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.ObjectModel.ApplicationErrorMessages;
using NHibernate;
using NHibernate.Criterion;
using Ralsatra.ApplicationFramework.NH.Persistence;

namespace Ident.PersistenceAccess.Repositories
{
    public class QIAsymphonyAutoImportErrorRepository : RepositoryBase<QIAsymphonyAutoImportError, int>, IQIAsymphonyAutoImportErrorRepository
    {
        private readonly IApplicationIdService _applicationIdService;
        public QIAsymphonyAutoImportErrorRepository(ISessionFactory sessionFactory, IApplicationIdService applicationIdService)
            : base(sessionFactory)
        {
            _applicationIdService = applicationIdService;
        }
        /// <summary>
        /// Every read of this property runs a new database query, so reading it inside a loop hits
        /// the database each time. When no errors exist for the current application id, the result
        /// is an empty list.
        /// </summary>
        public IEnumerable<QIAsymphonyAutoImportError> GetAllByApplicationId
        {
            get
            {
                var autoImportErrors = Session.CreateCriteria<QIAsymphonyAutoImportError>()
                                              .Add(Restrictions.Eq("ApplicationId", _applicationIdService.GetApplicationId()))
                                              .List<QIAsymphonyAutoImportError>();
                return autoImportErrors;
            }
        }
    }
}
