/*
 * Builds the right-click menu for a folder of virtual software tasks. The inherited menu is kept,
 * except that the second entry of its folder submenu is removed. A wizard submenu is then
 * appended, with two items that open the simple or the advanced wizard for this folder.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.ItemActions;
using Brareza.NS;
using Brareza.SV.Constants;
using Brareza.SV.Resources;
using System.Text;

namespace Brareza.SV.Tasks
{	
	[Serializable, Guid("D72482C9-0190-476F-BBEF-D23E1219B8BB")]
    public class SVTaskFolder : PresentationFolder
    {
        protected ResourceManagerEx rm = new ResourceManagerEx(typeof(SVTaskFolder));

        public SVTaskFolder()
        {
        }		

        protected override void OnGetCurrentContextMenu(System.Collections.Hashtable args, ContextMenu contextMenu)
        {
            try
            {
				base.OnGetCurrentContextMenu (args, contextMenu);				
                ContextMenu cm = contextMenu.FindMenu(PresentationFolderContextMenuGuid);
                // Index 1 is the second entry. If the submenu has fewer than two entries, this
                // throws, the catch below discards the error, and the wizard submenu is never
                // added.
                cm.Items.RemoveAt(1);
                ContextMenu newSwTaskMenu = new ContextMenu(Guids.SVWizardContextMenuGuid, rm.GetString("SVWizardContextMenu"), true);
                contextMenu.Items.Add(newSwTaskMenu);
                // Both wizard links carry this folder's Guid in "D" form, hyphenated with no
                // braces, so each link names the folder it was opened from.
                newSwTaskMenu.Items.Add(new ContextMenuItem(Brareza.SV.Constants.Guids.SVSimplWizardMenuItem, rm.GetString("Simple"), Constants.Constants.strSimpleWiz + "&FolderGuid=" + Guid.ToString("D"), ContextMenuItemTarget.None, true));
                newSwTaskMenu.Items.Add(new ContextMenuItem(Guids.SVAdvWizardMenuItem, rm.GetString("Advanced"), Constants.Constants.strAdvancedWiz + "&FolderGuid=" + Guid.ToString("D"), ContextMenuItemTarget.None, true));
            }
            catch(Exception e)
            {
                string strMessage = e.Message;
                
            }
        }
    }
}
