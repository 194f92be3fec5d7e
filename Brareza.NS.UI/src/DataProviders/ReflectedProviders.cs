/*
 * Creates provider objects from the "Brareza" assembly by type name at run time. The rest of this
 * code sees them only through the IMenuProvider and IPageTitleProvider interfaces.
 */
using System;
using System.Reflection;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	internal static class ReflectedProviders
	{
		public static IMenuProvider CreateXmlMenuProvider()
		{
			// The cast fails if the created object does not implement IMenuProvider.
			object o = ClassActivator.CreateInstance("Brareza", "Brareza.WebControls.DataProviders.XmlMenuProvider");
			return (IMenuProvider)o;
		}

		public static IMenuProvider CreateSimpleMenuProvider()
		{
			object o = ClassActivator.CreateInstance("Brareza", "Brareza.WebControls.DataProviders.SimpleMenuProvider");
			return (IMenuProvider)o;
		}

		public static IPageTitleProvider CreateSimplePageTitleProvider(string title, string description, string iconUrl, IMenuProvider contextMenuProvider)
		{
			object o = ClassActivator.CreateInstance("Brareza", "Brareza.WebControls.DataProviders.SimplePageTitleProvider");

			// The type is looked up again from the loaded assembly so that its public instance
			// setters can be called by name on the object just created. Title, Description and
			// IconUrl are assigned this way in that order.
			Assembly assembly = Assembly.Load("Brareza");
			Type type = assembly.GetType("Brareza.WebControls.DataProviders.SimplePageTitleProvider");

			type.InvokeMember("Title", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, o, new object[] { title });
			type.InvokeMember("Description", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, o, new object[] { description });
			type.InvokeMember("IconUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, o, new object[] { iconUrl });

			return (IPageTitleProvider)o;
		}


	}
}
