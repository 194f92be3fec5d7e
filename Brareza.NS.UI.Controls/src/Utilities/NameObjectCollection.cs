/*
 * Holds objects that can be reached by string key or by position, built on
 * NameObjectCollectionBase. The indexers route through Get and Set to the base methods. SaveToXml
 * writes each entry as an Item element with its key, its assembly-qualified type name and its
 * value serialized by ReflectionUtils. LoadFromXml reads that layout back by resolving the type
 * name and deserializing, so both methods must keep the same element names. Pass LoadFromXml the
 * ArrayOfItems node that SaveToXml returns, because it selects the Item children of that node.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Runtime.Serialization;



namespace Brareza.NS.UI.Controls.Utilities
{
	/// <summary>
	/// Collection of Objects that are accessable by either a string key or an ordinal integer index.
	/// </summary>
	[Serializable]
	public class NameObjectCollection : NameObjectCollectionBase, ISerializable
	{
		public NameObjectCollection(SerializationInfo Info, StreamingContext Context) : base(Info, Context) { }

		public NameObjectCollection(int Capacity) : base(Capacity) { }

		public NameObjectCollection(int Capacity, IHashCodeProvider HashProvider, IComparer Comparer) : base( Capacity, HashProvider, Comparer ) { }

		public NameObjectCollection(IHashCodeProvider HashProvider, IComparer Comparer) : base(HashProvider, Comparer) { }

		public NameObjectCollection() : base() { }

		public void Add( object Value )
		{
			// Every entry added this way gets the empty key, and a key lookup returns only the
			// first match, so these entries are best reached by index.
			Add(String.Empty, Value);
		}

		public void Add( string Key, object Value )
		{
			this.BaseAdd(Key, Value);
		}

		public void Clear()
		{
			this.BaseClear();
		}

		public Object Get( int Index )
		{
			return this.BaseGet(Index);
		}

		public Object Get( string Key )
		{
			return this.BaseGet(Key);
		}

		public String GetKey(int Index)
		{
			return this.BaseGetKey(Index);
		}

		public void Remove( string Name )
		{
			BaseRemove(Name);
		}

		public void RemoveAt( int Index )
		{
			BaseRemoveAt(Index);
		}

		public void Set( int Index, object Value )
		{
			this.BaseSet(Index, Value);
		}

		public void Set( string Key, object Value )
		{
			this.BaseSet(Key, Value);
		}
		
		/// <summary>
		/// Saves a collect to an XML document, using the XmlDocument specified.
		/// Returns the new parent node of the collection.
		/// </summary>
		/// <param name="xmlDoc"></param>
		/// <returns></returns>
		public XmlNode SaveToXml(XmlDocument xmlDoc)
		{ 
			XmlNode nodeArray = xmlDoc.CreateElement("ArrayOfItems");
			object value;
			string[] strName;
			for (int i = 0; i < this.Count; i++)
			{
				string key = this.GetKey(i);
				value = this[i];
				if (value == null)
				{
					// A null value stops the save, and the message is built from the first two
					// colon-separated parts of the key; for example, the key "Field:Title" gives
					// Field "Title" is null.
					strName = key.Split(':');
					throw(new NullReferenceException(string.Format("{0} \"{1}\" is null. Null objects cannot be saved currently.", strName[0], strName[1])));
				}
				XmlNode nodeItem = xmlDoc.CreateElement("Item");
				XmlNode nodeKey = xmlDoc.CreateElement("Name");
				nodeKey.InnerText = key;
				nodeItem.AppendChild(nodeKey);
				XmlNode nodeType = xmlDoc.CreateElement("Type");
				// The assembly-qualified name lets ReflectionUtils.GetType resolve the type
				// directly when loading.
				nodeType.InnerText = value.GetType().AssemblyQualifiedName;
				nodeItem.AppendChild(nodeType);
				XmlNode nodeValue = xmlDoc.CreateElement("Value");
				nodeItem.AppendChild(nodeValue);
				string strXML = ReflectionUtils.SerializeObjectToXML(value);
				// CDATA keeps the serialized XML as text rather than parsed child elements, and
				// LoadFromXml reads it as the first child of Value.
				XmlCDataSection cData = xmlDoc.CreateCDataSection(strXML);
				nodeValue.AppendChild(cData);
				nodeArray.AppendChild(nodeItem);
			}
			return nodeArray;
		}

		public string FindKey(object Value)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// object.Equals also matches a null entry to a null argument. A null return means
				// no match, which differs from the empty key that Add(object) assigns.
				if (object.Equals(this[i], Value))
				{
					return this.GetKey(i);
				}
			}
			return null;
		}

		/// <summary>
		/// Loads an XmlDocument that is stored for keys and objects
		/// </summary>
		/// <param name="nodeCollection">
		/// The node for the parent collection in XML
		/// </param>
		public void LoadFromXml( XmlNode nodeCollection )
		{
			// Clearing first makes a load replace the contents rather than add to them.
			Clear();
			XmlNodeList nodes = nodeCollection.SelectNodes("Item");
			foreach (XmlNode nodeItem in nodes)
			{
				string name = nodeItem["Name"].InnerText;
				string type = nodeItem["Type"].InnerText;
				Type myType = ReflectionUtils.GetType(type);
				XmlNode nodeValue = nodeItem["Value"].ChildNodes[0]; // Value should have a CDATA section in it
				object objValue = ReflectionUtils.DeserializeObjectFromXml(nodeValue.InnerText, myType);
				// Duplicate names are kept, and entries go in their saved order, so indexes match
				// the saved collection.
				Add(name, objValue);
			}
		}

		public Object this[int Index]
		{ 
			get
			{
				return Get(Index);
			}
			set
			{
				Set(Index, value);
			}
		}

		public Object this[string Key]
		{
			get
			{
				return Get(Key);
			}
			set
			{
				Set(Key, value);
			}
		}

		public override void GetObjectData(SerializationInfo Info, StreamingContext Context)
		{
			base.GetObjectData(Info, Context);
		}
	}
}
