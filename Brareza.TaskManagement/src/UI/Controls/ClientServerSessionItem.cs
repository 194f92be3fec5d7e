using System;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Web.SessionState;
using System.IO;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// A session item in which the session key is notified to the client for
	/// client side manipulation of the client session state cache.
	/// </summary>
	[Guid("ababa818-4dd6-488d-a064-4a90b505e9c5" ) ] 

	public class ClientServerSessionItem : WebControl
	{
        #region  Properties and Variables



        #region  SessionGuid

		/// <summary>
		/// Gets the session cache key value.
		/// </summary>
		public string SessionGuid
		{
			get
			{
				// The cache child control must exist before it is read. Otherwise the guid
				// generated here would not persist across postbacks.
				EnsureChildControls();

				// The key is created once per page instance and kept in the page cache, so later
				// requests from the same page reuse the same session slot.
				if ( !m_cache.Cache.ContainsKey( "SessionGuid" ) )
				{
					m_cache.Cache[ "SessionGuid" ] = System.Guid.NewGuid().ToString();
				}

				return m_cache.Cache[ "SessionGuid" ].ToString();
			}
		}
		#endregion

		#region Value

		/// <summary>
		/// The value associated with the session item.
		/// This is accessed by using the HttpContext Session variable and the
		/// SessionGuid key.
		/// </summary>
		public object Value
		{
			get
			{
				// This needs an active HTTP request with session state enabled;
				// HttpContext.Current.Session is used directly.
				return HttpContext.Current.Session[ SessionGuid ];
			}

			set
			{
				HttpContext.Current.Session[ SessionGuid ] = value;
			}
		}
		#endregion

		#region ClientSideGetGuidFunction		

		/// <summary>
		/// The client side function used to retreive the session item guid on
		/// the client.
		/// This must be called from within the context of the client for this function
		/// to have any meaning.
		/// </summary>
		public string ClientSideGetGuidFunction
		{
			get
			{
				EnsureChildControls();
				// ClientID only has meaning once the control sits in a page's control tree.
				if( Page == null )
				{
					throw new Exception( "This control must be added to the page and have a Client ID before accessing this property" );
				}

				return string.Format( "{0}GetGuid", ClientID );
			}
		}
		#endregion


        protected PageInstanceCache m_cache = new PageInstanceCache();

        #endregion  Properties and Variables

        
        #region  Constructors


		/// <summary>
		/// A client session item that allows client side manipulation of the client
		/// session state cache object.
		/// </summary>
		public ClientServerSessionItem()
		{
		}

        #endregion  Constructors

        
        #region  Doers


		/// <summary>
		/// Sets the value stored in the client session state cache to NULL
		/// and disposes the internal page cache context.
		/// </summary>
		public void DisposeSessionItems()
		{
			// The session slot is cleared before the cache. Reading Value after the cache is
			// cleared would generate a new guid and clear the wrong slot.
			Value = null;
			m_cache.Cache.Clear();
		}

        #endregion  Doers



        #region  Plumbing


        protected override void CreateChildControls()
		{
			m_cache.ID = "m_picache";
			Controls.Add( m_cache );
		}

        protected override void OnLoad( System.EventArgs e )
        {
            base.OnLoad( e );

            this.EnsureChildControls();
        }

		/// <summary>
		/// Renders the client side javascript function used to obtain the client session state
		/// cache key associated with this client side control
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender( System.EventArgs e )
		{
			base.OnPreRender( e );

			EnsureChildControls();

			//Sets up the session guid for the client to ask for
			StringWriter writer = new StringWriter();
			writer.WriteLine( "<script language=\"javascript\" type=\"text/javascript\">" );
			// Emits a function named after the ClientID that returns this control's session key,
			// so client script can address the same session entry.
			writer.WriteLine( "function {0}() {{ return '{1}'; }}", ClientSideGetGuidFunction, SessionGuid );
			writer.WriteLine( "</script>" );

			// Registering under the ClientID means several instances on one page each get their
			// own script block.
			Page.ClientScript.RegisterClientScriptBlock( typeof( ClientServerSessionItem ), ClientID, writer.ToString() );
		}


	}
        #endregion  Plumbing
}
