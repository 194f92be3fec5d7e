/*
 * Adds security to an item: a security Guid, read-only CanBeSpecificSecurity, settable
 * IsSpecificSecurity and effective permissions. Each permission Guid can be tested with
 * CheckPermission, which returns a bool, or with DemandPermission, which returns nothing; both
 * have overloads taking override ItemAttributes.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.Security;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("5FF156FC-EC84-42ec-B6BB-338A71FAA74E")]
	public interface IItemSecurable : IItem
	{
		/// <exclude/>
		Guid SecurityGuid
		{
			get;
		}

		/// <exclude/>
		bool CanBeSpecificSecurity
		{
			get;
		}

		/// <exclude/>
		bool IsSpecificSecurity
		{
			get;
			set;
		}

		/// <exclude/>
		ItemPermissionAccessCollection EffectivePermisssions
		{
			get;
		}

		/// <exclude/>
		bool CheckPermission( Guid permission );

		/// <exclude/>
		bool CheckPermission( Guid permission, ItemAttributes overrideAttributes );

		/// <exclude/>
		void DemandPermission( Guid permission );

		/// <exclude/>
		void DemandPermission( Guid permission, ItemAttributes overrideAttributes );
	}
}
