using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Platforms;

namespace Brareza.TaskManagement.ClientTask.Platforms
{
    /// <summary>
    /// Platform edit control contract, looked up by this fixed Guid, so the value must not change.
    /// </summary>
    [GuidAttribute("65795bc7-0e77-4e8f-b077-f1edbe32bc50")]
    public interface IPlatformEditControl
    {
		/// <param name="PlatformProviderGuid">Platform Provider class guid, which effectively scope the edit control</param>
		void Initialize(System.Guid PlatformProviderGuid);

		/// <summary>
		/// Sets the current platform type for the task that contains this advanced property edit control.
		/// </summary>
		/// <param name="currentPlatformType"></param>
		void SetCurrentPlatformType(PlatformType currentPlatformType);

        /// <summary>
        /// Serialized platform configuration that the control reads and writes.
        /// </summary>
        string PlatformConfiguration { get; set; }
        /// <summary>
        /// Checks the current platform configuration before it is saved.
        /// </summary>
        void ValidatePlatformConfiguration();
   }
}
