using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;

namespace Brareza.Common.UI.Controls.Design
{
    /// <summary>
    /// Provides a design-time user interface for the <see cref="StatusPanel"/> class,
    /// including the ability to control any child controls in its format.
    /// </summary>
    public class StatusPanelDesigner : ControlDesigner
    {
        /// <summary>
        /// Initializes the designer with the specified component.
        /// </summary>
        /// <param name="component">The <see cref="IComponent"/> to associate with the designer.
        /// </param>
        /// <exception cref="InvalidOperationException">A designer can only be associated
        /// with one component, and it has already been initialized.
        /// </exception>
        /// <exception cref="ArgumentException">The specified component is null.
        /// </exception>
        public override void Initialize(IComponent component)
        {
            // The base call must run first so the component is attached before the view flags are
            // set.
            base.Initialize(component);

            // Indicates that the designer's Web server control tag should be replaced with its rendered
            // output after it loads and processes postback data
            SetViewFlags(ViewFlags.DesignTimeHtmlRequiresLoadComplete, true);
        }
    }
}
