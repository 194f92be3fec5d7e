/*
 * Represents one node of a subnet tree. Each node holds a subnet guid, loads the SubnetResource
 * for that guid on first read with security checks skipped, and keeps its children both as a list
 * and as a lookup keyed by mask. The internal setters let code in the same assembly build the
 * tree.
 */
using System;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using System.Collections.Generic;
using System.Net;
using System.Data.SqlClient;
using Brareza.Resource;

namespace Brareza.Resource.StandardResources {
	public class SubnetHierarchyNode {
		private SubnetResource item;
		public SubnetResource Item {
			get {
				if( item == null ) {
					lock( syncObject ) {
						// Re-tests after taking the lock, so two threads that both passed the
						// first check load the item only once.
						if( item == null ) {
							item = Brareza.NS.ItemManagement.Item.GetItem<SubnetResource>(this.ItemGuid, ItemLoadFlags.IgnoreSecurity);
						}
					}
				}
				return item;
			}
			internal set {
				lock( syncObject ) {
					item = value;
				}
			}
		}

		private Guid itemGuid;
		public Guid ItemGuid {
			get {
				return itemGuid;
			}
			internal set {
				itemGuid = value;
			}
		}

		private object syncObject = new object();		// must be initialized before any other members

		private List<SubnetHierarchyNode> children = new List<SubnetHierarchyNode>();
		public IList<SubnetHierarchyNode> Children {
			get {
				return children;
			}
		}

		/// <summary>
		/// For each mask, maps the network part of the IPAddress to the SubnetHierarchyNode object
		/// </summary>
		private Dictionary<int, Dictionary<IPAddress, SubnetHierarchyNode>> childrenLookup = new Dictionary<int,Dictionary<IPAddress,SubnetHierarchyNode>>();
		public IDictionary<int, Dictionary<IPAddress, SubnetHierarchyNode>> ChildrenLookup {
			get {
				return childrenLookup;
			}
		}
	}
}
