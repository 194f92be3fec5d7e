using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Data;

namespace Brareza.NS.StandardItems.NSMessaging
{
	using Brareza.NS.Messaging;

	/// <summary>
	///	NS Protocol Contracts 
	/// </summary>
	[Guid("E12A0E9E-30A0-4529-B38D-493FED8744B4")]
	public class NPMessage : NSMessage
	{
		/// <summary>
		///	Protected field to expose the results of the operation
		/// </summary>
		private DataSet m_resultsData	 = null;

		#region Constructors
		/// <summary>
		///	Constructor 
		/// </summary>
		public NPMessage()
		{
		}
		#endregion
		
		#region Implementation Overrides
		#region ToXml	
		/// <summary>
		/// This method is called when the object is being serialized.
		///	It allows the derived classes to fill in the remaining elements while preserving the guid
		///	and name.  The result of the Xml transform is a request to the NS.
		/// </summary>
		/// <param name="xmlBuilder">XmlTextBuilder being used to build the xml structure.</param>
		/// <remarks>
		/// Derived classes should implement to add the needed elements onto requestElem in
		///	order to build the request.</remarks>
		protected override void
		OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			// Null results produce no resultsData element at all.
			if (null != m_resultsData)
			{
				xmlBuilder.WriteStartElement("resultsData");
				m_resultsData.WriteXml(xmlBuilder, System.Data.XmlWriteMode.WriteSchema);
				xmlBuilder.WriteEndElement();
			}
		}
		#endregion
		#region FromXml	
		/// <summary>
		/// This method is called when you are loading objects from disk or network.
		///	It allows the derived classes to fill in the remaining elements while preserving the guid
		///	and name.  The results of this transform is a response from the server to a request.
		/// </summary>
		/// <param name="msgNode">Contains the XML returned by the server as the response to a request.
		/// Derived classes should implement this method to extract the information that was added to the
		/// request and set any corresponding properties or fields.</param>
		///	<remarks>Derived classes should implement to extract the results from the msgNode param.</remarks>
		protected override void
		OnFromXml(XmlElement msgNode)
		{
			base.OnFromXml(msgNode);
			XmlNode	rootNode				 = null;
			rootNode	 = msgNode.SelectSingleNode("resultsData");
			// A missing or empty resultsData element leaves m_resultsData at its previous value
			// rather than clearing it.
			if (rootNode != null && rootNode.ChildNodes.Count > 0)
			{
				// The DataSet root element written by OnToXml is the first child of resultsData.
				XmlNodeReader	xmlReader		 = new XmlNodeReader(rootNode.FirstChild);
				DataSet			tmpDataSet		 = new DataSet();
				// ReadSchema restores the tables and column types from the inline schema written
				// by OnToXml, so both sides must keep the schema-embedding modes paired.
				tmpDataSet.ReadXml(xmlReader, System.Data.XmlReadMode.ReadSchema);
				// The field is assigned only after ReadXml succeeds, so a parse failure throws and
				// leaves any previous results untouched.
				m_resultsData		 = tmpDataSet;
			}
		}
		#endregion
		#endregion

		#region Properties
		/// <summary>
		///	Property to get the protected data member
		/// </summary>
		public DataSet ResultsData
		{
			get { return m_resultsData;}
			set { m_resultsData = value;}
		}
		#endregion
	}
}
