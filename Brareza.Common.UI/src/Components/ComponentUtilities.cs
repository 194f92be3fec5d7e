/*
 * Resolves the design-time name of a component: web controls by their "ID" property, everything
 * else by their "Name" property. Each property is found through TypeDescriptor, using the shared
 * design-time Guid attribute as a filter, with the site name used when no such property exists.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.UI;

namespace Brareza.Common.UI.Components
{
	public class ComponentUtilities 
	{
		public static readonly string DesignTimeIdentifierGuid = "496B0ABE-CDEE-11d3-88E8-00902754C43A";

		public static readonly Attribute[] designerHost_Name_FilterAttributes = 
			new Attribute [] { new GuidAttribute(DesignTimeIdentifierGuid), new DesignOnlyAttribute(true) };

		/// <summary>
		/// Unlike the Name filter, this one omits DesignOnlyAttribute, so the ID property only has
		/// to carry the Guid attribute to match.
		/// </summary>
		public static readonly Attribute[] designerHost_ID_FilterAttributes = 
			new Attribute [] { new GuidAttribute(DesignTimeIdentifierGuid) };
		
		public static string GetComponentName(IComponent component) 
		{
			Control control = component as Control;

			if (control != null)
			{
				return GetWebControlID(control);
			}

			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(component, designerHost_Name_FilterAttributes, false);
			PropertyDescriptor compNameProp = props["Name"];

			if (compNameProp != null)
				return (string)compNameProp.GetValue(component);

			// An unsited component with no matching Name property yields null.
			if (component.Site == null)
				return null;

			return component.Site.Name;
		}
		
		public static string GetWebControlID(Control control) 
		{
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(control, designerHost_ID_FilterAttributes, false);
			PropertyDescriptor controlIDProp = props["ID"];

			if (controlIDProp != null)
				return (string)controlIDProp.GetValue(control);

			if (control.Site == null)
				return null;

			return control.Site.Name;
		}
	}
}
