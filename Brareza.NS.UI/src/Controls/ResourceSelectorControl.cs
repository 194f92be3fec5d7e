using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using ComponentArt.Web.UI;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.UI.DataProviders;
using System.Collections;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Resource Selector Control - Selects resources from the configuration database.
    /// </summary>
    [System.Obsolete("Please use the Brareza.WebControls selectors instead.")]
    [Guid("ADEBD78F-7B9F-49b1-B81A-AD94A7FE702E")]
    [ToolboxData("<{0}:ResourceSelectorControl runat=server></{0}:ResourceSelectorControl>")]
    public class ResourceSelectorControl : BaseResourceSelectorControl, INamingContainer
    {
        private Set<Guid> m_ResourceTypes = new Set<Guid>();
        private bool m_IncludeResourceOrganizationalHierarchy = true;
        private Type m_dataProviderType = null;

        #region public properties

        /// <summary>
        /// The Resource types that are supported for selection by this resource selector control.
        /// </summary>
        /// <value></value>
        public Set<Guid> ResourceTypes
        {
            get { return m_ResourceTypes; }
        }

        /// <summary>
        /// Includes resources from the Resource Types passed in.  So if you request
        /// with Resource Type Domain, you will also get resources of type Computer,
        /// since Computer is a subType of Domain.  If only want resources of the
        /// resource types passed in, enter false.
        /// </summary>
        /// <value></value>
        public bool IncludeResourceSubTypes
        {
            get { return m_IncludeResourceOrganizationalHierarchy; }
            set { m_IncludeResourceOrganizationalHierarchy = value; }
        }

        /// <summary>
        /// The type of the data provider you would like to use when showing the Resources.
        /// </summary>
        /// <value></value>
        public Type DataProviderType
        {
            get { return m_dataProviderType; }
            set { m_dataProviderType = value; }
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Swtiches over the mode and binds the corresponding data using the data source
        /// set at that point.
        /// </summary>
        protected override void ProcessBinding()
        {
            base.ProcessBinding();

            // An empty set is rejected here, so callers must add at least one type before binding.
            if (ResourceTypes.Count == 0)
            {
                throw new ArgumentException("Base Resource Selector control expected a Resource " +
                                "type to be passed in");
            }
            else
            {
                // Every entry is validated before any is used, so one bad Guid fails the whole
                // bind even though only the first entry reaches the provider.
                foreach (Guid guid in ResourceTypes)
                {
                    if (!IsResourceTypeItem(guid))
                    {
                        throw new BrireRenException("Resource Type Guids passed into the control are not " +
                        "representative of Resource Type Guids " + guid.ToString());
                    }
                }
                // Only the first type in the set's enumeration order is passed to the provider;
                // any further types are checked above but otherwise ignored.
                System.Collections.Generic.IEnumerator<Guid> enumerator = ResourceTypes.GetEnumerator();
                enumerator.Reset();
                enumerator.MoveNext();

                resPicker.DataProviderType = typeof(ResourceSelectorScopedProvider);
                // The scoped provider's state is built from the current user's trustee
                // memberships, joined with commas, plus the subtype flag.
                resPicker.DataProviderStateString = ResourceSelectorScopedProvider.GetStateString(enumerator.Current, 
                    string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships(false)),IncludeResourceSubTypes);

                // SelectedEntriesGuid is a client-side variable the link click script expects to
                // exist in the page.
                ClientSideLinkBtnClickAlreadyPopulated = string.Format(
                    "window.open('{0}?ResourceGuid=' + SelectedEntriesGuid)", 
                        "/Brareza/Console/Dashboard/DashboardView.aspx");
            }
            return;
        }

        /// <summary>
        /// Saves the state of the control.  
        /// </summary>
        protected override object SaveViewState()
        {
			object baseState = base.SaveViewState();
			// Array order is the contract with LoadViewState: base state, then resource types,
			// then the subtype flag.
			return new object[] 
				{baseState, 
				this.ResourceTypes, 
				this.IncludeResourceSubTypes,
				};
		}

		/// <summary>
		/// Sets up any values that were saved off in SaveViewState
		/// </summary>
        /// <param name="savedState">Object</param>
        protected override void LoadViewState(object savedState)
		{
			// Base state is loaded from the first element of the array; with no saved state
			// the base is given null.
			if (savedState == null)
				base.LoadViewState(savedState);
            if (savedState != null)
			{
				object[] values = (object[])savedState;
				if(values[0] != null)
					base.LoadViewState(values[0]); //base object will sort itself out

				if (values[1] != null)
				{
				    // AddRange merges into the existing set, so types already added before load
				    // remain alongside the restored ones.
				    ResourceTypes.AddRange((Set<Guid>)values[1]);
				}
                
				if (values[2] != null)
				{
				    IncludeResourceSubTypes = (bool)values[2];
				}
			}
		}

        /// <summary>
        /// Saves the state of the control.  
        /// </summary>
        /// <returns>Object</returns>
        protected override object SaveControlState()
        {
            // Control state survives even when view state is disabled; order must match
            // LoadControlState.
            object[] controlState = new object[]
            {
                base.SaveControlState(),
                IncludeResourceSubTypes,
                PickerDescription,
            };

            return controlState;
        }

        /// <summary>
        /// Sets up any values that were saved off in SaveViewState
        /// </summary>
        /// <param name="savedState">Object</param>
        protected override void LoadControlState(object savedState)
        {
            // Assumes the three-element array from SaveControlState; a null or shorter state
            // throws here.
            object[] values = (object[])savedState;

            base.LoadControlState(values[0]);
            IncludeResourceSubTypes = (bool)values[1];
            PickerDescription = (string)values[2];
        }

        #endregion
    }
}
