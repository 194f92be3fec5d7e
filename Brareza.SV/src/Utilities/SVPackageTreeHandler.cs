/*
 * Links each package node in the tree to its package details wizard page, and supplies no context
 * menu for those nodes.
 */
using System;
using System.Collections;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.UI;
using Brareza.Common;
using Brareza.NS;
using Brareza.SV.Constants;

namespace Brareza.SV.Utilities
{
	/// <summary>
	/// Handler for Package Tree
	/// </summary>
	public class SVPackageTreeHandler : FolderQueryTreeBuilder
    {
        public SVPackageTreeHandler()
        {

        }

        public override string GetNodeUrl(string strNode, Hashtable args)
        {
            // The node string must be a Guid, or this throws FormatException. A valid Guid yields
            // /Brareza/Brareza.SV.Web/Wizard/wizSVPackageDetails.aspx?PackageGuid= followed by
            // that Guid in braces.
            Guid guidPackage = new Guid(strNode);
            return string.Format("{0}/Wizard/wizSVPackageDetails.aspx?PackageGuid={1}", PathService.GetSVVirtualDir(),guidPackage.ToString("B"));
        }

        public override ContextMenu GetNodeContextMenu2(Guid nodeGuid, Hashtable args)
        {
            return null;
        }

	}
}
