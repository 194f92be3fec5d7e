/*
 * Maps each item Guid to one task version Guid, since dictionary keys are unique, and exposes a
 * type-wide Guid shared by every instance through ObjectCacheTypeGuid.
 */
using System;
using System.Collections.Generic;

using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// Summary description for LatestItemVersionCollection.
	/// </summary>
	public class LatestItemVersionCollection  : Dictionary< NSItemGuid, TaskVersionGuid > 
	{
		protected static Guid m_ObjectCacheTypeGuid = new Guid( "31ebb458-73b8-4261-9ba5-8ffb03f33935" );
		public static Guid ObjectCacheTypeGuid
		{
			get { return LatestItemVersionCollection.m_ObjectCacheTypeGuid; }
		}
		public LatestItemVersionCollection()
		{
		}

	}
}
