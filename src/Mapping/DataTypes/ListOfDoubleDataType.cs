using System;
using System.Collections.Generic;
using System.Data;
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
    public class ListOfDoubleDataType : IUserType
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
            // A database NULL or any non-binary value loads as null. This differs from the
            // comma-separated type, which returns an empty list.
            var data = rs[ names[ 0 ] ] as byte[];

            if( data == null )
            {
                return null;
            }

            // Each double takes exactly 8 bytes. For example 24 bytes give 3 values, while 20
            // bytes are rejected.
            if( data.Length % 8 != 0 )
            {
                throw new RalsatraException( new RalsatraMessage( MessageKeys.UnexpetedLength ) );
            }

            var newList = new List<double>();

            for( var i = 0; i < data.Length; i += 8 )
            {
                // BitConverter uses the byte order of the running machine. Reading and writing
                // must therefore happen on machines with the same endianness, or values come back
                // scrambled.
                var value = BitConverter.ToDouble( data, i );
                newList.Add( value );
            }

            return new RalsatraObservableList<double>(newList);
        }


        /// <summary>
        /// Performs a null safe writing of an entity property list type to the parameters for a data command.
        /// </summary>
        /// <param name="cmd">The data command parameters use to write the dataType to.</param>
        /// <param name="value">The value of the entity property.</param>
        /// <param name="index">The index of the parameter.</param>
        public void NullSafeSet( System.Data.Common.DbCommand cmd, object value, int index, NHibernate.Engine.ISessionImplementor session )
        {
            {
                var param = (IDbDataParameter)cmd.Parameters[ index ];
                if( value == null )
                {
                    param.Value = DBNull.Value;
                    return;
                }
                
                if(value is IList<double>)
                {
                    var list = (value as IList<double>);
                    // For example 3 values need 24 bytes, and value i fills bytes i*8 to i*8+7. An
                    // empty list writes a zero-length array, which loads back as an empty list
                    // rather than null.
                    var bytes = new byte[list.Count * 8];
                    for( var i = 0; i < list.Count; i++ )
                    {
                        var valueBytes = BitConverter.GetBytes( list[ i ] );
                        for( var j = 0; j < 8; j++ )
                        {
                            bytes[ i * 8 + j ] = valueBytes[ j ];
                        }
                    }

                    param.Value = bytes;
                }
                else
                {
                    // Values that are not an IList<double> are stored as NULL, which loads back as
                    // null.
                    param.Value = DBNull.Value;
                }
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
                // The declared length of 6000 bytes holds 750 doubles (6000 / 8).
                return new SqlType[] { new SqlType( DbType.Binary, 6000 ) };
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
                // Must match the list type created by NullSafeGet and DeepCopy.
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
