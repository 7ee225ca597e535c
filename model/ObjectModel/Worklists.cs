/*
 * Worklist entities: a worklist with its name, mode name, run status and source, its test
 * assignments by sample name, and its test profiles. ObjectLock is a lock on an object, identified
 * by id and type, held by a computer and user until an expiration time. The string constants equal
 * the property names they stand for, so renaming a property means updating its constant too.
 */
using System;
using System.Collections.Generic;
using Ident.ObjectModel.Enumerations;
using Ident.ObjectModel.Profiles.Test;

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

		/// <summary>
		/// The identifier's column read once more under the name that the lock query compares.
		/// </summary>
		public virtual int WorklistId { get; set; }

		public virtual string Name { get; set; }

		/// <summary>
		/// The mode is held here as a plain name, not as the ApplicationMode entity that profiles
		/// and experiments reference.
		/// </summary>
		public virtual string ApplicationModeName { get; set; }

		public virtual WorklistRunStatus RunStatus { get; set; }

		public virtual WorklistSource WorklistSource { get; set; }

		public virtual ISet<WorklistTestAssignment> TestAssignments { get; set; } = new HashSet<WorklistTestAssignment>();

		public virtual ISet<WorklistTestProfile> WorklistTestProfiles { get; set; } = new HashSet<WorklistTestProfile>();
	}

	public class WorklistTestAssignment
	{
		public virtual int Id { get; set; }

		public virtual string SampleName { get; set; }
	}

	/// <summary>
	/// A test profile on a worklist; a negative optical configuration means no optical restriction.
	/// </summary>
	public class WorklistTestProfile
	{
		public virtual int Id { get; set; }

		/// <summary>
		/// An int, not a reference to the OpticalConfiguration entity.
		/// </summary>
		public virtual int OpticalConfiguration { get; set; }

		public virtual TestProfile TestProfile { get; set; }
	}

	public class ObjectLock
	{
		public virtual int Id { get; set; }

		/// <summary>
		/// ObjectLockTransformer fills ObjectId, ComputerName, ExpirationTime and Username from a
		/// row, leaving Id and LockType at their defaults.
		/// </summary>
		public virtual int ObjectId { get; set; }

		public virtual string LockType { get; set; }

		public virtual string ComputerName { get; set; }

		/// <summary>
		/// The transformer parses this from text in the "yyyy-MM-dd HH:mm:ss" form with the
		/// invariant culture, so it has unspecified kind and no fractions of a second.
		/// </summary>
		public virtual DateTime ExpirationTime { get; set; }

		public virtual string Username { get; set; }
	}
}
