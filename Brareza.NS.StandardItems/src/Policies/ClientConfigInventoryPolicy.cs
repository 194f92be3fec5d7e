using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS;
using Brareza.NS.ClientMessaging;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement; 

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	///  Represents a general client policy.
	/// </summary>
	[Guid("B0DD3BF5-69AB-4e47-B517-AF8409E42C3E")]
	public abstract class ClientConfigInventoryPolicy : ClientConfigMessagingPolicy
	{
		#region Constructor
		
		/// <summary>
		///  Default constructor for the Client Policy.
		/// </summary>
		public ClientConfigInventoryPolicy() : base()
		{
		}

		#endregion Constructor
		#region Override Methods


		/// <summary>
		///  Override this method to specify on incomming messages will happen.
		/// </summary>
		/// <param name="message">The incomming message.</param>
        protected override void OnClientMessage(ClientMessage message)
        {
            // Get the inventory
            XmlNode CXmlInventory = message.Body.SelectSingleNode("XmlInventory");
            // The resource GUID from the message is what every imported class row is attached to.
            Guid resourceGuid = message.ResourceGuid;

            string outputString;

            // Check to see if this is an Legacy NSE
            if (CXmlInventory != null) // Legacy Inventory
            {
                // Translate the Legacy client to the new data format.
                LegacyInventoryProcessor.ConvertLegacyClassToNewClass(CXmlInventory, out outputString, -1);

                // Add the standard tags
                outputString = string.Format("<{0}>{1}</{0}>", "inventory", outputString);
            }
            else // New Style Inventory
            {
                // Only messages carrying an XmlInventory node are handled, and every other body
                // fails here before anything is imported.
                throw new BrireRenException("New style NSE not implemented yet!");
            }

            // Buffer the new XML so we can use our XMlReader object
            XmlTextReader reader = new XmlTextReader(outputString, XmlNodeType.Document, null);
            // A null resolver stops the reader from fetching external entities or DTDs named in
            // the converted text.
            reader.XmlResolver = null;
            using (DataClassImporter inventoryClassImporter = new DataClassImporter())
            {
                // The reader walks the whole document, and LoadInventory is handed the reader at
                // each matching element, so it reads that element from there.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Both element names are imported the same way, and any other element is
                        // skipped.
                        if (reader.Name == "inventoryClass" || reader.Name == "dataClass")
                            inventoryClassImporter.LoadInventory(resourceGuid, reader);
                    }
                }
            }
        }

		#endregion
	}
}
