/*
 * Defines a plain text report parameter on the promptable parameter base. Its display string is
 * its value unchanged, its type is "text", and its type description is "Basic".
 */
namespace Brareza.NS.StandardItems.Query
{
    using System;
    using System.Runtime.InteropServices;
    using System.Xml;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.Utilities;


    [Serializable]
    [Obsolete("6.0 Reports will be removed at some future point.")]
    [Guid("4F19C9D9-15F5-4e09-B19F-4330447232F3")]
    public class TextParameter : PromptableParameter
    {
        public TextParameter(string name, string prompt, string defaultValue)
            : base(name, prompt, defaultValue)
        {
        }

        public TextParameter(string name)
            : base(name)
        {
        }

        public TextParameter()
        {
        }

        public override string DisplayString
        {
            get { return this.Value; }
        }

        public override string ParameterType
        {
            get { return "text"; }
        }

        public override string ParameterTypeDescription
        {
            get { return "Basic"; }
        }

        /// <summary>
        /// Writes a parameter element with its type attribute set to "text" and lets the base write
        /// the inner content before the element is closed.
        /// </summary>
        public override void ToXml(XmlWriter xw)
        {
            xw.WriteStartElement("parameter");
            xw.WriteAttributeString("type", this.ParameterType);
            ToXmlContent(xw);
            xw.WriteEndElement();
        }
    }
}
