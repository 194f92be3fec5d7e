/*
 * Hands out grid providers for a stored replication rule type; the tree, open/save and
 * filter-builder providers all throw. The type defaults to Folder, can be given to the
 * constructor, or can be restored from a base64 state string that GetStateString writes and
 * InitializeWithState reads back.
 */
using System;
using Brareza.NS.Exceptions;
using Brareza.NS.Replication;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	public class ReplicationSelectorProvider : ISelectorProvider , IActivatable
	{
		public ReplicationSelectorProvider()
		{
			m_Type = ReplicationRuleType.Folder;
		}

		public ReplicationSelectorProvider( ReplicationRuleType replicationType )
		{
			m_Type = replicationType;
		}

		#region ISelectorProvider Members

		public virtual IGridProvider GridDataProvider
		{
			get
			{
				// Each read builds a new grid provider from the current m_Type, so a later
				// InitializeWithState changes only grids fetched after it.
				return new ReplicationSelectorGridProvider( m_Type );
			}
		}

		public virtual ITreeViewProvider TreeDataProvider
		{
			get
			{
				throw new Exception( "The method or operation is not implemented." );
			}
		}

		public virtual IOpenSaveProvider OpenSaveDataProvider
		{
			get
			{
				throw new Exception( "The method or operation is not implemented." );
			}
		}

		public virtual IFilterBuilderProvider FilterBuilderProvider
		{
			get
			{
				throw new Exception( "The method or operation is not implemented." );
			}
		}
		#endregion

		#region IActivatable Members
		public static string GetStateString( ReplicationRuleType resplicationType )
		{
			// Wraps the type in a one-element array, the exact shape InitializeWithState accepts.
			return ActivationHelper.SerializeStateDataToBase64String(
				new object[] { resplicationType } );
		}

		public virtual void InitializeWithState( string stateString )
		{
			object[] args = null;

			try
			{
				args = (object[]) ActivationHelper.DeserializeStateDataFromBase64String( stateString );
			}
			catch ( InvalidCastException invalidCast )
			{
				throw new BrireRenException( "Could not cast state data to an object array.", invalidCast );
			}

			// Zero or several arguments are rejected before any element is cast.
			if ( args.Length != 1 )
				throw new BrireRenException( "State string should define only one argument for ReplicationSelectorProvider." );

			ReplicationRuleType type;

			try
			{
				type = (ReplicationRuleType)args[0];
			}
			catch ( InvalidCastException invalidCast )
			{
				throw new BrireRenException( "Could not cast a value in the state string to the required type.", invalidCast );
			}

			m_Type = type;
		}

		#endregion

		protected ReplicationRuleType m_Type;
	}
}
