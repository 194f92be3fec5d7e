/*
 * Provides a permission check for subclasses: CheckPermission builds an item permission from the
 * permission guid, its text and the item, then runs Check.
 */
using Brareza.NS.Security;
using Brareza.Common;
using System;

namespace Brareza.TaskManagement.Data
{
	public class TaskInformation
	{
		public TaskInformation()
		{
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity", Justification="Method is not used at all. So suppressing.")]
		protected static bool CheckPermission (Guid item, Guid permission, string permissionText)
		{
			ItemPermissionAccess per = new ItemPermissionAccess(permission, permissionText);
			ItemPermission ip = new ItemPermission(per, item);
			GuidCollection col = ip.Check();

			// The check counts as granted only when Check returns a collection that is neither
			// null nor empty.
			return col != null && 0 != col.Count;
		}
	}
}
