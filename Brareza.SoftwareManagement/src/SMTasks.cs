/*
 * Declares the SMTasks item type under a fixed COM Guid, whose XML reading, XML writing and
 * context-menu hooks each pass straight to the Item base.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;



namespace Brareza.SoftwareManagement
{
    [Guid("08da3fdd-6c7d-4745-a478-d460996dbe17")]
    public class SMTasks : Item
    {
        /// <summary>
        /// Each override defers wholly to Item, so behavior matches the base class.
        /// </summary>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
        }

        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            base.OnGetCurrentContextMenu(args, contextMenu);
        }

    }

}
