using Brareza.Database;

namespace Brareza.NS.DataAccessLayer
{
	/// <summary>
	/// Base of the server's data access layers: T's abstract stored-procedure methods are implemented at run time.
	/// </summary>
	public abstract class DataAccessLayer<T> : IDataAccessLayer where T : DataAccessLayer<T>
	{
		public static T Instance
		{
			get { return (T)NSDataAccessLayerGenerator.Default.GetConcreteDataAccessLayer(typeof(T)); }
		}
	}
}
