namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void WindowsOperatingSystemRowChangeEventHandler(object sender, WindowsOperatingSystemRowChangeEvent e);
}
