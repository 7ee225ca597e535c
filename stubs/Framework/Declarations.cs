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
		}
	}
}

namespace System.Windows
{
	public enum MessageBoxResult
	{
		OK = 1,
		Cancel = 2
	}
}
