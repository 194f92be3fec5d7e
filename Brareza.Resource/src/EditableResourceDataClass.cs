using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.Resource
{
	/// <summary>
	/// A resource data class that users may edit in the console, with the presentation of its
	/// edit control.
	/// </summary>
	[Serializable]
	public class EditableResourceDataClass : ResourceDataClass
	{
		private DataClassPresentation m_dataClassPresentation = new DataClassPresentation();

		public EditableResourceDataClass()
		{
			UserEditable = true;
		}

		public DataClassPresentation DataClassPresentation
		{
			get { return m_dataClassPresentation; }
		}

		public override DataClassPresentation GetDataClassPresentation(Hashtable args)
		{
			return m_dataClassPresentation;
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			m_dataClassPresentation.FromXml(itemNode.SelectSingleNode("dataClassPresentation"));
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			m_dataClassPresentation.ToXml(xmlBuilder);
		}
	}
}
