// Stand-in for the company framework's messages (Ralsatra.ApplicationFramework.Internationalization):
// a message is a resource key plus arguments, resolved to text from the resources of the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Ralsatra.ApplicationFramework.Internationalization
{
	public abstract class RalsatraMessageBase
	{
		public abstract string GetText(CultureInfo culture);

		public string Text
		{
			get { return GetText(CultureInfo.CurrentUICulture); }
		}
	}

	public class RalsatraMessage : RalsatraMessageBase
	{
		private static readonly Dictionary<Assembly, ResourceManager[]> ResourceManagers = new Dictionary<Assembly, ResourceManager[]>();

		public RalsatraMessage(string key, params object[] arguments)
		{
			Key = key;
			Arguments = arguments ?? new object[0];
		}

		public string Key { get; private set; }

		public object[] Arguments { get; private set; }

		public override string GetText(CultureInfo culture)
		{
			var text = FindResource(Key, culture);
			return text == null ? Key : StringFormatter.Format(culture, text, Arguments);
		}

		private static string FindResource(string key, CultureInfo culture)
		{
			lock (ResourceManagers)
			{
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
				{
					ResourceManager[] managers;
					if (!ResourceManagers.TryGetValue(assembly, out managers))
					{
						managers = assembly.GetManifestResourceNames()
							.Where(name => name.EndsWith(".resources", StringComparison.Ordinal))
							.Select(name => new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly))
							.ToArray();
						ResourceManagers.Add(assembly, managers);
					}

					foreach (var manager in managers)
					{
						var text = manager.GetString(key, culture);
						if (text != null)
						{
							return text;
						}
					}
				}
			}

			return null;
		}
	}

	public class FixedValueRalsatraMessage : RalsatraMessageBase
	{
		private readonly string value;

		public FixedValueRalsatraMessage(string value)
		{
			this.value = value;
		}

		public override string GetText(CultureInfo culture)
		{
			return value;
		}
	}

	public static class StringFormatter
	{
		public static string Format(IFormatProvider provider, string format, params object[] arguments)
		{
			return string.Format(provider, format, arguments);
		}
	}
}
