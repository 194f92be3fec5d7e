using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Summary description for ISmpActionRunner.
	/// </summary>
	[GuidAttribute("C621CCFF-6994-44C0-A88D-3A1936DA9F3D")]
	public interface ISmpActionHandler : IItem
	{
		/// <summary>
		/// The Guid used by routings to trigger execution of this provider.
		/// </summary>
		/// <value>Guid</value>
		Guid	ActionGuid	{ get;}

		/// <summary>
		/// Target type this action is intended to apply to.
		/// </summary>
		/// <value>Guid</value>
		Guid	BaseGuid	{ get;}

		/// <summary>
		/// Priority where 0(zero) is the highest priority.
		/// </summary>
		/// <value>int</value>
		int		Priority	{ get;}

		/// <summary>
		/// Returns a bool for the result of the action.
		/// </summary>
		bool ExecuteAction( Guid action, Guid baseGuid, object target, object actionData );
	}
}
