/*
 * Returns the web controls tied to a hierarchy-editable property, and those that are always
 * editable.
 */
using System.Collections.Generic;
using System.Web.UI;

namespace Brareza.TaskManagement.UI.PolicyControls
{
    public interface ITaskManagementPolicyEditHierarchyControl
    {
        IEnumerable<Control> HierarchyManagementHandler(string hierarchyEditableProperty);

        IEnumerable<Control> AlwaysHierarchyEditable();
    }
}
