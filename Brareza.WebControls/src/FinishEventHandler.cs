/*
 * Delegate taking the WizardControl sender and WizardEventArgs, shaped like CancelEventHandler.
 */
namespace Brareza.WebControls
{
    public delegate void FinishEventHandler(WizardControl sender, WizardEventArgs e);


}
