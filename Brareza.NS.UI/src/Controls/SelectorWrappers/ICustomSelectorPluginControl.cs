namespace Brareza.NS.UI.Controls.SelectorWrappers
{
    /// <summary>
    /// Describe the interface to a Custom Selector Plugin
    /// </summary>
    public interface ICustomSelectorPluginControl
    {
        /// <summary>
        /// Script for the Add Button OnClick Event
        /// </summary>
        string CustomSelectorControlOnAddButtonClick {get;}

        /// <summary>
        /// Script used to get an XML document of the selected resources
        /// </summary>
        string CustomSelectorControlGetSelection { get;}
    }
}
