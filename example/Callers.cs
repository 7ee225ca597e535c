/*
 * Supplies the services that the library takes from its host, kept in memory.
 * ProgramContainer.Create registers each one in the Unity container as a single ready-made
 * instance. Most of them keep their state in public settable properties or lists. A caller can
 * therefore preset answers, such as the dialog result, the archive mapping or the plugin list, and
 * afterwards read back what was logged or shown. The session classes connect through
 * SessionController.User: setting it both activates the session and makes that User the current
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.ObjectModel.Experiments;
using Microsoft.Practices.Composite.Events;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Security;
using Ralsatra.ApplicationFramework.Internationalization;
using Ralsatra.ApplicationFramework.Presentation.Dialogs;

namespace Ident.PersistenceAccess.Example
{
	// Small implementations of the services that the program hands in to the library.

	public class ConsoleLogger : IRalsatraLoggerFacade
	{
		/// <summary>
		/// Every log line in the order it was added. Write adds to this list under a lock on the
		/// list itself, so read it under the same lock while logging may still be running.
		/// </summary>
		public List<string> Lines { get; } = new List<string>();

		public void Log(RalsatraLogLevel level, RalsatraLogCategory category, RalsatraMessageBase message)
		{
			// The level, the category and the message text form one line, with level and category
			// converted by their ToString.
			Write(level + " " + category + ": " + message.Text);
		}

		public void Log(RalsatraLogCategory category, Exception exception)
		{
			Write("Error " + category + ": " + exception.Message);
		}

		/// <summary>
		/// The lock covers only the list add; the console write happens outside it. Two concurrent
		/// lines can therefore reach the console in a different order than they have in Lines.
		/// </summary>
		private void Write(string line)
		{
			lock (Lines)
			{
				Lines.Add(line);
			}

			Console.WriteLine(line);
		}
	}

	public class SystemConstants : ISystemConstantsService
	{
		/// <summary>
		/// Settable defaults. The container holds this one instance, so a value set on it is what
		/// every consumer resolved from that container reads.
		/// </summary>
		public int MaximumProductionDatabaseSizeInPercent { get; set; } = 80;

		public int GetAssaysForApprovalAndArchiveMaxQuerySize { get; set; } = 500;

		public int AuditTrailByFilterMaxQuerySize { get; set; } = 1000;
	}

	public class ApplicationIdService : IApplicationIdService
	{
		/// <summary>
		/// A fresh Guid per instance, so each run of the program presents a new application id
		/// unless one is assigned.
		/// </summary>
		public Guid ApplicationId { get; set; } = Guid.NewGuid();

		public Guid GetApplicationId()
		{
			return ApplicationId;
		}
	}

	public class User : IUser, IUserSession
	{
		public string UserName { get; set; }

		/// <summary>
		/// The user is also its own session: the session's current user is this same object.
		/// </summary>
		public IUser CurrentUser
		{
			get { return this; }
		}
	}

	public class SessionController : ISessionController
	{
		public User User { get; set; }

		/// <summary>
		/// A session counts as active exactly when User is set; while User is null, CurrentSession
		/// is null too.
		/// </summary>
		public bool IsSessionActive
		{
			get { return User != null; }
		}

		public IUserSession CurrentSession
		{
			get { return User; }
		}
	}

	/// <summary>
	/// Production unless an experiment has been placed in an archive database.
	/// </summary>
	public class ArchiveDatabaseService : IArchiveDatabaseService
	{
		/// <summary>
		/// Experiment names are matched ordinally and ignoring case. Ids have their own map. An
		/// experiment found in neither map yields null, which the interface reads as the production
		/// database.
		/// </summary>
		public Dictionary<string, string> DatabaseByExperimentName { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public Dictionary<int, string> DatabaseByExperimentId { get; } = new Dictionary<int, string>();

		public List<string> ArchiveNames { get; } = new List<string>();

		public string CurrentArchiveDatabaseName { get; set; }

		public IEnumerable<string> ActiveArchiveDatabaseNames
		{
			get { return ArchiveNames; }
		}

		public string GetDatabaseNameFor(string experimentName)
		{
			string name;
			// A null name short-circuits to null and never reaches TryGetValue, which would throw
			// on a null key.
			return experimentName != null && DatabaseByExperimentName.TryGetValue(experimentName, out name) ? name : null;
		}

		public string GetDatabaseNameFor(int experimentId)
		{
			string name;
			return DatabaseByExperimentId.TryGetValue(experimentId, out name) ? name : null;
		}

		public string GetDatabaseNameFor(Experiment experiment)
		{
			// Goes through the name lookup only, so an entry in DatabaseByExperimentId has no
			// effect on this overload.
			return GetDatabaseNameFor(experiment.Name);
		}

		public IEnumerable<string> GetDatabaseNamesForTimeSpan(DateTime startDate, DateTime endDate)
		{
			return ArchiveNames;
		}
	}

	public class ObjectLockService : IObjectLockService
	{
	}

	public class PluginManager : IPluginManager
	{
		public List<IPluginModule> Plugins { get; } = new List<IPluginModule>();

		public List<Assembly> Assemblies { get; } = new List<Assembly>();

		public IEnumerable<IPluginModule> AllPlugins
		{
			get { return Plugins; }
		}

		public IEnumerable<Assembly> GetAllPluginAssemblies()
		{
			// While Assemblies is empty this returns null rather than an empty sequence.
			return Assemblies.Any() ? Assemblies : null;
		}
	}

	public class SecurityConfiguration : ISecurityConfiguration
	{
		/// <summary>
		/// ProgramContainer.CreateProductionDatabase parses this string and writes its parts into
		/// the ApplicationVersion row of a newly created database.
		/// </summary>
		public string ApplicationVersion { get; set; } = "3.2.1";
	}

	/// <summary>
	/// The information dialog answered at once with <see cref="Answer"/>.
	/// </summary>
	public class InformationDialog : IInformationDialogViewModel
	{
		public List<string> Shown { get; } = new List<string>();

		/// <summary>
		/// Returned by every ShowInformation call; it defaults to Cancel.
		/// </summary>
		public MessageBoxResult Answer { get; set; } = MessageBoxResult.Cancel;

		public MessageBoxResult ShowInformation(RalsatraMessageBase message, string title)
		{
			// Each message is recorded as "title: text" and echoed to the console, and then the
			// preset answer is returned at once.
			Shown.Add(title + ": " + message.Text);
			Console.WriteLine(title + ": " + message.Text);
			return Answer;
		}
	}

	public class EventAggregator : IEventAggregator
	{
	}
}
