using System.Xml;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Jobs;

namespace Brareza.TaskManagement.UI
{
    /// <summary>
    /// Supplies the advanced properties dialog with its controls and saving.
    /// </summary>
    public interface ITaskAdvancedProperties
    {
        /// <summary>
        /// Controls in the advanced popup dialog are dynamically loaded and have no local state.
        /// </summary>
        TaskControlList AdvancedEditControls { get; }
        /// <summary>
        /// Title of the advanced property dialog.
        /// </summary>
        string AdvancedDialogTitle { get; }
        /// <summary>
        /// Add the component execution tag to the xml document node.
        /// </summary>
        void SaveAdvancedProperties(XmlTextWriter wr);
        /// <summary>
        /// Sets state based on the component execution tag to the xml document node.
        /// </summary>
        [System.Obsolete("This method is no longer used.  It's no longer required by the advanced property dialog.")]
        void LoadAdvancedProperties(XmlNode node);

		/// <summary>
		/// Show the advanced platform section if true
		/// </summary>
    	bool ShowAdvancedPlatform { get; }

		/// <summary>
		/// Show the Advanced Properties section if true
		/// </summary>
		bool ShowAdvancedProperties { get; }
    }

}
