using System;
using System.Web.UI;

namespace Brareza.NS.UI.SiteServer
{
    /// <summary>
    /// This is the interface that must be implemented by the objects inside a panel of the ServerSettingsControl.
    /// </summary>
    public interface IServerSettingsControlContent
    {
        /// <summary>
        /// The control placed in the panel; the other members handle the panel's commands and
        /// heading.
        /// </summary>
        Control Control { get; }
        void OnApply(EventArgs e);
        void OnCancel(EventArgs e);
        void OnRestoreDefaults(EventArgs e);
        string GetSectionTitle();
        string GetSectionDescription();
    }
}
