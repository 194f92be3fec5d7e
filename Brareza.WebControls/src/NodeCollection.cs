/*
 * A List of Node that adds nothing beyond its parameterless constructor.
 */
using System.Collections.Generic;
using Brareza.WebControls;

public class NodeCollection : List<Node>
{
    public NodeCollection()
        : base()
    {}
}
