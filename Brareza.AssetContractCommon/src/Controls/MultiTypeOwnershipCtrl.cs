using System;
using System.Resources;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.Common;
using Brareza.Resource;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.AssetContractCommon.Controls.EditControls;
using System.Runtime.InteropServices;
namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// This control is a subclass of the Meta Association Ownership Control, with added functionality and checks. 
    /// This control ensures that all owners that are selected are of the one single type.
    ///</summary>
    [Guid("dedb570e-4a1a-4579-89ad-0b5c0852c67d")]
    public class MultiTypeOwnershipCtrl : MetaAssociationOwnershipCtrl, INamingContainer
    {
        MultiTypeOwnershipCtrlStrings m_resMgr = null;
        private MultiTypeOwnershipCtrlStrings ResMgr
        {
            get
            {
                if (this.m_resMgr == null)
                {
                    this.m_resMgr = new MultiTypeOwnershipCtrlStrings();
                }
                return this.m_resMgr;
            }
        }
        [Guid("f8d60fa2-45f3-41de-8b4e-19907d4705a2")]
        protected class MultiTypeOwnershipCtrlStrings : BrarezaResourceManager
        {
            public MultiTypeOwnershipCtrlStrings() :
                base(typeof(MultiTypeOwnershipCtrl)) { }
            public string ErrMsgValidatingOwners
            {
                get { return GetString("Err_Msg_Validating_Owners"); }
            }
        }
        /// <summary>
        /// Save, but first validates that only one (and thus all) owners selected are of the same type.
        ///</summary>
        public override void saveAttribValues(DataTable dataTable)
        {
            // The base save commits associations before this check runs, so mixed owner types are
            // reported only after that commit.
            base.saveAttribValues(dataTable);
            ValidateOneOwnerType();
        }
        ///<summary>
        /// Method to validate that all owners are of the same ResourceType.
        ///</summary>
        protected void ValidateOneOwnerType()
        {
            DataTable gridDT = GridControl.GridDataValues;
            if (gridDT.Rows.Count > 0)
            {
                // Every owner is compared with the first row's type; an owner that is not a
                // ResourceItem makes so null and the property access throws.
                Guid FirstGuid = new Guid(gridDT.Rows[0]["Owner"].ToString());
                ResourceItem so = Item.GetItem(FirstGuid) as ResourceItem;
                Guid FirstResType = so.ResourceTypeGuid;
                for (int row = 1; row < gridDT.Rows.Count; row++)
                {
                    so = Item.GetItem(new Guid(gridDT.Rows[row]["Owner"].ToString())) as ResourceItem;
                    if (FirstResType != so.ResourceTypeGuid)
                    {
                        throw new Exception(ResourceDataClass.Name + ResMgr.ErrMsgValidatingOwners);
                    }
                }
            }
        }
    }
}
