namespace Brareza.NS.StandardItems.ItemActions
{
    using System;
    using System.Text;
    using System.Xml;
    using System.Collections;
    using System.Data;
    using System.Runtime.InteropServices;

    using Brareza.NS;
    using Brareza.Common;
    using Brareza.NS.Configuration;
    using Brareza.NS.Exceptions;
    using Brareza.NS.Logging;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.Presentation;
    using Brareza.NS.ItemTaskManagement;
    using Brareza.NS.Security;
    using Brareza.NS.StandardItems;
    using Brareza.NS.Utilities;

	/// <summary>
	///		<code>ItemAction</code> implementation that is designed to be used with a generic client
	///		that can initiate a web request based on a URL.  Subclasses may override the GetItemActionUrl
	/// 	method in order to construct this URL based on items in the BrireRen session.
	/// </summary>
	[Serializable]
    [System.Runtime.InteropServices.Guid("FF783853-AC33-4e1e-83EA-2F1DE8FF1D13")]
	public class GenericItemAction : ItemAction
    {
        /// <summary>
        ///      Indicates whether item guids should be automatically appended to the query string.
        /// </summary>
        public virtual bool AppendItemGuidsToUrl
        {
            get { return m_bAppendItemGuidsToUrl; }
            set { m_bAppendItemGuidsToUrl = value; }
        }
		
        /// <summary>
        ///      Gets the fully qualified path to this <code>ItemAction</code>'s implementation's URL.
        /// </summary>
        protected string BaseActionUrl
        {
            get { return m_actionUrl; }
        }

        /// <summary>
        ///      Indicates that this <code>ItemAction</code> can operate with multiple items.
        /// </summary>
        public virtual bool MultiItemEnabled
        {
            get { return  m_bMultiItemEnabled; }
            set { m_bMultiItemEnabled = value; }
        }

        /// <summary>
        ///     Checks all required privileges of this item action.
        /// </summary>
        protected bool CheckAllPrivileges()
        {
            // Any failure while resolving or demanding a privilege, including the exception thrown
            // just below for a missing one, is swallowed and reported as false. A null list means
            // no privileges are required.
            try
            {
                // Don't bother if there's nothing to do
                if (m_requiredPrivilegesList == null)
                    return true;

                foreach (Guid privilegeGuid in m_requiredPrivilegesList)
                {
                    Privilege privilege = SecurityActivator.CreatePrivilege(privilegeGuid);
                    if (privilege == null)
                    {
                        string message = string.Format("Unable to retrieve the '{0}' privilege.", privilegeGuid.ToString("B"));
                        throw new BrireRenException(message);
                    }

                    // Demand throws when the current caller lacks the privilege, so one missing
                    // privilege ends the loop and the method returns false.
                    PrivilegePermission pp = new PrivilegePermission(privilege);
                    pp.Demand();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        ///     Checks all required permissions of this item action.
        /// </summary>
        protected bool CheckPermissions(GuidCollection itemGuids)
        {
            // Don't bother if there's nothing to do
            if (m_requiredPermissions == null || m_requiredPermissions.Count == 0)
                return true;
            // An empty selection has nothing to be refused on, so it passes without touching the
            // database.
            if (itemGuids.Count == 0)
                return true;

            // Both lists go to the stored procedure as text: the permissions as comma-separated
            // guids, and the items as a whole SELECT statement that the procedure runs itself.
            using( DatabaseContext dc = DatabaseContext.GetContext() )
            {
                StringBuilder requiredPermissions = new StringBuilder();
                StringBuilder itemGuidsString = new StringBuilder();

                foreach(Guid requiredPermission in m_requiredPermissions)
                {
                    requiredPermissions.Append(requiredPermission.ToString());
                    requiredPermissions.Append(',');
                }

                // The last one has a ',' after it,
                requiredPermissions.Remove(requiredPermissions.Length - 1, 1);

                // isnull(SecurityGuid,Guid) checks an item's security guid where it has one and
                // falls back to its own guid otherwise. For guids A and B the text becomes: select
                // distinct Guid=isnull(SecurityGuid,Guid) from vItem where Guid in ('A','B')
                itemGuidsString.Append("select distinct Guid=isnull(SecurityGuid,Guid) from vItem where Guid in (");
                foreach(Guid itemGuid in itemGuids)
                {
                    itemGuidsString.Append("'");
                    itemGuidsString.Append(itemGuid.ToString());
                    itemGuidsString.Append("',");
                }

                // The last one has a ',' after it,
                itemGuidsString.Remove(itemGuidsString.Length - 1, 1);
                itemGuidsString.Append(")");


                // Setup the stored proc
                IDbCommand command = dc.CreateCommand("spPermissionCheckMultiple");

                dc.AddParameter(command, "@RequiredPermissions", DbType.String).Value = requiredPermissions.ToString();
                // The trustees are the current user's group memberships joined with commas, so the
                // check runs against every identity the user belongs to.
                dc.AddParameter(command, "@Trustees", DbType.String).Value = string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());
                dc.AddParameter(command, "@ItemQuery", DbType.String).Value = itemGuidsString.ToString();

                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "spPermissionCheckMultiple";

                // Setup the return
                IDbDataParameter returnParam = dc.AddParameter(command, "@RETURN_VALUE", DbType.Int32);
                returnParam.Direction = ParameterDirection.ReturnValue;

                command.ExecuteNonQuery();
                // Only a return value of exactly 1 counts as permitted; any other value denies.
                return (int)returnParam.Value == 1;

            }
        }


        #region ItemAction Implementation


        /// <summary>
        ///      Determines whether or not the item action can be run against the item represented by the GUID.
        /// </summary>
        /// <param name="itemGuid">The Guid of the item.</param>
        /// <returns>True if the item action can be run against the item, else false.</returns>
        /// <seealso cref="ItemAction.DoesItemActionApply(System.Guid)"/>
        public override bool DoesItemActionApply(Guid itemGuid)
        {
            GuidCollection itemGuids = new GuidCollection();
            itemGuids.Add(itemGuid);

            // Privileges are checked first, and the && skips the database permission check when
            // they fail.
            return CheckAllPrivileges() && CheckPermissions(itemGuids);
        }

		/// <summary>
		///      Determines whether or not this GenericItemAction is applicable based on Guids that it is passed.
		/// </summary>
		/// <param name="itemGuids">The Guids to be checked against this GenericItemAction.</param>
		/// <returns>True if it can be run, false if it cannot.</returns>
		/// <seealso cref="ItemAction.DoesItemActionApply(GuidCollection)"/>
		public override bool DoesItemActionApply(GuidCollection itemGuids)
		{
			//if itemGuids contains more than one item
			//and if m_bMultiItemEnabled is disabled
			//return false
			if (itemGuids.Count > 1 && MultiItemEnabled == false)
			{
				// A multi-item selection is refused outright when the action handles single items
				// only, before any security check runs.
				return false;
			}

            return CheckAllPrivileges() && CheckPermissions(itemGuids);
		}

        /// <summary>
        ///      Gets the URL that should be used as the action for this GenericItemAction. The URL is resolved
        ///      based on the BrireRenSession.
        /// </summary>
        /// <param name="itemGuid">ItemGuid for the item that this is to be resolved against.</param>
        /// <returns>String containing the URL to be used as the action.</returns>
        /// <seealso cref="ItemAction.GetItemActionUrl(System.Guid)"/>
        public override string GetItemActionUrl(Guid itemGuid)
        {
            GuidCollection itemGuids = new GuidCollection();
            itemGuids.Add(itemGuid);
            return GetItemActionUrl(itemGuids);
        }

		/// <summary>
		///      Gets the URL that should be used as the action for this GenericItemAction. The URL is resolved
		///      based on the BrireRenSession.
		/// </summary>
		/// <param name="itemGuids">ItemGuids for the items that this is to be resolved against.</param>
		/// <returns>String containing the URL to be used as the action.</returns>
		/// <seealso cref="ItemAction.GetItemActionUrl(GuidCollection)"/>
		public override string GetItemActionUrl(GuidCollection itemGuids)
		{
			// Callback actions run on the server through a callback and have no URL to navigate
			// to.
			if (TargetType == ItemActionTarget.ItemCallback)
				throw new BrireRenException("Invalid attempt to get ItemActionUrl for ItemAction of TargetType ItemCallback.");

			if (MultiItemEnabled == false && (itemGuids.Count > 1))
				throw new BrireRenException("Invalid attempt to call GetItemActionUrl with multiple itemGuids. The current ItemAction is only valid for single items.");

			// A debug URL, when set, takes the place of the normal action URL.
			string url = m_actionDebugUrl;
			if (string.IsNullOrEmpty(url))
				url = m_actionUrl;

			if (m_bAppendItemGuidsToUrl)
				{
				string strItemGuidsParams = string.Empty;

				string sParamName = "itemguid";
				// The query parameter is named "itemguid" unless urlParamName gave a different
				// name; each selected item adds its own copy of the parameter.
				if (!string.IsNullOrEmpty(m_URLParamName)) sParamName = m_URLParamName;

				foreach (Guid item in itemGuids)
				{
					// Each guid is written with a leading '&', so for two items this builds
					// "&itemguid=A&itemguid=B".
					strItemGuidsParams += string.Format("&{0}={1}", sParamName, item.ToString());
				}

				//Check for a '?' after char position 1 (index is 0 based) in url - which tells us if other params are present...
				if (url.IndexOf("?") > 1)
					url += strItemGuidsParams;
				else
				{
					// With no existing query string the leading '&' is dropped and '?' is used
					// instead, giving "page.aspx?itemguid=A&itemguid=B". A '?' at index 0 or 1
					// does not count as an existing query string.
					strItemGuidsParams = strItemGuidsParams.Substring(1, strItemGuidsParams.Length - 1);
					url = url + "?" + strItemGuidsParams;
				}

				//Check to make sure that the length of the URL is less than 2048 characters.
				//If the resultant URL is longer, an UrlMaxLengthExceededException will be thrown...
				if (url.Length >= 2048)
				{
					// The length limit applies only when guids are appended, since only then does
					// the URL grow with the size of the selection.
					throw new UrlMaxLengthExceededException(
						string.Format("Url length: {0} must be less then 2048 bytes."
						+ " Consider including the 'appendItemGuidsToUrl' attribute and setting it to false"
						+ " in the ItemAction's definition" ,url.Length));
				}
			}
			return url;

		}


        #endregion



		#region ItemBase Implementation


		/// <summary>
		///      Gets the <code>ItemAction</code> "base" url for the current session.
		/// </summary>
		/// <param name="args"></param>
		/// <returns>String containing the url.</returns>
		/// <seealso cref="ItemBase.OnGetBaseUrl(System.Collections.Hashtable)"/>
		protected override string OnGetBaseUrl(Hashtable args)
		{
            string url = string.Empty;

			url = m_presentationData.PresentationDebugUrl;
			// Falls back to the standard item properties page when the presentation data sets no
			// debug URL.
			if (string.IsNullOrEmpty(url)) url = "/Brareza/NS/ItemProperties.aspx";

            return url;
		}

		/// <summary>
		///      Gets the treenode image path for the requested treenode image type.
		/// </summary>
		/// <param name="treeNodeImage">The type of treenode image requested.</param>
		/// <returns>String containing the URL to the treenode image.</returns>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
            return m_presentationData.GetTreeNodeImage(treeNodeImage, "/Brareza/Images/icn20Tasks.gif");
		}

		/// <summary>
		///      Serializes the object into an Xml representation that is capable of being transported
		///      across the web where the client may rehydrate it into an object.
		/// </summary>
		/// <param name="xmlBuilder">XmlTextWriter object used to write the Xml.</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

			// Presentation data is written straight after the base element data, and OnFromXml
			// reads it back in the same order.
			m_presentationData.OnToXml(xmlBuilder);

			xmlBuilder.WriteStartElement ("target");
			xmlBuilder.WriteAttributeString ("multiItemEnabled", MultiItemEnabled.ToString());
			xmlBuilder.WriteAttributeString ("type", TargetType.ToString());

			// Callback actions store no URL details, matching OnFromXml, which only reads them for
			// non-callback targets.
			if (TargetType != ItemActionTarget.ItemCallback)
			{
				xmlBuilder.WriteAttributeString ("actionUrl", m_actionUrl);
				xmlBuilder.WriteAttributeString ("appendItemGuidsToUrl", this.m_bAppendItemGuidsToUrl.ToString());
				xmlBuilder.WriteAttributeString ("actionDebugUrl", m_actionDebugUrl);
				xmlBuilder.WriteAttributeString ("windowSize", WindowSize.ToString());
                // urlParamName is written only when set, so a missing attribute restores the
                // default "itemguid".
                if (!String.IsNullOrEmpty(m_URLParamName))
                    xmlBuilder.WriteAttributeString ("urlParamName", m_URLParamName);

			}

 			xmlBuilder.WriteEndElement ();

			xmlBuilder.WriteStartElement("actionImageUrl");
			xmlBuilder.WriteString(ActionImageUrl);
			xmlBuilder.WriteEndElement();

			// A null list writes no element at all, and a null list is what CheckAllPrivileges
			// treats as nothing required.
			if(m_requiredPrivilegesList != null)
			{
				xmlBuilder.WriteStartElement("requiredPrivileges");
				foreach(Guid guid in this.m_requiredPrivilegesList)
				{
					xmlBuilder.WriteStartElement("privilege");
					xmlBuilder.WriteAttributeString("guid", guid.ToString("B"));
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}
			if(m_requiredPermissions != null)
			{
				xmlBuilder.WriteStartElement("requiredPermissions");
				foreach(Guid guid in this.m_requiredPermissions)
				{
					xmlBuilder.WriteStartElement("permission");
					xmlBuilder.WriteAttributeString("guid", guid.ToString("B"));
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}
        }

		/// <summary>
		///      Reads and populates the object with the XML defined by the itemNode given.
		/// </summary>
		/// <param name="itemNode"></param>
		protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

			m_presentationData.OnFromXml(itemNode);

			// Setup non-presentation attributes.
			XmlNode actionImageUrlNode = null;
			// Both camel-case and Pascal-case element and attribute names are accepted on load,
			// but only camel-case is ever written.
			actionImageUrlNode = itemNode.SelectSingleNode("actionImageUrl");
            if (actionImageUrlNode == null)
                actionImageUrlNode = itemNode.SelectSingleNode("ActionImageUrl");
            if (actionImageUrlNode != null)
				ActionImageUrl = actionImageUrlNode.InnerText;

			XmlNode target = itemNode.SelectSingleNode("target");

            if( target == null )
                target = itemNode.SelectSingleNode("Target");

			if (target != null)
			{
				if (target.Attributes["multiItemEnabled"] != null)
					MultiItemEnabled = bool.Parse(target.Attributes["multiItemEnabled"].Value);

				// The "type" attribute is required whenever a target element exists; if it is
				// missing this line throws. The parse ignores case.
				TargetType = (ItemActionTarget) System.Enum.Parse(typeof(ItemActionTarget), target.Attributes["type"].Value, true);


				if (TargetType != ItemActionTarget.ItemCallback)
				{
					// actionUrl is required for every non-callback target; the other target
					// attributes are optional and keep their defaults when absent.
					this.m_actionUrl = target.Attributes["actionUrl"].Value;
					if (target.Attributes["appendItemGuidsToUrl"] != null)
                        this.m_bAppendItemGuidsToUrl = bool.Parse(target.Attributes["appendItemGuidsToUrl"].Value);
					if (target.Attributes["actionDebugUrl"] != null)
						this.m_actionDebugUrl = target.Attributes["actionDebugUrl"].Value;

                    if (target.Attributes["urlParamName"] != null)
                        this.m_URLParamName = target.Attributes["urlParamName"].Value;


					XmlAttribute actionNode = (XmlAttribute) target.SelectSingleNode("@windowSize");
                    if( actionNode == null )
                        actionNode = (XmlAttribute)target.SelectSingleNode("@WindowSize");
					if( actionNode != null )
						WindowSize = (WindowSizeEnum) System.Enum.Parse( typeof(WindowSizeEnum), actionNode.Value, true);
				}
			}

			XmlNodeList privilegeNodes = itemNode.SelectNodes("requiredPrivileges/privilege");
            if (privilegeNodes.Count == 0)
                privilegeNodes = itemNode.SelectNodes("RequiredPrivileges/Privilege");
			// Privileges are only replaced when the XML lists some, so a definition with none
			// keeps the current list, which may be null.
			if(privilegeNodes.Count > 0)
			{
				this.m_requiredPrivilegesList = new GuidCollection();
				foreach(XmlNode privilege in privilegeNodes)
				{
					Guid guid = new Guid(privilege.Attributes["guid"].Value);
					m_requiredPrivilegesList.Add(guid);
				}
			}

			// permissions might not be defined so I don't want to get null when asking for the element count.
			this.m_requiredPermissions = new GuidCollection();
			// Permissions always end up non-null here, even if empty, so CheckPermissions can read
			// Count.
			XmlNodeList permissionNodes = itemNode.SelectNodes("requiredPermissions/permission");
			if (permissionNodes.Count == 0)
				permissionNodes = itemNode.SelectNodes("RequiredPermissions/Permission");
			foreach(XmlNode permissionNode in permissionNodes)
			{
				Guid guid = new Guid(permissionNode.Attributes["guid"].Value);
				m_requiredPermissions.Add(guid);
			}
        }

		#endregion


        #region Member Variables

		private ItemPresentationData m_presentationData = new ItemPresentationData();

		private string m_actionUrl = null;
		private string m_actionDebugUrl = null;

		/// <summary>
		/// New actions default to multi-item use, with item guids appended to the URL.
		/// </summary>
		private bool m_bMultiItemEnabled = true;
        private bool m_bAppendItemGuidsToUrl = true;

		private GuidCollection m_requiredPrivilegesList = null;
		private GuidCollection m_requiredPermissions = null;
		private string m_URLParamName = null;

        #endregion
    }
}
