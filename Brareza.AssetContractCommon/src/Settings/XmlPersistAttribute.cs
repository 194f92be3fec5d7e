using System;
using System.Xml;
using System.Reflection;

namespace Brareza.AssetContractCommon.Settings
{
	/// <summary>
	/// This class can help serialize an object to and from xml based on a persist attribute
	/// </summary>
	[Serializable]
	public class XmlPersistAttribute : Attribute
	{
		/// <summary>
		/// Used to read the data into the object from Xml.
		/// </summary>
		/// <param name="oPersist"></param>
		/// <param name="itemNode"></param>
		public static void Read(object oPersist,XmlNode itemNode)
		{
			// Loop through the object's properties that have this attribute.
			foreach(PropertyInfo info in oPersist.GetType().GetProperties())
			{
				// Inherited attributes count, so a property marked in a base class is persisted
				// too.
				if(info.GetCustomAttributes(typeof(XmlPersistAttribute),true).Length > 0)
				{
					// Load the property from xml.
					XmlNodeList nodeList = itemNode.SelectNodes("//" + info.Name);
					if (nodeList != null)
					{
						XmlNode node = nodeList[0];
						string data = node != null ? node.InnerText : null;

						if (data != null)
						{
							// Enums are parsed by name, case-sensitively; every other type goes
							// through Convert.ChangeType, which throws on text it cannot convert.
							if(info.PropertyType.BaseType.Name == typeof(System.Enum).Name) // Enum
								info.SetValue (oPersist, System.Enum.Parse(info.PropertyType, data) , null );
							else // Other value
								info.SetValue (oPersist, Convert.ChangeType( data, info.PropertyType) , null );
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the object into xml
		/// </summary>
		/// <param name="oPersist"></param>
		/// <param name="xmlBuilder"></param>
		public static void Write(object oPersist, XmlTextWriter xmlBuilder)
		{
			// Loop through the object's properties that have this attribute.
			foreach(PropertyInfo info in oPersist.GetType().GetProperties())
			{
				if(info.GetCustomAttributes(typeof(XmlPersistAttribute),true).Length > 0)
				{
					// Write the property to xml.
					xmlBuilder.WriteElementString(info.Name,Convert.ToString(info.GetValue(oPersist,null)));
				}
			}
		}
	}
}
