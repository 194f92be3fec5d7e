using System.Xml;

namespace Brareza.Common.Scheduling
{
    public class ModifierLogon : Modifier
    {
        public bool RequireUser { get; set; }

        protected internal override string TypeName
        {
            get { return "Logon"; }
        }

        protected internal override void WriteAttributes(XmlWriter writer, bool oldForm)
        {
            writer.WriteAttributeString(oldForm ? "RequireUser" : "requireUser", RequireUser ? "true" : "false");
        }

        protected internal override void ReadAttributes(XmlElement element)
        {
            string value = element.HasAttribute("requireUser") ? element.GetAttribute("requireUser") : element.GetAttribute("RequireUser");
            RequireUser = value == "1" || string.Equals(value, "true", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
