namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void InstalledSoftwareRowChangeEventHandler(object sender, InstalledSoftwareRowChangeEvent e);
}
