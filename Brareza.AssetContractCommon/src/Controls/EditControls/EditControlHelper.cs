using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using System.Globalization;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ContextManagement;

using CMDBResources = Brareza.Resource;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
    public class EditControlHelper
    {
        // These objects assist with the creation of the child cells in our Html layout
        public static readonly Unit constStdFieldNameWidth = Unit.Pixel( 200 );
        public static readonly Unit constStdFieldValueWidth = Unit.Percentage( 90 );
        /// <summary>
        /// The sum adds the pixel count to the percentage number, so 200 + 90 gives a width of 290
        /// pixels.
        /// </summary>
        public static readonly Unit constStdFieldWidth = Unit.Pixel((int) constStdFieldNameWidth.Value + (int) constStdFieldValueWidth.Value );
        /// <summary>
        /// This spacer image is 1 pixel high and as wide as the name column, so a filler row keeps
        /// that column at 200 pixels even when its cells are empty.
        /// </summary>
        public static readonly string constFieldNameFiller = string.Format(@"<img border=""0"" hspace=""0"" vspace=""0"" src=""{0}"" height=""{1}"" width=""{2}"" />", @"/Brareza/images/spacer.gif", Unit.Pixel( 1 ), constStdFieldNameWidth);
        public static readonly string constFieldValueFiller = string.Format(@"<img border=""0"" hspace=""0"" vspace=""0"" src=""{0}"" height=""{1}"" width=""{2}"" />", @"/Brareza/images/spacer.gif", Unit.Pixel( 1 ), Unit.Pixel( 1 ));

        #region Spacer Controls

        public static LiteralControl CreateLiteralControlSpacer()
        {
            // Create a default one line Break
            return CreateLiteralControlSpacer( 1 );
        }

        /// <summary>
        /// The spacer is empty when nBreak is zero or negative, because the loop then never runs.
        /// </summary>
        public static LiteralControl CreateLiteralControlSpacer(int nBreak)
        {
            string strBreaks = string.Empty;

            for ( int ii=0; ii < nBreak; ii++ )
            {
                strBreaks += @"<br>";
            }

            return new LiteralControl( strBreaks );
        }

        public static LiteralControl CreateSectionSpacer()
        {
            // Return a Literal control that simply has a horizonatal divider
            return new LiteralControl(@"<HR/>");
        }

        public static HtmlTableRow CreateHtmlRowFiller()
        {	// call ahead with default
            return CreateHtmlRowFiller( true );
        }

        /// <summary>
        /// With bShowLabel false, the row has only the value cell, so it lines up with rows that
        /// leave out the name column.
        /// </summary>
        public static HtmlTableRow CreateHtmlRowFiller(bool bShowLabel)
        {
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell;

            if ( bShowLabel)
            {
                cell = new HtmlTableCell();
                cell.InnerHtml = constFieldNameFiller;
                cell.Width = Unit.Percentage(1).ToString();
                row.Cells.Add(cell);
            }

            cell = new HtmlTableCell();
            cell.InnerHtml = constFieldValueFiller;
            row.Cells.Add(cell);

            return row;
        }

        #endregion
        #region(Helper Code)

        // A centralized interface to retrieve an url
        public static string GetItemUrl( Guid itemGuid, Hashtable ht )
        {
            // Quick validate
            if (itemGuid == Guid.Empty)
                return null;

            string strUrl = string.Empty;
            try 
            {
                // Try the object method
                Item item = Item.GetItem( itemGuid ) as Item;

                // Resource items are skipped here and get the EditCreateResource page from the
                // fallback below. Any exception while fetching the item also leads to that
                // fallback.
                if ((item is CMDBResources.ResourceItem) == false)
                {
                    strUrl = GetItemUrl(item, ht); 
                }
            } 
            catch
            {
                // Bail out
            }

            // GetItemUrl(Item, Hashtable) returns an empty string when it fails but null for a
            // null item, so a null item gets no fallback and the method returns null.
            if (strUrl == string.Empty )
            {	// We couldn't get it from the object repository
                // Try to determine where it is - this is a fallback
                strUrl = string.Format("{0}?itemGuid={1}&resourceGuid={1}", @"/Brareza/AssetContractCommon/Manager/EditCreateResource.aspx", itemGuid);
            }

            return strUrl;
        }

        public static string GetItemUrl(Item item, Hashtable ht)
        {
            string url = null;

            try
            {
                if (item == null)
                {
                    return null;
                }

                // Trim runs before the null test, so a null URL throws here and the catch turns it
                // into an empty string.
                url = item.GetUrl(ht).Trim();
                if (url != null)
                {
                    return url;
                }
            }
            catch 
            {
                // Bail out
            }

            return string.Empty;
        }

        public static GuidCollection GetNamedAssociationEditControls()
        {
            return GetClassGuidsWithInterfaces(typeof(INamedEditControl), typeof(IAssociationTypeEditControl));
        }

        public static GuidCollection GetAssociationEditControls()
        {
            return GetClassGuidsWithInterfaces(typeof(IAssociationTypeEditControl));
        }

        /// <summary>
        /// Each extra interface adds an "and ClassGuid in (...)" clause, so only classes that
        /// implement every listed interface are returned. Two types give one base select with one
        /// nested clause.
        /// </summary>
        public static GuidCollection GetClassGuidsWithInterfaces(params Type[] interfaceTypes)
        {
            if (interfaceTypes.Length < 1)
            {
                throw new ArgumentException("Call must provide at least one interface");
            }
            GuidCollection classGuids = new GuidCollection();
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                string sqlBase = @"
						select ClassGuid from ClassInterface where InterfaceGuid = '{0}'";
                string sqlAndBase = @"
					and ClassGuid in 
					(select ClassGuid from ClassInterface where
					InterfaceGuid = '{0}')";
                 string sql = string.Format(sqlBase, interfaceTypes[0].GUID);
                for (int i = 1; i < interfaceTypes.Length; i++)
                {
                    sql += string.Format(sqlAndBase, interfaceTypes[i].GUID);
                }
                SqlCommand sqlCmd = (SqlCommand)context.CreateCommand(sql);

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        classGuids.Add(reader.GetGuid(0));
                    }
                    reader.Close();
                }
            }
            return classGuids;
        }


        #endregion
        #region(Javascript Resource methods)

        /// <summary>
        /// The first two replaces undo existing \' and \" escapes. That keeps an already escaped
        /// quote from becoming a literal backslash followed by an unescaped quote after the
        /// backslash-doubling step.
        /// </summary>
        public static string JavaScriptEncode(string s)
        {
            if (s != null)
            {
                // perform single quote -> single quote replaces first
                // so that we don't break escapes on them with the \\ replace
                s = s.Replace(@"\'", @"'");

                // perform double quote -> double quote
                s = s.Replace("\\\"", "\"");

                // perform single backslash -> double backslash replaces
                s = s.Replace(@"\", @"\\");

                // perform single quote replaces
                s = s.Replace("'", "\\'");

                // perform double quote replaces
                s = s.Replace("\"", "\\\"");

                //carriage return replaces
                s = s.Replace("\r", @"\r");

                // newline replaces
                s = s.Replace("\n", @"\n");

                // tab replace
                s = s.Replace("\t", @"\t");

                // script tag replace
                s = s.Replace("</", @"<\/");
            }
            return s;
        }

        public static void JavaScriptRenderResourceStringsNVC(ResourceManager rm, Page p, string varName)
        {
            // Don't double render it
            string strIncludeScript = @"Include Collection Javascript";
            // The key combines the resource base name with the variable name, so each collection
            // renders once per page even when several controls request it.
            string strIdentifier = string.Format("{0}_{1}", rm.BaseName, varName);

            if (!p.ClientScript.IsClientScriptBlockRegistered(strIdentifier))	// Don't re-render
            {
                string statements = string.Empty;

                foreach (DictionaryEntry dictEntry in rm.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
                {
                    // Keys that end in "_nonlocalized" are left out of the client collection.
                    if (!dictEntry.Key.ToString().EndsWith("_nonlocalized"))
                    {
                        statements += String.Format("{0}.SetValue(\"{1}\", \"{2}\");\n", varName, dictEntry.Key.ToString(), JavaScriptEncode(dictEntry.Value.ToString()));
                    }
                }

                // When no strings are found, neither the Collection.js include nor the variable is
                // emitted, so client code must not assume the variable exists.
                if (statements != string.Empty)
                {	// We found something to render

                    // Render the library only once
                    if (!p.ClientScript.IsClientScriptBlockRegistered(strIncludeScript))
                    {
                        p.ClientScript.RegisterClientScriptBlock(p.GetType(), strIncludeScript,
                           string.Format(@"
<script language=""javascript"" src=""/Brareza/AssetContractCommon/Include/Collection.js""></script>
							")
                          );
                    }

                    // Render the script block
                    p.RegisterStartupScript(strIdentifier, string.Format(@"

<script language=""javascript"">
var {0} = new NameValueCollection();
{1}
</script>", varName, statements));
                }
            }
        }


        #endregion

        #region Render Helper methods

        // Make the style of the control's font bolder.
        public static void AddAssociationNameStyle(WebControl ctrl)
        {
            ctrl.Style.Add("font-weight", "bolder");
        }

        #endregion
        #region Assistent methods

        // This flag will assure we don't redefine the console object more than once in each page
        protected const string CONSOLE_UTILITY_SCRIPT_BLOCK = @"ConsoleUtilityScriptBlock";


        // Metadata helper, used by edit controls
        public static void RegisterConsoleUtilityObject(Page page)
        {
            // The object tag has a fixed id, objConsUtil, so a second copy would put a duplicate
            // id on the page.
            if (!page.ClientScript.IsStartupScriptRegistered(page.GetType(), CONSOLE_UTILITY_SCRIPT_BLOCK))
            {
                // If we haven't already output this script block then do so for the first time. This assures we don't 
                // redeclare the console launch object on the page more than once.
                page.ClientScript.RegisterStartupScript(page.GetType(), CONSOLE_UTILITY_SCRIPT_BLOCK, 
                  @"<object id=""objConsUtil"" codebase=""/Brareza/NS/NSCap/Bin/Win32/x86/BrarezaNSConsole.cab#version=6,0,0,206"" classid=""CLSID:B44D252D-98FC-4D5C-948C-BE868392A004"" viewastext></object>");
            }
        }
        #endregion
    }
}
