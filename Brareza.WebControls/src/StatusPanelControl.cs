using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using Brareza.Profiling.CodeProfiling;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;

namespace Brareza.WebControls
{
    /// <summary>
    /// Client-side notification panel for displaying error, warning, and information messages.
    /// To add a string to the panel (and show the control), use <see cref="Brareza.WebControls.StatusPanelControl.AddMessage"/>.
    /// </summary>
    [RenderCssAndJSFiles(false, true)]
    [ToolboxBitmap(typeof(StatusPanelControl), "StatusPanelControl.StatusPanelControl.bmp")]
    [Designer(typeof(StatusPanelControlDesigner))]
    [Guid("A64C4A44-B840-4bab-AB17-46EC1A46F591")]
    [ToolboxData("<{0}:StatusPanelControl runat=\"server\"></{0}:StatusPanelControl>")]
    public class StatusPanelControl : BrarezaCompositeControl
    {
        #region Members

        // XML Names
        private const string ToXmlFieldName = "ToXml";

        private string _ErrorIconUrl;
        private string _WarningIconUrl;
        private string _InfoIconUrl;

        private XmlDocument _InputXml;
        private IList<MessagePanel> _Panels = new List<MessagePanel>();
        private int _TopMargin = 10;
        private int _BottomMargin = 10;

        private HtmlInputHidden hiddenXML = new HtmlInputHidden();

        #endregion

        #region Construction

        /// <summary>
        /// This is the constructor for the control
        /// </summary>
        public StatusPanelControl()
        {
            // OnLoad and RenderBeginTag both register with ScriptManager.ClientObjects, so the
            // script manager has to be on.
            EnableScriptManager = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the URL to the icon used in the error message panel.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the URL to the icon used in the error message panel."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.  Create a MessagePanel object, set its IconUrl property, and add it to the Panels collection.")]
        [DefaultValue("awc.axd?r=error.gif&d=Common")]
        public string ErrorIconUrl
        {
            get { return _ErrorIconUrl; }
            set { _ErrorIconUrl = value; }
        }

        /// <summary>
        /// Gets or sets the URL to the icon used in the warning message panel.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the URL to the icon used in the warning message panel."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.  Create a MessagePanel object, set its IconUrl property, and add it to the Panels collection.")]
        [DefaultValue("awc.axd?r=warning.gif&d=Common")]
        public string WarningIconUrl
        {
            get { return _WarningIconUrl; }
            set { _WarningIconUrl = value; }
        }

        /// <summary>
        /// Gets or sets the URL to the icon used in the info message panel.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the URL to the icon used in the info message panel."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.  Create a MessagePanel object, set its IconUrl property, and add it to the Panels collection.")]
        [DefaultValue("awc.axd?r=info.gif&d=Common")]
        public string InfoIconUrl
        {
            get { return _InfoIconUrl; }
            set { _InfoIconUrl = value; }
        }

        /// <summary>
        /// Gets or sets the CSS class used to render the error message panel's HTML table.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the CSS class used to render the error message panel's HTML table."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.")]
        [DefaultValue("SPErrorMessage")]
        public string CSSClassErrorTable
        {
            // The obsolete CSS properties always read as empty and discard what is set, so markup
            // that still sets them has no effect.
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Gets or sets the CSS class used to render the warning message panel's HTML table.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the CSS class used to render the warning message panel's HTML table."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.")]
        [DefaultValue("SPWarningMessage")]
        public string CSSClassWarningTable
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Gets or sets the CSS class used to render the info message panel's HTML table.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the CSS class used to render the info message panel's HTML table."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.")]
        [DefaultValue("SPInfoMessage")]
        public string CSSClassInfoTable
        {
            get { return string.Empty; }
            set { }
        }


        /// <summary>
        /// Gets or sets the CSS class used to render the info message panel's message text.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the CSS class used to render the info message panel's message text."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.")]
        [DefaultValue("err")]
        public string CSSClassErrorText
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Gets or sets the CSS class used to render the info message panel's message text.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the CSS class used to render the info message panel's message text."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.")]
        [DefaultValue("warn")]
        public string CSSClassWarningText
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Gets or sets the CSS class used to render the info message panel's message text.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the CSS class used to render the info message panel's message text."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.")]
        [DefaultValue("status")]
        public string CSSClassInfoText
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Gets or sets the internal table css class for all status messages.
        /// Only valid when CSSClassXXXTable are not set.
        /// </summary>

        [Category("Brareza"), Description("This property has been replaced by a specific CssClass for the panels' HTML table and text."), Localizable(false)]
        [Obsolete("This property has been obsoleted and should not be used.")]
        [DefaultValue("")]
        public override string CssClass
        {
            // Always empty, so a CssClass given in markup is never applied to this control.
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Accessor to the Xml Document used in serialization
        /// </summary>
        public XmlDocument InputXml
        {
            set { _InputXml = value; }
            // Created lazily so OnInit can call LoadXml without a null check.
            get
            {
                if (_InputXml == null) { _InputXml = new XmlDocument(); }
                return _InputXml;
            }
        }

        /// <summary>
        /// Gets or sets the message panels
        /// </summary>
        public IList<MessagePanel> Panels
        {
            get { return _Panels; }
            set { _Panels = value; }
        }

        /// <summary>
        /// Gets or sets the number of pixels to use as the StatusPanelControl's top margin.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the number of pixels to use as the StatusPanelControl's top margin."), Localizable(false)]
        [DefaultValue("10")]
        public int TopMargin
        {
            get { return _TopMargin; }
            set { _TopMargin = value; }
        }

        /// <summary>
        /// Gets or sets the number of pixels to use as the StatusPanelControl's bottom margin.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets the number of pixels to use as the StatusPanelControl's bottom margin."), Localizable(false)]
        [DefaultValue("10")]
        public int BottomMargin
        {
            get { return _BottomMargin; }
            set { _BottomMargin = value; }
        }

        #endregion
        #region Properties (Protected)

        /// <summary>
        /// Overridden to render as DIV.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        #endregion

        #region Methods (Private)


        #region Panel Logic

        /// <summary>
        /// The new panel is already added to Panels, so callers must not add it again.
        /// </summary>
        private MessagePanel CreateStandardPanel(StatusType type)
        {
            // MessageType is the lower-cased enum name, e.g. StatusType.Error gives "error".
            MessagePanel panel = new MessagePanel(type.ToString().ToLower());

            //create the correct type of panel
            switch (type)
            {
                // A type not listed here keeps the constructor's info icon and color.
                case StatusType.Error:
                    panel.BackgroundColor = "#ffe4e2";
                    panel.IconUrl = ResourceDealer.GetResourceLink("StatusError.png", "StatusPanelControl");
                    break;

                case StatusType.Info:
                    panel.BackgroundColor = "#eceff8";
                    panel.IconUrl = ResourceDealer.GetResourceLink("StatusInfo.gif", "StatusPanelControl");
                    break;

                case StatusType.Warning:
                    panel.BackgroundColor = "#ffffcc";
                    panel.IconUrl = ResourceDealer.GetResourceLink("StatusWarning.gif", "StatusPanelControl");
                    break;
            }



            Panels.Add(panel);
            return panel;


        }

        #endregion

        [Obsolete("AddMesssage is misspelled.  Please use AddMessage.  12/06/2007.")]
        public void AddMesssage(string message, StatusType type)
        {
            AddMessage(message, type);
        }

        /// <summary>
        /// will find a panel of the type and add the message to the panel
        /// <remarks>
        /// Typically, this method is used to add a message to the control. For example, if your page has a problem submitting a form, you could call the <code>AddMessage("You did not type your name.",StatusType.Error)</code> method of your StatusPanelControl control.
        /// </remarks>
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        public void AddMessage(string message, StatusType type)
        {
            // Is there an existing panel this can go on?
            bool found = false;
            // Only the first panel of a matching type gets the message, and the match ignores
            // case.
            foreach (MessagePanel panel in Panels)
            {
                if (panel.MessageType.ToLower() == type.ToString().ToLower())
                {
                    panel.Messages.Add(message);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                // Create a new panel
                MessagePanel panel = CreateStandardPanel(type);
                panel.Messages.Add(message);
            }
        }


        /// <summary>
        /// Completely clears the control of all messages
        /// </summary>
        /// <returns></returns>
        public bool RemoveAllMessages()
        {
            Panels.Clear();
            return true;
        }

        /// <summary>
        /// Remove all messages of the specified type
        /// </summary>
        /// <returns>true if a panel of the type (case insensitive) is found</returns>
        public bool RemoveAllMessages(StatusType type)
        {
            bool retVal = false;
            // After a removal the later panels shift down one place, so the index is stepped back
            // to avoid skipping one.
            for (int i = 0; i < Panels.Count; i++)
            {
                MessagePanel panel = Panels[i];
                if (panel.MessageType.ToLower() == type.ToString().ToLower())
                {
                    Panels.Remove(panel);

                    retVal = true;
                    i--;
                }

            }
            return retVal;
        }

        /// <summary>
        /// Removes every message equal to the text from panels of the type, and drops a panel once
        /// it is empty; returns true if any message was removed.
        /// </summary>
        public bool RemoveAllMessages(StatusType type, string message)
        {
            bool retVal = false;
            for (int i = 0; i < Panels.Count; i++)
            {
                MessagePanel panel = Panels[i];
                if (panel.MessageType.ToLower() == type.ToString().ToLower())
                {
                    for (int x = 0; x < panel.Messages.Count; x++)
                    {
                        string tempStr = panel.Messages[x];
                        if (tempStr == message)
                        {
                            panel.Messages.Remove(tempStr);

                            retVal = true;
                            // Stepped back for the same reason: the list shifts after a removal.
                            x--;
                        }
                    }

                    // Remove the entire panel if there are no more messages
                    if (panel.Messages.Count == 0)
                    {
                        Panels.Remove(panel);
                        i--;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Gets the number of messages contained in the control
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            int myCount = 0;
            foreach (MessagePanel panel in Panels)
            {
                myCount += panel.Messages.Count;
            }
            return myCount;
        }

        /// <summary>
        /// Gets the number of messages contained in the control
        /// </summary>
        /// <returns></returns>
        public int Count(StatusType type)
        {
            // Sums across all panels of the type, since more than one can exist until
            // combineLikePanels runs.
            int myCount = 0;
            foreach (MessagePanel panel in Panels)
            {
                if (panel.MessageType.ToLower() == type.ToString().ToLower())
                {
                    myCount += panel.Messages.Count;
                }

            }
            return myCount;
        }

        /// <summary>
        /// Looks in the posted form for the <see cref="ToXmlFieldName"/> and deserializes it back into Xml.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Runs before OnLoad adds the hidden field, so the posted value is read straight from
            // the form.
            if (this.Page.IsPostBack)
            {
                string inputVal;

                // We have to loop through all form vars because we can't get at any client IDs in Init
                foreach (string key in this.Page.Request.Form.Keys)
                {
                    // Form.Keys can hold a null key, which would throw on StartsWith.
                    if (key == null) continue;
                    // The length check allows exactly one separator character between UniqueID and
                    // the field name, e.g. UniqueID "sp1" (3) + 1 + "ToXml" (5) = 9, so keys of
                    // other controls whose names merely begin and end the same way are rejected.
                    if (key.StartsWith(this.UniqueID) &&
                        key.EndsWith(ToXmlFieldName) &&
                        key.Length == this.UniqueID.Length + 1 + ToXmlFieldName.Length)
                    {
                        inputVal = this.Page.Request.Form[key];
                        // Only the first matching key is used; an empty value leaves Panels as
                        // they are.
                        if (string.IsNullOrEmpty(inputVal))
                        {
                            // This just means the control was rendered, but the viewstate wasn't sent back
                            break;
                        }
                        InputXml.LoadXml(inputVal);
                        loadItemsFromXml();
                        break;
                    }
                }
            }
            base.OnInit(e);
        }
        private void loadItemsFromXml()
        {
            // Existing panels are dropped, so posted XML replaces anything added earlier in the
            // request.
            Panels.Clear();

            try
            {
                // FirstChild is the "panels" root written by generateXml; the attribute names
                // below have to stay in step with it.
                foreach (XmlElement panelEle in InputXml.FirstChild)
                {
                    // A missing attribute reads as an empty string, so the panel gets an empty
                    // type, color or icon rather than a default.
                    MessagePanel panel = new MessagePanel(panelEle.GetAttribute("type"));
                    panel.BackgroundColor = panelEle.GetAttribute("backgroundColor");
                    panel.IconUrl = panelEle.GetAttribute("iconUrl");
                    foreach (XmlElement msgEle in panelEle.ChildNodes)
                    {
                        panel.Messages.Add(msgEle.InnerText);
                    }
                    Panels.Add(panel);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This is the show part of the control.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                // The div's style gives every panel a 10px Verdana font and the TopMargin and
                // BottomMargin spacing, e.g. TopMargin 10 gives "10px".
                HtmlGenericControl panelDiv = new HtmlGenericControl("div");
                panelDiv.ID = "panelDiv";
                panelDiv.Style.Add(HtmlTextWriterStyle.FontSize, "10px");
                panelDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");	//  Fix 16484
                panelDiv.Style.Add(HtmlTextWriterStyle.MarginTop, TopMargin.ToString() + "px");
                panelDiv.Style.Add(HtmlTextWriterStyle.MarginBottom, BottomMargin.ToString() + "px");
                Controls.Add(panelDiv);
                ScriptManager.ClientObjects.AddControl("panelDiv", panelDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);

                // The posted key for this field is UniqueID plus a separator plus this ID, which
                // is the shape OnInit looks for.
                hiddenXML.ID = ToXmlFieldName;
                hiddenXML.Name = hiddenXML.ID;
                Controls.Add(hiddenXML);
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// Does render things.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // The XML has to be built, and like panels merged, before the hidden field takes its
            // value, or the page would post back stale panels.
            generateXml();
            hiddenXML.Value = InputXml.OuterXml;

            //If we don't call render here, statements get out of order
            ScriptManager.ClientObjects.ExecuteScript("#thisObj.render()");

            // The outer tag is written with a suffixed id, e.g. "sp1" renders as "sp1_dom", and
            // the plain ID is restored straight after.
            ID = ID + "_dom";
            base.RenderBeginTag(writer);
            ID = ID.Replace("_dom", "");
        }

        private void generateXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement panelEle, panelsEle;
            panelsEle = doc.CreateElement("panels");
            doc.AppendChild(panelsEle);

            // Merging first means the XML, and so the next postback, holds one panel per type.
            combineLikePanels();

            foreach (MessagePanel panel in Panels)
            {

                panelEle = doc.CreateElement("panel");
                panelsEle.AppendChild(panelEle);
                // Types are written lower-cased, which matches what the MessagePanel constructor
                // produces when the XML is read back.
                panelEle.SetAttribute("type", panel.MessageType.ToLower());
                panelEle.SetAttribute("iconUrl", panel.IconUrl);
                panelEle.SetAttribute("backgroundColor", panel.BackgroundColor);

                foreach (string message in panel.Messages)
                {
                    XmlElement msgEle = doc.CreateElement("message");
                    msgEle.InnerText = message;
                    panelEle.AppendChild(msgEle);
                }

            }

            // Replaces any previously loaded document, so InputXml always reflects the current
            // Panels.
            InputXml = doc;
        }

        /// <summary>
        /// This handles combining panels that are of the same type.
        /// </summary>
        private void combineLikePanels()
        {
            // The match is case-sensitive, but the constructor lower-cases every non-empty type,
            // so types differing only by case still merge.
            for (int i = 0; i < Panels.Count; i++)
            {
                string myType = Panels[i].MessageType;
                for (int j = (i + 1); j < Panels.Count; j++)
                {
                    if (Panels[j].MessageType == myType)
                    {
                        foreach (string message in Panels[j].Messages)
                        {
                            Panels[i].Messages.Add(message);
                        }
                        // Messages from later panels are appended in order to the first panel of
                        // that type; j steps back because the list shifts.
                        Panels.Remove(Panels[j]);
                        j--;
                    }
                }
            }
        }



        #endregion
    }

    public class MessagePanel
    {
        private string _MessageType;
        private string _IconUrl;
        private string _BackgroundColor;
        private IList<string> _Messages = new List<string>();

        /// <summary>
        /// A null or empty type is kept as given; every other type is stored lower-cased so
        /// comparisons elsewhere line up.
        /// </summary>
        public MessagePanel(string type)
        {
            if (!string.IsNullOrEmpty(type)) type = type.ToLower();
            _MessageType = type;

            // Every panel starts with the info icon and color until a caller or
            // CreateStandardPanel changes them.
            _IconUrl = ResourceDealer.GetResourceLink("StatusInfo.gif", "StatusPanelControl");
            _BackgroundColor = "#eceff8";

        }

        /// <summary>
        /// Gets or sets the list of messages to display in the the panel.
        /// </summary>
        public IList<string> Messages
        {
            get { return _Messages; }
            set { _Messages = value; }
        }

        /// <summary>
        /// Gets the message type of the panel (e.g. "error", "warning", "info").
        /// </summary>
        public string MessageType
        {
            get { return _MessageType; }
        }

        /// <summary>
        /// Gets or sets the icon used in the panel.
        /// </summary>
        public string IconUrl
        {
            get { return _IconUrl; }
            set { _IconUrl = value; }
        }

        /// <summary>
        /// Gets or sets the background color of the panel.
        /// </summary>
        public string BackgroundColor
        {
            get { return _BackgroundColor; }
            set { _BackgroundColor = value; }
        }
    }
}
