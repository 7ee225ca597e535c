using System;
using System.Collections;
using System.Globalization;
using Ident.ObjectModel.Worklists;
using NHibernate.Transform;

namespace Ident.PersistenceAccess.Repositories.Transformer
{
    /// <summary> Builds an <see cref="ObjectLock"/> from a row of object id, computer name, expiration time as
    /// text "yyyy-MM-dd HH:mm:ss" and user name. </summary>
    public sealed class ObjectLockTransformer : IResultTransformer
    {
        /// <summary>
        /// One shared instance serves every query; the transformer holds no state.
        /// </summary>
        public static ObjectLockTransformer Transformer { get; } = new ObjectLockTransformer();

        private ObjectLockTransformer()
        {
        }

        public IList TransformList(IList collection)
        {
            return collection;
        }

        public object TransformTuple(object[] tuple, string[] aliases)
        {
            return new ObjectLock
            {
                ObjectId = (int) tuple[0],
                ComputerName = (string) tuple[1],
                ExpirationTime = DateTime.ParseExact((string) tuple[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Username = (string) tuple[3]
            };
        }
    }
}
