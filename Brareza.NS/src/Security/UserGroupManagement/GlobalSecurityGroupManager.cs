/*
 * Manages global groups in an Active Directory domain over LDAP. Either constructor reads
 * defaultNamingContext from a RootDSE entry, of the current domain or of a named one, and keeps a
 * DirectoryEntry on that domain root, which every search and creation uses as its base. Lookups by
 * name or by SID build a filter that also carries the same groupType clause, and pass it to
 * LookupGroupByPath, which returns the first match or null. DeleteGroup goes through LookupGroup,
 * so it removes only what a name lookup would find.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;



namespace Brareza.NS.Security.UserGroupManagement
{
	public class GlobalSecurityGroupManager : SecurityGroupManager
	{
		private string																	_strRootPath;
		private System.DirectoryServices.DirectoryEntry									_deRoot;


		//--------------------------------------------
		public GlobalSecurityGroupManager()
		{
			System.DirectoryServices.DirectoryEntry	rootEntry = new DirectoryEntry( "LDAP://RootDSE" );

			// Takes the first value of defaultNamingContext; the index throws if the attribute has
			// no values.
			string strDefaultNamingContext	= ( string )rootEntry.Properties[ "defaultNamingContext" ][ 0 ];

			_strRootPath				= string.Format( "LDAP://{0}", strDefaultNamingContext );
			_deRoot						= new System.DirectoryServices.DirectoryEntry( _strRootPath );
		}

		//--------------------------------------------
		public GlobalSecurityGroupManager( System.String domain )
		{
			// The given server or domain is put before /RootDSE, so the naming context read is
			// that domain's rather than the default one.
			System.DirectoryServices.DirectoryEntry	rootEntry = new DirectoryEntry( string.Format( "LDAP://{0}/RootDSE" , domain ) );

			string strDefaultNamingContext	= ( string )rootEntry.Properties[ "defaultNamingContext" ][ 0 ];

			_strRootPath				= string.Format( "LDAP://{0}", strDefaultNamingContext );
			_deRoot						= new System.DirectoryServices.DirectoryEntry( _strRootPath );
		}

		//----------------------------------------
		public override System.Collections.Generic.List<System.String> GetGroupList()
		{
			// No name clause, so every group in the subtree that passes the groupType clause is
			// listed; the same clause appears in both lookups, so the list and the lookups agree
			// on which groups count.
			string					strQuery		= "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=2147483648))";
			DirectorySearcher		searcher		= new DirectorySearcher(_deRoot,strQuery );
			searcher.SearchScope					= SearchScope.Subtree;
			// Setting a page size makes the searcher page through results, so large domains are
			// not cut off at one page.
			searcher.PageSize						= 1000;
			searcher.PropertiesToLoad.AddRange( new string[] { "Name" } );
			// Sorted by Name on the server, so no sort is needed after the loop.
			searcher.Sort.PropertyName				= "Name";

			SearchResultCollection				colGroups	= searcher.FindAll();

			System.Collections.Generic.List< string >		listGroups = new System.Collections.Generic.List< string >();

			foreach ( SearchResult rs in colGroups )
			{
				// Takes the first Name value of each result; a result without Name would throw
				// here.
				listGroups.Add( rs.Properties[ "Name" ][ 0 ].ToString() );
			}

			// The result collection holds search resources, so it and the searcher are disposed
			// before returning.
			colGroups.Dispose();
			searcher.Dispose();

			return listGroups;
		}


		//--------------------------------------------
		public override SecurityGroup LookupGroup( string strGroupName )
		{
			// The name is escaped before it goes into the cn clause, so special characters match
			// literally; e.g. "a*b" becomes "a\2ab" and matches only that exact name.
			string	strQuery	= string.Format( "(&(objectCategory=group)(cn={0})(groupType:1.2.840.113556.1.4.804:=2147483648))",
												Utility.EscapeLdapFilterValue( strGroupName ) );

			return LookupGroupByPath( strQuery);
		}

		//--------------------------------------------
		private SecurityGroup LookupGroupByPath( string strGroupPath )
		{
			// strGroupPath is a complete LDAP filter built by the callers; the search covers the
			// whole subtree below the domain root.
			DirectorySearcher	deSearcher	= new DirectorySearcher(_deRoot,strGroupPath );
			deSearcher.SearchScope			= SearchScope.Subtree;
			deSearcher.PropertiesToLoad.AddRange( new string[] { "Name", "objectSid" } );

			// FindOne yields only the first match, so if several containers hold a group with the
			// same cn, one of them is chosen.
			SearchResult		searchResult		= deSearcher.FindOne();

			if ( searchResult == null )
				return null;

			// The group wraps a new DirectoryEntry for the found object, not the domain root.
			System.DirectoryServices.DirectoryEntry	newEntry		= searchResult.GetDirectoryEntry();

			return new SecurityGroup( newEntry );
		}

		//--------------------------------------------
		public override SecurityGroup LookupGroup( NameLookupBinder lookupInfo )
		{

			switch( lookupInfo.NameType )
			{

				case NameLookupBinder.ENameType.E_SID:
				{
					// objectSid is binary, so the SID string is turned into escaped bytes that the
					// filter can compare byte by byte.
					string NameStr = Utility.ConvertSIDtoADBinary( lookupInfo.Name );
					string strQuery = string.Format("(&(objectCategory=group)(objectSid={0})(groupType:1.2.840.113556.1.4.804:=2147483648))",
													NameStr );
		
					return LookupGroupByPath( strQuery);
				}
		
				case NameLookupBinder.ENameType.E_DOMAIN_FLAT_NAME:
				case NameLookupBinder.ENameType.E_DOMAIN_DNS_NAME:
				case NameLookupBinder.ENameType.E_OBJECT_PATH:
				case NameLookupBinder.ENameType.E_PROPERTY_NAME:
				// Every other name type, E_OBJECT_PATH included, is treated as a cn and looked up
				// by name.
				default: return LookupGroup( lookupInfo.Name );
			}



		}

		//------------------------------------------------
		public override SecurityGroup CreateGroup( string strGroupName )
		{
			// The new group goes directly under the domain root, with the name as its cn.
			string strGroupNameFmt		= string.Format( "cn={0}", strGroupName );
			System.DirectoryServices.DirectoryEntry	newEntry		= _deRoot.Children.Add( strGroupNameFmt, "group" );
			newEntry.InvokeSet( "sAMAccountName", strGroupName );
			// Until CommitChanges, the new object and its sAMAccountName exist only in this entry,
			// not on the server.
			newEntry.CommitChanges();

			return new SecurityGroup( newEntry );
		}

		//--------------------------------------------
		public override SecurityGroup CreateGroup( string strGroupName, string strGroupDescription )
		{
			string strGroupNameFmt	= string.Format( "cn={0}", strGroupName );
			DirectoryEntry	newEntry		= _deRoot.Children.Add( strGroupNameFmt, "group" );
			// As in the one-argument overload, plus a Description, all written by the single
			// commit.
			newEntry.InvokeSet( "Description", strGroupDescription );
			newEntry.InvokeSet( "sAMAccountName", strGroupName );
			newEntry.CommitChanges();

			return new SecurityGroup( newEntry );
		}

		//----------------------------
		public override void DeleteGroup( string strGroupName )
		{
		
			// Found by cn anywhere in the subtree; an unknown name gives null and nothing is
			// removed.
			SecurityGroup securityGroup = LookupGroup( strGroupName );
			
			if (securityGroup != null)
			{
				// Removal is done through the group's own parent, so a group found deeper in the tree
				// under another container is removed from that container.
				securityGroup.DirectoryEntry.Parent.Children.Remove(securityGroup.DirectoryEntry);
			}

		}
	}
}
