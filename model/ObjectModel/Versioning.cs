/*
 * Persists the application's new version as a framework RalsatraVersion under an integer Id.
 */
using Ralsatra.ApplicationFramework.Foundation.Data;

namespace Ident.ObjectModel.Versioning
{
	public class ApplicationVersion
	{
		public virtual int Id { get; set; }

		public virtual RalsatraVersion ApplicationNewVersion { get; set; }
	}
}
