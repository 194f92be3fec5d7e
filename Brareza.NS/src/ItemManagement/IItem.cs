using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Items are the mechanism for storing all data. An item can be physically stored in any table, but is generally persisted using Item.
	/// </summary>
	[Guid("535D3FF4-9070-4e1d-B2C3-06A6FA105A51")]
	public interface IItem
	{
		/// <exclude/>
		Guid Guid
		{
			// Identity of the item; it is assigned by Create or Load.
			get;
		}

		/// <summary>
		/// Item alias.
		/// </summary>
		string Alias
		{
			get; set;
		}

		/// <summary>
		/// Guid of parent folder.
		/// </summary>
		Guid ParentFolderGuid
		{
			get;
		}

		/// <summary>
		/// Guid of owner Notification Server.
		/// </summary>
		Guid OwnerNSGuid
		{
			get;
		}

		/// <summary>
		/// GUID of product item.
		/// </summary>
		Guid ProductGuid
		{
			get;
		}

		/// <summary>
		/// ProductItem instance for this item.
		/// </summary>
		IProduct Product
		{
			get;
		}

		/// <summary>
		/// Item name.
		/// </summary>
		string Name
		{
			get; set;
		}

		/// <summary>
		/// Item description
		/// </summary>
		string Description
		{
			get; set;
		}

		/// <exclude/>
		ItemAttributes ItemAttributes
		{
			get; set;
		}

		/// <summary>
		/// Has it been created.
		/// </summary>
		bool IsCreated
		{
			get;
		}

		/// <summary>
		/// Date created.
		/// </summary>
		DateTime CreatedDate
		{
			get;
		}

		/// <summary>
		/// Created By.
		/// </summary>
		string CreatedBy
		{
			get;
		}

		/// <summary>
		/// Modified Date
		/// </summary>
		DateTime ModifiedDate
		{
			get;
		}

		/// <summary>
		/// Modified By.
		/// </summary>
		string ModifiedBy
		{
			get;
		}

		/// <summary>
		/// Creates the underlying information backing the ItemManagement.Item
		/// </summary>
		void Create(Guid solnGuid);

		/// <exclude/>
		void Import(string itemXml);

		/// <exclude/>
		void Import(XmlNode itemNode);

		/// <exclude/>
		string Export();

		/// <summary>
		/// Loads this item using a specific item guid
		/// </summary>
		void Load(Guid itemGuid);

		/// <summary>
		/// Save, Delete and Clone act on an item that has already been created or loaded.
		/// </summary>
		void Save();

		void Delete();

		void Clone();

		/// <summary>
		/// Moves the object from one folder to another.
		/// </summary>
		/// <param name="ParentFolderGuid"></param>
		void MoveToFolder(Guid ParentFolderGuid);
	}
}
