namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void SVSLayerDetailsRowChangeEventHandler(object sender, SVSLayerDetailsRowChangeEvent e);
}
