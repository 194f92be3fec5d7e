namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void VersionKnownAsRowChangeEventHandler(object sender, VersionKnownAsRowChangeEvent e);
}
