namespace Brareza.TaskManagement.Common
{
	/// <summary>
	/// Marks an exception thrown when an item version can not be loaded.
	/// </summary>
	public interface IItemVersionNotFoundException
	{
		ItemVersionGuid NotFoundVersionGuid { get; }
	}
}
