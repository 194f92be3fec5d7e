/*
 * Declares delegate signatures for scope events: a resource added or removed, a scope changed, and
 * a scope collection added, removed or moved.
 */
using System;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	public delegate void ResourceAddedEvent(System.Guid resourceGuid);
	public delegate void ResourceRemovedEvent(System.Guid resourceGuid);
	public delegate void ScopeChangeEvent(System.Guid scopeCollection);
	/// <summary>
	/// A move passes the collection together with its old and new parent GUIDs.
	/// </summary>
	public delegate void ScopeCollectionMoveEvent(System.Guid scopeCollectionGuid, System.Guid oldParentScopeCollectionGuid, System.Guid newParentScopeCollectionGuid);
	public delegate void ScopeCollectionAddEvent(System.Guid scopeCollectionGuid, System.Guid parentScopeCollectionGuid);
	public delegate void ScopeCollectionRemoveEvent(System.Guid scopeCollectionGuid);

}
