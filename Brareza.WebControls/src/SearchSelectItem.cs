using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Data.SqlClient;
using System.Data.OleDb;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
    /// <summary>
    /// This is a SearchSelectItem.
    /// </summary>
    public class SearchSelectItem : ISearchSelectItem
    {
        /// <summary>
        /// This is the text.
        /// </summary>
        private string _text;

        /// <summary>
        /// This is the value.
        /// </summary>
        private string _value;

        /// <summary>
        /// This is the constructor.
        /// </summary>
        public SearchSelectItem()
        {
            // Empty strings rather than null, so Text and Value can be used without null checks
            // after default construction.
            _text = string.Empty;
            _value = string.Empty;
        }

        /// <summary>
        /// This is the constructor.
        /// </summary>
        /// <param name="text">The display text of the item.</param>
        /// <param name="value">The value of the item.</param>
        public SearchSelectItem(string text, string value)
        {
            // Values are stored as given; null is allowed here, unlike the default constructor.
            _text = text;
            _value = value;
        }

        /// <summary>
        /// This is the constructor.
        /// </summary>
        /// <param name="item">An instance of IOpenSaveItem that contains the data the instance
        /// of this class will have.</param>
        public SearchSelectItem(IOpenSaveItem item)
        {
            // Copies the text and value once; later changes to the source item are not reflected.
            _text = item.Text;
            _value = item.Value;
        }

        /// <summary>
        /// This is the display text of the item.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary>
        /// This is the value.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
