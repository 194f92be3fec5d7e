/*
 * Manages the local user accounts of this machine through the WinNT provider, in the same way the
 * local group manager handles groups. The constructor binds to the computer entry with its
 * children filtered to users, and every operation acts on those direct children. A name lookup
 * returns null on any failure, and a SID lookup scans each user and compares SID strings.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;


namespace Brareza.NS.Security.UserGroupManagement
{
	//---------------------------------------
	public class LocalSecurityUserManager : SecurityUserManager
	{

		private const string										_SCHEMA_CLASS_NAME			= "user";


		private string												_strRootPath;
		private System.DirectoryServices.DirectoryEntry				_deRoot;

		//--------------------------------------------
		public LocalSecurityUserManager()
		{
			string strMachine	= System.Environment.MachineName;
			_strRootPath		= string.Format( "WinNT://{0},computer", strMachine );
			_deRoot				= new System.DirectoryServices.DirectoryEntry( _strRootPath );
			// Limits child enumeration to user entries.
			_deRoot.Children.SchemaFilter.Add( _SCHEMA_CLASS_NAME );
		}

		//----------------------------------------
		public override System.Collections.Generic.List< string >			GetUserList()
		{
            System.Collections.Generic.List< string >		listUsers = new System.Collections.Generic.List< string >();

			foreach ( DirectoryEntry entry in _deRoot.Children )
			{
				if ( entry.SchemaClassName.ToLower() == _SCHEMA_CLASS_NAME )
				{
					listUsers.Add( entry.Name );
				}
			}

			// Sorted in memory with the default string comparer.
			listUsers.Sort();

			return listUsers;
		}

		//----------------------------------------
		public override SecurityUser			LookupUser( string strUserName )
		{
			try
			{
				// Find throws for an unknown name, and the catch returns null instead.
				DirectoryEntry		entry		= _deRoot.Children.Find( strUserName, _SCHEMA_CLASS_NAME );
				return new SecurityUser( entry );
			}
			catch{}

			return null;
		}

		//----------------------------------------
		public override SecurityUser			LookupUser( NameLookupBinder lookupInfo )
		{
			switch( lookupInfo.NameType )
			{
				//--------------
				case NameLookupBinder.ENameType.E_SID:
				{
					// Wraps each user and returns the first whose SID string equals Name; if none
					// match, the break leads to null.
					foreach ( DirectoryEntry entry in _deRoot.Children )
					{
						if ( entry.SchemaClassName.ToLower() == _SCHEMA_CLASS_NAME )
						{
							SecurityUser newUser	= new SecurityUser( entry );
							if ( newUser.SID.Value == lookupInfo.Name  )
								return newUser;
						}
					}
					break;
				}
		
				case NameLookupBinder.ENameType.E_DOMAIN_FLAT_NAME:
				case NameLookupBinder.ENameType.E_DOMAIN_DNS_NAME:
				case NameLookupBinder.ENameType.E_PROPERTY_NAME:
				// Other types go to the name lookup; there is no try here, so an exception in the
				// SID scan reaches the caller.
				default: return LookupUser( lookupInfo.Name );
			}

			return null;
		}

		//----------------------------
		public override SecurityUser CreateUser( string strUserName, string strUserPassword  )
		{
			DirectoryEntry newUser		= _deRoot.Children.Add( strUserName, _SCHEMA_CLASS_NAME );

			// There is no commit before SetPassword: the account and its password are written by
			// the one CommitChanges.
			newUser.Invoke( "SetPassword", strUserPassword );
			newUser.CommitChanges();

			return new SecurityUser( newUser );
		}

		//-------------------------------------
		public override void DeleteUser( string strUserName )
		{
		
			SecurityUser securityUser = LookupUser( strUserName );
			
			if (securityUser != null)
			{
				// Removed from the computer's children, where every local user sits.
				_deRoot.Children.Remove(securityUser.DirectoryEntry);
			}
		}
	}
}
