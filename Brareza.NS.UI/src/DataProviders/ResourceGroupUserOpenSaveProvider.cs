using System;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Targeting;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.StandardItems.Collection.Scoping;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Implements Open/Save for the ResourceGroupSelector with user privileges. If the Resource Collections group is
	/// defined, it uses that; if the lookup fails, it uses the All Resource Collections group.
	/// </summary>
	public class ResourceGroupUserOpenSaveProvider : ResourceGroupOpenSaveProvider
	{
		public override string SaveObject( XmlDocument dataDocument )
		{
			try
			{
				// If the lookup throws, the catch falls back to the all-collections default; if
				// the item simply does not exist, the inherited default is kept.
				Guid userCollectionGuid = new Guid( "bd77070c-d826-64a7-1e7b-0d65b4ab8ea6" );

				if ( Item.ItemExists( userCollectionGuid ) == true )
				{
					this.DefaultScopeCollectionGuid = userCollectionGuid;
				}
			}
			catch
			{
				this.DefaultScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;
			}

			return base.SaveObject( dataDocument );
		}

		protected override IResourceTarget SaveObjectInternal( XmlDocument dataDocument )
		{
			IResourceTarget target;

			//1. Construct the actual resource target from the server side to hold our selected resource target.
			try
			{
				target = base.SaveObjectInternal( dataDocument );

				if ( target == null )
				{
					// Throwing here sends a null result to the log-and-rethrow path instead of
					// returning null to callers.
					throw new InvalidResourceTargetException( "Failed to construct a resource target" );
				}

				// Determine the filter is there or not?
				bool found = false;

				foreach ( ITargetFilter f in target.Filters )
				{
					// Stops at the first match, so the reserved user filter is added at most once
					// per target.
					if ( f.FilterGuid == ReservedUserFilterGuid )
					{
						found = true;
						break;
					}
				}

				if ( found == false )
				{
					ResourceCollectionTargetFilter filter =
						new ResourceCollectionTargetFilter
						(
						ResourceTargetOperation.Union,
						new Guid( "5EC44715-9924-4b1d-BD46-10777D3FB274" ),
						ReservedUserFilterGuid
						);

					target.Filters.Add( filter );
				}
			}
			catch ( Exception e )
			{
				EventLog.ReportException( "Failed to Save user Resource Target", e );
				// Rethrows after logging, so callers still see the original exception.
				throw;
			}

			return target;
		}
	}
}
