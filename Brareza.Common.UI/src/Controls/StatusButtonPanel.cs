/*
 * Builds a web control that shows a button panel and a validation and status message panel side by
 * side in a one-row table. Button tags in the markup reach AddParsedSubObject as PanelButton
 * objects and are stored in the inner panel's Buttons collection. Appearance properties, the click
 * event and the message collections are passed through to the two inner controls, which the
 * constructor creates once. OnInit names the inner controls after this control's ID and then
 * builds the child tree.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Drawing.Printing;


namespace Brareza.Common.UI.Controls
{
	[Designer(typeof(StatusButtonPanelDesigner))]
    [PersistChildren(false)]
    [ParseChildren(false)]
    [ToolboxData(ToolBoxData)]
    [ControlBuilder(typeof(StatusButtonPanelBuilder))]
    [DefaultProperty("Buttons")]
    public class StatusButtonPanel : WebControl
    {
        /// <summary>
        /// {0} is filled with the tag prefix when the control is dropped from the toolbox; the
        /// three Button tags become PanelButton children through StatusButtonPanelBuilder.
        /// </summary>
        public const string ToolBoxData = @"<{0}:StatusButtonPanel runat=""server""><Button ID=""cancelButton"" Text=""Cancel""/><Button ID=""applyButton"" Text=""Apply""/><Button ID=""okButton"" Text=""Ok""/></{0}:StatusButtonPanel>";
        
        /// <summary>
        /// Both inner controls are created once in the constructor and reused by every
        /// CreateChildControls call, so values set through the delegated properties stay in place
        /// when the table is rebuilt.
        /// </summary>
        ButtonPanel _buttonPanel;
        ValidationSummaryStatusCtrl _validationSummaryStatusPanel;
        
        public StatusButtonPanel()
        {
            _buttonPanel = new ButtonPanel();
            _validationSummaryStatusPanel = new ValidationSummaryStatusCtrl();
            
            // Starts at 500 pixels wide and 8 pixels high, taken from DefaultPropertyValues.
            this.Width = DefaultPropertyValues.Width;
            this.Height = DefaultPropertyValues.Height;
        }
        #region Overrides
        protected override void AddParsedSubObject(object obj)
        {
            // StatusButtonPanelBuilder maps Button tags to PanelButton, so they arrive here and go
            // into the inner panel's collection rather than this control's Controls; any other
            // parsed content gets the base handling.
            if (obj is PanelButton)
            {
                this.Buttons.Add((PanelButton)obj);
            }
            else
            {
				base.AddParsedSubObject(obj);
			}
        }
        
        protected override void OnInit(EventArgs args)
        {
            base.OnInit(args);
            
            // The child IDs come from this control's ID, e.g. "status1" gives "status1.VSSP" and
            // "status1.ButtonPanel", and they are set before EnsureChildControls adds the children
            // to the tree.
            this._validationSummaryStatusPanel.ID = this.ID + ".VSSP";
            this._validationSummaryStatusPanel.Width = Unit.Percentage(100);

            this._buttonPanel.ID = this.ID + ".ButtonPanel";
            EnsureChildControls();
        }
        
        protected override void OnLoad(EventArgs args)
        {
        	base.OnLoad (args);
        }
        
        protected override void CreateChildControls()
        {
            // Clearing first keeps a repeated call from adding a second layout table.
            Controls.Clear();
            this.Controls.Add(GenerateLayoutTable());
            
            // The inner controls get this control's design-time site so they see the same site as
            // their host.
            ButtonPanel.Site = this.Site;
            ValidationSummaryStatusPanel.Site = this.Site;
        }
        
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }
        #endregion Overrides

        public ValidationSummaryStatusCtrl ValidationSummaryStatusPanel
        {
            get
            {
                return this._validationSummaryStatusPanel;
            }
        }

        public StringCollection ErrorMessages 
        {
            get
            {
            	return this._validationSummaryStatusPanel.ErrorMessages;
            }
        }

        public StringCollection WarningMessages
        {
            get 
            {
                return this._validationSummaryStatusPanel.WarningMessages;
            }
        }

        public StringCollection StatusMessages
        {
            get 
            {
                return this._validationSummaryStatusPanel.StatusMessages;
            }
        }

        [Browsable(false)]
        public ButtonPanel ButtonPanel
        {
            get
            {
                return this._buttonPanel;
            }
        }

        #region Delegated ButtonPanel Properties
        [Category("Appearance"), NotifyParentProperty(true), RefreshProperties(RefreshProperties.Repaint), DefaultValue(false), Browsable(true)]
        public bool AutoResize
        {
            get 
            {
                return this.ButtonPanel.AutoResize;
            }
            set 
            {
                this.ButtonPanel.AutoResize = value;
            }
        }

        [Category("Appearance"), NotifyParentProperty(true), RefreshProperties(RefreshProperties.Repaint), DefaultValue(false), Browsable(true)]
        public bool MakeSameSize
        {
            get 
            {
                return this.ButtonPanel.MakeSameSize;
            }
            set 
            {
                this.ButtonPanel.MakeSameSize = value;
            }
        }

        [Category("Appearance"), NotifyParentProperty(true), RefreshProperties(RefreshProperties.Repaint), DefaultValue(false), Browsable(true)]
        public bool MakeOptimalSize
        {
            get 
            {
                return this.ButtonPanel.MakeOptimalSize;
            }
            set 
            {
                this.ButtonPanel.MakeOptimalSize = value;
            }
        }

        /// <summary>
        /// Hidden from normal designer serialization because
        /// StatusButtonPanelDesigner.GetPersistenceContent writes the buttons as Button elements
        /// itself.
        /// </summary>
        [Category("Appearance"), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Description("The buttons for the PanelButtonPanel embedded in this StatusButtonPanel.")]
        public PanelButtonCollection Buttons
        {
            get 
            {
                return this.ButtonPanel.Buttons;
            }
            set
            {
                this.ButtonPanel.Buttons = value;
            }
        }

        [Category("Appearance"), Browsable(true), Description("The number of non-breaking spaces between buttons on the ButtonPanel embedded in this StatusButtonPanel.")]
        public int ButtonPadding
        {
            get
            {
                return this.ButtonPanel.Padding;
            }
            set
            {
                this.ButtonPanel.Padding = value;
            }
        }

        /// <summary>
        /// Follows the ShouldSerializeX pattern so the designer persists ButtonPadding only when
        /// the inner panel reports Padding as changed. It requires the inner panel's type to
        /// declare a non-public instance method named ShouldSerializePadding that returns bool.
        /// </summary>
        public bool ShouldSerializeButtonPadding()
        {
            // ShouldSerializePadding is not public on the button panel.
            MethodInfo m = this.ButtonPanel.GetType().GetMethod("ShouldSerializePadding", BindingFlags.NonPublic | BindingFlags.Instance);
            return (bool) m.Invoke(this.ButtonPanel, null);
        }

        /// <summary>
        /// Handlers are attached to and removed from the inner ButtonPanel's event directly, and
        /// this control stores no delegate of its own.
        /// </summary>
        public event PanelButtonEventHandler ButtonClicked
        {
            add
            {
                this.ButtonPanel.ButtonClicked += value;
            }
            remove 
            {
                this.ButtonPanel.ButtonClicked -= value;
            }
        }
        #endregion Delegated ButtonPanel Properties

        #region Utility Functions
        /// <summary>
        /// Builds one row with two cells and no padding or spacing. The left cell does not wrap and
        /// holds the buttons. The right cell, at 100% width, holds the messages and takes the space
        /// the buttons leave.
        /// </summary>
        Table GenerateLayoutTable()
        {
            Table table = new Table();
            table.Width = Unit.Empty;
            table.Height = Unit.Empty;
            table.CellPadding = 0;
            table.CellSpacing = 0;

            TableRow tr = new TableRow();
            table.Rows.Add(tr);
            tr.Width = Unit.Percentage(100.0);
            tr.Height = Unit.Percentage(100.0);
            tr.VerticalAlign = VerticalAlign.Top;
            tr.HorizontalAlign = HorizontalAlign.Left;

            // BUTTONS
            TableCell leftCell = new TableCell();
            tr.Cells.Add(leftCell);
            leftCell.HorizontalAlign = HorizontalAlign.Left;
            leftCell.Wrap = false;
            leftCell.Height = Unit.Percentage(100.0);
            leftCell.Controls.Add(_buttonPanel);

            // VALIDATION
            TableCell rightCell = new TableCell();
            tr.Cells.Add(rightCell);
            rightCell.HorizontalAlign = HorizontalAlign.Left;
            rightCell.Height = Unit.Percentage(100.0);
            rightCell.Width = Unit.Percentage(100);
            rightCell.Controls.Add(ValidationSummaryStatusPanel);

            return table;
        }
        #endregion Utility Functions


        /// <summary>
        /// Defaults applied in the constructor, read-only once initialised.
        /// </summary>
        public class DefaultPropertyValues
        {
            public static readonly Unit Height  = Unit.Pixel(8);
            public static readonly Unit Width   = Unit.Pixel(500);
        }
    }
}
