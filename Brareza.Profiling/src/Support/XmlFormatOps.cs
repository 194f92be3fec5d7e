using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Brareza.Profiling.Support
{
	/// <summary>
	/// Runs an XML writing method on a fresh writer and returns the text it wrote.
	/// </summary>
	public static class XmlFormatOps
	{
		public static string ToXml(Action<XmlTextWriter> write)
		{
			StringBuilder sb = StringBuilderOps.Get();
			using (var writer = new XmlTextWriter(new StringWriter(sb)))
				write(writer);
			return StringBuilderOps.Exit(ref sb);
		}

		/// <summary>
		/// The written content wrapped in an element of the given name; indented when asked.
		/// </summary>
		public static string ToXml(Action<XmlTextWriter> write, string elementName, bool indent)
		{
			StringBuilder sb = StringBuilderOps.Get();
			using (var writer = new XmlTextWriter(new StringWriter(sb)))
			{
				if (indent)
					writer.Formatting = Formatting.Indented;
				writer.WriteStartElement(elementName);
				write(writer);
				writer.WriteEndElement();
			}
			return StringBuilderOps.Exit(ref sb);
		}
	}
}
