using System;
using Ident.ObjectModel.Experiments;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ident.ObjectModel.AuditTrail
{
	public enum AuditTrailContext
	{
		None = 0,
		RUNUserAdministration = 1,
		SessionManagement = 2
	}

	public class AuditTrailApplicationID
	{
		public virtual short Id { get; set; }

		public virtual Guid ApplicationId { get; set; }
	}

	public class AuditTrailMessage
	{
		protected AuditTrailMessage()
		{
		}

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
			AuditTrailApplicationID = new AuditTrailApplicationID { ApplicationId = applicationId };
			Context = context;
			UserName = userName;
			MessageInDefaultLanguage = message.Text;
			ExperimentId = experimentId;
			ExperimentName = experimentName;
			SignatureRelated = signatureRelated;
		}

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
		public const string ReadAllAuditTrailsQuery = "";
		public const string WhereClause = " WHERE ";
		public const string QueryFilterSeparator = " AND ";
		public const string ApplicationIdFilterQuery = "";
		public const string ContextInformationFilterQuery = "";
		public const string DateFilterQuery = "";
		public const string ExperimentIdFilterQuery = "";
		public const string ExperimentIdNotFilterQuery = "";
		public const string ExperimentNameFilterQuery = "";
		public const string MessageIdFilterQuery = "";
		public const string SignatureFilterQuery = "";
		public const string UserNameFilterQuery = "";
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
