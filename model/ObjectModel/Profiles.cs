/*
 * Profile entities: report and test profiles, and the assay profile. An assay profile ties a name
 * and version within an application mode to its kit, control type, sample placeholders, parameter
 * set, run profile and required plugin. AssayProfileKey holds the same three values as an assay
 * profile's Name, Version and ApplicationMode, but has no Id of its own.
 */
using System;
using System.Collections.Generic;
using Ident.ObjectModel.DataTypes;
using Ralsatra.ApplicationFramework.Foundation.Data;

namespace Ident.ObjectModel.Profiles.Report
{
	public class ReportProfile
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }
	}
}

namespace Ident.ObjectModel.Profiles.Test
{
	public class TestProfile
	{
		public virtual int Id { get; set; }

		/// <summary>
		/// A test profile reaches its genetic test, which here holds only a name.
		/// </summary>
		public virtual GeneticTest GeneticTest { get; set; }
	}

	public class GeneticTest
	{
		public virtual string Name { get; set; }
	}
}

namespace Ident.ObjectModel.Profiles.Assay
{
	using Ident.ObjectModel.Enumerations;
	using Ident.ObjectModel.Instrument;
	using Ident.ObjectModel.Plugin;

	public class AssayProfile
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }

		public virtual RalsatraVersion Version { get; set; }

		public virtual ApplicationMode ApplicationMode { get; set; }

		public virtual ActivationState ActivationState { get; set; }

		public virtual WorkflowType WorkflowType { get; set; }

		/// <summary>
		/// Nullable; null means the profile carries no expiration date.
		/// </summary>
		public virtual DateTime? ExpirationDate { get; set; }

		/// <summary>
		/// The kit leads on to the rotor type and, through it, to that rotor's reaction volumes.
		/// </summary>
		public virtual Kit Kit { get; set; }

		/// <summary>
		/// The control type entity; named apart from the enum <see cref="Ident.ObjectModel.DataTypes.ControlType"/>.
		/// </summary>
		public virtual AssayControlType ControlType { get; set; }

		/// <summary>
		/// The sample placeholders (the profile's sample profiles).
		/// </summary>
		public virtual ISet<Placeholder> Placeholders { get; set; } = new HashSet<Placeholder>();

		/// <summary>
		/// The parameter set; its name is the assay parameter-set name.
		/// </summary>
		public virtual RunEvaluationProtocol RunEvaluationProtocol { get; set; }

		public virtual RunProfile RunProfile { get; set; }

		/// <summary>
		/// The required plugin is named by a PluginKey, whose equality compares only the plugin
		/// name, not the public token.
		/// </summary>
		public virtual AssayPluginDatabase AssayPluginData { get; set; }
	}

	public class Kit
	{
		public virtual int Id { get; set; }

		public virtual string MaterialNumber { get; set; }

		public virtual RotorType RotorType { get; set; }
	}

	public class AssayControlType
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }
	}

	public class Placeholder
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }
	}

	public class RunEvaluationProtocol
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }
	}

	public class RunProfile
	{
		public virtual int Id { get; set; }

		public virtual ISet<RunStep> RunSteps { get; set; } = new HashSet<RunStep>();
	}

	public class RunStep
	{
		public virtual int Id { get; set; }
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
