/*
 * Declares a parameterless callback type that returns an IDatabaseContext when invoked.
 */
namespace Brareza.Database.DataAccessLayer
{
	public delegate IDatabaseContext GetContextDelegate();
}
