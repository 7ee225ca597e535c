using System;
using System.Collections.Generic;
using Ident.ObjectModel.DataTypes;

namespace Ident.ObjectModel.Experiments
{
	public class Experiment
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }

		public virtual DateTime RunDate { get; set; }

		public virtual ApplicationMode ApplicationMode { get; set; }

		public virtual ArchivalStatus ArchivalStatus { get; set; }

		public virtual ISet<Assay> Assays { get; set; } = new HashSet<Assay>();
	}

	/// <summary>
	/// The head of an experiment's row without its assays: its name and the database (path) that holds the
	/// experiment, null while production holds it.
	/// </summary>
	public class ExperimentHeader
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }

		public virtual string DatabasePath { get; set; }
	}

	public class Assay
	{
		public virtual int Id { get; set; }

		public virtual Experiment Experiment { get; set; }

		public virtual AssayStatus Status { get; set; }

		public virtual AssayReleaseStatus ReleaseStatus { get; set; }

		public virtual ISet<Sample> Samples { get; set; } = new HashSet<Sample>();
	}

	public class Sample
	{
		public virtual int Id { get; set; }

		public virtual Assay Assay { get; set; }

		public virtual string Name { get; set; }
	}
}
