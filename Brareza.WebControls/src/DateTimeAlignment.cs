namespace Brareza.WebControls
{
    /// <summary>
    /// alignment of date time selection controls
    /// </summary>
    public enum DateTimeAlignment
    {
        /// <summary>Labels along top, controls along bottom</summary>
        Vertical,
        /// <summary>Controls after their respective labels</summary>
        Horizontal
    }


}
