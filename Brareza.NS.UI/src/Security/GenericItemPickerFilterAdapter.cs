/*
 * Builds a hidden, multi-select item-tree picker inside a container control and uses it to edit
 * which folders a role's trustee holds non-inherited permissions on. CreatePicker adds the picker
 * under a fixed ID. ConfigurePicker and ConfigurePickerByView find the picker again by that ID,
 * register script that opens it, and preselect the folders where the trustee already has
 * non-inherited Read. SavePickerResults and SavePickerResultsByView compare that same starting set
 * with the user's selection, then remove or set default permissions, including on folder-group
 * descendants. OnFromXml loads the base class, the root folders and the hide-on-empty flag; Role
 * must be set before configuring or saving.
 */
using System;
using System.Configuration;
using System.Web.UI;
using System.Xml;
using Brareza.NS.ItemManagement;

using Brareza.Common;
using Brareza.NS.Configuration;
using Brareza.NS.Presentation;
using Brareza.NS.Tree;
using Brareza.NS.Utilities;
using Brareza.NS.UI.Controls;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.UI.Security.DataAccessLayer;
using Brareza.NS.Logging;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.NS.UI.Security
{
	/// <summary>
	/// The IPickerAdapter interface can be used to hook a control into the logic required for handling SRM GRC 
	/// </summary>
	[Serializable]
	public class GenericItemPickerFilterAdapter : PickerFilterAdapter
	{
		#region Member variables
		/// <summary>
		/// Stays Guid.Empty until OnFromXml reads a baseClassGuid element; CreatePicker passes it
		/// to the picker as a string.
		/// </summary>
		protected Guid m_baseClassGuid;
		protected Role m_role;
		protected RoleManagerFilter m_roleManagerFilter;
		/// <summary>
		/// Filled only by OnFromXml and copied into the picker by CreatePicker; the configure and
		/// save methods use the fixed list or a view's folders, not this one.
		/// </summary>
		protected GuidCollection m_rootFolders;
		/// <summary>
		/// Set to Always by OnFromXml when the element is missing or its text does not parse.
		/// </summary>
		protected HideOnEmpty m_hiddenOnEmpty;

		/// <summary>
		/// CreatePicker gives the picker this ID and FindPicker matches on it, so both must see the
		/// same value.
		/// </summary>
		protected readonly string m_pickerId = "pickerCtrl703a58380e8a4ea480b91b927aa8010d";	

		/// <summary>
		/// Copied to the picker only at creation, so it has to be set before CreatePicker runs.
		/// </summary>
		private bool m_itemPickerRegisterPostback = true;
		#endregion

		#region Constructors
		public GenericItemPickerFilterAdapter()
		{
			m_baseClassGuid = Guid.Empty;
			m_rootFolders = new GuidCollection();
		}
		#endregion

		#region Properties

		public Guid BaseClassGuid
		{
			get{ return m_baseClassGuid; }
		}

		public bool ItemPickerRegisterPostBack
		{
			get { return m_itemPickerRegisterPostback; }
			set { m_itemPickerRegisterPostback = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Configure an Item Picker for the selected base class and root folders.
		/// This configuration is used in Item Tree Tasks and Queries
		/// </summary>
		public override void ConfigurePicker( Control control )
		{
			// FindPicker returns null when CreatePicker has not added the picker to this
			// container; picker.ClientID below then throws.
			GenericItemPickerCtrl picker = FindPicker( control.Controls );
			// The return value is discarded; the call makes the page emit the __doPostBack client
			// function that the startup script calls.
			control.Page.ClientScript.GetPostBackEventReference( picker, string.Empty );

			// The script opens the picker's modal through a client function named from its
			// ClientID, then posts the page back.
			string script = string.Format( @"
				<script language='javascript'>
					{0}_ModalSend_OpenModal();
					__doPostBack('', '');
				</script>",
				picker.ClientID
				);
			// The key is built from the runtime type name, so the script is rendered at most once
			// per page; ConfigurePickerByView uses the same key.
			control.Page.ClientScript.RegisterStartupScript( typeof( GenericItemPickerFilterAdapter ), GetType().FullName + "_startup", script );
			
			// Clearing first keeps repeated configuration from piling up old selections.
			picker.SelectedItems.Clear();
			// Preselects the descendants of the fixed root folders where the role's trustee holds
			// a non-inherited Read permission.
			picker.SelectedItems.AddRange( SecurityUtilities.GetDescendentsWithNoninheritedPermission( GetSRMAllItemsRootFolders(), Role.Trustee, SecurityPermissionConstant.Read, true ) );
		}
		
		/// <summary>
		/// Works like ConfigurePicker, but the root folders come from the StandardRoleManagerFilter
		/// item with the given guid.
		/// </summary>
		public override void ConfigurePickerByView( Control control, Guid srmFilterGuid )
		{
			GenericItemPickerCtrl picker = FindPicker( control.Controls );
			control.Page.ClientScript.GetPostBackEventReference( picker, string.Empty );

			string script = string.Format( @"
				<script language='javascript'>
					{0}_ModalSend_OpenModal();
					__doPostBack('', '');
				</script>",
				picker.ClientID
				);
			control.Page.ClientScript.RegisterStartupScript( typeof( GenericItemPickerFilterAdapter ), GetType().FullName + "_startup", script );

			// Fill the picker with existing folders to which this target has no-inherit rights
			StandardRoleManagerFilter srmView = Brareza.NS.ItemManagement.Item.GetItem<StandardRoleManagerFilter>( srmFilterGuid );
			GuidCollection rootFolders = srmView.RootFolders;

			picker.SelectedItems.Clear();
			picker.SelectedItems.AddRange( SecurityUtilities.GetDescendentsWithNoninheritedPermission( rootFolders, Role.Trustee, SecurityPermissionConstant.Read, true ) );
		}

		/// <summary>
		/// Returns a new collection of five fixed folders on each call; it is used whenever no view
		/// guid is supplied.
		/// </summary>
		private GuidCollection GetSRMAllItemsRootFolders()
		{
			return new GuidCollection()
			{
				new Guid( "297171fd-395f-41d8-a482-ea4271bc9572" ),		// Task folder
				new Guid( "FEC994AE-1787-44C2-B5EC-E94D210838C9" ),		// Configuration item folder
				new Guid( "4D4D03C6-CB51-4502-886F-13F756198B1B" )		// Inventory item folder
				,new Guid( "5d9e00c1-146f-478b-a94d-ccbbe89e0347" )		// Scripts Folder
				,new Guid( "bb095c12-8c5f-47ee-b558-060315c0f37c" )		// Event Folder
			};
		}

		/// <summary>
		/// Creates the picker control inside of the container
		/// </summary>
		public override void CreatePicker( Control control, bool postBack )
		{
			// The picker is added to the container before its properties are set, and FindPicker
			// later finds it among the container's direct children.
			GenericItemPickerCtrl picker = new GenericItemPickerCtrl();
			picker.ID = m_pickerId;
			control.Controls.Add( picker );

			picker.StoredProcName = "spGetTree";
			picker.ExcludeResources = true;
			// Multi-select lets the user choose any number of folders, and SavePickerResultsByView
			// handles each of them.
			picker.SingleSelect = false;
			picker.ControlVisible = false;
			picker.BaseClassOnly = false;
			picker.SelectionMode = TreeSelectionMode.SelectedItemOnly;
			// Reads the value loaded by OnFromXml, so OnFromXml has to run before this for the XML
			// setting to take effect.
			picker.HideOnEmptyFlag = HideFolderOnEmptyFlag;
			// Limits the tree to items that meet both the read and the write permission groups.
			picker.RequiredPermissions = GetRequiredPermissionsToDisplayInSRM();
			picker.RegisterPostBack = ItemPickerRegisterPostBack;

			// When no base class has been loaded, this is the string form of Guid.Empty.
			picker.ClassGuid = m_baseClassGuid.ToString();
			// Clearing and then copying makes the picker's root folders match m_rootFolders
			// exactly.
			picker.RootFolders.Clear();
			foreach( Guid g in m_rootFolders )
			{
				picker.RootFolders.Add( g );
			}
		}

		private GuidCollection GetRequiredPermissionsToDisplayInSRM()
		{
			return new GuidCollection() {	
				SecurityPermissionConstant.ReadPermissions,
				SecurityPermissionConstant.WritePermissions 
			};
		}

		/// <summary>
		/// use the role set by the Role property to determine what the base class should be.  The IList
		/// that was passed to the configurationForRole() is vm_SecurityDescriptor.IList
		/// </summary>
		public override Role Role
		{
			get { return m_role; }
			set { m_role = value; }
		}

		/// <summary>
		/// Sets the RoleManagerFilter that is used to configure the picker
		/// </summary>
		public override RoleManagerFilter RoleManagerFilter
		{
			get { return m_roleManagerFilter; }
			set { m_roleManagerFilter = value; }
		}

		public virtual GuidCollection RootFolders
		{
			get{ return m_rootFolders; }
		}

		public HideOnEmpty HideFolderOnEmptyFlag
		{
			get{ return m_hiddenOnEmpty; }
		}

		/// <summary>
		/// Save the results of the control into the security descriptors for the role.
		/// </summary>
		public override System.Guid SavePickerResults( Control control )
		{
			// Guid.Empty makes SavePickerResultsByView use the fixed root-folder list.
			return SavePickerResultsByView( control, Guid.Empty );
		}

		/// <summary>
		/// Save the results of the control into the security descriptors for the role.
		/// </summary>
		public override System.Guid SavePickerResultsByView( Control control, Guid srmViewGuid )
		{
			// This check comes first because every permission change below is made for
			// Role.Trustee.
			if( m_role == null )
			{
				throw new BrireRenException( "No role specified" );
			}
	
			// Get access to the control
			GenericItemPickerCtrl picker = FindPicker( control.Controls );

			// Determine the defaut permissions to which the new items will be assigned
			GuidCollection defaultPermissions;
			// Uses the filter's default permissions when a filter is set; otherwise it grants Read
			// only.
			if( m_roleManagerFilter != null )
			{
				defaultPermissions = m_roleManagerFilter.DefaultPermissions;
			}
			else
			{
				defaultPermissions = new GuidCollection();
				defaultPermissions.Add( SecurityPermissionConstant.Read );
			}
			
			// Obtain Folders with non-inheriting permissions
			GuidCollection descendentFolders;
			GuidCollection roleFolders;

			GuidCollection rootFolders = null;

			// These are the same root folders the configure methods used to preselect, so the
			// comparison below is against what the picker first showed.
			if( srmViewGuid != Guid.Empty )
			{
				StandardRoleManagerFilter srmView = Brareza.NS.ItemManagement.Item.GetItem<StandardRoleManagerFilter>( srmViewGuid );
				rootFolders = srmView.RootFolders;
			}
			else
			{
				rootFolders = GetSRMAllItemsRootFolders();
			}

			// The permission state before saving: descendants where the trustee holds a
			// non-inherited Read permission.
			descendentFolders = SecurityUtilities.GetDescendentsWithNoninheritedPermission(
				rootFolders, Role.Trustee, SecurityPermissionConstant.Read, true );

			// For example, if descendentFolders is {A,B} and the selection is {B,C}, A loses its
			// default permissions, C gains them, and B is left unchanged.
			roleFolders = picker.SelectedItems;
			// Each failed removal is logged and the loop goes on with the next folder.
			foreach( Guid folderGuid in descendentFolders )
			{
				if( !roleFolders.Contains( folderGuid ) )
				{
					try
					{
						SecurityUtilities.RemoveNoninheritedPermissions( folderGuid, Role.Trustee, defaultPermissions );
					}
					catch( Exception ex )
					{
						EventLog.ReportException( 
							string.Format( "Failed to remove permissions from non-inheriting descendent '{0}' for trustee '{1}'.", folderGuid.ToString( "B" ), Role.Trustee.Identity ),
							ex );
					}
				}
			}

			// Remove the permissions from the grouped descendents that are no longer selected
			List<Guid> groupedDescendents = UISecurityDataAccessLayer.Instance.spGetFolderGroupDescendantsNonInheriting( new List<Guid>( descendentFolders ) );

			// Folder-group descendants of the previous folders that are not selected also lose
			// their default permissions.
			foreach( Guid groupedDescendentGuid in groupedDescendents )
			{
				if( !roleFolders.Contains( groupedDescendentGuid ) )
				{
					try
					{
						SecurityUtilities.RemoveNoninheritedPermissions( groupedDescendentGuid, Role.Trustee, defaultPermissions );
					}
					catch( Exception ex )
					{
						EventLog.ReportException( 
							string.Format( "Failed to remove permissions from non-inheriting descendent '{0}' for trustee '{1}'.", groupedDescendentGuid.ToString( "B" ), Role.Trustee.Identity ),
							ex );
					}
				}
			}

			// Selected folders that did not already hold non-inherited Read are given the default
			// permissions.
			foreach( Guid folderGuid in roleFolders )
			{
				if( !descendentFolders.Contains( folderGuid) )
				{
					try
					{
						SecurityUtilities.SetNonInheritedPermissions( folderGuid, Role.Trustee, defaultPermissions );
					}
					catch( Exception ex )
					{
						EventLog.ReportException(
							string.Format( "Failed to add permissions to item '{0}' for trustee '{1}'.", folderGuid.ToString( "B" ), Role.Trustee.Identity ),
							ex );		
					}
				}
			}

			List<Guid> groupedSecurityDescriptors;
			// Folder-group descendants of the selected folders get the default permissions unless
			// they are already in descendentFolders.
			groupedSecurityDescriptors = UISecurityDataAccessLayer.Instance.spGetFolderGroupDescendantsNonInheriting( new List<Guid>( roleFolders ) );
		
			foreach( Guid groupedDescendentGuid in groupedSecurityDescriptors )
			{
				if( !descendentFolders.Contains( groupedDescendentGuid ) )
				{
					try
					{
						SecurityUtilities.SetNonInheritedPermissions( groupedDescendentGuid, Role.Trustee, defaultPermissions );
					}
					catch( Exception ex )
					{
						EventLog.ReportException(
							string.Format( "Failed to add permissions to non-inheriting descendent '{0}' for trustee '{1}'.", groupedDescendentGuid.ToString( "B" ), Role.Trustee.Identity ),
							ex );		
					}
				}
			}

			// Returns the first selected folder, or Guid.Empty when nothing is selected.
			if( roleFolders.Count > 0 )
			{
				return roleFolders[0];
			}
		
			return Guid.Empty;
		}

		/// <summary>
		/// Keeps only those descendants of m_rootFolders with non-inherited Read whose security
		/// descriptor has an entry for the current user or one of their token groups that holds
		/// both the read and the write permission groups.
		/// </summary>
		private GuidCollection GetOriginalSelectedItemsInPicker( Trustee selectedTrustee, GuidCollection rootFolders )
		{
			GuidCollection originalDescendents = SecurityUtilities.GetDescendentsWithNoninheritedPermission( m_rootFolders, selectedTrustee, SecurityPermissionConstant.Read, true );
			string[] tokenGroups = SecurityContextManager.GetTokenGroupsFromContext();

			// The group tokens are followed by the user token; with 3 groups, the array has 4
			// slots and the user is at index 3.
			string[] trusteeTokens = new string[tokenGroups.Length + 1];
			tokenGroups.CopyTo( trusteeTokens, 0 );
			trusteeTokens[tokenGroups.Length] = SecurityContextManager.GetTokenUserFromContext();

			ItemPermissionAccess readAccess = SecurityPermissionManager.GetPermission( SecurityPermissionConstant.ReadPermissions );
			ItemPermissionAccess writeAccess = SecurityPermissionManager.GetPermission( SecurityPermissionConstant.WritePermissions );

			GuidCollection fileredDescendants = new GuidCollection();
			foreach( Guid f in originalDescendents )
			{
				bool addedItem = false;
				// Items that cannot be loaded are logged as a warning and skipped.
				Item item = (Item) Item.GetItem( f );
				if(item != null)
				{
					SecurityDescriptor desc = SecurityHierarchyManager.GetEntitySecurityDescriptor( item.SecurityGuid );

					for( int i = 0; i < desc.DiscretionaryAccessControlList.Count; i++ )
					{
						foreach( string tokenString in trusteeTokens )
						{
							Trustee trustee = new Trustee( tokenString, TrusteeType.User );
							AllowAccessControlEntry current = (AllowAccessControlEntry) desc.DiscretionaryAccessControlList[i];

							if( current.Trustee.Equals( trustee ) 
								&& current.Permissions.Contains( readAccess ) 
								&& current.Permissions.Contains( writeAccess ) )
							{
								fileredDescendants.Add( f );
								addedItem = true;
								break;
							}
						}

						// Leaves the outer loop too after a match, so each item is added at most
						// once.
						if( addedItem )
						{
							break;
						}
					}
				}
				else
				{
					EventLog.ReportWarning( string.Format( "Unable to retrieve item {0} during the process of configuring the item picker control. This can be caused by the removal of an item by another process during the execution.", f.ToString( "B" ) ) );
				}
			}

			return fileredDescendants;
		}

		/// <summary>
		/// Searches only direct children, not nested ones, and returns null when none has the
		/// picker ID.
		/// </summary>
		protected GenericItemPickerCtrl FindPicker( ControlCollection controls )
		{
			GenericItemPickerCtrl picker;
			foreach( Control c in controls )
			{
				if( c.ID == this.m_pickerId )
				{
					picker = (GenericItemPickerCtrl)c;
					return picker;
				}
			}
			return null;
		}

		public override void OnToXml( Guid itemGuid, XmlTextWriter writer )
		{
			// Only the hide-on-empty flag is written, using its enum name.
			writer.WriteElementString( "hideFoldersOnEmptyFlag", m_hiddenOnEmpty.ToString() );
		}

		public override void OnFromXml( Guid itemGuid, XmlNode itemNode )
		{
			// A missing node makes InnerText throw NullReferenceException, which is caught and
			// treated as Guid.Empty; malformed text raises a schema exception instead.
			XmlNode baseClassNode = itemNode.SelectSingleNode( "baseClassGuid" );
			try
			{
				m_baseClassGuid = new Guid( baseClassNode.InnerText );
			}
			catch( NullReferenceException )
			{
				m_baseClassGuid = Guid.Empty;
			}
			catch( FormatException exc )
			{
				throw new BrireRenXmlSchemaException( string.Format( "baseClassGuid element missing item '{0}' of type '{1}' does not contain a valid GUID", itemGuid, System.Reflection.MethodBase.GetCurrentMethod().ReflectedType ), exc );
			}

			XmlNode rootFolders = itemNode.SelectSingleNode( "rootFolders" );

			// The rootFolders element is required, although it may hold no entries.
			if( rootFolders == null )
			{
				throw new BrireRenXmlSchemaException( string.Format( "rootFolders element missing from XML of item '{0}' of type '{1}'", itemGuid, System.Reflection.MethodBase.GetCurrentMethod().ReflectedType ) );
			}

			// Clearing first means a second load replaces the folders instead of adding to them.
			m_rootFolders.Clear();

			foreach( XmlNode node in rootFolders.SelectNodes( "rootFolder" ) )
			{
				try
				{
					m_rootFolders.Add( new Guid( node.InnerText ) );
				}
				catch( FormatException exc )
				{
					throw new BrireRenXmlSchemaException( string.Format( "rootFolder element missing item '{0}' of type '{1}' does not contain a valid GUID. Value ignored.", itemGuid, System.Reflection.MethodBase.GetCurrentMethod().ReflectedType ), exc );
				}
			}

			// The flag is optional; when it is missing, Always is used.
			XmlNode hideFoldersOnEmptyFlag = itemNode.SelectSingleNode( "hideFoldersOnEmptyFlag" );
			if( hideFoldersOnEmptyFlag == null )
			{
				m_hiddenOnEmpty = HideOnEmpty.Always;
				return;
			}

			try
			{
				// Parsing is by enum name and ignores case, so "always" gives Always; unknown
				// names log a warning and fall back to Always.
				m_hiddenOnEmpty = (HideOnEmpty)Enum.Parse( typeof( HideOnEmpty ), hideFoldersOnEmptyFlag.InnerText, true );
			}
			catch( System.ArgumentException )
			{
				EventLog.ReportWarning( "Error in reading tag <item\\HiddenOnEmptyItems>. The default value of 'Always' is set.", System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.ToString() );
				m_hiddenOnEmpty = HideOnEmpty.Always;
			}
		}
		#endregion
	}
}
