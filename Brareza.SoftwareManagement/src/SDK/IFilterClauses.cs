using System.Collections.Generic;

namespace Brareza.SoftwareManagement.SDK
{
    public interface IFilterClauses
    {
        FilterDefinitions.Operations Glue { get; }
        IEnumerable<IFilterLiterals> Clauses { get; }
    }
}
