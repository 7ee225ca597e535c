using System;
using System.Collections.Generic;
using Ident.ObjectModel.DataTypes;
using Ralsatra.ApplicationFramework.Foundation.Data;

namespace Ident.ObjectModel.ApplicationSettings
{
	public class SystemSettings
	{
		public virtual int Id { get; set; }

		public virtual object AnalysisSystemSettings { get; set; }

		public virtual object CalibrationSystemSettings { get; set; }

		public virtual object WorklistSystemSettings { get; set; }

		public virtual object UserManagementSystemSettings { get; set; }

		public virtual object ReportSystemSettings { get; set; }

		public virtual object ExperimentSystemSettings { get; set; }

		public virtual object FinishRunSystemSettings { get; set; }
	}

	public class LocalSettings
	{
		public virtual int Id { get; set; }
	}
}

namespace Ident.ObjectModel.ApplicationErrorMessages
{
	public class QIAsymphonyAutoImportError
	{
		public virtual int Id { get; set; }
	}
}
