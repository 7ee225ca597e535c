/*
 * Lets derived repository proxies run a repository action against either the production database
 * or a named archive database. An empty or null database name sends the action to the production
 * repository, which is set only after a subclass calls InitializeProductionRepository. A non-empty
 * name builds a fresh repository from the archive session factory that the session factory proxy
 * returns for the current session. PerformInSingleTransaction wraps archive work in a committed
 * transaction, while PerformInAmbient runs it without one and returns the session it used.
 */
using System;

using Ident.Infrastructure.Interfaces;

using NHibernate;

using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ident.PersistenceAccess.Factories;

namespace Ident.PersistenceAccess.Repositories
{
    public abstract class MultipleDatabaseRepositoryProxyBase<T>
    {
        readonly ISessionFactoryProxy _sessionFactoryProxy;
        readonly IArchiveDatabaseService _archiveDatabaseService;
        readonly IRalsatraLoggerFacade _loggerFacade;
        readonly IArchivingUnitOfWorkFactory _archivingUnitOfWorkFactory;

        /// <summary>
        /// Stays null until InitializeProductionRepository runs, so any action routed to production
        /// before then receives null.
        /// </summary>
        T _productionRepository;

        /// <summary>
        /// Subclasses build the concrete repository over whichever factory is passed in, either the
        /// production proxy or an archive factory.
        /// </summary>
        protected abstract T CreateRepository(ISessionFactory sessionFactory);

        /// <summary>
        /// Gets the session factory proxy.
        /// </summary>
        /// <value>The session factory proxy.</value>
        protected ISessionFactoryProxy SessionFactoryProxy
        {
            get { return _sessionFactoryProxy; }
        }

        protected IArchiveDatabaseService ArchiveDatabaseService
        {
            get { return _archiveDatabaseService; }
        }

        protected IRalsatraLoggerFacade LoggerFacade
        {
            get { return _loggerFacade; }
        }

        protected T ProductionRepository
        {
            get { return _productionRepository; }
        }

        protected MultipleDatabaseRepositoryProxyBase(ISessionFactoryProxy sessionFactoryProxy, IArchiveDatabaseService archiveDatabaseService, 
            IArchivingUnitOfWorkFactory archivingUnitOfWorkFactory, IRalsatraLoggerFacade loggerFacade)
        {
            _sessionFactoryProxy = sessionFactoryProxy;
            _archiveDatabaseService = archiveDatabaseService;
            _archivingUnitOfWorkFactory = archivingUnitOfWorkFactory;
            _loggerFacade = loggerFacade;
        }

        protected void PerformInSingleTransaction(string databaseName, Action<T> action)
        {
            if (String.IsNullOrEmpty(databaseName))
            {   // if no databaseName specified simply operate on the production DB
                action(_productionRepository);
            }
            else
            {
                // Both the archive factory and any unit of work already attached to that database
                // are resolved against the proxy's current session.
                ISessionFactory archiveDbFactory = _sessionFactoryProxy.GetFactory(databaseName, _sessionFactoryProxy.GetCurrentSession());
                IUnitOfWork attachedUnitOfWork = _sessionFactoryProxy.GetAttachedUnitOfWork(databaseName, _sessionFactoryProxy.GetCurrentSession());

                // Reuses an attached unit of work when one exists; otherwise a temporary unit of
                // work is created and disposed once the action finishes. If the action throws,
                // Commit is never reached.
                if (attachedUnitOfWork != null)
                {
                    using (IGenericTransaction tran = attachedUnitOfWork.StartTransaction())
                    {
                        T repo = CreateRepository(archiveDbFactory);
                        action(repo);
                        tran.Commit();
                    }
                }
                else
                {
                    using (IUnitOfWork uow = _archivingUnitOfWorkFactory.CreateUnitOfWorkFactory(LoggerFacade, archiveDbFactory).Create())
                    using (IGenericTransaction tran = uow.StartTransaction())
                    {
                        T repo = CreateRepository(archiveDbFactory);
                        action(repo);
                        tran.Commit();
                    }
                }
            }
        }

        protected NHibernate.ISession PerformInAmbient(string databaseName, Action<T> action)
        {
            return PerformInAmbient(databaseName, null, action);
        }

        /// <summary>
        /// Runs the action without opening a transaction. A null ambientSession falls back to the
        /// proxy's current session, and the session used is returned so the caller can keep working
        /// on it.
        /// </summary>
        protected NHibernate.ISession PerformInAmbient(string databaseName, NHibernate.ISession ambientSession, Action<T> action)
        {
            if (String.IsNullOrEmpty(databaseName))
            {   // if no databaseName specified simply operate on the production DB
                action(_productionRepository);
                // On the production path the proxy's current session is returned, and any
                // ambientSession passed in is ignored.
                return _sessionFactoryProxy.GetCurrentSession();
            }
            else
            {
                if (ambientSession == null)
                {
                    ambientSession = _sessionFactoryProxy.GetCurrentSession();
                }
                ISessionFactory archiveDbFactory = _sessionFactoryProxy.GetFactory(databaseName, ambientSession);
                T repo = CreateRepository(archiveDbFactory);
                action(repo);
            }

            return ambientSession;
        }

        protected void InitializeProductionRepository()
        {
            // The proxy itself is passed as the session factory, so the production repository gets
            // its sessions through the proxy.
            _productionRepository = CreateRepository(_sessionFactoryProxy);
        }
    }
}
