/*
 * Delegate for handlers taking the WizardControl sender and WizardEventArgs.
 */
namespace Brareza.WebControls
{
    public delegate void CancelEventHandler(WizardControl sender, WizardEventArgs e);


}
