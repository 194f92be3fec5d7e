/*
 * Delegate taking the WizardControl sender and WizardEventArgs.
 */
namespace Brareza.WebControls
{
    public delegate void StepUnloadEventHandler(WizardControl sender, WizardEventArgs e);


}
