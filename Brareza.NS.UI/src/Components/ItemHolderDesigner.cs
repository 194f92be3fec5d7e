using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;
using System.ComponentModel;
using System.Drawing.Design;

namespace Brareza.NS.UI.Components
{
	/// <summary>
	/// Designer for the ItemHolder control.
	/// </summary>
	public class ItemHolderDesigner : ControlDesigner
	{

		/// <summary>
		/// Cached descriptor for DesignItemGuid, looked up lazily by both the setter and
		/// PreFilterProperties so that change notifications and the property grid use the same
		/// descriptor.
		/// </summary>
		PropertyDescriptor m_pdDesignItemGuid = null;
		/// <summary>
		/// Guid.Empty means no item is chosen; the setter then leaves ItemHolder.Item as it was.
		/// </summary>
		Guid m_guidDesignItem = Guid.Empty;

		protected ItemHolder ItemHolder
		{
			get { return Component as ItemHolder; }
		}

		public ItemHolderDesigner()
		{

		}

		[Category("Design")]
		[DesignOnly(true)]
		[Description("Items for this component")]
		[Editor(typeof(UITypeEditors.ItemGuidEditor),typeof(UITypeEditor))]
		public Guid DesignItemGuid
		{
			get
			{
				return m_guidDesignItem;
			}
			set
			{
				if ( m_pdDesignItemGuid == null )
				{
					PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this);
					m_pdDesignItemGuid = pdc["DesignItemGuid"];
				}

				// The change is announced before the field is written, and the old and new values
				// are reported afterwards, so the design host can track the edit.
				RaiseComponentChanging(m_pdDesignItemGuid);

				Guid guidOld = m_guidDesignItem;
				m_guidDesignItem = value;

				// Any failure to load or assign the item is swallowed; the new Guid stays stored
				// and the change is still announced.
				try
				{

					if ( m_guidDesignItem != Guid.Empty )
					{
						// Load the item
						ItemManagement.IItem item = ((ItemManagement.IItem) ItemManagement.Item.GetItem(m_guidDesignItem));

						// Set the control's item
						ItemHolder.Item = item;
					}
				}
				catch
				{
					// Designer does not create
				}

				RaiseComponentChanged(m_pdDesignItemGuid,guidOld,m_guidDesignItem);
			}
		}

		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties (properties);

			if ( m_pdDesignItemGuid == null )
			{
				PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this);
				m_pdDesignItemGuid = pdc["DesignItemGuid"];
			}

			// Adds the designer-only property to the property grid alongside the control's own
			// properties.
			properties.Add("DesignItemGuid",m_pdDesignItemGuid);
		}

		public override string GetDesignTimeHtml()
		{
			return CreatePlaceHolderDesignTimeHtml("Item Holder");
		}



	}
}
