/*
 * Holds a list of status events; Clone returns a new list of the same size that refers to the same
 * event objects, so it copies the list but not the events.
 */
using System.Collections.Generic;
using System;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	[Serializable]
	public class BrarezaServerStatusEventCollection : List<BrarezaServerStatusEvent>
	{
		public BrarezaServerStatusEventCollection() : base()
		{
		}

		public BrarezaServerStatusEventCollection( int capacity ) : base(capacity)
		{
		}

		public BrarezaServerStatusEventCollection Clone()
		{
			BrarezaServerStatusEventCollection newclone = new BrarezaServerStatusEventCollection( Count );
			newclone.AddRange( this );
			return newclone;
		}
	}
}
