namespace Brareza.SoftwareManagement.Utilities
{
    /// <summary>
    /// One operand of a product filter; a value starting with '!' is negated.
    /// </summary>
    public class FilterToken
    {
        public string Value { get; set; }
        public SoftwareProductFilterType Type { get; set; }
    }
}
