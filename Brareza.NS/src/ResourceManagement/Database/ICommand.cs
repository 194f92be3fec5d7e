/*
 * Command contract: Execute receives an IDataLoaderInserter to act on.
 */
namespace Brareza.NS.ResourceManagement.Database
{
	internal interface ICommand
	{
		void Execute( IDataLoaderInserter inserter );
	}
}
