/*
 * Thin generic wrappers around DataContractSerializer for T. They write to a string through
 * StringBuilderCache.ToXml or to a given XmlTextWriter, and read back from a reader or a string.
 * Each call builds a new serializer. The knownTypes overloads need the same type set on both sides
 * so derived types round-trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.Common.Data
{
	static class DataSerializer<T>
	{
		static internal string Serialize(T item)
		{
			return StringBuilderCache.ToXml(delegate(XmlTextWriter xwr)
			                                	{
			                                		DataContractSerializer ser = new DataContractSerializer(typeof (T));
			                                		ser.WriteObject(xwr, item);
			                                	});
		}

		static internal void Serialize(XmlTextWriter xtw, T item)
		{
			DataContractSerializer ser = new DataContractSerializer(typeof (T));
			ser.WriteObject(xtw, item);
		}

		static internal T Deserialize(XmlTextReader xtr)
		{
			DataContractSerializer ser = new DataContractSerializer(typeof (T));
			return (T) ser.ReadObject(xtr);
		}

		static internal string Serialize(T item, IEnumerable<System.Type> knownTypes)
		{
      return StringBuilderCache.ToXml(delegate (XmlTextWriter xwr)
			{
				DataContractSerializer ser = new DataContractSerializer(typeof(T), knownTypes);
    		ser.WriteObject(xwr, item);
			});
		}

    static internal T Deserialize(string data, IEnumerable<System.Type> knownTypes)
    {
      using (StringReader reader = new StringReader(data))
      {
        using (XmlTextReader xtr = new XmlTextReader(reader))
        {
          // A null resolver stops the reader from fetching external DTDs or entities while
          // parsing.
          xtr.XmlResolver = null;
          DataContractSerializer ser = new DataContractSerializer(typeof(T), knownTypes);
          return (T)ser.ReadObject(xtr);
        }
      }
    }
	}
}
