using System;

namespace Ident.ObjectModel.Plugin
{
	/// <summary>
	/// A plugin's identity (its name) and the public token of its assembly; two keys are equal when they
	/// name the same plugin, whatever their tokens.
	/// </summary>
	public class PluginKey
	{
		public virtual int Id { get; set; }

		public virtual string PluginName { get; set; }

		public virtual string PublicToken { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as PluginKey;
			return other != null && string.Equals(PluginName, other.PluginName, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return PluginName == null ? 0 : PluginName.GetHashCode();
		}

		public static bool operator ==(PluginKey left, PluginKey right)
		{
			return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
		}

		public static bool operator !=(PluginKey left, PluginKey right)
		{
			return !(left == right);
		}

		public override string ToString()
		{
			return PluginName;
		}
	}

	public class AssayPluginDatabase
	{
		public virtual int Id { get; set; }

		public virtual PluginKey RequiredAssayPlugin { get; set; }
	}
}
