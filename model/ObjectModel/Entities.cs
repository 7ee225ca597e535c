using System;
using System.Collections.Generic;
using Ident.ObjectModel.DataTypes;
using Ralsatra.ApplicationFramework.Foundation.Data;

namespace Ident.ObjectModel.Versioning
{
	public class ApplicationVersion
	{
		public virtual int Id { get; set; }

		public virtual RalsatraVersion ApplicationNewVersion { get; set; }
	}
}

namespace Ident.ObjectModel.Plugin
{
	/// <summary>
	/// A plugin's identity (its name) and the public token of its assembly; two keys are equal when they
	/// name the same plugin, whatever their tokens.
	/// </summary>
	public class PluginKey
	{
		public virtual int Id { get; set; }

		public virtual string PluginName { get; set; }

		public virtual string PublicToken { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as PluginKey;
			return other != null && string.Equals(PluginName, other.PluginName, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return PluginName == null ? 0 : PluginName.GetHashCode();
		}

		public static bool operator ==(PluginKey left, PluginKey right)
		{
			return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
		}

		public static bool operator !=(PluginKey left, PluginKey right)
		{
			return !(left == right);
		}

		public override string ToString()
		{
			return PluginName;
		}
	}

	public class AssayPluginDatabase
	{
		public virtual int Id { get; set; }
	}
}

namespace Ident.ObjectModel.Experiments
{
	public class Experiment
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }
	}

	public class ExperimentHeader
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }
	}

	public class Assay
	{
		public virtual int Id { get; set; }
	}

	public class Sample
	{
		public virtual int Id { get; set; }
	}
}

namespace Ident.ObjectModel.Instrument
{
	public class InstrumentBase
	{
		public virtual int Id { get; set; }
	}

	public class Cycler : InstrumentBase
	{
	}

	public class LegacyMDxCycler
	{
		public virtual int Id { get; set; }
	}

	public class OpticalConfiguration
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }
	}

	public class RotorType
	{
		public virtual int Id { get; set; }
	}

	public class FirmwareVersion
	{
		public virtual int Id { get; set; }
	}
}

namespace Ident.ObjectModel.Instrument.Rotor
{
	public class ShootLocation
	{
		public virtual int Id { get; set; }
	}
}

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

namespace Ident.ObjectModel.Profiles.Report
{
	public class ReportProfile
	{
		public virtual int Id { get; set; }
	}
}

namespace Ident.ObjectModel.Profiles.Assay
{
	using Ident.ObjectModel.Plugin;

	public class AssayProfile
	{
		public virtual int Id { get; set; }

		public virtual RalsatraVersion Version { get; set; }

		public virtual AssayPluginDatabase AssayPluginData { get; set; }
	}
}

namespace Ident.ObjectModel.Profiles
{
	public class AssayProfileKey
	{
		public virtual string AssayProfileName { get; set; }

		public virtual RalsatraVersion AssayProfileVersion { get; set; }

		public virtual ApplicationMode ApplicationMode { get; set; }
	}
}

namespace Ident.ObjectModel.Worklists
{
	public class Worklist
	{
		public const string NamePropertyHierarchicalName = "Name";
		public const string ApplicationModeNamePropertyHierarchicalName = "ApplicationModeName";
		public const string RunStatusPropertyHierarchicalName = "RunStatus";
		public const string TestAssignmentsPropertyHierarchicalName = "TestAssignments";
		public const string WorklistSourcePropertyHierarchicalName = "WorklistSource";
		public const string WorklistTestProfilesPropertyHierarchicalName = "WorklistTestProfiles";

		public virtual int ID { get; set; }
	}

	public class ObjectLock
	{
		public virtual int Id { get; set; }
	}
}
