// Stand-ins for the company framework's security flag, dialog contract and service base.
using System.Configuration;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.GalteLin.Services
{
	public static class SecurityConfigurationUtility
	{
		/// <summary>
		/// The application setting "AuthenticationActivated" of the application's configuration.
		/// </summary>
		public static bool AuthenticationActivated
		{
			get
			{
				bool activated;
				return bool.TryParse(ConfigurationManager.AppSettings["AuthenticationActivated"], out activated) && activated;
			}
		}
	}
}

namespace Ralsatra.ApplicationFramework.Presentation.Dialogs
{
	/// <summary>
	/// The information dialog; the program hands in the implementation.
	/// </summary>
	public interface IInformationDialogViewModel
	{
		MessageBoxResult ShowInformation(RalsatraMessageBase message, string title);
	}
}

namespace Ralsatra.ApplicationFramework.Foundation.Services
{
	public abstract class ServiceBase
	{
		protected ServiceBase(IEventAggregator eventAggregator, IRalsatraLoggerFacade logger)
		{
		}
	}
}

namespace Ralsatra.ApplicationFramework.Foundation.Security
{
	public interface IUser
	{
		string UserName { get; }
	}

	/// <summary>
	/// A logged-on user's session.
	/// </summary>
	public interface IUserSession
	{
		IUser CurrentUser { get; }
	}
}
