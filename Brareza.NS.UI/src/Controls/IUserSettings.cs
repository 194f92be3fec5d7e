using System;
using System.Runtime.InteropServices;
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Fixed COM interface identity; changing this Guid breaks COM clients compiled against it.
    /// </summary>
    [Guid("7E7FD150-5443-47cf-934B-72619482E62C")]
    [Obsolete("This class will be removed or made internal to the platform.")]
    public interface IUserSettings
    {
         // gets or sets the control id of the host that implements this interface
        string UniquePersonalizationPageCtrlID
        {
            get;set;
        }

        // gets or sets the callback js function id to be called after the personalization is saved
        string ClientSideOnPersonalizationCallBack
        {
            get;set;
        }
   
        // registers script - copy hidden fields to grid values
        void RenderScriptSaveUserSettings( ClientScriptManager csm );

        // load and apply user settings
        // load user settings into grid, set all the personalized user settings/values
        void LoadUserSettings(string properties);
    }
}
