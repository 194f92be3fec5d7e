using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Collections;

namespace Brareza.Common.UI.Controls
{
    /// <summary>
    /// Adds the buttons from AdditionalButtons after the standard accept and cancel controls, each
    /// followed by a PadString spacer.
    /// </summary>
    public abstract class AcceptCancelMultiPanel : AcceptCancelPanel
    {
        private IDictionary _spacerTable = new Hashtable();

        /// <summary>
        /// Gets an array of additional Button controls to add to the accept/cancel panel.
        /// </summary>
        /// <value>An array of additional Button controls.</value>
        /// <remarks>
        /// The buttons will be rendered in the same order as they appear in the array. Overide this method to provide
        /// additional buttons in the accept/cancel panel.
        /// </remarks>
        public abstract Button[] AdditionalButtons
        {
            get;
        }

        protected override void CreateChildControls()
        {
            // The base controls must exist first so the extra buttons render after them.
            base.CreateChildControls();

            if (this.AdditionalButtons == null)
                return;

            foreach (Button button in this.AdditionalButtons)
            {
                this.Controls.Add(button);
                LiteralControl spacer = new LiteralControl(PadString);
                this.Controls.Add(spacer);
                // Keeps the spacer paired with its button, keyed by button; a button listed twice
                // keeps only its last spacer.
                _spacerTable[button] = spacer;
            }
        }
    }
}
