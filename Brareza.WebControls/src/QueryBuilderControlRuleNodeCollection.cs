namespace Brareza.WebControls
{
    using System;
    using System.ComponentModel;
    using System.Collections;

    /// <summary>
    /// Class: QueryBuilderControlRuleNodeCollection -- a collection for QueryBuilderControlRuleNode objects
    /// <seealso cref="QueryBuilderControlRuleNode"/>
    /// </summary>
    [ToolboxItem(false)]
    public class QueryBuilderControlRuleNodeCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Indexer: index -- indexer on a zero-based integral value
        /// </summary>
        /// <value>
        /// value type = <seealso cref="QueryBuilderControlRuleNode"/> = 
        /// the QueryBuilderControlRuleNode at the given position
        /// </value>
        public QueryBuilderControlRuleNode this[ int index ]
        {
            get
            {
                // An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
                return ( (QueryBuilderControlRuleNode)List[ index ] );
            }
            set
            {
                List[ index ] = value;
            }
        }

        /// <summary>
        /// Method: Add -- adds a QueryBuilderControlRuleNode to the collection
        /// </summary>
        /// <param name="node"> <seealso cref="QueryBuilderControlRuleNode"/> = the node to add</param>
        /// <returns> an integer indicating the insert point</returns>
        public int Add( QueryBuilderControlRuleNode node )
        {
            // Returns the new node's index, equal to the count before the add. Duplicates are
            // accepted, while null is rejected by CollectionBase validation with
            // ArgumentNullException.
            return( List.Add( node ) );
        }

        /// <summary>
        /// Method: Contains -- indicates whether the passed node is currently in the collection
        /// </summary> 
        /// <param name="node"> <seealso cref="QueryBuilderControlRuleNode"/> = the node in question</param>
        /// <returns> a boolean value indicating whether the node is in the collection</returns>
        public bool Contains( QueryBuilderControlRuleNode node )
        {
            // Matching uses the node's Equals, so a distinct but equal node also counts as
            // present.
            return( List.Contains( node ) );
        }

        /// <summary>
        /// Method: IndexOf -- returns the index of the passed node, or -1 if the node is not present
        /// </summary>
        /// <param name="node"> <seealso cref="QueryBuilderControlRuleNode"/> = the node in question</param>
        /// <returns> an integer indicating in which position the node was found</returns>
        public int IndexOf( QueryBuilderControlRuleNode node )
        {
            return( List.IndexOf( node ) );
        }

        /// <summary>
        /// Method: Insert -- inserts a node at a particular position
        /// </summary>
        /// <param name="index"> the integral position in which to insert the node</param>
        /// <param name="node"> <seealso cref="QueryBuilderControlRuleNode"/> = the node to insert</param>
        public void Insert( int index, QueryBuilderControlRuleNode node )
        {
            // An index equal to Count appends; anything beyond that, or negative, throws
            // ArgumentOutOfRangeException.
            List.Insert( index, node );
        }

        /// <summary>
        /// Method: Remove -- removes a QueryBuilderControlRuleNode from the collection
        /// </summary>
        /// <param name="node"> <seealso cref="QueryBuilderControlRuleNode"/> = the node to be removed</param>
        public void Remove( QueryBuilderControlRuleNode node )
        {
            // Only the first match is removed; a node not in the collection makes CollectionBase
            // throw ArgumentException.
            List.Remove( node );
        }
    }
}
