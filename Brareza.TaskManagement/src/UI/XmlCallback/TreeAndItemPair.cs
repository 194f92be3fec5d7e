/*
 * A serializable pair of a tree guid and an item guid, whose TreeGuid and ItemGuid properties read
 * and write the base pair's First and Second values.
 */
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common;
using System;
using System.Web;

namespace Brareza.TaskManagement.UI.XmlCallback
{
    [Serializable]
    public class TreeAndItemPair : DotNetLib.Collections.Pair<NSTreeGuid, NSItemGuid>
    {
        public NSTreeGuid TreeGuid
        {
            get { return First; }
            set { First = value; }
        }

        public NSItemGuid ItemGuid
        {
            get { return Second; }
            set { Second = value; }
        }

        #region Constructors
        public TreeAndItemPair() { }

        public TreeAndItemPair(NSTreeGuid tree, NSItemGuid item)
            : base(tree, item) { }
        #endregion
    }
}
