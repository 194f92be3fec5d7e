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
		// The product whose installation is running; Guid.Empty between installations.
		public static Guid CurrentlyInstallingProductGuid { get; set; }

		// How each product's items are to be installed, as its descriptor's bulkInstaller element says.
		public static readonly BulkInstallerConfiguration Configuration = new BulkInstallerConfiguration();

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

		/// <summary>
		/// Creates and saves each item element in turn.
		/// </summary>
		public static void InstallItemNodes(XmlNodeList itemNodes)
		{
			foreach (XmlNode node in itemNodes)
				Brareza.NS.ItemManagement.Item.ImportItem(node);
		}

		/// <summary>
		/// Stores each localized string: &lt;string baseGuid=".." id=".." culture=".."&gt;text&lt;/string&gt;; without a culture
		/// attribute the enclosing locale's localeid applies.
		/// </summary>
		public static void InstallStringNodes(XmlNodeList stringNodes)
		{
			foreach (XmlNode node in stringNodes)
			{
				var element = (XmlElement)node;
				string culture = element.GetAttribute("culture");
				if (culture.Length == 0)
				{
					XmlNode locale = element.SelectSingleNode("ancestor::*[@localeid][1]/@localeid");
					culture = locale != null ? locale.Value : string.Empty;
				}
				Brareza.NS.Utilities.StringManager.SetString(new Guid(element.GetAttribute("baseGuid")), element.GetAttribute("id"),
					System.Globalization.CultureInfo.GetCultureInfo(culture), element.InnerText);
			}
		}

		/// <summary>
		/// Hands the static string elements to the database as one &lt;strings&gt; document.
		/// </summary>
		public static void InstallStaticStringNodes(XmlNodeList stringNodes)
		{
			var xml = new System.Text.StringBuilder("<strings>");
			foreach (XmlNode node in stringNodes)
				xml.Append(node.OuterXml);
			xml.Append("</strings>");
			Brareza.NS.DataAccessLayer.DataAccessLayer<Brareza.NS.Utilities.DataAccessLayer.StringManagerDAL>.Instance.spImportStaticStrings(xml.ToString());
		}
    }
}
