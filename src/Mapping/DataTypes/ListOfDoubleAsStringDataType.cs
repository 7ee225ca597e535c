using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Ralsatra.ApplicationFramework.Foundation.Utility.Collections;
using Ralsatra.ApplicationFramework.Internationalization;
using static Ident.PersistenceAccess.Resources.ErrorMessages;

namespace Ident.PersistenceAccess.Mapping.DataTypes
{
    /// <summary>
    /// This class is used to save and load a list of double to/from the database.
    /// </summary>
    public class ListOfDoubleAsStringDataType : IUserType
    {
        #region IUserType Members

        /// <summary>
        /// Determines whether the specified objects are equal to each other.
        /// </summary>
        /// <param name="x">The first object.</param>
        /// <param name="y">The second object.</param>
        /// <returns>true if the specified objects are equal; otherwise false.</returns>
        public bool Equals( object x, object y )
        {
            // The snapshot is a copy, so lists are equal when both are null or hold the same
            // values in the same order.
            if( x == null || y == null )
            {
                return x == null && y == null;
            }

            return ( (IList<double>)x ).SequenceEqual( (IList<double>)y );
        }

        /// <summary>
        /// Gets the hashcode for the specified object.
        /// </summary>
        /// <param name="x">The object.</param>
        /// <returns>Returns the hashcode for the specified object.</returns>
        public int GetHashCode(object x)
        {
            return x == null ? 0 : ( (IList<double>)x ).Aggregate( 17, ( hash, value ) => hash * 31 + value.GetHashCode() );
        }

        /// <summary>
        /// Performs a null safe retrieval of an entity property which is of list type from the data reader.
        /// </summary>
        /// <param name="rs">The data access used to retrieve the data from.</param>
        /// <param name="names">The aliases of the columns to retrieve the data from the data reader.</param>
        /// <param name="owner">The entity holding the property.</param>
        /// <returns>Returns the created list.</returns>
        public object NullSafeGet( System.Data.Common.DbDataReader rs, string[] names, NHibernate.Engine.ISessionImplementor session, object owner )
        {
            // Only the first mapped column is read. A database NULL or any non-string value
            // becomes null here and is treated like empty text.
            var data = rs[ names[ 0 ] ] as string;

            // Null or empty text loads as an empty list, never as null. A null property saved by
            // NullSafeSet therefore comes back as an empty list.
            if( !string.IsNullOrEmpty( data ) )
            {
                // No trimming is done. For example "1.5,2,-3" gives [1.5, 2, -3], while "1,,2" or
                // "1, x" makes double.Parse throw.
                var nimporteQuoi = data.Split( ',' );

                var newlis = new List<double>( nimporteQuoi.Count() );

                // Invariant culture keeps '.' as the decimal mark, so the comma stays unambiguous
                // as the separator and matches the format written in NullSafeSet.
                newlis.AddRange(nimporteQuoi.Select((value) => double.Parse(value, CultureInfo.InvariantCulture)));

                return new RalsatraObservableList<double>( newlis );
            }

            return new RalsatraObservableList<double>();
        }


        /// <summary>
        /// Performs a null safe writing of an entity property list type to the parameters for a data command.
        /// </summary>
        /// <param name="cmd">The data command parameters use to write the dataType to.</param>
        /// <param name="value">The value of the entity property.</param>
        /// <param name="index">The index of the parameter.</param>
        public void NullSafeSet( System.Data.Common.DbCommand cmd, object value, int index, NHibernate.Engine.ISessionImplementor session )
        {
            var param = (IDbDataParameter)cmd.Parameters[index];
            if (value == null)
            {
                param.Value = DBNull.Value;
                return;
            }
            if (value is IList<double>)
            {
                var list = (value as IList<double>);
                // For example [1.5, 2] is written as "1.5,2". An empty list is written as "",
                // which loads back as an empty list.
                param.Value = String.Join(@",", list.Select((p)=>p.ToString(CultureInfo.InvariantCulture)).ToArray());   
            }
            else
            {
                // Values that are not an IList<double> are stored as NULL rather than failing.
                param.Value = DBNull.Value;
            }
        }


        /// <summary>
        /// Performs a deep copy of the object.
        /// </summary>
        /// <param name="value">The object to perform the deep copy from.</param>
        /// <returns>The new object, being a deep copy of the original one.</returns>
        public object DeepCopy( object value )
        {
            // IsMutable is true, so NHibernate keeps its snapshots through this copy. The copy
            // must never share the list the entity modifies.
            var collection = value as IList<double>;

            if( collection == null )
            {
                return null;
            }

            
            // Always returns the mapped list type, whatever IList<double> was passed in.
            var copy = new RalsatraObservableList<double>();
            copy.AddRange(collection);
            return copy;
        }


        /// <summary>
        /// Replaces the target value with a copy of the original value during a merge.
        /// </summary>
        /// <param name="original">the value from the detached entity being merged</param>
        /// <param name="target">the value in the managed entity</param>
        /// <param name="owner">the owner of the value</param>
        /// <returns>the value to be merged</returns>
        public object Replace( object original, object target, object owner )
        {
            // The target is ignored; the managed entity receives a fresh copy of the detached
            // value.
            return DeepCopy( original );
        }

        /// <summary>
        /// Reconstructs an object from the cacheable representation.
        /// </summary>
        /// <param name="cached">the object to be cached.</param>
        /// <param name="owner">the owner of the cached object</param>
        /// <returns>the reconstructed object</returns>
        public object Assemble( object cached, object owner )
        {
            // Copying in both directions keeps cached entries and loaded entities from sharing one
            // list instance.
            return DeepCopy( cached );
        }

        /// <summary>
        /// Transform the object into its cacheable representation.
        /// </summary>
        /// <param name="value">the object to be cached</param>
        /// <returns>a cacheable representation of the object</returns>
        public object Disassemble( object value )
        {
            return DeepCopy( value );
        }

        /// <summary>
        /// Inidcates what kind of sql type is represented by this data type.
        /// </summary>
        public SqlType[] SqlTypes
        {
            get
            {
                // A character large object is used, so the text length, and with it the list
                // length, is not bound by a fixed column size.
                return new SqlType[] { new StringClobSqlType() };
            }
        }

        /// <summary>
        /// Defines what type of object is being mapped by this type.
        /// For Example, Varchar would be mapped to a string.
        /// </summary>
        public Type ReturnedType
        {
            get
            {
                return typeof(RalsatraObservableList<double>);
            }
        }

        /// <summary>
        /// Specifies whether the assocaited object is mutable.
        /// </summary>
        public bool IsMutable
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
