using System;

namespace Brareza.NS.ItemManagement
{
	/// <exclude/>
	[Serializable]
	public enum ItemNotificationType : int
	{
		/// <exclude/>
		Unknown = 0,

		/// <exclude/>
		Activate = 1,

		/// <exclude/>
		Add = 2,

		/// <exclude/>
		Clone = 3,

		/// <exclude/>
		Save = 4,

		/// <exclude/>
		Delete = 5,

		/// <exclude/>
		Import = 6,

		/// <exclude/>
		Export = 7,

		/// <exclude/>
		ForceDelete = 8,

		Created = Add,
		ItembeingClonedEvent = Clone
	}
}
