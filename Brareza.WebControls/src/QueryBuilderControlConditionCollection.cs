/*
 * Strongly typed list of QueryBuilderControlCondition items built on CollectionBase. Each member
 * casts to and from object and forwards to the base class's List. Order is preserved, and lookups
 * use the items' Equals. ToolboxItem(false) keeps the type out of the designer toolbox.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.Design;

namespace Brareza.WebControls
{
    /// <summary>
    /// Collection of QueryBuilderControlCondition items.
    /// </summary>
    [ToolboxItem(false)]
	public class QueryBuilderControlConditionCollection : CollectionBase
    {
        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the underlying
        /// list.
        /// </summary>
        public QueryBuilderControlCondition this[int index]
        {
            get { return (QueryBuilderControlCondition)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Returns the position the item was appended at; for example, the first Add on an empty
        /// collection returns 0.
        /// </summary>
        public int Add(QueryBuilderControlCondition Value)
        {
            return (List.Add((object) Value));
        }

        public bool Contains(QueryBuilderControlCondition Value)
        {
            return (List.Contains((object) Value));
        }

        public int IndexOf(QueryBuilderControlCondition Value)
        {
            // Returns -1 when the item is absent.
            return (List.IndexOf((object) Value));
        }

        /// <summary>
        /// An index equal to Count appends the item at the end.
        /// </summary>
        public void Insert(int index, QueryBuilderControlCondition Value)
        {
            List.Insert(index, (object) Value);
        }

        public void Remove(QueryBuilderControlCondition Value)
        {
            List.Remove((object) Value);
        }
    }
}
