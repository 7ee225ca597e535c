/*
 * Holds the stored settings types: one SystemSettings object referencing seven section objects,
 * LocalSettings carrying an application Guid, and an import-error record that carries one as well.
 * Each type is an Id plus virtual properties, with no behavior.
 */
using System;

namespace Ident.ObjectModel.ApplicationSettings
{
	/// <summary>
	/// ISystemSettingsRepository has a prefetching getter for each section property here, plus one
	/// without a section in its name.
	/// </summary>
	public class SystemSettings
	{
		public virtual int Id { get; set; }

		public virtual AnalysisSystemSettings AnalysisSystemSettings { get; set; }

		public virtual CalibrationSystemSettings CalibrationSystemSettings { get; set; }

		public virtual WorklistSystemSettings WorklistSystemSettings { get; set; }

		public virtual UserManagementSystemSettings UserManagementSystemSettings { get; set; }

		public virtual ReportSystemSettings ReportSystemSettings { get; set; }

		public virtual ExperimentSystemSettings ExperimentSystemSettings { get; set; }

		public virtual FinishRunSystemSettings FinishRunSystemSettings { get; set; }
	}

	public class AnalysisSystemSettings
	{
		public virtual int Id { get; set; }
	}

	public class CalibrationSystemSettings
	{
		public virtual int Id { get; set; }
	}

	public class WorklistSystemSettings
	{
		public virtual int Id { get; set; }
	}

	public class UserManagementSystemSettings
	{
		public virtual int Id { get; set; }
	}

	public class ReportSystemSettings
	{
		public virtual int Id { get; set; }
	}

	public class ExperimentSystemSettings
	{
		public virtual int Id { get; set; }
	}

	public class FinishRunSystemSettings
	{
		public virtual int Id { get; set; }
	}

	public class LocalSettings
	{
		public virtual int Id { get; set; }

		/// <summary>
		/// A Guid of the kind IApplicationIdService.GetApplicationId returns.
		/// </summary>
		public virtual Guid ApplicationId { get; set; }
	}
}

namespace Ident.ObjectModel.ApplicationErrorMessages
{
	public class QIAsymphonyAutoImportError
	{
		public virtual int Id { get; set; }

		/// <summary>
		/// Carries an application Guid, like LocalSettings.
		/// </summary>
		public virtual Guid ApplicationId { get; set; }
	}
}
