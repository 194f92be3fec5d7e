/*
 * Customises the picker that the multi-row control builds for a foreign key: the base picker is
 * kept, but it is bound to a fixed class identifier and not limited to that base class.
 */
using Brareza.NS.UI.Controls;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// Summary description for AuthorizedCollectionsCtrl.
    /// </summary>
    [System.Runtime.InteropServices.Guid("9FFED41C-7349-4c7c-AB3B-513ECE146EC2")]
    public class AuthorizedCollectionsCtrl : MultiRowDataClassExt
    {
        protected override System.Web.UI.WebControls.WebControl SetupCustomPickerCtrl(DataClassForeignKey ForeignKey, int NCount)
        {
            GenericItemPickerCtrl ctrl = (GenericItemPickerCtrl) base.SetupCustomPickerCtrl(ForeignKey, NCount);
            // Setting BaseClassOnly to false lets the picker offer items of derived classes as
            // well.
            ctrl.BaseClassOnly = false;
            ctrl.ClassGuid = "b8b666e1-fed3-4482-8d5a-0895658317b2";
            return ctrl;
        }
    }
}
