/*
 * Supplies a resource-target view for one policy, identified by its GUID, whose grid is filled by
 * ConfigPolicyResourceTargetViewGridProvider. The abstract base adds nothing beyond passing the
 * policy GUID to BaseResourceTargetViewProvider, and the concrete class only adds the
 * grid-provider factory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Targeting;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.UI.DataProviders
{
	[Obsolete("This class will be removed in a future build")]
	public abstract class BasePolicyResourceTargetDataProvider : BaseResourceTargetViewProvider
	{
		#region Constructor
		public BasePolicyResourceTargetDataProvider(NSItemGuid policyGuid)
			: base(policyGuid)
		{
		}
		#endregion
	}

	[Obsolete("Please use Brareza.NS.UI.DataProviders.ResourceTargetViewProvider instead")]
	public class ConfigPolicyResourceTargetDataProvider : BasePolicyResourceTargetDataProvider
	{
		#region Constructor

		public ConfigPolicyResourceTargetDataProvider(NSItemGuid policyGuid)
			: base(policyGuid)
		{
		}

		#endregion

		#region Overrides
		/// <summary>
		/// Pairs this view with the grid provider that builds status from the policy's resource
		/// targets.
		/// </summary>
		public override BaseResourceTargetViewGridProvider CreateGridProvider()
		{
			// Passes on the inherited policy GUID. That grid provider fills every status with the
			// "ok" text and Unknown compliance rather than querying real status.
			return new ConfigPolicyResourceTargetViewGridProvider(m_policyGuid);
		}
		#endregion
	}
}
