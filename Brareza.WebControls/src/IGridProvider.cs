/*
 * Grid data contract: returns DataSets, optionally for an id, and exposes the selected id, filter
 * XML, a completeness flag and a menu provider.
 */
using System.Data;
using System.Xml;

namespace Brareza.WebControls
{
    public interface IGridProvider : IProvider
    {
        IMenuProvider ContextMenuDataProvider { get; }

        string SelectedId { get; set; }

        XmlDocument FilterXml { get; set; }

        bool IsGridDataComplete { get; }

        DataSet GetGridData();
        DataSet GetGridData(string id);
    }


}
