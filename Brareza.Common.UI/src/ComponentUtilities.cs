/*
 * Finds a display name for a component. Web controls use their ID. Other components first try a
 * "Name" property that carries both filter attributes, then fall back to the site's name.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;

namespace Brareza.Common.UI
{
	/// <summary>
	/// This type is copied from System.ComponentModel.Design.Serialization.
	/// The original type is 'internal', so it is copied.
	/// </summary>
	internal class ComponentUtilities
	{

		public static readonly string DesignTimeIdentifierGuid = "496B0ABE-CDEE-11d3-88E8-00902754C43A";

		public static readonly Attribute[] designerHost_Name_FilterAttributes = new Attribute[2] { new GuidAttribute(DesignTimeIdentifierGuid), new DesignOnlyAttribute(true) };
		
		public static readonly Attribute[] designerHost_ID_FilterAttributes = new Attribute[1] { new GuidAttribute(DesignTimeIdentifierGuid) };

		public static string GetComponentName(IComponent component) {
			Control c = component as Control;
			if (c != null)
				return GetWebControlID(c);

			// Passing false lets a custom type descriptor on the component supply the properties;
			// only properties matching both filter attributes are returned.
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(
				component, designerHost_Name_FilterAttributes, false);
			PropertyDescriptor pd = pdc["Name"];
			if (pd != null)
				return (string) pd.GetValue(component);
			// An unsited component with no matching Name property yields null.
			if (component.Site == null)
				return null;
			return component.Site.Name;
		}

		public static string GetWebControlID(Control control) {
			if (control == null)
				throw new ArgumentNullException("control");

			return control.ID;
		}
	}
}
