/*
 * Specializes the resource group filter builder provider for user resources, passing the optional
 * item guid straight to the base constructor.
 */
using System;
using System.Resources;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.WebControls;
using Brareza.NS.Utilities;
using Brareza.WebControls.Secure;
using Brareza.Resource;

namespace Brareza.NS.UI.DataProviders
{
	public class ResourceGroupUserFilterBuilderProvider : ResourceGroupFilterBuilderProvider
	{
		public ResourceGroupUserFilterBuilderProvider()
		{
		}

		public ResourceGroupUserFilterBuilderProvider( Guid itemGuid ) : base( itemGuid )
		{
		}
		
		public override ISearchSelectProvider SearchSelectProvider
		{
			// Every read creates a new user search-select provider from the inherited m_itemGuid.
			get { return new UserResourceSearchSelectProvider(this.m_itemGuid); }
		}
	}
}
