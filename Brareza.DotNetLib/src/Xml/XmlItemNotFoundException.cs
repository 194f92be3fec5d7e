using System;
using System.Xml;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// A required XML attribute or element is missing.
    /// </summary>
    [Serializable]
    public class XmlItemNotFoundException : XmlException
    {
        public XmlItemNotFoundException(string message)
            : base(message)
        {
        }
    }
}
