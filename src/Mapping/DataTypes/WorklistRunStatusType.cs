using Ident.ObjectModel.Enumerations;


namespace Ident.PersistenceAccess.Mapping.DataTypes
{
    
    /// <summary>
    /// Persitency class for enum mapping
    /// </summary>
    public class WorklistRunStatusType : NHibernate.Type.EnumStringType<WorklistRunStatus>
    {
    }
}
