using System.Collections.Generic;
using System.Xml;
using Brareza.DotNetLib.Threading;
using System.Globalization;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.Data
{
	/// <summary>
	/// Container class that holds on to client entries
	/// </summary>
	public class ClientNetworkEntryList : List<ClientNetworkEntry>
	{
		/// <summary>
		/// Stores contents of this list in an XML node.
		/// To retrieve stored list from an XML use the FromXml method
		/// </summary>
		/// <param name="wr">
		/// Destination XML stream
		/// </param>
		/// <param name="nodeName">
		/// Name of the XML node to use for storing data
		/// </param>
		public void ToXml(XmlTextWriter wr, string nodeName)
		{
			// The count attribute is written for readers of the XML. FromXml does not use it and
			// instead reads entries until the node set ends.
			using (ElementWriter writer = new ElementWriter(wr, nodeName))
			{
				wr.WriteAttributeString("count", this.Count.ToString(CultureInfo.InvariantCulture));
				foreach (ClientNetworkEntry client in this)
				{
					client.ToXml(wr, "entry");
				}
			}
		}

		/// <summary>
		/// Retrieves data from an XML node and adds objects from that node to this list
		/// </summary>
		/// <param name="r">
		/// Source XML stream.
		/// The position in the stream should the beggining of the list saved in a specific node
		/// </param>
		public void FromXml(XmlReader r)
		{
			using (XmlNodeSetReader reader = new XmlNodeSetReader(r))
			{
				while (reader.Next())
				{
					ClientNetworkEntry client = new ClientNetworkEntry();
					// The entry reads its attributes from the outer reader r, which
					// XmlNodeSetReader has positioned on the current child node.
					client.FromXml(r);
					this.Add(client);
				}
			}
		}

		/// <summary>
		/// Returns a human-readable representation of this object
		/// </summary>
		/// <returns>string representation of this instance</returns>
		public override string ToString()
		{
			// The cached builder is returned to the cache on dispose, so its text must be taken
			// inside the using block.
			using (ICachedStringBuilder result = StringBuilderCache.Get())
			{
				foreach (ClientNetworkEntry entry in this)
				{
					result.AppendLine(entry + ";");
				}
				return result.ToString();
			}
		}
	}
}
