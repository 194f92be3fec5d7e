using System;
using System.Xml;
using Brareza.NS.Security;

namespace Brareza.NS.ItemManagement
{
    public partial class ItemHelper
    {
        // Sets the item's security from a <security owner=".." inherit="true|false"> element: each <ace trustee=".."> below it (trustee guid or account name) grants its <permission guid=".."/> children. The item's explicit entries are replaced; the owner is set when one is given.
        public static void ImportItemSecurity(IItem item, XmlNode securityNode)
        {
            var security = (XmlElement)securityNode;
            string owner = security.GetAttribute("owner");
            var descriptor = new SecurityDescriptor(owner.Length == 0 ? null : new Trustee(owner), security.GetAttribute("inherit") != "false");
            foreach (XmlElement ace in security.SelectNodes(".//ace"))
            {
                var permissions = new ItemPermissionAccessCollection();
                foreach (XmlElement permission in ace.SelectNodes("permission"))
                    permissions.Add(SecurityActivator.CreateItemPermissionAccess(new Guid(permission.GetAttribute("guid"))));
                descriptor.DiscretionaryAccessControlList.Add(new AllowAccessControlEntry(new Trustee(ace.GetAttribute("trustee")), permissions));
            }
            SecurityDescriptorFlag flags = SecurityDescriptorFlag.UpdateDiscretionaryAccessControlList | SecurityDescriptorFlag.UpdateInheritance;
            if (owner.Length > 0)
                flags |= SecurityDescriptorFlag.UpdateOwner;
            SecurityHierarchyManager.SetEntitySecurityDescriptor(item.Guid, descriptor, flags, SecurityHierarchyFlag.None);
        }
    }
}
