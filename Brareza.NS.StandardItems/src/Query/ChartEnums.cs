using System;

namespace Brareza.NS.StandardItems.Query
{
    /// <summary>
    /// The numeric values may be stored, so keep them stable.
    /// </summary>
    [Serializable, Obsolete("6.0 reporting will be removed at some future date.")]
    public enum ChartingTypes
    {
        ColumnChart = 0,
        BarChart = 1,
        AreaChart = 2,
        LineChart = 3,
        PieChart = 4,
        BubbleChart = 5,
        ScatterChart = 6,
        HeatMapChart = 7,
        BarChart3D = 8,
        ColumnChart3D = 9,
        AreaChart3D = 10,
        LineChart3D = 11,
        HeatMapChart3D = 12,
        PieChart3D = 13,
        CandleChart = 14
    };

    [Serializable, Obsolete("6.0 reporting will be removed at some future date.")]
    public enum ChartColorStyle
    {
        /// <summary>
        /// Values after this one are numbered implicitly: 1, 2, 3.
        /// </summary>
        LinearRange = 0, // Follows the charts color even through X-Axis data groups
        LinearRandom, // Randomly picks a position on the chart's color linear color range
        PureRandom, // Randomly chooses from a list of colors
        WireFrame // Used only on surface charts
    }

    /// <summary>
    /// None (4) hides the legend.
    /// </summary>
    [Serializable, Obsolete("6.0 reporting will be removed at some future date.")]
    public enum ChartLegendLocation
    {
        Top = 0,
        Left = 1,
        Right = 2,
        Bottom = 3,
        None = 4
    };
}
