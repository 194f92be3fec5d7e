using System;
using System.Xml;
using System.Text;
using System.Runtime.InteropServices;

using Brareza;
using Brareza.NS;
using Brareza.Common;
using Brareza.AssetContractCommon.ResourceTypeDefinition;
using Brareza.AssetContractCommon.ResourceTypeDefinition.Contract;
using Brareza.AssetContractCommon.Settings;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.Security;
using Brareza.TaskManagement.Common.Execution;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	/// <summary>
	/// Summary description for AssetListDisplayType.
	/// </summary>
	[Guid("a680e1db-a57b-422e-b549-59c193533943")]
	public class AssetListDisplayType: GuidCollectionDisplayType, IResourceTypeSeededDisplayType, IMultiSelectDisplayType
	{
		#region" private member variables"
		private GuidCollection m_ResourceTypes = new GuidCollection();
        private bool m_compulsorySelection = false;
		#endregion
		#region " public properties"
        public GuidCollection ResourceTypes
        {
            get
            {
                return m_ResourceTypes;
            }
        }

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

		#endregion
		#region" protected member functions"

		/// <summary>
		/// function called to virtualize the Xml state into variables in the instance
		/// </summary>
		/// <param name="itemNode">reference to the xml node for this object</param>
		protected override void OnFromXml(XmlNode itemNode)
		{
			//call the parent class method first
			base.OnFromXml (itemNode);
			XmlNode resourceType = itemNode.SelectSingleNode("resourceType");
			if (resourceType!=null)
			{
				// Empty entries are skipped, so an empty element or a trailing comma adds nothing;
				// a malformed guid throws.
				string [] guids = resourceType.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				foreach(string guidStr in guids)
				{
					// Adds to the existing list without clearing it first.
					ResourceTypes.Add(new Guid(guidStr));
				}
			}

            XmlNode compulsorySelectionNode = itemNode.SelectSingleNode("compulsorySelection");
            if (compulsorySelectionNode != null)
            {
                try
                {
                    // An unparsable value is logged and the previous setting is kept.
                    CompulsorySelection = bool.Parse(compulsorySelectionNode.InnerText);
                }
                catch (Exception exc)
                {
                    EventLog.ReportError(exc.Message);
                }
            }
		}

		/// <summary>
		/// function called to store the instance member variables into Xml state
		/// </summary>
		/// <param name="xmlBuilder">xml builder that contains the xml to be updated</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			//call the parent class method first
			base.OnToXml (xmlBuilder);

			string comma = string.Empty;
			StringBuilder strbuilder  = new StringBuilder();
			xmlBuilder.WriteStartElement("resourceType");
			foreach (Guid rstype in this.ResourceTypes)
			{
                // Writes a comma-joined guid list that the reader above splits again on commas.
                strbuilder.Append(comma);
				strbuilder.Append(rstype.ToString());
				comma = ",";
			}
			xmlBuilder.WriteString(strbuilder.ToString());
			xmlBuilder.WriteEndElement();

            xmlBuilder.WriteElementString("compulsorySelection", CompulsorySelection.ToString());
		}

		#endregion
	}

    /// <summary>
    /// Asset list display type that does not allow multiple selection if the Ownership Style in the
    /// Global Settings is set to Single Owner
    /// </summary>
    [Guid("892f8415-ee43-4751-b7ab-06a81b2a13d2")]
    public class OwnerListDisplayType : AssetListDisplayType
    {
        /// <summary>
        /// Takes the value from policy configuration for multiple selection and modifies it
        /// to restrict multiple selection of owner for the assets to be updated, if global
        /// setting is set to Single Owner
        /// </summary>
        public override bool MultiSelect
        {
            get
            {
                AssetContractGlobalSettings AssetContracGlobalSettings = Item.GetItem<AssetContractGlobalSettings>(AssetContractCommonConstants.AssetContractGlobalSettingsItemGuid, ItemLoadFlags.IgnoreSecurity);

                // Ownership style 0 means single owner here; any other value allows multiple
                // selection.
                if ((int)(AssetContracGlobalSettings.OwnershipStyle) == 0) //Single Select
                {
                    return false;
                }
                return true;
            }
            // The setter ignores assignments, so the value always comes from the global settings.
            set
            { }
        }
    }
}
