using System;
using System.Data;
using System.Xml;
using Brareza.Common;
using Brareza.TaskManagement.DisplayTypes;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	/// <summary>
	/// DisplayType for an ownership resource.
	/// Ownership is based on a user or team resource.
	/// </summary>
	[Guid("9283b227-2397-43c8-a187-238a9c62ef90")]
	public class OwnershipDisplayType : BasePropertyDisplayType, IAssetDisplayType, IResourceTypeSeededDisplayType, IMultiSelectDisplayType
	{
		BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(OwnershipDisplayType));

		/// <summary>
		/// Only a DataSet is accepted as a source; Convert takes the first table of it as the
		/// parameter value.
		/// </summary>
		public override Type[] CanConvertFrom
		{
			get
			{
				return new Type[] {
					typeof(DataSet),
				};
			}
		}

		public override object Convert(object from)
		{
			// A DataSet with no tables still yields an empty DataTable rather than null.
			DataTable dataTable = new DataTable();
			DataSet ds = from as DataSet;

			if (ds != null)
			{
				if (ds.Tables.Count > 0)
				{
					dataTable = ds.Tables[0];
				}
			}
			else
			{
				// Any non-DataSet input lands here; a null input throws NullReferenceException
				// from GetType instead.
				throw new ArgumentException(string.Format("Cannot convert from type \"{0}\" to type \"{1}\"", from.GetType().FullName, FrameworkType.FullName));
			}

			// must be a name that can be used to create a data table in a DataSet, used for XML serialization
			dataTable.TableName = "tempXML";
			return dataTable;
		}

		/// <summary>
		/// Display name.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return m_rm.GetString("typename");
			}
		}

		/// <summary>
		/// Framework type.
		/// </summary>
		public override Type FrameworkType
		{
			get
			{
				return typeof(DataTable);
			}
		}

		#region Xml serialization code

		/// <summary>
		/// Writes the table with its schema inside the parameterValue element so
		/// GenerateInParameterValues can rebuild the columns without a schema of its own.
		/// </summary>
		public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues)
		{
			xmlBuilder.WriteStartElement("parameterValue");
			xmlBuilder.WriteAttributeString("name", name);
			// The table is renamed in place, so the caller's DataTable keeps the name "tempXML"
			// afterwards.
			DataTable dataTable = (DataTable)inParamValues;
			// must be a name that can be used to create a data table in a DataSet, used for XML serialization
			dataTable.TableName = "tempXML";
			dataTable.WriteXml(xmlBuilder,
								XmlWriteMode.WriteSchema);
			xmlBuilder.WriteEndElement();
		}

		public object GenerateInParameterValues(XmlNode itemNode)
		{
			// Reads the schema and rows written by GenerateInParameterValuesXML from the inner XML
			// of the parameterValue node.
			System.IO.StringReader strReader = new System.IO.StringReader(itemNode.InnerXml);
			DataTable dataTable = new DataTable();
			dataTable.ReadXml(strReader);
			// must be a name that can be used to create a data table in a DataSet, used for XML serialization
			dataTable.TableName = "tempXML";
			return dataTable;
		}
		#endregion

		GuidCollection m_ResourceTypes = new GuidCollection();
		/// <summary>
		/// Resource types.
		/// </summary>
		public GuidCollection ResourceTypes
		{
			get
			{
				return m_ResourceTypes;
			}
		}

		bool m_multiSelect;
		/// <summary>
		/// Whether multiple ownership can be selected.
		/// </summary>
		public bool MultiSelect
		{
			get
			{
				return m_multiSelect;
			}
			set
			{
				m_multiSelect = value;
			}
		}

		bool m_compulsorySelection;
		/// <summary>
		/// Whether or not to allow empty selections.
		/// </summary>
		public bool CompulsorySelection
		{
			get
			{
				return m_compulsorySelection;
			}
			set
			{
				m_compulsorySelection = value;
			}
		}
		/// <summary>
		/// Use OnFromXml to load data from the Xml into this control.
		/// </summary>
		/// <param name="itemNode">Xml node that was previously been saved using ToXml methods.</param>
		protected override void OnFromXml(System.Xml.XmlNode itemNode)
		{
			// Always  call the base first
			base.OnFromXml(itemNode);

			XmlNode child;

			// The list is cleared even when the node is missing, so a load never keeps resource
			// types from an earlier state.
			child = itemNode.SelectSingleNode("resourceType");
			ResourceTypes.Clear();

			if (child != null)
			{
				// Each comma-separated entry must be a valid Guid; empty entries, such as those
				// from an empty element, are skipped.
				string[] resTypes = child.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string resType in resTypes)
				{
					ResourceTypes.Add(new Guid(resType));
				}
			}

			child = itemNode.SelectSingleNode("multiSelect");
			if (child != null)
			{
				// A bad boolean is logged and skipped, leaving MultiSelect at its previous value.
				try
				{
					MultiSelect = bool.Parse(child.InnerText);
				}
				catch (Exception ex)
				{
					NS.Logging.EventLog.ReportError(ex.Message);
				}
			}

			child = itemNode.SelectSingleNode("compulsorySelection");
			if (child != null)
			{
				try
				{
					// As with multiSelect, a parse failure is logged and the old value stays.
					CompulsorySelection = bool.Parse(child.InnerText);
				}
				catch (Exception ex)
				{
					NS.Logging.EventLog.ReportError(ex.Message);
				}
			}

		}

		/// <summary>
		/// OnToXml serializes the object parameters into an Xml format.
		/// The Xml text can then be processed by the OnFromXml to recreate the object. 
		/// </summary>
		/// <param name="xmlBuilder"> XMLString for the options within this class</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			// Always call the base first
			base.OnToXml(xmlBuilder);

			// Joins the type Guids with commas, e.g. two types give "guidA,guidB", the format
			// OnFromXml splits.
			string sep = string.Empty;
			StringBuilder builder = new StringBuilder();
			xmlBuilder.WriteStartElement("resourceType");
			foreach (Guid resourceType in ResourceTypes)
			{
				builder.Append(sep);
				builder.Append(resourceType.ToString());
				sep = ",";
			}

			xmlBuilder.WriteString(builder.ToString());
			xmlBuilder.WriteEndElement();

			// bool.ToString writes "True" or "False", which bool.Parse reads back.
			xmlBuilder.WriteElementString("multiSelect", this.MultiSelect.ToString());
			xmlBuilder.WriteElementString("compulsorySelection", this.CompulsorySelection.ToString());
		}
	}
}
