namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void SoftwareReleaseRowChangeEventHandler(object sender, SoftwareReleaseRowChangeEvent e);
}
