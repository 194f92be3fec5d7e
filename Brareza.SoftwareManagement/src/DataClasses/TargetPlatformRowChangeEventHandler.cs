namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void TargetPlatformRowChangeEventHandler(object sender, TargetPlatformRowChangeEvent e);
}
