using System;
using Brareza.NS.Security;

namespace Brareza.NS.ItemManagement
{
	public partial class Item
	{
		/// <summary>
		/// Whether the context user holds read permission on the item's security entity.
		/// </summary>
		public virtual bool CanRead()
		{
			return SecurityCache.DemandForItem(this, SecurityPermissionConstant.Read);
		}

		/// <summary>
		/// Creates an uncreated instance of the class the guid names, through its constructor taking args.
		/// </summary>
		public static Item CreateInstance(Guid classGuid, object[] args)
		{
			return (Item)Activator.CreateInstance(ClassActivator.GetType(classGuid), args);
		}
	}
}
