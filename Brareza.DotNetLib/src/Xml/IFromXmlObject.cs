using System.Xml;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// Populates current instance with the data is read from the supplied reader.
    /// </summary>
    public interface IFromXmlObject
    {
        /// <summary>
        /// Populates current instance with the data is read from the supplied reader.
        /// </summary>
        /// <param name="r"></param>		
        void FromXml(XmlReader r);
    }
}
