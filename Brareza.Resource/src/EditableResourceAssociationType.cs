using System;
using System.Collections;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.Common;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;
using System.Resources;
using Brareza.NS.Utilities;
using System.Globalization;
using Brareza.Resource.Constants;

namespace Brareza.Resource
{
	/// <summary>
	/// Provides a way to create general associations between an resource types, similar
	/// to creating Membership, which are the default instance of this class for Resource
	/// Management. The ResourceType that this type may be associated to, as well as what
	/// the assocation can be named, is configurable at runtime through the Brareza Console
	/// Resource Administration UI.
	/// </summary>
	[Guid("62B33897-54C1-443b-A795-26F53EE57C40")]
	[ Serializable ]
	public class EditableResourceAssociationType : ResourceAssociationType, IItemPresentation
	{
		//--------------- private variables

		private Guid m_editControlClassGuid			= Guid.Empty;
		/// <summary>
		/// The two GUID properties below cross these fields: EditControlClassGuid uses the reverse
		/// field and ReverseEditControlClassGuid the forward one. XML round trips stay consistent
		/// because both sides go through the properties.
		/// </summary>
		private Guid m_reverseEditControlClassGuid	= Guid.Empty;
		private string m_tabName					= null;
		private bool m_allowSelfAssoc				= false;

		// Used during initialization
		[NonSerialized]private BrarezaResourceManager m_resMgr = null;

		

		//--------------- public properties

		private BrarezaResourceManager ResMgr
		{
			get
			{
				// The resource manager is not serialized, so it is rebuilt on first use after
				// deserialization.
				lock (this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();
					}
				}

				return m_resMgr;
			}
		}

		/// <summary>
		/// Gets or sets the tab name.
		/// If ResourceAssoction.ResourceTypeGuid=Computer GUID, we don't need to specify a new tab name
		/// If ResourceAssoction.ResourceTypeGuid= other then
		///		If null --> the UI must use the default tab name
		///		If not null -> the UI must use this tab name
		/// </summary>
		public string TabName
		{
			get
			{
				return m_tabName;
			}
			set
			{
				m_tabName = value;
			}
		}

		/// <summary>
		/// Gets or sets the edit control class GUID.
		/// </summary>
		public Guid EditControlClassGuid
		{
			get
			{
				return m_reverseEditControlClassGuid;
			}
			set
			{
				m_reverseEditControlClassGuid = value;
			}
		}
			
		/// <summary>
		/// Gets or sets the reverse edit control class GUID.
		/// </summary>
		public Guid ReverseEditControlClassGuid
		{
			get
			{
				return m_editControlClassGuid;
			}
			set
			{
				m_editControlClassGuid = value;
			}
		}

		/// <summary>
		/// Gets or sets the allow self association value.
		/// </summary>
		public bool AllowSelfAssociation
		{
			get
			{
				return m_allowSelfAssoc;
			}
			set
			{
				m_allowSelfAssoc = value;
			}
		}

		/// <summary>
		/// Gets or sets the reverse display name.
		/// </summary>
		public string ReverseDisplayName
		{
			get
			{
				string name = StringManager2.GetString(this.Guid, GeneralConstants.ResourceAssociationReverseDisplayNameStringRef, CultureInfo.CurrentUICulture);
				// The string store can give back the reference key itself when no text is set;
				// both that and empty fall back to the "txtReverse" pattern with the name.
				if(string.IsNullOrEmpty(name) || string.Equals(name, GeneralConstants.ResourceAssociationReverseDisplayNameStringRef))
					return String.Format(ResMgr.GetString("txtReverse"), this.Name);
				else
					return name;
			}
			set
			{
				// An empty or null value removes the stored strings instead of storing an empty
				// one.
				if(string.IsNullOrEmpty(value))
					StringManager2.DeleteStrings(this.Guid, GeneralConstants.ResourceAssociationReverseDisplayNameStringRef);
				else
					StringManager2.SetString(this.Guid, GeneralConstants.ResourceAssociationReverseDisplayNameStringRef, value);
			}
		}

		/// <summary>
		/// Parses the XML configuration for this item and returns a corresponding
		/// instance of this item.
		/// </summary>
		/// <param name="itemNode">A configuration item in XML form that was produced by ToXml() method.</param>
		protected override void OnFromXml(XmlNode itemNode)
		{
			XmlNode node = itemNode.SelectSingleNode("editControlClassGuid");
			if (node!=null) EditControlClassGuid = new Guid(node.InnerText);
			node = itemNode.SelectSingleNode("reverseEditControlClassGuid");
			if (node!=null) ReverseEditControlClassGuid = new Guid(node.InnerText);
			node = itemNode.SelectSingleNode("tabName");
			if (node!=null) TabName = node.InnerText; 
			
			node = itemNode.SelectSingleNode("allowSelfAssociation");
			// Boolean.Parse accepts only "True"/"False" in any case; other text throws and stops
			// loading.
			if (node != null) AllowSelfAssociation = Boolean.Parse(node.InnerText);

			node = itemNode.SelectSingleNode(GeneralConstants.ResourceAssociationReverseDisplayNameXMLTag);
			string reverseName = (node != null) ? node.InnerText : null;

			// The derived fields are read before the base class loads the rest of the item.
			base.OnFromXml(itemNode);

			if (reverseName != null) ReverseDisplayName = reverseName;
		}

		/// <summary>
		/// Adds the configuration for this item in XML to the supplied xmlBuilder.
		/// </summary>
		/// <param name="xmlBuilder">The xml writer which you can append your item's xml configuration to.</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			// Empty GUIDs and empty tab names are left out, so reading back leaves the defaults in
			// place.
			if (EditControlClassGuid!=Guid.Empty) {
				xmlBuilder.WriteStartElement("editControlClassGuid");
				xmlBuilder.WriteString(EditControlClassGuid.ToString());
				xmlBuilder.WriteEndElement();
			}

			if (ReverseEditControlClassGuid!=Guid.Empty) {
				xmlBuilder.WriteStartElement("reverseEditControlClassGuid");
				xmlBuilder.WriteString(ReverseEditControlClassGuid.ToString());
				xmlBuilder.WriteEndElement();
			}

			if (!String.IsNullOrEmpty(TabName)) {
				xmlBuilder.WriteStartElement("tabName");
				xmlBuilder.WriteString(TabName);
				xmlBuilder.WriteEndElement();
			}
			// Only an explicitly stored reverse name is written; the computed fallback text is not
			// saved.
			if (!String.IsNullOrEmpty(StringManager2.GetString(this.Guid, GeneralConstants.ResourceAssociationReverseDisplayNameStringRef, CultureInfo.CurrentUICulture))) {
				xmlBuilder.WriteStartElement(GeneralConstants.ResourceAssociationReverseDisplayNameXMLTag);
				xmlBuilder.WriteString(ReverseDisplayName);
				xmlBuilder.WriteEndElement();
			}

			// Always written, as "True" or "False", which Boolean.Parse reads back.
			xmlBuilder.WriteElementString("allowSelfAssociation", AllowSelfAssociation.ToString());
		}

		/// <summary>
		/// Raises the <see cref="E:SaveCommit"/> event.
		/// </summary>
		protected override void OnSaveCommit()
		{
			base.OnSaveCommit ();

			// Force any cached items that refer to this as a resource association to
			// recompute.
			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				// Direction 1 is passed as the default replication direction for the invalidation.
				IDbCommand dbCommand = dbContext.CreateCommand("spItemReplication_Invalidate");
				dbCommand.CommandType			= CommandType.StoredProcedure;
				dbContext.AddParameter(dbCommand, "@ItemGuid", DbType.Guid).Value = this.Guid;
				dbContext.AddParameter(dbCommand, "@DefaultReplicationDirection", DbType.Int32).Value = 1;
				dbCommand.ExecuteNonQuery();
			}
		}

		protected override void OnClone() 
		{
			// The reverse name is read before the base clone and written back after it, so the
			// cloned item holds its own copy of the string.
			string rev						= StringManager2.GetString(this.Guid, GeneralConstants.ResourceAssociationReverseDisplayNameStringRef, CultureInfo.CurrentUICulture);
			
			base.OnClone();

			this.ReverseDisplayName			= rev;
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			string baseUrl;
			// Factory-created types open a read-only summary page; all others open the editor.
			if ((ItemAttributes & ItemAttributes.FactoryCreated) != 0)
				baseUrl = "/Brareza/Resource/ResourceAssociationTypeSummary.aspx";
			else
				baseUrl = Brareza.Resource.Utilities.EditUrlItem.GetEditUrl(Brareza.Resource.Utilities.EditUrlItem.WhichEditPage.ResourceAssociation);
			return baseUrl;
		}

	}
}
