using System;
using System.Reflection;
using System.Xml;

namespace Brareza.NS.Scheduling.AdvancedScheduling
{
	/// <summary>
	/// A method named in item XML (&lt;handler assembly=".." type=".." method=".."/&gt;) and called by reflection:
	/// a static method, or an instance method on a new object of the type.
	/// </summary>
	[Serializable]
	public class HandlerMethod
	{
		public HandlerMethod(string assembly, string type, string method)
		{
			Assembly = assembly ?? string.Empty;
			Type = type ?? string.Empty;
			Method = method ?? string.Empty;
		}

		public string Assembly { get; private set; }
		public string Type { get; private set; }
		public string Method { get; private set; }

		public bool IsEmpty
		{
			get { return Type.Length == 0 || Method.Length == 0; }
		}

		/// <summary>
		/// Reads the named child element; a missing element gives an empty handler.
		/// </summary>
		public static HandlerMethod Load(XmlNode itemNode, string elementName)
		{
			var element = itemNode.SelectSingleNode(elementName) as XmlElement;
			return element == null
				? new HandlerMethod(null, null, null)
				: new HandlerMethod(element.GetAttribute("assembly"), element.GetAttribute("type"), element.GetAttribute("method"));
		}

		public void OnToXml(XmlTextWriter writer, string elementName)
		{
			if (IsEmpty)
				return;
			writer.WriteStartElement(elementName);
			writer.WriteAttributeString("assembly", Assembly);
			writer.WriteAttributeString("type", Type);
			writer.WriteAttributeString("method", Method);
			writer.WriteEndElement();
		}

		public TResult Invoke<TResult>(params object[] args)
		{
			if (IsEmpty)
				throw new InvalidOperationException("The handler names no method.");
			Type type = System.Type.GetType(Assembly.Length == 0 ? Type : Type + ", " + Assembly, true);
			MethodInfo method = type.GetMethod(Method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
			if (method == null)
				throw new MissingMethodException(type.FullName, Method);
			object target = method.IsStatic ? null : Activator.CreateInstance(type, true);
			try
			{
				return (TResult)method.Invoke(target, args);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException ?? ex;
			}
		}
	}
}
