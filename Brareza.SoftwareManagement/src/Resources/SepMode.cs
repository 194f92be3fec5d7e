namespace Brareza.SoftwareManagement.Resources
{
	public enum SepMode
	{
		Undefined
	}
}
