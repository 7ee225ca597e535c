namespace Ident.PersistenceAccess.Mapping.DataTypes
{
    /// <summary>
    /// Represents the <see cref="Ident.ObjectModel.Enums.RunProfileEntryType"/> type as a <see cref="System.String"/>.
    /// We have eplicitely defined this type in contrast to the default nhibernate behaviour of saving enums as ints in order to
    /// guarantee that the value isn't changed inadvertently when somebody else introduces a new enum value.
    /// </summary>
    public class RunProfileEntryTypeType : NHibernate.Type.EnumStringType<Ident.ObjectModel.DataTypes.RunProfileEntryType>
    {
    }
}
