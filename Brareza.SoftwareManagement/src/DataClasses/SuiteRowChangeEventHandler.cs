namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void SuiteRowChangeEventHandler(object sender, SuiteRowChangeEvent e);
}
