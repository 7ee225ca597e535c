using System.Linq;

using NHibernate.Criterion;

using Ralsatra.ApplicationFramework.NH.Persistence;

using Ident.ObjectModel.Instrument;
using NHibernate;

namespace Ident.PersistenceAccess.Repositories
{
    public class RotorTypeRepository : RepositoryBase<RotorType, int>, Ident.Infrastructure.Interfaces.IRotorTypeRepository
    {
        public RotorTypeRepository(ISessionFactory sessionFactory)
            : base(sessionFactory)
        {
        }

        /// <summary>
        /// Retrieves a RotorType by its unique Name
        /// </summary>
        /// <param name="rotorTypeName">Name</param>
        /// <returns>RotorType with the specified name</returns>
        public RotorType GetByName(string rotorTypeName)
        {
            // The unique name is not enforced here: if several rows match, the first loaded is
            // returned, and null is returned when none match.
            RotorType rotorTypeInBase = Session.CreateCriteria<RotorType>()
                .Add(Restrictions.Eq("Name", rotorTypeName))
                .List<RotorType>().FirstOrDefault();

            return rotorTypeInBase;
        }

        /// <summary>
        /// Retrieves a RotorType by its unique RotorGeneId
        /// </summary>
        /// <param name="rotorGeneId">RotorGeneId</param>
        /// <returns>RotorType with the specified RotorGeneId</returns>
        public RotorType GetByRotorGeneId(int rotorGeneId)
        {
            // Same rule as GetByName: first match or null, with no ordering applied.
            RotorType rotorTypeInBase = Session.CreateCriteria<RotorType>()
                .Add(Restrictions.Eq("RotorGeneId", rotorGeneId))
                .List<RotorType>().FirstOrDefault();

            return rotorTypeInBase;
        }
    }
}
