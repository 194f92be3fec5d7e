/*
 * Describes a display type whose values are a GuidCollection, built from an ArrayList, a
 * UniqueGuidCollection, a DataSet or a comma-separated string. Convert picks a branch by the
 * input's runtime type and gathers the Guids into a UniqueGuidCollection. It then builds the
 * returned GuidCollection from that collection's Keys. Input of any other type ends in an
 * exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Collections;
using System.Resources;
using Brareza.DotNetLib.Collections;
using Brareza.NS.Utilities;
using Brareza.Common;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.DisplayTypes
{
    [GuidAttribute("0ecce561-c1d9-481f-9dcc-de396c71144b")]
    public class ComputerListDisplayType: BasePropertyDisplayType
    {
        static private readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ComputerListDisplayType));

        static public Guid DisplayTypeItemGuid
        {
            get
            {
                // A new Guid is built on each call, but from the same literal, so every call
                // yields an equal value.
                return new Guid("246b402e-330c-47ed-8349-50d8a45be955");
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
                return typeof (GuidCollection);
            }
        }

        public override Type[] CanConvertFrom
        {
            get
            {
                return new[] { typeof(System.Collections.ArrayList), typeof (UniqueGuidCollection), typeof (DataSet), typeof (string) };
            }
        }
        public override object Convert(object from)
        {
            UniqueGuidCollection uniqueGuidCollection = new UniqueGuidCollection();
            if (from is ArrayList)
            {
                ArrayList items = (ArrayList) from;
                // Each element is turned to text and parsed as a Guid, so an element whose text is
                // not a Guid throws FormatException.
                foreach (object obj in items)
                    uniqueGuidCollection.Add(new Guid(obj.ToString()));
            }
            else if (from is UniqueGuidCollection)
            {
                // The given collection is used as it is, and its Keys feed the result.
                uniqueGuidCollection = (UniqueGuidCollection)from;
            }
            else if (from is DataSet)
            {
                DataSet set = (DataSet) from;
                // Only the first column of each row in the first table is read. A DataSet with no
                // tables yields an empty GuidCollection.
                if (set.Tables.Count > 0)
                {
                    DataTable table = set.Tables[0];
                    foreach (DataRow r in table.Rows)
                    {
                        uniqueGuidCollection.Add(new Guid(r[0].ToString()));
                    }
                }
            }
            else if (from is string)
            {
                // The split is on commas only, so "a,b" gives two parts. An empty string or a
                // trailing comma leaves an empty part, which new Guid rejects with
                // FormatException.
                string[] guids = ((string)from).Split(new char[]{','});
                foreach (string s in guids)
                    uniqueGuidCollection.Add(new Guid(s));
            }
            else
                throw (new Exception(string.Format("Cannot convert from type \"{0}\" to type \"{1}\"", from.GetType().FullName, this.FrameworkType.FullName)));

            return new GuidCollection(uniqueGuidCollection.Keys);
        }

    }
}
