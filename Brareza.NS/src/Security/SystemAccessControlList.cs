using System;
using System.Collections.Generic;

namespace Brareza.NS.Security {
	/// <summary>
	/// Defines SystemAccessControlList.
	/// </summary>
	[Serializable]
	public class SystemAccessControlList : AccessControlList {
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public SystemAccessControlList() : base(AccessControlListType.System) {
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="flags">The flags to add to the AccessControlList.</param>
		public SystemAccessControlList(AccessControlListFlag flags) : base(AccessControlListType.System, flags) {
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Add the specified access control entry.
		/// </summary>
		/// <param name="ace">The access control entry to add.</param>
		/// <returns>The index the access control entry was added at.</returns>
		public int Add(AuditAccessControlEntry ace) {
			// The entry list is created lazily, so every read path below must treat a null list as
			// empty.
			if (m_aces == null) {
				m_aces = new AccessControlEntryCollection(); }

			return m_aces.Add(ace); }


		/// <summary>
		/// Specifies whether the access control entry is contained within this AccessControlList.
		/// </summary>
		/// <param name="ace">The access control entry to check for.</param>
		/// <returns>Returns true, if the access control entry is contained within this list - returns false otherwise.</returns>
		public bool Contains(AuditAccessControlEntry ace) {
			// A list that has never had an entry added holds no collection yet, so nothing can be
			// contained.
			if (m_aces == null) {
				return false; }

			return m_aces.Contains(ace); }


		/// <summary>
		/// Creates a copy of this Access Control List.
		/// </summary>
		/// <returns>The copy of this Access Control List.</returns>
		public SystemAccessControlList Copy() {
			// The copy keeps the same flags and gets its own copy of the entry collection, so
			// later adds or removes on either list leave the other unchanged.
			SystemAccessControlList copiedAccessControlList = new SystemAccessControlList(m_flags);
			if (m_aces != null) {
				copiedAccessControlList.m_aces = m_aces.Copy(); }

			return copiedAccessControlList; }


		/// <summary>
		/// Specifies the index of the access control entry.
		/// </summary>
		/// <param name="ace">The access control entry to get the index of.</param>
		/// <returns>The index of the access control entry - returns -1 if the AccessControlEntry is not contained within this AccessControlList.</returns>
		public int IndexOf(AuditAccessControlEntry ace) {
			// -1 for a list with no collection keeps the same "not found" result as the
			// collection's own IndexOf.
			if (m_aces == null) {
				return -1; }

			return m_aces.IndexOf(ace); }


		/// <summary>
		/// Removes the specified access control entry from the access control list.
		/// </summary>
		/// <param name="ace">The access control entry to remove.</param>
		public void Remove(AuditAccessControlEntry ace) {
			// Removing from a list that was never populated does nothing rather than creating an
			// empty collection.
			if (m_aces != null) {
				m_aces.Remove(ace); } }

		#endregion Methods
	}
}
