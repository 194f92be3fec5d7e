/*
 * Defines the package resource item, which carries a settings bit set, a file name and a layer
 * Guid alongside the base package data. OnFromXml and OnToXml round-trip these three values as
 * children of an SVPackage element written after the base XML. GetUrl builds the package page
 * address for create, summary or other views. OnGetCurrentContextMenu adjusts the base menu: it
 * adds Clone for users holding the create-package privilege and drops Rename or Delete depending
 * on the arguments.
 */
using System;
using System.Collections;
using System.Xml;
using System.Runtime.InteropServices;
using System.Text;

using Brareza.NS.UI;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems;
using Brareza.Resource;

using Brareza.SV.Constants;
using Brareza.SV.Tasks;
using Brareza.SV.Utilities;
using Brareza.Common;
using Brareza.NS.Logging;

namespace Brareza.SV.Resources
{
    [GuidAttribute("233C8960-8CB8-48E9-ABCF-147F8CD5BBE9")]
    [Serializable()]
    public class SVPackage : PackageItem
    {
        #region Fields
		/// <summary>
		/// Wraps this type's resources with a fallback to the assembly's GlobalResources set; here
		/// it supplies the Clone menu label.
		/// </summary>
		protected ResourceManagerEx sv_ResMgr = new ResourceManagerEx(typeof(SVPackage));

        private SVSettings m_Settings;
        private bool m_FSLFileChanged;
        protected string m_SVFileName;
        private Guid m_SVLayerGuid;
        #endregion


        public bool FSLFileChanged
        {
            get { return m_FSLFileChanged; }
            set { m_FSLFileChanged = value; }
        }

        /// <summary>
        /// Gets / sets the Settings for the SVPackage 
        /// </summary>
        public SVSettings Settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }

        /// <summary>
        /// Gets / sets the SV layer guid for the SVPackage 
        /// </summary>
        public Guid SVLayerGuid
        {
            get { return m_SVLayerGuid; }
            set { m_SVLayerGuid = value; }
        }

        /// <summary>
        /// Gets / sets the SV file name for the SVPackage 
        /// </summary>
        public string SVFileName
        {
            get { return m_SVFileName; }
            set { m_SVFileName = value; }
        }	

        public SVPackage()
        {
            // Every new package carries the resource type Guid that SVPackageFolder checks against
            // the create-package privilege; Version starts empty.
            ResourceTypeGuid = Guids.resouceTypeItemSVPackage;
            Version = "";
        }

        /// <summary>
        /// Adds a default TreeGuid to args when absent, writing into the caller's table; the
        /// default string equals Guids.PackageTreeGuid.
        /// </summary>
        public override string GetUrl(Hashtable args)
        {
            //if treeGuid is not passed in 
            if (!args.Contains("TreeGuid"))
            {
                //then add it
                args.Add("TreeGuid", "0136c3e7-1502-4c08-8d80-3f5c1787eb75");
            }

            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append("/Brareza/Brareza.SV.Web/SVPackageUI.aspx?");

            // Create view: the page gets the view type, the target folder from args["folderGuid"]
            // and the tree, and no item Guid is written.
            if (ResourceViews.IsViewType_Create(args))
            {
                stringBuilder.AppendFormat("{0}={1}", ResourceViews.ViewType, ResourceViews.ViewType_Create);
                stringBuilder.AppendFormat("&folderGuid={0}", (string)args["folderGuid"]);
                stringBuilder.AppendFormat("&TreeGuid={0}", args["TreeGuid"]);
            }
            else if (ResourceViews.IsViewType_Summary(args))
            {
                // Summary view: item Guid first, then the view type and the tree.
                stringBuilder.AppendFormat("Guid={0}", Guid.ToString());
                stringBuilder.AppendFormat("&{0}={1}", ResourceViews.ViewType, ResourceViews.ViewType_Summary);
                stringBuilder.AppendFormat("&TreeGuid={0}", args["TreeGuid"]);
            }
            else
            {
                // Any other view opens the item by Guid and passes through edit, tab and
                // programGuid when present, so args holding edit=true gives "Guid=<g>&edit=true";
                // TreeGuid is not added here, and each passed value must be a string or the cast
                // throws.
                stringBuilder.AppendFormat("Guid={0}", Guid.ToString());

                if (args != null)
                {
                    if (args.Contains("edit"))
                    {
                        stringBuilder.AppendFormat("&edit={0}", (string)args["edit"]);
                    }

                    if (args.Contains("tab"))
                    {
                        stringBuilder.AppendFormat("&tab={0}", (string)args["tab"]);
                    }

                    if (args.Contains("programGuid"))
                    {
                        stringBuilder.AppendFormat("&programGuid={0}", (string)args["programGuid"]);
                    }
                }
            }

            return stringBuilder.ToString();
        }


        /// <summary>
        /// A console Guid equal to Guid.Empty's string form clears the menu; any other value keeps
        /// the base menu and edits it.
        /// </summary>
        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            PrivilegeCollection userPrivileges = PrivilegePermission.GetEffectivePrivileges();
            string consoleGuid = (string)args["ConsoleGuid"];

            if (consoleGuid != Guid.Empty.ToString())
            {
                base.OnGetCurrentContextMenu(args, contextMenu);

                //get the guid for the custom clone item
                Guid guidClone = new Guid("6274806F-11AD-4c4c-993D-946E49CF2842");

                // IndexOf returns -1 when an entry is absent; these two positions decide where
                // Clone is inserted.
                int intindexTemp1 = contextMenu.Items.IndexOf(Brareza.Resource.ResourceItem.ResourceManagerContextMenuGuid);
                int intindexTemp2 = contextMenu.Items.IndexOf(Brareza.Resource.ResourceItem.DeleteContextMenuGuid);

                int insertionIndex;

                // Neither entry present: Clone goes first. Only the resource-manager entry, at say
                // 3: Clone goes to 5. Delete present, at say 4: Clone goes right after it at 5,
                // whatever the other index is.
                if (intindexTemp2.Equals(-1) && intindexTemp1.Equals(-1))
                {
                    insertionIndex = 0;
                }
                else if (intindexTemp2.Equals(-1) && !intindexTemp1.Equals(-1))
                {
                    insertionIndex = intindexTemp1 + 2;
                }
                else
                {
                    insertionIndex = intindexTemp2 + 1;
                }

                // Clone links to the shared clone page with this item's Guid and name URL-escaped,
                // and it appears only for holders of the create-package privilege read at the top.
                if (userPrivileges.Contains(Guids.guidCreatePackagePrivilege))
                {
                    contextMenu.Items.Insert(insertionIndex, new ContextMenuItem(guidClone, sv_ResMgr.GetString("Clone"), string.Format("/Brareza/NS/Admin/Menu%20Items/CloneItem.aspx?TargetGuid={0}&TargetName={1}", UIUtilities.EscapeForUrl(this.Guid.ToString("D")), UIUtilities.EscapeForUrl(Name)), ContextMenuItemTarget.Resource, true));
                }
                // Any viewType argument removes Rename.
                if (args.Contains("viewType"))
                {
                    contextMenu.Items.Remove(Brareza.Resource.ResourceItem.RenameContextMenuGuid);
                }

                // A missing ConsoleGuid reads as null, which differs from the empty-Guid string,
                // so the menu is still built but loses Delete.
                if (!args.Contains("ConsoleGuid"))
                {
                    contextMenu.Items.Remove(Brareza.Resource.ResourceItem.DeleteContextMenuGuid);
                }
            }
            else
            {
                contextMenu.Items.Clear();
            }
        }

        /// <summary>
        /// Reads the xml in for the SV Package
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            // Settings must be present as an integer, because int.Parse throws on the empty
            // default; OR-ing with None leaves the parsed value unchanged, so 5 gives
            // (SVSettings)5.
            int intTemp = int.Parse(XmlUtils.GetXmlNodeText(itemNode, "//SVPackage/Settings", ""));
            Settings = SVSettings.None;
            Settings = Settings | (SVSettings)intTemp;

            SVFileName = XmlUtils.GetXmlNodeText(itemNode, "//SVPackage/SVFileName", "");

            // A missing layer Guid reads as Guid.Empty, and a missing file name reads as an empty
            // string.
            SVLayerGuid = XmlUtils.GetXmlNodeGuid(itemNode, "//SVPackage/SVLayerGuid", Guid.Empty);
        }

        /// <summary>
        /// Creates the xml for the SVPackage and writes it out
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            xmlBuilder.WriteStartElement("SVPackage");

            // Settings is written as its integer value and the layer Guid in hyphenated form,
            // which is what OnFromXml parses back.
            xmlBuilder.WriteElementString("Settings", ((Int32)Settings).ToString());
            xmlBuilder.WriteElementString("SVFileName", SVFileName);
            xmlBuilder.WriteElementString("SVLayerGuid", SVLayerGuid.ToString("D"));

            xmlBuilder.WriteEndElement();
        }
    }
}
