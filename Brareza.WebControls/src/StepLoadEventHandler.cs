/*
 * Delegate taking the WizardControl sender and WizardEventArgs, shaped like
 * StepUnloadEventHandler.
 */
namespace Brareza.WebControls
{
    public delegate void StepLoadEventHandler(WizardControl sender, WizardEventArgs e);


}
