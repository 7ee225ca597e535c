using System;
using System.Globalization;
using NHibernate.Engine;
using NHibernate.Id;


namespace Ident.PersistenceAccess.Generator
{
	/// <summary>
	/// This class provides identities for DBnull Affected Worklist for NAS.
	/// </summary>
	public class CustomIdentityGenerator : TableGenerator
	{
		/// <summary>
		/// This method generates identities for DBnull Affected Worklist
		/// </summary>
		/// <param name="session">The current session</param>
		/// <param name="obj">The object for which the identity has to be generated</param>
		/// <returns>Returns the maximum number available for Dbnull Affected Worklist</returns>
		public override object Generate(ISessionImplementor session, Object obj)
		{
			// The table value is narrowed to Int16; anything above 32767 throws OverflowException
			// instead of producing an identifier.
			return Convert.ToInt16(base.Generate(session, obj), CultureInfo.InvariantCulture);
		}
	}
}
