namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void ServicePackRowChangeEventHandler(object sender, ServicePackRowChangeEvent e);
}
