namespace Brareza.SoftwareManagement.CommandLineUtility
{
	public enum SVSInstallMode
	{
		Import,
		ImportAndActivate,
		Activate,
		Deactivate,
		Delete,
		Reset,
		ResetAndActivate,
		ResetAndDeactivate,
		SetActiveOnStartUp,
		SetNotActiveOnStartUp,
		DeactivateAndDelete
	}
}
