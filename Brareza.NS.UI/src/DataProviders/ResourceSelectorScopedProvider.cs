using System;

using Brareza.NS.Exceptions;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// This is the resource selector provider.
	/// </summary>
	public class ResourceSelectorScopedProvider : ISelectorProvider, IActivatable
	{
		#region Properties

		/// <summary>
		/// Gets or sets the trustee list.
		/// </summary>
		/// <value>The trustee list.</value>
		public virtual string TrusteeList
		{
			get
			{
				return m_trusteeList;
			}
			set
			{
				m_trusteeList = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the resource.
		/// </summary>
		/// <value>The type of the resource.</value>
		public virtual Guid ResourceTypeGuid
		{
			get
			{
				return m_resourceTypeGuid;
			}
			set
			{
				m_resourceTypeGuid = value;
			}
		}

		/// <summary>
		/// Gets or sets the hierarchy state for this provider.
		/// </summary>
		/// <value>A boolean indicating whether to include hierarchies or not.</value>
		public virtual bool IncludeHierarchy
		{
			get
			{
				return m_includeHierarchy;
			}
			set
			{
				m_includeHierarchy = value;
			}
		}


		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="ResourceSelectorScopedProvider"/> class.
		/// </summary>
		public ResourceSelectorScopedProvider()
		{
		}

		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="ResourceSelectorScopedProvider"/> class.
		/// </summary>
		/// <param name="resourceTypeGuid">The resource type GUID.</param>
		/// <param name="trusteeList">The trustee list.</param>
		/// <param name="includeHierarchy">Include hierarchy in 
		/// total resource count.</param>
		public ResourceSelectorScopedProvider(Guid resourceTypeGuid,
			string trusteeList, bool includeHierarchy)
		{
			Init(resourceTypeGuid, trusteeList, includeHierarchy);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initialize the data for the resource selector control.
		/// </summary>
		/// <param name="resourceTypeGuid">The resource type GUID.</param>
		/// <param name="trusteeList">The trustee list.</param>
		/// <param name="includeHierarchy">Include hierarchy in 
		/// total resource count.</param>
		protected virtual void Init(Guid resourceTypeGuid,
			string trusteeList, bool includeHierarchy)
		{
			if (!String.IsNullOrEmpty(trusteeList))
			{
				this.TrusteeList = trusteeList;
			}
			else
			{
				// An empty trustee list is rejected too, with the same exception as null.
				throw new ArgumentNullException("Trustee list cannot be null.");
			}

			// Guid.Empty is rejected, so a provider set up through Init always has a real resource
			// type.
			if (resourceTypeGuid != Guid.Empty)
			{
				this.ResourceTypeGuid = resourceTypeGuid;
			}
			else
			{
				throw new ArgumentException("Incorrect resource type GUID specified.");
			}

			this.IncludeHierarchy = includeHierarchy;
		}

		/// <summary>
		/// Gets the filter builder provider.
		/// </summary>
		/// <value>The filter builder provider.</value>
		public virtual IFilterBuilderProvider FilterBuilderProvider
		{
			get
			{
				return new ResourceGroupFilterBuilderProvider();
			}
		}

		/// <summary>
		/// Gets the grid data provider.
		/// </summary>
		/// <value>The grid data provider.</value>
		public virtual IGridProvider GridDataProvider
		{
			get
			{
				IGridProvider retVal = new ResourceSelectorGridScopedProvider(
					this.ResourceTypeGuid, this.TrusteeList, this.IncludeHierarchy);
				// The grid and the tree both start on the same fixed guid, so the two views open
				// on the same node.
				retVal.SelectedId = "493435F7-3B17-4C4C-B07F-C23E7AB7781F";
				return retVal;
			}
		}

		/// <summary>
		/// Gets the open/save data provider.
		/// </summary>
		/// <value>The open/save data provider.</value>
		public virtual IOpenSaveProvider OpenSaveDataProvider
		{
			get
			{
				throw new InvalidOperationException("this feature has not been implemented");
			}
		}

		/// <summary>
		/// Gets the tree data provider.
		/// </summary>
		/// <value>The tree data provider.</value>
		public virtual ITreeViewProvider TreeDataProvider
		{
			get
			{
				return new ResourceTypeHierarchyTreeViewProvider(
					new Guid("493435F7-3B17-4C4C-B07F-C23E7AB7781F"));
			}
		}

		/// <summary>
		/// Gets the state string.
		/// </summary>
		/// <param name="resourceTypeGuid">The resource type GUID.</param>
		/// <param name="trusteeList">The trustee list.</param>
		/// <param name="includeHierarchy">Include hierarchy in 
		/// total resource count.</param>
		/// <returns>Base64 encoded string with the three values.</returns>
		public static string GetStateString(Guid resourceTypeGuid,
			string trusteeList, bool includeHierarchy)
		{
			// The array order here must match the order InitializeWithState reads: type guid,
			// trustee list, then hierarchy flag.
			return ActivationHelper.SerializeStateDataToBase64String(
				new object[] { resourceTypeGuid, trusteeList, includeHierarchy });
		}

		/// <summary>
		/// Initializes the data with the state string 
		/// from the GetStateString method.
		/// </summary>
		/// <param name="stateString">
		/// State string returned from GetStateString method.
		/// </param>
		public virtual void InitializeWithState(string stateString)
		{
			object[] retVal = null;
			try
			{
				retVal =
					(object[])ActivationHelper.DeserializeStateDataFromBase64String(
					stateString);
			}
			catch (InvalidCastException ex)
			{
				throw new BrireRenException(
					"Could not cast state data to an object array.", ex);
			}

			// Only the cast to an array is wrapped; a deserialisation error of any other kind
			// reaches the caller unchanged.
			if (retVal.Length != 3)
			{
				throw new BrireRenException(
					"There should be 3 items in the state string data.");
			}

			Guid resourceTypeGuid;
			string trusteeList;
			bool includeHierarchy;
			try
			{
				resourceTypeGuid = (Guid)retVal[0];
				trusteeList = (string)retVal[1];
				includeHierarchy = (bool)retVal[2];
			}
			catch (InvalidCastException ex)
			{
				throw new BrireRenException(
					"Value in state string data was of an invalid type.", ex);
			}

			// Init repeats the checks, so a state string with an empty trustee list or empty guid
			// fails here too.
			this.Init(resourceTypeGuid, trusteeList, includeHierarchy);
		}
		#endregion

		#region Private Variables

		/// <summary>
		/// This holds the trustee list of the treeview, it is the author ID of
		/// the navigation menu item, and the initial resource type to be displayed
		/// </summary>
		protected string m_trusteeList;

		/// <summary>
		/// This holds the resource Guid, which is the initial resource selected
		/// </summary>
		protected Guid m_resourceTypeGuid;

		/// <summary>
		/// Include hierarchy in total resource count.
		/// </summary>
		protected bool m_includeHierarchy;

		#endregion

	}
}
