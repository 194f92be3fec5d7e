using System;
using System.Reflection;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Types are created by assembly-qualified name rather than by reference, so the exact version
	/// and key must match what is deployed.
	/// </summary>
	internal static class ReflectedProviders
	{
		public static IMenuProvider CreateXmlMenuProvider()
		{
			object o = ClassActivator.CreateInstance("Brareza.WebControls.DataProviders, Version=2.0.0.0, Culture=neutral, PublicKeyToken=a98f6369edef8f57", "Brareza.WebControls.DataProviders.XmlMenuProvider");
			return (IMenuProvider)o;
		}

		public static IMenuProvider CreateSimpleMenuProvider()
		{
			object o = ClassActivator.CreateInstance("Brareza.WebControls.DataProviders, Version=2.0.0.0, Culture=neutral, PublicKeyToken=a98f6369edef8f57", "Brareza.WebControls.DataProviders.SimpleMenuProvider");
			return (IMenuProvider)o;
		}

		public static IPageTitleProvider CreateSimplePageTitleProvider(string title, string description, string iconUrl, IMenuProvider contextMenuProvider)
		{
			object o = ClassActivator.CreateInstance("Brareza.WebControls.DataProviders, Version=2.0.0.0, Culture=neutral, PublicKeyToken=a98f6369edef8f57", "Brareza.WebControls.DataProviders.SimplePageTitleProvider");

			// The same assembly is loaded here again to get the type for setting properties by
			// reflection. The menu provider argument is not applied.
			Assembly assembly = Assembly.Load("Brareza.WebControls.DataProviders, Version=2.0.0.0, Culture=neutral, PublicKeyToken=a98f6369edef8f57");
			Type type = assembly.GetType("Brareza.WebControls.DataProviders.SimplePageTitleProvider");

			type.InvokeMember("Title", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, o, new object[] { title });
			type.InvokeMember("Description", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, o, new object[] { description });
			type.InvokeMember("IconUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, o, new object[] { iconUrl });

			return (IPageTitleProvider)o;
		}


	}
}
