/*
 * Declares the data-access contract for a stored procedure that marks a product as uninstalled.
 */
using System;

using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.StandardItems.Product.DataAccessLayer
{
    public abstract class ProductInstallationDAL : DataAccessLayer<ProductInstallationDAL>
    {
        #region Sproc spSetProductUninstalled

        public abstract void spSetProductUninstalled(Guid ProductGuid, int ProductUninstalled);

        #endregion
    }
}
