using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// A data class whose rows belong to resources; it hands out the rows of one resource as a
	/// ResourceDataTable.
	/// </summary>
	[Serializable]
	public class ResourceDataClass : DataClass, IResourceDataClass
	{
		private bool m_userEditable = false;

		/// <summary>
		/// Whether users may edit the data class's rows in the console.
		/// </summary>
		public bool UserEditable
		{
			get { return m_userEditable; }
			set { m_userEditable = value; }
		}

		/// <summary>
		/// A new table of this data class loaded with the rows of the resource.
		/// </summary>
		public virtual IResourceDataTable GetResourceTable(Guid resourceGuid)
		{
			ResourceDataTable table = new ResourceDataTable(this);
			table.Load(resourceGuid);
			return table;
		}

		/// <summary>
		/// Plain resource data classes carry no presentation.
		/// </summary>
		public virtual DataClassPresentation GetDataClassPresentation(Hashtable args)
		{
			return null;
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			XmlNode node = itemNode.SelectSingleNode("userEditable");
			if (node != null)
				m_userEditable = Boolean.Parse(node.InnerText);
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteElementString("userEditable", m_userEditable.ToString());
		}

		/// <summary>
		/// The table name of a resource data class, or null when there is no such data class.
		/// </summary>
		public static string GetDataClassTableName(Guid dataClassGuid)
		{
			ResourceDataClass dataClass;
			if (Item.TryGetItem(dataClassGuid, out dataClass) && dataClass != null)
				return dataClass.DataTableName;
			return null;
		}
	}
}
