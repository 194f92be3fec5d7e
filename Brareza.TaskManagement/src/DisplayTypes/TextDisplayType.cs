/*
 * Describes a display type whose values are text, turning any input into a string. Convert picks a
 * path by runtime type. A DataSet becomes either one cell's text or an HTML table, and a
 * GuidCollection is joined by GuidOps.GlueSingleQuoted with a comma separator. Anything else uses
 * ToString. Both special formats are protected virtual, so a subclass can override either one
 * while keeping the dispatch.
 */
using System;
using System.Resources;
using Brareza.Common;
using Brareza.DotNetLib;
using System.Data;
using Brareza.DotNetLib.Threading;
using Brareza.Diagnostics;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Utilities;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.DisplayTypes
{
    [GuidAttribute("a0442de3-6b84-4232-807c-0aa9ea996ffc")]
    public class TextDisplayType : BasePropertyDisplayType
    {
        static private readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TextDisplayType));

        static public Guid DisplayTypeItemGuid
        {
            get
            {
                return new Guid("6c464de9-a337-492a-9ba8-fbc6ee31c222");
            }
        }

        public override string DisplayName
        {
            get
            {
                return _rm.GetString("typename");
            }
        }

        public override Type FrameworkType
        {
            get
            {
                return typeof (string);
            }
        }

        public override Type[] CanConvertFrom
        {
            get
            {
                return null; // can convert from anything
            }
        }

        public override object Convert(object from)
        {
            if (from is DataSet)
            {
                return ConvertFromDataSet((DataSet)from);
            }
            // Reached only when the input is not a DataSet, since that branch has already
            // returned.
            if(from is GuidCollection)
            {
                return ConvertFromGuidCollection((GuidCollection)from );
            }
            else
            {
                return from.ToString();
            }
        }

        protected virtual string ConvertFromGuidCollection(GuidCollection from)
        {
            ICollection<Guid> guids = from;
            string glued = GuidOps.GlueSingleQuoted(guids, ',');
            return glued;
        }

        protected virtual string ConvertFromDataSet(DataSet from)
        {
            // A DataSet without tables renders as an empty string rather than as an empty table.
            if(from.Tables.Count > 0 == false)
            {
                return string.Empty;
            }

            // The cached builder is disposed when the using block ends, including through the
            // early return for a single cell.
            using (ICachedStringBuilder sb = StringBuilderCache.Get(512) )
            {
                DataTable table = from.Tables[0];

                //If there's only a single row, one colum then return just the item.
                if (1 == table.Rows.Count && 1 == table.Rows[0].ItemArray.Length)
                {
                        sb.Append( table.Rows[0].ItemArray[0].ToString() );
                        return sb.ToString();
                }

                sb.AppendLine("<table>");
                sb.AppendLine("  <tr>");
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    DataColumn column = table.Columns[i];
                    // Column names and cell values are HTML-encoded before they go between the
                    // tags, so markup in the data shows as text.
                    sb.AppendLine("    <td><span class='BrarezaDataTableHeader'>" + System.Net.WebUtility.HtmlEncode(column.ColumnName) + "</span></td>");
                }
                sb.AppendLine("  </tr>");
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    sb.AppendLine("  <tr>");
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        String s = String.Empty;
                        // Null and DBNull cells render as an empty cell rather than a missing one,
                        // so every row stays as wide as the header.
                        if (row[j] != null && !row.IsNull(j))
                            s = row[j].ToString();
                        sb.AppendLine("    <td><span class='BrarezaDataTableRow'>" + System.Net.WebUtility.HtmlEncode(s) + "</span></td>");
                    }
                    sb.AppendLine("  </tr>");
                }
                sb.AppendLine("</table>");

                return sb.ToString();
            }
        }
    }
}
