using System;
using System.Collections;

namespace Brareza.TaskManagement.Common.Jobs{
	/// <summary>
	/// Collection of job nodes
	/// </summary>
	public class JobNodeCollection : CollectionBase
	{
        /// <summary>
        /// If the list is locked you cannot add any more items to the collection
        /// </summary>
        protected bool m_locked;
        /// <summary>
        /// Accessor for locked
        /// </summary>
        public bool Locked
        {
            get
            {
                return m_locked;
            }
            set
            {
                m_locked = value;
            }
        }

		public JobNodeCollection()
		{
		}

		/// <summary>
		/// Adds a node to the end of the collection
		/// </summary>
		/// <param name="node"></param>
		public int Add( IBaseJobNode node )
		{
            // Locking only blocks Add and Insert; the indexer setter and the removals inherited
            // from CollectionBase still change the list.
            if (Locked)
            {
                throw new Exception("This list has been locked and cannot have new items added");
            }
            return this.InnerList.Add(node);
		}

        /// <summary>
        /// Inserts a node at the given position
        /// </summary>
        /// <param name="index"></param>
        /// <param name="node"></param>
        public void Insert( int index, IBaseJobNode node )
        {
            if (Locked)
            {
                throw new Exception("This list has been locked and cannot have new items added");
            }
            this.InnerList.Insert(index, node);
        }

        /// <summary>
		/// Index access to the nodes
		/// </summary>
		public IBaseJobNode this[int index]
		{
			get
			{
				return (IBaseJobNode)this.InnerList[index];
			}
			set 
			{
				// The setter skips both the lock check and the parent update.
				this.InnerList[index] = value;
			}
		}
	}
}
