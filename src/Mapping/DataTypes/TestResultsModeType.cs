using Ident.ObjectModel.Enumerations;

namespace Ident.PersistenceAccess.Mapping.DataTypes
{
	/// <summary>
	/// Persitency class for enum mapping
	/// </summary>
	public class TestResultsModeType : NHibernate.Type.EnumStringType<TestResultsMode>
	{
	}
}
