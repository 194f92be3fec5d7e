/*
 * Wraps the multi-type ownership grid control as a task parameter editor whose value is a
 * DataTable of ownership rows. CreateChildControls binds the grid to the ownership data class
 * before the base class builds it, and then data-binds. ParameterValue reads the grid's current
 * rows out and hands assigned tables to AttribValues. Validate checks those rows against the
 * ownership-percentage rule and the global ownership style. OnLoad registers the client scripts
 * that mark the page dirty when ownership values are recalculated on the client.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Data.SqlClient;


using Brareza.AssetContractCommon.Controls;

using Brareza.AssetContractCommon.Settings;
using Brareza.AssetContractCommon.Utilities;

using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;

using Brareza.Resource;

using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.AssetContractCommon.Operation.PresentationAttributes;

namespace Brareza.AssetContractCommon.Operation.Controls
{
    [Guid("c2e83790-52f3-460c-8804-526b64ff1153")]
    public class MultiTypeOwnershipCtrlForTask : MultiTypeOwnershipCtrl, ITaskParameterEditCtrlAsset
    {
        private string ctrlName = string.Empty;

        private BrarezaResourceManager m_resMgr = null;
        /// <summary>
        /// Created on first use. The ReflectedType of the running getter is
        /// MultiTypeOwnershipCtrlForTask, so messages come from this class's resources.
        /// </summary>
        private BrarezaResourceManager ResMgr
        {
            get
            {
                if (null == m_resMgr)
                {
                    m_resMgr = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
                }
                return m_resMgr;
            }
        }

        private Guid m_StringGUid = Guid.Empty;
        /// <summary>
        /// String-table key copied from the presentation attribute in InitializeParameterEdit.
        /// </summary>
        public Guid StringGuid
        {
            get
            {
                return m_StringGUid;
            }
            set
            {
                m_StringGUid = value;
            }
        }

        #region ITaskParameterEditCtrl Members

        public string CtrlName
        {
            get
            {
                return ctrlName;
            }
            set
            {
                ctrlName = value;
            }
        }

        /// <summary>
        /// Nothing is set unless the attribute is an InputParamPresentationAttribute. A null
        /// default value leaves the grid's values as they are.
        /// </summary>
        public void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            if (paramEditAttr is InputParamPresentationAttribute)
            {
                InputParamPresentationAttribute attribute = paramEditAttr as InputParamPresentationAttribute;

                this.StringGuid = attribute.StringGuid;

                if (null != info.DefaultValue)
                {
                    this.ParameterValue = info.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Hides the base class ParameterValue, so callers typed as this class or as the task
        /// interface get the grid table rather than the base value.
        /// </summary>
        public new object ParameterValue
        {
            get
            {
                EnsureChildControls();
                // Child controls are ensured first so the grid exists; its table is returned under
                // the fixed name "tempXML".
                DataTable dataTableParam = this.GridControl.GridDataValues;
                dataTableParam.TableName = "tempXML";

                return dataTableParam;
            }

            set
            {
                if (value != null)
                {
                    // A non-null value that is not a DataTable becomes null through the as cast,
                    // so AttribValues is then set to null.
                    this.AttribValues = value as DataTable;
                }
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure throws a ParameterValidationException with a
        /// localized message. Incomplete ownership percentages are checked first; then, under the
        /// single ownership style, more than one row fails. For example, two rows whose percentages
        /// are complete still fail when the style is single.
        /// </summary>
        public void Validate()
        {
            //First, check for unfinished resources
            if (!OwnershipHelper.IsOwnershipPercentageComplete((DataTable)this.ParameterValue))
            {
                throw new ParameterValidationException(ResMgr.GetString("tot_percent_complete"));
            }

            AssetContractGlobalSettings assetGlobalSetting = Item.GetItem<AssetContractGlobalSettings>(AssetContractCommonConstants.AssetContractGlobalSettingsItemGuid, ItemLoadFlags.NoCache);

            if (assetGlobalSetting.OwnershipStyle == AssetContractGlobalSettings.OWNERSHIP_STYLE.single && ((DataTable)this.ParameterValue).Rows.Count > 1)
            {
                throw new ParameterValidationException(ResMgr.GetString("single_ownership"));
            }
        }

        #endregion

        #region IDataClassRendering Members

        protected override void CreateChildControls()
        {
            EditableResourceDataClass ownershipDataClass = Item.GetItem<EditableResourceDataClass>(GeneralConstants.constOwnershipDataClassGuid);
            // The data class is assigned before base.CreateChildControls so the base class builds
            // the grid from it.
            this.ResourceDataClass = ownershipDataClass;

            // Prefixes the ID, turning "owner" into "multiRowDCowner".
            base.ID = "multiRowDC" + base.ID;

            base.CreateChildControls();

            //Databind the component
            DataBind();
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // add scripts and style sheets
            //use singleton, since we won't do this for each instance of Asset Ownership control
            string dirtyScript = @"function PageDirtyCtrl_SetDirty(dirty)
			                    {{
                                    m_basePageDirtyCtrl.setDirty( );
                                }}";
            // Registering under this type and the key "pDirty" puts the block on the page once,
            // however many instances of the control the page holds.
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(MultiTypeOwnershipCtrlForTask), "pDirty", dirtyScript, true/*addScriptTags*/);

            //The file below has the double click and the ownership calculation implementations for the 
            //asset ownrship controls
            this.Page.ClientScript.RegisterClientScriptInclude("RDED_Functions", "/Brareza/AssetContractCommon/Include/EditCreateResource.js");

            // Client-side recalculation marks the page dirty and returns true.
            CalcClientSideScript = "PageDirtyCtrl_SetDirty(true);return true;";
        }
    }
}
