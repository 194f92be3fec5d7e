/*
 * Read-only description of a platform provider: the name to display, the platform type it covers,
 * and the class guid of the edit control that goes with it.
 */
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Platforms;

namespace Brareza.TaskManagement.ClientTask.Platforms
{
    [GuidAttribute("b310d69c-9efa-4b0a-b1c9-5a0f4896c969")]
    public interface IPlatformProviderInfo
    {
        string DisplayName { get; }

        PlatformType PlatformType { get; }

        NSClassGuid PlatformEditControlGuid { get; }
    }
}
