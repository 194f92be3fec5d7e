/*
 * Declares the abstract data-access surface for product resources: a lookup of resource Guids by
 * name, software type and company, and two reads of a product's software resources within a
 * software class, both marked RetryOnDeadlock(3).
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
    public abstract class ProductResourceDAL : DataAccessLayer<ProductResourceDAL>
    {
        #region Commands

        public abstract GuidCollection spProductResourceFind( string strName, System.Guid gSWType, System.Guid gCompany );

        [RetryOnDeadlock(3)]
        public abstract GuidCollection spGetSoftwareResourcesForProduct(Guid gProduct, Guid gSWClass);

        /// <summary>
        /// Maps to the same stored procedure as spGetSoftwareResourcesForProduct through
        /// ProcedureName, because its own method name differs; only the declared result type
        /// changes, to a SoftwareManagementCollection instead of a GuidCollection.
        /// </summary>
        [RetryOnDeadlock(3)]
        [ProcedureName("spGetSoftwareResourcesForProduct")]
        public abstract SoftwareManagementCollection spGetSoftwareResources(Guid gProduct, Guid gSWClass);

        #endregion //Commands

        protected ProductResourceDAL()
        {
        }
    }
    // end of class ProductResourceDAL : DataAccessLayer<ProductResourceDAL>
}
