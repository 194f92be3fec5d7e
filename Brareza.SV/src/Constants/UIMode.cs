namespace Brareza.SV.Constants
{
	/// <summary>
	/// The page or wizard a shared control is shown in; controls show and enable their fields by it.
	/// </summary>
	public enum UIMode
	{
		Create,
		Edit,
		Cloning,
		Basic,
		AdvancedJob,
		WizardMode,
		Advertisement,
		License,
		Resource,
		Task
	}
}
