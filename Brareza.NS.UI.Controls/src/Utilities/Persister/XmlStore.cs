/*
 * Stores named property sets inside an XmlDocument: each object is a PersistedObject element with
 * a name attribute holding an ArrayOfItems node produced by NameObjectCollection.SaveToXml, all
 * under a PersistedObjects element created on demand. Reads build a fresh collection from the XML
 * each time, so changing a returned collection alters nothing until it is assigned back. Writes go
 * straight into the document, which is why Flush has nothing to do.
 */
using System;
using System.Xml;

using Brareza.NS.UI.Controls.Utilities;

namespace Brareza.NS.UI.Controls.Utilities.Persister
{
	public class XmlStore : IBackingStore
	{

		#region	Protected Members
		/// <summary>
		/// The same document the caller may serialize elsewhere, so every write here is visible
		/// there.
		/// </summary>
		protected XmlDocument m_xmlDoc = null;
		#endregion
		#region	Constructors
		public XmlStore(XmlDocument xmlDoc)
		{
			m_xmlDoc = xmlDoc;
		}
		#endregion
		#region IBackingStore members
		public NameObjectCollection this[int Index]
		{
			get
			{
				XmlNodeList xnlObjects = GetObjectList();
				if (xnlObjects == null)
				{
					throw new IndexOutOfRangeException();
				}
				int iCount = xnlObjects.Count;

				// Valid indexes run from 0 to count-1; with 3 objects, index 3 fails because 3 <
				// 4.
				if (iCount < (Index + 1) || Index < 0)
				{
					throw new IndexOutOfRangeException();
				}
				XmlNode xnObject = xnlObjects[Index];
				XmlNode xnPropSet = xnObject.SelectSingleNode("ArrayOfItems");
				// An object element without an ArrayOfItems child reads as null.
				if(xnPropSet == null)
					return null;
				NameObjectCollection PropSet = new NameObjectCollection();
				PropSet.LoadFromXml(xnPropSet);
				return PropSet;
			}
			set
			{
				if (value == null)
				{
					throw new NullReferenceException();
				}
				XmlNodeList xnlObjects = GetObjectList();
				if (xnlObjects == null)
				{
					throw new IndexOutOfRangeException();
				}
				int iCount = xnlObjects.Count;

				if (Index < 0)
				{
					throw new IndexOutOfRangeException();
				}
				
				// An existing position has its ArrayOfItems replaced, or appended if absent.
				if (Index < iCount)
				{
					XmlNode xnPropSet = value.SaveToXml(m_xmlDoc);
					XmlNode xnObject = xnlObjects[Index];
					XmlNode xnOldPropSet = xnObject.SelectSingleNode("ArrayOfItems");
					if (xnOldPropSet == null)
						xnObject.AppendChild(xnPropSet);
					else
						xnObject.ReplaceChild(xnPropSet, xnOldPropSet);
				}
				else if (Index == iCount)
				{
					// An index equal to the count appends a new object named by the index, e.g.
					// index 2 with 2 objects gives name "2"; anything beyond throws.
					XmlNode xnObject = WrapPropertySet(Index.ToString(), value);
					GetRootNode().AppendChild(xnObject);
				}
				else
				{
					throw new IndexOutOfRangeException();
				}
			}
		}
		
		public NameObjectCollection this[string Key]
		{
			get
			{
				// A missing name reads as null, which Persister.LoadObject treats as nothing
				// stored.
				XmlNode xnObject = GetObjectNode(Key);
				if (xnObject == null)
				{
					return null;
				}
				XmlNode xnPropSet = xnObject.SelectSingleNode("ArrayOfItems");
				if (xnPropSet == null)
					return null;
				NameObjectCollection PropSet = new NameObjectCollection();
				PropSet.LoadFromXml(xnPropSet);
				return PropSet;
			}
			set
			{
				if (value == null)
				{
					throw new NullReferenceException();
				}
				XmlNode xnObject = GetObjectNode(Key);
				if (xnObject != null)
				{
					XmlNode xnPropSet = value.SaveToXml(m_xmlDoc);
					XmlNode xnOldPropSet = xnObject.SelectSingleNode("ArrayOfItems");
					if (xnOldPropSet == null)
						xnObject.AppendChild(xnPropSet);
					else
						xnObject.ReplaceChild(xnPropSet, xnOldPropSet);
				}
				else
				{
					// An unknown key appends a new object under the root.
					xnObject = WrapPropertySet(Key, value);
					GetRootNode().AppendChild(xnObject);
				}
			}
		}

		public int Count
		{
			get
			{
				XmlNodeList xnlObjects = GetObjectList();
				if (xnlObjects != null)
					return xnlObjects.Count;
				return 0;
			}
		}

		public void Remove(string Key)
		{
			XmlNode xnObject = GetObjectNode(Key);
			if (xnObject != null)
			{
				xnObject.ParentNode.RemoveChild(xnObject);
			}
		}

		public void RemoveAll()
		{
			XmlNode xnRoot = GetRootNode();
			// Removes every child of the root, including any FriendlyNames node placed there.
			xnRoot.RemoveAll();
		}

		public void RemoveAt(int Index)
		{
			XmlNodeList xnlObjects = GetObjectList();
			//If index is not valid XmlNodeList indexer
			//will throw the exception. So do not check for index.
			try
			{
				// An invalid index makes the node list throw, and the exception is swallowed so
				// nothing is removed.
				XmlNode xnObject = xnlObjects[Index];
				xnObject.ParentNode.RemoveChild(xnObject);
			}
			catch {}
		}

		public void Flush()
		{}
		#endregion

		#region Protected Methods
		protected XmlNode GetRootNode()
		{
			// Searches the whole document, not just the top level.
			XmlNode xnRoot = m_xmlDoc.SelectSingleNode("//PersistedObjects");
			if (xnRoot == null)
			{
				xnRoot = m_xmlDoc.CreateElement("PersistedObjects");
				// If the document already has a root element, append to it instead.
				// This should never happen as long as this class is being used
				// from PersistenceControl class.
				try
				{
					// AppendChild throws when the document already has a root element, and the new
					// node is then nested under that element.
					m_xmlDoc.AppendChild(xnRoot);
				}
				catch
				{
					m_xmlDoc.DocumentElement.AppendChild(xnRoot);
				}
			}
			return xnRoot;
		}

		protected XmlNodeList GetObjectList()
		{
			// Only PersistedObject children count, so sibling nodes such as FriendlyNames never
			// appear as stored objects.
			return GetRootNode().SelectNodes("PersistedObject");
		}

		protected XmlNode GetObjectNode(string Name)
		{
			// A null name is matched as the empty string.
			string strName = Name == null ? string.Empty : Name;
			foreach (XmlNode xnObject in GetObjectList())
			{
				XmlAttribute xaName = xnObject.Attributes["name"];
				if (xaName != null && xaName.Value == strName)
				{
					return xnObject;
				}
			}
			return null;
		}

		protected XmlNode WrapPropertySet(string Name, NameObjectCollection PropertySet)
		{
			XmlNode xnPropertySet = PropertySet.SaveToXml(m_xmlDoc);
			XmlNode xnObject = m_xmlDoc.CreateElement("PersistedObject");
			XmlNode xnAttributeName = m_xmlDoc.CreateAttribute("name");
			xnAttributeName.InnerText = Name;
			xnObject.Attributes.Append((XmlAttribute) xnAttributeName);
			xnObject.AppendChild(xnPropertySet);
			return xnObject;
		}
		#endregion
	}
}
