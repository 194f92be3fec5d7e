using System;
using System.Data;
using System.Resources;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.Data;

using Brareza.AssetContractCommon.Operation.DisplayType;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
    /// <summary>
    /// Summary description for DoubleDisplayType.
    /// </summary>
    [Guid("9e212592-62c3-4ba1-a3ef-3098298b4d34")]
    public class DoubleDisplayType : BasePropertyDisplayType, IAssetDisplayType
    {
        /// <summary>
        /// DoubleDisplayType: display type that maps task parameters to double, with a lenient
        /// string parse.
        /// </summary>
        BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(DoubleDisplayType));

        #region BasePropertyDisplayType members

        /// <summary>
        /// Gets the user friendly name of this attribute type
        /// </summary>
        public override string DisplayName
        {
            get
            { return m_rm.GetString("typename"); }
        }

        /// <summary>
        /// Gets the types that this attribute type can convert from
        /// Currently only supports the framework type and strings
        /// Implement to allow for type conversion
        /// </summary>
        public override Type[] CanConvertFrom
        {
            get
            { return new Type[] { typeof(string) }; }
        }

        /// <summary>
        /// converts a value from another type to this attribute type's type
        /// </summary>
        /// <param name="from">The value being used to convert from</param>
        /// <returns>the converted value of the passed value</returns>
        public override Object Convert(Object from)
        {
            // Strings that fail to parse become 0 instead of an error, so bad input cannot be told
            // apart from a real zero.
            double returnValue = 0;
            // error conditions causing conversion to fail are currently ignored.
            if (from is string)
            {
                try
                {
                    // Parsing uses the current thread culture, so "1,5" and "1.5" can give
                    // different values on different servers.
                    returnValue = System.Convert.ToDouble(from);
                }
                catch
                {
                    returnValue = 0;
                }
            }
            else if (from is double)
            {
                returnValue = (double)from;
            }
            else
            {
                // Any other type, boxed int included, throws; a null input throws here as well,
                // when GetType is called on it.
                throw new ArgumentException(
                    string.Format("Cannot convert from type \"{0}\" to type \"{1}\"",
                        from.GetType().FullName,
                        this.FrameworkType.FullName));
            }

            return returnValue;
        }

        /// <summary>
        /// This property defines the framework type 
        /// that the attribute type is associated with.
        /// For example, a string attribute type would set this value to typeof(string)
        /// </summary>
        public override Type FrameworkType
        {
            get
            {
                return typeof(double);
            }
        }

        #endregion

        #region IAssetDisplayType Members

        /// <summary>
        /// Generates the xml describing the in parameter value
        /// this does not occur at design time but at run time.
        /// Inparameter values are applied to the TaskActionInstance
        /// property value pairs at run time.
        /// </summary>
        /// <param name="xmlBuilder">
        ///     The xmltextwriter object that describes the 
        ///     state of the xml to be generated
        /// </param>
        /// <param name="name">The input parmeter name</param>
        /// <param name="inParamValues">The input parameter value</param>
        public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder,
            String name, object inParamValues)
        {
            xmlBuilder.WriteStartElement("parameterValue");
            xmlBuilder.WriteAttributeString("name", name);
            double attrValue;
            try
            {
                // Every failure, including an unsupported type, is written out as 0 so the XML is
                // always produced.
                attrValue = (double)(this.Convert(inParamValues));
            }
            catch
            {
                attrValue = 0;
            }


            // ToString uses the current culture, and GenerateInParameterValues reads the value
            // back with the same culture rules.
            xmlBuilder.WriteAttributeString("value", attrValue.ToString());
            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Called at runtime inparameter execution to retrieve the 
        /// desired value for the input paramater.
        /// </summary>
        /// <param name="itemNode">
        ///     xml that can be parsed to generate the value based upon
        ///     the details surrounding the instance defined in the task
        /// </param>
        /// <returns>the object representation of this display type</returns>
        public object GenerateInParameterValues(XmlNode itemNode)
        {
            // Throws if the node has no "value" attribute; an unparsable value becomes 0.
            double attrValue = (double)(this.Convert(itemNode.Attributes["value"].Value));

            return attrValue;
        }

        #endregion

    }
}
