using System;
using System.Web.UI;
using System.Reflection;
using System.Resources;       //necessary for ResourceManager class
using System.Web.UI.WebControls;
using Brareza.NS;
using Brareza.NS.Utilities;


namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// A web control that can be used by the different controls in the GUI to communicate.
	/// It also registers the javascript code of the control on the parent HTML page. 
	/// </summary>
  [ToolboxData("<{0}:MessagingCtrl runat=\"server\"></{0}:MessagingCtrl>")]
  [Obsolete("Please use the messaging control in Brareza.WebControls instead.")]
  [System.Runtime.InteropServices.Guid("a139e0cf-ccef-464a-aed9-8eb2cc2aaf77")]
  public class MessagingCtrl : WebControl
  {
    /// <summary>
    /// The name of the javascript array that holds the the names of the messages that we are going to receive. 
    /// The name must match the variable name in the javascript code.
    /// </summary>
		private const string receiveEventArrayName = "MessagingCtrl_receiveEventArray";

    /// <summary>
    /// Flag to indicate if the control should use the servers sides events for sending and receiving messages.
    /// </summary>
    private bool m_useServerSideEvents;

    /// <summary>
    /// The name of the javascript function that gets called when we receive a messsage.
    /// </summary>
    private string m_onReceiveMessage;

    /// <summary>
    /// Object used to perform threadsafe access to the resource manager.
    /// </summary>
    [NonSerialized]
    private BrarezaResourceManager m_resMgr;





		#region Constructors

		/// <summary>
		/// Empty Constructor.
		/// </summary>
    public MessagingCtrl()
		{
      // Set the default values.
      m_useServerSideEvents = false;
      m_onReceiveMessage = string.Empty;
		}

		#endregion




    #region Properties
    public bool UseServerSideEvents
    { 
      get { return m_useServerSideEvents; }
      set { m_useServerSideEvents = value; }
    }


    public string OnReceiveMessage
    {
      get { return m_onReceiveMessage; }
      set { m_onReceiveMessage = value; }
    }
    #endregion



    #region Events
    /// <summary>
    /// Render the scripts
    /// </summary>
    /// <param name="e"></param>
    protected override void OnLoad(EventArgs e)
    {
			base.OnLoad(e);

      // Create the script that we need.
      Type type = MethodInfo.GetCurrentMethod().ReflectedType;
      // The variables block is registered before the script block so it comes first in the page
      // output.
      RenderScriptVarsBlock(ResMgr, type.FullName);
      RenderScriptBlock(ResMgr, type.FullName);

		}


    protected override void OnPreRender(EventArgs e)
    {
      // Every instance adds one element, so the array holds one name per control on the page. The
      // default adds an empty string.
      Page.ClientScript.RegisterArrayDeclaration(receiveEventArrayName, "\"" + OnReceiveMessage + "\"");
      base.OnPreRender(e);
    }
	#endregion

	#region Methods

    /// <summary>
    /// Renders the javascript code on the HTML page.
    /// The script is stored in the resource-assembly.
    /// </summary>
    /// <param name="rm"></param>
    /// <param name="typeName"></param>
    protected void RenderScriptBlock( ResourceManager rm, string typeName )
	{
      string scriptName = typeName + "_Script";
      // The resource is checked before the registration test, so a missing or empty script throws
      // even when the block is already registered.
      string script = rm.GetString( "ScriptBlock_nonlocalized" );
      if( script == null || script.Length == 0 )
        throw new InvalidOperationException( "Script resource not found" );

      if( !Page.ClientScript.IsClientScriptBlockRegistered( typeof(MessagingCtrl), scriptName ) )
      {
        Page.ClientScript.RegisterClientScriptBlock( typeof(MessagingCtrl), scriptName, script );
      }
    }

    /// <summary>
    /// Initializes the javascript variables that we use.
    /// </summary>
    /// <param name="rm"></param>
    protected void RenderScriptVarsBlock( ResourceManager rm, string typeName )
    {
      string scriptVarsName = typeName + "_ScriptVars";  
      string script = rm.GetString( "ScriptVarsBlock_nonlocalized" );
      if( script == null || script.Length == 0 )
        throw new InvalidOperationException( "ScriptVarsBlock resource not found" );

      // Placeholder {0} receives the send error text and {1} the receive error text. Literal
      // braces in the script resource must be doubled, or string.Format throws.
      script = string.Format( script, rm.GetString( "SendMessageError" ), rm.GetString( "ReceiveMessageError" ) );

      // Formatting runs on every call, but only the first registration per page is kept.
      if( !Page.ClientScript.IsClientScriptBlockRegistered( typeof(MessagingCtrl), scriptVarsName ) )
      {
        Page.ClientScript.RegisterClientScriptBlock( typeof(MessagingCtrl), scriptVarsName, script );
      }
    }
    #endregion

    /// <summary>
    /// Gets the resource manger registered with BrarezaResourceManager
    /// </summary>
    private BrarezaResourceManager ResMgr
    {
      get
      {
        // The lock ensures the manager is fetched once per control instance.
        lock (this)
        {
          if (m_resMgr == null)
            m_resMgr = BrarezaResourceManager.GetResourceManager();          
        }

        return m_resMgr;
      }
    }

  }
}
