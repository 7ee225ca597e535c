using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;

using NHibernate;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity.InterceptionExtension;

using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Services;
using Ident.PersistenceAccess.Configuration;
using static Ident.PersistenceAccess.Resources.TechnicalMessages;

using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;

namespace Ident.PersistenceAccess.Services
{
    /// <summary>
    /// The implementation of <see cref="IDatabaseUsageService"/>.
    /// </summary>
    public class DatabaseUsageService : ServiceBase, IDatabaseUsageService
    {
        #region Fields *****************************************

        /// <summary>
        /// The upper limit for used space on the archive DB.
        /// </summary>
        public static readonly int MaximumArchiveSize = 10485760;

        private readonly ISessionFactoryProxy sessionFactoryProxy;

        private readonly ISystemConstantsService systemConstantsService;

        private string mainDatabaseName;

        #endregion ******************************************
        #region Constructors ***********************************

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseUsageService"/> class. 
        /// </summary>
        /// <param name="eventAggregator">
        /// The event aggregator.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <param name="sessionFactoryProxy">
        /// The session Factory Proxy.
        /// </param>
        /// <param name="systemConstantsService">system constants service</param>
        public DatabaseUsageService(
            IEventAggregator eventAggregator,
            IRalsatraLoggerFacade logger,
            ISessionFactoryProxy sessionFactoryProxy,
            ISystemConstantsService systemConstantsService)
            : base(eventAggregator, logger)
        {
            this.sessionFactoryProxy = sessionFactoryProxy;
            this.systemConstantsService = systemConstantsService;
        }
        #endregion ******************************************
        #region Methods ****************************************

        /// <summary>
        /// Gets the used space for the specified database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>The used space.</returns>
        [TagAttribute("ServiceCall")]
        public int GetUsedSpace(string databaseName)
        {
            IList resultList = null;
            double used = 0d;
            // Each database name has its own session factory, so the session opened here is bound
            // to the database being measured.
            ISession session = sessionFactoryProxy.GetFactory(databaseName).OpenSession();
            try
            {
                // Without arguments sp_spaceused reports on the session's current database, and
                // its database_size value is a string such as "123.45 MB".
                resultList = session.CreateSQLQuery("EXEC sp_spaceused;").AddScalar("database_size", NHibernateUtil.String).List();
            }
            catch (HibernateException ex)
            {
                // The session is closed on both the failure path and the success path below, so no
                // session stays open when the query throws.
                session.Close();
                throw new RalsatraException(new
                Ralsatra.ApplicationFramework.Internationalization.RalsatraMessage(
                MessageKeys.DatabaseUsageService_SizeQueryFailed, databaseName, ex), ex);
            }

            session.Close();

            // Only the leading number is used. The unit text after the space is ignored, and the
            // value is taken to be in megabytes.
            var spaceplusunits = ((string)resultList[0]).Split(new char[] { ' ' });
            try
            {
                // Invariant culture makes '.' the decimal separator whatever the machine locale
                // is.
                used = double.Parse(spaceplusunits[0], CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException ex)
            {
                throw new RalsatraException(new
                    Ralsatra.ApplicationFramework.Internationalization.RalsatraMessage(
                    MessageKeys.DatabaseUsageService_SizeQueryFailed, databaseName, ex));
            }
            catch (FormatException ex)
            {
                throw new RalsatraException(new
                    Ralsatra.ApplicationFramework.Internationalization.RalsatraMessage(
                    MessageKeys.DatabaseUsageService_SizeQueryFailed, databaseName, ex));
            }
            catch (OverflowException ex)
            {
                throw new RalsatraException(new
                    Ralsatra.ApplicationFramework.Internationalization.RalsatraMessage(
                    MessageKeys.DatabaseUsageService_SizeQueryFailed, databaseName, ex));
            }

            // Converts megabytes to kilobytes and drops the fraction, for example "10.50 MB"
            // becomes 10752.
            return (int)Math.Floor(1024d * used);
        }

        /// <summary>
        /// Gets the used space percentage for the specified database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>the used space as percentage</returns>
        [TagAttribute("ServiceCall")]
        public double GetUsedSpacePercentage(string databaseName)
        {
            // The division is done in floating point, so the fraction is kept. For example,
            // 5000000 * 100 / 10485760 gives 47.68, not 47.
            return GetUsedSpace(databaseName) * 100d / MaximumArchiveSize;
        }

        /// <summary>
        /// Checks if the main database exceeds the upper limit.
        /// </summary>
        /// <returns>true, if the main database is full; false otherwise</returns>
        public bool IsMainDatabaseFull()
        {
            // The database name is read from configuration on the first call only and reused
            // afterwards.
            if (mainDatabaseName == null)
            {
                var persistenceConfiguration = (PersistenceConfigurationSection)ConfigurationManager.GetSection(PersistenceConfigurationSection.SectionName);
                var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[persistenceConfiguration.ConnectionStringName].ConnectionString);
                mainDatabaseName = sqlConnectionStringBuilder.InitialCatalog;
            }

            double percentage = GetUsedSpacePercentage(mainDatabaseName);

            // The comparison is strict, so usage exactly at the configured limit does not count as
            // full.
            return percentage > systemConstantsService.MaximumProductionDatabaseSizeInPercent;
        }

        /// <summary>
        /// Returns the value configured for the database usage upper limit
        /// </summary>
        public int DatabaseUsageUpperLimit
        {
            get
            {
                return systemConstantsService.MaximumProductionDatabaseSizeInPercent;
            }
        }

        #endregion ******************************************
    }
}
