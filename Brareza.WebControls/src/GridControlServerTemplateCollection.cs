using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    /// <summary>
    /// Represents a collection of GridControlServerTemplates.
    /// </summary>
    public class GridControlServerTemplateCollection : CollectionBase
    {
        /// <summary>
        /// Holds no items itself; every member forwards to the grid's ServerTemplates, so
        /// CollectionBase's inner list stays empty.
        /// </summary>
        private GridControl grid;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="theGrid">The grid containing the server templates.</param>
        public GridControlServerTemplateCollection(GridControl theGrid)
        {
            grid = theGrid;
        }

        /// <summary>
        /// Allows indexing into the collection.
        /// </summary>
        public GridControlServerTemplate this[int index]
        {
            get
            {
                // Throws InvalidCastException if the grid holds a template of the base type that
                // is not a GridControlServerTemplate.
                return (GridControlServerTemplate)grid.ServerTemplates[index];
            }
            set
            {
                grid.ServerTemplates[index] = value;
            }
        }

        /// <summary>
        /// Number of items in the collection
        /// </summary>
        public int Count
        {
            get
            {
                // Hides CollectionBase.Count; code typed as CollectionBase sees the empty inner
                // list's count instead.
                return grid.ServerTemplates.Count;
            }
        }

        /// <summary>
        /// Adds a GridControlServerTemplate object to the collection.
        /// </summary>
        /// <param name="template">A GridControlServerTemplate object.</param>
        /// <returns>The index of the new object in the collection.</returns>
        public int Add(GridControlServerTemplate template)
        {
            // Templates go straight into the grid, so they are shared with anything else reading
            // grid.ServerTemplates.
            return grid.ServerTemplates.Add(template);
        }

        /// <summary>
        /// Removes a GridControlServerTemplate from the collection.
        /// </summary>
        /// <param name="index">The index of the object to remove in the collection.</param>
        public void RemoveAt(int index)
        {
            grid.ServerTemplates.RemoveAt(index);
        }

        /// <summary>
        /// Enumerates the grid's server templates.
        /// </summary>
        public new IEnumerator GetEnumerator()
        {
            return grid.ServerTemplates.GetEnumerator();
        }

        /// <summary>
        /// Clears the grid's server templates when the collection is cleared.
        /// </summary>
        protected override void OnClear()
        {
            grid.ServerTemplates.Clear();
        }
    }
}
