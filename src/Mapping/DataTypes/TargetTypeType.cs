using Ident.ObjectModel.Enumerations;

namespace Ident.PersistenceAccess.Mapping.DataTypes
{
	/// <summary>
	/// Persitency class for enum mapping
	/// </summary>
	public class TargetTypeType : NHibernate.Type.EnumStringType<TargetType>
	{
	}
}
