/*
 * Handles XML HTTP callbacks that add or remove one resource target in a list kept in session
 * state. It then hands the updated list to the grid table provider stored under the same session
 * guid. Operation, TargetGuid, Group and SessionGuid come from the query string, and both session
 * entries are keyed by the session guid plus a fixed suffix. AddTarget either wraps a group guid
 * in a newly saved ResourceTarget or adds the guid as it is. Any other operation removes the guid.
 * Either way, the affected target's membership cache entry is invalidated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Brareza.TaskManagement.Common.XmlHttp;
using Brareza.TaskManagement.Constants;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.NS.UI;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI
{
	[System.Runtime.InteropServices.Guid("5c0fc6c9-75e1-4a80-bcb6-c69b3c47890b")]
	public class PolicyTargetStatusControlCallbackHandler : BaseTextXmlHttpCallback, IRequiresSessionState
	{
		protected virtual string Operation
		{ 
			get { return Request.QueryString["Operation"]; } 
		}
		
		protected virtual Guid TargetGuid
		{ 
			// A missing TargetGuid throws ArgumentNullException, and a malformed one throws
			// FormatException.
			get { return new Guid(Request.QueryString["TargetGuid"]); } 
		}
		
		protected virtual bool IsGroupGuid
		{
			get 
			{
                bool rv = false;
                string desc = Request.QueryString["Group"];
                if(desc != null && String.Compare(desc, "true", true) == 0)
                {
                    rv = true;
                }
				return rv; 
			}
		}
		
		protected virtual Guid SessionGuid
		{ 
			get { return new Guid(Request.QueryString["SessionGuid"]); } 
		}
		
		protected virtual string SessionDataProviderName
		{ 
			// Example: a session guid s gives the key s.PolicyTargetGridDataProvider, with s in
			// the default hyphenated guid form.
			get { return string.Format("{0}.PolicyTargetGridDataProvider", SessionGuid); } 
		}
		
		protected virtual Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders.IPolicyTargetGridDataTableProvider SessionDataProvider
		{ 
			get { return HttpContext.Current.Session[SessionDataProviderName] as Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders.IPolicyTargetGridDataTableProvider; } 
		}
		
		public virtual List<Guid> ResourceTargets
		{ 
			get { return HttpContext.Current.Session[string.Format("{0}.ResourceTargets", SessionGuid)] as List<Guid>; } 
		}

		protected override void WriteResponse(StringWriter sw)
		{
			// A missing Operation compares as unequal, so it falls into the removal branch.
			if(String.Compare( Operation, "AddTarget", true) == 0)
			{
                if(IsGroupGuid)
                {
                    ResourceTarget rt = new ResourceTarget();
                    rt.ScopeCollectionGuid = TargetGuid;
                    rt.Create(Guids.Product);
                    rt.Save();
                    ResourceTargets.Add(rt.Guid);
                    ForceEvaluateResourceTarget(rt.Guid);
                }
                else
                {
                    ResourceTargets.Add(TargetGuid);
                    ForceEvaluateResourceTarget(TargetGuid);
                }
			}
			else
			{
				// i advances only when nothing is removed, so every occurrence goes. Removing A
				// from [A, A, B] leaves [B], with i staying at 0 for both removals.
				int i = 0;
				while (i < ResourceTargets.Count)
				{
					if (ResourceTargets[i] == TargetGuid)
					{
						ResourceTargets.RemoveAt(i);
					}
					else
					{
                        i++;
					}
				}
                ForceEvaluateResourceTarget(TargetGuid);
			}
			SessionDataProvider.ResourceTargets = ResourceTargets;
		}

        private static void ForceEvaluateResourceTarget(Guid guid)
        {
            ResourceTarget target = Item.GetItem<ResourceTarget>(guid);
            TargetMembershipCache.Invalidate(guid);
        }
	}
}
