using System;
using System.Collections.Generic;
using Ident.ObjectModel.DataTypes;
using Ralsatra.ApplicationFramework.Foundation.Data;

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
