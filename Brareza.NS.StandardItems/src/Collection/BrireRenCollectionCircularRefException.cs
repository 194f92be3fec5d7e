using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Brareza.Common;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Thrown when walking sub-collections reaches a collection that is already in the chain of
	/// parents.
	/// </summary>
	[Serializable]
	public class BrireRenCollectionCircularRefException : BrireRenException
	{
		GuidCollection m_parentList;
		Guid m_loopedGuid;

		/// <summary>
		/// Returns the parentList where we found the offending parent.
		/// </summary>
		public GuidCollection ParentList
		{
			get { return m_parentList; }
		}

		/// <summary>
		/// Returns the Guid of the collection where the circular reference was discovered.
		/// </summary>
		public Guid LoopedGuid
		{
			get { return m_loopedGuid; }
		}

		/// <summary>
		/// Creates a new instance of BrireRenCollectionCircularRefException
		/// </summary>
		public BrireRenCollectionCircularRefException(Guid loopedGuid, GuidCollection parentList)
		{
			m_loopedGuid = loopedGuid;
			m_parentList = parentList;
		}

		/// <summary>
		/// Creates a new instance of BrireRenCollectionCircularRefException
		/// used for serialization
		/// </summary>
		protected BrireRenCollectionCircularRefException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			// These key names must match the ones in GetObjectData, or deserialization fails.
			m_loopedGuid = (Guid)info.GetValue("myLoopedGuid", typeof(Guid));
			m_parentList = (GuidCollection)info.GetValue("myParentList", typeof(GuidCollection));
		}

		/// <summary>
		/// Overrides base class to implement serialization.
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("myLoopedGuid", LoopedGuid, typeof(Guid));
			// Both fields are written before the base data, under the same keys the deserializing
			// constructor reads.
			info.AddValue("myParentList", ParentList, typeof(GuidCollection));
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Overrides the ToString() method.
		/// </summary>
		public override string ToString()
		{
			// The message holds the looped Guid, the parent Guids separated by spaces (when the
			// list is present), and then the stack trace.
			String outStr = "Collection contains a circular reference in sub collection. " +
				"Guid of collection where discovered = " + LoopedGuid.ToString() + ".\n";
			outStr += "Parent list for this collection: ";
			int i;
			if (ParentList != null)
			{
				for (i = 0; i < ParentList.Count; i++)
					outStr += ParentList[i].ToString() + " ";
			}
			outStr += StackTrace;
			return outStr;
		}
	}
}
