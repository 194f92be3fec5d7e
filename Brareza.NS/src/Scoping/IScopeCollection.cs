using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;

namespace Brareza.NS.Scoping
{
	// Overview:
	// We've broken up our ScopeSet implementation into many components.
	// IScopeCollection + IScopeSet are two read-only interfaces.
	// IScopeCollectionModify is used by an implementation of IScopeSet
	// to update the underlying collections.
	// These handles are given out to the 'users' of ScopeSets.
	//
	// Internal implementations of IScopeSet know to cast the 
	// Instance to ScopeCollection and call ModifyScopeCollections
	// on it, this casting is considered safe because IScopeCollection + IScopeSet
	// are considered external interfaces and are not implemented externally, while
	// all outputs of internal implementations will be used in the 'users' of ScopeCollections.
	//
	// Do not mark this interface as 'internal' because we output it in external interfaces + implementations.

	[ Guid("B27C8220-07E7-4941-9EA1-0CC065BE94B6") ]
	public interface IScopeCollection : IItem
	{
		/// <summary>
		/// Children holds the child scopes. Members holds the resources in the scope, and
		/// DirectMembers the resources added to it directly.
		/// </summary>
		IScopeCollection Parent
		{ get; }

		IScopeCollectionList Children
		{ get; }

		IResourceList Members
		{ get; }

		IResourceList DirectMembers
		{ get; }

		IScopeSet ScopeSet
		{ get; }
	}

	/// <summary>
	/// Internal, and used only by IScopeSet implementations, to change the scopes.
	/// </summary>
	[ Guid("E0466962-11FD-4abb-B946-1805E113E545") ]
	internal interface IScopeCollectionModify : IScopeCollection, IItem
	{
		// Add / remove from specific scopes
		int Add( Guid resourceItemGuid );
		/// <summary>
		/// Add returns an int; Remove takes the same resource GUID.
		/// </summary>
		void Remove( Guid resourceItemGuid );
	}
}
