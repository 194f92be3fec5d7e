/*
 * Declares an abstract data-access class with one delete command, keyed by a resource Guid and a
 * name; its protected constructor means only derived classes can create instances.
 */
using System;
using System.Data.SqlTypes;
using Brareza.Common;
using Brareza.Database;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.SoftwareManagement.Resources
{
    public abstract class ProdKnownAsDataAccessLayer : DataAccessLayer<ProdKnownAsDataAccessLayer>
    {
        public abstract void spProdKnownAsDelete( Guid _ResourceGuid, string Name );

        protected ProdKnownAsDataAccessLayer()
        {
        }
    }
}
