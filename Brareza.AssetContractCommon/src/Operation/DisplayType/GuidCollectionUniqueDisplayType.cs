using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.DisplayTypes;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
    /// <summary>
    /// Summary description for GuidCollectionUniqueDisplayType.
    /// </summary>
    [Guid("2bd840f2-f7eb-44e3-934a-0011079d979d")]
    public class GuidCollectionUniqueDisplayType : BasePropertyDisplayType, IAssetDisplayType
    {
        /// <summary>
        /// Display strings are looked up from the AssetListDisplayType resources.
        /// </summary>
        private BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(AssetListDisplayType));

        public override string DisplayName
        {
            get
            {
                return m_rm.GetString("typename");
            }
        }

        public override Type FrameworkType
        {
            get { return typeof(Brareza.Common.GuidCollection); }
        }

        /// <summary>
        /// List of types this instance can convert from.
        /// </summary>
        public override Type[] CanConvertFrom
        {
            get
            {
                return new Type[] { 
                    typeof(ArrayList),
                    typeof(DataSet),
                    typeof(string)
                };
            }
        }

        /// <summary>
        /// Converts to  normalized array of values. Allows Strings/arrays as inputs.
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public override object Convert(object from)
        {
            // Values are collected in a set, so duplicate GUIDs collapse to one. Example: the
            // string "a,a,b" gives two GUIDs.
            Set<Guid> resultSet = new Set<Guid>();            

            if (from is ArrayList)
            {
                ArrayList list = (ArrayList)from;
                foreach (Object obj in list)
                {
                    // Each element is parsed by its ToString. An element that is not a GUID throws
                    // FormatException.
                    resultSet.Add(new Guid(obj.ToString()));
                }
            }
            else if (from is DataSet)
            {
                DataSet ds = (DataSet)from;
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    foreach (DataRow row in dt.Rows)
                    {
                        // Only the first column of the first table is read. A DataSet with no
                        // tables gives an empty collection.
                        resultSet.Add(new Guid(row[0].ToString()));
                    }
                }
            }
            else if (from is string)
            {
                // The string is split on commas with no trimming or empty-entry check. A trailing
                // comma or an empty string makes new Guid throw.
                string[] arr = ((string)from).Split(',');
                foreach (string s in arr)
                {                    
                    resultSet.Add(new Guid(s));
                }
            }
            else if (from is Set<Guid>)
            {
                // A Set<Guid> input is used as it is, not copied, before it is wrapped in a
                // GuidCollection.
                resultSet = from as Set<Guid>;
            }
            else if (from is GuidCollection)
            {
                resultSet.AddRange((GuidCollection) from);
            }
            else
            {
                throw new ArgumentException(String.Format("Cannot convert from type \"{0}\" to type \"{1}\"", from.GetType().FullName, FrameworkType.FullName));
            }

            return new GuidCollection(resultSet);
        }

		/// <summary>
		/// Generate the xml generic parameters set for this Display Type.
		/// The generated xml has following format:
		///	    &lt;parameterValue name="someparametername" value="parameterValue"/&gt;
		/// </summary>
		/// <param name="xmlBuilder">The xml string generator which has been inited and with start element node, and the end element node should be closed by another party.</param>
		/// <param name="name">The parameter name</param>
		/// <param name="inParamValues">This in parameter values</param>
		public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues)
		{
			xmlBuilder.WriteStartElement("parameterValue");
			xmlBuilder.WriteAttributeString("name", name);

			// Guids are Seperated by "," and has no Name, no extention.
            string seperator = "";
            StringBuilder sb = new StringBuilder();
			// inParamValues must be a Set<Guid>. Any other type, GuidCollection included, fails
			// this cast.
			foreach (Guid guid in (Set<Guid>) inParamValues)
			{
                // The separator starts empty and becomes a comma after the first GUID, so the
                // value has no leading comma. Example: two GUIDs give "g1,g2".
                sb.Append(seperator);
                sb.Append(guid.ToString());
                seperator = ",";
			}

            xmlBuilder.WriteAttributeString("value", sb.ToString());
			xmlBuilder.WriteEndElement();
		}


		/// <summary>
		/// Generate the in parameter values according to the xml node.
		/// </summary>
		/// <param name="itemNode">The item xml node</param>
		/// <returns>The parameter values in for current type</returns>
		public object GenerateInParameterValues(XmlNode itemNode)
		{
            string[] guids = itemNode.Attributes["value"].Value.Split(',');
            Set<Guid> result = new Set<Guid>();
            foreach (string guid in guids)
            {
                // Empty pieces are skipped, so an empty value attribute gives an empty set.
                if (!String.IsNullOrEmpty(guid))
                    result.Add(new Guid(guid));
            }
            return result;
		}
    }
}
