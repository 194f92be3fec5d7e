namespace Brareza.WebControls
{
    public enum InputFormat
    {
        /// <summary>
        /// Input filtering modes; Unfiltered applies no filtering.
        /// </summary>
        Text,
        Unfiltered,
        Password,
        /// <summary>
        /// For instances when the only acceptible text is numeric.
        /// </summary>
        Numeric,
        /// <summary>
        /// Used when entering SQL by the developer. Note that currently SQL does not encode
        /// much and it does not assume anything about end users.
        /// </summary>
        Sql,
        /// <summary>
        /// Strips the text of HTML.
        /// </summary>
        Html,
        /// <summary>
        /// Makes into HTML storable
        /// </summary>
        Xml
    }


}
