using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.Configuration;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls.ParamControls
{
	/// <summary>
	/// Provides an interface for the creation and updating of a <see cref="Brareza.NS.StandardItems.Query.Parameter"/> object
	/// from a <see cref="ItemPickerParamCtrl"/> control.
	/// </summary>
    [Obsolete("This class will be removed or made internal to the platform.")]
    [Guid("f780b17b-af28-48c2-a39b-f6a45e1466cc")]
    public class ItemPickerParamCtrl : BaseParameterCtrl, IParameterCtrl, INamingContainer
    {
        #region Atributes..
        /// <summary>
        /// Both pickers are always created, and only one is shown, depending on the parameter's
        /// filter class.
        /// </summary>
        private ResourcePickerCtrl resourcePicker;

        private CollectionPickerCtrl collectionPicker;

        private readonly Guid InheritableCollectionGuid = new Guid("A725FB57-09E1-4E9F-BB13-B4600094CF61");
        #endregion


        /// <summary>
        /// Creates and initializes a new instance of the <see cref="ItemPickerParamCtrl"/> class.
        /// </summary>
        public ItemPickerParamCtrl() {	}

		#region Control Created Method
		protected override void CreateChildControls()
		{
			// The base builds RHSPanel, so it must run first; the pickers are added into that
			// panel.
			base.CreateChildControls();
			// create the search control
			resourcePicker = new ResourcePickerCtrl();
			resourcePicker.ID = "resourcePicker";
			resourcePicker.MultiSelect = false;
            RHSPanel.Controls.Add(resourcePicker);

            collectionPicker = new CollectionPickerCtrl();
            collectionPicker.ID = "collectionPicker";
            collectionPicker.SingleSelect = true;
            RHSPanel.Controls.Add(collectionPicker);
		}
		#endregion

		#region Data Bind Method
		public override void DataBind ()
		{
			SetValues();
			base.DataBind ();
		}
		
		private void SetValues()
		{
			EnsureChildControls();
			// With no data source, the pickers keep whatever state they already have.
			if (m_DataSource == null)
			{
				return;
			}

			// bail unless it's our type of parameter
			if (!(m_DataSource is Brareza.NS.StandardItems.Query.ItemPickerParameter))
			{
				throw new BrireRenException ("DataSource must be a ItemPickerParameter.");
			}

		    // grab our type
			Brareza.NS.StandardItems.Query.ItemPickerParameter iP = (Brareza.NS.StandardItems.Query.ItemPickerParameter)m_DataSource;

            // The picker list must be cleared out and selected guid must be reset.
            // If this is not done, when we change to a gruop picker from a resource picker...
            // all hell breaks loose because both pickers remain filled with guids even though only one
            // picker is displayed...
            if (iP.FilterClassGuid == InheritableCollectionGuid )
            {
                // The collection list is cleared before a saved value is added, so a reused
                // control never holds a guid left from an earlier parameter.
                collectionPicker.SelectedCollections.Clear();
                if (iP.IsFilled)
                {
                    collectionPicker.SelectedCollections.Add(iP.SelectedItemGuid);
                }
                else
                {
                    collectionPicker.SelectedCollections.Clear();
                }
            }
            else
            {
                if(iP.IsFilled)
                {
                    // In the resource branch, the collection picker is not cleared here.
                    resourcePicker.SelectedGuid = iP.SelectedItemGuid;
                }
                else
                {
                    resourcePicker.SelectedGuids.Clear();
                }
            }
            
            if (iP.FilterClassGuid == InheritableCollectionGuid)
            {
                collectionPicker.DataBind();
                return;
            }
            else
            {
                // With an empty filter class no report is added, so the resource picker runs with
                // an empty report collection.
                resourcePicker.ReportCollection.Clear();
                if (iP.FilterClassGuid != Guid.Empty)
                {
                    resourcePicker.ReportCollection.Add(Brareza.NS.Utilities.ResourceHelper.ResourceReportGuid(iP.FilterClassGuid));
                }
                resourcePicker.MultiSelect = false;
                resourcePicker.DataBind();
            }
		}

        #endregion

        /// <summary>
        /// Visibility is decided here, late in the page cycle, and DataUpdate relies on it to
        /// choose which picker to read from.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            Brareza.NS.StandardItems.Query.ItemPickerParameter iP = (m_DataSource as Brareza.NS.StandardItems.Query.ItemPickerParameter);
            if (iP != null && iP.FilterClassGuid == InheritableCollectionGuid)
            {
                resourcePicker.Visible = false;
                collectionPicker.Visible = true;
            }
            else
            {
                resourcePicker.Visible = true;
                collectionPicker.Visible = false;
            }

            base.OnPreRender(e);
        }

        #region ViewState Methods
        protected override object SaveViewState()
		{
			// store the local data source
			ViewState["dataSource"] = m_DataSource;

			return base.SaveViewState();
		}

		/// <summary>
		/// Loads this control's state
		/// </summary>
		/// <param name="savedState"></param>
		protected override void LoadViewState (object savedState)
		{
			// The base load must run first so the ViewState entry is restored before it is read.
			base.LoadViewState (savedState);
			
			// grab our datasource... set values will work off this
			m_DataSource = (ViewState["dataSource"]) as Brareza.NS.StandardItems.Query.ItemPickerParameter;

			// finish and go
			SetValues();
		}
		#endregion 

        /// <summary>
        /// Runs through a parameter's update routine to ensure that the parameter is updated to meet the new values.
        /// </summary>
        /// <param name="parameter">A <see cref="Brareza.NS.StandardItems.Query.Parameter"/> object that needs to have its values updated</param>
        public override void DataUpdate(Brareza.NS.StandardItems.Query.Parameter parameter)
        {
            EnsureChildControls();
            if (parameter is Brareza.NS.StandardItems.Query.ItemPickerParameter)
            {
                Brareza.NS.StandardItems.Query.ItemPickerParameter ip = (Brareza.NS.StandardItems.Query.ItemPickerParameter)parameter;
                // This reads the visibility set by the last prerender; before the first prerender
                // it is still the default.
                if (resourcePicker.Visible)
                {
                    ip.SelectedItemGuid = resourcePicker.SelectedGuid;
                }
                else
                {
                    // An empty selection is stored as Guid.Empty.
                    ip.SelectedItemGuid = collectionPicker.SelectedCollections.Count > 0 ? collectionPicker.SelectedCollections[0] : Guid.Empty;                
                }
            }
            else
            {
                throw new Brareza.NS.Exceptions.BrireRenException("Data Update must be a ItemPickerParameter.");
            }
        }
    }
}
