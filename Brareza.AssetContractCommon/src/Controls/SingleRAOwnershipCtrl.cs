using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.Resource;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.NS.Utilities;
using Brareza.Common;
using Brareza.NS.ResourceManagement;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Resource Association Pick Control
	/// </summary>
	[Guid("E37B60CE-ECCB-4dc5-B01D-487E7BB190E0")]
	public class SingleRAOwnershipCtrl : AssetSevenResourceAssociationPicker
	{
		protected class SingleRAOwnershipCtrlString : BrarezaResourceManager
		{
			public SingleRAOwnershipCtrlString() : base(typeof(SingleRAOwnershipCtrl)) { }
		}

		/// <summary>
		/// One resource manager is shared by every instance, created lazily on first use;
		/// concurrent first uses may each create one, and the last assignment wins.
		/// </summary>
		static SingleRAOwnershipCtrlString m_resMgr;
		SingleRAOwnershipCtrlString ResMgr
		{
			get
			{
				if (m_resMgr == null)
				{
					m_resMgr = new SingleRAOwnershipCtrlString();
				}
				return m_resMgr;
			}
		}

		
		GuidCollectionUnique m_pickerResourceAssociationTypes = new GuidCollectionUnique();


		
		public SingleRAOwnershipCtrl()
		{
			PickerCtrl = new AssetOwnershipResourcePickerCtrl();
		}


		public GuidCollectionUnique PickerResourceAssociationTypes
		{
			get { return m_pickerResourceAssociationTypes; }
			// The first listed type becomes ResourceAssociationType only when none is set yet, so
			// an explicitly set type is never overwritten by this setter.
			set
			{
				m_pickerResourceAssociationTypes = value;
				if(m_pickerResourceAssociationTypes.Count > 0 && ResourceAssociationType == null)
				{
					ResourceAssociationType assoctype = Item.GetItem(m_pickerResourceAssociationTypes[0]) as ResourceAssociationType;
					if (assoctype == null) {
						// Thrown when the first Guid does not resolve to a
						// ResourceAssociationType.
						throw new ArgumentNullException("Invalid resource association");
					}
					ResourceAssociationType = assoctype;
				}
			}
		}



		/// <summary>
		/// The picker's AssociationTypes must be set before base.CreateChildControls builds the
		/// child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.Style.Add("display", "block");
			// Controlling the Association Picker
			// Default, The Association picker allows one to edit any type of ResourceAssociation, controlling what, at minimum, the type of resources are dispalyed.
			// To get the Association Picker to update only a very specific type of ResourceAssociation, the following 
			//	will specify this specific type of ResourceAssociation to be updated
			if (PickerResourceAssociationTypes.Count != 0)
			{
				((AssetOwnershipResourcePickerCtrl)PickerCtrl).AssociationTypes = PickerResourceAssociationTypes;
			}
			else
			{
				// With no picker types given, ResourceAssociationType is required here; if it is
				// null, this line throws.
				GuidCollectionUnique assocTypes = new GuidCollectionUnique();
				assocTypes.Add(ResourceAssociationType.Guid);
				((AssetOwnershipResourcePickerCtrl)PickerCtrl).AssociationTypes  = assocTypes;
			}
			
			base.CreateChildControls();
		}





		public override string DisplayName { get { return ResMgr.GetString("ctrl_name"); } }
	}
}
