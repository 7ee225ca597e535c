using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using NHibernate;


using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.Plugin;

namespace Ident.PersistenceAccess.Repositories
{
    /// <summary>
    /// Repositories are collection like classes that represents objects from the 
    /// perspective of your application. They are a layer of abstraction on top of the database 
    /// and provide a strongly typed collection like interface for working with your objects.
    /// 
    /// Where are the database specific concerns? 
    /// The answer lies in the use of nHibernate to manage the database plumbing. 
    /// NHibernate (http://www.hibernate.org/343.html) is an Object Relational Mapping tool that 
    /// links our domain entities to a database. 
    /// By providing an easy to use mapping language, nHibernate can translate database schemas 
    /// into object class definitions and provides a set of drivers via nHibernate to change databases.
    /// </summary>
    public class PluginRepository : IPluginRepository
    {
        private readonly ISessionFactory _sessionFactory;

        public PluginRepository(ISessionFactory sessionFactory)
        {
            // Fails at construction instead of at the first Session access.
            if (sessionFactory == null)
            {
                throw new ArgumentNullException("sessionFactory");
            }
            _sessionFactory = sessionFactory;
        }

        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "OL: In this case it is required to throw an exception in a property. The property is only exposed as a protected member.")]
        public ISession Session
        {
            // Resolved on every access, so each call works on whatever session is current at that
            // moment.
            get { return _sessionFactory.GetCurrentSession(); }
        }

        #region IRepositoryWithTypedId<T, TId> Members

        public PluginKey GetById(int id)
        {
            return Session.Get<PluginKey>(id);
        }

        public void Delete(PluginKey entity)
        {
            Session.Delete(entity);
        }

        public IQueryable<PluginKey> GetAll()
        {
            // All plugin keys are loaded into memory first. Any LINQ applied to the result
            // therefore runs in memory, not in the database.
            return Session.CreateCriteria<PluginKey>().List<PluginKey>().AsQueryable();
        }

        public IQueryable<PluginKey> GetAllAsLinq()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// As with Delete and Update, nothing is written until the session flushes.
        /// </summary>
        public void SaveOrUpdate(PluginKey entity)
        {
            Session.SaveOrUpdate(entity);
        }

        public void Update(PluginKey entity)
        {
            Session.Update(entity);
        }

        #endregion
    }
}
