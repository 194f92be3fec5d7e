/*
 * Base item for a site service. Subclasses name the resource type they manage, and this class
 * supplies the shared UI, the tree icon and database lookups keyed by the item's own Guid. On
 * import it can register the service on the NS agent computer, depending on InstallOnNSByDefault.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.SiteServer.DataAccessLayer;

namespace Brareza.NS.StandardItems.SiteServer
{
	[Guid("F4AACEAC-80CF-47f1-9011-5457D947990B")]
	public abstract class SiteServiceController : Item
	{
		public const string SiteServiceTreeNodeImage = "/Brareza/images/icn20SiteService.gif";

		public abstract Guid SiteServiceResourceTypeId { get; }

		public virtual IUIProvider UI
		{
			get
			{
				// Loads the UI provider by assembly and type name at run time and passes this
				// controller to it.
				return (IUIProvider)ClassActivator.CreateInstance("Brareza.NS.UI,version=7.1.0.0,publicKeyToken=d516cb311cfb6e4f,culture=neutral", "Brareza.NS.UI.SiteServer.UIProvider", this);
			}
		}

		protected virtual bool InstallOnNSByDefault
		{
			get
			{
				return true;
			}
		}

		public virtual IList<Guid> GetPotentialSiteServiceComputers()
		{
			List<Guid> guidList = new List<Guid>();

			// The query is scoped by this controller's Guid; only each row's ComputerId is kept,
			// in result order.
			List<PotentialSiteServerRow> resultSet = DataAccessLayer<SiteServerDAL>.Instance.spGetPotentialSiteServiceComputers(Guid);
			foreach (PotentialSiteServerRow row in resultSet)
			{
				Guid guid = row.ComputerId;
				guidList.Add(guid);
			}

			return guidList;
		}


		public virtual Brareza.Common.Collections.Generic.ISet<Guid> CheckSiteServicesActive(IEnumerable<Guid> services)
		{
			// The input is copied into a list before the call, so any enumerable can be passed.
			IList<Guid> list = DataAccessLayer<SiteServerDAL>.Instance.spCheckSiteServicesActive(new List<Guid>(services), Guid);
			return new Set<Guid>(list);
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return SiteServiceTreeNodeImage;
		}


		public override void Import(System.Xml.XmlNode itemNode)
		{
			base.Import(itemNode);

			// NS is ready to use (agent schema and bulk data loaded).  Add self to NS. (bug 11081)
			try
			{
				if (InstallOnNSByDefault)
				{
					Guid nsAgent = DataAccessLayer<SiteServerDAL>.Instance.spGetNSAgentGuid();
					// An empty guid means no NS agent is known yet; the service is then not added
					// and an error is logged.
					if (nsAgent != Guid.Empty)
						SiteServicesManager.AddService(Common.Delegates.Converters.OneToList<Guid>(nsAgent), this);
					else
						EventLog.ReportError("Site service controller with InstallOnNSByDefault set to true, imported too early to add NS agent.");
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, so a failed registration never fails the
				// import itself.
				EventLog.ReportException("Unexpected error while handling a site service controller InstallOnNSByDefault setting.", ex);
			}
		}

	}
}
