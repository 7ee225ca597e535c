using System;
using System.Xml;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;


namespace Ident.PersistenceAccess.Mapping.DataTypes
{
    /// <summary>
    /// Persitency type for XMLDocument
    /// </summary>
    public class XmlDataType : IUserType
    {
        #region IUserType Members

        /// <summary>
        /// Retrieve an instance of the mapped class from a JDBC resultset. 
        /// Implementors should handle possibility of null values.
        /// </summary>
        /// <param name="rs">rs a JDBC result set</param>
        /// <param name="names">names the column names</param>
        /// <param name="owner">owner the containing entity</param>
        /// <returns>retrieve a instance of the mapped class</returns>
        public object NullSafeGet(System.Data.Common.DbDataReader rs, string[] names, NHibernate.Engine.ISessionImplementor session, object owner)
        {
            // A DBNull column fails the string cast, so a null column gives a null property, never
            // an empty document.
            var doc = new XmlDocument();
            var dirStr = rs[names[0]] as string;
            if (dirStr != null)
            {
                // Malformed stored text makes LoadXml throw an XmlException, which aborts loading
                // the owning entity.
                doc.LoadXml(dirStr);
                return doc;
            }
            return null;
        }

        /// <summary>
        /// Write an instance of the mapped class to a prepared statement. 
        /// Implementors should handle possibility of null values.
        /// A multi-column type should be written to parameters starting from index.
        /// </summary>
        /// <param name="cmd">cmd a JDBC prepared statment.</param>
        /// <param name="value">value the object to write.</param>
        /// <param name="index">index statement parameter index.</param>
        /// <returns></returns>
        public void NullSafeSet(System.Data.Common.DbCommand cmd, object value, int index, NHibernate.Engine.ISessionImplementor session)
        {
            // The cast assumes the provider's parameters derive from DbParameter; any other
            // parameter type throws InvalidCastException.
            var p = (System.Data.Common.DbParameter)cmd.Parameters[index];
            if (value == null)
            {
                p.Value = DBNull.Value;
            }
            else
            {
                // The column holds the serialized text, so edits to node formatting or whitespace
                // change the stored value.
                p.Value = ((XmlDocument)value).OuterXml;
            }
        }

        /// <summary>
        /// Return a deep copy of the persistent state, stopping at entities 
        /// and at collections.
        /// </summary>
        /// <param name="value">value generally a collection element or entity field</param>
        /// <returns> Returns a deep copy of the persistent state, stopping at entities and 
        /// at collections. It is not necessary to copy immutable objects, 
        /// or nulls, in which case it is safe to simply return the argument.
        /// </returns>
        public object DeepCopy(object value)
        {
            var oldDoc = value as XmlDocument;
            if (oldDoc == null)
            {
                return null;
            }
            // Reparsing the serialized text gives an independent document, so in-place edits to
            // the entity's document cannot alter NHibernate's snapshot and hide changes from dirty
            // checking.
            var newDoc = new XmlDocument();
            newDoc.LoadXml(oldDoc.OuterXml);
            return newDoc;
        }

        /// <summary>
        /// During merge, replace the existing (target) value in the entity we are merging to 
        /// with a new (original) value from the detatched entity we are merging.
        /// </summary>
        /// <param name="original">original the value from the detatched entity being merged</param>
        /// <param name="target">target the value in the managed entity</param>
        /// <param name="owner">owner the managed entity</param>
        /// <returns>the value to be merged</returns>
        public object Replace(object original, object target, object owner)
        {
            // Merging hands over a copy, because a shared mutable document would tie the detached
            // and managed entities together.
            return DeepCopy(original);
        }

        /// <summary>
        /// Reconstruct an object from the cacheable representation.
        /// At the very least this method should perform a deep copy if the type is mutable.
        /// </summary>
        /// <param name="cached">cached the object to be cloned</param>
        /// <param name="owner">owner the owner of the cached object</param>
        /// <returns>a clone of the cached object</returns>
        public object Assemble(object cached, object owner)
        {
            // The cache holds only the string form, so each assembled entity gets its own freshly
            // parsed document.
            var cachedStr = cached as string;
            if (cachedStr != null)
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(cachedStr); 
                return xmlDocument;
            }
            return null;
        }

        /// <summary>
        /// Transform the object into its cacheable representation. 
        /// At the very least this method should perform a deep copy if 
        /// the type is mutable. That may not be enough for some implementations,
        /// method should perform a deep copy.
        /// </summary>
        /// <param name="value">value the object to be cached</param>
        /// <returns>a cacheable representation of the object</returns>
        public object Disassemble(object value)
        {
            var doc = value as XmlDocument;
            if (doc != null)
            {
                // Caching the text keeps mutable documents out of the second-level cache.
                return doc.OuterXml;
            }
            return null;
        }

        /// <summary>
        /// Returns the corresponding SqlTypes.
        /// The types are equal in length and the order of individual types mirrors 
        /// the order in which the individual properties are mapped.
        /// </summary>
        public SqlType[] SqlTypes
        {
            // Mapped to a character large-object column so long documents fit.
            get { return new SqlType[] { new StringClobSqlType() }; }
        }

        /// <summary>
        /// Returns the type of the mapped class.
        /// </summary>
        public Type ReturnedType
        {
            get { return typeof(XmlDocument); }
        }

        /// <summary>
        /// Defines is the type is Mutable of not.
        /// </summary>
        public bool IsMutable
        {
            // Being mutable makes NHibernate snapshot values through DeepCopy and detect changes
            // through Equals.
            get { return true; }
        }

        /// <summary>
        /// Compares both instances of the same type and returns their equality result.
        /// </summary>
        /// <param name="x">x the first instance</param>
        /// <param name="y">y the second instance.</param>
        /// <returns><tt>true</tt> if x == y, <tt>false</tt> if them are distinct.</returns>
        /// <returns></returns>
        public new bool Equals(object x, object y)
        {
            if (x == null || y == null)
            {
                // Two nulls are equal; a null and a document always differ.
                return x == null && y == null;
            }
            // Comparison is by serialized text, so reordered attributes or changed whitespace
            // count as a change.
            return ((XmlDocument)x).OuterXml == ((XmlDocument)y).OuterXml;
        }

        /// <summary>
        /// Returns the hashcode of the instance.
        /// </summary>
        /// <param name="x">x the instance being used for obtaining the hashcode.</param>
        /// <returns>the hashcode of the instance</returns>
        public int GetHashCode(object x)
        {
            // Hashes the serialized text that Equals compares.
            return x == null ? 0 : ((XmlDocument)x).OuterXml.GetHashCode();
        }

        #endregion
    }
}
