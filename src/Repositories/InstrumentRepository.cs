/*
 * Looks up stored instruments through NHibernate criteria queries on the session from the base
 * repository. Most lookups are limited to instruments whose OwningApplication equals the id from
 * the injected application id service. The system-wide and cycler lookups skip that filter.
 */
using System.Collections.Generic;
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.Instrument;
using Ident.Infrastructure.Services;
using Ralsatra.ApplicationFramework.NH.Persistence;
using NHibernate;
using NHibernate.Criterion;

namespace Ident.PersistenceAccess.Repositories
{
    public class InstrumentRepository : RepositoryBase<InstrumentBase, int>, IInstrumentRepository
    {
        /// <summary>
        /// Asked for the id on every scoped query rather than once at construction, so each query
        /// uses whatever id the service returns at that moment.
        /// </summary>
        private readonly IApplicationIdService _applicationIdService;

        #region Constructor and Destructor

        public InstrumentRepository(ISessionFactory sessionFactory, IApplicationIdService applicationIdService) : base(sessionFactory)
        {
            _applicationIdService = applicationIdService;
        }

        #endregion

        #region Implement IInstrumentRepository

        /// <summary>
        /// Matches both serial number and owning application; returns null when nothing matches,
        /// and the first listed row, in no set order, when several do.
        /// </summary>
        public InstrumentBase GetBySerialNumber(string serialNumber)
        {
            return Session.CreateCriteria<InstrumentBase>()
                .Add(Restrictions.Eq("SerialNumber", serialNumber))
                .Add(Restrictions.Eq("OwningApplication", _applicationIdService.GetApplicationId()))
                .List<InstrumentBase>().FirstOrDefault();
        }

        /// <summary>
        /// Same serial-number match without the application filter, so it can return an instrument
        /// owned by another application.
        /// </summary>
        public InstrumentBase GetBySerialNumberSystemWide(string serialNumber)
        {
            return Session.CreateCriteria<InstrumentBase>()
                .Add(Restrictions.Eq("SerialNumber", serialNumber))
                  .List<InstrumentBase>().FirstOrDefault();
        }

        /// <summary>
        /// "Activated" here means Enabled is true; the list is empty rather than null when nothing
        /// matches.
        /// </summary>
        public IEnumerable<InstrumentBase> GetAllActivated()
        {
            return Session.CreateCriteria<InstrumentBase>()
                .Add(Restrictions.Eq("Enabled", true))
                .Add(Restrictions.Eq("OwningApplication", _applicationIdService.GetApplicationId()))
                .List<InstrumentBase>();
        }

        /// <summary>
        /// Queries the Cycler type, so only cyclers match, across all applications.
        /// </summary>
        public Cycler GetCyclerBySerialNumber(string serialNumber)
        {
            return Session.CreateCriteria<Cycler>()
                .Add(Restrictions.Eq("SerialNumber", serialNumber))
                .List<Cycler>().FirstOrDefault();
        }

        #endregion
    }
}
