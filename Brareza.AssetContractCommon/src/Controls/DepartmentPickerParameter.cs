/*
 * Defines a resource picker parameter whose resource type is pinned to one fixed type guid and
 * whose default display string is loaded from localized resources when it is constructed. The type
 * guid is reapplied after reading from XML and again before writing to XML, so any type held by
 * the XML or set in between is replaced.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Resource picker parameter that is fixed to the department resource type.
	/// </summary>
	[Serializable]
	[Guid("d1b91891-4631-4059-863d-de2645294a96")]
	public class DepartmentPickerParameter : ResourcePickerParameter
	{
		private static readonly Guid DEPARTMENT_GUID = new Guid("857B18CD-2603-4AC5-B8CC-B116BAE5BBBE");

		public DepartmentPickerParameter()
		{
			DepartmentPickerParameterStrings strings = new DepartmentPickerParameterStrings();
			m_displayString = strings.DEPARTMENTPICKER;
		}

		public override string ParameterType
		{
			get
			{
				return "Department Picker";
			}
		}

		public override string DisplayString
		{
			get
			{
				return "";
			}
		}

		public override void FromXml(XmlNode node)
		{
			base.FromXml(node);
			// Set after base.FromXml so the pinned type replaces whatever the XML node held.
			ResourceTypeGuid = DEPARTMENT_GUID;
		}

		protected override void ToXmlContent(XmlWriter xw)
		{
			ResourceTypeGuid = DEPARTMENT_GUID;
			base.ToXmlContent(xw);
		}
	}

	/// <summary>
	/// Localized strings for the department picker parameter.
	/// </summary>
	internal class DepartmentPickerParameterStrings : BrarezaResourceManager
	{
		public string DEPARTMENTPICKER
		{
			get
			{
				return GetString("departmentpicker");
			}
		}

		public DepartmentPickerParameterStrings() : base(typeof(DepartmentPickerParameter)) {}
	}
}
