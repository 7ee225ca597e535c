/*
 * Status and type enumerations used by the object model's entities, and ApplicationMode, a
 * persisted entity with an Id and a Name. Entities keep their values in virtual properties, which
 * lets NHibernate (used by the repositories) substitute lazy-loading proxies.
 */
namespace Ident.ObjectModel.DataTypes
{
	public enum ASACheckStatus { }

	public enum ActivationState
	{
		Inactive,
		Active
	}

	public enum ApprovalStatus { }

	public enum ArchivalStatus
	{
		NotArchived,
		/// <summary>
		/// ExperimentRepository lists experiments whose status is not Archived, and CanBeArchived
		/// counts no match for an experiment already in this state.
		/// </summary>
		Archived
	}

	public enum AssayCompatibilityType { }

	public enum AssayFailedFlags { }

	public enum AssayReleaseStatus
	{
		Unreleased,
		/// <summary>
		/// Queries for unreleased assays test "not Released", so any status other than Released
		/// counts as unreleased.
		/// </summary>
		Released
	}

	public enum AssayStatus
	{
		Running,
		Finished,
		/// <summary>
		/// An assay in this state stops its experiment from being archived or exported.
		/// </summary>
		ProtocolEditCycle
	}

	public enum CoefficientType { }

	public enum ControlType { }

	public enum CurveCheckStatus { }

	public enum CurveStatus { }

	public enum CurveStyle { }

	public enum CyclerType { }

	public enum ExperimentStatus { }

	public enum ExternalControlsResultMode { }

	public enum QIAsymphonyRunMode { }

	public enum QuantificationType { }

	public enum RunProfileEntryType { }

	public enum RunReleaseStatus { }

	public enum SampleReleaseStatus { }

	public enum SampleResultStatus { }

	public enum SampleType { }

	/// <summary>
	/// The application mode that profiles and worklists belong to, known by its name.
	/// </summary>
	public class ApplicationMode
	{
		public virtual int Id { get; set; }

		/// <summary>
		/// Repository queries match the application mode by this Name, not by Id.
		/// </summary>
		public virtual string Name { get; set; }
	}
}
