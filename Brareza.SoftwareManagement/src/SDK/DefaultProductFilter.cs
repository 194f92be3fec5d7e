/*
 * Holds a product filter as three plain strings (name, company and version) and turns them into a
 * DNF expression whenever code working through IProductFilter asks for one. FromProduct builds
 * such a filter from the strings stored for an existing product.
 */
using System;
using Brareza.SoftwareManagement.SearchEngine;
using Brareza.SoftwareManagement.Utilities;
using System.Runtime.CompilerServices;
using Brareza.SoftwareManagement.DataAccess;

namespace Brareza.SoftwareManagement.SDK
{
    public class DefaultProductFilter : IProductFilter
    {
        public string Name { get; set; }

        public string Company { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Gets the DNF expression representing the filter.
        /// </summary>
        /// <returns>The filter as a FilterDNFTreeMonoid.</returns>
        public FilterDNFTreeMonoid DNFExpression
        {

            get
            {
                // Rebuilt on every read from the current Name, Company and Version, so changing a
                // property changes the next expression returned.
                return SoftwareProductFilterHelper.LegacyFilterToDnf(Name, Company, Version);
            }
        }

        public static DefaultProductFilter FromProduct(Guid productGuid)
        {
            string name;
            string company;
            string version;
            ProductManagementInternal.GetProductFilterStrings(productGuid, out name, out company, out version, new InventoryDataAccessImp());

            return new DefaultProductFilter()
            {
                Name = name,
                Company = company,
                Version = version
            };
        }
    }
}
