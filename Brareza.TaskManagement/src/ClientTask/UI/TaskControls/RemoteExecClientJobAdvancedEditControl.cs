/*
 * Reuses the remote client task advanced editor with the exclusivity and prevent-sleep checkboxes
 * switched off, so neither is built, loaded or saved.
 */
namespace Brareza.TaskManagement.ClientTask.UI.TaskControls
{
    [System.Runtime.InteropServices.Guid("8be30f09-f232-41b4-919b-03cdfd1452a9")]
    public class RemoteExecClientJobAdvancedEditControl : RemoteExecClientTaskAdvancedEditControl
    {
        protected override bool ShowExclusivity => false;
        protected override bool ShowPreventingComputerFromSleeping => false;
    }
}
