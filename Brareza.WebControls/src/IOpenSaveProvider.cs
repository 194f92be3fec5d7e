using System.Collections.Generic;
using System.Xml;

namespace Brareza.WebControls
{
    /// <summary>
    /// Defines the functionality needed by open and save dialogs
    /// </summary>
    public interface IOpenSaveProvider : IProvider
    {
        /// <summary>
        /// Lists existing items; SaveObject returns a string; OpenObject loads one item by its id.
        /// </summary>
        IList<IOpenSaveItem> GetExistingObjects();
        string SaveObject(XmlDocument dataDocument);
        XmlDocument OpenObject(string id);
    }
}
