/*
 * Abstract base for policy items whose single enabled flag drives their behaviour. The flag keeps
 * any scheduling state in step, picks the tree icon, and decides whether the enable/disable menu
 * entry survives hierarchy rules. Clones always start disabled. XML reading and writing defer to
 * the base class, and legacy XML is refused.
 */
using System;
using System.Collections;

using Brareza.NS.ItemManagement;
using System.Xml;



namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// Base class for policies that can be enabled or disabled.
	/// </summary>
	[Serializable(), System.Runtime.InteropServices.Guid("10B9F151-82D6-4e00-BFD8-3C75C1DF8BDD")]
	public abstract class Policy : PresentationManagementItem, IItemActive, IItemHierarchyEditable
	{
		/// <summary>
		/// False after construction and again after OnClone.
		/// </summary>
		protected bool m_bIsEnabled;

		public Policy() : base()
		{
			m_bIsEnabled  = false;
		}

		#region Properties
		[HierarchyEditable("Enabled")]
		public virtual bool Enabled
		{
			get	{ return m_bIsEnabled; }
			set
			{
				m_bIsEnabled = value;
				// When the item also implements IItemScheduling, ScheduleEnabled follows Enabled.
				// The value is compared first, so the schedule setter runs only on a real change;
				// for example, setting true while ScheduleEnabled is false sets it to true.
				IItemScheduling currentAsSchedule = this as IItemScheduling;
				  if(currentAsSchedule != null)
				  {
					  if((currentAsSchedule.ScheduleEnabled != value))
						  currentAsSchedule.ScheduleEnabled = value;
				  }
			}
		}
		#endregion


		#region Context Menu
		public override ContextMenu GetCurrentContextMenu(Hashtable args)
		{
			ContextMenu contextMenu = base.GetCurrentContextMenu(args);

			if(ItemHelper.IsHierarchyManaged(this))
            {
                if( this != null )
                {
                    // The enable/disable entry is removed only when the item is hierarchy-managed
                    // and its "Enabled" property is not editable there.
                    if( ! ItemHelper.IsHierarchyEditablePropertyEnabled(this, "Enabled" ))
                    {
                        contextMenu.PurgeUnwantedMenuItem(Item.ItemEnableDisableContextMenuGuid);
                    }
                }
            }
			return contextMenu;
		}
		#endregion

		#region Overrides
		protected override string OnGetTreeNodeImage(TreeNodeImage image)
		{
			if(this.Enabled)
                return "/Brareza/images/icn20Tasks.gif";
			else
				return "/Brareza/images/icn20Tasks-disabled.gif";
		}

		protected override void OnClone()
		{
			base.OnClone ();
			// Runs after base.OnClone, so the copy comes out disabled whatever the source's state.
			m_bIsEnabled = false;
		}

		protected override void OnToXml (XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);
		}

		protected override void OnFromXml(XmlNode itemElem)
		{
			 base.OnFromXml(itemElem);
		}

        /// <summary>
        /// Legacy Item xml is no longer supported.  This function now throws an exception.
        /// </summary>
        /// <param name="itemNode"></param>
        [Obsolete("5_5 item xml is not supported. This function has been changed to throw an exception.")]
		protected override void OnFromLegacyXml( XmlNode itemNode )
		{
            // Always throws, so any path into legacy loading fails here.
            throw new NotSupportedException("5_5 item xml is not supported.");
		}

		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
		{
			base.OnGetCurrentContextMenu(args, contextMenu);
			
			// For browsers that are not fully supported, the open-in-new-window entry is dropped,
			// and the loop stops at the first match.
			if(!ItemPresentationHelper.IsFullSupportBrowser(args))
			{
				foreach(ContextMenuItem menuItem in contextMenu.Items)
				{
					if(menuItem.Guid == Item.ItemOpenInNewWindowContextMenuGuid)
					{
						contextMenu.Items.Remove(menuItem);
						break;
					}
				}
			}
		}
		#endregion

	}
}
