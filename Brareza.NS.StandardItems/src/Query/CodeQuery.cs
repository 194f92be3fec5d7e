/*
 * Runs a report item that implements ICodeReport in place of SQL text. The item's Guid and an
 * ordered list of typed parameters are loaded from XML. RunQuery fetches the item, unwraps the
 * parameter values into an array in list order, and has the report fill the DataSet. FillSchema
 * and Query both run the whole report. ToXml writes the query/ICodeReport/parameters layout that
 * FromXml reads. CodeQueryParameter turns a type name and a string into a typed value.
 */
using System;
using System.Collections;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.NS.Logging;
using System.Data.SqlClient;
using System.Data;
using System.Xml;

namespace Brareza.NS.StandardItems.Query
{
	[Serializable]
    [Obsolete("6.0 reporting will be removed at some future date.")]
    public class CodeQuery : QueryBase
	{
        public const string XmlTypeString = "codeQuery";
		/// <summary>
		/// While Empty, RunQuery throws InvalidOperationException.
		/// </summary>
		private Guid m_iCodeReportGuid = Guid.Empty;
		private ArrayList m_parameters = new ArrayList();

		public CodeQuery(Guid ICodeReportGuid):base()
		{
			m_iCodeReportGuid = ICodeReportGuid;
		}

		public CodeQuery(XmlNode node):base()
		{
			FromXml(node);
		}

		public Guid CodeReportGuid
		{
			get
			{
				return m_iCodeReportGuid;
			}
			set
			{
				m_iCodeReportGuid = value;
			}
		}

		/// <summary>
		/// There is no SQL text to resolve, so reading this throws.
		/// </summary>
		public override string ResolvedQueryString
		{
			get
			{
				throw new BrireRenException("Can not get ResolvedQueryString for a code query");
			}
		}
	
		public override void RunQuery(DataSet ds)
		{	
			if(m_iCodeReportGuid == Guid.Empty)
			{
				throw new InvalidOperationException("No CodeReport Item has been specified");
			}

			// When the item is missing or not an ICodeReport, the report is not run and the
			// caller's DataSet stays unfilled.
			ICodeReport cr = Item.GetItem(m_iCodeReportGuid) as ICodeReport;
			if(cr != null)
			{
				// Each slot is replaced by the parameter's typed Value, so argument positions
				// follow the order of parameter nodes in the XML.
				object[] param_values = (object[])this.m_parameters.ToArray(typeof(object));
				for(int i=0;i<param_values.Length;i++)
					param_values[i] = (param_values[i] as CodeQueryParameter).Value;

				cr.GenerateReport(param_values,ds) ;
			}
			else
				ds = null;
		}

		public override void FillSchema(out DataSet ds)
		{
			ds = new DataSet() ; 
			RunQuery(ds);
		}

		public override string Query
		{
			get 
			{
				DataSet ds = new DataSet();
				RunQuery(ds);
				// Runs the report in full and returns the first table's name; if the report adds
				// no table, Tables[0] throws.
				return ds.Tables[0].TableName;
			}
		}

		protected string GetXmlTypeString() { return XmlTypeString; }

		
		public override void FromXml(XmlNode node)
		{
			base.FromXml(node);
			XmlNode CodeReportQueryNode = node.SelectSingleNode("ICodeReport");
			if(CodeReportQueryNode != null)
			{
				// The guid attribute is required; if it is missing or malformed, this line throws.
				m_iCodeReportGuid = new Guid(CodeReportQueryNode.Attributes["guid"].Value);

				XmlNodeList parameters = CodeReportQueryNode.SelectNodes("parameters/parameter");
				
				// Parsed parameters are appended to whatever the list already holds.
				foreach(XmlNode param in parameters)
				{
					CodeQueryParameter myCodeQueryParameter = new CodeQueryParameter();
					myCodeQueryParameter.FromXml(param);
					m_parameters.Add(myCodeQueryParameter);
				}			
			}
		}

		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("query");
			xw.WriteAttributeString("type", this.GetXmlTypeString());
			xw.WriteStartElement("ICodeReport");
			xw.WriteAttributeString("guid", m_iCodeReportGuid.ToString());
			
			xw.WriteStartElement("parameters");
			foreach(CodeQueryParameter param in m_parameters)
			{
				// A parameter whose value is null writes nothing, so on reload the later
				// parameters shift one position left.
				param.ToXml(xw);
			}
			xw.WriteEndElement();
	
			xw.WriteEndElement();
			xw.WriteEndElement();
		}
	}

    [Obsolete("6.0 reporting will be removed at some future date.")]
    public class CodeQueryParameter
	{
		object m_val = null;

		public CodeQueryParameter():base()
		{

		}
		public CodeQueryParameter(string type, string value)
		{	
			CreateTypedParameter(type, value);
		}

		private void CreateTypedParameter(string type, string value)
		{
			try
			{
				// The lookup ignores case and throws when the type is not found; the catch logs it
				// and leaves the value null. Guid gets its own branch because Convert.ChangeType
				// cannot turn a string into a Guid. E.g. "System.Int32" with "42" yields the int
				// 42.
				Type t = Type.GetType(type, true, true);
				if (t != null)
				{
					if (t.Name == "Guid")
                        m_val = new Guid(value);
                    else
                        m_val = Convert.ChangeType(value, t);
				}
				
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to create a strongly typed value within the code query", ex);
			}
		}
		public object Value
		{
			get
			{
				return this.m_val;
			}
			set
			{
				m_val = value;
			}
		}
		/// <summary>
		/// Throws when no value has been set.
		/// </summary>
		public System.Type Type
		{
			get
			{
				return m_val.GetType();
			}
		}

		public void ToXml(XmlWriter writer)
		{
			if(this.m_val != null)
			{
				writer.WriteStartElement("parameter");
				// Writes the full type name, e.g. "System.Int32", which CreateTypedParameter can
				// resolve on reload.
				writer.WriteAttributeString("type",this.Type.ToString());
				writer.WriteAttributeString("value",this.Value.ToString());
				writer.WriteEndElement();
			}

		}

		public void FromXml(XmlNode node)
		{
			if(node != null)
			{
				string type = string.Empty;
				string value = string.Empty;

				// A missing type falls back to string and a missing value to the empty string.
				if(node.Attributes["type"] != null)
					type = node.Attributes["type"].Value;
				else
					type = typeof(string).FullName;
				if(node.Attributes["value"] != null)
					value = node.Attributes["value"].Value;
				else
					value =	string.Empty;

				CreateTypedParameter(type, value);
			}
		}

	}



}
