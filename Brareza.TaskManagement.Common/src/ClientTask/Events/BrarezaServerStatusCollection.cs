using Brareza.DotNetLib.Xml;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
    /// <summary>
    /// A collection of <see cref="BrarezaServerStatusEvent" /> class objects.
    /// </summary>
    public class BrarezaServerStatusCollection : CollectionBase
    {
        /// <summary>
        /// Public constructor 
        /// </summary>
        public BrarezaServerStatusCollection() { }

        /// <summary>
        /// Retrieves an BrarezaServerStatusEvent object from the list
        /// </summary>
        public BrarezaServerStatusEvent this[int index] => (BrarezaServerStatusEvent)this.InnerList[index];

        /// <summary>
        /// Adds an existing BrarezaServerStatusEvent object to the list
        /// </summary>
        /// <param name="evt">An existing <see cref="BrarezaServerStatusEvent" /> object.</param>
        public int Add(BrarezaServerStatusEvent evt)
        {
            return this.InnerList.Add(evt);
        }

        /// <summary>
        /// Writes an Xml representation of the objects contained in the list.
        /// </summary>
        /// <param name="wr">A <see cref="System.Xml.XmlTextWriter" /> object.</param>
        public void ToXml(XmlTextWriter wr)
        {
            // The wrapper element is written even when the list is empty, which FromXml reads back
            // as an empty collection.
            using (new ElementWriter(wr, "brarezaStatusColl"))
            {
                for (int i = 0; i < this.Count; i++)
                {
                    this[i].ToXml(wr);
                }
            }
        }

        /// <summary>
        /// Parses an xml node and returns an BrarezaServerStatusCollection
        /// </summary>
        /// <param name="r">A <see cref="System.Xml.XmlReader" /> object.</param>
        public static BrarezaServerStatusCollection FromXml(XmlReader r)
        {
            BrarezaServerStatusCollection output = new BrarezaServerStatusCollection();

            // Throws or misreads if the reader is not positioned before a brarezaStatusColl
            // element.
            XmlTextReaderHelper.MoveToExpectedNode(r, "brarezaStatusColl");

            // A self-closed wrapper has no children, and walking into it would read past its end.
            if (r.IsEmptyElement) return output;

            XmlNodeSetReader nsr = new XmlNodeSetReader(r);

            while (nsr.Next())
            {
                // Empty child elements are skipped, so a self-closed event never becomes an entry.
                if (!r.IsEmptyElement)
                    output.Add(BrarezaServerStatusEvent.FromXml(r));
            }

            return output;
        }
    }
}
