using System;
using System.Data.SqlClient;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Common;
using Brareza.NS.UI;
using Brareza.Resource;
using Brareza.TaskManagement.Common;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
    /// resource picker control whose picker resource types are taken from the configured association types
	/// </summary>
	public class AssetOwnershipResourcePickerCtrl : AssetSevenResourcePickerCtrl
	{
		#region PROPERTIES
        /// <summary>
        /// The name of the function that can be called to open the modal dialog
        /// Note that before referencing the popup modal opener function, you must
        /// call this.EnsureChildControls().
        /// </summary>
        public string DialogOpenScriptFunctionName
        {
            // Child controls are ensured first so ClientID, which the name is built from, is
            // settled before it is used.
            get { EnsureChildControls(); return GetDialogOpenScriptFunctionName(); }
        }

        /// <summary>
        /// helper function to get script function name
        /// </summary>
        /// <returns></returns>
        private string GetDialogOpenScriptFunctionName()
        {
            // Example: a control with ClientID "ctl00_picker" yields "ctl00_picker_OpenModal".
            return string.Format("{0}_OpenModal", ClientID);
        }
        private GuidCollectionUnique m_AssociationTypes;
        /// <summary>
        /// GuidCollectionUnique  AssociationTypes
        /// </summary>
        public GuidCollectionUnique AssociationTypes
        {
            get
            {
                return m_AssociationTypes;
            }
            set
            {
                m_AssociationTypes = value;
            }
        }

        private Set<Guid> m_ResourceTypeGuids;
        #endregion

        /// <summary>
        /// overrides pickertypes with types from associations
        /// </summary>
        protected override void CreateChildControls()
        {
            // The picker types must be set before the base builds its children, which use
            // PickerResourceTypes.
            PickerResourceTypes = GetResourceTypesFromAssociations();
            base.CreateChildControls();
        }

        /// <summary>
        /// GetResourceTypesFromAssociations
        /// </summary>
        /// <returns></returns>
        protected GuidCollection GetResourceTypesFromAssociations()
        {
            // Returns an empty collection when no association types are set, rather than null.
            GuidCollection associationTypes = new GuidCollection();

            // add resource types
            if (AssociationTypes != null)
            {
                ResourceAssociationType assoc;
                foreach (Guid type in AssociationTypes)
                {
                    // Each guid must identify a ResourceAssociationType item; any other item type
                    // fails the cast with an exception.
                    assoc = (ResourceAssociationType)Brareza.NS.ItemManagement.Item.GetItem(type);
                    // Several associations with the same child type add that type more than once,
                    // because GuidCollection is not the unique variant.
                    associationTypes.Add(assoc.ChildResourceType);
                }
            }
            return associationTypes;
        }
        /// <summary>
        /// saves state to viewstate
        /// </summary>
        /// <returns></returns>
        protected override object SaveViewState()
		{
			// Stored in ViewState before base.SaveViewState so it is included in the state the
			// base returns.
			this.ViewState["ResourceAssociationTypesGuid"] = m_AssociationTypes;
			return base.SaveViewState ();
		}
        /// <summary>
        /// loads state
        /// </summary>
        /// <param name="savedState"></param>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState (savedState);
			// Read only after base.LoadViewState has restored ViewState; it is null if no types
			// were saved.
			m_AssociationTypes =
				(GuidCollectionUnique)this.ViewState["ResourceAssociationTypesGuid"];
		}
	}
}
