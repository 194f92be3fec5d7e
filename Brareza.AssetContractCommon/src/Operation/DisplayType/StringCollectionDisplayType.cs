/*
 * Converts between comma-separated strings and StringCollection values for task parameters.
 * Convert splits a string into a collection, GenerateInParameterValuesXML joins a collection into
 * one comma-separated value attribute, and GenerateInParameterValues splits that attribute again
 * when reading XML. Because the comma is the only separator, an item that contains a comma comes
 * back as two items after a round trip.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Runtime.InteropServices;

using System.Text;
using System.Xml;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.DisplayTypes;
using System.Resources;
namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	[Guid("823799a2-7f5d-4e2d-b911-95c44cb2baad")]
	public class StringCollectionDisplayType : BasePropertyDisplayType, IAssetDisplayType
	{
		BrarezaResourceManager m_rm = new BrarezaResourceManager( typeof( StringCollectionDisplayType ) );

		#region IAssetDisplayType Members
		/// <summary>
		/// Writes a parameterValue element whose value attribute is, for example, a,b,c. The
		/// separator is empty before the first item, so no leading comma appears, and an empty
		/// collection writes an empty value. inParamValues must be a StringCollection or the cast
		/// throws.
		/// </summary>
		public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues)
		{
            xmlBuilder.WriteStartElement("parameterValue");

            xmlBuilder.WriteAttributeString("name", name);

            string separator = "";

            StringBuilder str = new StringBuilder();

            foreach (string guid in (StringCollection)inParamValues)
            {
                str.Append(separator);
                str.Append(guid.ToString());
                separator = ",";
            }

            xmlBuilder.WriteAttributeString("value", str.ToString());

            xmlBuilder.WriteEndElement();

        }

        public object GenerateInParameterValues(XmlNode itemNode)
        {
            string[] parameterNodeValues = itemNode.Attributes["value"].Value.Split(',');

            StringCollection paramValues = new StringCollection();

            // Splitting an empty string yields one empty element, so this check makes an empty
            // attribute give an empty collection rather than one holding an empty string.
            if (itemNode.Attributes["value"].Value != string.Empty)
            {
                foreach (string parameterValue in parameterNodeValues)
                {
                    paramValues.Add(parameterValue);
                }
            }

            return paramValues;
        }
		#endregion

		#region BasePropertyDisplayType Members
		public override Type[] CanConvertFrom
        {
            get
            {
                Type[] ret = { typeof(string) };
                return ret;
            }
        }

        /// <summary>
        /// Non-string input gives an empty collection. Unlike the XML path, an empty string here
        /// gives a collection with one empty item.
        /// </summary>
        public override object Convert(object from)
        {
			StringCollection displayList = new StringCollection();
			string valuesString = from as string;
			if ( valuesString != null )
			{
				string[] values = valuesString.Split( ',' );
				foreach ( string guidString in values )
				{
					displayList.Add( guidString );
				}
			}
            return displayList;
        }

        public override string DisplayName
        {
            get { return m_rm.GetString( "typename" ); }
        }

        public override Type FrameworkType
        {
            get
            {
                return typeof(StringCollection);
            }
		}
		#endregion

	}
}
