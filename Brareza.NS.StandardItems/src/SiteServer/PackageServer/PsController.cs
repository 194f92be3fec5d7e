using System;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Policies;

namespace Brareza.NS.StandardItems.SiteServer.PackageServer
{
	/// <summary>
	/// Item responsible for working with sites about package servers on the site.
	/// </summary>
	[Guid("46D57B3F-162F-3551-AA1C-7CCD206BBC7D")]
	public class PsController : SiteServiceController
	{
		public static readonly Guid PackageServiceGuid = new Guid("145408EA-8B8D-4446-AEE0-FFE74558CE97");

		#region Implementation
		public override IUIProvider UI
		{
			get
			{
				return (IUIProvider)ClassActivator.CreateInstance("Brareza.NS.UI,version=7.1.0.0,publicKeyToken=d516cb311cfb6e4f,culture=neutral", "Brareza.NS.UI.SiteServer.PackageServer.PsUI", this);
			}
		}

		/// <summary>
		/// The package service is not installed on the NS automatically when this item is imported.
		/// </summary>
		protected override bool InstallOnNSByDefault
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns this package service controller's resource class guid.
		/// </summary>
		public override Guid SiteServiceResourceTypeId
		{
			get { return PackageServiceResource.PackageServiceResourceTypeGuid; }
		}

		/// <summary>
		/// Implementation of abstract class initializer.
		/// </summary>
		public PsController()
		{}
		#endregion
	}
}
