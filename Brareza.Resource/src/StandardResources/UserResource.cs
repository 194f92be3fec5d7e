/*
 * Presets the user resource type and points the explorer page and tree icon at user pages. Before
 * each save it rebuilds the single 'name.domain' key from the user data row, keeping the previous
 * key when no new value can be made.
 */
using System;
using System.Collections;
using System.Data;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;

namespace Brareza.Resource.StandardResources
{
	[Serializable]
	[System.Runtime.InteropServices.Guid( "9C8915A5-71DD-475d-A7B0-77CE8D0550B7" )]
	public class UserResource : ResourceItem
	{
		public UserResource()
		{
			ResourceTypeGuid = ResourceType.UserTypeGuid;
		}

		protected override string OnGetBaseUrl( Hashtable args )
		{
			string baseUrl = "/Brareza/Resource/";
			string url = @"Explorer/UserResource.aspx";

			baseUrl = baseUrl + url;

			return baseUrl;
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/Images/icnContact.gif";
		}

		protected override void OnSave( bool bExistingItem )
		{
			// remove the name.domain key if it exists
			string keyName = "name.domain";

			// store off the current value if it exists and delete it from the keys collection
			ResourceKey currentKey = null;
			if( Keys != null )
			{
				int keyIndex;
				// Walks backwards so RemoveAt does not shift unvisited entries. When several keys
				// match, all are removed and only the lowest-indexed one is kept.
				for( keyIndex = Keys.Count - 1; keyIndex >= 0; keyIndex-- )
				{
					ResourceKey key = Keys[ keyIndex ] as ResourceKey;
					if( key != null && key.Name == keyName )
					{
						currentKey = (ResourceKey) Keys[ keyIndex ];
						Keys.RemoveAt( keyIndex );
					}
				}
			}

			// add the new key
			bool bAdded = false;
			// Only existing items get a rebuilt key, made from the UserId and Domain of the first
			// row of that data table.
			if( bExistingItem )
			{
				ResourceDataTable dataTable = Data.Tables[ new Guid( "697620f1-7479-4b6a-bcaa-bdb055081fb4" ) ];
				if( dataTable != null && dataTable.Rows.Count > 0 )
				{
					DataRow row = dataTable.Rows[ 0 ];
					object oUserId = row[ "UserId" ];
					object oDomain = row[ "Domain" ];

					if( oUserId != null && oUserId != System.DBNull.Value )
					{
						// UserId "u1" and Domain "d1" give "U1.D1"; a DBNull Domain formats as
						// empty, giving "U1.".
						string value = String.Format("{0}.{1}", oUserId, oDomain).ToUpper();
						Keys.Add( new ResourceKey( keyName, value ) );
						bAdded = true;
					}
				}
			}

			// no new key, add the old one back
			if( !bAdded && currentKey != null )
			{
				Keys.Add( currentKey );
			}

			base.OnSave (bExistingItem);
		}
	}
}
