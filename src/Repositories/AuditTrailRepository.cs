namespace Ident.PersistenceAccess.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text;
    using Ident.Infrastructure.Interfaces;
    using Ident.Infrastructure.Services;
    using Ident.Infrastructure.TransferObjects;
    using Ident.ObjectModel.AuditTrail;
    using Ident.ObjectModel.Definitions;
    using Ident.ObjectModel.Experiments;
    using NHibernate;
    using NHibernate.Criterion;
    using NHibernate.Transform;
    using Ralsatra.ApplicationFramework.Foundation.Logging;
    using Ralsatra.ApplicationFramework.Foundation.Security;
    using Ralsatra.ApplicationFramework.Internationalization;
    using Ralsatra.ApplicationFramework.NH.Persistence;

    /// <summary>
    /// This class holds the Data Access operations for the AuditTrailProvider class
    /// </summary>
    public class AuditTrailRepository : RepositoryBase<AuditTrailMessage, int>,
                                        IAuditTrailRepository
    {
        /// <summary>
        /// Identifies this workstation's application. Every entry built by the overloads below
        /// carries it, and the "this computer" filter matches on it.
        /// </summary>
        private readonly Guid _applicationId;
        private readonly ISystemConstantsService _systemConstantsService;
        private readonly IRalsatraLoggerFacade _logger;
        private readonly ISessionController _sessionController;

        /// <summary>
        /// The application id is read once here, so an instance keeps that id for its whole
        /// lifetime.
        /// </summary>
        public AuditTrailRepository(ISessionFactory sessionFactory,
            ISessionController sessionController,
            IApplicationIdService applicationIdService,
            ISystemConstantsService systemConstantsService,
            IRalsatraLoggerFacade logger)
            : base(sessionFactory)
        {
            _systemConstantsService = systemConstantsService;
            _sessionController = sessionController;
            _applicationId = applicationIdService.GetApplicationId();
            _logger = logger;
        }

        /// <summary>
        /// Logs the user performed operations in the system
        /// </summary>
        /// <param name="userId">The user performing the operation</param>
        /// <param name="message">The localizable message describing the operation</param>
        public void LogUserChanges(string userId, RalsatraMessage message)
        {
            // Always files the entry under user administration, whatever the message says.
            this.Log(userId, AuditTrailContext.RUNUserAdministration, message);
        }

        /// <summary>
        /// Logs the session performed operations in the system
        /// </summary>
        /// <param name="userId">The user performing the operation</param>
        /// <param name="message">The localizable message describing the operation</param>
        public void LogSessionChanges(string userId, RalsatraMessage message)
        {
            this.Log(userId, AuditTrailContext.SessionManagement, message);
        }

        /// <summary>
        /// Saves an audit trail message based on the current context and the current user,
        /// if an user is logged on with an active session 
        /// </summary>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        public void Log(AuditTrailContext context, RalsatraMessageBase message)
        {
            // Resolves to the overload taking an Experiment and a flag, so the entry gets the
            // session user, no experiment, and is not marked as signature related.
            this.Log(context, message, null, false);
        }

        /// <summary>
        /// Saves an audit trail message based on the current context and the current user,
        /// if an user is logged on with an active session 
        /// </summary>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="experiment">The experiment which is logged for audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        public void Log(AuditTrailContext context, RalsatraMessageBase message, Experiment experiment)
        {
            string userName = null;

            // Without an active session the user name stays null and the entry is saved with no
            // user. CurrentSession is only read when a session is active.
            if (this._sessionController.IsSessionActive == true)
            {
                userName = this._sessionController.CurrentSession.CurrentUser.UserName;
            }

            // Always passes false, so entries logged through this overload are never signature
            // related.
            this.Log(userName, context, message, experiment, false);
        }

        /// <summary>
        /// Saves an audit trail message based on the current context
        /// </summary>
        /// <param name="userId">The user performing the operation</param>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        public void Log(string userId, AuditTrailContext context, RalsatraMessageBase message)
        {
            // Resolves to the overload taking an Experiment and a flag, with no experiment and the
            // flag false.
            this.Log(userId, context, message, null, false);
        }

        /// <summary>
        /// Saves an audit trail message based on the current context
        /// </summary>
        /// <param name="userId">The user performing the operation</param>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="experiment">The experiment which is logged for audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        public void Log(string userId, AuditTrailContext context, RalsatraMessageBase message, Experiment experiment)
        {
            // The timestamp is taken in UTC, so stored times, and any date filter compared against
            // them, are in UTC.
            var auditTrailMessage = new AuditTrailMessage(DateTime.Now.ToUniversalTime(),
                                      this._applicationId,
                                      context,
                                      userId,
                                      message,
                                      experiment);

            // Looks up the persisted application row for this workstation and attaches it before
            // saving, so the entry refers to that row. When none is found, the message keeps
            // whatever its constructor assigned.
            var auditTrailApplicationId = Session.CreateCriteria<AuditTrailApplicationID>()
                .Add(Restrictions.Eq(Convert.ToString(Queries.QueryApplicationID), this._applicationId))
                .List<AuditTrailApplicationID>()
                .FirstOrDefault();

            if (auditTrailApplicationId != null)
            {
                auditTrailMessage.AuditTrailApplicationID = auditTrailApplicationId;
            }

            // The syslog copy is written only after the save returns, so a failed save leaves no
            // syslog line.
            this.SaveOrUpdate(auditTrailMessage);

            // A localized message is saved in the syslog for backward compatiblity with customer standard setting (syslog.ini file)
            this._logger.Log(RalsatraLogLevel.Info, RalsatraLogCategory.Ident, new FixedValueRalsatraMessage(auditTrailMessage.MessageInDefaultLanguage));
        }

        /// <summary>
        /// Saves an audit trail message based on the current context and the current user,
        /// if an user is logged on with an active session 
        /// </summary>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        /// <param name="experiment">The experiment which is logged for audit trail</param>
        /// <param name="signatureRelated">Flag indicates the entry is Signature related or not</param>
        public void Log(AuditTrailContext context, RalsatraMessageBase message, Experiment experiment, bool signatureRelated)
        {
            string userName = null;

            if (this._sessionController.IsSessionActive == true)
            {
                userName = this._sessionController.CurrentSession.CurrentUser.UserName;
            }

            this.Log(userName, context, message, experiment, signatureRelated);
        }

        /// <summary>
        /// Saves an audit trail message based on the current context and the current user,
        /// if an user is logged on with an active session 
        /// </summary>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        /// <param name="signatureRelated">Flag indicates the entry is Signature related or not</param>
        public void Log(AuditTrailContext context, RalsatraMessageBase message, bool signatureRelated)
        {
            string userName = null;

            if (this._sessionController.IsSessionActive == true)
            {
                userName = this._sessionController.CurrentSession.CurrentUser.UserName;
            }

            // Resolves to the overload taking a user name and a flag, so no experiment is
            // recorded.
            this.Log(userName, context, message, signatureRelated);
        }

        /// <summary>
        /// Saves an audit trail message based on the current context and the current user,
        /// if an user is logged on with an active session.
        /// Function overload with experimentId and experimentName.
        /// </summary>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        /// <param name="experimentId">The experiment identifier</param>
        /// <param name="experimentName">The experiment name</param>
        /// <param name="signatureRelated">Flag indicates the entry is Signature related or not</param>
        public void Log(AuditTrailContext context, RalsatraMessageBase message, int? experimentId, string experimentName, bool signatureRelated)
        {
            string userName = null;

            if (this._sessionController.IsSessionActive == true)
            {
                userName = this._sessionController.CurrentSession.CurrentUser.UserName;
            }

            // Same steps as the other overloads, but the experiment is given by id and name.
            // Either may be null, and no Experiment object is needed.
            var auditTrailMessage = new AuditTrailMessage(DateTime.Now.ToUniversalTime(),
                                      this._applicationId,
                                      context,
                                      userName,
                                      message,
                                      experimentId,
                                      experimentName,
                                      signatureRelated);

            var auditTrailApplicationId = Session.CreateCriteria<AuditTrailApplicationID>()
                .Add(Restrictions.Eq(Convert.ToString(Queries.QueryApplicationID), this._applicationId))
                .List<AuditTrailApplicationID>()
                .FirstOrDefault();

            if (auditTrailApplicationId != null)
            {
                auditTrailMessage.AuditTrailApplicationID = auditTrailApplicationId;
            }

            this.SaveOrUpdate(auditTrailMessage);

            // A localized message is saved in the syslog for backward compatiblity with customer standard setting (syslog.ini file)
            this._logger.Log(RalsatraLogLevel.Info, RalsatraLogCategory.Ident, new FixedValueRalsatraMessage(auditTrailMessage.MessageInDefaultLanguage));
        }

        /// <summary>
        /// Saves an audit trail message based on the current context and the current user,
        /// if an user is logged on with an active session 
        /// </summary>
        /// <param name="userId">The user performing the operation</param>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        /// <param name="experiment">The experiment which is logged for audit trail</param>
        /// <param name="signatureRelated">Flag indicates the entry is Signature related or not</param>
        public void Log(string userId, AuditTrailContext context, RalsatraMessageBase message, Experiment experiment, bool signatureRelated)
        {
            // A null experiment gives a null id and a null name, so the entry is saved without an
            // experiment.
            var auditTrailMessage = new AuditTrailMessage(DateTime.Now.ToUniversalTime(),
                                      this._applicationId,
                                      context,
                                      userId,
                                      message,
                                      experiment == null ? null : (int?)experiment.Id,
                                      experiment == null ? null : experiment.Name,
                                      signatureRelated);

            var auditTrailApplicationId = Session.CreateCriteria<AuditTrailApplicationID>()
                .Add(Restrictions.Eq(Convert.ToString(Queries.QueryApplicationID), this._applicationId))
                .List<AuditTrailApplicationID>()
                .FirstOrDefault();

            if (auditTrailApplicationId != null)
            {
                auditTrailMessage.AuditTrailApplicationID = auditTrailApplicationId;
            }

            this.SaveOrUpdate(auditTrailMessage);

            // A localized message is saved in the syslog for backward compatiblity with customer standard setting (syslog.ini file)
            this._logger.Log(RalsatraLogLevel.Info, RalsatraLogCategory.Ident, new FixedValueRalsatraMessage(auditTrailMessage.MessageInDefaultLanguage));
        }

        /// <summary>
        /// Saves an audit trail message based on the current context
        /// </summary>
        /// <param name="userId">The user performing the operation</param>
        /// <param name="context">The current context of the audit trail</param>
        /// <param name="message">The localizable message describing the operation</param>
        /// <param name="signatureRelated">Flag indicates the entry is Signature related or not</param>
        public void Log(string userId, AuditTrailContext context, RalsatraMessageBase message, bool signatureRelated)
        {
             var auditTrailMessage = new AuditTrailMessage(DateTime.Now.ToUniversalTime(),
                                      this._applicationId,
                                      context,
                                      userId,
                                      message,
                                      signatureRelated);

            var auditTrailApplicationId = Session.CreateCriteria<AuditTrailApplicationID>()
                .Add(Restrictions.Eq(Convert.ToString(Queries.QueryApplicationID), this._applicationId))
                .List<AuditTrailApplicationID>()
                .FirstOrDefault();

            if (auditTrailApplicationId != null)
            {
                auditTrailMessage.AuditTrailApplicationID = auditTrailApplicationId;
            }

            this.SaveOrUpdate(auditTrailMessage);

            // A localized message is saved in the syslog for backward compatiblity with customer standard setting (syslog.ini file)
            this._logger.Log(RalsatraLogLevel.Info, RalsatraLogCategory.Ident, new FixedValueRalsatraMessage(auditTrailMessage.MessageInDefaultLanguage));
        }

        /// <summary>
        /// Saves an audit trail message.
        /// </summary>
        /// <param name="auditTrailMessage">Auditrail message</param>
        public void Log(AuditTrailMessage auditTrailMessage)
        {
            // Matches on the application id already carried by the message, not this
            // workstation's. An entry built for another workstation therefore keeps its own
            // application row. The message's AuditTrailApplicationID must not be null, since its
            // ApplicationId is read here.
            var auditTrailApplicationId = Session.CreateCriteria<AuditTrailApplicationID>()
                .Add(Restrictions.Eq(Convert.ToString(Queries.QueryApplicationID), auditTrailMessage.AuditTrailApplicationID.ApplicationId))
                .List<AuditTrailApplicationID>()
                .FirstOrDefault();

            if (auditTrailApplicationId != null)
            {
                auditTrailMessage.AuditTrailApplicationID = auditTrailApplicationId;
            }

            this.SaveOrUpdate(auditTrailMessage);

            // A localized message is saved in the syslog for backward compatiblity with customer standard setting (syslog.ini file)
            _logger.Log(
                RalsatraLogLevel.Info,
                RalsatraLogCategory.Ident,
                new FixedValueRalsatraMessage(auditTrailMessage.MessageInDefaultLanguage));
        }

        /// <summary>
        /// This method returns all Audit Trail Messages By Experiment Id
        /// </summary>
        /// <param name="experimentId">The id of an experiment</param>
        /// <returns>Collection of AuditTrailMessage</returns>
        public IList<AuditTrailMessage> GetAllAuditTrailMessageByExperimentId(int experimentId)
        {
            StringBuilder queryStringBuilder = new StringBuilder();

            queryStringBuilder.Append(Convert.ToString(Queries.ReadAllAuditTrailsQuery));

            var parameterList = new Dictionary<string, object>();

            var whereClauseSet = false;

            // Nothing has been appended after the base query yet, so this call always adds the
            // WHERE clause.
            whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

            queryStringBuilder.Append(Convert.ToString(Queries.ExperimentIdFilterQuery));

            parameterList.Add(Convert.ToString(Queries.QueryExperimentId), experimentId);

            ISQLQuery auditTrailMessageQuery = Session.CreateSQLQuery(queryStringBuilder.ToString());

            foreach (var mappingSetting in parameterList)
            {
                auditTrailMessageQuery.SetParameter(mappingSetting.Key, mappingSetting.Value);
            }

            auditTrailMessageQuery.SetResultTransformer(Transformer.AuditTrailQueryTransformer.Transformer);

            // Returns at most AuditTrailByFilterMaxQuerySize + 1 rows, and the extra row is kept.
            // For example, a limit of 500 can give 501 entries.
            return auditTrailMessageQuery
                .SetFirstResult(0)
                .SetMaxResults(_systemConstantsService.AuditTrailByFilterMaxQuerySize + 1).List<AuditTrailMessage>();
        }

        /// <summary>
        /// This method returns all audit trails which are related with input experimentId
        /// </summary>
        /// <param name="experimentId">experiment id of experiment</param>
        /// <returns>list of audit trail which are attached with input experimentId</returns>
        public IList<AuditTrailMessage> GetAllAuditTrailMessageForExperimentId(int experimentId)
        {
            // Criteria query with no row limit, so every entry for the experiment is loaded.
            var criteria = Session.CreateCriteria<AuditTrailMessage>()
                .Add(Restrictions.Eq(Convert.ToString(Queries.QueryExperimentId), experimentId));

            return criteria.List<AuditTrailMessage>();
        }

        /// <summary>
        /// This method returns all audittraillist
        /// </summary>
        /// <returns>List of audit trail</returns>
        public IQueryable<AuditTrailMessage> GetAll()
        {
            StringBuilder queryStringBuilder = new StringBuilder();

            queryStringBuilder.Append(Convert.ToString(Queries.ReadAllAuditTrailsQuery));

            ISQLQuery auditTrailMessageQuery = Session.CreateSQLQuery(queryStringBuilder.ToString());

            auditTrailMessageQuery.SetResultTransformer(Transformer.AuditTrailQueryTransformer.Transformer);

            // The rows are loaded here and only wrapped as IQueryable. Later LINQ therefore runs
            // in memory over at most the limit + 1 rows, not against the database.
            return auditTrailMessageQuery
                .SetFirstResult(0)
                .SetMaxResults(_systemConstantsService.AuditTrailByFilterMaxQuerySize + 1).List<AuditTrailMessage>().AsQueryable();
        }

        /// <summary>
        /// This method returns the list of Non Experiment audit trails which fall in between specific start and end date
        /// </summary>
        /// <param name="startDate">start date</param>
        /// <param name="endDate">end date</param>
        /// <returns>list of audit trail</returns>
        public IEnumerable<AuditTrailMessage> GetNonExperimentAuditTrailsByDate(DateTime startDate, DateTime endDate)
        {
            StringBuilder queryStringBuilder = new StringBuilder();

            queryStringBuilder.Append(Convert.ToString(Queries.ReadAllAuditTrailsQuery));

            var parameterList = new Dictionary<string, object>();

            var whereClauseSet = false;

            // The first connector call appends the WHERE clause and the second appends the
            // separator, so the date and experiment conditions are joined correctly. The order of
            // connector, then fragment, must be kept.
            whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

            queryStringBuilder.Append(Convert.ToString(Queries.DateFilterQuery));

            parameterList.Add(Convert.ToString(Queries.DateFrom), startDate);

            parameterList.Add(Convert.ToString(Queries.DateTo), endDate);

            whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

            queryStringBuilder.Append(Queries.ExperimentIdNotFilterQuery);

            ISQLQuery auditTrailMessageQuery = Session.CreateSQLQuery(queryStringBuilder.ToString());

            foreach (var mappingSetting in parameterList)
            {
                auditTrailMessageQuery.SetParameter(mappingSetting.Key, mappingSetting.Value);
            }

            auditTrailMessageQuery.SetResultTransformer(Transformer.AuditTrailQueryTransformer.Transformer);

            return auditTrailMessageQuery
                .SetFirstResult(0)
                .SetMaxResults(_systemConstantsService.AuditTrailByFilterMaxQuerySize + 1).List<AuditTrailMessage>();
        }

        /// <summary>
        /// This method returns all audit trail which matches input filter parameter criteria
        /// </summary>
        /// <param name="filter">AuditTrailFilterTO which has filter condition</param>
        /// <param name="wasRestricted">Flag indicate record cnt exceed query limit</param>
        /// <returns>list of audit trail which matches filter condition</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "XY: Function is not too complex, and can't be refactored.")]
        public IEnumerable<AuditTrailMessage> GetAuditTrailsByFilter(AuditTrailFilterTO filter, out bool wasRestricted)
        {
            StringBuilder queryStringBuilder = new StringBuilder();

            queryStringBuilder.Append(Convert.ToString(Queries.ReadAllAuditTrailsQuery));

            var parameterList = new Dictionary<string, object>();

            var whereClauseSet = false;

            // The date range is only applied when all four parts are set. If any one is missing,
            // no date condition is added at all.
            if (filter.DateFrom.HasValue && filter.DateTo.HasValue && filter.TimeFrom.HasValue && filter.TimeTo.HasValue)
            {
                // Takes the day from the date value and the time of day from the time value,
                // dropping milliseconds. For example, day D with a time of 14:30:05.250 becomes D
                // 14:30:05.000.
                var dateTimeFrom = new DateTime(
                    filter.DateFrom.Value.Year, filter.DateFrom.Value.Month, filter.DateFrom.Value.Day,
                    filter.TimeFrom.Value.Hour, filter.TimeFrom.Value.Minute, filter.TimeFrom.Value.Second);

                var dateTimeTo = new DateTime(
                    filter.DateTo.Value.Year, filter.DateTo.Value.Month, filter.DateTo.Value.Day,
                    filter.TimeTo.Value.Hour, filter.TimeTo.Value.Minute, filter.TimeTo.Value.Second);

                whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

                queryStringBuilder.Append(Convert.ToString(Queries.DateFilterQuery));

                parameterList.Add(Convert.ToString(Queries.DateFrom), dateTimeFrom);

                parameterList.Add(Convert.ToString(Queries.DateTo), dateTimeTo);
            }

            // An empty or null name adds no condition, even when a single experiment is chosen.
            if (!filter.IsAllExperimentSelected && !string.IsNullOrEmpty(filter.ExperimentName))
            {
                whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

                queryStringBuilder.Append(Queries.ExperimentNameFilterQuery);

                parameterList.Add(Convert.ToString(Queries.QueryExperimentName), filter.ExperimentName);
            }

            if (!filter.IsAllMessageIdSelected)
            {
                // With no message id given, no message condition is added, so all messages are
                // returned.
                if (filter.MessageId.HasValue)
                {            
                    whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

                    queryStringBuilder.Append(Convert.ToString(Queries.MessageIdFilterQuery));

                    parameterList.Add(Convert.ToString(Queries.QueryMessageId), filter.MessageId);
                }
            }

            // If a specific user is chosen but the name is empty, this branch is skipped. The
            // entries are then only filtered by user when the current-user option is also set.
            // Both branches bind the same parameter name, so they must stay exclusive, or
            // Dictionary.Add would throw on the duplicate key.
            if (filter.IsSpecificUserSelected &&
                 !(String.IsNullOrEmpty(filter.UserName)))
            {
                whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

                queryStringBuilder.Append(Convert.ToString(Queries.UserNameFilterQuery));

                parameterList.Add(Convert.ToString(Queries.QueryUserName), filter.UserName);
            }
            else if (filter.IsThisUsersSelected)
            {
                whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

                queryStringBuilder.Append(Convert.ToString(Queries.UserNameFilterQuery));

                // Reads the current session without checking that one is active, so this option
                // needs a logged-on user.
                parameterList.Add(Convert.ToString(Queries.QueryUserName), this._sessionController.CurrentSession.CurrentUser.UserName);
            }

            if (filter.IsThisComputerSelected)
            {
                // Restricts to entries written with this instance's application id.
                whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

                queryStringBuilder.Append(Convert.ToString(Queries.ApplicationIdFilterQuery));

                parameterList.Add(Convert.ToString(Queries.QueryApplicationID), this._applicationId);
            }

            if (!filter.IsAllSignedActionsSelected)
            {
                whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

                queryStringBuilder.Append(Convert.ToString(Queries.SignatureFilterQuery));

                // Binds true, so when not all actions are selected, only signature-related entries
                // are returned.
                parameterList.Add(Convert.ToString(Queries.QuerySignatureRelated), true);
            }

            // Context value 0 is never used as a filter. If no other context is selected, no
            // context condition is added and all contexts are returned.
            int count = filter.ContextInformation.Where(item => item.IsContextSelected && (int)item.Context != 0).Count();

            if (count > 0)
            {
                var selectedContext = filter.ContextInformation
                .Where(item => item.IsContextSelected && (int)item.Context != 0)
                .Select(item => item.Context).ToList();

                whereClauseSet = SetQueryConnector(queryStringBuilder, whereClauseSet);

                queryStringBuilder.Append(Convert.ToString(Queries.ContextInformationFilterQuery));

                parameterList.Add(Convert.ToString(Queries.QueryContextInformation), selectedContext);
            }

            ISQLQuery auditTrailMessageQuery = Session.CreateSQLQuery(queryStringBuilder.ToString());

            foreach (var mappingSetting in parameterList)
            {
                // The context list is bound with SetParameterList, which expands the collection
                // into one value per context. SetParameter would treat the list as a single value.
                // The cast relies on the list built above being a List<AuditTrailContext>.
                if (mappingSetting.Key == Convert.ToString(Queries.QueryContextInformation))
                {
                    auditTrailMessageQuery.SetParameterList(mappingSetting.Key, (List<AuditTrailContext>)mappingSetting.Value);
                }
                else
                {
                    auditTrailMessageQuery.SetParameter(mappingSetting.Key, mappingSetting.Value);
                }
            }

            auditTrailMessageQuery.SetResultTransformer(Transformer.AuditTrailQueryTransformer.Transformer);

            // One row more than the limit is fetched only to tell whether the limit was reached.
            var auditTrailMessages = auditTrailMessageQuery
                .SetFirstResult(0)
                .SetMaxResults(_systemConstantsService.AuditTrailByFilterMaxQuerySize + 1).List<AuditTrailMessage>();

            // With a limit of 1000, a result of 1001 rows sets the flag, and the extra row at
            // index 1000 is removed, leaving exactly 1000. With 1000 or fewer rows, the flag stays
            // false and the list is untouched.
            wasRestricted = auditTrailMessages.Count > _systemConstantsService.AuditTrailByFilterMaxQuerySize;

            if (wasRestricted)
            {
                auditTrailMessages.RemoveAt(_systemConstantsService.AuditTrailByFilterMaxQuerySize);
            }

            return auditTrailMessages;
        }

        /// <summary>
        /// To append whereClause to normal query
        /// </summary>
        /// <param name="queryBuilder">query builder</param>
        /// <param name="whereClauseSet">Check Query is already appended</param>
        /// <returns>flag to indicate that where clause is appended</returns>
        private static bool SetQueryConnector(StringBuilder queryBuilder, bool whereClauseSet)
        {
            // Every call appends something and returns true: the WHERE keyword the first time, and
            // the filter separator after that. Callers must pass the returned flag back in, so
            // that only one WHERE is written.
            if (whereClauseSet == false)
            {
                queryBuilder.Append(Convert.ToString(Queries.WhereClause));
                return true;
            }
            else
            {
                queryBuilder.Append(Convert.ToString(Queries.QueryFilterSeparator));
                return true;
            }
        }
    }
}
