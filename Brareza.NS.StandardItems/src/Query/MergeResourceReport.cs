using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	///  <b>SYNOPSIS</b>
	///		Represents a global report that is to be merged with the resource
	///		report when a query is run from the resource view page.
	/// </summary>
	[Serializable]
	[Guid("ECD36750-8D00-4979-8C8F-A6B5EA2DAD59")]
    [Obsolete("6.0 reporting will be removed at some future date.")]
	public class MergeResourceReport : Report
	{
		private string m_mergeResourceQuery = String.Empty;
		private MergeResourceTableBindingCollection m_mergeResourceTableBindings = new MergeResourceTableBindingCollection();
		private MergeResourceQueryBindingCollection m_mergeResourceQueryBindings = new MergeResourceQueryBindingCollection();

		/// <summary>
		/// Returns the merge resource query as a string.
		/// </summary>
		public string MergeResourceQuery
		{
			get{ return m_mergeResourceQuery; }
		}

		/// <summary>
		/// Returns the merge resource table bindings collection.
		/// </summary>
		public MergeResourceTableBindingCollection MergeResourceTableBindings
		{
			get{ return m_mergeResourceTableBindings; }
		}

		public MergeResourceQueryBindingCollection MergeResourceQueryBindings
		{
			get{ return m_mergeResourceQueryBindings; }
		}

		/// <summary>
		/// Element order and attribute names must match OnFromXml. Control is written as its
		/// integer value, and DataType with the "g" format, which OnFromXml parses by name.
		/// </summary>
		protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);

			//Save the merge resource query
			xmlBuilder.WriteStartElement ("mergeQuery");
			xmlBuilder.WriteCData (m_mergeResourceQuery);
			xmlBuilder.WriteEndElement ();

			//Save the merge resource table bindings
			xmlBuilder.WriteStartElement ("tableBindings");

			foreach (MergeResourceTableBinding binding in m_mergeResourceTableBindings)
			{
				xmlBuilder.WriteStartElement ("tableBinding");
				xmlBuilder.WriteAttributeString ("label", binding.Label);
				xmlBuilder.WriteAttributeString ("width", binding.Width.ToString());
				xmlBuilder.WriteAttributeString ("control", ((int)binding.Control).ToString());
				xmlBuilder.WriteEndElement();
			}

			xmlBuilder.WriteEndElement();

			//Save the merge resource query bindings
			xmlBuilder.WriteStartElement ("queryBindings");

			foreach (MergeResourceQueryBinding binding in m_mergeResourceQueryBindings)
			{
				xmlBuilder.WriteStartElement ("queryBinding");
				xmlBuilder.WriteAttributeString ("dataType", binding.DataType.ToString("g"));
				xmlBuilder.WriteAttributeString ("dataKey", binding.DataKey);
				xmlBuilder.WriteAttributeString ("resourceId", binding.ResourceId.ToString());
				xmlBuilder.WriteAttributeString ("primaryId", binding.PrimaryId.ToString());
				xmlBuilder.WriteAttributeString ("keyId", binding.KeyId.ToString());
				xmlBuilder.WriteAttributeString ("columnBinding", binding.ColumnBinding.ToString());
				xmlBuilder.WriteEndElement();
			}

			xmlBuilder.WriteEndElement();
		}

		protected override void OnFromXml(System.Xml.XmlNode xmlNode)
		{
			base.OnFromXml (xmlNode);

			// Clears all state first, so a missing section leaves empty defaults rather than stale
			// data from an earlier load.
			m_mergeResourceQuery = String.Empty;
			m_mergeResourceTableBindings.Clear();
			m_mergeResourceQueryBindings.Clear();

			//Retrieve the merge resource query
			XmlNode mergeQueryNode = xmlNode.SelectSingleNode("mergeQuery");
			if (mergeQueryNode != null)
			{
				// InnerText returns the CDATA text written by OnToXml without the CDATA wrapper.
				m_mergeResourceQuery = mergeQueryNode.InnerText;
			}

			//Retrieve the merge resource table bindings
			XmlAttribute attribute = null;
			XmlNodeList tableBindingNodes = xmlNode.SelectNodes("tableBindings/tableBinding");
			foreach (XmlNode tableBindingNode in tableBindingNodes)
			{
				string label = string.Empty;
				// A missing width gives 0 here, not the -1 "none specified" documented on the
				// Width property. A value that is not a number throws FormatException.
				int width = 0;
				MergeResourceControlType control = MergeResourceControlType.None;

				attribute = tableBindingNode.Attributes["label"];
				if (attribute != null)
				{
					label = attribute.Value;
				}

				attribute = tableBindingNode.Attributes["width"];
				if (attribute != null)
				{
					width = int.Parse (attribute.Value);
				}

				attribute = tableBindingNode.Attributes["control"];
				if (attribute != null)
				{
					// The integer is cast without range checking, so undefined values pass through
					// as they are.
					control = (MergeResourceControlType)int.Parse (attribute.Value);
				}

				m_mergeResourceTableBindings.Add (new MergeResourceTableBinding (label, width, control));
			}

			//Retrieve the merge resource query bindings
			XmlNodeList queryBindingNodes = xmlNode.SelectNodes("queryBindings/queryBinding");
			foreach (XmlNode queryBindingNode in queryBindingNodes)
			{
				// Defaults for missing attributes: BigInt, an empty key, false flags, and column
				// -1. Present but malformed values throw.
				SqlDbType dataType = SqlDbType.BigInt;
				string dataKey = string.Empty;
				bool resourceId = false;
				bool primaryId = false;
				bool keyId = false;
				int columnBinding = -1;

				attribute = queryBindingNode.Attributes["dataType"];
				if (attribute != null)
				{
					// Case-insensitive parse of the name written by ToString("g").
					dataType = (SqlDbType)Enum.Parse (typeof(SqlDbType), attribute.Value, true);
				}

				attribute = queryBindingNode.Attributes["dataKey"];
				if (attribute != null)
				{
					dataKey = attribute.Value;
				}

				attribute = queryBindingNode.Attributes["resourceId"];
				if (attribute != null)
				{
					resourceId = bool.Parse (attribute.Value);
				}

				attribute = queryBindingNode.Attributes["primaryId"];
				if (attribute != null)
				{
					primaryId = bool.Parse (attribute.Value);
				}

				attribute = queryBindingNode.Attributes["keyId"];
				if (attribute != null)
				{
					keyId = bool.Parse (attribute.Value);
				}

				attribute = queryBindingNode.Attributes["columnBinding"];
				if (attribute != null)
				{
					columnBinding = int.Parse (attribute.Value);
				}

				m_mergeResourceQueryBindings.Add (new MergeResourceQueryBinding(dataType, dataKey, resourceId, primaryId, keyId, columnBinding));
			}
		}
	}


    [Obsolete("6.0 reporting will be removed at some future date.")]
	public class MergeResourceTableBinding
	{
		private string m_label = string.Empty;
		private int m_width = -1;
		private MergeResourceControlType m_control = MergeResourceControlType.None;
		
		public MergeResourceTableBinding (string label, int width, MergeResourceControlType control)
		{
			m_label = label;
			m_width = width;
			m_control = control;
		}

		/// <summary>
		/// Returns the label of this table binding.
		/// </summary>
		public string Label
		{
			get{ return m_label; }
		}

		/// <summary>
		/// Returns the desired width of the column. -1 if none specified.
		/// </summary>
		public int Width
		{
			get{ return m_width; }
		}

		/// <summary>
		/// Returns the post-data-retrieval GUI control that should be used
		/// to display this column. Default is none.
		/// </summary>
		public MergeResourceControlType Control
		{
			get{ return m_control; }
		}
	}

    [Obsolete("6.0 reporting will be removed at some future date.")]
	public class MergeResourceTableBindingCollection : System.Collections.CollectionBase
	{
		public void Add(MergeResourceTableBinding tableBinding)
		{
			List.Add (tableBinding);
		}
		/// <summary>
		/// Out-of-range indexes are ignored silently. Item(index) does throw for them, through the
		/// list indexer.
		/// </summary>
		public void Remove(int index)
		{
			if(index > Count-1||index<0)
				return;
			else
				List.RemoveAt (index);
		}
		public MergeResourceTableBinding Item(int index)
		{
			return (MergeResourceTableBinding)List[index];
		}
	}

    [Obsolete("6.0 reporting will be removed at some future date.")]
	public class MergeResourceQueryBinding
	{
		private SqlDbType m_dataType = SqlDbType.BigInt;
		private string m_dataKey = string.Empty;
		private bool m_resourceId = false;
		private bool m_primaryId = false;
		private bool m_keyId = false;
		private int m_columnBinding = -1;
		
		public MergeResourceQueryBinding (SqlDbType dataType, string dataKey, bool resourceId, bool primaryId, bool keyId, int columnBinding)
		{
			m_dataType = dataType;
			m_dataKey = dataKey;
			m_resourceId = resourceId;
			m_primaryId = primaryId;
			m_keyId = keyId;
			m_columnBinding = columnBinding;
		}

		/// <summary>
		/// Returns the type of the data that is to be retrieved from the results
		/// row.
		/// </summary>
		public SqlDbType DataType
		{
			get{ return m_dataType; }
		}

		/// <summary>
		/// Returns the data key field that this query is to be bound to.
		/// </summary>
		public string DataKey
		{
			get{ return m_dataKey; }
		}

		/// <summary>
		/// Returns whether or not the query column represents the resource id.
		/// </summary>
		public bool ResourceId
		{
			get{ return m_resourceId; }
		}

		/// <summary>
		/// Returns whether or not the query column represents the event or computer's primary guid (report item).
		/// </summary>
		public bool PrimaryId
		{
			get{ return m_primaryId; }
		}

		/// <summary>
		/// Returns whether or not the query column represents the event's key guid.
		/// </summary>
		public bool KeyId
		{
			get{ return m_keyId; }
		}

		/// <summary>
		/// Returns the column index for merging this query with the other
		/// regularly bound cells.
		/// </summary>
		public int ColumnBinding
		{
			get{ return m_columnBinding; }
		}
	}

    [Obsolete("6.0 reporting will be removed at some future date.")]
	public class MergeResourceQueryBindingCollection : System.Collections.CollectionBase
	{
		public void Add(MergeResourceQueryBinding queryBinding)
		{
			List.Add (queryBinding);
		}
		public void Remove(int index)
		{
			if(index > Count-1||index<0)
				return;
			else
				List.RemoveAt (index);
		}
		public MergeResourceQueryBinding Item(int index)
		{
			return (MergeResourceQueryBinding)List[index];
		}
	}
}
