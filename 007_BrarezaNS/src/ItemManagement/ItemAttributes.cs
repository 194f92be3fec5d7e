using System;
using System.Xml.Serialization;

namespace Brareza.NS.ItemManagement
{
	///<summary>
	/// Attributes that affect item behavior.
	///</summary>
	[Flags]
	public enum ItemAttributes : int
	{
		/// <summary>
		/// The stardard attribute
		/// </summary>
		Normal = 0,

		/// <summary>
		/// The item is hidden from the user.
		/// </summary>
		Hidden = 1,

		/// <summary>
		/// The item is protected from modification
		/// </summary>
		NoModify = 2,

		/// <summary>
		/// The item is protected from replication
		/// </summary>
		NoReplication = 4,

		/// <summary>
		/// The item has a peristed unneedings time
		/// </summary>
		RunTimeLocalized = 8,

		/// <summary>
		/// The item cannot be deleted
		/// </summary>
		NoDelete = 16,

		/// <summary>
		/// The items can not be cloned
		/// </summary>
		NoClone = 32,

		/// <summary>
		/// The item is hidden from the user if it has no children.
		/// </summary>
		HiddenOnEmpty = 64,

		/// <summary>
		/// The item is not exportable.
		/// </summary>
		NoExport = 128,

		/// <summary>
		/// The item is not presentable
		/// </summary>
		Readonly = 18, // Do not change to (Hidden | NoModify) it will  break things !!

		/// <summary>
		/// The item is located in a system only folder. Admins cannot change it..
		/// </summary>
		System = 256,

		/// <summary>
		/// If this folder contains a folder which HideOnEmpty attribute is set to true
		/// HideOnEmpty folder which contains any children is still shown when this flag is set to true.
		/// <remarks>Fix for issue# KFSFM-59</remarks> 
		/// </summary>
		HideFolderShowContents = 512,

		/// <summary>
		/// Specifies that item will not replicate his security policy.
		/// (For instance when you want to overwrite destination machine security policy)
		/// </summary>

		NoReplicateSecurity = 1024,

		None = Normal,

		ReadOnly = Readonly
	}
}
