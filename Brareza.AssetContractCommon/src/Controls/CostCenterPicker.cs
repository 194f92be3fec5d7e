using System;
using System.Web;
using System.Web.UI;
using System.Xml;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.TaskManagement.Common;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// CostCenterPickerParameter extends usual ResourcePickerParameter, instead of resource type (checkint its guid) it pops up cost center picker dialog instead
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.Guid("d1b91891-4631-4059-863d-de2645294a96")]
	public class CostCenterPickerParameter : Brareza.NS.StandardItems.ResourcePickerParameter
	{
		/// <summary>
		/// ctor
		/// </summary>
		public CostCenterPickerParameter() 
		{
			// A resource manager is made only to read the localized display name.
			CostCenterPickerParameterStrings tmp = new CostCenterPickerParameterStrings();

			m_displayString = tmp.COSTCENTERPICKER;
		}

		public override string ParameterType 
		{
			get 
			{
				// Fixed type name of this parameter, independent of the display string.
				return "Cost Center Picker";
			}
		}
		
		/// <summary>
		/// Resource type forced on this parameter whenever it is read from or written to XML.
		/// </summary>
		private static readonly Guid COST_CENTER_GUID = new Guid("03E525D8-43B1-4AE3-8592-9A9E5AE9C8C0");

		/// <summary>
		/// switches it to cost center when read from xml
		/// </summary>
		/// <param name="node"></param>
		public override void FromXml(XmlNode node)
		{
			base.FromXml(node);
			// Set after base.FromXml so any resource type stored in the XML is overwritten.
			ResourceTypeGuid = COST_CENTER_GUID;
		}
        /// <summary>
        /// switches it to cost center in xml
        /// </summary>
        /// <param name="xw"></param>
		protected override void ToXmlContent(XmlWriter xw)
		{
			// Set before base.ToXmlContent so the written XML always carries the cost center type.
			ResourceTypeGuid = COST_CENTER_GUID;
			base.ToXmlContent (xw);
		}
	}

	class CostCenterPickerParameterStrings:BrarezaResourceManager
	{
		public string COSTCENTERPICKER { get { return GetString("costcenterpicker");}}
		
		public CostCenterPickerParameterStrings() : base(typeof(CostCenterPickerParameter))
		{
		
		}
	}
}
