namespace Brareza.WebControls
{
    /// <summary>
    /// Defines how the Sections within the tabs will be arranged when in the Tab UI mode.
    /// </summary>
    public enum SectionSortOrderOptions
    {
        /// <summary>Simply add in the order the sections into the UISection array without sorting.</summary>
        OrderAdded,
        /// <summary>Starts with the section with the most tabs and ends with the section with the least.</summary>
        LargeToSmall,
        /// <summary>Starts with the section with the least tabs and ends with the section wiith the most.</summary>
        SmallToLarge
    }


}
