/*
 * Extends IItemClientConfig2 with a read-only PolicyPriority integer, the same member
 * IItemClientConfig4 declares.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.ItemManagement
{
	[Guid("2117e966-d906-46a6-8986-18b5affa2b6d")]
	public interface IItemClientConfigPriority : IItemClientConfig2
	{
		/// <exclude />
		int PolicyPriority
		{
			get;
		}
	}
}
