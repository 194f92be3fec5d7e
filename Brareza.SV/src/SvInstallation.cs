using System;
using System.Xml;
using System.Runtime.InteropServices;

using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.StandardItems.ItemActions;
using Brareza.NS.StandardItems.Product;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.SV.Resources;
using Brareza.NS;
using Brareza.NS.Licensing;
using Brareza.NS.Utilities;

using Brareza.SV.Constants;
using Brareza.SV.Utilities;
using Brareza.Common;

namespace Brareza.SV
{
	/// <summary>
	/// Initializes the solution during product installation.
	/// </summary>
	[GuidAttribute("c5b8bf5f-ca1c-45e4-b6c0-558eedecd1de")]
	public class SVInstallation : ProductInstallation
	{
		private readonly Guid m_SVSGuid;
		private readonly Guid m_SVEGuid;

		public SVInstallation() : base() {}

        private static string _installPath = null;
        public static string InstallationPath
        {
            get
            {
                if (_installPath == null)
                {
                    // Resolved once per process on first read and then cached; the static field is
                    // never refreshed, so a changed install directory is seen only after a
                    // restart.
                    _installPath = MsiHelper.GetProductInstallationDirectory(Guids.ProductInstall);
                }
                return _installPath;
            }
        }		

		public override void InstallProduct()
		{
			base.InstallProduct();
		}


		/// <summary>
		/// This override is called during product installation.
		/// </summary>
		/// <param name="installationNode"></param>
		protected override void OnInstallProduct(XmlNode installationNode)
		{
			// we must call the base class.
			base.OnInstallProduct(installationNode);

			// parse out any SqlObject's (i.e. views, sprocs, functions, packages) and build them in the database.
			XmlNodeList nodeListPostInstallSqlObjects		= installationNode.SelectNodes( "postInstallSqlObjects/sqlObject" );
			// Runs after the base install so the SQL objects are built once the base product data
			// is in place.
			ItemHelper.ImportSqlObjectNodes( nodeListPostInstallSqlObjects );

			//
			//	make sure the SVSPlugin item has
			//	Itemattributes
			//	(Hidden + NoDelete)
			//
			Item itemSVSPlugin = Item.GetItem(this.m_SVSGuid) as Item;
			// A missing plugin item is skipped silently rather than treated as an error, so
			// installation continues without it.
			if (itemSVSPlugin != null)
			{
				// Assignment replaces any attributes the item already had; only the hidden and
				// non-removable flags remain set after this.
				itemSVSPlugin.ItemAttributes = ItemAttributes.Hidden | ItemAttributes.NoDelete;
				itemSVSPlugin.Save();
			}

			//
			//	make sure the SVEPlugin item has
			//	Itemattributes
			//	(Hidden + NoDelete)
			//
			Item itemSVEPlugin = Item.GetItem(this.m_SVEGuid) as Item;
			if (itemSVEPlugin != null)
			{
				// Same treatment as the SVS plugin: hidden from the tree and protected from
				// removal.
				itemSVEPlugin.ItemAttributes = ItemAttributes.Hidden | ItemAttributes.NoDelete;
				itemSVEPlugin.Save();
			}
		}

		protected override void OnInstallDefaultProductConfiguration(XmlNode configurationNode)
		{
			// first let the product install default product configuration
			base.OnInstallDefaultProductConfiguration (configurationNode);
		}

	}
}
