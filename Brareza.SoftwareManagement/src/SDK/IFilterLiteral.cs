namespace Brareza.SoftwareManagement.SDK
{
    public interface IFilterLiteral
    {
        FilterDefinitions.ArgType FirstArgument { get; }
        FilterDefinitions.PredicateType Predicate { get; }
        string SecondArgument { get; }
    }
}
