/*
 * Item that arranges scope collections under parent scopes. Add, Remove and Move each come in an
 * IScopeCollection form and a Guid form, and Children and Count describe the set.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Scoping
{
	[ Guid("74B285FB-AD54-488f-8A74-6A4F62F07B25") ]
	public interface IScopeSet : IItem
	{
		void Add(
			IScopeCollection scope,
			IScopeCollection parentScope );

		void Add(
			Guid scope,
			Guid parentScope );
		
		void Remove(
			IScopeCollection scope );

		void Remove(
			Guid scope );

		void Move(
			IScopeCollection scope,
			IScopeCollection newParentScope );

		void Move(
			Guid scope,
			Guid newParentScope );

		IScopeCollectionList Children
		{ get; }

		int Count
		{ get; }
	}
}
