using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Xml;
using Brareza.Common.UI.Controls.Design;

namespace Brareza.Common.UI.Controls
{
    /// <summary>
    /// Represents a dynamically configurable panel that provides status or message feedback.
    /// </summary>
    [Designer(typeof(StatusPanelDesigner), typeof(System.Web.UI.Design.ControlDesigner))]
    [ToolboxData("<{0}:StatusPanel runat=\"server\"></{0}:StatusPanel>")]
    public class StatusPanel : WebControl
    {
        /// <summary>
        /// Contains default property values of the <see cref="StatusPanel"/> ASP.NET server control.
        /// </summary>
        public class DefaultPropertyValues
        {
            /// <summary>
            /// Default sizes are applied in the constructor, so markup that sets Width or Height
            /// overrides them.
            /// </summary>
            public static readonly Unit Height = Unit.Pixel(8);
            public static readonly Unit Width = Unit.Pixel(400);
            public const string StatusText = "Status Text Goes Here";
            public const PanelType Type = PanelType.Status;
        }

        private Table _panelTable;
        private TableCell _statusTextCell;
        private Image _statusIcon;
        private MessageCollection _messages;
        /// <summary>
        /// Holds the single-message text. It is null whenever Messages holds entries, because
        /// adding a message clears it.
        /// </summary>
        private string _text = DefaultPropertyValues.StatusText;
        private PanelType _panelType = DefaultPropertyValues.Type;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusPanel"/> control.
        /// </summary>
        public StatusPanel()
        {
            _messages = new MessageCollection(this);
            Width = DefaultPropertyValues.Width;
            Height = DefaultPropertyValues.Height;
        }

        /// <summary>
        /// Gets or sets a value indicating the type of status panel to display.
        /// </summary>
        [Category("Appearance")]
        public PanelType Type
        {
            get { return _panelType; }
            set
            {
                // The child table, icon and cell must exist before UpdateChildControls writes to
                // them.
                EnsureChildControls();
                _panelType = value;
                UpdateChildControls();
            }
        }

        /// <summary>
        /// Gets or sets the text to be displayed in the status panel.
        /// </summary>
        /// <value>The text to be displayed in the status panel. The text should be encoded.</value>
        /// <exception cref="InvalidOperationException">
        /// <para>The <see cref="Messages"/> collection contains one or more messages and <see cref="Text"/>
        /// is read outside of design mode.
        /// Use <see cref="Messages"/> to add multiple messages.</para>
        /// </exception>
        [Category("Appearance")]
        public string Text
        {
            get
            {
                // Text and Messages are mutually exclusive. Design mode is exempt so the designer
                // and ShouldSerializeText can still read the field.
                if (!DesignMode && _messages.Count > 0)
                    throw new InvalidOperationException("This status panel contains "
                        + "multiple messages. Use the Messages property instead.");
                return _text;
            }
            set
            {
                EnsureChildControls();
                _text = value;
                UpdateChildControls();
                // Clearing after the update means setting Text always drops any earlier messages,
                // and the panel goes back to single-text mode.
                _messages.Clear();
            }
        }

        /// <summary>
        /// Gets the collection of messages associated with the status panel. Determines the messages
        /// to be displayed.
        /// </summary>
        [Browsable(false)]
        public MessageCollection Messages { get { return _messages; } }

        /// <summary>
        /// Runs through the Text getter, so outside design mode it throws once messages exist.
        /// </summary>
        private bool ShouldSerializeText() { return Text != DefaultPropertyValues.StatusText; }
        private bool ShouldSerializeType() { return Type != DefaultPropertyValues.Type; }
        private void ResetText() { Text = DefaultPropertyValues.StatusText; }
        private void ResetType() { Type = DefaultPropertyValues.Type; }

        /// <summary>
        /// Called after the page’s OnInit() event to notify the server control to perform initialization
        /// tasks that require access to other controls.
        /// </summary>
        /// <param name="args">An System.EventArgs that contains the event data.</param>
        protected override void OnInit(EventArgs args)
        {
            // Child controls are built here so that Type, Text and Render can reach them right
            // after the control is initialised.
            base.OnInit(args);
            // ensures that CreateChildControls() is called and the object is properly initialized
            // to handle attempts to access child controls at run time right after initialization
            EnsureChildControls();
        }

        /// <summary>
        /// Called by the ASP.NET page framework. Types that derive from
        /// <see cref="WebControl"/>, such as this type, use this method to instantiate any child controls
        /// that the control contains, so that they are available for rendering and postback processing.
        /// </summary>
        protected override void CreateChildControls()
        {
            Table panelTable = GenerateStatusPanelControls();
            Controls.Add(panelTable);
        }

        /// <summary>
        /// Restores view state for the control from a previously saved state.
        /// </summary>
        /// <param name="savedState">An <see cref="Object"/> that contains saved view-state values for the control.</param>
        /// <remarks>The overridden <see cref="LoadViewState"/> and <see cref="SaveViewState"/>
        /// methods implement the state management feature of <see cref="StatusPanel"/>.
        /// <see cref="LoadViewState"/> calls the <see cref="LoadViewState"/> method of the base class.
        /// </remarks>
        protected override void LoadViewState(object savedState)
        {
            // The indices must match the array built in SaveViewState: 0 base, 1 text, 2 messages,
            // 3 type.
            object[] myState = (object[])savedState;

            base.LoadViewState(myState[0]);
            _text = (string)myState[1];
            // Loaded messages are appended to whatever the collection already holds. Each Add
            // nulls _text, so a non-empty list wins over the restored text.
            string[] messages  = (string[])myState[2];
            if (messages != null)
                _messages.AddRange(messages);
            _panelType  = (PanelType)myState[3];
        }

        /// <summary>
        /// Saves the state of the server control.
        /// </summary>
        /// <returns>The saved view-state object value.</returns>
        /// <remarks>The overridden <see cref="LoadViewState"/> and <see cref="SaveViewState"/>
        /// methods implement the state management feature of <see cref="StatusPanel"/>.
        /// <see cref="SaveViewState"/> calls the <see cref="SaveViewState"/> method of the base class.
        /// </remarks>
        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            // ToArray yields an empty array for no messages, so slot 2 is never null when written
            // here.
            return new object[] { baseState, _text, _messages.ToArray(), _panelType };
        }

        /// <summary>
        /// Sends server control content to a provided <see cref="HtmlTextWriter"/> object, which writes the
        /// content to be rendered on the client.
        /// </summary>
        /// <param name="writer">The <see cref="HtmlTextWriter"/> object that receives the server control content.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            // Applies property changes made after the last setter, for example messages added
            // after Type was set, just before output.
            UpdateChildControls();
            base.Render(writer);
        }

        /// <summary>
        /// Updates the status panel's child controls based on the current property values.
        /// </summary>
        protected virtual void UpdateChildControls()
        {
            EnsureChildControls();

            // update the properties of the panel's child controls
            _panelTable.Visible = true;
            _panelTable.Width = this.Width;
            _panelTable.Height = this.Height;
            // The icon and cell classes chosen here are also copied onto each message item below,
            // so this switch must run first.
            switch (_panelType)
            {
                case PanelType.Status:
                    _panelTable.CssClass = "frameStatusMessage";
                    _statusIcon.ImageUrl = "/Brareza/images/icnInfo16.gif";
                    _statusTextCell.CssClass = "lblStatusApply";
                    break;
                case PanelType.Error:
                    _panelTable.CssClass = "frameErrorMessage";
                    _statusIcon.ImageUrl = "/Brareza/images/icnExclaim16.gif";
                    _statusTextCell.CssClass = "ErrorMessageText";
                    break;
                case PanelType.Warning:
                    _panelTable.CssClass = "frameWarningMessage";
                    _statusIcon.ImageUrl = "/Brareza/images/icnExclaim16.gif";
                    _statusTextCell.CssClass = "lblWarningApply";
                    break;
                case PanelType.None:
                    // The None type hides the whole table, but the text or messages are still
                    // written into the hidden cell.
                    _panelTable.Visible = false;
                    break;
                default:
                    // Reached only for integer values cast to PanelType that are outside the
                    // declared members.
                    throw new InvalidEnumArgumentException(
                        "Type", (int)Type, typeof(PanelType));
            }

            // render the messages
            if (Messages.Count == 0)
                _statusTextCell.Text = _text;
            else
            {
                // Messages are written as an XML list. WriteString escapes characters such as <
                // and &, so message text appears literally.
                System.IO.StringWriter stringWriter = new System.IO.StringWriter();
                XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartElement("list");
                xmlWriter.WriteAttributeString("type", "bullet");
                foreach (string message in Messages)
                {
                    xmlWriter.WriteStartElement("li");
                    // Every item uses the text cell's CSS class, so messages are styled the same
                    // as single text for the current type.
                    xmlWriter.WriteAttributeString("class", _statusTextCell.CssClass);
                    xmlWriter.WriteString(message);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                LiteralControl messagesControl = new LiteralControl(stringWriter.GetStringBuilder().ToString());
                _statusTextCell.Controls.Clear();
                _statusTextCell.Controls.Add(messagesControl);
            }
        }

        #region Accessory Methods

        /// <summary>
        /// Generates the child controls that are used to render the <see cref="StatusPanel"/> control.
        /// </summary>
        /// <returns>A <see cref="Table"/> containing all the child controls needed to render the
        /// <see cref="StatusPanel"/> control.</returns>
        private Table GenerateStatusPanelControls()
        {
            // instantiate new panel, set placement and initial height/width, add to child controls
            _panelTable = new Table();
            _panelTable.BorderStyle = BorderStyle.None;
            // Width and Height are copied when the children are built and again on each update,
            // so later changes to the panel's size reach this table.
            _panelTable.Width = this.Width;
            _panelTable.Height = this.Height;

            // instantiate new panel row, cells, add to child control and table
            TableRow panelRow = new TableRow();
            _panelTable.Rows.Add(panelRow);
            panelRow.Width = Unit.Percentage(90);
            panelRow.Height = Unit.Percentage(90);
            panelRow.HorizontalAlign = HorizontalAlign.Left;
            panelRow.VerticalAlign = VerticalAlign.Middle;

            TableCell imageCell = new TableCell();
            panelRow.Cells.Add(imageCell);
            // A narrow fixed column for the 16-pixel icon. The text cell takes the remaining
            // width.
            imageCell.Width = Unit.Pixel(10);
            imageCell.Height = Unit.Percentage(100);

            _statusIcon = new Image();
            imageCell.Controls.Add(_statusIcon);

            _statusTextCell = new TableCell();
            panelRow.Cells.Add(_statusTextCell);
            _statusTextCell.Width = Unit.Percentage(100);
            _statusTextCell.Height = Unit.Percentage(100);
            _statusTextCell.HorizontalAlign = HorizontalAlign.Left;

            return _panelTable;
        }

        #region MessageCollection

        /// <summary>
        /// Represents a collection of messages.
        /// </summary>
        public class MessageCollection : CollectionBase
        {
            /// <summary>
            /// The owner is needed so that changes to the collection can null the panel's single
            /// text.
            /// </summary>
            private StatusPanel _owner;

            /// <summary>
            /// Initializes a new instance of the <see cref="MessageCollection"/> class.
            /// </summary>
            /// <param name="owner">The <see cref="StatusPanel"/> associated with the
            /// <see cref="MessageCollection"/>.</param>
            public MessageCollection(StatusPanel owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Adds a message to the collection.
            /// </summary>
            /// <param name="message">The message to add to the collection.</param>
            /// <returns>The zero-based index in the collection where the new message was inserted.</returns>
            public int Add(string message)
            {
                // Nulls are rejected so ToArray and view state only ever hold strings.
                if (message == null)
                    throw new ArgumentNullException("message");
                int index = InnerList.Add(message);
                // Keeps the rule that a panel holds either Text or messages, never both.
                ClearOwnerText();
                return index;
            }
            /// <summary>
            /// Adds the messages from a collection to the collection.
            /// </summary>
            /// <param name="messages">The collection containing the messages to add to the collection.</param>
            public void AddRange(ICollection messages)
            {
                if (messages == null)
                    throw new ArgumentNullException("messages");
                foreach (string message in messages)
                {
                    Add(message);
                }
            }

            /// <summary>
            /// Removes the specified message from the collection.
            /// </summary>
            /// <param name="message">The message to remove from the collection.</param>
            public void Remove(string message)
            {
                if (message == null)
                    throw new ArgumentNullException("message");
                // Removing a message leaves _text unchanged, so removing every message does not
                // bring the old text back.
                InnerList.Remove(message);
            }

            /// <summary>
            /// Gets or sets the message at the specified index.
            /// </summary>
            public string this[int index]
            {
                get { return (string)InnerList[index]; }
                set
                {
                    InnerList[index] = value;
                    ClearOwnerText();
                }
            }

            /// <summary>
            /// Copies the elements of the collection to an array.
            /// </summary>
            /// <returns>An array of <see cref="String"/> objects containing copies of the elements of the collection.</returns>
            public string[] ToArray()
            {
                return (string[])InnerList.ToArray(typeof(string));
            }

            /// <summary>
            /// Writes the owner's field directly, bypassing the Text setter, which would clear this
            /// collection.
            /// </summary>
            private void ClearOwnerText()
            {
                _owner._text = null;
            }
        }

        #endregion // MessageCollection

        #endregion // Accessory Methods
}
}
