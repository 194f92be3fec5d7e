using System;
using System.Resources;
using System.Reflection;

namespace Brareza.WebControls
{
    /// <summary>
    /// The OK / Apply / Cancel / Close buttons at the foot of a page or dialog. Type chooses which
    /// buttons show; they sit in one ButtonListControl (the first child, hence ClientID_ctl00_N).
    /// </summary>
    public class PageConfirmationControl : BrarezaCompositeControl
    {
        private ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
        private ButtonListControl buttonList = new ButtonListControl();
        private PageConfirmationType _Type = PageConfirmationType.OkCancel;
        private bool _EnablePostbackOnButtonClick = true;

        public readonly ButtonState ButtonOK = new ButtonState();
        public readonly ButtonState ButtonApply = new ButtonState();
        public readonly ButtonState ButtonCancel = new ButtonState();
        public readonly ButtonState ButtonClose = new ButtonState();

        public PageConfirmationType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        /// <summary>
        /// When false the buttons only run their client-side handlers.
        /// </summary>
        public bool EnablePostbackOnButtonClick
        {
            get { return _EnablePostbackOnButtonClick; }
            set { _EnablePostbackOnButtonClick = value; }
        }

        public event EventHandler ClickClose
        {
            add { ButtonClose.Click += value; }
            remove { ButtonClose.Click -= value; }
        }

        protected override void CreateChildControls()
        {
            ButtonOK.Text = rm.GetString("OK");
            ButtonApply.Text = rm.GetString("Apply");
            ButtonCancel.Text = rm.GetString("Cancel");
            ButtonClose.Text = rm.GetString("Close");
            switch (Type)
            {
                case PageConfirmationType.ApplyCancel:
                    buttonList.Buttons.Add(ButtonApply);
                    buttonList.Buttons.Add(ButtonCancel);
                    break;
                case PageConfirmationType.OkCancel:
                    buttonList.Buttons.Add(ButtonOK);
                    buttonList.Buttons.Add(ButtonCancel);
                    break;
                case PageConfirmationType.Ok:
                    buttonList.Buttons.Add(ButtonOK);
                    break;
                case PageConfirmationType.Cancel:
                    buttonList.Buttons.Add(ButtonCancel);
                    break;
                default:
                    buttonList.Buttons.Add(ButtonClose);
                    break;
            }
            foreach (ButtonState button in buttonList.Buttons)
            {
                button.AutoPostBack = EnablePostbackOnButtonClick;
            }
            Controls.Add(buttonList);
            base.CreateChildControls();
        }
    }
}
