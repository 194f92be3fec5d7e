/*
 * Holds grid add/remove column items in a typed list built on CollectionBase. The indexer setter,
 * Add and Insert set each item's image path from its Checked flag before storing it. Contains,
 * Remove and RemoveAt go straight to the underlying list.
 */
namespace Brareza.WebControls
{
    using System;
    using System.Collections;

    public class GridAddRemoveColumnItemCollection : CollectionBase
    {
        public GridAddRemoveColumnItem this[int index]
        {
            get
            {
                return (GridAddRemoveColumnItem) this.List[index];
            }
            set
            {
                // The path is set before storing, so it reflects Checked at the moment of
                // assignment. Changing Checked afterwards leaves the old image in place.
                GetImageLocation(ref value);
                this.List[index] = value;
            }
        }

        public int Add(GridAddRemoveColumnItem GridAddRemoveColumnItem)
        {
            GetImageLocation(ref GridAddRemoveColumnItem);
            // Returns the index at which the item was appended.
            return this.List.Add(GridAddRemoveColumnItem);
        }

        public bool Contains(GridAddRemoveColumnItem GridAddRemoveColumnItem)
        {
            return this.List.Contains(GridAddRemoveColumnItem);
        }

        /// <summary>
        /// Checked items get check.gif and unchecked items get empty.gif, both looked up under the
        /// GridControl resource group.
        /// </summary>
        private void GetImageLocation(ref GridAddRemoveColumnItem GridAddRemoveColumnItem)
        {
            if (GridAddRemoveColumnItem.Checked)
            {
                GridAddRemoveColumnItem.ImagePath = ResourceDealer.GetResourceLink("check.gif", "GridControl");
            }
            else
            {
                GridAddRemoveColumnItem.ImagePath = ResourceDealer.GetResourceLink("empty.gif", "GridControl");
            }
        }

        public void Insert(int index, GridAddRemoveColumnItem GridAddRemoveColumnItem)
        {
            GetImageLocation(ref GridAddRemoveColumnItem);
            this.List.Insert(index, GridAddRemoveColumnItem);
        }

        public void Remove(GridAddRemoveColumnItem GridAddRemoveColumnItem)
        {
            this.List.Remove(GridAddRemoveColumnItem);
        }

        public void RemoveAt(int index)
        {
            this.List.RemoveAt(index);
        }
    }
}
