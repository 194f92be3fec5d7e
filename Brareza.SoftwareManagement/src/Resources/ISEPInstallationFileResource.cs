namespace Brareza.SoftwareManagement.Resources
{
	public interface ISEPInstallationFileResource
	{
	}
}
