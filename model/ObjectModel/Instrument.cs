/*
 * Persisted instrument entities: cyclers with a serial number, owning application and enabled
 * flag; optical configurations; physical actuators with the optical channels they support; and
 * rotor types with their reaction volumes. Each has an integer Id. The sets start empty rather
 * than null, so code can add to them on a newly created object.
 */
using System;
using System.Collections.Generic;

namespace Ident.ObjectModel.Instrument
{
	public class InstrumentBase
	{
		public virtual int Id { get; set; }

		public virtual string SerialNumber { get; set; }

		public virtual Guid OwningApplication { get; set; }

		public virtual bool Enabled { get; set; }
	}

	/// <summary>
	/// Cycler adds nothing to InstrumentBase and carries the same serial number, owner and enabled
	/// flag.
	/// </summary>
	public class Cycler : InstrumentBase
	{
	}

	/// <summary>
	/// LegacyMDxCycler does not derive from InstrumentBase and holds only an Id and a serial
	/// number.
	/// </summary>
	public class LegacyMDxCycler
	{
		public virtual int Id { get; set; }

		public virtual string SerialNumber { get; set; }
	}

	public class OpticalConfiguration
	{
		public virtual int Id { get; set; }

		/// <summary>
		/// OpticalId is a value of its own, separate from the row's Id.
		/// </summary>
		public virtual int OpticalId { get; set; }

		public virtual string Name { get; set; }
	}

	/// <summary>
	/// An actuator at a physical location with the optical channels it supports.
	/// </summary>
	public class PhysicalActuator
	{
		public virtual int Id { get; set; }

		public virtual int PhysicalLocationIdentifier { get; set; }

		public virtual ISet<PhysicalOpticalConfiguration> PhysicalOpticalConfiguration { get; set; } = new HashSet<PhysicalOpticalConfiguration>();
	}

	public class PhysicalOpticalConfiguration
	{
		public virtual int Id { get; set; }

		public virtual int Channel { get; set; }
	}

	public class RotorType
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }

		public virtual int RotorGeneId { get; set; }

		public virtual ISet<ReactionVolume> ReactionVolumes { get; set; } = new HashSet<ReactionVolume>();
	}

	public class ReactionVolume
	{
		public virtual int Id { get; set; }

		public virtual double Volume { get; set; }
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
