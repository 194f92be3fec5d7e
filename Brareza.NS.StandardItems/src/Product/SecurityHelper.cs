using System;
using System.Globalization;
using System.Xml;
using Brareza.NS.Security;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.StandardItems.Product
{
	// Installs the security a product descriptor declares: roles, privileges, permissions and their display groups.
	public static class SecurityHelper
	{
		// Saves each role element (guid, name, description, trusteeGuid) for the product.
		public static void ConfigureRoles(Guid productGuid, XmlNodeList nodes)
		{
			foreach (XmlElement role in Elements(nodes))
				SecurityDataAccessLayer.Instance.spSecurityRoleSave(new Guid(role.GetAttribute("guid")), role.GetAttribute("name"),
					role.GetAttribute("description"), GuidAttribute(role, "trusteeGuid"), productGuid);
		}

		public static void ConfigurePrivilegeDisplayGroups(Guid productGuid, XmlNodeList nodes)
		{
			UIHelper.Configure("SecurityPrivilegeDisplayGroup", productGuid, nodes);
		}

		public static void UnconfigurePrivilegeDisplayGroups(Guid productGuid, XmlNodeList nodes)
		{
			UIHelper.Unconfigure("SecurityPrivilegeDisplayGroup", nodes);
		}

		public static void ConfigurePermissionDisplayGroups(Guid productGuid, XmlNodeList nodes)
		{
			foreach (XmlElement group in Elements(nodes))
				SecurityPermissionManager.AddDisplayGroup(new Guid(group.GetAttribute("guid")), group.GetAttribute("name"), productGuid);
		}

		public static void UnconfigurePermissionDisplayGroups(Guid productGuid, XmlNodeList nodes)
		{
			foreach (XmlElement group in Elements(nodes))
				SecurityPermissionManager.RemoveDisplayGroup(new Guid(group.GetAttribute("guid")), productGuid);
		}

		public static void ConfigurePrivileges(Guid productGuid, XmlNodeList nodes)
		{
			UIHelper.Configure("SecurityPrivilege", productGuid, nodes);
		}

		public static void UnconfigurePrivileges(Guid productGuid, XmlNodeList nodes)
		{
			UIHelper.Unconfigure("SecurityPrivilege", nodes);
		}

		// Adds each permission element (guid, name, description, itemClassGuid, displayGroupGuid, ordinal) for the product.
		public static void ConfigurePermissions(Guid productGuid, XmlNodeList nodes)
		{
			foreach (XmlElement permission in Elements(nodes))
			{
				string ordinal = permission.GetAttribute("ordinal");
				SecurityPermissionManager.Add(new Guid(permission.GetAttribute("guid")), permission.GetAttribute("name"), permission.GetAttribute("description"),
					GuidAttribute(permission, "itemClassGuid"), productGuid, GuidAttribute(permission, "displayGroupGuid"),
					ordinal.Length == 0 ? 0 : int.Parse(ordinal, CultureInfo.InvariantCulture));
			}
		}

		public static void UnconfigurePermissions(Guid productGuid, XmlNodeList nodes)
		{
			foreach (XmlElement permission in Elements(nodes))
				SecurityPermissionManager.Remove(new Guid(permission.GetAttribute("guid")), productGuid);
		}

		// Sets the security of each item element (guid) from its security child; items without one are left alone.
		public static void ConfigureUpdatedItemSecurity(XmlNodeList itemNodes)
		{
			foreach (XmlElement itemNode in Elements(itemNodes))
			{
				XmlNode security = itemNode.SelectSingleNode("security");
				if (security != null)
					Brareza.NS.ItemManagement.ItemHelper.ImportItemSecurity(Brareza.NS.ItemManagement.Item.GetItem(new Guid(itemNode.GetAttribute("guid"))), security);
			}
		}

		private static System.Collections.Generic.IEnumerable<XmlElement> Elements(XmlNodeList nodes)
		{
			if (nodes == null)
				yield break;
			foreach (XmlNode node in nodes)
				if (node.NodeType == XmlNodeType.Element)
					yield return (XmlElement)node;
		}

		private static Guid GuidAttribute(XmlElement element, string name)
		{
			string value = element.GetAttribute(name);
			return value.Length == 0 ? Guid.Empty : new Guid(value);
		}
	}
}
