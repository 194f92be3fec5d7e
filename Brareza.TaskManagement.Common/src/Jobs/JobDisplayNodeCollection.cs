/*
 * Typed list of JobDisplayNode items built on CollectionBase; Add returns the index the new item
 * landed at.
 */
using Brareza.TaskManagement.Common.Execution;
using Brareza.DotNetLib.Collections;

namespace Brareza.TaskManagement.Common.Jobs
{
    public class JobDisplayNodeCollection : System.Collections.CollectionBase
    {
        public JobDisplayNode this[int index]
        {
            // Reads InnerList directly, so an index outside the list throws
            // ArgumentOutOfRangeException.
            get { return (JobDisplayNode)InnerList[index]; }
            set { InnerList[index] = value; }
        }

        public int Add(JobDisplayNode node)
        {
            return InnerList.Add(node);
        }
    }
}
