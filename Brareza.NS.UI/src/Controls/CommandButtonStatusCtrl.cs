/*
 * Renders a table holding one server Button per CommandButton descriptor, followed by an error
 * panel and a status panel. The descriptor list survives between requests as HTML-encoded XML in a
 * hidden input named CommandButtonStatusCtrl_ConfigXml. Render writes that input through
 * toCommandButtonsListXml, and on postback CommandButtonsList reads the form value back through
 * fromCommandButtonsListXml. CreateChildControls builds the controls and wires every Button to
 * btnCommand_Click, which maps the clicked ID back to its descriptor and raises ButtonClick.
 * OnPreRender then copies descriptor settings onto the buttons, shows or hides the message panels,
 * and registers a client script built from a resource template.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.IO;
using System.Xml;

using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Composite control; as a naming container it prefixes its children's client IDs, so the fixed
    /// child IDs below stay distinct per instance.
    /// </summary>
    [ToolboxData("<{0}:CommandButtonStatusCtrl runat=server></{0}:CommandButtonStatusCtrl>"), 
    Guid("94102514-7a89-40f2-8f21-7fee106c8db5"), 
    Obsolete("Please use controls in .Net base library or Brareza.WebControls.")]
    public class CommandButtonStatusCtrl : Control, INamingContainer
    {
        #region instance members

        /// <summary>
        /// Holds only the buttons and their spacers; OnPreRender finds each button here by
        /// position.
        /// </summary>
        protected HtmlTableCell m_buttonsCell;
        protected Panel m_statusMsgPanel;
        protected Panel m_errorMsgPanel;
        protected Label m_errorLabel;
        protected Label m_statusLabel;

        /// <summary>
        /// Cached descriptor list; filled by the setter or as a side effect of parsing the posted
        /// XML, and read directly by the click handler.
        /// </summary>
        private ArrayList m_commandButtons = null;

        private string m_statusMessage = null;
        private string m_errorMessage = null;

        #endregion

        #region dynamic properties

        public ArrayList CommandButtonsList
        {
            // Returns the cached list when present; otherwise parses the posted hidden field, so
            // the first read on a postback rebuilds the descriptors from the previous response.
            get
            {
                // prevent infinite recursion
                if (m_commandButtons != null)
                    return m_commandButtons;

                // return null if no button was declared for this control
                string buttonState = Page.Request.Form["CommandButtonStatusCtrl_ConfigXml"];
                // No posted field, e.g. on a first GET request, means no buttons, and
                // CreateChildControls then skips the button cell.
                if ( buttonState == null )
                    return null;

                // Parsing assigns m_commandButtons, so every later read takes the early return
                // above.
                fromCommandButtonsListXml(buttonState);
                if (m_commandButtons == null)
                    return null;
                // Only this first parse hands back a shallow copy of the list; the descriptor
                // objects themselves are shared.
                return (ArrayList)m_commandButtons.Clone();
            }
            set 
            {
                // Stores a shallow copy and rebuilds the children at once, so the new buttons
                // exist before events and PreRender.
                m_commandButtons = (ArrayList)value.Clone();
                CreateChildControls();
            }
        }

        public string StatusMessage
        {
            get 
            {
                // An explicitly set message wins; otherwise the label text is read once and cached
                // in the field.
                if (m_statusMessage != null)
                    return m_statusMessage;
                
                EnsureChildControls();
                m_statusMessage = m_statusLabel.Text;
                return m_statusMessage;
            }
            set 
            {
                // Only stored here; OnPreRender is what shows the status panel and copies the text
                // into the label.
                m_statusMessage = value;
            }
        }

        public string ErrorMessage
        {
            get 
            {
                if (m_errorMessage != null)
                    return m_errorMessage;
                
                EnsureChildControls();
                m_errorMessage = m_errorLabel.Text;
                return m_errorMessage;
            }
            set { m_errorMessage = value; }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Replaces m_commandButtons with one descriptor per button element; empty input or XML
        /// without buttons leaves the field untouched.
        /// </summary>
        private void fromCommandButtonsListXml( string buttonState )
        {
            // bail if srcXml is null
            if (buttonState == null || buttonState == "")
                return;

            // load xml document
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities referenced by
            // the posted text.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml( buttonState );
            }
            catch( Exception ex )
            {
                // Any parse failure surfaces as this exception carrying the parser's message text.
                throw new BrireRenException("Failed to load CommandButtons Xml into Dom. " + ex.Message);
            }            

            // select button nodes
            XmlNodeList buttonNodes = xmlDoc.SelectNodes( "//buttons/button" );

            // bail if no buttons
            if (buttonNodes.Count == 0)
                return; // No buttons

            // get button info
            m_commandButtons = new ArrayList();
            CommandButton cmdButton = null;
            XmlAttribute xmlAttrib = null;
            foreach( XmlNode node in buttonNodes )
            {
                // Attributes that are missing leave the descriptor defaults: null strings and
                // enabled and visible both true.
                cmdButton = new CommandButton();

                // Col Name
                xmlAttrib = node.Attributes["id"];
                if (xmlAttrib != null)
                    cmdButton.Id = xmlAttrib.Value;
                
                // Col Name
                xmlAttrib = node.Attributes["name"];
                // The id attribute is read first, so a name only fills in Id when no id was
                // posted; e.g. name "Save As-Copy" with no id gives Id "Save_As_Copy".
                if (xmlAttrib != null)
                    cmdButton.Name = xmlAttrib.Value;

                // Col Description
                xmlAttrib = node.Attributes["description"];
                if (xmlAttrib != null)
                    cmdButton.Description = xmlAttrib.Value;

                // Col Enabled
                xmlAttrib = node.Attributes["enabled"];
                // bool.Parse accepts "True" or "False" in any case, which matches what ToString
                // writes during serialization; any other text throws FormatException.
                if (xmlAttrib != null)
                    cmdButton.bEnabled = bool.Parse(xmlAttrib.Value);

                // Col Visible
                xmlAttrib = node.Attributes["visible"];
                if (xmlAttrib != null)
                    cmdButton.bVisible = bool.Parse(xmlAttrib.Value);

                xmlAttrib = node.Attributes["width"];
                if (xmlAttrib != null)
                    cmdButton.width = xmlAttrib.Value;

                xmlAttrib = node.Attributes["clientScriptFunction"];
                if (xmlAttrib != null)
                    cmdButton.clientScriptFunction = xmlAttrib.Value;

                m_commandButtons.Add( cmdButton );
            }            
        }

        /// <summary>
        /// Produces the XML that Render places in the hidden input and that
        /// fromCommandButtonsListXml parses on the next postback.
        /// </summary>
        private string toCommandButtonsListXml()
        {
            StringWriter writer = new StringWriter();
            XmlTextWriter xmlWr = new XmlTextWriter( writer );
            xmlWr.WriteStartElement("buttons");
            
            // With no descriptors the output is just an empty buttons element, and parsing that
            // later leaves the list unset.
            if ( CommandButtonsList != null)
                foreach( CommandButton cmdButton in CommandButtonsList )
                {
                    xmlWr.WriteStartElement("button");

                    xmlWr.WriteAttributeString("id", cmdButton.Id);
                    xmlWr.WriteAttributeString("name", cmdButton.Name);
                    // Description and clientScriptFunction are omitted when null, so after a round
                    // trip they are null again and OnPreRender skips the tooltip and onclick
                    // handler.
                    if (cmdButton.Description != null)
                        xmlWr.WriteAttributeString("description", cmdButton.Description);
                    xmlWr.WriteAttributeString("enabled", cmdButton.bEnabled.ToString());
                    xmlWr.WriteAttributeString("visible", cmdButton.bVisible.ToString());
                    xmlWr.WriteAttributeString("width", cmdButton.width);
                    if (cmdButton.clientScriptFunction != null)
                        xmlWr.WriteAttributeString("clientScriptFunction", cmdButton.clientScriptFunction);

                    xmlWr.WriteEndElement();
                }

            xmlWr.WriteEndElement();

            return writer.ToString();
        }

        #endregion

        #region child controls


		/// <summary>
		/// Builds one row with an optional button cell and a message cell; it may be called again
		/// by the CommandButtonsList setter.
		/// </summary>
		protected override void CreateChildControls()
		{
            // Clearing first keeps a second call, such as one made from the setter, from adding
            // duplicate tables.
            this.Controls.Clear();

            base.CreateChildControls ();

            // build control hierarchy
            // 
            // +-Table
            // |        +-tr
            // |        |             ++
            // |build   ||button|button|
            // |up here ||      |      |
            // v        |++++++++++++++|
            //          | error  message
            //          +-tr
            //          | statusBar

            // Create Table
            HtmlTable embeddedTable = new HtmlTable();   
            embeddedTable.Width = "100%";
            this.Controls.Add(embeddedTable);

            // Create Row
            HtmlTableRow tableRow = new HtmlTableRow();
            embeddedTable.Rows.Add(tableRow);
            
            // Create Button Cell
            if (CommandButtonsList != null)
            {
                // Created only when descriptors exist; OnPreRender reads this cell whenever the
                // list is non-null.
                m_buttonsCell = new HtmlTableCell();
                tableRow.Cells.Add(m_buttonsCell);

                Button cmdButton; LiteralControl spaceText;
                foreach (CommandButton cmd in CommandButtonsList)
                {
                    // Add Button
                    cmdButton = new Button();
                    // Each descriptor adds exactly two children, a Button and then a spacer, so
                    // button k sits at index 2k.
                    m_buttonsCell.Controls.Add(cmdButton);
                    // The click handler finds the descriptor by comparing against this server ID.
                    cmdButton.ID         = cmd.Id;

                    // put some space between buttons
                    spaceText = new LiteralControl();
                    spaceText.Text = "&nbsp";
                    
                    // register for events
                    cmdButton.Click += new EventHandler(btnCommand_Click);

                    m_buttonsCell.Controls.Add(spaceText);
                }
            }
            
            // Create Message Cell
            HtmlTableCell msgCell;
            {
                // Create cell
                msgCell = new HtmlTableCell();
                tableRow.Cells.Add(msgCell);
                msgCell.Width  = "100%";
                msgCell.VAlign = "Top";

                // Create Error Panel
                m_errorMsgPanel = new Panel();
                m_errorMsgPanel.ID = "adcs_errorMessageDiv";
                m_errorMsgPanel.Attributes.Add("class", "frameErrorMessage");
                // Both panels start hidden; OnPreRender switches each one to block only when its
                // message field is set.
                m_errorMsgPanel.Style.Add("display", "none");
                msgCell.Controls.Add(m_errorMsgPanel);

                // Create Error Icon
                Image errorIcon = new Image();
                errorIcon.ImageUrl = "/Brareza/images/icnExclaim16.gif";
                m_errorMsgPanel.Controls.Add(errorIcon);

                // Create space
                LiteralControl spaceText = new LiteralControl();
                spaceText.Text = "&nbsp&nbsp";
                m_errorMsgPanel.Controls.Add(spaceText);

                // Create Error Message
                m_errorLabel = new Label();
                m_errorLabel.ID = "adcs_errorMessageLabel";
                m_errorMsgPanel.Controls.Add(m_errorLabel);


                // Create Status Panel
                m_statusMsgPanel = new Panel();
                m_statusMsgPanel.ID = "adcs_statusMessageDiv";
                m_statusMsgPanel.Attributes.Add("class", "frameStatusMessage");
                m_statusMsgPanel.Style.Add("display", "none");
                msgCell.Controls.Add(m_statusMsgPanel);

                // Create Status Icon
                Image statusIcon = new Image();
                statusIcon.ImageUrl = "/Brareza/images/icnInfo16.gif";
                m_statusMsgPanel.Controls.Add(statusIcon);

                // Create space
                spaceText = new LiteralControl();
                spaceText.Text = "&nbsp&nbsp";
                m_statusMsgPanel.Controls.Add(spaceText);

                // Create Status Message
                m_statusLabel = new Label();
                m_statusLabel.ID = "adcs_statusMessageLabel";
                m_statusMsgPanel.Controls.Add(m_statusLabel);

                // Marks the hierarchy as built so that EnsureChildControls in the message getters
                // does not rebuild it.
                ChildControlsCreated = true;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender (e);

            // register button states
            int i = 0;
            string arrButtonClientIDs = "";
            if (CommandButtonsList != null)
            {
                // Create Buttons
                Button cmdButton;
                foreach (CommandButton cmd in CommandButtonsList)
                {
                    // Steps over the spacers: the first button is at index 0, the second at 2, and
                    // so on, matching the layout from CreateChildControls.
                    cmdButton = m_buttonsCell.Controls[i] as Button;
                    
                    // Set Button Text
                    cmdButton.Text = cmd.Name;

                    if (cmd.Description != null)
                        cmdButton.ToolTip = cmd.Description;
                    
                    if (cmd.width != null)
                        cmdButton.Width = new Unit(cmd.width);

                    // Prefixing "return" lets the script's result decide whether the browser goes
                    // on with the click; e.g. "confirmDelete()" becomes onclick "return
                    // confirmDelete()".
                    if (cmd.clientScriptFunction != null)
                        cmdButton.Attributes.Add("onclick", "return " + cmd.clientScriptFunction);

                    // determine if button is enabled
                    cmdButton.Enabled = cmd.bEnabled;
                    // An invisible Button is not rendered at all, yet its descriptor still goes
                    // into the hidden XML and the ID map.
                    cmdButton.Visible = cmd.bVisible;

                    // Adds one JavaScript assignment per button; e.g. Id "Save" with ClientID
                    // "ctl0_Save" yields _arrButtonClientIds["Save"] = "ctl0_Save";, and the
                    // encoding keeps quotes in either value from ending the string.
                    arrButtonClientIDs += "_arrButtonClientIds[\"" +
                        HttpUtility.JavaScriptStringEncode(cmd.Id) + "\"] = \"" +
                        HttpUtility.JavaScriptStringEncode(cmdButton.ClientID) + "\";\n";
                        
                    i += 2;
                }
            }

            // register messages
            if (m_errorMessage != null)
            {
                // Reads the field rather than the property, so only a message that was set or
                // already fetched through the getter is displayed.
                m_errorMsgPanel.Style.Add("display", "block");
                m_errorLabel.Text = m_errorMessage;
            }
            else
            {
                // hide error msg
                m_errorMsgPanel.Style.Add("display", "none");
            }

            if (m_statusMessage != null)
            {
                m_statusMsgPanel.Style.Add("display", "block");
                m_statusLabel.Text = m_statusMessage;
            }
            else
            {
                // hide status msg
                m_statusMsgPanel.Style.Add("display", "none");
            }
	
            // Insert the client code for this control
            string[] args = {
                                  this.m_errorLabel.ClientID,
                                  this.m_statusLabel.ClientID,
                                  this.m_errorMsgPanel.ClientID,
                                  this.m_statusMsgPanel.ClientID,
                                  arrButtonClientIDs,
                                  "CommandButtonStatusCtrl_ConfigXml"
                              };            
            // The resource text is a format template whose placeholders {0} to {5} receive the
            // args in the order listed above.
            string initCode = ResMgr.GetString("CommandButtonStatusCtrl_Code_nonlocalized");
            initCode = String.Format( initCode, args );
            // The key is per type, so with several instances on one page only the first instance's
            // client IDs go into the script.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(CommandButtonStatusCtrl), "CommandButtonStatusCtrl_Code"))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(CommandButtonStatusCtrl), "CommandButtonStatusCtrl_Code", initCode);
            }
            
            base.OnPreRender( e );
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Children render first; the hidden input follows the table.
            base.Render(writer);
	
            // build button xml and html-encode it
            string controlXml = toCommandButtonsListXml();
            // Encoding keeps quotes and angle brackets in the XML from breaking the value
            // attribute, and the browser posts the decoded XML back.
            controlXml = Page.Server.HtmlEncode(controlXml);
            
            // divide html into server code / client code
            writer.WriteBeginTag("input");
            // This fixed id and name match the form key read by CommandButtonsList and the last
            // argument passed to the client script.
            writer.WriteAttribute("id", "CommandButtonStatusCtrl_ConfigXml", false);
            writer.WriteAttribute("name", "CommandButtonStatusCtrl_ConfigXml", false);
            writer.WriteAttribute("type", "hidden", false);
            writer.WriteAttribute("value", controlXml, false);
            writer.Write(HtmlTextWriter.TagRightChar);
            writer.WriteEndTag("input");
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs during postback event handling, by which point CreateChildControls has read
        /// CommandButtonsList and filled m_commandButtons.
        /// </summary>
        private void btnCommand_Click(object sender, EventArgs e)
        {
            // regognize button object
            Button cmd = sender as Button;

            CommandButtonStatusCtrlEventArgs eventArgs = null;
            foreach (CommandButton myCmd in m_commandButtons)
            {
                // If two descriptors share an Id, the later one wins; when nothing matches, no
                // event is raised.
                if (myCmd.Id == cmd.ID)
                {
                    eventArgs = new CommandButtonStatusCtrlEventArgs();
                    eventArgs.button = myCmd;
                }
            }

            // raise event
            if (eventArgs != null)
                OnButtonClick(eventArgs);
        }

        /// <summary>
        /// Invokes the subscribers with this control as sender; does nothing when there are none.
        /// </summary>
        protected void OnButtonClick( CommandButtonStatusCtrlEventArgs e )
        {
            // raise event
            if( m_buttonClick != null )
                m_buttonClick( this, e );
        }


        // event member
        private CommandButtonEventHandler m_buttonClick;

        // buttonClick
        public event CommandButtonEventHandler ButtonClick
        {
            // Synchronized accessors lock on the control instance while the delegate is combined
            // or removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_buttonClick += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_buttonClick -= value;
            }
        }

        #endregion

        #region Resource Manager

        [NonSerialized()]
        private BrarezaResourceManager m_resMgr = null;
        /// <summary>
        /// Creates the resource manager on first use, under a lock on this instance, and reuses it
        /// afterwards.
        /// </summary>
        private BrarezaResourceManager ResMgr
        {
            get
            {
                lock (this)
                {
                    if( m_resMgr == null )
                        m_resMgr = new BrarezaResourceManager(typeof( CommandButtonStatusCtrl ));
                    return m_resMgr;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Button Params that will be passed in on event callback
    /// </summary>
    [Obsolete("Please use controls in .Net base library or Brareza.WebControls.")]
    public class CommandButton
    {
        private string m_Name;
        public string Id;
        public string Description;
        public string clientScriptFunction;
        public string width;
        /// <summary>
        /// Setting Name also derives an Id when none has been set yet, so an Id assigned before
        /// Name is kept and one assigned after replaces it.
        /// </summary>
        public string Name
        {
            get{ return m_Name; }
            set
            { 
                m_Name = value; 

                // automatically set id if it is not set
                if (Id == null)
                {
                    // Spaces and hyphens become underscores, e.g. "Save As-Copy" becomes
                    // "Save_As_Copy".
                    string tempId = value.Replace(" ", "_");
                    tempId = tempId.Replace("-", "_");
                    Id = tempId;                    
                }
            }
        }
        /// <summary>
        /// Both flags default to true and are changed only when the XML carries an enabled or
        /// visible attribute.
        /// </summary>
        public bool bEnabled = true;
        public bool bVisible = true;
    }
    
    /// <summary>
    /// Event Params that will be raised on event callback
    /// </summary>
    [Obsolete("Please use controls in .Net base library or Brareza.WebControls.")]
    public class CommandButtonStatusCtrlEventArgs : EventArgs
    {
        /// <summary>
        /// The descriptor from the control's list whose Id matched the clicked Button.
        /// </summary>
        public CommandButton button;
    }

    /// <summary>
    /// Simple delegate defintion to pass in an event handler for a button being cliked
    /// </summary>
    [Obsolete("Please use controls in .Net base library or Brareza.WebControls.")]
    public delegate void CommandButtonEventHandler (object sender, CommandButtonStatusCtrlEventArgs e);
}
