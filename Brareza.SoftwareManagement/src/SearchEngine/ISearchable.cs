using System;

namespace Brareza.SoftwareManagement.SearchEngine
{
	public interface ISearchable
	{
		Guid SearchEngineClassGuid { get; }
	}
}
