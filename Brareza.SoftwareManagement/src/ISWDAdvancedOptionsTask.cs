namespace Brareza.SoftwareManagement
{
	public interface ISWDAdvancedOptionsTask
	{
		ISWDAdvancedOptions AdvancedOptions { get; }
	}
}
