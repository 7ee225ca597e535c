/*
 * Defines the stored audit-trail entry and the SQL pieces for reading entries back. An entry
 * records time, context, user, message key and invariant-culture text, an optional experiment id
 * and name, and a signature flag. It also references a separate AuditTrailApplicationID row. Its
 * constructors either derive these values from a message object and an experiment or take the
 * stored values directly. Queries gives a base select joining the two tables, filter fragments
 * with named placeholders, and the parameter names to bind.
 */
using System;
using System.Globalization;
using Ident.ObjectModel.Experiments;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ident.ObjectModel.AuditTrail
{
	public enum AuditTrailContext
	{
		/// <summary>
		/// The numeric values are explicit, so reordering the members does not change them.
		/// </summary>
		None = 0,
		RUNUserAdministration = 1,
		SessionManagement = 2
	}

	public class AuditTrailApplicationID
	{
		/// <summary>
		/// Messages refer to this row through their AuditTrailApplicationID column, joined as a.Id
		/// = m.AuditTrailApplicationID.
		/// </summary>
		public virtual short Id { get; set; }

		public virtual Guid ApplicationId { get; set; }
	}

	public class AuditTrailMessage
	{
		/// <summary>
		/// The protected parameterless constructor lets NHibernate create instances when it loads
		/// rows; other code must use one of the public constructors.
		/// </summary>
		protected AuditTrailMessage()
		{
		}

		/// <summary>
		/// A null experiment gives a null id and a null name. This overload always passes false for
		/// signatureRelated.
		/// </summary>
		public AuditTrailMessage(DateTime timeStamp, Guid applicationId, AuditTrailContext context, string userName, RalsatraMessageBase message, Experiment experiment)
			: this(timeStamp, applicationId, context, userName, message, experiment == null ? null : (int?)experiment.Id, experiment == null ? null : experiment.Name, false)
		{
		}

		public AuditTrailMessage(DateTime timeStamp, Guid applicationId, AuditTrailContext context, string userName, RalsatraMessageBase message, bool signatureRelated)
			: this(timeStamp, applicationId, context, userName, message, null, null, signatureRelated)
		{
		}

		public AuditTrailMessage(DateTime timeStamp, Guid applicationId, AuditTrailContext context, string userName, RalsatraMessageBase message, int? experimentId, string experimentName, bool signatureRelated)
		{
			TimeStamp = timeStamp;
			// Each message gets a new AuditTrailApplicationID with only the Guid set; its Id stays
			// 0 here.
			AuditTrailApplicationID = new AuditTrailApplicationID { ApplicationId = applicationId };
			Context = context;
			UserName = userName;
			// Only a RalsatraMessage has a key; any other RalsatraMessageBase leaves MessageKey
			// null. This constructor never sets MessageId, so it stays 0.
			MessageKey = message is RalsatraMessage ? ((RalsatraMessage)message).Key : null;
			// The text is rendered with the invariant culture, so what is stored does not depend
			// on the current language.
			MessageInDefaultLanguage = message.GetText(CultureInfo.InvariantCulture);
			ExperimentId = experimentId;
			ExperimentName = experimentName;
			SignatureRelated = signatureRelated;
		}

		/// <summary>
		/// Takes every stored value directly, MessageId included, matching the columns that
		/// ReadAllAuditTrailsQuery selects.
		/// </summary>
		public AuditTrailMessage(DateTime timeStamp, Guid applicationId, AuditTrailContext context, string userName, int messageId, string messageKey, string messageInDefaultLanguage, int? experimentId, string experimentName, bool signatureRelated)
		{
			TimeStamp = timeStamp;
			AuditTrailApplicationID = new AuditTrailApplicationID { ApplicationId = applicationId };
			Context = context;
			UserName = userName;
			MessageId = messageId;
			MessageKey = messageKey;
			MessageInDefaultLanguage = messageInDefaultLanguage;
			ExperimentId = experimentId;
			ExperimentName = experimentName;
			SignatureRelated = signatureRelated;
		}

		public virtual int Id { get; set; }

		public virtual DateTime TimeStamp { get; set; }

		public virtual AuditTrailApplicationID AuditTrailApplicationID { get; set; }

		public virtual AuditTrailContext Context { get; set; }

		public virtual string UserName { get; set; }

		public virtual int MessageId { get; set; }

		public virtual string MessageKey { get; set; }

		public virtual string MessageInDefaultLanguage { get; set; }

		public virtual int? ExperimentId { get; set; }

		public virtual string ExperimentName { get; set; }

		public virtual bool SignatureRelated { get; set; }
	}
}

namespace Ident.ObjectModel.Definitions
{
	/// <summary>
	/// SQL fragments and parameter names of the audit-trail queries.
	/// </summary>
	public static class Queries
	{
		/// <summary>
		/// Both tables have an Id column, so the application row's id is aliased ApplicationRowId
		/// to keep it apart from the message's Id.
		/// </summary>
		public const string ReadAllAuditTrailsQuery =
			"SELECT m.Id AS Id, m.TimeStamp AS TimeStamp, m.Context AS Context, m.UserName AS UserName, m.ExperimentId AS ExperimentId, " +
			"a.Id AS ApplicationRowId, a.ApplicationId AS ApplicationId, m.ExperimentName AS ExperimentName, m.MessageId AS MessageId, " +
			"m.MessageKey AS MessageKey, m.MessageInDefaultLanguage AS MessageInDefaultLanguage, m.SignatureRelated AS SignatureRelated " +
			"FROM AuditTrailMessage m INNER JOIN AuditTrailApplicationID a ON a.Id = m.AuditTrailApplicationID";
		/// <summary>
		/// A filtered query is the base query, then WhereClause, then fragments joined by
		/// QueryFilterSeparator. For example, ReadAllAuditTrailsQuery + " WHERE " +
		/// ApplicationIdFilterQuery + " AND " + DateFilterQuery needs ApplicationId, DateFrom and
		/// DateTo bound.
		/// </summary>
		public const string WhereClause = " WHERE ";
		public const string QueryFilterSeparator = " AND ";
		public const string ApplicationIdFilterQuery = "a.ApplicationId = :ApplicationId";
		/// <summary>
		/// IN (:Context) takes a list parameter, so several contexts can be bound to this one
		/// placeholder.
		/// </summary>
		public const string ContextInformationFilterQuery = "m.Context IN (:Context)";
		public const string DateFilterQuery = "m.TimeStamp >= :DateFrom AND m.TimeStamp <= :DateTo";
		public const string ExperimentIdFilterQuery = "m.ExperimentId = :ExperimentId";
		/// <summary>
		/// Has no placeholder; it selects messages that have no experiment id.
		/// </summary>
		public const string ExperimentIdNotFilterQuery = "m.ExperimentId IS NULL";
		public const string ExperimentNameFilterQuery = "m.ExperimentName = :ExperimentName";
		public const string MessageIdFilterQuery = "m.MessageId = :MessageId";
		public const string SignatureFilterQuery = "m.SignatureRelated = :SignatureRelated";
		public const string UserNameFilterQuery = "m.UserName = :UserName";
		/// <summary>
		/// Each parameter name is its placeholder without the leading colon; for example, DateFrom
		/// binds :DateFrom.
		/// </summary>
		public const string DateFrom = "DateFrom";
		public const string DateTo = "DateTo";
		public const string QueryApplicationID = "ApplicationId";
		public const string QueryContextInformation = "Context";
		public const string QueryExperimentId = "ExperimentId";
		public const string QueryExperimentName = "ExperimentName";
		public const string QueryMessageId = "MessageId";
		public const string QuerySignatureRelated = "SignatureRelated";
		public const string QueryUserName = "UserName";
	}
}
