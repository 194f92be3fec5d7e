using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.SDK
{
    public interface IProductFilter
    {
        FilterDNFTreeMonoid DNFExpression { get; }
    }
}
