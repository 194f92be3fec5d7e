namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void MSIProductsRowChangeEventHandler(object sender, MSIProductsRowChangeEvent e);
}
