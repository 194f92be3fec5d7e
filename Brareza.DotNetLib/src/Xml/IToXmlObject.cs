using System.Xml;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// Uses the supplied xml writer to record the current instance into Xml.
    /// </summary>
    public interface IToXmlObject
    {
        /// <summary>
        /// Uses the supplied xml writer to record the current instance into Xml.
        /// </summary>
        /// <param name="wr"></param>
        void ToXml(XmlTextWriter wr);
    }
}
