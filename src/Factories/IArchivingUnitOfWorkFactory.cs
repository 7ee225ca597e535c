using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using NHibernate;

namespace Ident.PersistenceAccess.Factories
{
    /// <summary>
    /// Factory for unit-of-work factories.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public interface IArchivingUnitOfWorkFactory
    {
        /// <summary>
        /// Creates a unit-of-work factory.
        /// </summary>
        /// <param name="loggerFacade">Logger to pass on to the unit of work</param>
        /// <param name="sessionFactory">Session factory to pass on to the unit of work</param>
        IUnitOfWorkFactory CreateUnitOfWorkFactory(IRalsatraLoggerFacade loggerFacade, ISessionFactory sessionFactory);
    }
}
