/*
 * Exposes ShootLocation entities keyed by int through the generic RepositoryBase and adds no
 * queries of its own; the constructor only forwards the session factory.
 */
using NHibernate;

using Ralsatra.ApplicationFramework.NH.Persistence;

using Ident.ObjectModel.Instrument.Rotor;


namespace Ident.PersistenceAccess.Repositories
{
    public class ShootLocationRepository : RepositoryBase<ShootLocation, int>, Ident.Infrastructure.Interfaces.IShootLocationRepository
    {
        public ShootLocationRepository(ISessionFactory sessionFactory)
            : base(sessionFactory)
        {
        }
    }
}
