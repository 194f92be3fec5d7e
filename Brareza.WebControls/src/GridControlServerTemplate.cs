using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ComponentArt.Web.UI;
using Brareza.WebControls;

namespace Brareza.WebControls
{
    /// <summary>
    /// A wrapper around the ComponentArt.Web.UI.GridServerTemplate type.
    /// </summary>
    public class GridControlServerTemplate : GridServerTemplate
    {

        /// <summary>
        /// The type of edit interface a column implements.
        /// </summary>
        public enum GridColumnEditControlType
        {
            /// <summary>
            /// The GridControl does not implement an edit interface.
            /// </summary>
            Default,

            /// <summary>
            /// The GridControl implements a customized edit interface using the client-side attributes EditControlId, CustomEditGetExpression, and CustomEditSetExpression.
            /// </summary>
            Custom,

            /// <summary>
            /// The GridControl includes an EditCommand column.
            /// </summary>
            EditCommand,

            /// <summary>
            /// The GridControl implements an HTML text input field.
            /// </summary>
            TextBox,

            /// <summary>
            /// The GridControl implements an HTML textarea input field.
            /// </summary>
            TextArea,
        }
    }
}
