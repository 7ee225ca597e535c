/*
 * Plain data holders passed between repositories and their callers. They cover assay rows returned
 * by experiment queries, filters for assay and audit-trail searches, and per-worklist counts. All
 * members are virtual auto-properties, and the only logic is in the constructors.
 */
using System;
using System.Collections.Generic;
using Ident.ObjectModel.AuditTrail;

namespace Ident.Infrastructure.TransferObjects
{
	public class AssayTO
	{
		public virtual int AssayId { get; set; }

		public virtual string ExperimentName { get; set; }

		public virtual DateTime RunDate { get; set; }
	}

	public class AssayAdvancedFilterTO
	{
		public virtual DateTime StartDate { get; set; }

		public virtual DateTime EndDate { get; set; }
	}

	public class AuditTrailContextItem
	{
		public virtual AuditTrailContext Context { get; set; }

		public virtual bool IsContextSelected { get; set; }
	}

	public class AuditTrailFilterTO
	{
		/// <summary>
		/// A new filter starts with every experiment, every message id and every signed action
		/// selected, and with an empty, non-null context list. The other flags start false and the
		/// nullable fields start null.
		/// </summary>
		public AuditTrailFilterTO()
		{
			ContextInformation = new List<AuditTrailContextItem>();
			IsAllExperimentSelected = true;
			IsAllMessageIdSelected = true;
			IsAllSignedActionsSelected = true;
		}

		/// <summary>
		/// Dates and times are separate nullable pairs; Queries.DateFilterQuery takes parameters
		/// named DateFrom and DateTo.
		/// </summary>
		public virtual DateTime? DateFrom { get; set; }

		public virtual DateTime? DateTo { get; set; }

		public virtual DateTime? TimeFrom { get; set; }

		public virtual DateTime? TimeTo { get; set; }

		public virtual bool IsAllExperimentSelected { get; set; }

		public virtual string ExperimentName { get; set; }

		public virtual bool IsAllMessageIdSelected { get; set; }

		public virtual int? MessageId { get; set; }

		public virtual bool IsSpecificUserSelected { get; set; }

		public virtual string UserName { get; set; }

		public virtual bool IsThisUsersSelected { get; set; }

		public virtual bool IsThisComputerSelected { get; set; }

		public virtual bool IsAllSignedActionsSelected { get; set; }

		/// <summary>
		/// Each item pairs an AuditTrailContext with whether it is selected;
		/// Queries.ContextInformationFilterQuery matches a list of contexts through IN.
		/// </summary>
		public virtual IList<AuditTrailContextItem> ContextInformation { get; set; }
	}

	public class WorklistAssaySummaryTO
	{
		/// <summary>
		/// Sets all four values in the order id, worklist name, assay name, count; Count is a long.
		/// </summary>
		public WorklistAssaySummaryTO(int worklistId, string worklistName, string assayName, long count)
		{
			WorklistId = worklistId;
			WorklistName = worklistName;
			AssayName = assayName;
			Count = count;
		}

		public virtual int WorklistId { get; set; }

		public virtual string WorklistName { get; set; }

		public virtual string AssayName { get; set; }

		public virtual long Count { get; set; }
	}

	public class WorklistSampleAndTubeSummaryTO
	{
		public virtual int WorklistId { get; set; }

		public virtual long SampleCount { get; set; }

		public virtual long InvalidSampleCount { get; set; }

		public virtual long UnclearSampleCount { get; set; }
	}
}
