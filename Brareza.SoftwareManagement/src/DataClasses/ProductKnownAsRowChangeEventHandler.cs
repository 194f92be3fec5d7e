namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void ProductKnownAsRowChangeEventHandler(object sender, ProductKnownAsRowChangeEvent e);
}
