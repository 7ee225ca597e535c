/*
 * Declares the services that the host hands to the library: tuning constants, the application id,
 * the active session, plugin lookup and the application version string. The example classes in
 * Callers.cs implement every one of them except IPluginModule.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ident.ObjectModel.Plugin;
using Ralsatra.ApplicationFramework.Foundation.Security;

namespace Ident.Infrastructure.Services
{
	// The program hands in the implementations of these services.

	public interface ISystemConstantsService
	{
		int MaximumProductionDatabaseSizeInPercent { get; }

		int GetAssaysForApprovalAndArchiveMaxQuerySize { get; }

		int AuditTrailByFilterMaxQuerySize { get; }
	}

	public interface IApplicationIdService
	{
		Guid GetApplicationId();
	}

	public interface ISessionController
	{
		/// <summary>
		/// IsSessionActive and CurrentSession are separate members; the example's CurrentSession is
		/// null whenever no session is active.
		/// </summary>
		bool IsSessionActive { get; }

		IUserSession CurrentSession { get; }
	}

	public interface IObjectLockService
	{
	}

	public interface IPluginModule
	{
		PluginKey PluginKey { get; }
	}

	public interface IPluginManager
	{
		IEnumerable<IPluginModule> AllPlugins { get; }

		IEnumerable<Assembly> GetAllPluginAssemblies();
	}

	public interface ISecurityConfiguration
	{
		string ApplicationVersion { get; }
	}
}
