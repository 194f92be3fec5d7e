using System;
using System.Xml;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Installation.Bulk.Installers.Core
{
	/// <summary>
	/// Installs the root Core items.
	/// </summary>
	public static class CoreInstaller
	{
        /// <summary>
        /// Imports the given SQL object nodes.
        /// </summary>
        /// <param name="nodes">The SQL object nodes to import.</param>
		public static void InstallSqlObjectNodes(XmlNodeList nodes)
		{
			// This passes the nodes straight through, with no null or empty check at this level.
			ItemHelper.ImportSqlObjectNodes(nodes);
		}

        /// <summary>
        /// Imports the given SQL nodes.
        /// </summary>
        /// <param name="nodes">The SQL nodes to import.</param>
        public static void InstallSqlNodes(XmlNodeList nodes)
        {
            ItemHelper.ImportSqlNodes(nodes);
        }

        /// <summary>
        /// Imports the given class nodes for a product.
        /// </summary>
        /// <param name="classNodes">The class nodes to import.</param>
        /// <param name="productGuid">The product the classes belong to.</param>
		public static void InstallClassNodes(XmlNodeList classNodes, Guid productGuid)
		{
            // productGuid ties each imported class to its owning product; the nodes are passed
            // through unchanged.
            ItemHelper.ImportClassNodes(classNodes, productGuid);
		}
    }
}
