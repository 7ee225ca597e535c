using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.PersistenceAccess.Repositories;
using NHibernate;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Security;


// ReSharper disable once CheckNamespace
namespace Ident.PersistenceAccess.Factories
{
	/// <summary>
	/// Provides a factory to create AuditTrialRepository objects.
	/// The factories are used by Unity to provide concrete imlementations
	/// for abstract dependencies in our persistence library.
	/// </summary>
	public class AuditTrialRepositoryFactory : IAuditTrailRepositoryFactory
	{
		#region IAuditTrialRepositoryFactory members

		/// <summary>
		/// Creates the repository.
		/// </summary>
		/// <param name="sessionFactory">The NHibernate session factory.</param>
		/// <param name="sessionController">The NH session manager.</param>
		/// <param name="applicationIdService">Application ID service.</param>
		/// <param name="logger">The logger.</param>
		/// <param name="systemConstantsService">The system constant service.</param>
		/// <returns>new instance of AuditTrialRepository</returns>
		public IAuditTrailRepository CreateRepository(
			ISessionFactory sessionFactory,
			ISessionController sessionController,
			IApplicationIdService applicationIdService,
			IRalsatraLoggerFacade logger,
			ISystemConstantsService systemConstantsService)
		{
			// The repository constructor takes the system constants service before the logger, the
			// reverse of this method's parameter order. Keep that mapping when either signature
			// changes. A new repository is built on every call, and the factory keeps no state of
			// its own.
			return new AuditTrailRepository(
				sessionFactory,
				sessionController,
				applicationIdService,
				systemConstantsService,
				logger);
		}

		#endregion
	}
}
