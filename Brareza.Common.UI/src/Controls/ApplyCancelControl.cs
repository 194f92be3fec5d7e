/*
 * Shows a pair of dialog buttons (Apply or OK plus Cancel) or a single Close button inside a
 * ButtonListControl, and relabels them from resources whenever Type changes. Switching to Close
 * removes the first button but parks its state in hiddenApply, so switching back reinserts the
 * same ButtonState ahead of Cancel. That parked state and the type travel through view state
 * alongside the base state. On load, the hidden button is restored before Type is assigned, so the
 * reinsertion logic sees it.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls {
    [DefaultProperty("Type"),
    ToolboxData("<{0}:ApplyCancelControl runat=server></{0}:ApplyCancelControl>")]
    public class ApplyCancelControl : WebControl, INamingContainer {
        private ButtonListControl buttons = new ButtonListControl();
        private ApplyCancelType type;
        /// <summary>
        /// Holds the Apply/OK button state while Type is Close, and is null in the two-button
        /// layouts once it has been reinserted.
        /// </summary>
        private ButtonState hiddenApply;

        public ApplyCancelControl() {
            this.Controls.Add(buttons);

            // Setting Type here runs UpdateButtons, which builds the initial buttons.
            Type = ApplyCancelType.ApplyCancel;
        }

        [
        Description("The type of apply cancel control to display."),
        Category("Behavior"),
        DefaultValue(ApplyCancelType.ApplyCancel)
        ]
        public ApplyCancelType Type {
            get {
                return type;
            }
            set {
                type = value;
                // Every assignment reshapes or relabels the button list, even when the value is
                // unchanged.
                UpdateButtons();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICoreButtonState ApplyButton {
            get {
                if (buttons.Buttons.Count == 0)
                    return null;
                // In Close layout the only button is Close, so there is no apply button to hand
                // out.
                if (type == ApplyCancelType.Close)
                    return null;

                return buttons.Buttons[0];
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICoreButtonState CancelButton {
            get {
                if (buttons.Buttons.Count == 0)
                    return null;

                if (type == ApplyCancelType.Close)
                    return buttons.Buttons[0];
                return buttons.Buttons[1];
            }
        }

        /// <summary>
        /// Branches on the current button count rather than on the previous type. 0 builds from
        /// scratch, 1 means Close is showing, and 2 means a two-button layout. A count of 1 with
        /// Type Close leaves things as they are.
        /// </summary>
        private void UpdateButtons() {
            if (buttons.Buttons.Count == 0) {

                switch (type) {
                    case ApplyCancelType.ApplyCancel:
                        buttons.Buttons.Add(new ButtonState());
                        buttons.Buttons.Add(new ButtonState());

                        SetupApplyButton(buttons.Buttons[0]);
                        SetupCancelButton(buttons.Buttons[1]);
                        break;

                    case ApplyCancelType.OkCancel:
                        buttons.Buttons.Add(new ButtonState());
                        buttons.Buttons.Add(new ButtonState());

                        SetupOKButton(buttons.Buttons[0]);
                        SetupCancelButton(buttons.Buttons[1]);
                        break;

                    case ApplyCancelType.Close:
                        // When switching to close, we store out the apply state, so we can restore
                        // it later
                        hiddenApply = new ButtonState();

                        // The parked state is a fresh ButtonState here, because no apply button
                        // existed to keep.
                        buttons.Buttons.Add(new ButtonState());
                        SetupCloseButton(buttons.Buttons[0]);
                        break;
                }
            } else if (buttons.Buttons.Count == 1) {
                switch (type) {
                    case ApplyCancelType.ApplyCancel:
                        // Reinsert the hidden apply button
                        buttons.Buttons.Insert(0, hiddenApply);
                        // Cleared so that a later switch to Close parks whatever is then the first
                        // button.
                        hiddenApply = null;

                        SetupApplyButton(buttons.Buttons[0]);
                        SetupCancelButton(buttons.Buttons[1]);
                        break;

                    case ApplyCancelType.OkCancel:
                        // Reinsert the hidden apply button
                        buttons.Buttons.Insert(0, hiddenApply);
                        hiddenApply = null;

                        SetupOKButton(buttons.Buttons[0]);
                        SetupCancelButton(buttons.Buttons[1]);
                        break;
                }
            } else if (buttons.Buttons.Count == 2) {
                switch (type) {
                    case ApplyCancelType.ApplyCancel:
                        // Cancel is already at index 1, so only the first button needs new labels.
                        SetupApplyButton(buttons.Buttons[0]);
                        break;

                    case ApplyCancelType.OkCancel:
                        SetupOKButton(buttons.Buttons[0]);
                        break;

                    case ApplyCancelType.Close:
                        // When switching to close, we store out the apply state, so we can restore
                        // it later
                        if (hiddenApply == null)
                            hiddenApply = buttons.Buttons[0];
                        // If hiddenApply already holds state, for example restored from view
                        // state, that state is kept and the current first button is dropped.
                        buttons.Buttons.RemoveAt(0);

                        SetupCloseButton(buttons.Buttons[0]);
                        break;
                }
            }
        }

        private void SetupApplyButton(ButtonState button) {
            button.Text = ApplyCancelControl_Resources.ApplyButtonText;
            button.AccessKey = ApplyCancelControl_Resources.ApplyButtonAccessKey;
            button.ToolTip = ApplyCancelControl_Resources.ApplyButtonToolTip;
        }
        private void SetupOKButton(ButtonState button) {
            button.Text = ApplyCancelControl_Resources.OKButtonText;
            button.AccessKey = ApplyCancelControl_Resources.OKButtonAccessKey;
            button.ToolTip = ApplyCancelControl_Resources.OKButtonToolTip;
        }
        private void SetupCancelButton(ButtonState button) {
            button.Text = ApplyCancelControl_Resources.CancelButtonText;
            button.AccessKey = ApplyCancelControl_Resources.CancelButtonAccessKey;
            button.ToolTip = ApplyCancelControl_Resources.CancelButtonToolTip;
        }
        private void SetupCloseButton(ButtonState button) {
            button.Text = ApplyCancelControl_Resources.CloseButtonText;
            button.AccessKey = ApplyCancelControl_Resources.CloseButtonAccessKey;
            button.ToolTip = ApplyCancelControl_Resources.CloseButtonToolTip;
        }

        /// <summary>
        /// Expects the three-slot array written by SaveViewState. Slot 1 is null when no apply
        /// state was parked.
        /// </summary>
        protected override void LoadViewState(object savedState) {
            object[] items = (object[])savedState;
            base.LoadViewState(items[0]);

            if (items[1] != null) {
                // Resurrect the hidden apply button from the ViewState
                if (hiddenApply == null) {
                    hiddenApply = new ButtonState();
                }
                hiddenApply.UpdateFromViewState((object[])items[1]);
            } else {
                hiddenApply = null;
            }
            // Assigned last so UpdateButtons sees the restored hiddenApply when it reshapes the
            // list.
            Type = (ApplyCancelType)(int)items[2];
        }

        /// <summary>
        /// Slot 0 holds the base state, slot 1 the parked apply button (or null), and slot 2 the
        /// type as an int.
        /// </summary>
        protected override object SaveViewState() {
            object[] itemsSave = new object[3];
            itemsSave[0] = base.SaveViewState();
            // Keep the hidden apply button in the view state.
            if (hiddenApply != null) {
                itemsSave[1] = hiddenApply.ToViewState();
            }
            itemsSave[2] = (int)Type;
            return itemsSave;
        }
    }
}
