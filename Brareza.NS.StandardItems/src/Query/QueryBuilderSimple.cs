/*
 * Builds a plain, ungrouped query over resources on top of the base query builder. It makes sure
 * the vResourceEx metadata is present and appends that view's key column to the selected fields.
 * It also adds the key column to the saved field XML when it is missing, drops any grouping, and
 * substitutes metadata into the final SQL.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.Reporting;
using Brareza.Reporting.DataSource;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Query
{
	[System.Runtime.InteropServices.Guid("16c50a1c-1301-46f7-b9d2-6ee49660d7e1")]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class QueryBuilderSimple : QueryBuilderBase
	{
		BrarezaResourceManager rm = new BrarezaResourceManager(typeof(QueryBuilderSimple));
		public QueryBuilderSimple(QueryTemplate datasource)
			: base(datasource)
		{
			
		}

		public QueryBuilderSimple(XmlNode datasource) : base(datasource)
		{}
		/// <summary>
		/// Adds the vResourceEx metadata before the base extraction runs and skips it when it is
		/// already listed, so it is never added twice.
		/// </summary>
		protected override void ExtractMetadata()
		{
			MetaObject mo = MetadataManager.Get("vResourceEx", "");

			if (!ContainsMetaObject(mo))
				Metadata.Add(mo);

			base.ExtractMetadata();
		}

		protected override string Grouping
		{
			get
			{
				// An empty grouping string keeps GROUP BY out of the generated query.
				return "";
			}
		}

		protected override string Fields
		{
			get
			{
				string str = "";
				str = base.Fields;

				// An empty base field list throws, because appending the key column alone would
				// leave a select list that starts with a comma.
				if (string.IsNullOrEmpty(str))
					throw new InvalidFieldsException(rm.GetString("InvalidFields"));

				MetaObject mo = LocateMetaObject("vResourceEx");
				MetaObjectColumn col = MetadataManager.GetKeyColumn(mo);
				str += ", ";
				// For example, view display name Resources and key column Guid append ",
				// [Resources].[Guid]".
				str += "[" + mo.DisplayName + "].[" + col.DisplayName +"]";

				return str;
			}
		}

		protected override void ProcessFields(XmlDocument oDoc)
		{
			bool bFoundKeyColumn = false;
			XmlNode fieldsNode = null;
			XmlNode fieldNode = null;
			XmlNode oDoc_queryBuilderNode = null;
			XmlCDataSection cds = null;
			XmlAttribute attrRequired = null;

			base.ProcessFields(oDoc);

			oDoc_queryBuilderNode = oDoc.SelectSingleNode("queryBuilder");

			// Only the exact text [Resources].[Guid] counts as the key column being present, and
			// other spellings don't match.
			foreach (string newFieldId in FieldsLinkDefinition.InternalStorage)
			{
				if (newFieldId == "[Resources].[Guid]")
					bFoundKeyColumn = true;
			}
			
			// A missing fields element is created so the key field has a parent to go under.
			if ((fieldsNode = oDoc_queryBuilderNode.SelectSingleNode("fields")) == null)
			{
				fieldsNode = oDoc.CreateElement("fields");
				oDoc_queryBuilderNode.AppendChild(fieldsNode);
			}

			if (!bFoundKeyColumn)
			{
				fieldNode = oDoc.CreateElement("field");
				attrRequired = oDoc.CreateAttribute("required");
				// The added key field is marked as not required.
				attrRequired.Value = "False";
				fieldNode.Attributes.Append(attrRequired);
				MetaObject mot = LocateMetaObject("vResourceEx");
				// When the view metadata can't be found, the fixed reference [vResourceEx].[Guid]
				// is written instead.
				if (mot != null)
				{
					MetaObjectColumn moc = MetadataManager.GetKeyColumn(mot);
					cds = oDoc.CreateCDataSection("[" + mot.DisplayName + "].[" + moc.DisplayName + "]");
					fieldNode.AppendChild(cds);
					fieldsNode.AppendChild(fieldNode);
				}
				else
				{
					cds = oDoc.CreateCDataSection("[vResourceEx].[Guid]");
					fieldNode.AppendChild(cds);
					fieldsNode.AppendChild(fieldNode);
				}
			}
		}

		protected override void ProcessGrouping(XmlDocument oDoc)
		{
			//do nothing, overriding this to remove any group by's...
			//there shouldn't be a group by in a simple query...
			return;
		}
		public override string SQLQuery
		{
			get
			{
				// Metadata placeholders in the base SQL are replaced using the collected metadata.
				return QueryBuilder.SubstituteMetadata(base.SQLQuery, Metadata);
			}
		}
	}
}
