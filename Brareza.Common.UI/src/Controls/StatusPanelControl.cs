/*
 * Shows error, warning and info messages as stacked panels, and lets browser script add or remove
 * messages without a round trip. The server keeps one ordered message list and saves it in view
 * state. CreateChildControls builds one div-and-table panel for each type that has messages.
 * OnPreRender writes the list as XML, plus the panel template, CSS classes and icon URLs, into
 * hidden fields named from the ClientID. The embedded script edits that XML and the page markup
 * together, and on postback LoadPostData replaces each type's messages with the posted XML, which
 * can lead to the ClientSideChanged event.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Specialized;

namespace Brareza.Common.UI.Controls
{
    /// <summary>
    /// The designer fills the {0} slot with the tag prefix when the control is dropped from the
    /// toolbox. INamingContainer makes child IDs such as ErrorDiv render as
    /// '&lt;ClientID&gt;_ErrorDiv', the form the client script builds its lookups from.
    /// IPostBackDataHandler is what lets LoadPostData read the hidden XML field on postback.
    /// </summary>
    [ToolboxData("<{0}:StatusPanelControl runat=\"server\"></{0}:StatusPanelControl>")]
    public class StatusPanelControl : WebControl, INamingContainer, IPostBackDataHandler
    {
        #region Class Constants

        /// <summary>
        /// Placeholder for the info text cell, used only at design time when the list is empty, so
        /// the panel has visible content in the designer. The run-time branch of
        /// CreateChildControls never writes it.
        /// </summary>
        private static readonly string DEFAULT_TEXT = "status text here";
        /// <summary>
        /// Concatenated into m_msgPanelTemplate when each instance's field initializers run, so
        /// client-built tables get an inline border style with the value current at that moment.
        /// The server-built tables in CreateChildControls do not read it.
        /// </summary>
        private static int TABLE_BORDER_SIZE = 0;

        #endregion

        #region Member Variables

        /// <summary>
        /// Holds every message of all three types in one list, in insertion order. GetAllMessages
        /// and Count(StatusType) filter it for each type. It is the only server-side source for the
        /// rendered panels, the view state array and the hidden XML, and LoadPostData rewrites it
        /// type by type from the browser's copy.
        /// </summary>
        private List<StatusPanelMessage> m_messages;
        /// <summary>
        /// The script's constructor, StatusPanelControl(clientId), parses the hidden
        /// '&lt;clientId&gt;_xml' field into an XML document, through MSXML where ActiveXObject
        /// exists and DOMParser otherwise. A selectNodes shim makes both document kinds answer the
        /// same XPath calls. AddMessage and RemoveAllMessages change that document and the panel
        /// markup together, then serialize the document back into the hidden field that
        /// LoadPostData reads. ConstructTypePanel fills the markers of the '_template' field from
        /// the per-type hidden fields and inserts each panel so that the order stays error,
        /// warning, info.
        /// </summary>
        protected readonly string m_clientSideScripts = @"
            /*** Client-side functions for the StatusPanelControl control ***/

            // Create function selectNodes
            if( document.implementation.hasFeature('XPath', '3.0') )
            {
                XMLDocument.prototype.selectNodes = function(cXPathString, xNode)
                {
                    if( !xNode ) 
                    {
                        xNode = this;
                    }

                    var defaultNS = this.defaultNS;

                    var aItems = this.evaluate(cXPathString, xNode,
                    {
                        normalResolver:
                            this.createNSResolver(this.documentElement),
                            lookupNamespaceURI : function (prefix) 
                            {
                                switch (prefix) 
                                {
                                    case 'dflt':
                                        return defaultNS;
                                    default:
                                        return this.normalResolver.lookupNamespaceURI(prefix);
                                }
                            }
                    },XPathResult.ORDERED_NODE_SNAPSHOT_TYPE,null);

                    var aResult = [];
                    for( var i = 0; i < aItems.snapshotLength; i++)
                    {
                        aResult[i] =  aItems.snapshotItem(i);
                    }
                    return aResult;
                }

                Element.prototype.selectNodes = function(cXPathString)
                {
                    if(this.ownerDocument.selectNodes)
                    {
                        return this.ownerDocument.selectNodes(cXPathString, this);
                    }
                    else
                    {
                        throw 'For XML Elements Only';
                    }
                }

                /* set the SelectionNamespaces property the same for NN or IE: */
                XMLDocument.prototype.setProperty = function(p,v)
                {
                    if(p=='SelectionNamespaces' && v.indexOf('xmlns:dflt')==0)
                    {
                        this.defaultNS = v.replace(/^.*=\'(.+)\'/,'$1');
                    }
                }

                    XMLDocument.prototype.defaultNS;

            }


            function StatusPanelControl(clientId)
            {

                // Verify a SectionHeadingCtrl control with the specified clientId exists,
                // if not, abort the creation of this object
                if (clientId == null || clientId == '')
                {
                    throw new Error('Error: Unable to create the StatusPanelControl object. The clientId parameter must be specified.');
                }
                this.clientId = clientId;

                this.oXml = document.getElementById(clientId + '_xml');
                if (this.oXml == null)
                {
                    throw new Error('Error: Unable to create the StatusPanelControl object. The StatusPanelControl object with the specified clientId cannot be found.');
                }

                if (window.ActiveXObject) // ie
                {
                    this.oControlStatusDoc = new ActiveXObject('MSXML.DOMDocument');
                    if(!this.oControlStatusDoc.loadXML(this.oXml.value))
			        {
				        throw new Error('Error: Unable to create the StatusPanelControl object. An error occurred loading the XML storage of the control state');
			        }
                }
                else // firefox
                {
                    var parser = new DOMParser();
                    this.oControlStatusDoc = parser.parseFromString(this.oXml.value, 'application/xml');
                }
        	    
            }

            // Function:
            //      AddMessage(string message, string type)
            // Summary:
            //      Add a message of a specific message text and type onto the StatusPanelControl.
            StatusPanelControl.prototype.AddMessage = function(message, type)
            {
                // Determine the type of message
                var typeStrStandardCase;
                var typeStrlowerCase;
                if (type.toUpperCase() == 'ERROR')
                {
                    typeStrStandardCase = 'Error';
                    typeStrlowerCase = 'error';
                }
                else if (type.toUpperCase() == 'WARNING')
                {
                    typeStrStandardCase = 'Warning';
                    typeStrlowerCase = 'warning';
                }
                else if (type.toUpperCase() == 'INFO')
                {
                    typeStrStandardCase = 'Info';
                    typeStrlowerCase = 'info';
                }
                else
                {
                    throw new Error('Invalid parameter found - type.');
                }

                // Add new message into the control's status XML
                var typeNode = this.oControlStatusDoc.documentElement.selectNodes(typeStrlowerCase)[0];
                var newNode = this.oControlStatusDoc.createElement('message');
                typeNode.appendChild(newNode);
                
                if (document.implementation) // firefox
                {
                    newNode.appendChild(this.oControlStatusDoc.createTextNode(message));
                }
                else // ie
                {
                    newNode.text = message;
                }


                // Manipulate the DOM
                if (document.getElementById(this.clientId) != null)
                {
                    // Get the TD element for the new message type
                    var typeTextTdElem = document.getElementById(this.clientId + '_' + typeStrStandardCase + '_Text');
                    if (typeTextTdElem != null)
                    {

                        AddMessageToTdElemText(typeTextTdElem, message, document.getElementById(this.clientId + '_' + typeStrStandardCase + 'TextCss').value);
                    }
                    else
                    {
                        this.ConstructTypePanel(type);

                        typeTextTdElem = document.getElementById(this.clientId + '_' + typeStrStandardCase + '_Text');
                        AddMessageToTdElemText(typeTextTdElem, message, document.getElementById(this.clientId + '_' + typeStrStandardCase + 'TextCss').value);
                    }
                }

                // Write changes to the hidden control status field
                if (this.oControlStatusDoc.xml != null)
                {
                    this.oXml.value = this.oControlStatusDoc.xml;
                }
                else
                {
                    this.oXml.value = new XMLSerializer().serializeToString(this.oControlStatusDoc);
                }
            }

            // Function:
            //      ConstructTypePanel(string type)
            // Summary:
            //      Construct a type panel HTML table into the StatusPanelControl according to its type.
            StatusPanelControl.prototype.ConstructTypePanel = function(type)
            {
                // Determine the type of message
                var typeStrStandardCase;
                var typeStrlowerCase;
                if (type.toUpperCase() == 'ERROR')
                {
                    typeStrStandardCase = 'Error';
                    typeStrlowerCase = 'error';
                }
                else if (type.toUpperCase() == 'WARNING')
                {
                    typeStrStandardCase = 'Warning';
                    typeStrlowerCase = 'warning';
                }
                else if (type.toUpperCase() == 'INFO')
                {
                    typeStrStandardCase = 'Info';
                    typeStrlowerCase = 'info';
                }
                else
                {
                    throw new Error('Invalid parameter found - type.');
                }

                var controlRoot = document.getElementById(this.clientId);
                var template = document.getElementById(this.clientId + '_template').value;
                var tempNode = document.createElement('temp');

                // fill in blanks in template
                template = replaceAll(template, '<0>', this.clientId + '_' + typeStrStandardCase);
                template = replaceAll(template, '<3>', this.clientId + '_' + typeStrStandardCase + '_Text');
                if (type.toUpperCase() == 'ERROR')
                {
                    template = replaceAll(template, '<1>', document.getElementById(this.clientId + '_ErrorTableCss').value);
                    template = replaceAll(template, '<2>', document.getElementById(this.clientId + '_ErrorIconUrl').value);
                    template = replaceAll(template, '<4>', document.getElementById(this.clientId + '_ErrorTextCss').value);
                }
                else if (type.toUpperCase() == 'WARNING')
                {
                    template = replaceAll(template, '<1>', document.getElementById(this.clientId + '_WarningTableCss').value);
                    template = replaceAll(template, '<2>', document.getElementById(this.clientId + '_WarningIconUrl').value);
                    template = replaceAll(template, '<4>', document.getElementById(this.clientId + '_WarningTextCss').value);
                }
                else if (type.toUpperCase() == 'INFO')
                {
                    template = replaceAll(template, '<1>', document.getElementById(this.clientId + '_InfoTableCss').value);
                    template = replaceAll(template, '<2>', document.getElementById(this.clientId + '_InfoIconUrl').value);
                    template = replaceAll(template, '<4>', document.getElementById(this.clientId + '_InfoTextCss').value);
                }

                controlRoot.style.display = 'inline-block';
                // Firefox doesn't yet support 'inline-block', so use 'inline' instead.
                if (controlRoot.style.display != 'inline-block')
                {
                    controlRoot.style.display = 'inline';
                }

                tempNode.innerHTML = template;
                var newDivPanel = tempNode.childNodes[0];

                // Look for where to add the new table (Table order is 'error', then 'warning', then 'info')
                var errNode = document.getElementById(this.clientId + '_ErrorDiv');
                var warningNode = document.getElementById(this.clientId + '_WarningDiv');
                var infoNode = document.getElementById(this.clientId + '_InfoDiv');

                if (type.toUpperCase() == 'ERROR')
                {
                    if (warningNode != null)
                    {
                        controlRoot.insertBefore(newDivPanel, warningNode);
                    }
                    else if (infoNode != null)
                    {
                        controlRoot.insertBefore(newDivPanel, infoNode);
                    }
                    else
                    {
                        controlRoot.innerHTML = template;
                    }
                }
                else if (type.toUpperCase() == 'WARNING')
                {
                    if (infoNode != null)
                    {
                        controlRoot.insertBefore(newDivPanel, infoNode);
                    }
                    else
                    {
                        controlRoot.appendChild(newDivPanel);
                    }
                }
                else if (type.toUpperCase() == 'INFO')
                {
                    controlRoot.appendChild(newDivPanel);
                }

                // loop through all Div's and re-style them
                for(i=0; i < controlRoot.childNodes.lenght; i++)
                {
                    controlRoot.childNodes[i].style.width = newDivPanel.style.width;
                }
            }

            // Function:
            //      RemoveAllMessages()
            //      RemoveAllMessages(string message, string type)
            // Summary:
            //      Remove all messages of a specific type and message text from the StatusPanelControl.
            //      If no type and text is specified, all messages within the control will be removed.
            StatusPanelControl.prototype.RemoveAllMessages = function(message, type)
            {
                // if type and message is not defined, clear all messages
                if (type == null && message == null)
                {
                    var ctrlRoot = document.getElementById(this.clientId);
                    for(i=0; i < ctrlRoot.childNodes.length; i++)
                    {
                        ctrlRoot.removeChild(ctrlRoot.childNodes[i]);
                        i--;
                    }
                    ctrlRoot.style.display = 'none';

                    // Clean up control status XML
                    var typeNode;

                    typeNode = this.oControlStatusDoc.documentElement.selectNodes('error')[0];
                    while(typeNode.childNodes.length != 0)
                    {
                        typeNode.removeChild(typeNode.childNodes[i]);
                    }
                    typeNode = this.oControlStatusDoc.documentElement.selectNodes('warning')[0];
                    while(typeNode.childNodes.length != 0)
                    {
                        typeNode.removeChild(typeNode.childNodes[i]);
                    }
                    typeNode = this.oControlStatusDoc.documentElement.selectNodes('info')[0];
                    while(typeNode.childNodes.length != 0)
                    {
                        typeNode.removeChild(typeNode.childNodes[i]);
                    }

                    return;
                }

                // Determine the type of message
                var typeStrStandardCase;
                var typeStrlowerCase;
                if (type.toUpperCase() == 'ERROR')
                {
                    typeStrStandardCase = 'Error';
                    typeStrlowerCase = 'error';
                }
                else if (type.toUpperCase() == 'WARNING')
                {
                    typeStrStandardCase = 'Warning';
                    typeStrlowerCase = 'warning';
                }
                else if (type.toUpperCase() == 'INFO')
                {
                    typeStrStandardCase = 'Info';
                    typeStrlowerCase = 'info';
                }
                else
                {
                    throw new Error('Invalid parameter found - type.');
                }

                var removed = false;

                // Manipulate the DOM
                var typeNode = document.getElementById(this.clientId + '_' + typeStrStandardCase + '_Text');
               
                if (typeNode == null)
                {
                    removed = false;
                }
                else
                {
                    // if only one message under the specific message type, remove the entire table
                    if (typeNode.childNodes[0].nodeName == '#text')
                    {
                        if (rightTrim(typeNode.childNodes[0].nodeValue) == message)
                        {
                            var controlRoot = document.getElementById(this.clientId);
                            controlRoot.removeChild(document.getElementById(this.clientId + '_' + typeStrStandardCase + 'Div'));
                            removed = true;
                        }
                    }
                    else
                    {
                        var listNode = typeNode.firstChild;
                        for(i=0; i < listNode.childNodes.length; i++)
                        {
                            var currNode = listNode.childNodes[i];
                            
                            // Only deal with <li> nodes, delete all other nodes found
                            if (currNode.nodeName.toLowerCase() == 'li')
                            {
                                if (rightTrim(currNode.childNodes[0].nodeValue) == message)
                                {
                                    listNode.removeChild(listNode.childNodes[i]);
                                    i--;
                                    removed = true;
                                }
                            }
                            else // this is needed since Firefox treats spaces inbetween <li> nodes as text nodes
                            {
                                listNode.removeChild(currNode);
                                i--;
                            }
                        }

                        // If only one message left within list, remove <ul> element
                        if (listNode.childNodes.length == 1)
                        {
                            var msg = listNode.childNodes[0].firstChild.nodeValue;

                            typeNode.removeChild(listNode);
                            typeNode.appendChild(document.createTextNode(msg));
                        }

                        // If there are no messages left after the removal, remove the whole panel.
                        if (listNode.childNodes.length == 0)
                        {
                            var controlRoot = document.getElementById(this.clientId);
                            controlRoot.removeChild(document.getElementById(this.clientId + '_' + typeStrStandardCase + 'Div'));
                        }
                    }
                }
                
                // Remove new message into the control's status XML
                if (removed == true)
                {
                    var typeNode = this.oControlStatusDoc.documentElement.selectNodes(typeStrlowerCase)[0];
                    var typeMsgNodes = typeNode.selectNodes('message');

                    for(i=0; i < typeMsgNodes.length; i++)
                    {
                        var currNode = typeMsgNodes[i];
                        if (currNode.text != null)
                        {
                            if (currNode.text == message)
                            {
                                typeNode.removeChild(currNode);
                            }
                        }
                        else
                        {
                            if (currNode.textContent == message)
                            {
                                typeNode.removeChild(currNode);
                            }
                        }
                    }
                }

                // If there is no messages, hide the control's <span>.
                var ctrlElem = document.getElementById(this.clientId);
                if (ctrlElem.childNodes.length == 0)
                {
                    ctrlElem.style.display = 'none';
                }

                if (this.oControlStatusDoc.xml != null)
                {
                    this.oXml.value = this.oControlStatusDoc.xml;
                }
                else
                {
                    this.oXml.value = new XMLSerializer().serializeToString(this.oControlStatusDoc);
                }
            }

            // Function:
            //      Count(string type)
            // Summary:
            //      Returns the number of displayed messages for a particular message type within the control.
            StatusPanelControl.prototype.Count = function(type)
            {
                var typeNode = this.oControlStatusDoc.documentElement.selectNodes(type.toLowerCase())[0];
                return typeNode.selectNodes('message').length;
            }

            // Function:
            //      AddMessageToTdElemText(Node tdElem, string s, string cssStyle)
            // Summary:
            //      Add a string to the TD html element within the StatusPanelControl.
            function AddMessageToTdElemText(tdElem, s, cssStyle)
            {
                if (tdElem.childNodes.length == 0 && tdElem.innerHTML == '')
                {
                    tdElem.appendChild(document.createTextNode(s));
                }
                else if (tdElem.childNodes.length == 1 && tdElem.childNodes[0].nodeName == '#text')
                {
                    // Clear previous text
                    var originalText = tdElem.childNodes[0].nodeValue;
                    tdElem.removeChild(tdElem.childNodes[0]);

                    // Add in 'ul' element
                    var listElem = document.createElement('ul');
                    listElem.setAttribute('style', 'list-style-position:outside; margin-top:0; margin-bottom:0;');
                    listElem.style.listStylePosition = 'outside'; // IE hack
                    listElem.style.marginTop = 0; // IE hack
                    listElem.style.marginBottom = 0; // IE hack
                    tdElem.appendChild(listElem);

                    // Add original text back to list first
                    var liElem = document.createElement('li');
                    liElem.setAttribute('class', cssStyle);
                    liElem.className = cssStyle; // IE hack, IE doesn't apply css style onto new elements in DOM.
                    liElem.setAttribute('style', 'margin:0 0 0 -20');
                    liElem.style.margin = '0 0 0 -20'; // IE hack
                    liElem.appendChild(document.createTextNode(originalText));

                    listElem.appendChild(liElem);

                    // Add new message to list
                    var liElem2 = document.createElement('li');
                    liElem2.setAttribute('class', cssStyle);
                    liElem2.className = cssStyle; // IE hack
                    liElem2.setAttribute('style', 'margin:0 0 0 -20');
                    liElem2.style.margin = '0 0 0 -20'; // IE hack
                    liElem2.appendChild(document.createTextNode(s));

                    listElem.appendChild(liElem2);
                }
                else
                {
                    var listElem = tdElem.childNodes[0];

                    // Add new message to list
                    var liElem = document.createElement('li');
                    liElem.setAttribute('class', cssStyle);
                    liElem.className = cssStyle; // IE hack
                    liElem.setAttribute('style', 'margin:0 0 0 -20');
                    liElem.style.margin = '0 0 0 -20'; // IE hack
                    liElem.appendChild(document.createTextNode(s));

                    listElem.appendChild(liElem);
                }
            }

            // Function:
            //      replaceAll(string str, string from, string to)
            // Summary:
            //      Replace all instance of the string 'from' with the string 'to' within 'str'.
            function replaceAll( str, from, to )
            {
                var idx = str.indexOf( from );

                while ( idx > -1 ) {
                    str = str.replace( from, to );
                    idx = str.indexOf( from );
                }

                return str;
            }

            // Function:
            //      rightTrim(string s)
            // Summary:
            //      Replace all instance of the string 'from' with the string 'to' within 'str'.
            function rightTrim(s)
            {
                while (s.substring(s.length-1, s.length) == ' ')
                {
                    s = s.substring(0,s.length-1);
                }
                return s;
            }

            /*** End client-side functions for the SectionHeadingCtrl control ***/
        ";
        /// <summary>
        /// Markers &lt;0&gt; to &lt;4&gt; stand for the panel id prefix, table CSS class, icon URL,
        /// text cell id and text CSS class, filled in by the client script's ConstructTypePanel.
        /// The {0} and {1} slots take Height and Width through string.Format in OnPreRender, so any
        /// literal brace added here must be doubled.
        /// </summary>
        private readonly string m_msgPanelTemplate = @"<div id=""<0>Div"" class=""<1>"" style=""display:block; height:{0}; width:{1}"">
            <table id=""<0>"" style=""border:" + TABLE_BORDER_SIZE + @""" cellspacing=""0"" cellpadding=""0"">
			    <tr valign=""middle"">
				    <td style=""width:1%"">
					    <img src=""<2>"" style=""border:0"" />
				    </td>
				    <td id=""<3>"" class=""<4>"" style=""display:block; width:99%"" valign=""middle""></td>
			    </tr>
		    </table>
        </div>";
        /// <summary>
        /// Defaults for the per-type icons, table classes and text classes. Each matches the
        /// DefaultValue attribute on its property, and the designer uses that attribute to decide
        /// whether to persist a value, so changing a default here means changing the attribute too.
        /// These are plain fields, not view state, so a value set in code on one request is not
        /// kept for the next.
        /// </summary>
        private string m_errorIconUrl = "/Brareza/images/icnExclaimAnimated.gif";
        private string m_warningIconUrl = "/Brareza/images/icnExclaim16.gif";
        private string m_infoIconUrl = "/Brareza/images/icnInfo16.gif";
        /// <summary>
        /// Table classes go on the outer div of each panel: on the server through CssClass in
        /// CreateChildControls, and in the browser through the '&lt;1&gt;' marker of the client
        /// template.
        /// </summary>
        private string m_errorTableCSS = "frameErrorMessage";
        private string m_warningTableCSS = "frameWarningMessage";
        private string m_infoTableCSS = "frameStatusMessage";
        /// <summary>
        /// Text classes go on the text cell and on every &lt;li&gt; that the server or the client
        /// script creates, so a list item looks the same whichever side added it.
        /// </summary>
        private string m_errorCellTextCSS = "err";
        private string m_warningCellTextCSS = "warn";
        private string m_infoCellTextCSS = "status";

        #endregion

        #region Constructors

        /// <summary>
        /// Height stays Unit.Empty, which formats as an empty string. The client template then gets
        /// 'height:' with no value, and the server panels get no height unless one is set.
        /// </summary>
        public StatusPanelControl()
        {
            // Created before anything else runs, so LoadViewState, LoadPostData and the add
            // methods can append to it without a null check.
            m_messages = new List<StatusPanelMessage>();

            // The default width of 90 percent is applied to every type panel and copied into the
            // client template.
            this.Height = Unit.Empty;
            this.Width = Unit.Percentage(90);
        }

        /// <summary>
        /// Starts the control with one message already in the list.
        /// </summary>
        protected StatusPanelControl(string message, StatusType type)
            : this()
        {
            // For derived controls. The message goes through the same StatusPanelMessage
            // constructor that AddMesssage uses, so it is stored unencoded like any other message.
            m_messages.Add(new StatusPanelMessage(message, type));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each setter in this group rejects null with an ArgumentNullException that names the
        /// property. An empty string is accepted and passed on unchanged, both to the server-built
        /// panels and to the hidden field OnPreRender writes for the client template.
        /// </summary>
        [Category("Appearance"), Description("The URL to the icon used in the error message panel."), DefaultValue("/Brareza/images/icnExclaimAnimated.gif")]
        public string ErrorIconUrl
        {
            get
            {
                return m_errorIconUrl;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ErrorIconUrl", "Unable to set the property 'ErrorIconUrl'. It cannot have a value of null.");
                }
                m_errorIconUrl = value;
            }
        }

        /// <summary>
        /// Used for the warning panel's image in CreateChildControls. Through the '_WarningIconUrl'
        /// hidden field it also fills the '&lt;2&gt;' marker in panels the client script builds.
        /// </summary>
        [Category("Appearance"), Description("The URL to the icon used in the warning message panel."), DefaultValue("/Brareza/images/icnExclaim16.gif")]
        public string WarningIconUrl
        {
            get
            { 
                return m_warningIconUrl; 
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("WarningIconUrl", "Unable to set the property 'WarningIconUrl'. It cannot have a value of null.");
                }
                m_warningIconUrl = value;
            }
        }

        /// <summary>
        /// Also used for the image of the design-time placeholder panel, so the designer shows this
        /// icon even when there are no messages.
        /// </summary>
        [Category("Appearance"), Description("The URL to the icon used in the info message panel."), DefaultValue("/Brareza/images/icnInfo16.gif")]
        public string InfoIconUrl
        {
            get
            {
                return m_infoIconUrl;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("InfoIconUrl", "Unable to set the property 'InfoIconUrl'. It cannot have a value of null.");
                }
                m_infoIconUrl = value;
            }
        }

        /// <summary>
        /// Set as the CssClass of the error panel's outer div, not of the table inside it; the
        /// client template puts the same value on its div.
        /// </summary>
        [Category("Appearance"), Description("The CSS class used to render the error message panel's HTML table."), DefaultValue("frameErrorMessage")]
        public string ErrorTableCssClass
        {
            get
            {
                return m_errorTableCSS;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ErrorTableCssClass", "Unable to set the property 'ErrorTableCssClass'. It cannot have a value of null.");
                }
                m_errorTableCSS = value;
            }
        }

        /// <summary>
        /// Read once per render for the warning div, and written to
        /// '&lt;ClientID&gt;_WarningTableCss' for the client.
        /// </summary>
        [Category("Appearance"), Description("The CSS class used to render the warning message panel's HTML table."), DefaultValue("frameWarningMessage")]
        public string WarningTableCssClass
        {
            get
            {
                return m_warningTableCSS;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("WarningTableCssClass", "Unable to set the property 'WarningTableCssClass'. It cannot have a value of null.");
                }
                m_warningTableCSS = value;
            }
        }

        [Category("Appearance"), Description("The CSS class used to render the info message panel's HTML table."), DefaultValue("frameStatusMessage")]
        public string InfoTableCssClass
        {
            get
            {
                return m_infoTableCSS;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("InfoTableCssClass", "Unable to set the property 'InfoTableCssClass'. It cannot have a value of null.");
                }
                m_infoTableCSS = value;
            }
        }

        /// <summary>
        /// Read when the error text cell is built and read again when its list is generated,
        /// because GenerateLiteralFromMessages receives the cell's CssClass. The cell and its
        /// &lt;li&gt; items therefore always share this class.
        /// </summary>
        [Category("Appearance"), Description("The CSS class used to render the info message panel's message text."), DefaultValue("err")]
        public string ErrorTextCssClass
        {
            get
            {
                return m_errorCellTextCSS;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ErrorTextCssClass", "Unable to set the property 'ErrorTextCssClass'. It cannot have a value of null.");
                }
                m_errorCellTextCSS = value;
            }
        }

        [Category("Appearance"), Description("The CSS class used to render the info message panel's message text."), DefaultValue("warn")]
        public string WarningTextCssClass
        {
            get
            {
                return m_warningCellTextCSS;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("WarningTextCssClass", "Unable to set the property 'WarningTextCssClass'. It cannot have a value of null.");
                }
                m_warningCellTextCSS = value;
            }
        }

        /// <summary>
        /// Also used for the design-time placeholder cell, so its look in the designer follows this
        /// value.
        /// </summary>
        [Category("Appearance"), Description("The CSS class used to render the info message panel's message text."), DefaultValue("status")]
        public string InfoTextCssClass
        {
            get
            {
                return m_infoCellTextCSS;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("InfoTextCssClass", "Unable to set the property 'InfoTextCssClass'. It cannot have a value of null.");
                }
                m_infoCellTextCSS = value;
            }
        }

        /// <summary>
        /// Passes straight through to WebControl. The class is written on the outer element only
        /// when base.Render runs, so the hidden empty span written for a control with no messages
        /// has no class.
        /// </summary>
        public override string CssClass
        {
            get
            {
                return base.CssClass;
            }
            set
            {
                base.CssClass = value;
            }
        }

        protected string ClientCtrlStateFieldName
        {
            // With ClientID 'ctl00_Status' the field is named 'ctl00_Status_xml'. The client
            // constructor gets the same name by appending '_xml' to the id it is given, and
            // LoadPostData reads it from the posted form.
            get { return this.ClientID + "_xml"; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Registers for postback on every request, so LoadPostData runs even when the page has no
        /// other reason to call it, and changes made in the browser are always read back.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Runs before the Page null check below and dereferences this.Page inside, so the
            // control must already be on a page when Init fires.
            RegisterControlClientSideScripts();

            // Register for postback when used.
            if (this.Page != null)
            {
                this.Page.RegisterRequiresPostBack(this);
            }

            // Called last, so Init handlers attached to this control run after the script and
            // postback registration are done.
            base.OnInit(e);
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// The saved state is an object array: slot 0 holds the base view state and slots 1..n hold
        /// one entry per message in list order. With 2 messages the array length is 3.
        /// LoadViewState reads it back in this exact layout.
        /// </summary>
        protected override Object SaveViewState()
        {
            // With no messages the array has length 1 and holds only the base state, which
            // LoadViewState's loop then skips.
            object[] state = new object[1 + m_messages.Count];
            state[0] = base.SaveViewState();

            for (int i = 0; i < m_messages.Count; i++)
            {
                // Each entry comes from StatusPanelMessage.ToViewState and is read back by the
                // StatusPanelMessage(object[]) constructor in LoadViewState, so both must keep the
                // same shape.
                state[i + 1] = m_messages[i].ToViewState();
            }

            return state;
        }

        /// <summary>
        /// Messages are appended rather than replacing the list, and the list starts empty from the
        /// constructor, so the restored order matches the saved order.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            // The cast assumes the array layout written by SaveViewState; a saved object of any
            // other type throws InvalidCastException.
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);

            // Starting at 1 skips the base state slot. For example, a 3-slot array restores two
            // messages, from indexes 1 and 2.
            for (int i = 1; i < state.Length; i++)
            {
                m_messages.Add(new StatusPanelMessage((object[])state[i]));
            }
        }

        /// <summary>
        /// With no messages, only an empty hidden span carrying the client id is written. The
        /// client script needs an element with that id to insert panels into and to show again.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Count() covers all three types, so one message of any type is enough to render the
            // panels. In the designer the base path is always taken, so the placeholder panel from
            // CreateChildControls shows.
            if (this.Count() == 0 && !DesignMode)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
                // The span is hidden but still present. ConstructTypePanel switches its display to
                // 'inline-block', or to 'inline' as a fallback, when it inserts the first panel.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                // For the default Unit.Empty, Height.ToString() is an empty string; Width defaults
                // to 90%.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString());
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.RenderEndTag();
            }
            else
            {
                // WebControl's render writes the outer tag with the control's id, style and class,
                // then the child panels built in CreateChildControls.
                base.Render(writer);
            }
        }

        /// <summary>
        /// Child panels are built in the fixed order error, warning, info, which is the same order
        /// the client script keeps when it inserts panels. A type with no messages gets no panel at
        /// all.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clean up previously added WebControls
            Controls.Clear();

            // Runs after Controls.Clear(), so a repeated call never doubles the panels.
            base.CreateChildControls();

            // Handle rendering while in design time
            if (this.DesignMode && this.Count() == 0)
            {
                // Design-time placeholder: one info panel with the placeholder text. It is built
                // like the run-time info panel, but its width is also written as an inline style.
                WebControl InfoDiv = new WebControl(HtmlTextWriterTag.Div);
                {
                    InfoDiv.ID = "InfoDiv";
                    InfoDiv.Height = this.Height;
                    InfoDiv.Width = this.Width;
                    InfoDiv.CssClass = this.InfoTableCssClass;
                    InfoDiv.Style.Add(HtmlTextWriterStyle.Display, "block");
                    InfoDiv.Style.Add(HtmlTextWriterStyle.Width, this.Width.ToString());

                    Table InfoTable = new Table();
                    InfoDiv.Controls.Add(InfoTable);
                    {
                        InfoTable.ID = "Info";
                        InfoTable.Attributes.Add("cellspacing", "0");
                        InfoTable.Attributes.Add("cellpadding", "0");

                        TableRow InfoTableRow = new TableRow();
                        InfoTable.Rows.Add(InfoTableRow);
                        {
                            TableCell InfoTableCellIcon = new TableCell();
                            InfoTableRow.Cells.Add(InfoTableCellIcon);
                            {
                                InfoTableCellIcon.Width = Unit.Percentage(1);
                                InfoTableCellIcon.VerticalAlign = VerticalAlign.Middle;
                                Image InfoImg = new Image();
                                {
                                    InfoImg.ImageUrl = InfoIconUrl;
                                    InfoImg.BorderWidth = Unit.Pixel(0);
                                    InfoTableCellIcon.Controls.Add(InfoImg);
                                }
                            }

                            TableCell InfoTableCellText = new TableCell();
                            InfoTableRow.Cells.Add(InfoTableCellText);
                            {
                                InfoTableCellText.ID = "Info_Text";
                                InfoTableCellText.Width = Unit.Percentage(99);
                                InfoTableCellText.Height = Unit.Empty;
                                InfoTableCellText.VerticalAlign = VerticalAlign.Middle;
                                InfoTableCellText.CssClass = this.InfoTextCssClass;
                                // DEFAULT_TEXT is a fixed string, so it is assigned without the
                                // HtmlEncode used for message text further down.
                                InfoTableCellText.Text = DEFAULT_TEXT;
                            }
                        }
                    }
                    this.Controls.Add(InfoDiv);
                }
            }
            else
            {
                // Example: with the list E1, I1, E2, this yields 2, so the error panel holds E1
                // and E2 as a list, and the info panel later holds I1 as plain text.
                int numErrorMessages = this.Count(StatusType.Error);
                if (numErrorMessages != 0)
                {
                    WebControl ErrorDiv = new WebControl(HtmlTextWriterTag.Div);
                    {
                        // Inside this naming container the ID renders as '<ClientID>_ErrorDiv'.
                        // That is the id the client's ConstructTypePanel and RemoveAllMessages
                        // look up to place or remove the error panel.
                        ErrorDiv.ID = "ErrorDiv";
                        ErrorDiv.Height = this.Height;
                        ErrorDiv.Width = this.Width;
                        ErrorDiv.CssClass = this.ErrorTableCssClass;
                        ErrorDiv.Style.Add(HtmlTextWriterStyle.Display, "block");

                        Table ErrorTable = new Table();
                        ErrorDiv.Controls.Add(ErrorTable);
                        {
                            // Renders as '<ClientID>_Error', the same id the client template gives
                            // its table through the '<0>' marker.
                            ErrorTable.ID = "Error";
                            ErrorTable.Attributes.Add("cellspacing", "0");
                            ErrorTable.Attributes.Add("cellpadding", "0");

                            TableRow ErrorTableRow = new TableRow();
                            ErrorTable.Rows.Add(ErrorTableRow);
                            {
                                TableCell ErrorTableCellIcon = new TableCell();
                                ErrorTableRow.Cells.Add(ErrorTableCellIcon);
                                {
                                    ErrorTableCellIcon.Width = Unit.Percentage(1);
                                    ErrorTableCellIcon.VerticalAlign = VerticalAlign.Middle;
                                    Image ErrorImg = new Image();
                                    {
                                        ErrorImg.ImageUrl = ErrorIconUrl;
                                        ErrorImg.BorderWidth = Unit.Pixel(0);
                                        ErrorTableCellIcon.Controls.Add(ErrorImg);
                                    }
                                }

                                TableCell ErrorTableCellText = new TableCell();
                                ErrorTableRow.Cells.Add(ErrorTableCellText);
                                {
                                    // Renders as '<ClientID>_Error_Text', the cell the client's
                                    // AddMessage appends to and its RemoveAllMessages reads, so
                                    // this ID and its spelling must stay as they are.
                                    ErrorTableCellText.ID = "Error_Text";
                                    ErrorTableCellText.Width = Unit.Percentage(99);
                                    ErrorTableCellText.Height = Unit.Empty;
                                    ErrorTableCellText.VerticalAlign = VerticalAlign.Middle;
                                    ErrorTableCellText.CssClass = this.ErrorTextCssClass;

                                    ReadOnlyCollection<StatusPanelMessage> messages = GetAllMessages(StatusType.Error);
                                    // A single message is written as encoded plain text, and two
                                    // or more become a list. The client script uses this same
                                    // shape, a lone text node or a <ul> of <li>, to tell how many
                                    // messages a cell holds.
                                    if (messages.Count == 1)
                                    {
                                        // HtmlEncode makes markup in a message show as text. The
                                        // result is a single text node, the shape the client
                                        // treats as a one-message panel.
                                        ErrorTableCellText.Text = HttpUtility.HtmlEncode(messages[0].Message);
                                    }
                                    else
                                    {
                                        // Reached only with two or more messages, because
                                        // numErrorMessages is nonzero to get here.
                                        LiteralControl literals = GenerateLiteralFromMessages(messages, ErrorTableCellText.CssClass);
                                        ErrorTableCellText.Controls.Add(literals);
                                    }
                                }
                            }
                        }

                        // The panel joins the tree only after its contents are built, and only
                        // when the type has messages.
                        this.Controls.Add(ErrorDiv);
                    }
                }

                // Built second, so when both panels exist the warning panel follows the error
                // panel, matching the order the client's insertBefore calls keep.
                int numWarningMessages = Count(StatusType.Warning);
                if (numWarningMessages != 0)
                {
                    WebControl WarningDiv = new WebControl(HtmlTextWriterTag.Div);
                    {
                        // '<ClientID>_WarningDiv' is the anchor the client script inserts a new
                        // error panel before.
                        WarningDiv.ID = "WarningDiv";
                        WarningDiv.Height = this.Height;
                        WarningDiv.Width = this.Width;
                        WarningDiv.CssClass = this.WarningTableCssClass;
                        WarningDiv.Style.Add(HtmlTextWriterStyle.Display, "block");

                        Table WarningTable = new Table();
                        WarningDiv.Controls.Add(WarningTable);
                        {
                            WarningTable.ID = "Warning";
                            WarningTable.Attributes.Add("cellspacing", "0");
                            WarningTable.Attributes.Add("cellpadding", "0");

                            TableRow WarningTableRow = new TableRow();
                            WarningTable.Rows.Add(WarningTableRow);
                            {
                                TableCell WarningTableCellIcon = new TableCell();
                                WarningTableRow.Cells.Add(WarningTableCellIcon);
                                {
                                    WarningTableCellIcon.Width = Unit.Percentage(1);
                                    WarningTableCellIcon.VerticalAlign = VerticalAlign.Middle;
                                    Image WarningImg = new Image();
                                    {
                                        WarningImg.ImageUrl = WarningIconUrl;
                                        WarningImg.BorderWidth = Unit.Pixel(0);
                                        WarningTableCellIcon.Controls.Add(WarningImg);
                                    }
                                }

                                TableCell WarningTableCellText = new TableCell();
                                WarningTableRow.Cells.Add(WarningTableCellText);
                                {
                                    // '<ClientID>_Warning_Text' is the cell the client script
                                    // writes warning messages into.
                                    WarningTableCellText.ID = "Warning_Text";
                                    WarningTableCellText.Width = Unit.Percentage(99);
                                    WarningTableCellText.Height = Unit.Empty;
                                    WarningTableCellText.VerticalAlign = VerticalAlign.Middle;
                                    WarningTableCellText.CssClass = this.WarningTextCssClass;

                                    ReadOnlyCollection<StatusPanelMessage> messages = GetAllMessages(StatusType.Warning);
                                    if (messages.Count == 1)
                                    {
                                        WarningTableCellText.Text = HttpUtility.HtmlEncode(messages[0].Message);
                                    }
                                    else
                                    {
                                        // Same rule as for the error panel: one message becomes
                                        // encoded text, two or more become a <ul>.
                                        LiteralControl literals = GenerateLiteralFromMessages(messages, WarningTableCellText.CssClass);
                                        WarningTableCellText.Controls.Add(literals);
                                    }
                                }
                            }
                        }

                        this.Controls.Add(WarningDiv);
                    }
                }

                // Built last. The client appends new info panels at the end, and inserts error and
                // warning panels before '<ClientID>_InfoDiv' when it exists.
                int numInfoMessages = Count(StatusType.Info);
                if (numInfoMessages != 0)
                {
                    WebControl InfoDiv = new WebControl(HtmlTextWriterTag.Div);
                    {
                        InfoDiv.ID = "InfoDiv";
                        InfoDiv.Height = this.Height;
                        InfoDiv.Width = this.Width;
                        InfoDiv.CssClass = this.InfoTableCssClass;
                        InfoDiv.Style.Add(HtmlTextWriterStyle.Display, "block");

                        Table InfoTable = new Table();
                        InfoDiv.Controls.Add(InfoTable);
                        {
                            InfoTable.ID = "Info";
                            InfoTable.Attributes.Add("cellspacing", "0");
                            InfoTable.Attributes.Add("cellpadding", "0");

                            TableRow InfoTableRow = new TableRow();
                            InfoTable.Rows.Add(InfoTableRow);
                            {
                                TableCell infoTableCellIcon = new TableCell();
                                InfoTableRow.Cells.Add(infoTableCellIcon);
                                {
                                    infoTableCellIcon.Width = Unit.Percentage(1);
                                    infoTableCellIcon.VerticalAlign = VerticalAlign.Middle;
                                    Image infoImg = new Image();
                                    {
                                        infoImg.ImageUrl = InfoIconUrl;
                                        infoImg.BorderWidth = Unit.Pixel(0);
                                        infoTableCellIcon.Controls.Add(infoImg);
                                    }
                                }

                                TableCell infoTableCellText = new TableCell();
                                InfoTableRow.Cells.Add(infoTableCellText);
                                {
                                    // '<ClientID>_Info_Text' plays the same role for info messages
                                    // that the error and warning text cells play for theirs.
                                    infoTableCellText.ID = "Info_Text";
                                    infoTableCellText.Width = Unit.Percentage(99);
                                    infoTableCellText.Height = Unit.Empty;
                                    infoTableCellText.VerticalAlign = VerticalAlign.Middle;
                                    infoTableCellText.CssClass = this.InfoTextCssClass;

                                    ReadOnlyCollection<StatusPanelMessage> messages = GetAllMessages(StatusType.Info);
                                    if (messages.Count == 1)
                                    {
                                        infoTableCellText.Text = HttpUtility.HtmlEncode(messages[0].Message);
                                    }
                                    else
                                    {
                                        LiteralControl literals = GenerateLiteralFromMessages(messages, infoTableCellText.CssClass);
                                        infoTableCellText.Controls.Add(literals);
                                    }
                                }
                            }
                        }

                        this.Controls.Add(InfoDiv);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the &lt;ul&gt;/&lt;li&gt; markup with an XmlTextWriter, so WriteString escapes
        /// message text. Each &lt;li&gt; carries the text CSS class and the same inline styles the
        /// client script gives list items it adds.
        /// </summary>
        private LiteralControl GenerateLiteralFromMessages(ICollection<StatusPanelMessage> msgs, string cssClass)
        {
            // The XmlTextWriter writes into this StringWriter, and its buffer becomes the
            // literal's text at the end.
            System.IO.StringWriter sw = new System.IO.StringWriter();
            System.Xml.XmlTextWriter xmlWriter = new XmlTextWriter(sw);
            xmlWriter.Formatting = System.Xml.Formatting.Indented;

            xmlWriter.WriteStartElement("ul");
            // The same inline list style the client script sets on a <ul> it creates, so
            // server-built and client-built lists look alike.
            xmlWriter.WriteAttributeString("style", "list-style-position:outside; margin-top:0; margin-bottom:0;");
            {
                foreach (StatusPanelMessage msg in msgs)
                {
                    xmlWriter.WriteStartElement("li");
                    {
                        // Example: with the default error classes, each item renders as <li
                        // class="err" style="margin:0 0 0 -20">text</li>.
                        xmlWriter.WriteAttributeString("class", cssClass);
                        xmlWriter.WriteAttributeString("style", "margin:0 0 0 -20");
                        // WriteString escapes '<', '>' and '&', so a message 'a<b' shows as the
                        // text 'a<b' and not as a tag, just as HtmlEncode does for a single
                        // message.
                        xmlWriter.WriteString(msg.Message);
                    }
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();

            // LiteralControl writes its text unchanged, so all escaping must already be done
            // above.
            return new LiteralControl(sw.GetStringBuilder().ToString());
        }

        /// <summary>
        /// Returns a read-only snapshot of one type's messages in insertion order, so later changes
        /// to m_messages do not affect it.
        /// </summary>
        private ReadOnlyCollection<StatusPanelMessage> GetAllMessages(StatusType type)
        {
            // When no message matches, the result is an empty collection, never null, so callers
            // can read Count and iterate without a check.
            Collection<StatusPanelMessage> msgs = new Collection<StatusPanelMessage>();
            foreach (StatusPanelMessage msg in m_messages)
            {
                // Matches on type only; message text and duplicates pass through unchanged.
                if (msg.Type == type)
                {
                    msgs.Add(msg);
                }
            }

            return new ReadOnlyCollection<StatusPanelMessage>(msgs);
        }

        /// <summary>
        /// Writes the current messages as XML into the hidden field that the client script reads
        /// and updates, plus the panel template and the CSS and icon values per type. The client
        /// script looks these fields up by "&lt;ClientID&gt;_&lt;name&gt;", so renaming a field
        /// here breaks that lookup.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // Writing out messages to client

            // Write style info to client
            XmlDocument xDoc = CreateControlDataXml();

            // Page is dereferenced without a check, so the control must be on a page by PreRender.
            ClientScriptManager cs = this.Page.ClientScript;
            // The client constructor parses this value and throws if the field is missing. Client
            // edits overwrite it in the browser, and the posted value comes back to LoadPostData.
            cs.RegisterHiddenField(this.ClientCtrlStateFieldName, xDoc.OuterXml);
            // Height and Width fill the {0} and {1} placeholders of the template. The <0>..<4>
            // markers are left in place for the client script's replaceAll to fill per type.
            cs.RegisterHiddenField(this.ClientID + "_template", string.Format(this.m_msgPanelTemplate, this.Height, this.Width));

            // With ClientID 'ctl00_Status' this field is 'ctl00_Status_ErrorTableCss', which the
            // client reads to fill '<1>' when it builds an error panel. The icon and text fields
            // fill '<2>' and '<4>'.
            cs.RegisterHiddenField(this.ClientID + "_ErrorTableCss", this.ErrorTableCssClass);
            cs.RegisterHiddenField(this.ClientID + "_ErrorIconUrl", this.ErrorIconUrl);
            cs.RegisterHiddenField(this.ClientID + "_ErrorTextCss", this.ErrorTextCssClass);

            // Same three fields for warnings, read by ConstructTypePanel and, for the text class,
            // by AddMessage when it adds list items.
            cs.RegisterHiddenField(this.ClientID + "_WarningTableCss", this.WarningTableCssClass);
            cs.RegisterHiddenField(this.ClientID + "_WarningIconUrl", this.WarningIconUrl);
            cs.RegisterHiddenField(this.ClientID + "_WarningTextCss", this.WarningTextCssClass);

            // Same three fields for info messages.
            cs.RegisterHiddenField(this.ClientID + "_InfoTableCss", this.InfoTableCssClass);
            cs.RegisterHiddenField(this.ClientID + "_InfoIconUrl", this.InfoIconUrl);
            cs.RegisterHiddenField(this.ClientID + "_InfoTextCss", this.InfoTextCssClass);

            // The XML is already built when base.OnPreRender raises PreRender, so a message added
            // by a PreRender handler of this control is not in the hidden XML for this response.
            base.OnPreRender(e);
        }

        /// <summary>
        /// Builds the document
        /// &lt;statusPanelControl&gt;&lt;error/&gt;&lt;warning/&gt;&lt;info/&gt;&lt;/statusPanelControl&gt;,
        /// with one &lt;message&gt; child for each message of that type. All three type elements
        /// always exist even when empty, because the client script takes element [0] of each
        /// without checking.
        /// </summary>
        private XmlDocument CreateControlDataXml()
        {
            // Example: an error 'x' and infos 'y' and 'z' give
            // <statusPanelControl><error><message>x</message></error><warning
            // /><info><message>y</message><message>z</message></info></statusPanelControl>.
            XmlDocument xDoc = new XmlDocument();

            // AppendChild returns the appended node, which is cast back to XmlElement for use as
            // the root.
            XmlElement xRootElem = (XmlElement) xDoc.AppendChild(xDoc.CreateElement("statusPanelControl"));

            // The names are lower case because the client selects them with type.toLowerCase(),
            // and UpdateCtrlFromClientStatusData switches on these exact names.
            xRootElem.AppendChild(xDoc.CreateElement("error"));
            xRootElem.AppendChild(xDoc.CreateElement("warning"));
            xRootElem.AppendChild(xDoc.CreateElement("info"));

            // Process error messages
            XmlNode errRootNode = xRootElem.SelectSingleNode("error");
            {
                // GetAllMessages keeps insertion order, so the <message> order matches the order
                // of the panel the server renders.
                foreach (StatusPanelMessage msg in this.GetAllMessages(StatusType.Error))
                {
                    XmlElement msgNode = xDoc.CreateElement("message");
                    // InnerText escapes markup, so the message is stored as text and not parsed as
                    // XML.
                    msgNode.InnerText = msg.Message;
                    errRootNode.AppendChild(msgNode);
                }
            }

            // Process warning messages
            XmlNode warningRootNode = xRootElem.SelectSingleNode("warning");
            {
                foreach (StatusPanelMessage msg in this.GetAllMessages(StatusType.Warning))
                {
                    XmlElement msgNode = xDoc.CreateElement("message");
                    msgNode.InnerText = msg.Message;
                    warningRootNode.AppendChild(msgNode);
                }
            }

            XmlNode infoRootNode = xRootElem.SelectSingleNode("info");
            {
                foreach (StatusPanelMessage msg in this.GetAllMessages(StatusType.Info))
                {
                    XmlElement msgNode = xDoc.CreateElement("message");
                    msgNode.InnerText = msg.Message;
                    infoRootNode.AppendChild(msgNode);
                }
            }

            return xDoc;
        }

        #endregion

        #region Client Site Scripts

        /// <summary>
        /// The startup script is keyed per page, so several StatusPanelControls on one page share a
        /// single copy of the client functions.
        /// </summary>
        protected virtual void RegisterControlClientSideScripts()
        {
            // A fixed key, so once any instance on the page has registered the script, the check
            // below finds it.
            string controlScriptsKey = "StatusPanelControl_ClientScripts";
            ClientScriptManager cs = this.Page.ClientScript;
            if (!cs.IsStartupScriptRegistered(controlScriptsKey))
            {
                // The final true makes ClientScriptManager add the surrounding script tags.
                // Startup scripts are written near the end of the form, after this control's
                // markup.
                cs.RegisterStartupScript(this.GetType(), controlScriptsKey, this.m_clientSideScripts, true);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds to the end of the list, and duplicates are kept. The message is stored unencoded
        /// and is encoded only when rendered.
        /// </summary>
        public void AddMesssage(string message, StatusType type)
        {
            // Example: adding 'Saved' twice as Info leaves two equal entries, and the info panel
            // then renders them as a two-item list.
            m_messages.Add(new StatusPanelMessage(message, type));
        }

        /// <summary>
        /// Remove all error, warning, and info messages.
        /// </summary>
        /// <returns>True if messages are removed, false if there were no messages</returns>
        public bool RemoveAllMessages()
        {
            // Returns false only when the list was already empty before clearing.
            bool result = (m_messages.Count != 0);
            m_messages.Clear();
            return result;
        }

        /// <summary>
        /// Remove all error/warning/info messages.
        /// </summary>
        /// <returns>True if messages are removed, false if the given type has no messages</returns>
        public bool RemoveAllMessages(StatusType type)
        {
            bool result = false;
            // The index steps back after each RemoveAt, so that consecutive matching entries are
            // not skipped.
            for (int i = 0; i < m_messages.Count; i++)
            {
                if (m_messages[i].Type == type)
                {
                    // Example: with [Error a, Error b, Warning c] and type Error, i=0 removes a
                    // and drops to -1, and the loop raises it back to 0. b is removed the same
                    // way, then at i=0 Warning c is kept, and the result is true.
                    m_messages.RemoveAt(i);
                    result = true;
                    i--;
                }
            }
            return result;
        }

        /// <summary>
        /// Remove a message from this control.
        /// </summary>
        /// <returns>True if message is removed, false if the given type has no messages</returns>
        public bool RemoveAllMessages(StatusType type, string message)
        {
            // List.Remove relies on StatusPanelMessage equality and removes only the first equal
            // entry, even though the method name says all.
            return m_messages.Remove(new StatusPanelMessage(message, type));
        }

        ///<summary>All messages in this status panel control.</summary>
        public int Count()
        {
            // The total over all types. Render uses it to choose between the hidden empty span and
            // the full panels.
            return m_messages.Count;
        }

        ///<summary>Messages by type in this status panel control.</summary>
        public int Count(StatusType type)
        {
            // A linear scan over the whole list; CreateChildControls calls it once for each type.
            int count = 0;
            foreach (StatusPanelMessage msg in m_messages)
            {
                if (msg.Type == type)
                {
                    count++;
                }
            }
            return count;
        }
        #endregion

        #region IPostBackDataHandler Members

        /// <summary>
        /// Raised after a postback in which the posted XML changed any type group. It fires once
        /// per postback however many groups changed, because LoadPostData returns one combined
        /// flag.
        /// </summary>
        public event EventHandler ClientSideChanged;

        /// <summary>
        /// Called by ASP.NET only after LoadPostData has returned true.
        /// </summary>
        public virtual void RaisePostDataChangedEvent()
        {
            // ASP.NET runs this in its changed-events phase, after every registered control has
            // loaded its post data.
            this.OnClientSideChanged(EventArgs.Empty);
        }

        protected virtual void OnClientSideChanged(EventArgs e)
        {
            EventHandler h;
            // Copied to a local first, so a handler removed between the null check and the call
            // cannot cause a NullReferenceException.
            h = this.ClientSideChanged;
            if (h != null)
            {
                h(this, e);
            }
        }

        /// <summary>
        /// Rebuilds the server-side message list from the XML the browser script keeps in the
        /// hidden "&lt;ClientID&gt;_xml" field, so messages added or removed in the browser survive
        /// the postback. Returns true when any of the three type groups differs from what the
        /// server held, which makes ASP.NET call RaisePostDataChangedEvent afterwards.
        /// </summary>
        public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // A missing field gives null and an empty one gives ''. Both leave the messages as
            // view state restored them, and the method returns false.
            string controlStatusStr = postCollection[this.ClientCtrlStateFieldName];

            bool result = false;
            // Load Xml control status doc from ctrl hidden field if something was posted back
            if (!string.IsNullOrEmpty(controlStatusStr))
            {
                // XmlResolver is set to null so loading the posted document never fetches external
                // entities or DTDs named inside it.
                XmlDocument oControlStatusDoc = new XmlDocument();
                oControlStatusDoc.XmlResolver = null;
                // A value that is not well-formed XML makes LoadXml throw XmlException, and
                // nothing here catches it.
                oControlStatusDoc.LoadXml(controlStatusStr);

                // Update the control based on the client's xml doc.
                result |= UpdateCtrlFromClientStatusData(oControlStatusDoc.DocumentElement.SelectSingleNode("error"));
                // The |= keeps all three calls running even after one returns true, because each
                // call also rewrites the messages of its own type.
                result |= UpdateCtrlFromClientStatusData(oControlStatusDoc.DocumentElement.SelectSingleNode("warning"));
                result |= UpdateCtrlFromClientStatusData(oControlStatusDoc.DocumentElement.SelectSingleNode("info"));                
            }

            // Example: the server held Error 'a' and the browser removed it. The error group posts
            // empty, UpdateCtrlFromClientStatusData clears the error messages, and this returns
            // true.
            return result;
        }

        /// <summary>
        /// Replaces every server-side message of one type with the &lt;message&gt; children of the
        /// given node, in their posted order. Returns true if the posted set differs from the
        /// previous one by count or by content; an empty group with no server messages returns
        /// false.
        /// </summary>
        private bool UpdateCtrlFromClientStatusData(XmlNode statusDataTypeNode)
        {
            StatusType type;
            // The node name picks the type, so only "error", "warning" and "info" are accepted;
            // any other name throws before any message is touched.
            switch (statusDataTypeNode.Name)
            {
                case "error":
                    type = StatusType.Error;
                    break;
                case "warning":
                    type = StatusType.Warning;
                    break;
                case "info":
                    type = StatusType.Info;
                    break;
                default:
                    throw new ArgumentException("Invalid StatusType found: " + statusDataTypeNode.Name);
            }

            bool result = false;
            // ChildNodes counts any child, not only <message> elements. A group holding only other
            // nodes enters this branch with an empty list and, if the server had messages of that
            // type, clears them and returns true.
            if (statusDataTypeNode != null && statusDataTypeNode.ChildNodes.Count != 0)
            {
                // Taken before the RemoveAllMessages call below, so the comparison sees the list
                // as it was before the postback.
                ReadOnlyCollection<StatusPanelMessage> serverSideMsgs = this.GetAllMessages(type);
                // Only direct <message> children are read, and their InnerText becomes the message
                // text, so markup escaped in the XML comes back as plain text.
                XmlNodeList nodes = statusDataTypeNode.SelectNodes("message");

                // Determine if anything has been changed in the displayed messages.

                if (nodes.Count != serverSideMsgs.Count)
                {
                    // A different count always means a change, so the per-message comparison below
                    // only runs when the counts match.
                    result = true;
                }
                else
                {
                    // Same number of messages, check to see if they are all the same.
                    foreach (XmlNode node in nodes)
                    {
                        // Containment is only checked one way, so with equal counts a posted list
                        // holding duplicates, such as "a","a" against the server's "a","b", still
                        // counts as unchanged. The rewrite below stores the posted list either
                        // way.
                        if (!serverSideMsgs.Contains(new StatusPanelMessage(node.InnerText, type)))
                        {
                            // One unmatched message is enough, so the loop stops; the rewrite
                            // below happens either way.
                            result = true;
                            break;
                        }
                    }
                }

                // Update new status.
                RemoveAllMessages(type);
                // Re-added in posted order after the removal. These messages now sit after those
                // of the other types in m_messages, which changes nothing on screen because every
                // panel filters by type.
                foreach (XmlNode node in nodes)
                {
                    this.AddMesssage(node.InnerText, type);
                }
            }
            else if (this.Count(type) != 0)
            {
                // Remove server side's messages
                this.RemoveAllMessages(type);
                // Example: the browser removed the only info message, so '<info />' is posted with
                // no children, the server's info message is dropped, and the change is reported.
                result = true;
            }

            return result;
        }

        #endregion
    }
}
