/*
 * Two property display types turn raw values into the type each one reports as FrameworkType, and
 * each reads its DisplayName from a resource manager tied to its own class. StatusMsgsDisplayType
 * turns a comma-separated string of status-type and message pairs into a List<StatusMsg>.
 * AssetToInventoryComputerMergeDisplayType passes a DuplicateComputerMergeCondition through
 * unchanged. It also writes that value to a parameterValue XML element by its enum name and parses
 * it back from the same element.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.Exceptions;
using Brareza.TaskManagement.DisplayTypes;

using Brareza.AssetContractCommon.Operation.ItemActions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

using Brareza.NS.StandardItems;
using Brareza.WebControls;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
    [Guid("c8c8cce3-a828-4bf1-bd6e-2cb93985c668")]
    public class StatusMsgsDisplayType:BasePropertyDisplayType
    {
        /// <summary>
        /// Only string input is declared convertible, and Convert returns an empty list for
        /// anything that is not a string.
        /// </summary>
        public override Type[] CanConvertFrom
        {
            get
            {
                return new Type[] { typeof(string) };
            }
        }

        // Converts a comma separated list of status type and message pairs into a status message list
        public override object Convert(object from)
		{
            // The list is returned even when from is null or not a string, so callers get an empty
            // list rather than null.
            List<StatusMsg> statusList = new List<StatusMsg>();
            string strType = from as string;
            if (strType != null)
            {
                // The split has no escaping, so a message cannot contain a comma; each extra comma
                // shifts the pairing of everything after it.
                string[] strParameters = strType.Split(new char[] { ',' });
        
                // The loop steps by two: an even index holds a StatusType name and the next index
                // holds its message, so "T1,first,T2,second" gives two entries. With an odd count
                // of parts, the index i + 1 runs past the end of the array and throws.
                for (int i = 0; i < strParameters.Length; i=i+2)
                {
                    // Enum.Parse is case-sensitive here and throws ArgumentException for a name
                    // that is not a StatusType member.
                    StatusType typeName = (StatusType) Enum.Parse(typeof(StatusType), strParameters[i]);
                    statusList.Add(new StatusMsg(typeName, strParameters[i + 1]));
                }
            }
            return statusList;
        }

        #region  resources
        /// <summary>
        /// The lookup is keyed by this class's type, so the "typename" key resolves separately for
        /// each display type.
        /// </summary>
        BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(StatusMsgsDisplayType));
        #endregion resources

		public override string DisplayName
		{
			get
			{
				return m_rm.GetString("typename");
			}
		}

		public override System.Type FrameworkType
        {
            get { return typeof(List<StatusMsg>); }
        }
    }


    [Guid("331ecef9-ecef-4474-acdf-98ae354aceeb")]
    public class AssetToInventoryComputerMergeDisplayType : BasePropertyDisplayType, IAssetDisplayType
    {
        public override Type[] CanConvertFrom
        {
            get
            {
                // Only the merge-condition enum is accepted, and Convert returns it untouched.
                return new Type[] { typeof(Brareza.AssetContractCommon.Settings.DuplicateComputerMerge.DuplicateComputerMergeCondition) };
            }
        }

        public override object Convert(object from)
        {
            return from;
        }

         #region  resources
        BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(AssetToInventoryComputerMergeDisplayType));
        #endregion resources

		public override string DisplayName
		{
			get
			{
				return m_rm.GetString("typename");
			}
        }

        public override Type FrameworkType
        {
           
            get { return typeof(Brareza.AssetContractCommon.Settings.DuplicateComputerMerge.DuplicateComputerMergeCondition); }
        }

        #region Asset Display type plug-in
        /// <summary>
        /// Writes one parameterValue element whose value attribute is the enum member's name from
        /// ToString, which is the form GenerateInParameterValues parses back. If inParamValues is
        /// not a DuplicateComputerMergeCondition, the cast below throws.
        /// </summary>
        public void GenerateInParameterValuesXML(System.Xml.XmlTextWriter xmlBuilder, string name, object inParamValues)
        {
            xmlBuilder.WriteStartElement("parameterValue");
            xmlBuilder.WriteAttributeString("name", name);

            Brareza.AssetContractCommon.Settings.DuplicateComputerMerge.DuplicateComputerMergeCondition type = (Brareza.AssetContractCommon.Settings.DuplicateComputerMerge.DuplicateComputerMergeCondition)inParamValues;
            xmlBuilder.WriteAttributeString("value", type.ToString());
            xmlBuilder.WriteEndElement();
        }

        public object GenerateInParameterValues(XmlNode itemNode)
        {
            Brareza.AssetContractCommon.Settings.DuplicateComputerMerge.DuplicateComputerMergeCondition type;

            // The node must carry a value attribute; without it the indexer returns null and
            // reading .Value throws.
            string value = itemNode.Attributes["value"].Value;
            type = (Brareza.AssetContractCommon.Settings.DuplicateComputerMerge.DuplicateComputerMergeCondition)Enum.Parse(typeof(Brareza.AssetContractCommon.Settings.DuplicateComputerMerge.DuplicateComputerMergeCondition), value);

            return type;
        }
        #endregion
    }
}
