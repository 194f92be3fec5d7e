using System;
using System.Collections;
using System.Collections.Generic;

using ComponentArt.Web.UI;

using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Targeting;
using Brareza.NS.StandardItems.Targeting;

namespace Brareza.TaskManagement.UI.DataProviders
{
	#region ResourceTargetSearchSelectProvider Definition
	/// <summary>
	/// Searches the trustee assigned ResourceTargets
	/// </summary>
	[Obsolete("This data provider should no longer be used", false)]
	public class ResourceTargetSearchSelectProvider : ISearchSelectProvider
	{
		#region Protected Members
		protected bool m_bShowDataOnEmptySearch = false;
		#endregion

		#region Public Members
		/// <summary>
		/// A flag determining whether the provider will return a list of resource targets if the
		/// search string is empty. This is useful for pickers that depend on a resource target being 
		/// selected and the list ofo resource targets is filteren on another property. It makes sense to 
		/// show the list of resource targets even if no search string is typed because it will 
		/// result in a much larger selection of resource targets
		/// 
		/// This defaults to false
		/// </summary>
		public bool ShowDataOnEmptySearch
		{
			get { return m_bShowDataOnEmptySearch; }
			set { m_bShowDataOnEmptySearch = value; }
		}
		#endregion

		#region Constructors
		public ResourceTargetSearchSelectProvider()
		{
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns a list of matches
		/// </summary>
		/// <param name="searchString">The string being looked for</param>
		/// <param name="maxResults">The maximum number of returned results</param>
		/// <returns>A filterable, pageable set of results.</returns>
		[CallbackControlPermissible(true)]
		public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
		{
			IList<ISearchSelectItem> returnValue = new List<ISearchSelectItem>();
			// Without a search string and with ShowDataOnEmptySearch off, an empty list is
			// returned without loading targets.
			if( string.IsNullOrEmpty( searchString ) && ShowDataOnEmptySearch == false )
				return returnValue;

			// get the set of resource targets that matches this search string
			int maximum = int.Parse( maxResults );
			int count = 0;
			
			// get the targets
			IResourceTargetList list = TargetHelper.GetTargets( string.Join( ",", SecurityTrusteeManager.GetCurrentUserMemberships () ) );
			foreach( IResourceTarget resourceTarget in list )
			{
				if( count >= maximum )
					break;
				
				// Only plain ResourceTarget items whose name starts with the search text,
				// case-insensitively, are matched; an empty search string matches every name.
				if( resourceTarget is ResourceTarget && resourceTarget.Name.IndexOf( searchString, StringComparison.CurrentCultureIgnoreCase ) == 0 )
				{
					// create a ISearchSelectItem and append it to the list
					SearchSelectItem item = new SearchSelectItem();
					// Targets with an empty name are shown under the localized "unnamed" text.
					string name = resourceTarget.Name == string.Empty ? Resources.GetString( "unnamed" ) : resourceTarget.Name;
					item.Text = name;
					item.Value = resourceTarget.Guid.ToString();

					returnValue.Add( item );

					count++;
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Returns a single result for the guid that was selected
		/// </summary>
		/// <param name="value">The guid in string form of the resource target to query</param>
		/// <returns>The result object</returns>
		[CallbackControlPermissible(true)]
		public ISearchSelectItem GetMatchByValue(string value)
		{
            try
            {
                return new SearchSelectItem(Item.GetName(new System.Guid(value)), value);
            }
            catch (Exception)
            {
                // A malformed Guid or a failed lookup both give null.
                return null;
            }
		}
		#endregion
	}
	#endregion
}
