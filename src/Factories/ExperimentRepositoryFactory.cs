using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.PersistenceAccess.Repositories;
using NHibernate;


// ReSharper disable CheckNamespace
namespace Ident.PersistenceAccess.Factories
// ReSharper restore CheckNamespace
{
	/// <summary>
	/// Provides a factory to create ExperimentRepository objects.
	/// The factories are used by Unity to provide concrete imlementations
	/// for abstract dependencies in our persistence library.
	/// </summary>
	public class ExperimentRepositoryFactory : IExperimentRepositoryFactory
	{
		#region IExperimentRepositoryFactory Members

		/// <summary>
		/// Creates the repository.
		/// </summary>
		/// <param name="sessionFactory">The NHibernate session factory.</param>
		/// <param name="objectLockService">The object lock service.</param>
		/// <param name="systemConstantsService">System constants service</param>
		public IExperimentRepository CreateRepository(
			ISessionFactory sessionFactory, 
			IObjectLockService objectLockService,
			ISystemConstantsService systemConstantsService)
		{
			// A new repository is built on every call with the given dependencies. The factory
			// keeps no state, so sharing and lifetime of the result are up to the caller.
			return new ExperimentRepository(sessionFactory, objectLockService, systemConstantsService);
		}
		#endregion
	}
}
