/*
 * Configures which permissions a role may be granted on items. It reads and rewrites a role's
 * entries in an item's access control list, and it keeps its settings in item XML. Picker UI work
 * goes to a GenericItemPickerFilterAdapter, and each picker call first sets the adapter's Role.
 * GetItemPermissions and SetItemPermissions check the caller's privileges and the item's security
 * before touching its descriptor. OnFromXml and OnToXml read and write the same elements. The
 * treeCreated flag they exchange tells whether this filter owns a tree. If it does, OnSaveCommit
 * builds the tree from the root folders, and OnDeleteCommit removes it.
 */
using System;
using System.Xml;
using System.Web.UI;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Serialization;
using Brareza.NS.Tree;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Security
{
	[Serializable]
	[System.Runtime.InteropServices.Guid("6a91a408-57b2-4480-b5dd-8ca010d3e62c")]
  public class StandardRoleManagerFilter : RoleManagerFilter
  {
    /// <summary>
    /// Starts every collection empty, so the Clear calls in OnFromXml and the loops in
    /// GetPermissions and OnToXml never meet a null collection.
    /// </summary>
    public StandardRoleManagerFilter()
    {
      this.m_adapter = new GenericItemPickerFilterAdapter();
      ((GenericItemPickerFilterAdapter)this.m_adapter).ItemPickerRegisterPostBack = false;
      this.m_allPermissions = false;
      this.m_baseClassGuid = Guid.Empty;
			this.m_defaultPermissions = new GuidCollection();
      this.m_permissions = new GuidCollection();
      this.m_permissionItemTypes = new GuidCollection();
      this.m_rootFolders = new GuidCollection();
      this.m_treeGuid = Guid.Empty;
    }
    
    /// <summary>
    /// A single adapter is shared by all picker calls; because Role is reassigned on each call, it
    /// always acts for the role of the most recent call.
    /// </summary>
    protected PickerFilterAdapter m_adapter;
		protected bool m_allPermissions;
		protected Guid m_baseClassGuid;
		protected GuidCollection m_defaultPermissions;
    protected GuidCollection m_permissions;
    protected GuidCollection m_permissionItemTypes;
		protected GuidCollection m_rootFolders;
    /// <summary>
    /// Set by OnFromXml from the Created attribute or when a fresh tree guid is generated; it
    /// decides tree creation on save, tree deletion on delete, and how treeGuid is written.
    /// </summary>
    protected bool treeCreated = false;
    protected Guid m_treeGuid;

    public override void ConfigurePicker(Role role, Control control)
    {
      this.m_adapter.Role = role;
      this.m_adapter.ConfigurePicker(control);
    }

    public override void ConfigurePickerByView(Role role, Control control, Guid srmfilterGuid)
    {
        this.m_adapter.Role = role;
        this.m_adapter.ConfigurePickerByView(control, srmfilterGuid);
    }

    /// <summary>
    /// The adapter receives a reference back to this filter before it builds the picker controls.
    /// </summary>
    public override void CreatePicker(Control control, bool postBack)
    {
      this.m_adapter.RoleManagerFilter = (RoleManagerFilter)this;
      this.m_adapter.CreatePicker(control, postBack);
    }

    /// <summary>
    /// Gets the default permissions for the filter.
    /// </summary>
    /// <returns><see cref="GuidCollection"/> of default permissions</returns>
    public override GuidCollection DefaultPermissions
    {
        get
        {
            return this.m_defaultPermissions;
        }
    }

    /// <summary>
    /// Gets the root folders for the filter.
    /// </summary>
    /// <returns><see cref="GuidCollection"/> of root folder guids</returns>
    public GuidCollection RootFolders
    {
        get
        {
            return this.m_rootFolders;
        }
    }

    /// <summary>
    /// Checks to see if this role is read only
    /// </summary>
    /// <param name="role"></param>
    /// <returns></returns>
    public override bool IsReadOnly(Role role)
    {
      // checks to see if this role is read only        
      return role.Identifier == SecurityRoleConstant.BrarezaAdministratorsGuid;
    }
    
    /// <summary>
    /// Returns the identifiers of the role's permissions on the item. With inherited false it uses
    /// only explicit entries (InheritsFrom empty); with inherited true it uses only inherited
    /// entries. Two matching entries of the same kind can add the same identifier twice, since no
    /// duplicate check is made across entries.
    /// </summary>
    public override GuidCollection GetItemPermissions(IItem item, Role role, bool inherited)
    {
      if (item == null)
      {
        throw new ArgumentNullException("item");
      }

      if (role == null)
      {
        throw new ArgumentNullException("role");
      }

      BrarezaResourceManager rm;
      ItemPermissionAccessCollection permissions;

      rm = (BrarezaResourceManager)
        BrarezaResourceManager.GetResourceManager();

      // Two checks run before the descriptor is read: the caller needs the ViewSecurity privilege,
      // and the item must allow reading its security; the item must be an Item for that cast.
      if (!SecurityContextManager.GetEffectivePrivileges(
        ).Contains(SecurityPrivilegeConstant.ViewSecurity))
      {
        throw new BrireRenSecurityException(rm.GetString("No View Security"));
      }

      if (!((Item)item).CanReadSecurity())
      {
        throw new BrireRenSecurityException(string.Format(rm.GetString
          (	"No Item Read Security Permission"), item.Guid)
          );
      }

      // RunReport is expanded on output into RunReports plus SaveReports: an entry holding {Read,
      // RunReport} reports {Read, RunReports, SaveReports}.
      ItemPermissionAccess permissionAccess = SecurityPermissionManager.GetPermission(SecurityPermissionConstant.RunReport);
      ItemPermissionAccess runReports = SecurityPermissionManager.GetPermission(SecurityPermissionConstant.RunReports);
      ItemPermissionAccess saveReports = SecurityPermissionManager.GetPermission(SecurityPermissionConstant.SaveReports);


			GuidCollection permissionGuids = new GuidCollection();

      SecurityDescriptor descriptor = SecurityHierarchyManager.GetEntitySecurityDescriptor(item.Guid);

      // Go through all items and see if the role in question is in there
      for(int i=0; i < descriptor.DiscretionaryAccessControlList.Count; i++)
      {        
        // Every entry in the list is cast to AllowAccessControlEntry, so an entry of another type
        // throws InvalidCastException.
        AllowAccessControlEntry ace =  (AllowAccessControlEntry)descriptor.DiscretionaryAccessControlList[i];
        
        //match the ACE from the trustee
        if(ace.Trustee.Equals(role.Trustee))
        {          
          // Their current permissions on the item
          permissions = ace.Permissions;

					// generate the permission list
					if (permissions.Contains(permissionAccess))
					{
						// replace Run Reports with Run Report, Run Reports, and Save Reports
						permissions.Remove(permissionAccess);
						// The Contains checks stop RunReports or SaveReports from appearing twice
						// when the entry already held them.
						if (!permissions.Contains(runReports))
						{
							permissions.Add(runReports);
						}
						if (!permissions.Contains(saveReports))
						{
							permissions.Add(saveReports);
						}
					}
					foreach(ItemPermissionAccess access in permissions)
					{                       
						// InheritsFrom belongs to the entry, not the permission, so all
						// permissions of one entry are either all taken or all skipped.
						Guid inheritedGuid = ace.InheritsFrom;
						//if this permission has not been inherited and we don't care about inherited items add it
						if(inheritedGuid.Equals(Guid.Empty) && inherited == false)
						{
							permissionGuids.Add(access.Identifier);                  
						}
						//otherwise if this permission is not equal to empty it has been inherited and we do
						else if(!ace.InheritsFrom.Equals(Guid.Empty))
						{
							if(inherited == true)
							{
								permissionGuids.Add(access.Identifier);
							}
						}                        
					}
				}
      }          

			return permissionGuids;
    }

    /// <summary>
    /// Builds the candidate set in one of two ways. With the all flag it takes every installed
    /// permission. Otherwise it takes the listed permissions plus all permissions of each listed
    /// item class. It then keeps only candidates that apply to the item, once each, in candidate
    /// order. For example, candidates {A, B, B, C} and item permissions {B, C, D} give {B, C}.
    /// </summary>
    public override ItemPermissionAccessCollection GetPermissions(IItem item)
    {
			ItemPermissionAccessCollection filterPermissions;
			ItemPermissionAccessCollection itemPermissions;
			ItemPermissionAccessCollection permissions = new ItemPermissionAccessCollection();

			if (this.m_allPermissions == true)
			{
				permissions.AddRange(SecurityPermissionManager.GetPermissions());
			}
			else
			{
				foreach(Guid permissionGuid in this.m_permissions)
				{
					// A listed guid whose lookup throws is logged as a warning and skipped, so one
					// bad entry does not stop the rest.
					try 
					{
						permissions.Add(SecurityPermissionManager.GetPermission(permissionGuid));
					} 
					catch (Exception)
					{
						EventLog.ReportWarning(
							string.Format("Permission '{0}' is not an installed permission. Value ignored.",
								permissionGuid));
					}
				}
				// Overlap between item-class permissions and listed permissions is allowed here;
				// the filtering loop below removes the duplicates.
				foreach(Guid itemClassGuid in this.m_permissionItemTypes)
				{
					permissions.AddRange(SecurityPermissionManager.GetPermissionsForItemClass(
						itemClassGuid));
				}
			}

			// only return the permissions that are applicable to the item
			filterPermissions = new ItemPermissionAccessCollection();
			itemPermissions = SecurityPermissionManager.GetPermissionsForItem (item.Guid);
      
			foreach(ItemPermissionAccess iea in permissions)
			{
				if(itemPermissions.Contains(iea) && !filterPermissions.Contains(iea))
				{
					filterPermissions.Add(iea);
				}
			}

			return filterPermissions;
    }

    /// <summary>
    /// Sets the adapter's role first, then returns the guid the adapter produces from the picker
    /// control.
    /// </summary>
    public override Guid SavePickerResults(Role role, Control control)
    {
      this.m_adapter.Role = role;
			return this.m_adapter.SavePickerResults (control);
    }

    public override Guid SavePickerResultsByView(Role role, Control control, Guid srmViewGuid)
    {
        this.m_adapter.Role = role;
        return this.m_adapter.SavePickerResultsByView(control, srmViewGuid);
    }

    /// <summary>
    /// Replaces the role's explicit permissions on the item. Every non-inherited entry for the
    /// role's trustee is removed and one new entry holding exactly the given permissions is
    /// appended. Inherited entries stay. An empty collection still adds an entry, one with no
    /// permissions.
    /// </summary>
    public override void SetItemPermissions(IItem item, Role role, GuidCollection permissionGuids)
    {
      if (item == null)
      {
        throw new ArgumentNullException("item");
      }

      if (role == null)
      {
        throw new ArgumentNullException("role");
      }

      if (permissionGuids == null)
      {
        throw new ArgumentNullException("permissionGuids");
      }

      AllowAccessControlEntry ace;
      BrarezaResourceManager rm;
      ItemPermissionAccessCollection permissions;

      rm = (BrarezaResourceManager)
        BrarezaResourceManager.GetResourceManager();

      // Requires the ChangeSecurity privilege and write access to the item's security; the item
      // must be an Item for that cast.
      if (!SecurityContextManager.GetEffectivePrivileges(
        ).Contains(SecurityPrivilegeConstant.ChangeSecurity))
      {
        throw new BrireRenSecurityException(rm.GetString(
          "No Change Security"));
      }

      if (!((Item)item).CanWriteSecurity())
      {
        throw new BrireRenSecurityException(string.Format(rm.GetString
          (	"No Item Write Security Permission"), item.Guid)
          );
      }

      SecurityDescriptor descriptor =
        SecurityHierarchyManager.GetEntitySecurityDescriptor(item.Guid);

      for (int i=0; i < descriptor.DiscretionaryAccessControlList.Count; i++)
      {
        ace = (AllowAccessControlEntry)
          descriptor.DiscretionaryAccessControlList[i] ;

        if (ace.Trustee.Equals(role.Trustee) && (ace.InheritsFrom == Guid.Empty))
        {
          // Delete all matching ACEs
          descriptor.DiscretionaryAccessControlList.RemoveAt(i);
          // Stepping back re-checks the entry that shifted into slot i after RemoveAt; without it,
          // the second of two adjacent matching entries would be skipped.
          i--;
        }
      }

      permissions = new ItemPermissionAccessCollection();
      foreach (Guid permissionGuid in permissionGuids)
      {
        // Lookups are not caught here; an exception from one propagates before
        // SetEntitySecurityDescriptor is called, so nothing is saved.
        permissions.Add(
          SecurityPermissionManager.GetPermission(permissionGuid));
      }

      ace= new AllowAccessControlEntry(role.Trustee, permissions);
      descriptor.DiscretionaryAccessControlList.Add(ace);

      // Inheritance flags are always passed, and ApplyToNonContainers only when the descriptor is
      // inheriting, otherwise 0.
      SecurityHierarchyManager.SetEntitySecurityDescriptor(item.Guid,
        descriptor,
        SecurityDescriptorFlag.DiscretionaryAccessControlListInheritanceFlags,
        descriptor.Inheriting ? SecurityHierarchyFlag.ApplyToNonContainers : 0);
    }

    public override Guid TreeGuid
    {
        get
        {
            return this.m_treeGuid;
        }
        set
        {
            this.m_treeGuid = value;
        }
    }

	/// <summary>
	/// Delete any associated tree with this filter
	/// </summary>
    protected override void OnDeleteCommit()
    {
      // The tree is deleted only when this filter created it; a tree the filter merely refers to
      // is left in place.
      base.OnDeleteCommit();

      if (this.treeCreated)
      {
        Item.DeleteItem (this.TreeGuid);
      }
    }

    /// <summary>
    /// When the filter is reloaded do not lose the associated tree
    /// </summary>
    /// <param name="itemNode"></param>
    protected override void OnFromXml(XmlNode itemNode)
    {
        // Each collection is cleared before it is read, so reloading replaces the settings instead
        // of appending to them.
        this.m_permissions.Clear();
        XmlNode permissionsNode = itemNode.SelectSingleNode("permissions");

        if (permissionsNode != null)
        {
            try
            {
                // The all flag is true only for the text "1" after trimming; "true", "yes" or a
                // missing attribute give false.
                this.m_allPermissions = permissionsNode.Attributes["all"] != null
                  && permissionsNode.Attributes["all"].Value.Trim() == "1";
            }
            catch (FormatException error)
            {
                throw new BrireRenInvalidXmlSchemaException(
                    string.Format("all attribute of the permissions element is invalid in the XML of an '{0}' item with GUID '{1}'",
                      GetType().FullName, Guid), error);
            }

            // A permission whose text is not a valid guid is logged and skipped; the others are
            // still loaded.
            foreach (XmlNode permissionNode in permissionsNode.SelectNodes("permission"))
            {
                try
                {
                    this.m_permissions.Add(new Guid(permissionNode.InnerText));
                }
                catch (FormatException)
                {
                    Brareza.NS.Logging.EventLog.ReportError(
                        string.Format("Text of a permission element '{0}' is not a valid GUID in the XML of an '{1}' item with GUID '{2}'. Value ignored.",
                          permissionNode.InnerText, GetType().FullName, Guid));
                }
            }
        }
        this.m_permissionItemTypes.Clear();
        foreach (XmlNode permissionItemTypeNode in itemNode.SelectNodes("permissionItemTypes/permissionItemType"))
        {
            try
            {
                this.m_permissionItemTypes.Add(new Guid(permissionItemTypeNode.InnerText));
            }
            catch (FormatException)
            {
                Brareza.NS.Logging.EventLog.ReportError(
                    string.Format("Text of a permissionGroupItemType element '{0}' is not a valid GUID in the XML of an '{1}' item with GUID '{2}'. Value ignored.",
                      permissionItemTypeNode.InnerText, GetType().FullName, Guid));
            }
        }
        this.m_defaultPermissions.Clear();
        foreach (XmlNode defaultPermissionNode in itemNode.SelectNodes("defaultPermissions/defaultPermission"))
        {
            try
            {
                this.m_defaultPermissions.Add(new Guid(defaultPermissionNode.InnerText));
            }
            catch (FormatException)
            {
                Brareza.NS.Logging.EventLog.ReportError(
                    string.Format("Text of a defaultPermission element '{0}' is not a valid GUID in the XML of an '{1}' item with GUID '{2}'. Value ignored.",
                      defaultPermissionNode.InnerText, this.GetType().FullName, Guid));
            }
        }
        // Read is always placed among the defaults, even when the XML omits it, so the defaults
        // are never empty after loading.
        if (!this.m_defaultPermissions.Contains(SecurityPermissionConstant.Read))
        {
            this.m_defaultPermissions.Add(SecurityPermissionConstant.Read);
        }

        try
        {
            // A missing treeGuid element makes SelectSingleNode return null. The resulting
            // NullReferenceException lands in the handler below, which assigns a new guid and
            // marks the tree as owned. Invalid text raises an invalid-schema exception instead.
            this.m_treeGuid = new Guid(itemNode.SelectSingleNode("treeGuid").InnerText);

            // The Created attribute is compared case-insensitively with "true", matching the
            // "True"/"False" that OnToXml writes; without the attribute treeCreated keeps its
            // current value.
            XmlNode n = itemNode.SelectSingleNode("treeGuid/@Created");

            if ( (n != null) && (n.Value != null) )
            {
                this.treeCreated = n.Value.ToLower() == "true";
            }
           

            // if the treeGuid is equal to the current Guid for the filter, we need to create
            // a new Guid, otherwise we would get in to the scenario where we referenced a tree
            // with the same Guid as the idem, and when the item is deleted it would try and
            // delete the tree first
            if (this.m_treeGuid == this.Guid)
            {
                this.m_treeGuid = Guid.NewGuid();
                this.treeCreated = true;
            }
        }
        catch (NullReferenceException)
        {
            this.m_treeGuid = Guid.NewGuid();
            this.treeCreated = true;
        }
        catch (FormatException formatException)
        {
            throw new BrireRenInvalidXmlSchemaException(
                string.Format("Text of the treeGuid element '{0}' is not a valid GUID in the XML of an '{1}' item with GUID '{2}'. Value ignored.",
                  itemNode.SelectSingleNode("treeGuid").InnerText, this.GetType().FullName,
                  this.Guid), formatException);
        }
        try
        {
            // A missing element leaves the base class empty, which later skips the class filter on
            // tree creation and the element on output; invalid text throws.
            this.m_baseClassGuid = new Guid(
                itemNode.SelectSingleNode("baseClassGuid").InnerText);
        }
        catch (NullReferenceException)
        {
            // it's ok to not contain a base class guid
            this.m_baseClassGuid = Guid.Empty;
        }
        catch (FormatException formatException)
        {
            throw new BrireRenXmlSchemaException(
                string.Format(
                "baseClassGuid element missing item '{0}' of type '{1}'"
                + " does not contain a valid GUID.", Guid,
                System.Reflection.MethodBase.GetCurrentMethod().ReflectedType), formatException);
        }
        // Unlike the other lists, rootFolders is required, and any invalid rootFolder guid aborts
        // loading with a schema exception.
        XmlNode rootFoldersNode = itemNode.SelectSingleNode("rootFolders");

        if (rootFoldersNode == null)
        {
            throw new BrireRenXmlSchemaException(
                string.Format(
                "rootFolders element missing from XML of item '{0}' of type '{1}'",
                  Guid, System.Reflection.MethodBase.GetCurrentMethod().ReflectedType));
        }
        this.m_rootFolders.Clear();
        foreach (XmlNode rootFolderNode in rootFoldersNode.SelectNodes("rootFolder"))
        {
            try
            {
                this.m_rootFolders.Add(new Guid(rootFolderNode.InnerText));
            }
            catch (FormatException formatException)
            {
                throw new BrireRenXmlSchemaException(
                    string.Format(
                      "rootFolder element missing item '{0}' of type '{1}'"
                      + " does not contain a valid GUID. Value ignored."
                      , Guid, System.Reflection.MethodBase.GetCurrentMethod().ReflectedType), formatException);
            }
        }
        // The adapter reads its own settings last, keyed by this item's guid.
        this.m_adapter.OnFromXml(this.Guid, itemNode);
    }

	/// <summary>
	/// Create the tree associated with this filter
	/// </summary>
    protected override void OnSaveCommit()
    {
      // After the base save, a tree is created only if this filter owns it and no item with
      // TreeGuid exists yet, so repeated saves do not recreate it.
      base.OnSaveCommit();

      if (this.treeCreated
			&& !Brareza.NS.ItemManagement.Item.ItemExists(this.TreeGuid))
      {
				try
				{
					// Create a treeBuilder for the query management system
					QueryItemTreeBuilder treeBuilder = (QueryItemTreeBuilder)
						Item.CreateItem(this.ProductGuid, new
						Guid("125872AA-3800-42ee-A776-60FA517F8249"),
						this.TreeGuid);

                    // Builds a query over the root folders; with folders g1 and g2 the text is
                    // SELECT * from vNonResourceItem where Guid in ('g1','g2').
                    System.Text.StringBuilder queryTest = new System.Text.StringBuilder();

                    queryTest.Append("SELECT * from vNonResourceItem where Guid in (");
                    
                    // The flag puts a comma before every guid except the first.
                    bool firstLoop = true;
                    foreach (Guid guid in this.m_rootFolders)
                    {
                        if (!firstLoop)
                        {
                            queryTest.Append(",");
                        }
                        else
                        {
                            firstLoop = false;
                        }

                        queryTest.Append('\'');
                        queryTest.Append(guid);
                        queryTest.Append('\'');
                    }

                    queryTest.Append(')');

                    treeBuilder.RootQuery = queryTest.ToString();

					treeBuilder.DisableContextMenus = true;

					// set the item class filter
					if (this.m_baseClassGuid != Guid.Empty)
					{
						treeBuilder.Filters.Add(new
							Brareza.NS.Tree.Filters.ItemClassesTreeFilter(
							new GuidCollection(this.m_baseClassGuid), true));
					}

					treeBuilder.Save();
				}
				catch (Exception error)
				{
					// A failure while building the tree is logged and not rethrown, so
					// OnSaveCommit still returns normally after the base save.
					EventLog.ReportException("Failed to create tree for role manager filter.", error);
				}
      }
    }

    protected override void OnToXml(System.Xml.XmlTextWriter writer)
    {
      // Output all the necessary permissions
      writer.WriteStartElement("permissions");
      // Written as "1" or "0", the form OnFromXml's check for "1" reads back.
      writer.WriteAttributeString("all", this.m_allPermissions ? "1" : "0");
      foreach(Guid g in this.m_permissions)
      {
        writer.WriteStartElement("permission");
        writer.WriteString(g.ToString());
        writer.WriteEndElement();
      }
      writer.WriteEndElement();

      writer.WriteStartElement("permissionItemTypes");
      foreach (Guid g in this.m_permissionItemTypes)
      {
        writer.WriteStartElement("permissionItemType");
        writer.WriteString(g.ToString());
        writer.WriteEndElement();
      }
      writer.WriteEndElement();

      // Tree Guid
      writer.WriteStartElement("treeGuid");
      writer.WriteAttributeString("Created", this.treeCreated ? "True" : "False");

      // Win-66020: Guid depended hash- do not write out the guid for the treeGuid
      // any attempt to send this over the magic pipe due to guid dependence through
      // the hash is incorrect behavior and will cause issues for Inventory
      if (this.treeCreated && !SerializationContext.IsHashing())
      {
        writer.WriteString(this.m_treeGuid.ToString());
      }
      else if( !this.treeCreated )
      {
        writer.WriteString(this.m_treeGuid.ToString());
      }
      writer.WriteEndElement();

      // An empty base class is left out; on reading, the missing element turns back into
      // Guid.Empty.
      if (this.m_baseClassGuid != Guid.Empty)
      {
        writer.WriteElementString("baseClassGuid", m_baseClassGuid.ToString());
      }

      // Root Folders
      writer.WriteStartElement("rootFolders");
      for (int i=0; i < this.m_rootFolders.Count; i++)
      {
        writer.WriteElementString("rootFolder", this.m_rootFolders[i].ToString());
      }
      writer.WriteEndElement();

      writer.WriteStartElement("defaultPermissions");
      // The defaults written here include Read, since loading always adds it.
      for (int i=0; i < this.m_defaultPermissions.Count; i++)
      {
        writer.WriteElementString("defaultPermission", this.m_defaultPermissions[i].ToString());
      }
      writer.WriteEndElement();
      // The adapter writes its own elements last, matching the read order in OnFromXml.
      this.m_adapter.OnToXml(this.Guid, writer);
    }
  }
}
