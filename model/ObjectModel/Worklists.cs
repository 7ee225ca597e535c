using System;
using System.Collections.Generic;
using Ident.ObjectModel.DataTypes;
using Ralsatra.ApplicationFramework.Foundation.Data;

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
