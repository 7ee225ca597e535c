/*
 * Exposes FirmwareVersion entities keyed by int through the generic RepositoryBase and adds no
 * queries of its own; the constructor only forwards the session factory to the base.
 */
using NHibernate;

using Ralsatra.ApplicationFramework.NH.Persistence;

using Ident.ObjectModel.Instrument;


namespace Ident.PersistenceAccess.Repositories
{
    public class FirmwareVersionRepository : RepositoryBase<FirmwareVersion, int>, Ident.Infrastructure.Interfaces.IFirmwareVersionRepository
    {
        public FirmwareVersionRepository(ISessionFactory sessionFactory)
            : base(sessionFactory)
        {
        }
    }
}
