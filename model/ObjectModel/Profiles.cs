using System;
using System.Collections.Generic;
using Ident.ObjectModel.DataTypes;
using Ralsatra.ApplicationFramework.Foundation.Data;

namespace Ident.ObjectModel.Profiles.Report
{
	public class ReportProfile
	{
		public virtual int Id { get; set; }
	}
}

namespace Ident.ObjectModel.Profiles.Test
{
	public class TestProfile
	{
		public virtual int Id { get; set; }

		public virtual GeneticTest GeneticTest { get; set; }
	}

	public class GeneticTest
	{
		public virtual string Name { get; set; }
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
