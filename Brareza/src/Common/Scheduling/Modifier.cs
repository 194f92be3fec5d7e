using System.Xml;

namespace Brareza.Common.Scheduling
{
    public abstract class Modifier
    {
        protected internal abstract string TypeName { get; }

        protected internal virtual void WriteAttributes(XmlWriter writer, bool oldForm)
        {
        }

        protected internal virtual void ReadAttributes(XmlElement element)
        {
        }

        internal static Modifier Create(string typeName)
        {
            switch (typeName.ToLowerInvariant())
            {
                case "logon": return new ModifierLogon();
                case "network": return new ModifierNetwork();
            }
            throw new System.FormatException("Unknown schedule modifier type: " + typeName);
        }
    }
}
