// Stand-in for the company framework's logger facade (Ralsatra.ApplicationFramework.Foundation.Logging).
// The program hands in the implementation.
using System;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Logging
{
	public enum RalsatraLogLevel
	{
		Info,
		Error
	}

	public enum RalsatraLogCategory
	{
		Persistence,
		Ident
	}

	public interface IRalsatraLoggerFacade
	{
		void Log(RalsatraLogLevel level, RalsatraLogCategory category, RalsatraMessageBase message);

		void Log(RalsatraLogCategory category, Exception exception);
	}
}
