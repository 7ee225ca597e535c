/*
 * Looks up LegacyMDxCycler entities by serial number on top of the generic RepositoryBase, running
 * an NHibernate criteria query on the base class's Session.
 */
using System.Linq;

using NHibernate.Criterion;

using Ralsatra.ApplicationFramework.NH.Persistence;

using Ident.ObjectModel.Instrument;
using NHibernate;

namespace Ident.PersistenceAccess.Repositories
{
    public class LegacyMDxCyclerRepository : RepositoryBase<LegacyMDxCycler, int>, Ident.Infrastructure.Interfaces.ILegacyMDxCyclerRepository
    {
        public LegacyMDxCyclerRepository(ISessionFactory sessionFactory)
            : base(sessionFactory)
        {
        }
        public LegacyMDxCycler GetBySerialNumber(string serialNumber)
        {
            // Lists every row whose SerialNumber equals the argument and keeps the first one, so
            // duplicates collapse to a single result and no match gives null.
            LegacyMDxCycler legacyMDxCyclerInBase = Session.CreateCriteria<LegacyMDxCycler>()
                                    .Add(Restrictions.Eq("SerialNumber", serialNumber))
                                    .List<LegacyMDxCycler>().FirstOrDefault();
            return legacyMDxCyclerInBase;
        }
    }
}
