/*
 * Declares a removal policy tied to an ObjectCache by Init, told of keys through Add, Remove and
 * Notify, and run by Execute.
 */
namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for IScavengingAlgorithm.
	/// </summary>
	[System.Obsolete("This will be removed or made internal to the platform.")]
	public interface IScavengingAlgorithm
	{
		void Init(ObjectCache cache);
		void Notify(string key);
		void Execute();
		void Add(string key);
		void Remove(string key);
		void Clear();
	}
}
