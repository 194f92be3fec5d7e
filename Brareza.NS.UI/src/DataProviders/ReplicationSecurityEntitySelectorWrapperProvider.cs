using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.NS.UI.Controls.SelectorWrappers.Selection;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.UI.DataProviders
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// data provider for the security entry selector control
	/// </summary>
	public class ReplicationSecurityEntitySelectorWrapperProvider : ISelectorWrapperSelectionProvider
	{
		DataTable tablePriviledge = null;
		DataTable tableRole = null;
		public ReplicationSecurityEntitySelectorWrapperProvider()
		{
			// Both tables are loaded once per instance and reused by every lookup below; changes
			// made after construction are not seen.
			tablePriviledge = DataAccessLayer<SecurityDataAccessLayer>.Instance.spGetSecurityPrivileges();
			tableRole = DataAccessLayer<SecurityDataAccessLayer>.Instance.spGetSecurityRoles();
		}

		#region ISelectorWrapperSelectionProvider Members

		/// <summary>
		/// Analyzie what guids that can be put into 'selection window grid'
		/// Guid will be translated to a Entry, which consists of Guid + Name, 
		/// the Name automatically translate to corresponding localization value 
		/// and be sorted by the Name 
		/// </summary>
		/// <param name="guids"></param>
		/// <returns></returns>
		/// <remarks>ISelectorWrapperSelectionProvider Implementation</remarks>
		public ISet<Guid> ValidateSelection( IEnumerable<Guid> guids )
		{
			// A null argument throws, unlike GetSelection, which fails later inside
			// IsGuidListEmpty.
			if ( guids == null )
			{
				throw new ArgumentNullException( "guids" );
			}

			// the set that we're providing to the control
			ISet<Guid> selected = new Set<Guid>();

			// if nothing has been passed, return an empty set
			if ( IsGuidListEmpty( guids ) )
			{
				return selected;
			}

			// process the selection
			foreach ( Guid guid in guids )
			{
				// inspect each guid if has not already been put into selection list
				if ( !selected.Contains( guid ) )
				{
					// Same exclusion as the grid provider, so these two roles cannot enter the
					// selection by guid either.
					if ( guid != SecurityRoleConstant.EveryoneGuid && guid != SecurityRoleConstant.NtAuthorityAuthenticatedUsersGuid )
					{
						// Privileges are checked first and roles only when no privilege matches;
						// guids in neither table, such as site nodes, are dropped.
						DataRow[] rows = tablePriviledge.Select( string.Format( " Guid = '{0}'", guid.ToString() ) );
						if ( rows.Length == 0 )
						{
							rows = tableRole.Select( string.Format( " Guid = '{0}'", guid.ToString() ) );
						}

						// verify that the returned row isn't 
						// empty - this will happen when we walk the Sites 
						// tree
						if ( rows.Length > 0 )
						{
							try
							{
								// Adds the guid as read from the table row; a row that does not
								// parse as a guid is skipped silently.
								Guid guidValid = new Guid( rows[0][0].ToString() );
								selected.Add( guidValid );
							}
							catch { }
						}
					}
				}
			}
			return selected;
		}

		/// <summary>
		/// For the guids that have been validated in the first step (ValidateSelection),
		/// this step could give the name for them to put into selection list
		/// </summary>
		/// <param name="guids"></param>
		/// <returns></returns>
		/// <remarks>ISelectorWrapperSelectionProvider Implementation</remarks>
		public IList<SelectorWrapperSelectedItem> GetSelection( IEnumerable<Guid> guids )
		{
			List<SelectorWrapperSelectedItem> list = new List<SelectorWrapperSelectedItem>();

			// if nothing has been passed, return 
			if ( IsGuidListEmpty( guids ) )
			{
				return list;
			}

			// process the selection
			foreach ( Guid guid in guids )
			{
				string name = StringManager.GetString( guid, Item.NAMEREF );
				// A missing or placeholder localized name falls back to the name column of the
				// privilege or role row.
				if ( string.IsNullOrEmpty( name ) || name.ToLower() == Item.NAMEREF )
				{
					DataRow[] rows = tablePriviledge.Select( string.Format( " Guid = '{0}'", guid.ToString() ) );
					if ( rows.Length == 0 )
					{
						rows = tableRole.Select( string.Format( " Guid = '{0}'", guid.ToString() ) );
					}
					if ( rows.Length > 0 )
					{
						name = StringManager.GetString( guid, rows[0][1].ToString() );
					}
				}
				// Every guid passed in is returned, even with a null name, and duplicates are not
				// removed here.
				list.Add( new SelectorWrapperSelectedItem( guid, name ) );
			}
			return list;
		}

		private static bool IsGuidListEmpty( IEnumerable<Guid> guids )
		{
			bool empty = true;
			
			// Stops after the first element, so only the first item of a lazy sequence is
			// enumerated.
			foreach ( Guid guid in guids )
			{
				empty = false;
				break;
			}

			return empty;
		}

		#endregion
	}
}
