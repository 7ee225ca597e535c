/*
 * Typed access to the library's string resources. Each property looks up its text by key from a
 * ResourceManager named after its class, in the current UI culture, so the result follows the
 * thread's UI culture at the moment it is read. The nested MessageKeys classes give only key
 * strings, which must match the resource names exactly. ReferenceDbSkripts gives the manifest
 * names of embedded SQL scripts.
 */
using System.Globalization;
using System.Resources;

namespace Ident.PersistenceAccess.Resources
{
	/// <summary>
	/// Error texts of Resources/ErrorMessages.resx; MessageKeys names them for messages resolved by the framework.
	/// </summary>
	public static class ErrorMessages
	{
		/// <summary>
		/// The base name is the class's full name, so the compiled resources must carry that
		/// manifest name, or lookups throw MissingManifestResourceException. A key absent from the
		/// resources makes GetString return null rather than throw.
		/// </summary>
		private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(ErrorMessages).FullName, typeof(ErrorMessages).Assembly);

		public static string PersistenceError
		{
			// The text is looked up anew on each read; nothing here caches it.
			get { return ResourceManager.GetString("PersistenceError", CultureInfo.CurrentUICulture); }
		}

		public static class MessageKeys
		{
			public const string applicationVersionMismatchMessage = "applicationVersionMismatchMessage";
			public const string PersistenceInitalizationService_PluginPublicTokenDoesntMatch = "PersistenceInitalizationService_PluginPublicTokenDoesntMatch";
			public const string UnexpetedLength = "UnexpetedLength";
		}
	}

	/// <summary>
	/// Technical texts of Resources/TechnicalMessages.resx.
	/// </summary>
	public static class TechnicalMessages
	{
		/// <summary>
		/// Same lookup scheme as ErrorMessages, under this class's full name.
		/// </summary>
		private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(TechnicalMessages).FullName, typeof(TechnicalMessages).Assembly);

		public static string AssayProfileRepository_ApplicationModeNull
		{
			get { return ResourceManager.GetString("AssayProfileRepository_ApplicationModeNull", CultureInfo.CurrentUICulture); }
		}

		public static string AssayProfileRepository_AssayProfileVersionNull
		{
			get { return ResourceManager.GetString("AssayProfileRepository_AssayProfileVersionNull", CultureInfo.CurrentUICulture); }
		}

		public static class MessageKeys
		{
			public const string DatabaseUsageService_SizeQueryFailed = "DatabaseUsageService_SizeQueryFailed";
		}
	}

	/// <summary>
	/// Log texts of Resources/LogMessages.resx.
	/// </summary>
	public static class LogMessages
	{
		/// <summary>
		/// LogMessages has no ResourceManager and supplies only keys.
		/// </summary>
		public static class MessageKeys
		{
			public const string ExperimentArchivingFailed = "ExperimentArchivingFailed";
		}
	}

	/// <summary>
	/// Labels of Resources/Labels.resx.
	/// </summary>
	public static class Labels
	{
		private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(Labels).FullName, typeof(Labels).Assembly);

		public static string Information_lbl
		{
			get { return ResourceManager.GetString("Information_lbl", CultureInfo.CurrentUICulture); }
		}
	}

	/// <summary>
	/// Manifest names of the archiving scripts embedded from Resources/*.sql.
	/// </summary>
	public static class ReferenceDbSkripts
	{
		/// <summary>
		/// Each name is the assembly's default namespace, the Resources folder and the file name
		/// joined by dots. Moving or renaming a script changes its manifest name, so this constant
		/// must change with it.
		/// </summary>
		public const string AuditoriumSkriptName = "Ident.PersistenceAccess.Resources.AuditoriumSkript.sql";
		public const string AuditoriumFreeSkriptName = "Ident.PersistenceAccess.Resources.AuditoriumFreeSkript.sql";
		public const string CheckArchivingStateSkriptName = "Ident.PersistenceAccess.Resources.CheckArchivingStateSkript.sql";
		public const string SetBackForAuditoriumSkriptName = "Ident.PersistenceAccess.Resources.SetBackForAuditoriumSkript.sql";
	}
}
