/*
 * A composite control that edits a task parameter holding one or more resource guids through a
 * resource picker, shown with a label and a delete button in a one-row table.
 * InitializeParameterEdit reads the display type named by the attribute to set the allowed
 * resource types, single or multi select, and whether a choice is required. It also parks any
 * default value in TempParameterValue. The child controls are built from those settings, so the
 * settings must come first; OnLoad then copies the parked value into the picker on the first
 * request only. ParameterValue converts the picker's selection back, and Validate enforces
 * compulsory selection.
 */
using System;
using System.Data;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

using Brareza.TaskManagement.UI;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.Exceptions;

using Brareza.AssetContractCommon.Operation.DisplayType;
using Brareza.AssetContractCommon.Operation.PresentationAttributes;
using Brareza.AssetContractCommon.Controls;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Operation.Controls {
	[Guid("2cde5ab0-b797-43f6-944a-9b5ff6638a89")]
	public class SelectorUsedByOperation : CompositeControl, ITaskParameterEditCtrlAsset
	{

    

        /// <summary>
        /// Set only when the display type is a BasePropertyDisplayType; when it is null,
        /// ParameterValue returns raw guids instead of a converted value.
        /// </summary>
        private BasePropertyDisplayType baseDType;
        //ASP Controls

        protected ImageButton delButton;

        BrarezaResourceManager m_resMgr = null;
        /// <summary>
        /// Created lazily on first use, for this control's class as found through ReflectedType.
        /// </summary>
        private BrarezaResourceManager ResMgr
        {
            get
            {
                if( m_resMgr == null )
                    m_resMgr = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
                return m_resMgr;
            }
        }

		/// <summary>
		/// Built in CreateChildControls from MultiSelect, ResourceTypes and CtrlName, so those must
		/// be set before the children are created.
		/// </summary>
		AssetSevenResourcePickerCtrl m_pickerCtrl;

		GuidCollection m_resourceTypes;
        public GuidCollection ResourceTypes
        {
            get{return m_resourceTypes;}
            set{ m_resourceTypes = value;}
        }

		private Guid stringGuid;
		public Guid StrGuid
		{
			get { return stringGuid;}
			set {stringGuid = value;}
		}

		private bool m_multiSelect = false;
		public bool MultiSelect
		{
			get
			{
				return m_multiSelect;
			}
			set
			{
				m_multiSelect = value;
			}
		}



        /// <summary>
        /// When true, Validate rejects an empty selection.
        /// </summary>
        bool m_compulsorySelection = false;
        public bool CompulsorySelection
        {
            get { return m_compulsorySelection; }
            set { m_compulsorySelection = value; }
        }

        #region ITaskParameterEditCtrl Members

        public void InitializeParameterEdit(System.Attribute paramEditAttr, TaskPropertyInfo info)
        {
            if (paramEditAttr is IDisplayTypeConverterAttribute)
            {
               
                IDisplayTypeConverterAttribute attrib = paramEditAttr as IDisplayTypeConverterAttribute;
                // Loads the display type item whose guid the attribute names; it supplies
                // ResourceTypes, MultiSelect and CompulsorySelection below.
                IResourceTypeSeededDisplayType disCov = Brareza.NS.ItemManagement.Item.GetItem(attrib.DisplayTypeConverter) as IResourceTypeSeededDisplayType;

                // The same attribute is also read as an InputParamPresentationAttribute to get the
                // label's string guid.
                InputParamPresentationAttribute InputParamAttr = paramEditAttr as InputParamPresentationAttribute;

                baseDType = disCov as BasePropertyDisplayType;

                StrGuid = InputParamAttr.StringGuid;

                ResourceTypes = disCov.ResourceTypes;
                MultiSelect = disCov.MultiSelect;
                CompulsorySelection = disCov.CompulsorySelection;

            }
            if (info.DefaultValue != null)
            {
                if (info.DefaultValue is GuidCollection || info.DefaultValue is Guid)
                {
					// Built here, after the display-type settings above, so the picker picks them
					// up.
					this.EnsureChildControls();
                    // A single Guid is accepted only for single select, and a GuidCollection
                    // either way. Anything else only logs an error, and the default is dropped.
                    if (info.DefaultValue is Guid && !MultiSelect)
                    {
                      // Held until OnLoad, which applies it to the picker on the first request.
                      TempParameterValue = (Guid)info.DefaultValue;
                    }
                    else if (info.DefaultValue is GuidCollection)
                    {
                        TempParameterValue = (GuidCollection)info.DefaultValue;
                    }else

                        EventLog.ReportError("InitializeParameterEdit of Selector used by operation contained an incorrect default value or multiselect is incorrect");
                }
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Table ParameterRowTable = new Table();
            TableRow row = new TableRow();

            ParameterRowTable.Rows.Add(row);

            TableCell There = new TableCell();
            row.Cells.Add(There);



            Label pLabel = new Label();
            pLabel.Text = Brareza.NS.Utilities.StringManager.GetString(StrGuid, "presentationName");
            There.Controls.Add(pLabel);

            // Create the resource picker control.
            m_pickerCtrl = new AssetSevenResourcePickerCtrl();
			m_pickerCtrl.SingleSelect = !MultiSelect;
			m_pickerCtrl.PickerResourceTypes = ResourceTypes;
			// CtrlName becomes the picker's user-settings key, so it must be assigned before the
			// children are built.
			m_pickerCtrl.UserSettingsKey = CtrlName;

            TableCell thereAlso = new TableCell();
			// Put the picker control in the cell
			thereAlso.Controls.Add(m_pickerCtrl);
            row.Cells.Add(thereAlso);



            TableCell alsoThere = new TableCell();
            Control c = CreateDeleteBtn();
            alsoThere.Controls.Add(c);
            row.Cells.Add(alsoThere);
 
            
            this.Controls.Add(ParameterRowTable);
            this.ChildControlsCreated = true;
        }


        private Control CreateDeleteBtn()
        {
            delButton = new ImageButton();
            // The fixed ID stays unique per instance because a CompositeControl is a naming
            // container.
            delButton.ID = "delButton";
            delButton.ImageUrl = "/Brareza/NS/images/icn20Delete.gif";
            delButton.Click += new ImageClickEventHandler(delButton_Click);
            return delButton;
        }

        /// <summary>
        /// Empties both the picker and the parked default, so a later first-load copy has nothing
        /// to restore.
        /// </summary>
        private void delButton_Click(object sender, ImageClickEventArgs e)
        {
            //Clear the grid and the value

			m_pickerCtrl.SelectedResources = new GuidCollection();
            TempParameterValue = new GuidCollection();

        }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			EnsureChildControls();
			
			// On postbacks the picker keeps its posted state, so the default is applied only on
			// the first load.
			if (!Page.IsPostBack)
			{
				this.ParameterValue = TempParameterValue;
			}
		}

		protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The picker's OK click and the delete button both call this instance's ProcessDirty;
            // the delete handler returns true so the click still posts back.
            m_pickerCtrl.ClientSideOnOkClickBeforeReturn = String.Format(@"{0}_ProcessDirty();", this.ClientID);
			delButton.Attributes.Add("OnClick", String.Format(@"{0}_ProcessDirty();return true", this.ClientID));
			
			// Keyed and named by ClientID, so each instance on a page gets its own script
			// function.
			this.Page.ClientScript.RegisterClientScriptBlock(typeof(SelectorUsedByOperation), 
				this.ClientID + "_SelectorUsedByOperation_Script", 
				String.Format(@"<script language='javascript'>

								function {0}_ProcessDirty( )
								{{
									m_basePageDirtyCtrl.setDirty( );
								}}

							    </script>", this.ClientID));

        }

		private void m_pickerCtrl_Change(object sender, EventArgs e)
		{
			Page.ClientScript.RegisterStartupScript(typeof(string),"pDirty",String.Format("{0}_ProcessDirty();",this.ClientID), true);
		}

        private object TempParameterValue
        {
            get
            {
                return m_tempParamVal;
            }

            set
            {
                m_tempParamVal = value;
            }
        }

        private object m_tempParamVal;

		public object ParameterValue
        {
            get
			{
				this.EnsureChildControls();
                // With a display type, the picker's collection goes through its Convert, and that
                // method decides the result's type.
                if (baseDType != null)
				{
					return baseDType.Convert ( m_pickerCtrl.SelectedResources );
				}
				else
				{
					// Single select returns the first picked guid, or Guid.Empty when nothing is
					// picked; multi select returns the whole collection.
					if( !MultiSelect )
					{
						if( m_pickerCtrl.SelectedResources.Count == 0 )
							return Guid.Empty;

						return m_pickerCtrl.SelectedResources[0];
					}

					return m_pickerCtrl.SelectedResources;
				}
            }
            set
            {
				this.EnsureChildControls();
				
				// Null is ignored. An empty GuidCollection or Guid.Empty leaves the picker's
				// selection as it was, though DataBind still runs. For example, a non-empty Guid g
				// in single-select mode becomes the one-item collection [g] in the picker. A Guid
				// in multi-select mode, or a value of any other type, throws ArgumentException.
				if (value != null)
				{
					GuidCollection temp = new GuidCollection();

					if (value is GuidCollection)
					{
						if (((GuidCollection)value).Count != 0)
						{
							temp = (GuidCollection)value;

							m_pickerCtrl.SelectedResources = temp;
						}
					}
					else if (value is Guid && !MultiSelect)
					{
						if ((Guid)value != Guid.Empty)
						{
							temp.Add((Guid)value);

							m_pickerCtrl.SelectedResources = temp;
						}
					}
					else
					{
						throw new ArgumentException("Parameter value is not in the correct format");
					}

					m_pickerCtrl.DataBind();
				}
            }
        }

        public void Validate()
        {
			// A missing single guid or an empty collection throws ParameterValidationException.
			// Its message fills the COMPULSORY_SELECTION resource string with the label text.
			if (CompulsorySelection) {

				if ( !MultiSelect && (Guid)((ITaskParameterEditCtrl)this).ParameterValue == Guid.Empty ||
                    MultiSelect && ((GuidCollection)((ITaskParameterEditCtrl)this).ParameterValue).Count == 0)
                {
                    throw new ParameterValidationException(String.Format(ResMgr.GetString("COMPULSORY_SELECTION"), Brareza.NS.Utilities.StringManager.GetString(StrGuid, "presentationName")));
                }
            }
        }

        /// <summary>
        /// Assigned by the host; CreateChildControls uses it as the picker's user-settings key.
        /// </summary>
        public string CtrlName
        {
            get
            {
                return m_ctrlName;
            }
            set
            {
                m_ctrlName = value;
            }
        }
        private string m_ctrlName;

        #endregion



    }
}
