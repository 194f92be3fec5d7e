using System;
using System.Collections.Generic;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// The live objects of the process by their unique id; registering gives an object without one a new id.
	/// </summary>
	internal static class SellarixUniqueObjects
	{
		private static readonly Dictionary<Guid, WeakReference> Objects = new Dictionary<Guid, WeakReference>();

		public static void Register(ISellarixUnique obj)
		{
			lock (Objects)
			{
				if (obj.UniqueId == Guid.Empty)
				{
					obj.UniqueId = Guid.NewGuid();
				}
				Objects[obj.UniqueId] = new WeakReference(obj);
			}
		}

		public static void Unregister(ISellarixUnique obj)
		{
			lock (Objects)
			{
				Objects.Remove(obj.UniqueId);
			}
		}
	}
}
