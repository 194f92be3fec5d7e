using System;
using System.Collections.Generic;
using System.Web;
using Brareza.Common;
using Brareza.Common.Delegates;
using Brareza.Common.Collections.Generic;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Tree;
using Brareza.NS.UI.DataProviders;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer
{
    /// <summary>
    /// Breadcrumb provider for site-server pages; the crumb path comes from the "sspath" query
    /// value rather than from server-side navigation state.
    /// </summary>
    public class SiteServerBreadCrumbProvider : CustomTreeBuilderWithOverridesBreadCrumbProvider
    {
        /// <summary>
        /// Creates the appropriate subclass of IBreadCrumbProvider to use based on some conditions true when visiting
        /// the Site Server UI
        /// </summary>
        public static IBreadCrumbProvider CreateProvider()
        {
            // when using the legacy UI of the Management Suite, we can't
            // allow the site server UI to be used as it assumes too much
            // about how links behave (it'd keep reappearing because it tried
            // to dynamically derive navigation though javascript closures)
            // we detect the ManagementSuite legacy UI by looking for parameters
            // that it passes to the provider that the new UI
            // wouldn't be passing.

            HttpRequest request = HttpContext.Current.Request;
            bool hasManagementSuiteConsoleParameter = !string.IsNullOrEmpty(request.QueryString["ConsoleGuid"]);
            bool hasManagementSuiteItemParameter = !string.IsNullOrEmpty(request.QueryString["ItemGuid"]);
            bool hasManagementSuiteGuidParam = !string.IsNullOrEmpty(request.QueryString["Guid"]);

            // Only the console guid combined with an item or plain guid counts as the legacy UI;
            // the console guid alone still gets the site-server provider.
            if (hasManagementSuiteConsoleParameter
                && (hasManagementSuiteItemParameter || hasManagementSuiteGuidParam))
            {
                return new NSBreadCrumbProvider();
            }
            return new SiteServerBreadCrumbProvider();
        }

        protected override IList<TreeNodeId> GetPath()
        {
            string encodedPath = HttpContext.Current.Request.QueryString["sspath"];
            if(string.IsNullOrEmpty(encodedPath))
            {
                // this means there was no path specified for us, so we are to just
                // return a basic path with the root node
                TreeNodeId rootNode = new TreeNodeId(SiteServerTreeBuilder.EnterpriseNode, SiteServerTreeBuilder.TreeGuid);
                // With no path given, the trail is just the enterprise root node in the
                // site-server tree.
                return Converters.OneToList(rootNode);
            }

            try
            {
                Guid referenceTreeGuid = SiteServerTreeBuilder.TreeGuid;

                // Decoding throws on bad input, so the catch below turns any malformed path into
                // null.
                IList<Guid> guidPath = Escaping.DecodeGuidList(encodedPath, ParseErrorAction.ThrowException);
                List<TreeNodeId> nodePath = new List<TreeNodeId>(guidPath.Count);
                foreach (Guid nodeGuid in guidPath)
                {
                    // Once the settings node appears, it and every node after it resolve against
                    // the settings override tree; nodes before it stay in the site-server tree.
                    if (nodeGuid == SiteServerTreeBuilder.SettingsNode)
                    {
                        referenceTreeGuid = SiteServerTreeBuilder.SettingsOverrideTreeGuid;
                    }
                    nodePath.Add(new TreeNodeId(nodeGuid, referenceTreeGuid));
                }
                return nodePath;
            }
            catch
            {
                // the path was corrupted somehow. return null:
                // the request has been tampered with, null is the intended value
                // to represent a corrupted path.
                return null;
            }
        }

        protected override void OnPopulateBreadCrumbNode(BreadCrumbNode crumb, TreeBuilder treeBuilder, TreeNode node, IList<TreeNodeId> path)
        {
            // The full path of entity guids is passed on, so the target page can rebuild the same
            // trail.
            IList<Guid> guidPath = new List<TreeNodeId>(path).ConvertAll<Guid>(delegate(TreeNodeId nodeId) { return nodeId.EntityId; });

            string targetUrl = treeBuilder.GetNodeUrl(node.Id.EntityId);
            targetUrl = SiteServerTreeBuilder.AppendUrlInformation(targetUrl, guidPath);

            // The parent frame notification sits in try/catch so navigation still happens when no
            // parent defines breadCrumbClicked; both values are escaped for JavaScript because
            // they go inside quoted literals.
            crumb.ClientSideOnClick = string.Format(
                "try {{ parent.breadCrumbClicked('{0}'); }} catch (e) {{ }} window.location='{1}';",
                Escaping.Escape(Escaping.EncodeList(guidPath), EscapeFor.JavaScript),
                Escaping.Escape(targetUrl, EscapeFor.JavaScript));
        }
    }
}
