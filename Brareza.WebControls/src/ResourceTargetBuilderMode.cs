namespace Brareza.WebControls
{
    /// <summary>
    /// Mode a resource target builder can be in
    /// </summary>
    public enum ResourceTargetBuilderMode
    {
        /// <summary>All Targets</summary>
        All,
        /// <summary>Users Only</summary>
        Users,
        /// <summary>Computers Only</summary>
        Computers,
        Aggregate,
        UserBasedAggregation,
        ComputerBasedAggregation
    }


}
