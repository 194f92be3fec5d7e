using System;
using System.Xml;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	// Creates the custom classes a report names by assembly and class, checking the type they must have.
	public static class CustomLoader
	{
		// Creates the class named by the node's assembly and class attributes and, for a query parameter, reads it from the node.
		public static object CreateInstanceFromXml(XmlNode node)
		{
			XmlAttribute assembly = node.Attributes["assembly"], className = node.Attributes["class"];
			if (assembly == null || className == null)
				throw new BrireRenException("The custom node names no assembly or class: " + node.OuterXml);
			object instance = CreateAndVerify(assembly.Value, className.Value, typeof(object));
			IQueryParameter parameter = instance as IQueryParameter;
			if (parameter != null)
				parameter.FromXml(node);
			return instance;
		}

		// Creates the class; fails when it is not of the required type.
		public static object CreateAndVerify(string assembly, string className, Type requiredType)
		{
			Type type = Type.GetType(className + ", " + assembly, true);
			if (!requiredType.IsAssignableFrom(type))
				throw new BrireRenException("The class " + type.FullName + " is not a " + requiredType.FullName + ".");
			return Activator.CreateInstance(type);
		}
	}
}
