/*
 * Manages user accounts in an Active Directory domain over LDAP, in the same way the global group
 * manager handles groups. Construction binds to the domain root read from RootDSE, and that root
 * is the base for every search and creation. Lookups build an LDAP filter, by sAMAccountName, by
 * SID or supplied whole by the caller, and hand it to LookupUserByPath, which returns the first
 * match or null. CreateUser adds the account under the root, sets its password and then changes
 * its userAccountControl flags through EnableAccount.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Brareza.NS.Security.UserGroupManagement
{
	public class GlobalSecurityUserManager : SecurityUserManager
	{
		/// <summary>
		/// Schema class passed to Children.Add when creating accounts.
		/// </summary>
		private const string	_SCHEMA_CLASS_NAME			= "user";

		private string			_strRootPath;
		private System.DirectoryServices.DirectoryEntry		_deRoot;

		//--------------------------------------------
		public GlobalSecurityUserManager()
		{
			System.DirectoryServices.DirectoryEntry	rootEntry = new DirectoryEntry( "LDAP://RootDSE" );

			string strDefaultNamingContext	= ( string )rootEntry.Properties[ "defaultNamingContext" ][ 0 ];

			_strRootPath				= string.Format( "LDAP://{0}", strDefaultNamingContext );
			_deRoot						= new System.DirectoryServices.DirectoryEntry( _strRootPath );
		}

		//--------------------------------------------
		public GlobalSecurityUserManager( System.String domain )
		{
			System.DirectoryServices.DirectoryEntry	rootEntry = new DirectoryEntry( string.Format( "LDAP://{0}/RootDSE" , domain ) );

			string strDefaultNamingContext	= ( string )rootEntry.Properties[ "defaultNamingContext" ][ 0 ];

			_strRootPath				= string.Format( "LDAP://{0}", strDefaultNamingContext );
			_deRoot						= new System.DirectoryServices.DirectoryEntry( _strRootPath );
		}

		//----------------------------------------
		public override System.Collections.Generic.List<System.String> GetUserList()
		{
			// Only objectCategory is tested, so every user object in the subtree is listed.
			string					strQuery = "(&(objectCategory=user))";
			DirectorySearcher		searcher		= new DirectorySearcher(_deRoot,strQuery );
			searcher.SearchScope					= SearchScope.Subtree;
			// Paged and sorted by Name on the server, as in the group list.
			searcher.PageSize						= 1000;
			searcher.PropertiesToLoad.AddRange( new string[] { "Name" } );
			searcher.Sort.PropertyName				= "Name";

			SearchResultCollection				colUsers	= searcher.FindAll();

            System.Collections.Generic.List< string >		listUsers = new System.Collections.Generic.List< string >();

			foreach ( SearchResult rs in colUsers )
			{
				listUsers.Add( rs.Properties[ "Name" ][ 0 ].ToString() );
			}

			colUsers.Dispose();
			searcher.Dispose();

			return listUsers;
		}

		//--------------------------------------------
		public override SecurityUser LookupUser( string strUserName  )
		{
			// Users are matched by sAMAccountName, not by cn as groups are; the value is escaped
			// first.
			string	strQuery	= string.Format( "(&(objectCategory=user)(sAMAccountName={0}))", Utility.EscapeLdapFilterValue( strUserName ) );

			return LookupUserByPath( strQuery );
		}

		//--------------------------------------------
		private SecurityUser LookupUserByPath( string strUserPath  )
		{
			// strUserPath is a complete LDAP filter; FindOne gives the first match in the subtree,
			// or null.
			DirectorySearcher	deSearcher	= new DirectorySearcher(_deRoot,strUserPath );
			deSearcher.SearchScope			= SearchScope.Subtree;
			deSearcher.PropertiesToLoad.AddRange( new string[] { "Name", "objectSid" } );

			SearchResult		searchResult		= deSearcher.FindOne();

			if ( searchResult == null )
				return null;

			System.DirectoryServices.DirectoryEntry	deUser		= searchResult.GetDirectoryEntry();

			return new SecurityUser( deUser );
		}

		//-------------------------------------
		public override SecurityUser LookupUser( NameLookupBinder lookupInfo )
		{

			string	strQuery	= string.Empty;
			switch( lookupInfo.NameType )
			{
				//--------------
				case NameLookupBinder.ENameType.E_SID:
				{
					string NameStr = Utility.ConvertSIDtoADBinary( lookupInfo.Name );
					// Matches objectSid against the escaped bytes built by ConvertSIDtoADBinary.
					strQuery	= string.Format( "(&(objectCategory=user)(objectSid={0}))", NameStr );
					break;
				}
		
				//--------------
				case NameLookupBinder.ENameType.E_OBJECT_PATH:
				{
					// For E_OBJECT_PATH, Name is used unchanged as the whole search filter, so the
					// caller must pass a valid LDAP filter.
					strQuery = lookupInfo.Name;
					break;
				}
		
				case NameLookupBinder.ENameType.E_DOMAIN_FLAT_NAME:
				case NameLookupBinder.ENameType.E_DOMAIN_DNS_NAME:
				case NameLookupBinder.ENameType.E_PROPERTY_NAME:
				default:
				{
					// All the remaining types look up by sAMAccountName, the same as
					// LookupUser(string).
					strQuery		= string.Format( "(&(objectCategory=user)(sAMAccountName={0}))",
														Utility.EscapeLdapFilterValue( lookupInfo.Name ) );
					break;
				}
			}

			return LookupUserByPath( strQuery);
		}





		//--------------------------------------------
		private static void EnableAccount( System.DirectoryServices.DirectoryEntry de)
		{
			// The cast throws if userAccountControl has no value.
			int val = (int)de.Properties["userAccountControl"].Value;
			// Sets bit 0x0001 and commits it, so the reread below starts from the stored value.
			de.Properties["userAccountControl"].Value = val | 0x0001;
			de.CommitChanges();
		
			//ADS_UF_ACCOUNTDISABLE
			int iUserAccountControl = (int)de.Properties ["userAccountControl"].Value;
			// Masking with ~0x0002 clears only that bit; e.g. 0x0203 becomes 0x0201, and every
			// other flag is kept.
			de.Properties["userAccountControl"].Value = iUserAccountControl & ~0x0002;
			de.CommitChanges();
     
		}

		//-------------------------------------
		public override SecurityUser CreateUser( string strUserName, string strUserPassword  )
		{
			// The cn is the name as given, and the account goes directly under the domain root.
			string strUserNameFmt		= string.Format( "cn={0}", strUserName );

			DirectoryEntry newUser		= _deRoot.Children.Add(strUserNameFmt, _SCHEMA_CLASS_NAME );
			newUser.InvokeSet( "sAMAccountName", strUserName );
			// Committed first, so the object exists on the server before SetPassword is invoked on
			// it.
			newUser.CommitChanges();

			// If the password is rejected, this call throws while the account created above stays
			// in the directory.
			newUser.Invoke( "SetPassword", strUserPassword );

			newUser.CommitChanges();

			// The flags are changed only after the password has been set and committed.
			EnableAccount( newUser );

			return new SecurityUser( newUser );
		}

		//-------------------------------------
		public override void	DeleteUser( string strUserName  )
		{
		
			// Found by sAMAccountName anywhere in the subtree, then removed through its own parent
			// container; an unknown name does nothing.
			SecurityUser	securityUser		= LookupUser( strUserName );
			
			if (securityUser != null)
			{
				securityUser.DirectoryEntry.Parent.Children.Remove( securityUser.DirectoryEntry );
			}
		}
	}
}
