using System.Collections.Generic;
using Ident.Infrastructure.Interfaces;
using NHibernate;
using NHibernate.Cache;
using NHibernate.Cfg;
using NHibernate.Connection;
using NHibernate.Context;
using NHibernate.Dialect;
using NHibernate.Dialect.Function;
using NHibernate.Engine;
using NHibernate.Engine.Query;
using NHibernate.Exceptions;
using NHibernate.Id;
using NHibernate.Metadata;
using NHibernate.Persister.Collection;
using NHibernate.Persister.Entity;
using NHibernate.Proxy;
using NHibernate.Stat;
using NHibernate.Transaction;
using NHibernate.Type;
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.NH.Persistence;

namespace Ident.PersistenceAccess.Services
{
    /// <summary>
    /// This type is a factory for NHibernate session factories proxies (meta wrappers).
    /// </summary>
    public class SessionFactoryProxy : ISessionFactoryProxy
    {
        /// <summary>
        /// All ISessionFactoryImplementor members of this class forward to this factory, so
        /// statistics, caches and metadata cover only the main database and none of the secondary
        /// factories.
        /// </summary>
        private readonly ISessionFactoryImplementor productionFactory;
        /// <summary>
        /// Built once in the constructor from the default configuration. It is a separate factory
        /// from productionFactory, even though both target the default data source.
        /// </summary>
        private readonly ISessionFactory callBasedProductionFactory;
        /// <summary>
        /// Holds one factory per secondary data source name. Each is built on first request and
        /// kept for the life of this object; entries are never removed.
        /// </summary>
        private readonly Dictionary<string, ISessionFactory> callBasedSecondaryFactories = new Dictionary<string, ISessionFactory>();
        private readonly IPersistenceInitializationService initializationService;
        private readonly IRalsatraLoggerFacade loggerFacade;
        /// <summary>
        /// Maps a session to a map from data source name to unit of work, so each pair has at most
        /// one unit of work. For example, session S using data sources "A" and "B" gives S → { "A":
        /// uow1, "B": uow2 }. Entries are removed only when the session-terminated handler runs.
        /// </summary>
        private readonly Dictionary<ISession, Dictionary<string, IUnitOfWork>> attachedUnitsOfWork = new Dictionary<ISession, Dictionary<string, IUnitOfWork>>();
        /// <summary>
        /// Guards every read and write of the outer map, and creation of the per-session inner
        /// dictionary. Where both locks are held, this one is taken first.
        /// </summary>
        private readonly object syncAttachedUnitsOfWork = new object();
        /// <summary>
        /// Guards the check-then-build in GetFactory so a factory is built only once per name. A
        /// second Add for the same name would throw.
        /// </summary>
        private readonly object syncCallBasedSecondaryFactories = new object();
        /// <summary>
        /// Guards creation and rebinding of the unit of work within a session's inner dictionary.
        /// </summary>
        private readonly object syncAttachedUnitsOfWorkSingle = new object();

        /// <summary>
        /// Gets the statistics of the production factory.
        /// </summary>
        /// <value>
        /// The statistics.
        /// </value>
        public IStatistics Statistics
        {
            get
            {
                // Reflects only the production factory, not the call-based or secondary factories.
                return this.productionFactory.Statistics;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is closed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is closed; otherwise, <c>false</c>.
        /// </value>
        public bool IsClosed
        {
            get
            {
                return this.productionFactory.IsClosed;
            }
        }

        /// <summary>
        /// Gets the defined filter names.
        /// </summary>
        /// <value>
        /// The defined filter names.
        /// </value>
        public ICollection<string> DefinedFilterNames
        {
            get
            {
                return this.productionFactory.DefinedFilterNames;
            }
        }

        /// <summary>
        /// Gets the query cache.
        /// </summary>
        /// <value>
        /// The query cache.
        /// </value>
        public IQueryCache QueryCache
        {
            get
            {
                return this.productionFactory.QueryCache;
            }
        }

        /// <summary>
        /// Gets the query plan cache.
        /// </summary>
        /// <value>
        /// The query plan cache.
        /// </value>
        public QueryPlanCache QueryPlanCache
        {
            get
            {
                return this.productionFactory.QueryPlanCache;
            }
        }

        /// <summary>
        /// Gets the SQL exception converter.
        /// </summary>
        /// <value>
        /// The SQL exception converter.
        /// </value>
        public ISQLExceptionConverter SQLExceptionConverter
        {
            get
            {
                return this.productionFactory.SQLExceptionConverter;
            }
        }

        /// <summary>
        /// Gets the SQL function registry.
        /// </summary>
        /// <value>
        /// The SQL function registry.
        /// </value>
        public SQLFunctionRegistry SQLFunctionRegistry
        {
            get
            {
                return this.productionFactory.SQLFunctionRegistry;
            }
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public Settings Settings
        {
            get
            {
                return this.productionFactory.Settings;
            }
        }

        /// <summary>
        /// Gets the statistics.
        /// </summary>
        /// <value>
        /// The statistics.
        /// </value>
        public IStatisticsImplementor StatisticsImplementor
        {
            get
            {
                return this.productionFactory.StatisticsImplementor;
            }
        }

        /// <summary>
        /// Gets the transaction factory.
        /// </summary>
        /// <value>
        /// The transaction factory.
        /// </value>
        public ITransactionFactory TransactionFactory
        {
            get
            {
                return this.productionFactory.TransactionFactory;
            }
        }

        /// <summary>
        /// Gets the interceptor.
        /// </summary>
        /// <value>
        /// The interceptor.
        /// </value>
        public IInterceptor Interceptor
        {
            get
            {
                return this.productionFactory.Interceptor;
            }
        }

        /// <summary>
        /// Gets the connection provider.
        /// </summary>
        /// <value>
        /// The connection provider.
        /// </value>
        public IConnectionProvider ConnectionProvider
        {
            get
            {
                return this.productionFactory.ConnectionProvider;
            }
        }

        /// <summary>
        /// Gets the current session context.
        /// </summary>
        /// <value>
        /// The current session context.
        /// </value>
        public ICurrentSessionContext CurrentSessionContext
        {
            get
            {
                return this.productionFactory.CurrentSessionContext;
            }
        }

        /// <summary>
        /// Gets the dialect.
        /// </summary>
        /// <value>
        /// The dialect.
        /// </value>
        public Dialect Dialect
        {
            get
            {
                return this.productionFactory.Dialect;
            }
        }

        /// <summary>
        /// Gets the entity not found delegate.
        /// </summary>
        /// <value>
        /// The entity not found delegate.
        /// </value>
        public IEntityNotFoundDelegate EntityNotFoundDelegate
        {
            get
            {
                return this.productionFactory.EntityNotFoundDelegate;
            }
        }

        /// <summary>
        /// Gets the update timestamps cache.
        /// </summary>
        /// <value>
        /// The update timestamps cache.
        /// </value>
        public UpdateTimestampsCache UpdateTimestampsCache
        {
            get
            {
                return this.productionFactory.UpdateTimestampsCache;
            }
        }

        /// <summary>
        /// Gets the call based factory built for the default data source.
        /// </summary>
        public ISessionFactory CallBasedProductionFactory
        {
            get
            {
                return this.callBasedProductionFactory;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionFactoryProxy"/> class.
        /// </summary>
        /// <param name="productionFactory">The production factory.</param>
        /// <param name="initializationService">The initialization service.</param>
        /// <param name="loggerFacade">The logger facade.</param>
        public SessionFactoryProxy(
            ISessionFactoryImplementor productionFactory,
            IPersistenceInitializationService initializationService,
            IRalsatraLoggerFacade loggerFacade)
        {
            this.productionFactory = productionFactory;
            this.initializationService = initializationService;
            // Must come after initializationService is assigned, because BuildCallBasedFactory
            // calls it. Null selects the default configuration. Building a full session factory
            // here makes construction slow, and any configuration error is thrown from the
            // constructor.
            this.callBasedProductionFactory = this.BuildCallBasedFactory(null);
            this.loggerFacade = loggerFacade;
        }

        /// <summary>
        /// Initializes the unit of work factory.
        /// </summary>
        /// <param name="sessionLifetimeObserver">The session lifetime observer.</param>
        public void InitializeUnitOfWorkFactory(ISessionLifetimeObserver sessionLifetimeObserver)
        {
            // Until this is called, units of work attached to sessions are never disposed or
            // removed. Subscribing twice runs the handler twice, but the second run finds the
            // session already removed and does nothing.
            sessionLifetimeObserver.SessionTerminated += this.SessionFactoryProxySessionTerminated;
        }

        /// <summary>
        /// Returns the unit of work that is managed by the specified ambient session.
        /// If no unit of work is managed, null is returned.
        /// </summary>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <param name="ambientSession">The ambient session.</param>
        /// <returns>
        /// A unit of work (attached to the specified ambient session), or null.
        /// </returns>
        public IUnitOfWork GetAttachedUnitOfWork(string dataSourceName, ISession ambientSession)
        {
            // Returns null if the session has no entry, or has no unit of work for this data
            // source. A null ambientSession makes ContainsKey throw ArgumentNullException.
            lock (this.syncAttachedUnitsOfWork)
            lock (this.syncAttachedUnitsOfWorkSingle)
            {
                if (this.attachedUnitsOfWork.ContainsKey(ambientSession) &&
                    this.attachedUnitsOfWork[ambientSession].ContainsKey(dataSourceName))
                {
                    return this.attachedUnitsOfWork[ambientSession][dataSourceName];
                }
            }

            return null;
        }

        /// <summary>
        /// Factory method for obtaining NHibernate session factory (with no local interceptor)
        /// - caller based .
        /// </summary>
        /// <param name="dataSourceName">The data source name.</param>
        /// <returns>
        /// An instance of the requested NH session factory.
        /// </returns>
        public ISessionFactory GetFactory(string dataSourceName)
        {
            // With no ambient session, no unit of work is created or bound. Only the factory is
            // returned, and it is built on first use.
            return this.GetFactory(dataSourceName, null);
        }

        /// <summary>
        /// Factory method for obtaining NHibernate session factory (with no local interceptor)
        /// - caller based .
        /// </summary>
        /// <param name="dataSourceName">The data source name.</param>
        /// <param name="ambientSession">The ambient session.</param>
        /// <returns>
        /// An instance of the requested NH session factory.
        /// </returns>
        public ISessionFactory GetFactory(string dataSourceName, ISession ambientSession)
        {
            // The production name short-circuits everything below. The shared production factory
            // is returned, and no unit of work is attached, even when an ambient session is given.
            if (this.initializationService.IsProductionDatabaseName(dataSourceName))
            {
                return this.productionFactory;
            }

            // Building happens inside the lock, so concurrent callers for any secondary name wait
            // until a slow build finishes. The factory is read inside the lock as well.
            ISessionFactory factory;
            lock (this.syncCallBasedSecondaryFactories)
            {
                // A null dataSourceName would throw here from ContainsKey.
                if (!this.callBasedSecondaryFactories.ContainsKey(dataSourceName))
                {
                    // A non-empty name selects that data source's configuration. An empty name
                    // falls back to the default configuration and is still cached under the empty
                    // key.
                    ISessionFactory caller = this.BuildCallBasedFactory(dataSourceName);
                    this.callBasedSecondaryFactories.Add(dataSourceName, caller);
                }

                factory = this.callBasedSecondaryFactories[dataSourceName];
            }

            // The ambient session only keys the unit-of-work map. Its own connection and data
            // source are not used here.
            if (ambientSession != null)
            {
                // lets check whether the unit of work for this attached usage is already instantiated
                // we need exceptional and defensive locking here for the unit of works to be unique
                lock (this.syncAttachedUnitsOfWork)
                {
                    if (!this.attachedUnitsOfWork.ContainsKey(ambientSession))
                    {
                        // An empty inner map is created first, so the lookup below can index by
                        // ambientSession without a missing-key check.
                        this.attachedUnitsOfWork.Add(ambientSession, new Dictionary<string, IUnitOfWork>());
                    }
                }

                // The outer map is read here too, so its lock is held with the inner one.
                lock (this.syncAttachedUnitsOfWork)
                lock (this.syncAttachedUnitsOfWorkSingle)
                {
                    // The first request for a session and data source pair creates the unit of
                    // work. Later requests only make sure its session is bound again.
                    if (!this.attachedUnitsOfWork[ambientSession].ContainsKey(dataSourceName))
                    {
                        // A new UnitOfWorkFactory is made per unit of work, wrapping the cached
                        // secondary factory for this name.
                        IUnitOfWorkFactory unitOfWorkFactory = new UnitOfWorkFactory(this.loggerFacade, factory);
                        this.attachedUnitsOfWork[ambientSession].Add(dataSourceName, unitOfWorkFactory.Create());
                    }
                    else
                    {
                        // we need to check whether the object is bound to the session, if not, we need to bind it!
                        if (!NHibernate.Context.CurrentSessionContext.HasBind(factory))
                        {
                            // Rebinds the session the existing unit of work manages, so
                            // GetCurrentSession on the secondary factory returns that same session
                            // again. The cast requires the stored unit of work to implement
                            // ISessionOwner; otherwise it throws InvalidCastException.
                            NHibernate.Context.CurrentSessionContext.Bind(((ISessionOwner)this.attachedUnitsOfWork[ambientSession][dataSourceName]).ManagedSession);
                        }
                    }
                }
            }

            // Always the cached secondary factory, never the call-based production factory.
            return factory;
        }

        /// <summary>
        /// Builds the call = based factory.
        /// </summary>
        /// <param name="dataSourceName">Name of the data source, or null to use default data source.</param>
        /// <returns>
        ///   A session factory.
        /// </returns>
        private ISessionFactory BuildCallBasedFactory(string dataSourceName)
        {
            NHibernate.Cfg.Configuration configuration = null;
            // Null and empty names both use the default configuration.
            if (!string.IsNullOrEmpty(dataSourceName))
            {
                configuration = this.initializationService.ConfigurePersistence(dataSourceName);
            }
            else
            {
                configuration = this.initializationService.ConfigurePersistence();
            }

            // Must be set before BuildSessionFactory, because the factory reads its settings when
            // it is built. The "call" value makes NHibernate keep the current session in its call
            // context. The HasBind and Bind calls in GetFactory act through this context,
            // and this setting applies only to factories built in this method.
            configuration.SetProperty(NHibernate.Cfg.Environment.CurrentSessionContextClass, "call");
            // A mapping or connection error surfaces here as an exception. In GetFactory no
            // dictionary entry has been added yet when it is thrown, so the next call tries the
            // build again.
            return configuration.BuildSessionFactory();
        }

        /// <summary>
        /// Releases all resource used by the <see cref="T:NHibernate.ISessionFactory"/> object.
        /// </summary>
        public void Dispose()
        {
            // Disposes the production factory and every factory this proxy built.
            this.productionFactory.Dispose();
            this.callBasedProductionFactory.Dispose();
            lock (this.syncCallBasedSecondaryFactories)
            {
                foreach (var factory in this.callBasedSecondaryFactories.Values)
                {
                    factory.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens the session using the specified conn method.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <returns>
        /// a new NHibernate session
        /// </returns>
        public ISession OpenSession(DbConnection conn)
        {
            return this.productionFactory.OpenSession(conn);
        }

        /// <summary>
        /// Opens the session using the specified session local interceptor method.
        /// </summary>
        /// <param name="sessionLocalInterceptor">The session local interceptor.</param>
        /// <returns>
        /// a new NHibernate session
        /// </returns>
        public ISession OpenSession(IInterceptor sessionLocalInterceptor)
        {
            return this.productionFactory.OpenSession(sessionLocalInterceptor);
        }

        /// <summary>
        /// Opens this session method.
        /// </summary>
        /// <returns>
        /// a new NHibernate session
        /// </returns>
        public ISession OpenSession()
        {
            // Sessions come from the production factory and are separate from any unit of work
            // held for a secondary data source.
            return this.productionFactory.OpenSession();
        }

        /// <summary>
        /// Gets the class metadata using the specified persistent class method.
        /// </summary>
        /// <param name="persistentClass">The persistent class.</param>
        /// <returns>
        /// the meta data
        /// </returns>
        public IClassMetadata GetClassMetadata(System.Type persistentClass)
        {
            return this.productionFactory.GetClassMetadata(persistentClass);
        }

        /// <summary>
        /// Gets the class metadata using the specified entity name method.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <returns>
        /// the meta info
        /// </returns>
        public IClassMetadata GetClassMetadata(string entityName)
        {
            return this.productionFactory.GetClassMetadata(entityName);
        }

        /// <summary>
        /// Gets the collection metadata using the specified role name method.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <returns>
        /// the meta information
        /// </returns>
        public ICollectionMetadata GetCollectionMetadata(string roleName)
        {
            return this.productionFactory.GetCollectionMetadata(roleName);
        }

        /// <summary>
        /// Gets all class metadata method.
        /// </summary>
        /// <returns>
        /// the metadata
        /// </returns>
        public IDictionary<string, IClassMetadata> GetAllClassMetadata()
        {
            return this.productionFactory.GetAllClassMetadata();
        }

        /// <summary>
        /// Gets all collection metadata method.
        /// </summary>
        /// <returns>
        /// all kind of collection metadata
        /// </returns>
        public IDictionary<string, ICollectionMetadata> GetAllCollectionMetadata()
        {
            return this.productionFactory.GetAllCollectionMetadata();
        }

        /// <summary>
        /// closes this instance method.
        /// </summary>
        public void Close()
        {
            this.productionFactory.Close();
        }

        /// <summary>
        /// Evicts the peristent class object using the specified persistent class method.
        /// </summary>
        /// <param name="persistentClass">The persistent class.</param>
        public void Evict(System.Type persistentClass)
        {
            this.productionFactory.Evict(persistentClass);
        }

        /// <summary>
        /// Evicts the object persistent class using the specified persistent class method.
        /// </summary>
        /// <param name="persistentClass">The persistent class.</param>
        /// <param name="id">The id.</param>
        public void Evict(System.Type persistentClass, object id)
        {
            this.productionFactory.Evict(persistentClass, id);
        }

        /// <summary>
        /// Evicts using the specified entity name method.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        public void EvictEntity(string entityName)
        {
            this.productionFactory.EvictEntity(entityName);
        }

        /// <summary>
        /// Evicts the entity using the specified entity name method.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="id">The id.</param>
        public void EvictEntity(string entityName, object id)
        {
            this.productionFactory.EvictEntity(entityName, id);
        }

        /// <summary>
        /// Evicts the collection using the specified role name method.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        public void EvictCollection(string roleName)
        {
            this.productionFactory.EvictCollection(roleName);
        }

        /// <summary>
        /// Evicts the collection using the specified role name method.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="id">The id.</param>
        public void EvictCollection(string roleName, object id)
        {
            this.productionFactory.EvictCollection(roleName, id);
        }

        /// <summary>
        /// Evicts the queries method.
        /// </summary>
        public void EvictQueries()
        {
            this.productionFactory.EvictQueries();
        }

        /// <summary>
        /// Evicts the queries method.
        /// </summary>
        /// <param name="cacheRegion">The cache region.</param>
        public void EvictQueries(string cacheRegion)
        {
            this.productionFactory.EvictQueries(cacheRegion);
        }

        /// <summary>
        /// Create a stateless session, which does not support transparent persistence
        /// and does not have a second level cache nor a flush mode.
        /// </summary>
        /// <returns>an instance of <see cref="T:NHibernate.IStatelessSession"/> </returns>
        public IStatelessSession OpenStatelessSession()
        {
            return this.productionFactory.OpenStatelessSession();
        }

        /// <summary>
        /// Gets the filter definition.
        /// </summary>
        /// <param name="filterName">Name of the filter.</param>
        /// <returns>
        /// The filter definition.
        /// </returns>
        public FilterDefinition GetFilterDefinition(string filterName)
        {
            return this.productionFactory.GetFilterDefinition(filterName);
        }

        /// <summary>
        /// Get the current Session for the configured CurrentSessionContext.
        /// </summary>
        /// <returns>
        /// The current session.
        /// </returns>
        public ISession GetCurrentSession()
        {
            // Uses the production factory's own current-session context, not the "call" context set
            // in BuildCallBasedFactory.
            return this.productionFactory.GetCurrentSession();
        }

        /// <summary>
        /// Opens the stateless session using the specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>
        /// a stateless session
        /// </returns>
        public IStatelessSession OpenStatelessSession(DbConnection connection)
        {
            return this.productionFactory.OpenStatelessSession(connection);
        }

        /// <summary>
        /// Opens the session using the specified conn and session local interceptor.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="sessionLocalInterceptor">The session local interceptor.</param>
        /// <returns>
        /// a created session
        /// </returns>
        public ISession OpenSession(DbConnection conn, IInterceptor sessionLocalInterceptor)
        {
            return this.productionFactory.OpenSession(conn, sessionLocalInterceptor);
        }

        /// <summary>
        /// Gets the second level cache regions.
        /// </summary>
        /// <returns>The second level cache regions.</returns>
        public IDictionary<string, ICache> GetAllSecondLevelCacheRegions()
        {
            return this.productionFactory.GetAllSecondLevelCacheRegions();
        }
        /// <summary>
        /// Gets the collection persister for a role.
        /// </summary>
        /// <param name="role">The role.</param>
        /// <returns>The collection persister.</returns>
        public ICollectionPersister GetCollectionPersister(string role)
        {
            return this.productionFactory.GetCollectionPersister(role);
        }

        /// <summary>
        /// Gets the collection roles by entity participant.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <returns>The collection roles.</returns>
        public ISet<string> GetCollectionRolesByEntityParticipant(string entityName)
        {
            return this.productionFactory.GetCollectionRolesByEntityParticipant(entityName);
        }

        /// <summary>
        /// Gets the entity persister.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <returns>The entity persister.</returns>
        public IEntityPersister GetEntityPersister(string entityName)
        {
            return this.productionFactory.GetEntityPersister(entityName);
        }

        /// <summary>
        /// Gets the identifier generator.
        /// </summary>
        /// <param name="rootEntityName">Name of the root entity.</param>
        /// <returns>The identifier generator.</returns>
        public IIdentifierGenerator GetIdentifierGenerator(string rootEntityName)
        {
            return this.productionFactory.GetIdentifierGenerator(rootEntityName);
        }

        /// <summary>
        /// Gets the implementors.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>The implementors.</returns>
        public string[] GetImplementors(string className)
        {
            return this.productionFactory.GetImplementors(className);
        }

        /// <summary>
        /// Gets the name of the imported class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The imported class name.</returns>
        public string GetImportedClassName(string name)
        {
            return this.productionFactory.GetImportedClassName(name);
        }

        /// <summary>
        /// Gets the named query.
        /// </summary>
        /// <param name="queryName">Name of the query.</param>
        /// <returns>The named queyr.</returns>
        public NamedQueryDefinition GetNamedQuery(string queryName)
        {
            return this.productionFactory.GetNamedQuery(queryName);
        }

        /// <summary>
        /// Gets the named SQL query.
        /// </summary>
        /// <param name="queryName">Name of the query.</param>
        /// <returns>The named SQL definition.</returns>
        public NamedSQLQueryDefinition GetNamedSQLQuery(string queryName)
        {
            return this.productionFactory.GetNamedSQLQuery(queryName);
        }

        /// <summary>
        /// Gets the query cache.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <returns>The query cache.</returns>
        public IQueryCache GetQueryCache(string regionName)
        {
            return this.productionFactory.GetQueryCache(regionName);
        }

        /// <summary>
        /// Gets the result set mapping.
        /// </summary>
        /// <param name="resultSetRef">The result set ref.</param>
        /// <returns>The result set mapping.</returns>
        public ResultSetMappingDefinition GetResultSetMapping(string resultSetRef)
        {
            return this.productionFactory.GetResultSetMapping(resultSetRef);
        }

        /// <summary>
        /// Gets the return aliases.
        /// </summary>
        /// <param name="queryString">The query string.</param>
        /// <returns>The return aliases.</returns>
        public string[] GetReturnAliases(string queryString)
        {
            return this.productionFactory.GetReturnAliases(queryString);
        }

        /// <summary>
        /// Gets the return types.
        /// </summary>
        /// <param name="queryString">The query string.</param>
        /// <returns>The return types.</returns>
        public IType[] GetReturnTypes(string queryString)
        {
            return this.productionFactory.GetReturnTypes(queryString);
        }

        /// <summary>
        /// Gets the second level cache region.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <returns>The secondl level cache region.</returns>
        public ICache GetSecondLevelCacheRegion(string regionName)
        {
            return this.productionFactory.GetSecondLevelCacheRegion(regionName);
        }

        /// <summary>
        /// Opens the session.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="flushBeforeCompletionEnabled">if set to <c>true</c> [flush before completion enabled].</param>
        /// <param name="autoCloseSessionEnabled">if set to <c>true</c> [auto close session enabled].</param>
        /// <param name="connectionReleaseMode">The connection release mode.</param>
        /// <returns>The session.</returns>
        public ISession OpenSession(
            DbConnection connection,
            bool flushBeforeCompletionEnabled,
            bool autoCloseSessionEnabled,
            ConnectionReleaseMode connectionReleaseMode)
        {
            return this.productionFactory.OpenSession(connection, flushBeforeCompletionEnabled, autoCloseSessionEnabled, connectionReleaseMode);
        }

        /// <summary>
        /// Tries the get entity persister.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <returns>The entity persister.</returns>
        public IEntityPersister TryGetEntityPersister(string entityName)
        {
            return this.productionFactory.TryGetEntityPersister(entityName);
        }

        /// <summary>
        /// Tries the get guess entity name.
        /// </summary>
        /// <param name="implementor">The implementor.</param>
        /// <returns>The guessed entity name.</returns>
        public string TryGetGuessEntityName(System.Type implementor)
        {
            return this.productionFactory.TryGetGuessEntityName(implementor);
        }

        /// <summary>
        /// Gets the name of the identifier property.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>The identifier property name.</returns>
        public string GetIdentifierPropertyName(string className)
        {
            // ISessionFactoryImplementor inherits IMapping in NHibernate, so this cast always
            // succeeds. The cast only selects the IMapping member.
            return ((IMapping)this.productionFactory).GetIdentifierPropertyName(className);
        }

        /// <summary>
        /// Gets the type of the identifier.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>The identifier type.</returns>
        public IType GetIdentifierType(string className)
        {
            return ((IMapping)this.productionFactory).GetIdentifierType(className);
        }

        /// <summary>
        /// Gets the type of the referenced property.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The referenced property type.</returns>
        public IType GetReferencedPropertyType(string className, string propertyName)
        {
            return ((IMapping)this.productionFactory).GetReferencedPropertyType(className, propertyName);
        }

        /// <summary>
        /// Determines whether [has non identifier property named id] [the specified class name].
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>
        /// True if found
        /// </returns>
        public bool HasNonIdentifierPropertyNamedId(string className)
        {
            return ((IMapping)this.productionFactory).HasNonIdentifierPropertyNamedId(className);
        }

        /// <summary>
        /// Closes the production factory asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task CloseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.CloseAsync(cancellationToken);
        }

        /// <summary>
        /// Evicts the class's entries from the second-level cache asynchronously.
        /// </summary>
        /// <param name="persistentClass">The persistent class.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task EvictAsync(System.Type persistentClass, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.EvictAsync(persistentClass, cancellationToken);
        }

        /// <summary>
        /// Evicts an entity from the second-level cache asynchronously.
        /// </summary>
        /// <param name="persistentClass">The persistent class.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task EvictAsync(System.Type persistentClass, object id, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.EvictAsync(persistentClass, id, cancellationToken);
        }

        /// <summary>
        /// Evicts the entity's entries from the second-level cache asynchronously.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task EvictEntityAsync(string entityName, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.EvictEntityAsync(entityName, cancellationToken);
        }

        /// <summary>
        /// Evicts an entity from the second-level cache asynchronously.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task EvictEntityAsync(string entityName, object id, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.EvictEntityAsync(entityName, id, cancellationToken);
        }

        /// <summary>
        /// Evicts the collection role's entries from the second-level cache asynchronously.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task EvictCollectionAsync(string roleName, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.EvictCollectionAsync(roleName, cancellationToken);
        }

        /// <summary>
        /// Evicts a collection from the second-level cache asynchronously.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task EvictCollectionAsync(string roleName, object id, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.EvictCollectionAsync(roleName, id, cancellationToken);
        }

        /// <summary>
        /// Evicts the default query cache region asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task EvictQueriesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.EvictQueriesAsync(cancellationToken);
        }

        /// <summary>
        /// Evicts the query cache region asynchronously.
        /// </summary>
        /// <param name="cacheRegion">The cache region.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task EvictQueriesAsync(string cacheRegion, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.productionFactory.EvictQueriesAsync(cacheRegion, cancellationToken);
        }

        /// <summary>
        /// Gets a session builder on the production factory.
        /// </summary>
        public ISessionBuilder WithOptions()
        {
            return this.productionFactory.WithOptions();
        }

        /// <summary>
        /// Gets a stateless session builder on the production factory.
        /// </summary>
        public IStatelessSessionBuilder WithStatelessOptions()
        {
            return this.productionFactory.WithStatelessOptions();
        }

        /// <summary>
        /// Handles the SessionTerminated event of the SessionFactoryProxy control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SessionLifetimeEventArgs"/> instance containing the event data.</param>
        private void SessionFactoryProxySessionTerminated(object sender, SessionLifetimeEventArgs e)
        {
            // Runs when the observer reports a session ended. A session that never received a unit
            // of work has no entry, and nothing happens.
            lock (this.syncAttachedUnitsOfWork)
            lock (this.syncAttachedUnitsOfWorkSingle)
            {
                if (this.attachedUnitsOfWork.ContainsKey(e.Session))
                {
                    foreach (var unitOfWork in this.attachedUnitsOfWork[e.Session])
                    {
                        // Each unit of work for the ending session is disposed, one per data source.
                        // If one Dispose throws, the rest are not disposed and the session's entry
                        // stays in the map.
                        unitOfWork.Value.Dispose();
                    }

                    // The inner map is emptied before the outer entry is removed. Anyone still holding
                    // that inner map then sees no units of work.
                    this.attachedUnitsOfWork[e.Session].Clear();
                    this.attachedUnitsOfWork.Remove(e.Session);
                }
            }
        }
    }
}
