namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void SoftwareComponentKnownAsRowChangeEventHandler(object sender, SoftwareComponentKnownAsRowChangeEvent e);
}
