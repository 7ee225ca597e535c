// Declaration-only stand-ins for what is not served here: Prism's event aggregator, Unity's interception
// TagAttribute and WPF's MessageBoxResult.
using System;

namespace Microsoft.Practices.Composite.Events
{
	public interface IEventAggregator
	{
	}
}

namespace Microsoft.Practices.Unity.InterceptionExtension
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public sealed class TagAttribute : Attribute
	{
		public TagAttribute(string tag)
		{
			Tag = tag;
		}

		public string Tag { get; private set; }
	}
}

namespace System.Windows
{
	public enum MessageBoxResult
	{
		None = 0,
		OK = 1,
		Cancel = 2,
		Yes = 6,
		No = 7
	}
}
