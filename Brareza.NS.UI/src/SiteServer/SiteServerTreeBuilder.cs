using System;
using System.Collections.Generic;
using Brareza.Common;

namespace Brareza.NS.UI.SiteServer
{
    /// <summary>
    /// The site-server tree as the site-server pages name it: the tree, its enterprise root and settings
    /// nodes, and the "sspath" query value that carries a page's node path. The enterprise and settings
    /// nodes are the first two nodes of the package-server settings path (PsUI); the two tree guids are new
    /// guids, as the product's values are not in the tree.
    /// </summary>
    public static class SiteServerTreeBuilder
    {
        public static readonly Guid TreeGuid = new Guid("c9817e16-3c83-40a0-a23f-07d3c734aed1");
        public static readonly Guid SettingsOverrideTreeGuid = new Guid("f26d19db-5873-4a54-90c8-bacf220272bf");
        public static readonly Guid EnterpriseNode = new Guid("d321cb4e-5f46-4180-b4e5-bc302cc1638c");
        public static readonly Guid SettingsNode = new Guid("7793f6b2-ac88-49fe-9b43-549b261f59f8");

        /// <summary>
        /// The url with the node path added as its "sspath" query value.
        /// </summary>
        public static string AppendUrlInformation(string url, IList<Guid> path)
        {
            string value = Escaping.Escape(Escaping.EncodeList(path), EscapeFor.QueryString);
            return url + (url.IndexOf('?') >= 0 ? "&" : "?") + "sspath=" + value;
        }
    }
}
