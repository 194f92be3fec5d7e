/*
 * Builds the breadcrumb trail for one item from its ancestors, and also supplies a context-menu
 * provider and a background color chosen by the item's type. The constructors take the item guid
 * directly, from a page, or from the current request, and try to load the item. Any load failure
 * is swallowed. GetBreadCrumbs walks the loaded ancestors, skips some of them, puts each visible
 * one at the front of the list, and stops at the root node named by the request. If anything
 * throws, it returns whatever nodes were built so far.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Brareza.Common;

using Brareza.WebControls;

using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.Collection.Scoping;

using Brareza.NS.Configuration;

namespace Brareza.NS.UI.DataProviders
{
	public class NSBreadCrumbProviderImpl : IBreadCrumbProvider
	{
		#region Public Methods

		/// <summary>
		/// If this is to be used in a web page, than check out
		/// the <see cref="BreadCrumbDataProviderWebPage"/> helper class
		/// </summary>
		/// <param name="itemGuid"></param>
		public NSBreadCrumbProviderImpl(Guid itemGuid)
		{
			this.itemGuid = itemGuid;
			// GetItem throws on an empty guid. The exception is swallowed, so item stays null
			// while itemGuid keeps the value passed in, which the other members read directly.
			try
			{
				this.item = GetItem(itemGuid);
			}
			catch
			{
			}
		}

		public NSBreadCrumbProviderImpl(Page page)
			: this(ProviderHelpers.GetGuidFromPage(page))
		{
		}

		public NSBreadCrumbProviderImpl()
			: this(ProviderHelpers.GetGuidFromPage())
		{
		}

		private Brareza.NS.ItemManagement.Item GetItem(Guid itemGuid)
		{
			if (itemGuid == Guid.Empty)
			{
				throw new BrireRenException("BreadCrumbControl: The item guid is empty.");
			}

			return (Brareza.NS.ItemManagement.Item)Brareza.NS.ItemManagement.Item.GetItem(itemGuid);
		}
		#endregion

		#region IBreadCrumbProvider Members

		public virtual IMenuProvider ContextMenuDataProvider
		{
			get
			{
				return new NSBreadCrumbMenuProvider(itemGuid);
			}
		}

		public virtual IList<IBreadCrumbNode> GetBreadCrumbs(int maxEntryCount)
		{
			IList<IBreadCrumbNode> breadCrumbs = new List<IBreadCrumbNode>();

			try
			{
				GuidCollection guids = Item.GetAncestors(itemGuid, true);

				// This is Guid.Empty when the page has no root node, and then the walk runs
				// through every ancestor.
				Guid rootNodeGuid = GetRootNodeFromRequest();

				if (guids == null || (guids.Count == 0))
				{
					return breadCrumbs;
				}

				IList<DelayLoadIItem<Item>> items = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Item>(guids, true);

				if (items == null || items.Count == 0)
				{
					return breadCrumbs;
				}

				List<DelayLoadIItem<Item>> listOfItems = null;

				if (items is List<DelayLoadIItem<Item>>)
				{
					listOfItems = (List<DelayLoadIItem<Item>>)items;
				}
				else
				{
					listOfItems = new List<DelayLoadIItem<Item>>(items);
				}

				// Each visible node is inserted at index 0, so with ancestors walked as A, B, C
				// the result is C, B, A.
				foreach (DelayLoadIItem<Item> item in listOfItems)
				{
					// Skipped entries bypass the root check below, so a root that is the product
					// guid or is named "Views" never ends the walk.
					if (item == null || item.Guid == Configuration.Core.ProductGuid || item.Name == "Views")
					{
						continue;
					}

					// The root check sits outside this block, so a hidden root still ends the walk
					// even though it adds no node.
					if ((item.ItemAttributes & ItemAttributes.Hidden) != ItemAttributes.Hidden)
					{

						BreadCrumbNode bcn = new BreadCrumbNode();

						try
						{
							bcn.Text = (string)Item.GetName(item.Guid, true);
						}
						catch
						{
							// If the name lookup throws, the delay-load item's own name is used.
							bcn.Text = item.Name;
						}

						// Without read permission the node keeps its text but gets no link.
						if (SecurityCache.Demand(item.Guid, SecurityPermissionConstant.Read))
						{
							bcn.TargetUrl = ProviderHelpers.GenerateGenericItemUrl(item.Guid);
						}

						GuidCollection allbaseClasses = ItemHelper.GetItemBaseClassGuids(item.Guid);

						bcn.Value = item.Guid.ToString();
						// A node is marked as having children only when Folder is among the item's
						// base classes.
						bcn.HasChildren = (allbaseClasses.Contains(typeof(Folder).GUID));

						breadCrumbs.Insert(0, bcn);
					}
					if (item.Guid.Equals(rootNodeGuid))
					{
						break;
					}
				}
			}
			catch
			{
				//if anything happens reading the breadcrumbs, we don't want to fail altogether, just degrade gracefully
			}
			return breadCrumbs;
		}

		public virtual IList<IBreadCrumbNode> GetBreadCrumbs(string sectionEntryId, int maxEntryCount)
		{
			// Gives the same list as the single-argument overload.
			return GetBreadCrumbs(maxEntryCount);
		}

		/// <summary>
		/// Returns the background color that the breadcrumb control should have
		/// </summary>
		public virtual BreadCrumbControlColors BackgroundColor
		{
			get
			{
				// Stays custom when the item fails to load or matches neither check below.
				BreadCrumbControlColors color = BreadCrumbControlColors.custom;

				try
				{
					Item item = Item.GetItem<Item>(this.itemGuid);

					if (item is INSResourceCollection || item is IResourceCollection)
					{
						color = BreadCrumbControlColors.darkblue;
					}
					else if (item is Policy)
					{
						color = BreadCrumbControlColors.purple;
					}
				}
				catch
				{
				}

				return color;
			}
		}

		#endregion

		/// <summary>
		/// gets the guid of the root node from the page.  Returns empty if that does not exist
		/// </summary>
		/// <returns></returns>
		private Guid GetRootNodeFromRequest()
		{
			Guid rootNode = Guid.Empty;
			try
			{
				// Any exception here leaves the result as Guid.Empty.
				rootNode = ProviderHelpers.GetRootNodeGuidFromPage();
			}
			catch
			{
			}

			return rootNode;
		}
		#region Member Vars

		protected Item item;
		protected Guid itemGuid = Guid.Empty;

		#endregion
	}
}
