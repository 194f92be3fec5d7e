/*
 * An ordered list of control guids built on CollectionBase. Add refuses duplicates, and lookup and
 * removal compare the guids one by one.
 */
using System;
using System.Collections;

namespace Brareza.TaskManagement
{
	public class TaskControlList : CollectionBase
	{
		public int Add(Guid controlGuid)
		{
			// Add throws when the guid is already present. Insert places a guid without this
			// check.
			if (Contains(controlGuid)) throw new Exception("The guid " + controlGuid.ToString("B") + " has already been added");
			return InnerList.Add(controlGuid);
		}

		public void Insert(int index, Guid controlGuid)
		{
			InnerList.Insert(index, controlGuid);
		}

		public bool Contains(Guid controlGuid)
		{
			bool found = false;

			foreach (Guid g in InnerList) 
			{
                if (g == controlGuid)
				{
					found = true;
					break;
				}
			}

			return found;
		}

		/// <summary>
		/// Removes only the first match, and does nothing when the guid is absent.
		/// </summary>
		public void Remove(Guid controlGuid)
		{
			for (int pos = 0; pos < InnerList.Count; pos++)
			{
                if ((Guid)InnerList[pos] == controlGuid)
				{
					InnerList.RemoveAt(pos);
					return;
				}
			}
		}

		public Guid this[int index]
		{
			get { return (Guid) InnerList[index]; }
		}
	}
}
