/*
 * Maps one collection of guids to another collection of guids.
 */
using Brareza.Common;

namespace Brareza.TaskManagement.UI.Controls
{
    public interface IResourceDataProvider
    {
        GuidCollection GetResourceData(GuidCollection guids);
    }
}
