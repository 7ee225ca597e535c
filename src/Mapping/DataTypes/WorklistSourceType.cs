using Ident.ObjectModel.Enumerations;


namespace Ident.PersistenceAccess.Mapping.DataTypes
{

	/// <summary>
	/// Persitency class for enum mapping
	/// </summary>
	public class WorklistSourceType : NHibernate.Type.EnumStringType<WorklistSource>
	{
	}
}
