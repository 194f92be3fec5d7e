namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void SoftwareComponentRowChangeEventHandler(object sender, SoftwareComponentRowChangeEvent e);
}
