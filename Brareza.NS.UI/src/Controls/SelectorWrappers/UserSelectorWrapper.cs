/*
 * Overrides StandAloneControlPageAbsolutePath so that the wrapper's stand-alone page path comes
 * from VirtualControlHandler. That path is built from the current page and the Type.GUID of the
 * UserSelector container control.
 */
namespace Brareza.NS.UI.Controls.SelectorWrappers
{
    [ System.Web.UI.ToolboxData( "<{0}:UserSelectorWrapper runat=\"server\"></{0}:UserSelectorWrapper>" ) ]
    public class UserSelectorWrapper : SelectorWrapperBase
    {
        protected override string StandAloneControlPageAbsolutePath
        {
            get
            {
                return VirtualControlHandler.GetVirtualWindowPath( this.Page, typeof( Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls.UserSelector ).GUID );
            }
        }
    }
}
