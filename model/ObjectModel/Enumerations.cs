/*
 * Enumerations for targets, results, workflows and worklists. Worklist stores its RunStatus as
 * WorklistRunStatus and its source as WorklistSource.
 */
namespace Ident.ObjectModel.Enumerations
{
	public enum TargetDetectionStatus { }

	public enum TargetType { }

	public enum TargetUnit { }

	public enum TestResultsMode { }

	public enum ThermalType { }

	public enum UpstreamStatus { }

	public enum WorkflowType
	{
		Manual,
		Algorithm
	}

	public enum WorklistRunStatus
	{
		Open,
		Finished
	}

	public enum WorklistSource
	{
		Manual,
		ProcessControl,
		Automatic
	}
}
