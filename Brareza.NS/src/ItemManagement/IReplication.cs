using System;
using System.Xml;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Any item base that is to participate in replication actions must implement this interface
	/// </summary>
	[Guid("B10D2B79-383B-4eca-9ABA-43F887B09B96"), ObsoleteAttribute("This has been removed since the concept of replication has been built into the core item classes", false)]
	public interface IReplication
	{
		/// <summary>
		/// The ability for an item to describe its replication publishing direction.
		/// </summary>
		[Obsolete("Hierarchy filters now decide upon item replication direction", false)]
		ReplicationDirection ReplicationDirection {get;}

		/// <summary>
		/// This is a shallow method that returns a string that reflects the state of the item.
		/// Logic was removed during the conversion to using this as a deep relationship hash generation. If
		/// a deep hash is desired, we should have a new property on the ReplicationOptions that introduces a PublishDepth
		/// or a HashMethod enumeration.
		/// </summary>
		/// <param name="attribs">The depth to which the item is hashed</param>
		/// <returns>Returns a unique value that is the hash of the item.</returns>
		[Obsolete("Replaced with GetHashString()", false)]
		string GetHashString(ReplicationDepth attribs);

		/// <summary>
		/// Will export the item as an xml snippet for replication purposes.
		/// </summary>
		/// <param name="ReplicationOptions">Options ranging from direction to a hashtable of arbitrary attributes that further describe the hash function</param>
		/// <returns>Returns an xml string that better describes the state of this item then that of the hash</returns>
		[Obsolete("Use Export() specifying the Brareza.NS.Replication.SerializationContext.Scope as 'Replication'", false)]
		string ReplicationExport(IReplicationOptions ReplicationOptions);

		/// <summary>
		/// Returns the items that this item requires for replication.
		/// </summary>
		/// <param name="ReplicationOptions">Options ranging from direction to a hashtable of arbitrary attributes that further describe the hash function</param>
		[Obsolete("Use GetDependentItems method of the Item base class", false)]
		Common.GuidCollection RequiredReplicationItems(IReplicationOptions ReplicationOptions);

		/// <summary>
		/// Will read the item as an xml snippet for replication purposes.
		/// </summary>
		/// <param name="ReplicationOptions">Options ranging from direction to a hashtable of arbitrary attributes that further describe the hash function</param>
		/// <param name="replicateXml">the replication xml snippet</param>
		[Obsolete("Use Import(string) specifying the Brareza.NS.Replication.SerializationContext.Scope as 'Replication'", false)]
		void ReplicationImport(IReplicationOptions ReplicationOptions, string	replicateXml);

		/// <summary>
		/// Will read the item as an xml snippet for replication purposes.
		/// </summary>
		/// <param name="ReplicationOptions">Options ranging from direction to a hashtable of arbitrary attributes that further describe the hash function</param>
		/// <param name="replicateNode">the replication xml snippet</param>
		[Obsolete("Use Import(XmlNode) specifying the Brareza.NS.Replication.SerializationContext.Scope as 'Replication'", false)]
		void ReplicationImport(IReplicationOptions ReplicationOptions, XmlNode	replicateNode);
	}

	/// <summary>
	/// Direction constants that hint at what direction the replication should go
	/// </summary>
	[Obsolete("Hierarchy filters now decide upon item replication direction", false)]
	public enum ReplicationDirection {rdNotReplicated = 0, rdUp = 1, rdDown = 2, rdBoth = rdUp | rdDown, ServerToOriginator = rdUp};

	/// <summary>
	/// Options that further describe how an item is replicated
	/// </summary>
	[Guid("BD31ED82-D10B-4a0e-920F-D519C52D0C05"), ObsoleteAttribute("This is encapsulated within the Brareza.NS.Replication.SerializationContext", false)]
	public interface IReplicationOptions
	{
		/// <summary>
		/// Deep also takes in children, both properties and subordinates; Shallow and Normal hash
		/// only the top item.
		/// </summary>
		NS.ItemManagement.ReplicationDepth ReplicationDepth {set; get;}
		
		/// <summary>
		/// Arbitrary named attributes that further describe how the item is hashed or replicated.
		/// </summary>
		Hashtable Parameters {get;}
	}

	/// <summary>
	/// The depth that the item hashing should be accomplished
	/// </summary>
	[System.Flags, ObsoleteAttribute("The replication depth is encapsulated within the Brareza.NS.Replication.SerializationContext class", false)]
	public enum ReplicationDepth
	{
		/// <summary>
		/// The top level level item will be hashed, but not its children (whether they are properties or subordinates
		/// </summary>
		Normal	= 0,
		/// <summary>
		/// The top level level item will be hashed, but not its children (whether they are properties or subordinates
		/// </summary>
		Shallow = Normal,
		/// <summary>
		/// The top level level item will be hashed, and its children (both properties or subordinates)
		/// </summary>
		Deep = 1
	}
}
