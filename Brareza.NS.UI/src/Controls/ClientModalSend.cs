/*
 * Opens a client-side modal dialog and brings its result back to the server. During PreRender,
 * RenderLoadScript fills a resource-held script format with the client ID, the normalized include
 * path, the page URL with its query string, the dialog size and the server-events flag, then
 * registers the script once per control instance. CreateChildControls adds two hidden inputs and a
 * hidden button: one input carries the argument into the dialog and the other receives the
 * dialog's return value. When the hidden button posts back, ReturnClick_Click raises Cancel or
 * Apply depending on that return value. The configuration fields survive postbacks in a positional
 * object array kept in view state.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	[
	Guid("6bf46e85-73da-4d31-94d6-9606c759b3d3")
	]
	public class ClientModalSend : WebControl, INamingContainer
	{
		/// <summary>
		/// Passed to the client script as the literal "true" or "false".
		/// </summary>
		private bool m_useserversideevents;
		
		/// <summary>
		/// Backing delegates for the Apply and Cancel events; the accessors change them under a
		/// synchronized lock.
		/// </summary>
		private System.EventHandler myApply;
		private System.EventHandler myCancel;
		
		private string m_dialogurl = "";
		private string m_querystring = "";
		private int m_dialogwidth;
		private int m_dialogheight;
		private string m_dialogsize = "";
		/// <summary>
		/// The default script folder; RenderLoadScript appends a trailing "/" when one is missing.
		/// </summary>
		private string m_includepath = "/Brareza/NS/includes/";
		
		private HtmlInputHidden m_hiddenArgument;//Store dialog "open" argument on server side (post to dialog)
		private HtmlInputHidden m_hiddenReturnValue;//Dialog ReturnValue on client side
		private Button m_hiddenReturnClick;//Server side event

		[
		NonSerialized
		]
		private Brareza.NS.Utilities.BrarezaResourceManager m_resMgr;

		public event System.EventHandler Apply
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{myApply += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{myApply -= value;}
	
		}

		public event System.EventHandler Cancel
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{myCancel += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{myCancel -= value;}
		}

		/// <summary>
		/// The child controls exist from construction on, so DialogArgument and DialogReturnValue
		/// can be used before CreateChildControls adds them to the Controls collection.
		/// </summary>
		public ClientModalSend()
		{
			m_hiddenArgument = new HtmlInputHidden();
			m_hiddenReturnValue = new HtmlInputHidden();
			m_hiddenReturnClick = new Button();
		}

		protected override void OnPreRender(System.EventArgs e)
		{
			System.Type t = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;
			// The script is registered before base.OnPreRender runs; ResMgr fetches the resource
			// manager on first use.
			RenderLoadScript(ResMgr, t.FullName);
			base.OnPreRender (e);
		}

		protected override void LoadViewState(object savedState)
		{
			if (savedState != null)
			{
				// Positional layout, shared with SaveViewState: 0 is the base state, 1 the
				// server-events flag, 2 the URL, 3 the width, 4 the height, 5 the size, 6 the
				// include path and 7 the query string. A null slot leaves that field at its
				// current value.
				object[] state = (object[]) savedState;

				if (state[0] != null)
				{
					base.LoadViewState (state[0]);
				}
				if (state[1] != null)
				{
					m_useserversideevents = (bool)(state[1]);
				}
				if (state[2] != null)
				{
					m_dialogurl = (string)(state[2]);
				}
				if (state[3] != null)
				{
					m_dialogwidth = (int)(state[3]);
				}
				if (state[4] != null)
				{
					m_dialogheight = (int)(state[4]);
				}
				if (state[5] != null)
				{
					m_dialogsize = (string)(state[5]);
				}
				if (state[6] != null)
				{
					m_includepath = (string)(state[6]);
				}
				if (state[7] != null)
				{
					m_querystring = (string)(state[7]);
				}
			}
		}

		protected override object SaveViewState()
		{
			object viewstate = base.SaveViewState ();
			bool useserversideevents = m_useserversideevents;
			string dialogurl = m_dialogurl;
			string querystring = m_querystring;
			int dialogwidth = m_dialogwidth;
			int dialogheight = m_dialogheight;
			string dialogsize = m_dialogsize;
			string includepath = m_includepath;
			// The array order must match the indexes read in LoadViewState, with the query string
			// last at index 7. Boxed bool and int values never produce a null slot.
			return new object[] {viewstate, useserversideevents, dialogurl, dialogwidth, dialogheight, dialogsize, includepath, querystring};
		}

		protected override void CreateChildControls()
		{
			// The collection is cleared first so that a second call does not add the three
			// children twice.
			Controls.Clear();

			//Create other controls
			base.CreateChildControls ();

			//Initialize and configure child controls
			m_hiddenArgument.ID = "Argument";
			m_hiddenReturnValue.ID = "ReturnValue";
			// With INamingContainer these IDs are prefixed by this control's unique ID on the
			// client, so several instances on one page do not clash.
			m_hiddenReturnClick.ID = "ReturnClick";
			// The button stays in the form so that script can click it to post back; hidden
			// visibility and zero width keep it out of sight.
			m_hiddenReturnClick.Style.Add("VISIBILITY", "hidden");
			m_hiddenReturnClick.Width = 0;
			m_hiddenReturnClick.Click += new EventHandler(ReturnClick_Click);

			//Add control to the controls collection
			Controls.Add(m_hiddenArgument);
			Controls.Add(m_hiddenReturnValue);
			Controls.Add(m_hiddenReturnClick);

			ChildControlsCreated = true;
		}

		
		// Helper function for registering the client side script:
		private void RenderLoadScript(System.Resources.ResourceManager rm, string typeName)
		{
			try
			{
			string dialogsize = "";
			string includepath = "";
			// Normalize the include path
			if (m_includepath.Length > 0)
			{
				if (!(m_includepath.EndsWith("/")))
				{
					includepath = string.Format("{0}/", m_includepath);
				}
				else
				{
					includepath = m_includepath;
				}
			}		

			// An explicit DialogSize takes priority. Otherwise the width and height default to 500
			// and 700 unless a positive value is set; for example, DialogWidth 800 with
			// DialogHeight 0 gives "800x700".
			if (m_dialogsize == "")
			{
				int width = 500;
				int height = 700;
				if(m_dialogwidth > 0) 
				{
					width = m_dialogwidth;
				}
				if(m_dialogheight > 0) 
				{
					height = m_dialogheight;
				}
				dialogsize = string.Format("{0}x{1}", width, height);
			}
			else
			{
				dialogsize = m_dialogsize;
			}

			string pagereference = m_dialogurl; 
			// For example, DialogUrl "Pick.aspx" with QueryString "id=3" gives "Pick.aspx?id=3";
			// an empty query string leaves the URL unchanged.
			if (m_querystring.Length > 0)
			{
				pagereference = string.Format("{0}?{1}", m_dialogurl, m_querystring); 
			}


			// The resource string is a composite format with placeholders {0} to {4} in the
			// argument order below, so reordering the arguments changes the generated script.
			string includeScriptFormat = rm.GetString("LoadScript_nonlocalized");
			string includeScript = string.Format(
				includeScriptFormat,
				this.ClientID, 
				includepath,
				pagereference, 
				dialogsize,
				m_useserversideevents ? "true" : "false"
				);

			// The key includes UniqueID, so each instance registers its own block, and
			// ClientScriptManager ignores a repeated registration with the same type and key.
			Page.ClientScript.RegisterClientScriptBlock(typeof(ClientModalSend), this.UniqueID + "_LoadScript", includeScript);
			}
			catch(Exception ex)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to render the client side script to show the modal dialog.", ex) ;
			}
		}

		//Analyze the POST and raise ServerSide events
		private void ReturnClick_Click(object sender, System.EventArgs e)
		{
			try
			{
				// An empty value or the literal text "undefined" counts as a cancelled dialog; any
				// other value counts as applied.
				if(m_hiddenReturnValue.Value == "" || m_hiddenReturnValue.Value == "undefined")
				{
					OnCancel(sender,e);
				}
				else
				{
					OnApply(sender,e);
				}
			}
			catch(Exception ex)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to generate the server side events.", ex) ;
			}
		}

		//Fire server side Apply event
		protected void OnApply(object sender,System.EventArgs e)
		{
			// Handlers receive this control as the sender, not the hidden button that triggered
			// the postback.
			if(myApply != null)
			{
				myApply(this,e);
			}
		}
		//Fire server side Cancel event
		protected void OnCancel(object sender, System.EventArgs e)
		{
			if(myCancel != null)
			{
				myCancel(this,e);
			}
		}

		/// <summary>
		/// Write-only: the value goes into the hidden Argument input and is posted along with the
		/// form.
		/// </summary>
		public string DialogArgument
		{
			set
			{
				if(m_hiddenArgument != null)
				{
					m_hiddenArgument.Value = value;
				}
			}
		}

		/// <summary>
		/// Holds the value posted in the hidden ReturnValue input, so it is only meaningful after
		/// post data has been loaded.
		/// </summary>
		public string DialogReturnValue
		{
			get
			{
				return m_hiddenReturnValue.Value;
			}
		}

		public string DialogUrl
		{
			get
			{
				return m_dialogurl;
			}
			set
			{
				m_dialogurl = value;
			}
		}

		public string QueryString
		{
			get
			{
				return m_querystring;
			}
			set
			{
				m_querystring = value;
			}
		}
		
		public int DialogWidth
		{
			get
			{
				return m_dialogwidth;
			}
			set
			{
				m_dialogwidth = value;
			}
		}

		public int DialogHeight
		{
			get
			{
				return m_dialogheight;
			}
			set
			{
				m_dialogheight = value;
			}
		}

		public string DialogSize
		{
			get
			{
				return m_dialogsize;
			}
			set
			{
				m_dialogsize = value;
			}
		}

		public bool UseServerSideEvents
		{
			get
			{
				return m_useserversideevents;
			}
			set
			{
				m_useserversideevents = value;
			}
		}

		public string IncludePath
		{
			get
			{
				return m_includepath;
			}
			set
			{
				m_includepath = value;
			}
		}


		/// <summary>
		/// Points the given control's onclick at the open-modal call and replaces any existing href
		/// with "#". The href is removed before it is added again, so the old link target is
		/// dropped.
		/// </summary>
		public void AddOpenToOnClick(WebControl control)
		{
			try
			{
				control.Attributes.Add("onclick", string.Format("javascript:{0};", this.ClientOpenModalFunction));
				if (control.Attributes["href"] != null)
				{
					control.Attributes.Remove("href");
				}
				control.Attributes.Add("href", "#");
			}
			catch(Exception ex)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to add the client side onclick event to this control.", ex) ;
			}
		}

		public string ClientOpenModalFunction
		{
			get
			{
				// Builds a call expression from ClientID; for example, ClientID "ctl1" gives
				// "ctl1_OpenModal()". The two properties below follow the same pattern.
				return string.Format("{0}_OpenModal()", this.ClientID);
			}
		}
		
		public string ClientOnApplyFunction
		{
			get
			{
				return string.Format("{0}_OnApply()", this.ClientID);
			}
		}

		public string ClientGetReturnValueFunction
		{
			get
			{
				return string.Format("{0}_GetReturnValue()", this.ClientID);
			}
		}

	
		/// <summary>
		/// The resource manager is fetched once per instance under a lock on this. The field is
		/// NonSerialized, so after deserialization it is fetched again.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get 
			{
				lock(this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();
					}
				}
				return m_resMgr;
			}
		}
	}
}
