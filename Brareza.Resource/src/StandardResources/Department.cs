using System;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using System.Runtime.InteropServices;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.Resource.Utilities;
using Brareza.Resource.DataAccessLayer;
using Brareza.NS.DataAccessLayer;

namespace Brareza.Resource.StandardResources
{
	/// <summary>
	/// Departments
	/// </summary>
	[Guid("9663B667-C60D-4246-81C8-0F7E09587384")]
	[Serializable]
	public class Department : ResourceItem 
	{
		/// <summary>
		/// Constructor for the Department class.
		/// </summary>
		public Department() 
		{
		}

		#region Conceptual [ When: xxxxxxxx ]

		/// <summary>
		/// Gets the cached resource icon key.
		/// </summary>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			// The same fixed icon is used for every node state.
			return "/Brareza/Images/icn20Asset.gif";
		}
		#endregion

		/// <summary>
		/// Each department is secured by its own GUID rather than a shared type GUID.
		/// </summary>
		public override Guid SecurityGuid
		{
			get
			{
				return this.Guid;
			}
		}

		
	}
}
