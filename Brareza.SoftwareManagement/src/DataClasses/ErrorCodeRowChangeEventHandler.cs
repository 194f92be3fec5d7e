namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void ErrorCodeRowChangeEventHandler(object sender, ErrorCodeRowChangeEvent e);
}
