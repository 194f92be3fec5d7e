namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void InstalledFileDetailsRowChangeEventHandler(object sender, InstalledFileDetailsRowChangeEvent e);
}
