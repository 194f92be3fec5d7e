/*
 * Manages the local groups of the machine this process runs on, through the WinNT provider. The
 * constructor binds to the computer entry and filters its children to groups, and listing, lookup,
 * creation and deletion all act on those direct children. A name lookup uses Children.Find and
 * turns any failure into null, while a SID lookup walks every group and compares SID strings.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;



namespace Brareza.NS.Security.UserGroupManagement
{
	//---------------------------------------
	public class LocalSecurityGroupManager : SecurityGroupManager
	{

		private const string										_SCHEMA_CLASS_NAME			= "group";


		private string												_strRootPath;
		private System.DirectoryServices.DirectoryEntry				_deRoot;

		//--------------------------------------------
		public LocalSecurityGroupManager()
		{
			string strMachine	= System.Environment.MachineName;
			_strRootPath		= string.Format( "WinNT://{0},computer", strMachine  );
			_deRoot				= new System.DirectoryServices.DirectoryEntry( _strRootPath );
			// SchemaFilter makes enumerating Children yield only group entries, so the loops below
			// skip users and other objects.
			_deRoot.Children.SchemaFilter.Add( _SCHEMA_CLASS_NAME );
		}


		//----------------------------------------
		public override System.Collections.Generic.List<string> GetGroupList()
		{
			System.Collections.Generic.List< string >		listGroups = new System.Collections.Generic.List< string >();

			foreach ( DirectoryEntry entry in _deRoot.Children )
			{
				// The class name is checked again, in lower case, before the entry is counted.
				if ( entry.SchemaClassName.ToLower() == _SCHEMA_CLASS_NAME )
				{
					listGroups.Add( entry.Name );
				}
			}

			// Sorted in memory with the default string comparer, to give an ordered list.
			listGroups.Sort();

			return listGroups;
		}


		//--------------------------------------------
		public override SecurityGroup LookupGroup( string strGroupName  )
		{
			try
			{
				// Find throws when no such group exists; the empty catch turns that, and any other
				// failure, into null.
				DirectoryEntry		entry		= _deRoot.Children.Find( strGroupName, _SCHEMA_CLASS_NAME );
				return new SecurityGroup( entry );
			}
			catch{}

			return null;
		}


		//--------------------------------------------
		public override SecurityGroup LookupGroup( NameLookupBinder lookupInfo  )
		{
			try
			{
				switch( lookupInfo.NameType )
				{
					//--------------
					case NameLookupBinder.ENameType.E_SID:
					{
						// A linear scan that wraps each group and returns the first whose
						// SID.Value equals Name exactly, so the SID must be given in that same
						// string form.
						foreach ( DirectoryEntry entry in _deRoot.Children )
						{
							if ( entry.SchemaClassName.ToLower() == _SCHEMA_CLASS_NAME )
							{
								SecurityGroup newGroup	= new SecurityGroup( entry );
								if ( newGroup.SID.Value == lookupInfo.Name  )
									return newGroup;
							}
						}
						return null;
					}
		
					case NameLookupBinder.ENameType.E_DOMAIN_FLAT_NAME:
					case NameLookupBinder.ENameType.E_DOMAIN_DNS_NAME:
					case NameLookupBinder.ENameType.E_PROPERTY_NAME:
					// Every other type, E_OBJECT_PATH included, falls back to a lookup by name.
					default: return LookupGroup( lookupInfo.Name );
				}
			}
			catch{}

			return null;
		}



		//------------------------------------------------
		public override SecurityGroup CreateGroup( string strGroupName  )
		{
			// Local groups are added under their plain name, without the cn= prefix the LDAP
			// manager uses.
			DirectoryEntry entry = _deRoot.Children.Add( strGroupName, _SCHEMA_CLASS_NAME );
			entry.CommitChanges();
			return new SecurityGroup( entry );
		}

		//--------------------------------------------
		public override SecurityGroup CreateGroup( string strGroupName, string strGroupDescription  )
		{
			DirectoryEntry	groupEntry		= _deRoot.Children.Add( strGroupName, _SCHEMA_CLASS_NAME );
			groupEntry.InvokeSet( "Description", strGroupDescription );
			groupEntry.CommitChanges();

			return new SecurityGroup( groupEntry );
		}

		//----------------------------
		public override void DeleteGroup( string strGroupName  )
		{
		
			SecurityGroup securityGroup = LookupGroup( strGroupName );
			
			if (securityGroup != null)
			{
				// Removed from the computer's children, where every local group sits.
				_deRoot.Children.Remove(securityGroup.DirectoryEntry);
			}

		}
	}
}
