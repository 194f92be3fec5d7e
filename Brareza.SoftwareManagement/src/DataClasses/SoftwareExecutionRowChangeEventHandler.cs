namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void SoftwareExecutionRowChangeEventHandler(object sender, SoftwareExecutionRowChangeEvent e);
}
