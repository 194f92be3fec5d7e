/*
 * Handler called on resource type creation and deletion. Both methods receive the resource type as
 * a plain IItem.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// Summary description for IResourceTypeEventHandler.
	/// </summary>
	[Guid("3951C6C9-D5F6-4765-ACDF-E5CC4F864A70")]
	public interface IResourceTypeEventHandlerItem
	{
        void OnResourceTypeCreate(IItem resourceTypeItem);
        void OnResourceTypeDelete(IItem resourceTypeItem);
	}
}
