/*
 * Edits a task parameter that lists which hierarchy types to synchronize, shown as three check
 * boxes for cost center, department and location. InitializeParameterEdit must run first, because
 * it loads the display type converter that both ParameterValue accessors use and seeds the boxes
 * from the parameter default. Reading ParameterValue gathers the type guids of the checked boxes
 * into a set and converts it. Setting it converts the incoming set or collection to a
 * GuidCollection and checks the matching boxes. Before render, each box gets a client click
 * handler that marks the page dirty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.NS.ItemManagement;

using Brareza.AssetContractCommon.Operation.PresentationAttributes;
using Brareza.TaskManagement.UI;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General;
using System.Reflection;
using System.Runtime.InteropServices;

using Brareza.Common.Collections.Generic;

using Brareza.Common;
namespace Brareza.AssetContractCommon.Operation.Controls
{
    [Guid("df0b0e05-c9a5-4e52-93c1-a4f4fd13f815")]
    public class SynchronizeHierarchyCollectionTypeControl : CompositeControl, ITaskParameterEditCtrlAsset
    {

        private CheckBox checkCCenter = new CheckBox();
        private CheckBox checkDepartment = new CheckBox();
        private CheckBox checkLocation = new CheckBox();
        private Guid stringGuid;
        /// <summary>
        /// Converter item loaded in InitializeParameterEdit and null until then, so reading or
        /// setting ParameterValue needs that call to have run first.
        /// </summary>
        private BasePropertyDisplayType m_displayType;
        private BrarezaResourceManager m_resMgr;

        /// <summary>
        /// Created on first use for the type that declares this getter, found through reflection,
        /// so GetString looks up that type's resources.
        /// </summary>
        private BrarezaResourceManager resMgr
        {
            get
            {
                if (m_resMgr == null)
                {
                    m_resMgr = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
                }
                return m_resMgr;
            }
        }

        /// <summary>
        /// Labels come from resource keys, and the boxes are added in cost center, department,
        /// location order, which is the order they render in.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            checkCCenter.Text = resMgr.GetString("costcenter");
            checkDepartment.Text = resMgr.GetString("department");
            checkLocation.Text = resMgr.GetString("location");

            this.Controls.Add(checkCCenter);
            this.Controls.Add(checkDepartment);
            this.Controls.Add(checkLocation);
        }

        private string m_ctrlName;

        public string CtrlName
        {
            get { return m_ctrlName; }
            set { m_ctrlName = value; }
        }

        /// <summary>
        /// Does nothing unless the attribute is an InputParamPresentationAttribute. That same
        /// attribute is then cast to IDisplayTypeConverterAttribute, whose converter guid names the
        /// display type item to load.
        /// </summary>
        public void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            if (paramEditAttr is InputParamPresentationAttribute)
            {
                InputParamPresentationAttribute presentationInfo = paramEditAttr as InputParamPresentationAttribute;
                IDisplayTypeConverterAttribute displayTypeConverterAttr = paramEditAttr as IDisplayTypeConverterAttribute;
                m_displayType = Item.GetItem(displayTypeConverterAttr.DisplayTypeConverter) as BasePropertyDisplayType;
                stringGuid = presentationInfo.StringGuid;

                //this ensures that the control tree changes are made before the call to render and such is done.
                this.EnsureChildControls();

                // A null default leaves all three boxes unchecked.
                if (info.DefaultValue != null)
                {
                    ParameterValue = info.DefaultValue;
                }
            }
        }

        public object ParameterValue
        {
            get
            {
                // The set keeps each guid once. For example, with only Department checked the set
                // holds just the department type guid before conversion.
                Set<Guid> knownTypeGuids = new Set<Guid>();

                if (checkCCenter.Checked == true)
                {
                    knownTypeGuids.Add(GeneralConstants.constCostCenterTypeGuid);
                }
                if (checkDepartment.Checked == true)
                {
                    knownTypeGuids.Add(GeneralConstants.constDepartmentTypeGuid);
                }
                if (checkLocation.Checked == true)
                {
                    knownTypeGuids.Add(GeneralConstants.constLocationTypeGuid);
                }
                return m_displayType.Convert(knownTypeGuids);
            }
            // The setter only checks boxes and never unchecks them, so a guid absent from the
            // value leaves its box as it was. A null value, or a value of any type other than
            // Set<Guid> or GuidCollection, changes nothing.
            set
            {
                //this ensures that the control tree changes are made before the call to render and such is done.
                this.EnsureChildControls();

                if (value != null)
                {
                    if (value is Set<Guid> || value is GuidCollection)
                    {
                        // The converter result is cast to GuidCollection, so a converter that
                        // returns another type makes this cast throw.
                        GuidCollection hierarchiesToSynchronizeCol = (GuidCollection)m_displayType.Convert(value);

                        foreach (Guid aGuid in hierarchiesToSynchronizeCol)
                        {
                            if (GeneralConstants.constCostCenterTypeGuid == aGuid)
                            {
                                checkCCenter.Checked = true;
                            }

                            if (GeneralConstants.constDepartmentTypeGuid == aGuid)
                            {
                                checkDepartment.Checked = true;
                            }

                            if (GeneralConstants.constLocationTypeGuid == aGuid)
                            {
                                checkLocation.Checked = true;
                            }
                        }
                    }
                }
            }
        }

        public void Validate()
        {
        }

        /// <summary>
        /// Handlers are added at prerender so each render carries them; the script calls setDirty
        /// on m_basePageDirtyCtrl, which must exist on the client page.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            checkCCenter.Attributes.Add("onclick", "m_basePageDirtyCtrl.setDirty();");
            checkLocation.Attributes.Add("onclick", "m_basePageDirtyCtrl.setDirty();");
            checkDepartment.Attributes.Add("onclick", "m_basePageDirtyCtrl.setDirty();");
        }

    }
}
