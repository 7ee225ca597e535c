// Stand-in for the company framework's exceptions (Ralsatra.ApplicationFramework.Foundation.Exceptions).
using System;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
	public class RalsatraException : Exception
	{
		public RalsatraException(RalsatraMessageBase message)
			: this(message, null)
		{
		}

		public RalsatraException(RalsatraMessageBase message, Exception innerException)
			: base(message.Text, innerException)
		{
		}
	}

	public class PersistenceException : RalsatraException
	{
		public PersistenceException(RalsatraMessageBase message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
