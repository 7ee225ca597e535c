/*
 * Builds an AuditTrailMessage from each object-array row of an NHibernate query through one
 * shared, stateless instance. TransformTuple reads values by fixed position and ignores the
 * aliases, so the query's select order must match these indexes; TransformList returns the list
 * unchanged.
 */
using System;
using System.Collections;
using Ident.ObjectModel.AuditTrail;
using NHibernate.Transform;

namespace Ident.PersistenceAccess.Repositories.Transformer
{
    /// <summary> Transforms both a select of "nhib columns specified"(done as object[]) or child objects directly </summary>
    public sealed class AuditTrailQueryTransformer : IResultTransformer
    {

        public static AuditTrailQueryTransformer Transformer { get; } = new AuditTrailQueryTransformer();

        private AuditTrailQueryTransformer()
        {
        }

        public IList TransformList(IList collection)
        {
            // nothing to do here;
            return collection;
        }

        public object TransformTuple(object[] tuple, string[] aliases)
        {
            // Each cast expects an exact boxed type, so a column mapped differently, such as
            // position 5 not being a short, throws InvalidCastException.
            var auditTrailMessage = new AuditTrailMessage((DateTime) tuple[1],
                (Guid) tuple[6],
                (AuditTrailContext) tuple[2],
                (string) tuple[3],
                (int) tuple[8],
                (string) tuple[9],
                (string) tuple[10],
                (int?) tuple[4],
                (string) tuple[7],
                (bool) tuple[11]);

            auditTrailMessage.Id = (int) tuple[0];
            auditTrailMessage.AuditTrailApplicationID.Id = (short) tuple[5];

            return auditTrailMessage;
        }
    }
}
