/*
 * Supplies unit-of-work factories, each built around the caller's logger facade and NHibernate
 * session factory.
 */
using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.NH.Persistence;

using NHibernate;


// ReSharper disable once CheckNamespace
namespace Ident.PersistenceAccess.Factories
{
	public class ArchivingUnitOfWorkFactory : IArchivingUnitOfWorkFactory
	{
		#region IUnitOfWorkFactory Members

		public IUnitOfWorkFactory CreateUnitOfWorkFactory(IRalsatraLoggerFacade loggerFacade, ISessionFactory sessionFactory)
		{
			// Every call constructs a new factory; this class keeps no state between calls.
			return new UnitOfWorkFactory(loggerFacade, sessionFactory);
		}

		#endregion
	}
}
