/*
 * Renders a clickable summary of picked items and an edit image that open a client-side picker
 * dialog, then turns that dialog's results into a server-side selection. The selection is a
 * Hashtable that maps each picked Guid to its display name. SaveViewState writes it, with the
 * report collection, into GlobalSessionCache under keys built from the page and control IDs, and
 * those keys go to the client in the query string. On a ProcessResults postback,
 * RaisePostBackEvent reads both entries back, replaces the selection, raises SelectedGuidsChanged
 * and clears the entries. OnPreRender then refreshes the button text from the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;


namespace Brareza.NS.UI.Controls
{
	[Obsolete("Please use the Brareza.WebControls Selectors instead.")]
	[Guid("ad0e9c99-1aaf-4b1b-8794-4b56af7412e1")]
	[ToolboxData("<{0}:GenericPicker runat=server></{0}:GenericPicker>")]
	[DefaultProperty("Text")]
	public class GenericPicker : PageCacheControl, INamingContainer, IPostBackEventHandler
	{
		private string text;

		private BrarezaResourceManager m_rmUI;
		private BrarezaResourceManager m_rmScipt;

		private ImageButton m_imgEdit;
		private LinkButton m_btnPicker;

		/// <summary>
		/// Keys are the picked Guids and values are their localised display names, which
		/// SelectedString sorts and prints.
		/// </summary>
		private Hashtable m_GuidHashTable = new Hashtable();
		
		/// <summary>
		/// Caps how many names SelectedString writes before it adds an ellipsis.
		/// </summary>
		private static readonly int m_nMaxInList = 3;

		/// <summary>
		/// Raised by RaisePostBackEvent after a ProcessResults postback, even when the cache held
		/// no new results.
		/// </summary>
		public event EventHandler SelectedGuidsChanged;
		
		[Bindable(true),
		DefaultValue(""),
		Category("Appearance")]
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
		
		public bool MultiSelect
		{
			get
			{
				// Unset means multi-select, so SelectedGuid throws until this is set to false.
				if (this.ViewState["GenericPicker_MultiSelect"] == null)
					return true;
				else
					return (bool)this.ViewState["GenericPicker_MultiSelect"];
			}
			set
			{
				this.ViewState["GenericPicker_MultiSelect"] = value;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				if (this.ViewState["GenericPicker_IsReadOnly"] == null)
					return false;
				else
					return (bool)this.ViewState["GenericPicker_IsReadOnly"];
			}
			set
			{
				this.ViewState["GenericPicker_IsReadOnly"] = value;
			}
		}

		[Bindable(true),
		DefaultValue("true"),
		Category("Behaviour")]
		public bool EditButtonVisible
		{
			get
			{
				// Forces the child controls to exist, so m_imgEdit is not null when this is read
				// or set before CreateChildControls has run.
				this.EnsureChildControls();
				return m_imgEdit.Visible;
			}
			set
			{
				this.EnsureChildControls();
				m_imgEdit.Visible = value;
			}
		}

		public virtual string ListUrl
		{
			get
			{
				// Backwards compatible here, you can assume this will be passed through javascript/html to the client
				return "/Brareza/NS/Admin/Collections/dlgPicker1.aspx";
			}
		}

		public virtual string SelectorUrl
		{
			get
			{
				// Backwards compatible here, you can assume this will be passed through javascript/html to the client
				return "/Brareza/NS/Admin/Collections/dlgPicker2.aspx";
			}
		}

		public string ReportCollectionLabel
		{
			get
			{
				if (this.ViewState["GenericPicker_ReportCollectionLabel"] == null)
					return string.Empty;
				else
					return (string)this.ViewState["GenericPicker_ReportCollectionLabel"];
			}
			set
			{
				this.ViewState["GenericPicker_ReportCollectionLabel"] = value;
			}
		}

		public GuidCollection ReportCollection
		{
			get
			{
				// An unset value yields a fresh empty collection that is not stored, so changes
				// made to it are lost unless it is assigned back.
				if (this.ViewState["GenericPicker_ReportCollection"] == null)
					return new GuidCollection();
				else
					return this.ViewState["GenericPicker_ReportCollection"] as GuidCollection;
			}
			set
			{
				this.ViewState["GenericPicker_ReportCollection"] = value;
			}
		}

		[Bindable(true)]
		public GuidCollection SelectedGuids
		{
			get
			{
				
				Hashtable htbl = this.GuidHashtable;
				// Copies the keys into a new collection, so editing the result does not change the
				// selection; the order follows the Hashtable's enumeration.
				GuidCollection guids = new GuidCollection();

				if (htbl == null || htbl.Count == 0)
					return guids;

				foreach(Guid guid in htbl.Keys)
					guids.Add(guid);
				
				return guids;
			}
		
			set
			{
				Hashtable htbl = new Hashtable();

				// Names start as null and are filled in by GetLocalisedItemNames through the ref
				// table; an empty input skips that call and clears the selection.
				if (0 < value.Count)
				{
					foreach(Guid guid in value)
					{
						htbl[guid] = null;
					}
				
					ItemHelper.GetLocalisedItemNames(ref htbl);
				}

				this.GuidHashtable = htbl;
			}
		}


		[Bindable(true)]
		public Guid SelectedGuid
		{
			get  
			{
                // Single-value access needs MultiSelect to be false; design mode bypasses the
                // check.
                if (!DesignMode && MultiSelect) 
				{
                    throw new InvalidOperationException("This picker is set up to allow multiple selections, and this property is therefore unavailable. Please use the SelectedGuids property.");
                }

				Hashtable htbl = this.GuidHashtable;
				
				if (htbl.Keys.Count == 0)
					return Guid.Empty;

				// Returns the first key in Hashtable enumeration order, which is the only key when
				// the setter below was used.
				IEnumerator enumr = htbl.Keys.GetEnumerator();
				enumr.MoveNext();
				return (Guid) enumr.Current;
			}
		
			set
			{
				if (!DesignMode && MultiSelect) 
				{
					throw new InvalidOperationException("This picker is set up to allow multiple selections, and this property is therefore unavailable. Please use the SelectedGuids property.");
				}
				
				// Goes through SelectedGuids so that the name lookup also runs for a single value.
				GuidCollection guidCollection = new GuidCollection();
				guidCollection.Add(value);
				this.SelectedGuids = guidCollection;
			}
		}

		public Hashtable GuidHashtable
		{
			get{return m_GuidHashTable;}
			set{m_GuidHashTable= value;}
		}

		private string SelectedString
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				// With nothing picked, the button shows Text, or the localised Picker resource
				// when Text is null or empty.
				if(m_GuidHashTable == null || m_GuidHashTable.Count==0)
				{
					if(Text == null || string.Empty == Text)
					{
						sb.Append(m_rmUI.GetString("Picker"));
					}
					else
					{
						sb.Append(Text);
					}
				}
				else
				{
					ArrayList arryPickedItems = new ArrayList();
				
					foreach(string pickedItemValue in m_GuidHashTable.Values)
					{
						arryPickedItems.Add(pickedItemValue);
					}
					// Sorting by display name makes the shown subset independent of Hashtable
					// order.
					arryPickedItems.Sort();

					int i=0;
					foreach(string pickedItemValue in arryPickedItems)
					{
						// At most m_nMaxInList names are shown. For example, five picks sorted as
						// A, B, C, D, E render as "A, B, C ...&nbsp;".
						if(i>=m_nMaxInList)
							break;

						if(0 != i)
						{
							sb.Append(", ");
						}
						sb.Append(pickedItemValue);
						++i;
					}

					// Exactly three picks A, B, C give "A, B, C&nbsp;" with no ellipsis, because
					// the test is strictly greater than.
					if (m_GuidHashTable.Count>m_nMaxInList)
					{
						sb.Append(" ...&nbsp;");
					}
					else
					{
						sb.Append("&nbsp;");
					}
				}
				return sb.ToString();
			}
		}

		protected string CacheKey
		{
			get
			{
				// With UniqueID "form:picker1" the key is "GenericPicker_", then the page Guid,
				// then "_form_picker1". SaveViewState and RaisePostBackEvent must compute the same
				// key for the round trip to work.
				StringBuilder stringBuilder = new StringBuilder("GenericPicker_");
				stringBuilder.Append(this.PageGuid.ToString());
				stringBuilder.Append("_");
				stringBuilder.Append(this.UniqueID);
				stringBuilder.Replace(':','_');
				return stringBuilder.ToString();
			}
		}

		protected string CacheKeyForReports
		{
			get
			{
				return (this.CacheKey + "_Reports");
			}			
		}

		protected override void CreateChildControls()
		{
			InitializeResourceManagers();

			// The link carries the summary text set in OnPreRender, and its server Click opens the
			// dialog through a startup script.
			m_btnPicker = new LinkButton();
			m_btnPicker.Click += new EventHandler(m_btnPicker_Click);

			// Runs the link's href script in place and returns false, so the browser does not also
			// navigate to the href.
			m_btnPicker.Attributes.Add("onclick", "javascript:eval(unescape(this.href)); return false;");
			
			m_imgEdit = new ImageButton();
			m_imgEdit.BorderWidth = 0;
			m_imgEdit.AlternateText = "";
			m_imgEdit.ImageUrl = "/Brareza/images/icn20Edit.gif";
			m_imgEdit.Click += new ImageClickEventHandler(m_imgEdit_Click);

			Table table = new Table();
			table.CellPadding = 0;
			table.CellSpacing = 0;

			TableRow tr = new TableRow();
			TableCell tc;
			tc = new TableCell();
			tc.Controls.Add(m_btnPicker);
			tr.Cells.Add(tc);

			tc = new TableCell();
			tc.Controls.Add(m_imgEdit);
			tr.Cells.Add(tc);
			
			table.Rows.Add(tr);

			this.Controls.Add(table);

			base.CreateChildControls();
		}

		private void m_imgEdit_Click(object sender, ImageClickEventArgs e)
		{
			// The edit image behaves exactly like a click on the summary link.
			m_btnPicker_Click(m_btnPicker, EventArgs.Empty);
		}

		private void m_btnPicker_Click(object sender, EventArgs e)
		{
			// Registered as a startup script so the dialog opens when the page reloads from this
			// postback; because the key is fixed, only the first picker to do this in a response
			// has its call emitted.
			this.Page.ClientScript.RegisterStartupScript(typeof(GenericPicker), "OpenPicker", string.Format("<script language=\"javascript\">{0};</script>", DoClickClientSideFunctionCall));
		}

		public string DoClickClientSideFunctionCall
		{
			get
			{
				// Registers the script block that defines the ClientID_GenericPicker_onclick
				// function named in the returned call.
				RenderScriptBlock();
				// Appends the dialog parameters to the current request's query string.
				// SingleSelect is the negated MultiSelect as "True" or "False", and both cache
				// keys are included so the client gets the same keys that SaveViewState and
				// RaisePostBackEvent use.
				string strDoClick = Page.Request.QueryString+ "&SingleSelect=" + (!MultiSelect).ToString() + "&ReportCacheKey=" + Escaping.Escape(CacheKeyForReports, EscapeFor.ScriptStringLiteral) + "&CacheKey=" + Escaping.Escape(CacheKey, EscapeFor.ScriptStringLiteral) + "&RCLabel=" + Escaping.Escape(ReportCollectionLabel, EscapeFor.ScriptStringLiteral);
				// The whole parameter string is escaped again so it can sit inside the quoted
				// argument of the generated call.
				return string.Format("{1}_GenericPicker_onclick( '{0}' )", Escaping.Escape(strDoClick, EscapeFor.ScriptCodeBlock), this.ClientID);		
			}
		}

		public void DoClick()
		{
			// Lets page code open the dialog as if the link had been clicked.
			m_btnPicker_Click(m_btnPicker, EventArgs.Empty);
		}

		#region IPostBackEventHandler Members

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			// Only ProcessResults applies results; any other argument, such as ClearResults, falls
			// through to clearing the cache entries.
			if(eventArgument == "ProcessResults")
			{
                Hashtable resultHashTable=null;
				// A missing or non-Hashtable entry is swallowed, which leaves the current
				// selection unchanged.
				try
				{
					resultHashTable = (Hashtable) GlobalSessionCache[CacheKey];
				}
				catch(Exception)
				{}

				if (resultHashTable != null)
				{
					this.GuidHashtable = resultHashTable;
				}

				GuidCollection resultReports = null;
				try
				{
					resultReports = (GuidCollection) GlobalSessionCache[CacheKeyForReports];
				}
				catch(Exception)
				{}

				// The object cast makes this a reference comparison that bypasses any operator
				// GuidCollection may overload.
				if (null != (object)resultReports)
				{
					this.ReportCollection = resultReports;
				}

				if(SelectedGuidsChanged != null)
					SelectedGuidsChanged(this,EventArgs.Empty);
			}

			// Both entries are cleared after every postback event so that old results cannot be
			// applied again; SaveViewState writes them back later in the request.
			GlobalSessionCache[CacheKey] = null;
			GlobalSessionCache[CacheKeyForReports] = null;
		}
		#endregion
		
		
		protected override void OnPreRender(EventArgs e)
		{
			// Read-only disables both buttons but still renders them.
			m_btnPicker.Enabled = !IsReadOnly;
			m_imgEdit.Enabled = !IsReadOnly;
			this.EnsureChildControls();
			base.OnPreRender(e);
			// Set after base.OnPreRender, so selection changes made by PreRender handlers appear
			// in the text.
			m_btnPicker.Text=this.SelectedString;
		}

		protected override object SaveViewState()
		{
			// The table goes into ViewState for LoadViewState on the next postback, and into
			// GlobalSessionCache under the keys sent to the client, where RaisePostBackEvent reads
			// whatever the entries hold when ProcessResults arrives.
			ViewState["m_GuidHashTable"] = this.m_GuidHashTable;
			GlobalSessionCache[CacheKey] = this.GuidHashtable;
			GlobalSessionCache[CacheKeyForReports] = this.ReportCollection;

			return base.SaveViewState ();
		}

		protected override void LoadViewState (object savedState)
		{
			base.LoadViewState (savedState);
			// Restores the selection after base has loaded ViewState, replacing anything set on
			// the field before this point.
			m_GuidHashTable = (Hashtable) ViewState["m_GuidHashTable"];
		}

        /// <summary>
        /// Renders the client variables.
        /// To be called once per picker in page.
        /// 
        /// eg. <BR>
        /// <code>
        /// RenderScriptVarsBlock();
        /// </code>
        /// 
        /// </summary>
        protected void RenderScriptVarsBlock()
        {
            // load script block
            string strScriptBlock = m_rmScipt.GetString("ScriptVarsBlock_nonlocalized");

            // m_rmScipt must already exist here, because this method does not call
            // InitializeResourceManagers.
            if (strScriptBlock == null || strScriptBlock.Length==0)
            {
                throw new InvalidOperationException("ScriptVarsBlock resource not found");
            }

            // All pickers share this key, so the block is registered once per page.
            string strKey = "GenericPicker_ScriptVarsBlock";
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(GenericPicker), strKey))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(GenericPicker), strKey, strScriptBlock);
            }
        }
        
        protected void RenderScriptBlock()
		{
			// Creating the managers here lets DoClickClientSideFunctionCall work even before
			// CreateChildControls.
			InitializeResourceManagers();
						
			// load script block
			string strScriptBlock = m_rmScipt.GetString("ScriptBlock_nonlocalized");
			if (strScriptBlock == null || strScriptBlock.Length==0)
				throw new InvalidOperationException("Script resource not found");

			//build and register the script block for this control
			strScriptBlock = string.Format(strScriptBlock, this.ClientID, this.Page.ClientScript.GetPostBackEventReference(this, "ProcessResults"),
				this.Page.ClientScript.GetPostBackEventReference(this, "ClearResults"), 
				MultiSelect ? "true" : "false",
                this.ListUrl,
                this.SelectorUrl);

			string whatever = this.Page.ClientScript.GetPostBackEventReference(this, "whatever");


			// Keyed by ClientID, so each picker gets its own block with its own ID, postback
			// references, flag and URLs filled into the resource's placeholders.
			string strKey = this.ClientID + "_GenericPicker_ScriptBlock";
			if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(GenericPicker), strKey))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(GenericPicker), strKey, strScriptBlock);
			}
		}


		protected void RenderWebServiceBlock()
		{
			// load script block
			string strScriptBlock = m_rmScipt.GetString("WebServiceBlock_nonlocalized");

			if (strScriptBlock == null || strScriptBlock.Length==0)
				throw new InvalidOperationException("WebServiceBlock resource not found");

			// Shared key: one copy per page, emitted as a startup script.
			string strKey = "GenericPicker_WebServiceBlock";
			if (!this.Page.ClientScript.IsStartupScriptRegistered(typeof(GenericPicker), strKey))
			{
				this.Page.ClientScript.RegisterStartupScript(typeof(GenericPicker), strKey, strScriptBlock);
			}
		}

		protected void RenderStartupScriptBlock()
		{
			// load script block
			string strScriptBlock = m_rmScipt.GetString("StartupScriptBlock_nonlocalized");

			if (strScriptBlock== null || strScriptBlock.Length==0)
				throw new InvalidOperationException("StartupScript resource not found");

			// Shared key: one copy per page, emitted as a startup script.
			string strKey = "GenericPicker_StartupScriptBlock";
			if (!this.Page.ClientScript.IsStartupScriptRegistered(typeof(GenericPicker), strKey))
			{
				this.Page.ClientScript.RegisterStartupScript(typeof(GenericPicker), strKey, strScriptBlock);
			}
		}
		
		/// <summary>
		/// Initializes the resource manager objects from embedded resources contained within this assembly.  These
		/// managers are used to load the client side script code.
		/// </summary>
		private void InitializeResourceManagers()
		{
			// Both managers are built once per instance from GenericPicker, the reflected type of
			// this method, even in derived controls.
			if (null == (object)this.m_rmUI)
				this.m_rmUI = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
			
			if (null == (object)this.m_rmScipt)
				this.m_rmScipt = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
		}
	}
}
