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
    /// Represents a collection of GridControlClientTemplates.
    /// </summary>
    public class GridControlClientTemplateCollection : ClientTemplateCollection
    {
        /// <summary>
        /// Forwards to the grid's ClientTemplates rather than to the collection this class inherits
        /// from.
        /// </summary>
        private GridControl grid;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="theGrid">The grid containing the client templates.</param>
        public GridControlClientTemplateCollection(GridControl theGrid)
        {
            grid = theGrid;
        }

        /// <summary>
        /// Allows indexing into the collection.
        /// </summary>
        public GridControlClientTemplate this[int index]
        {
            get
            {
                // The cast fails if the grid holds a client template that is not a
                // GridControlClientTemplate.
                return (GridControlClientTemplate)grid.ClientTemplates[index];
            }
        }

        /// <summary>
        /// Number of items in the collection
        /// </summary>
        public int Count
        {
            get
            {
                // Counts the grid's templates, not the inherited base collection.
                return grid.ClientTemplates.Count;
            }
        }

        /// <summary>
        /// Adds a GridControlClientTemplate object to the collection.
        /// </summary>
        /// <param name="template">A GridControlClientTemplate object.</param>
        /// <returns>The index of the new object in the collection.</returns>
        public int Add(GridControlClientTemplate template)
        {
            // Adds to the grid's collection; the inherited base collection is left untouched.
            return grid.ClientTemplates.Add(template);
        }

        /// <summary>
        /// Removes a GridControlClientTemplate from the collection.
        /// </summary>
        /// <param name="index">The index of the object to remove in the collection.</param>
        public void RemoveAt(int index)
        {
            grid.ClientTemplates.RemoveAt(index);
        }
    }
}
