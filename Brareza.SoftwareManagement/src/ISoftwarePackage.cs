namespace Brareza.SoftwareManagement
{
	/// <summary>
	/// Marks a package resource of the software library.
	/// </summary>
	public interface ISoftwarePackage
	{
	}
}
