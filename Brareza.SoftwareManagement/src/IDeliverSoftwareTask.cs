namespace Brareza.SoftwareManagement
{
	public interface IDeliverSoftwareTask
	{
		bool IsTaskChanged();
	}
}
