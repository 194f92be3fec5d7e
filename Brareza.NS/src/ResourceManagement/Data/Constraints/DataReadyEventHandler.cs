/*
 * Generic event delegate that passes a sender and a DataReadyEventArgs<T> payload.
 */
using Brareza.NS;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	public delegate void DataReadyEventHandler<T>(
		object sender,
		DataReadyEventArgs<T> dataObject);
}
