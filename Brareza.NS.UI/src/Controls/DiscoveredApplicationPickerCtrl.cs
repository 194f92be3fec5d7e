using System;
using System.Collections;
using System.Runtime.CompilerServices;

using System.Web.UI;
using System.Web.UI.WebControls;

using System.Xml;

using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls
{
	[Obsolete("The functionality previously handled by this class is now implemented in the Application Metering Solution.")]
	public class DiscoveredApplication
	{
		public String productID;
		public String internalName;
		public String fileName;
		public String knownAs;
		public String fileDescription;
		public String fileVersion;
		public String manufacturer;
		public String productName;
		public String productVersion;
		public String source;

		/// <summary>
		/// Writes one Product element; null fields are left out as attributes rather than written
		/// empty.
		/// </summary>
		public void ToXml( XmlTextWriter xmlWriter )
		{
			xmlWriter.WriteStartElement( "Product" );
			if( productID != null )
				xmlWriter.WriteAttributeString( "productID", productID );
			if( internalName != null )
				xmlWriter.WriteAttributeString( "internalName", internalName );
			if( fileName != null )
				xmlWriter.WriteAttributeString( "fileName", fileName );
			if( knownAs != null )
				xmlWriter.WriteAttributeString( "knownAs", knownAs );
			if( fileDescription != null )
				xmlWriter.WriteAttributeString( "fileDescription", fileDescription );
			if( fileVersion != null )
				xmlWriter.WriteAttributeString( "fileVersion", fileVersion );
			if( manufacturer != null )
				xmlWriter.WriteAttributeString( "manufacturer", manufacturer );
			if( productName != null )
				xmlWriter.WriteAttributeString( "productName", productName );
			if( productVersion != null )
				xmlWriter.WriteAttributeString( "productVersion", productVersion );
			if( source != null )
				xmlWriter.WriteAttributeString( "source", source );
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Attributes that are missing leave the matching field unchanged, so reading into a reused
		/// object keeps old values.
		/// </summary>
		public void FromXml( XmlNode itemNode )
		{
			# region Get product data from xml node
			XmlNode curAttributeNode = itemNode.Attributes.GetNamedItem( "productID" );
			if( curAttributeNode != null )
				productID = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "internalName" );
			if( curAttributeNode != null )
				internalName = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "fileName" );
			if( curAttributeNode != null )
				fileName = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "knownAs" );
			if( curAttributeNode != null )
				knownAs = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "fileVersion" );
			if( curAttributeNode != null )
				fileVersion = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "fileDescription" );
			if( curAttributeNode != null )
				fileDescription = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "manufacturer" );
			if( curAttributeNode != null )
				manufacturer = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "productName" );
			if( curAttributeNode != null )
				productName = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "productVersion" );
			if( curAttributeNode != null )
				productVersion = curAttributeNode.Value;

			curAttributeNode = itemNode.Attributes.GetNamedItem( "source" );
			if( curAttributeNode != null )
				source = curAttributeNode.Value;
			# endregion
		}
	}


	[Obsolete("The functionality previously handled by this control is now implemented in the Application Metering Solution.")]
	[ToolboxData("<{0}:DiscoveredApplicationPickerCtrl runat=server></{0}:DiscoveredApplicationPickerCtrl>")]
	public class DiscoveredApplicationPickerCtrl : System.Web.UI.Control , System.Web.UI.INamingContainer, System.Web.UI.IPostBackEventHandler
	{
		private String m_linkText = "Select Discovered Application";

		private ArrayList m_selectedAppsList;

		private bool m_selectionCleared;

		/// <summary>
		/// Format template: {0} is the hidden field id and {1} the postback call; doubled braces
		/// are literal braces in the script.
		/// </summary>
		private const String scriptBlock = @"

			<script language='javascript'>
				
				function openApplicationPickerDlg(strUrl)
				{{
					var retVal = window.showModalDialog(strUrl, null, 'dialogWidth:700px;dialogHeight:500px;resizable:yes');
					if (retVal == null)
						return;

					var objElem = document.getElementById('{0}');
					if (objElem == null)
					{{
						window.alert ('Internal error: failed to get hidden results field.');
						return;
					}}
					objElem.value = retVal;
					{1}
				}}
			</script>
		";

		protected override void CreateChildControls()
		{
			// Clears existing children so the link is not added twice if the tree is rebuilt.
			Controls.Clear();
			base.CreateChildControls();

			// Create link to open the product picker dialog.
			HyperLink lnkSelectPrd = new HyperLink();
			lnkSelectPrd.Text = m_linkText;
			lnkSelectPrd.NavigateUrl = "#";

			string prdSelUrl = "/Brareza/NS/Admin/Dialogs/dlgProductsPicker.aspx";

			// Returning false stops the "#" link from navigating, so only the dialog opens.
			lnkSelectPrd.Attributes.Add( "onclick", "openApplicationPickerDlg('" + prdSelUrl + "'); return false;");
			Controls.Add( lnkSelectPrd );

			// Create hidden field to store selected product values.
			Page.ClientScript.RegisterHiddenField( ID + "_hidden", "" );

			// Register javascript block.
			String theJS = String.Format( scriptBlock, ID + "_hidden", Page.ClientScript.GetPostBackEventReference( this, string.Empty ) );

			// Only the first picker on a page registers the script, so the script carries the
			// first instance's hidden field id and postback target.
			if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(DiscoveredApplicationPickerCtrl), "DiscoveredApplicationPickerCtrl_Code"))
			{
				Page.ClientScript.RegisterClientScriptBlock( typeof(DiscoveredApplicationPickerCtrl), "DiscoveredApplicationPickerCtrl_Code", theJS);
			}

			ChildControlsCreated = true;
		}

		/// <summary>
		/// Clears a selected application list so that a new one can be loaded.
		/// </summary>
		public void clearSelectedApplications()
		{
			// Dropping the cached list; later SelectedApplications reads in this request give null.
			m_selectedAppsList = null;

			// Note: This is kind of hackish, but do this to prevent a later read in this
			// request from loading up the cleared applications in a new list.  All of
			// our cached selected app information depends on data from this request.
			m_selectionCleared = true;
		}

		/// <summary>
		/// Return the Selected list, if any.
		/// </summary>
		public ArrayList SelectedApplications
		{
			get
			{
				// Parsed once per request; later reads return the same list until it is cleared.
				if ( m_selectedAppsList != null )
					return m_selectedAppsList;

				if ( m_selectionCleared )
					return null;

				// Check to see if the hidden value has a list in it.
				string stringList = Page.Request.Form[ID + "_hidden"];
				// No selection, or an empty hidden field, gives null rather than an empty list.
				if ( stringList == null || stringList == "" )
					return null;

				// Convert each entry in the list into a DiscoveredApplication object.
				XmlDocument dom = new XmlDocument();
				// No resolver, so the posted XML cannot pull in external entities or DTDs.
				dom.XmlResolver = null;
				try
				{
					dom.LoadXml(stringList);
				}
				catch( Exception e )
				{
					// Malformed posted XML becomes an BrireRenException carrying the parser message.
					throw new BrireRenException( "Failed to load selected applications list Xml into Dom. " + e.Message );
				}

				// Only Product elements under a Products element count; XML with none gives null.
				XmlNodeList nodeList = dom.SelectNodes("//Products/Product");

				if ( nodeList.Count == 0 )
					return null;

				m_selectedAppsList = new ArrayList();

				# region Creating discoveredApp objects from the list of produccts selected
				DiscoveredApplication discoveredApp;
				foreach(XmlNode node in nodeList)
				{
					discoveredApp = new DiscoveredApplication();
					discoveredApp.FromXml( node );
					m_selectedAppsList.Add( discoveredApp );
				}
				#endregion
				
				return m_selectedAppsList;
			}
		}

		/// <summary>
		/// Set this to override the default link text.
		/// </summary>
		public string LinkText
		{
			set
			{
				m_linkText = value;
			}
		}

		public event EventHandler ApplicationSelected;

		/// <summary>
		/// The event carries no argument; handlers read SelectedApplications to get the chosen
		/// products.
		/// </summary>
		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			// Fire Event if Anyone is listening.
			if( ApplicationSelected != null )
				ApplicationSelected( this, null );
		}
	}

}
