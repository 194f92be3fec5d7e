using System;
using System.Xml;

namespace Brareza.DotNetLib.Xml
{

    /// <summary>
    /// Utility code for reading/traversing Xml documents using the <see cref="XmlTextReader"/>.
    /// </summary>
    public static class XmlTextReaderHelper
    {
        /// <summary>
        /// Moves reader to the first element of the specified name.  If the specified element is not found, 
        /// an exception is thrown.
        /// </summary>
        /// <param name="r">XmlTextReader to move to the specified node.</param>
        /// <param name="nodeName">
        /// The LocalName of the target node.  
        /// This is the same as the name for non-namespace qualified elements.
        /// </param>
        public static void MoveToExpectedNodePreRead(XmlTextReader r, string nodeName)
        {
            // Forwards to the first element.
            while (r.Read()) {
                // MoveToContent skips comments, processing instructions and whitespace, so the
                // loop stops at the first element or end tag after the current node.
                r.MoveToContent();

                if (r.NodeType == XmlNodeType.Element)
                    break;
            }

            // At end of input the loop exits without finding an element, so LocalName is then
            // empty and the name check throws.
            if (String.Compare(r.LocalName, nodeName) != 0)
                throw new System.Xml.XmlException("Unable to find node named \""
                    + nodeName + "\".  Found node \"" + r.LocalName + "\" instead");
        }

        /// <summary>
        /// Moves to element node with <paramref name="nodeName"/>.
        /// Throws <see cref="XmlException">XmlException</see> if such node or reader is not found.
        /// </summary>
        /// <param name="r">Reader to read from.</param>
        /// <param name="nodeName">Target node name.</param>
        /// <returns><c>This</c>.</returns>
        public static void MoveToExpectedNode(XmlReader r, string nodeName)
        {
            // The message uses the reader's position after the failed search, so it names the
            // element actually found, or is empty at end of input.
            if (!MoveToExpectedNodeNE(r, nodeName))
            {
                throw new XmlException("Unable to find node named \""
                                       + nodeName + "\".  Found node \"" + r.LocalName + "\" instead");
            }
        }

        /// <summary>
        /// Moves to element node with <paramref name="nodeName"/>.
        /// </summary>
        /// <param name="r">Reader to read from.</param>
        /// <param name="nodeName">Target node name.</param>
        /// <returns><c>true</c> if node is found, <c>false</c> otherwise.</returns>
        public static bool MoveToExpectedNodeNE(XmlReader r, string nodeName)
        {
            // Returns at once when already positioned on the target element, so calling this twice
            // in a row does not skip past it.
            if (r.LocalName == nodeName && r.NodeType == XmlNodeType.Element)
                return true;

            // Forwards to the first element.
            while (r.Read())
            {
                r.MoveToContent();

                if (r.NodeType == XmlNodeType.Element)
                    break;
            }

            // Only the first element after the current node is compared; a sibling with the wanted
            // name further on is never reached.
            return r.LocalName == nodeName;
        }


        /// <summary>
        /// Moves to the next element node.
        /// </summary>
        /// <param name="r">Reader to move.</param>
        /// <returns>
        /// <c>true</c> if new <see cref="XmlTextReader.NodeType"/> is Element. <c>false</c> if no more nodes.
        /// The <see cref="XmlTextReader.NodeType">XmlTextReader.NodeType</see> is undefined.
        /// </returns>
        public static bool MoveToNextElementPreRead(XmlTextReader r)
        {
            // Always advances at least once, so the current element is skipped even when it is an
            // element.
            while (r.Read()) {
                r.MoveToContent();

                if (r.NodeType == XmlNodeType.Element)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Moves to the next element node.
        /// </summary>
        /// <param name="r">Reader to move.</param>
        /// <returns>
        /// <c>true</c> if new <see cref="XmlTextReader.NodeType"/> is Element. <c>false</c> if no more nodes.
        /// The <see cref="XmlTextReader.NodeType">XmlTextReader.NodeType</see> is undefined.
        /// </returns>
        public static bool MoveToNextElement(XmlTextReader r)
        {
            // Unlike the PreRead variant, a reader already on an element is not advanced, so this
            // returns true without moving.
            while (r.NodeType != XmlNodeType.Element) {
                // EOF.
                if (!r.Read())
                    return false;

                // Skip non-elements.						    
                r.MoveToContent();
            }

            return true;
        }


        /// <summary>
        /// Reads all nodes in the current element and returns the text they contain.
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">The r parameter is null.</exception>
        /// <exception cref="XmlException">
        /// An error occurred while parsing an XML fragment.
        /// </exception>
        public static string ReadInnerText(XmlTextReader r)
        {
            using (var strBuilder = Brareza.DotNetLib.Threading.StringBuilderCache.Get(256))
            {
                // ReadSubtree limits reading to the current element; the outer reader's position
                // after this depends on the subtree reader being consumed.
                XmlReader subtree = r.ReadSubtree();
                while (subtree.Read())
                {
                    // For a whitespace node with no content after it this loop does not advance
                    // the reader.
                    while (subtree.NodeType == XmlNodeType.Whitespace ||
                           subtree.NodeType == XmlNodeType.SignificantWhitespace)
                    {
                        subtree.MoveToContent();
                    }
                    // Collect textReader datas
                    while ((subtree.NodeType == XmlNodeType.CDATA) ||
                           ((subtree.NodeType == XmlNodeType.Element && !subtree.IsEmptyElement)) ||
                           (subtree.NodeType == XmlNodeType.Text))
                    {
                        // ReadString concatenates text, CDATA and whitespace up to the next markup
                        // and then moves the reader, so this loop advances until a non-text node
                        // is reached.
                        strBuilder.Append(subtree.ReadString());
                    }
                }

                return strBuilder.ToString();
            }
        }
    }
}
