namespace Brareza.TaskManagement.UI.Controls
{
    /// <summary>
    /// Info about how the top and bottom sections should be aligned with the update panel frame
    /// </summary>
    public enum TopBottomSectionStyle { FixedBottom, FixedTop, AutoAdjustTop, AutoAdjustBottom }
}
