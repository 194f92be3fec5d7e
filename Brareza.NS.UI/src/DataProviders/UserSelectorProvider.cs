/*
 * Fills a resource selector grid with the inherited user members of a chosen group. When no group
 * is given, the user scope collection is used. Users that the optional filter removes are left
 * out. The remaining rows keep membership order and hold the user guid as a string and the user
 * name.
 */
using System;
using System.Data;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.Common.Collections.Generic;
using Brareza.WebControls.DataProviders;
using Brareza.Common;
using Brareza.NS.StandardItems;
using Brareza.NS.UI;
using System.Collections.Generic;
using Brareza.Resource.StandardResources;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.UI.DataProviders
{
	public class UserSelectorProvider : ResourceSelectorProviderBase
	{
		protected override Guid DefaultSelectedGuid
		{
			get{ return ScopeHelper.UserScopeCollectionGuid; }
		}

		public override DataTable GetGridData( Guid currentGroup)
		{
			DataTable dt = new DataTable( "userTable" );
			dt.Columns.Add( "ItemGuid" );
			dt.Columns.Add( "Name" );

			System.Collections.Generic.IReadOnlyList<DelayLoadIItem<UserResource>> users = null;
			// Guid.Empty means no group was chosen, and it is also the case that falls back to the
			// user scope collection, the same guid DefaultSelectedGuid returns.
			if( currentGroup == Guid.Empty )
			{
				users = ScopeHelper.GetDelayLoadInheritedMembership<UserResource>( ScopeHelper.UserScopeCollectionGuid );
			}
			else
			{
				users = ScopeHelper.GetDelayLoadInheritedMembership<UserResource>( currentGroup );
			}

			// The guids are put in a set so that Filter, when the base class allows it, can remove
			// users from it. The second loop then adds only the users still in the set.
			Brareza.Common.Collections.Generic.ISet<Guid> allowedUserGuids = new Brareza.Common.Collections.Generic.Set<Guid>();
			foreach( DelayLoadIItem<UserResource> user in users )
			{
				allowedUserGuids.Add( user.Guid );
			}
			if( this.CanFilter() )
			{
				this.Filter( allowedUserGuids );
			}

			// The membership list is walked again rather than the set, so rows come out in
			// membership order instead of set order.
			foreach( DelayLoadIItem<UserResource> user in users)
			{
                if (allowedUserGuids.Contains(user.Guid))
                {
                    DataRow drow = dt.NewRow();
                    drow[0] = user.Guid.ToString();
                    drow[1] = user.Name;
                    dt.Rows.Add(drow);
                }
			}
			return dt;
		}
	}
}
