using System.Collections.Generic;

namespace Brareza.SoftwareManagement.SDK
{
    public interface IFilterLiterals
    {
        FilterDefinitions.Operations Glue { get; }
        IEnumerable<IFilterLiteral> Clauses { get; }
    }
}
