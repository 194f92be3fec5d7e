using System;
using System.Data;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Reflection;

namespace Brareza.AssetContractCommon.Controls {
    /// <summary>
    /// ***************************************************************************************
	/// 
	/// THIS CONTROL WON'T WORK UNLESS WE MAINTAIN THAT
	/// YOU MUST "REGISTERREQUIRESPOSTGBACK" the control in the OnInit event to
	/// allow us to read the Request.Form values that are submitted...
	/// 
	/// Example:
	///    protected override void OnInit(EventArgs e)
	///    {
	///    	Page.RegisterRequiresPostBack(this);
	///    }
    /// 
    /// ***************************************************************************************
	/// 
    /// </summary>	
	///
	[System.Runtime.InteropServices.Guid("4E891758-79E6-4501-A2A0-6A0F1E0EAB2D")]
    [ToolboxData("<{0}:BrowserViewState runat=server></{0}:BrowserViewState>")]
	public class BrowserViewState : WebControl, IPostBackDataHandler
	{
		///
		/// This collection of Name/Values is how you get at the values stored on the client
		///   Ex:
		///     Response.Write(BrowserViewStateControl.Data["NameText"] + "<br />");
		///
		/// This data collection is repopulated upon a subsequent (async) request
		///
		NameValueCollection _oDataTable = new NameValueCollection();

		//	Dynamically generated GUI elements to support our sending data to the client
		protected HtmlGenericControl DataContainer = new HtmlGenericControl("div");
		/// <summary>
		/// View state is off, so these child elements are rebuilt on each request from the current
		/// data.
		/// </summary>
		protected HtmlInputHidden DataTag = new HtmlInputHidden();
		protected HtmlGenericControl ScriptTag = new HtmlGenericControl("script");

		//	Server event fired when the user passes data across http://
		public event EventHandler BrowserViewStateChanged;

		//	Constructor
		public BrowserViewState()
		{
			// Data comes back from the posted form, not from view state.
			this.EnableViewState = false;  //	Create our child controls on every PostBack from the DOM
		}

		//	InitEvent
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Without this registration LoadPostData is never called and the posted values are
			// lost.
			this.Page.RegisterRequiresPostBack(this);
		}

		// BrowserViewStateData is the object publically exposed to mess around with
		public string this[string Key] { get { return _oDataTable[Key]; }  set { _oDataTable[Key] = value; } }

		// Size of data set
		public int Count
		{ 
			get { return _oDataTable.Count; }
		}

		// Collection of Name/Value pairs around passing http:// arguments
		public NameValueCollection Data
		{ 
			get { return _oDataTable; }
		} 

		//	Create dynamic controls to pass needed data to client
		protected override void CreateChildControls()
		{
			StringBuilder dataBuilder = null;
			
			ResourceManager ResMgr = new Brareza.NS.Utilities.BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

			// With no data nothing is rendered and no client script is emitted.
			if( _oDataTable.Count > 0 )
			{
				// Build URL encoded String that passes client data on http:// request...
				dataBuilder = new StringBuilder();
				// Each pair is written as URL-encoded key, "---", URL-encoded value, then "___";
				// for example a=1 and b=2 give "a---1___b---2" once the last separator is removed.
				foreach ( string key in _oDataTable.AllKeys )
				{
					dataBuilder.Append(HttpUtility.UrlEncode(key));
					dataBuilder.Append("---");
					dataBuilder.Append(HttpUtility.UrlEncode(_oDataTable[key]));
					dataBuilder.Append("___");
				}
					
				//	Remove the trailing 3 chat encoded delimiter
				dataBuilder.Remove(dataBuilder.Length - 3, 3);

				//	Dynamically generate the container to hold the HTTP:// encoded request string
				DataTag.ID = "BrowserViewStateData";
				DataTag.Attributes.Add("type", "hidden");
				DataTag.Attributes.Add("value", dataBuilder.ToString());

				//	Dyanmically generate the container to hide our data container on the client
				DataContainer.ID = "BrowserViewStateContainer";
				DataContainer.Attributes.Add("style", "display:none");


				//	Dynamically generate the hidden str
				ScriptTag.Attributes.Add("language", "javascript");
				// The script comes from a resource, with "~~~" replaced by the hidden field's ID.
				ScriptTag.InnerHtml = ResMgr.GetString( "BrowserViewStateScript_nonlocalized" ).Replace("~~~", DataTag.ID);
				
				//	Add our dynamically created controls
				Controls.Add(DataTag);
				Controls.Add(DataContainer);
				Controls.Add(ScriptTag);
			}
			else
			{
				DataContainer.Visible = false;
				DataTag.Visible = false;
			}
		}

		public void Add(string NewKey, string NewValue)
		{
			// NameValueCollection.Add appends to an existing key instead of replacing it; the
			// indexer setter replaces.
			_oDataTable.Add(NewKey, NewValue);
		}

		public void Remove(string KeyToRemove)
		{
			_oDataTable.Remove(KeyToRemove);
		}

		#region IPostBackDataHandler Members
		// IPostBackDataHandler Members

		public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			// run through all items in post collection to find ones with "bv_"
			// indicating that the JavaScript they included sent us value.
			string tmpKey = string.Empty;
			string tmpVal = string.Empty;

			//	Retreive proper Key.Value pairs from collection, URLDecoding in the process
			foreach(string key in postCollection.AllKeys) 
			{			
				// Only fields with the "bv_" prefix are read; the prefix is stripped before
				// URL-decoding.
				if(key.StartsWith("bv_")) //our prefix for all keys for items added wiht AddToBrowserViewState
				{
					tmpKey = HttpUtility.UrlDecode(key.Substring(3));
					tmpVal = HttpUtility.UrlDecode(postCollection[key]);

					//update our stored data
					_oDataTable.Add(tmpKey, tmpVal);			
				}
			}

		
			//return false when you require the RaiseChangedEvent to be explicitly called
			return false;
		}

		/// <summary>
		/// Because LoadPostData always returns false, this is not raised by the page through the
		/// post-data path.
		/// </summary>
		public virtual void RaisePostDataChangedEvent()
		{		
			//Raises the specific control's changed event
			OnBrowserViewStateChanged(EventArgs.Empty);
		}

		#endregion

		#region Dispatcher Methods
		protected virtual void OnBrowserViewStateChanged(EventArgs e)
		{
			if(this.BrowserViewStateChanged != null)
				this.BrowserViewStateChanged(this, e);			
		}

		#endregion
    
	}
}
