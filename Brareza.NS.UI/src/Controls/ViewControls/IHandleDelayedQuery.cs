/*
 * Holds a delayed query object and registers named scripts to run after the fill.
 */
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.UI.Controls.ViewControls
{
	public interface IHandleDelayedQuery
	{
		QueryBase.DelayedQuery DelayedQueryObject
		{
			get;
			set;
		}
		void RegisterPostFillScript(string name, string script);
	}
}
