// Stand-in for the company framework's utilities (Ralsatra.ApplicationFramework.Foundation.Utility).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
	public static class PropertyHelper
	{
		/// <summary>
		/// The name of the property that <paramref name="property"/> reads, e.g. s => s.Name gives "Name".
		/// </summary>
		public static string GetPropertyName<T>(Expression<Func<T, object>> property)
		{
			var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
			return ((MemberExpression)body).Member.Name;
		}
	}
}

namespace Ralsatra.ApplicationFramework.Foundation.Utility.Collections
{
	public class RalsatraObservableList<T> : ObservableCollection<T>
	{
		public RalsatraObservableList()
		{
		}

		public RalsatraObservableList(IEnumerable<T> items)
			: base(items)
		{
		}

		public void AddRange(IEnumerable<T> items)
		{
			foreach (var item in items)
			{
				Add(item);
			}
		}
	}
}
