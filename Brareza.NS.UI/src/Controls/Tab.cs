/*
 * Keeps a case-insensitive bag of string attributes on a naming-container control and supports
 * binary serialization of its ID and attributes. GetAttribute, SetAttribute and the indexer all
 * trim the key and lower-case it with the invariant culture, so " Title " and "title" reach the
 * same entry. For serialization the table is flattened into one array of alternating keys and
 * values, and the protected constructor rebuilds the table from that array.
 */
using System;
using System.Runtime.Serialization;
using System.Web.UI;
using Brareza.NS.Serialization;

namespace Brareza.NS.UI.Controls
{
	[Serializable]
  [Obsolete("Please use the tab containers available in Brareza.WebControls.")]
  public class Tab : Control, INamingContainer, IAttributeAccessor, ISerializable
	{
		/// <summary>
		/// Keys are always stored normalized when set through SetAttribute or the indexer; the key
		/// must be non-null because Trim is called on it.
		/// </summary>
		private System.Collections.Hashtable attributes;

		public Tab()
		{
			this.attributes = new System.Collections.Hashtable();
		}

		public Tab(string ID)
		{
			this.ID = ID;
			this.attributes = new System.Collections.Hashtable();
		}

		/// <summary>
		/// Reads the flat array pairwise, key at even index and value at the next odd index, so
		/// ["title","A","width","10"] restores two entries.
		/// </summary>
		protected Tab(SerializationInfo info, StreamingContext context)
		{
			this.attributes = new System.Collections.Hashtable();

			this.ID = info.GetString("ID");

			object[] values = new object[0];
			values = (object[])info.GetValue("Attributes", values.GetType());

			for (int i=0; i < values.Length; i += 2)
			{
				this.attributes[values[i]] = values[i+1];
			}
		}

		/// <summary>
		/// A key that is not present yields null.
		/// </summary>
		public string GetAttribute(string key)
		{
			return (string)this.attributes[key.Trim().ToLower(
				System.Globalization.CultureInfo.InvariantCulture)];
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ID", this.ID, this.ID.GetType());

			System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
			foreach(string key in this.attributes.Keys)
			{
				arrayList.Add(key);
				arrayList.Add(this.attributes[key]);
			}
			object[] values = new object[arrayList.Count];
			arrayList.CopyTo(values, 0);

			info.AddValue("Attributes", values, values.GetType());
		}
		/// <summary>
		/// Returns a shallow copy, so adding or removing entries on the result leaves this
		/// control's table unchanged.
		/// </summary>
		public System.Collections.Hashtable GetAttributes()
		{
			return (System.Collections.Hashtable)this.attributes.Clone();
		}

		public void SetAttribute(string key, string value)
		{
			this.attributes[key.Trim().ToLower(
				System.Globalization.CultureInfo.InvariantCulture)] = value;
		}

		public string this[string key]
		{
			get {return this.GetAttribute(key);}
			set {this.SetAttribute(key, value);}
		}
	}
}
