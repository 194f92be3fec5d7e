/*
 * Builds an XML response listing one or more item trees, each loaded from a tree GUID and a root
 * item GUID. The rootNodes and treeGuids query string parameters are comma-separated GUID lists
 * that are paired by position. When no root nodes are given, the four fixed folders from
 * AllRootFolders are used instead. Each pair is loaded through GenericItemTree.Load with the class
 * filter, the include and exclude interface filters, the required permissions and the empty-folder
 * flag from the query string. Each loaded tree is then serialized into the writer, with the web
 * security context held open for the whole loading loop.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.XmlHttp;
using System.Xml;
using System.Web;
using Brareza.DotNetLib.Text;
using Brareza.NS.Security;
using TextParsing = Brareza.Diagnostics.Utility.TextParsing;

namespace Brareza.TaskManagement.UI.XmlCallback
{
    [Guid("5c2a89da-2016-4601-afd1-9171575e8588")]
    public class GenericItemTreeCallback : BaseXmlXmlHttpCallback
    {
        /// <summary>
        /// Builds a new list on every access, so a caller that receives it, as WriteResponse does,
        /// can change it without affecting later calls.
        /// </summary>
        public static List<TreeAndItemPair> AllRootFolders
        {
            get
            {
                List<TreeAndItemPair> rootNodes
                    = new List<TreeAndItemPair>
                          {
                              new TreeAndItemPair(Trees.Tasks, new NSItemGuid("297171fd-395f-41d8-a482-ea4271bc9572")),
                              new TreeAndItemPair(Trees.Resources, new NSItemGuid("fec994ae-1787-44c2-b5ec-e94d210838c9")),
                              new TreeAndItemPair(Trees.Configuration, new NSItemGuid("5d9e00c1-146f-478b-a94d-ccbbe89e0347")),
                              new TreeAndItemPair(Trees.Reports, new NSItemGuid("4d4d03c6-cb51-4502-886f-13f756198b1b"))
                          };
                return rootNodes;
            }
        }

        /// <summary>
        /// Splits the named query string parameter on commas into GUIDs, keeping their order so
        /// positions line up between the rootNodes and treeGuids lists.
        /// </summary>
        protected Guid[] GetGuidSet(string param)
        {
            return TextParsing.ParseGuidListPlain(Request.QueryString[param], ',');
        }

        /// <summary>
        /// Wraps each raw Guid in the typed item GUID, keeping index i at index i so it still pairs
        /// with ConvertToTreeList's output.
        /// </summary>
        protected NSItemGuid[] ConvertToItemList(Guid[] list)
        {
            var itemList = new NSItemGuid[list.Length];
            for (int i = 0; i < list.Length; i++)
                itemList[i] = new NSItemGuid(list[i]);
            return itemList;
        }

        protected NSTreeGuid[] ConvertToTreeList(Guid[] list)
        {
            var treeList = new NSTreeGuid[list.Length];
            for (int i = 0; i < list.Length; i++)
                treeList[i] = new NSTreeGuid(list[i]);
            return treeList;
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
            // Both interface filters start as EmptyInterface and are replaced only when their
            // query string parameter is present.
            NSInterfaceGuid include = NSInterfaceGuid.EmptyInterface;
            NSInterfaceGuid exclude = NSInterfaceGuid.EmptyInterface;
            NSClassGuid classFilter = new NSClassGuid(Request.QueryString["classFilter"]);

            NSItemGuid[] rootNodes = ConvertToItemList(GetGuidSet("rootNodes"));
            NSTreeGuid[] treeGuids = ConvertToTreeList(GetGuidSet("treeGuids"));
            // bool.Parse throws when removeEmptyFolders is absent or is not "true" or "false", so
            // this parameter is required.
            bool removeEmptyFolders = bool.Parse(Request.QueryString["removeEmptyFolders"]);
            Guid[] requiredPermissions = GetGuidSet("requiredPermissions");

            if (Request.QueryString["includeInterface"] != null)
                include = new NSInterfaceGuid(Request.QueryString["includeInterface"]);
            if (Request.QueryString["excludeInterface"] != null)
                exclude = new NSInterfaceGuid(Request.QueryString["excludeInterface"]);
            List<TreeAndItemPair> guidList = new List<TreeAndItemPair>();
            // Root nodes and trees are paired by index, so the counts must match; for example, two
            // root nodes with one tree GUID throws before anything is loaded, while zero of each
            // passes and falls back to all root folders.
            if (rootNodes.Length != treeGuids.Length)
                throw new Exception("A tree guid must be specified for each root node guid");

            if (rootNodes.Length == 0)
            {
                guidList = AllRootFolders;
            }
            else
            {
                for (int i = 0; i < rootNodes.Length; i++)
                    guidList.Add(new TreeAndItemPair(treeGuids[i], rootNodes[i]));
            }

            // The context is set before the first Load and released in the finally block, so it is
            // freed even if a Load call or ToXml throws partway through the list.
            SecurityContextManager.SetWebContextData(HttpContext.Current.Request);
            try
            {
                for (int i = 0; i < guidList.Count; i++)
                {
                    BrarezaItemTreeNode tree = GenericItemTree.Load(guidList[i].TreeGuid, Request.RawUrl, classFilter, include, exclude, guidList[i].ItemGuid, requiredPermissions, removeEmptyFolders, false, true);
                    // A null tree adds nothing to the output; the remaining trees are still
                    // written in pair order.
                    if (tree != null)
                        tree.ToXml(wr);
                }
            }
            finally
            {
                SecurityContextManager.FreeContextData();
            }
        }


    }

}
