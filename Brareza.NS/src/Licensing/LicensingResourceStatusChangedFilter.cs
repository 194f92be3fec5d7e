using System;
using System.Runtime.InteropServices;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Messaging;
using Brareza.NS.Exceptions;




namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Filter only to resource status change messages.
	/// </summary>
	[Guid( "6FE80208-7B91-4f49-9C59-43021CAAED21" )]
	public class LicensingResourceStatusChangedFilter : Brareza.NS.ResourceManagement.ResourceManagementMessageFilter
	{
		/// <summary>
		/// Only association changes of this type count as resource state changes.
		/// </summary>
		private static readonly Guid FixedAssetStateAssociationType = new Guid( "3028166F-C0D6-41d8-9CB7-F64852E0FD01" );

		/// <summary>
		/// Return resource management type.
		/// </summary>
		public override Guid NSMessageTypeGuid
		{
			get
			{
				return typeof( Brareza.NS.ResourceManagement.ResourceAssociationChangedMessage ).GUID;
			}
		}

		/// <summary>
		/// Override to return true only for changes to resource state.
		/// </summary>
		/// <param name="message">Current message we are evaluating.</param>
		/// <returns>Does the message belong to us (will we get processed).</returns>
		public override bool EvaluateNSMessage( INSMessage message )
		{
			// The type is checked first so the cast below can never return null.
			if ( message is Brareza.NS.ResourceManagement.ResourceAssociationChangedMessage == false )
			{
				return false;
			}

			ResourceAssociationChangedMessage m = message as ResourceAssociationChangedMessage;

			if ( m.AssociationTypeGuid != FixedAssetStateAssociationType )
			{
				return false;
			}

			return base.EvaluateNSMessage( message );
		}

		/// <summary>
		/// Do our best to determine the resource which has a new state by examining the association changed message
		/// </summary>
		public static Guid GetNewStatusFromMessage( ResourceAssociationChangedMessage msg )
		{
			if ( msg.ResourceIsParent == false )
			{
				//In this case, the resource is the 'asset/resource' and the state is the "parent", the "resource guid" of this message will be the one with the new state
				if ( msg.AddedAssocationTargets.Count > 0 )
				{
					// Child side: the state is the parent, so the message's own resource receives
					// the new state whenever any target was added.
					return msg.ResourceGuid;
				}
			}
			else
			{
				if ( msg.AddedAssocationTargets.Count == 1 )
				{
					return ListHelper.GetAny( msg.AddedAssocationTargets );
				}

				if ( msg.AddedAssocationTargets.Count == 0 )
				{
					return Guid.Empty;
				}

				throw new BrireRenException( "Resource association changed message indicates that there were multiple resource states added for a given resource, this is an invalid scenario and the current state cannot be resolved." );
			}

			return Guid.Empty;
		}


		/// <summary>
		/// Do our best to determine the resource which has a new state by examining the association changed message
		/// </summary>
		public static ISet<Guid> GetResourcesWithNewStatusFromMessage( ResourceAssociationChangedMessage msg )
		{
			if ( msg.ResourceIsParent == false )
			{
				// The set is returned without copying, so callers modifying it change the message.
				return msg.AddedAssocationTargets;
			}

			if ( msg.AddedAssocationTargets.Count > 0 )
			{
				Set<Guid> guids = new Set<Guid>();
				guids.Add( msg.ResourceGuid );
				return guids;
			}

			return new Set<Guid>();
		}
	}
}
