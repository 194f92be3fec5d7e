/*
 * Decides whether the package item action applies to a selection. It applies only to exactly one
 * item whose class has PackageItemBaseClassGuid as a base class, and only if the base action also
 * agrees. The single-Guid overload wraps its argument in a collection and defers to the collection
 * overload.
 */
using System;
using System.Data;
using System.Text;

using Brareza.Common;
using Brareza.SV.Constants;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.ItemActions;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.NS.ResourceManagement;
using System.Runtime.InteropServices;
using Brareza.NS.Logging;

namespace Brareza.SV.Tasks
{
	[GuidAttribute("2CE94265-EDC5-445F-B5A3-D410D1A3D6C7")]
	[Serializable()]
	public class PackageItemAction : GenericItemAction
	{

		public PackageItemAction()
		{
		}

		public string SupportedPlatforms
		{
			get { return "Win32"; }
		}

		
		public override bool DoesItemActionApply(Guid itemGuid)
		{
			GuidCollection applicableItemGuids = new GuidCollection();
			applicableItemGuids.Add(itemGuid);
			return DoesItemActionApply(applicableItemGuids);
		}

		public override bool DoesItemActionApply(GuidCollection itemGuids)
		{
			bool result = true;
			// Zero items or several items mean the action does not apply, and no query runs.
			if (itemGuids.Count != 1) 
			{
				return false;
			}
			try
			{
				StringBuilder itemGuidsList = new StringBuilder();
				foreach (Guid g in itemGuids) 
				{
					itemGuidsList.AppendFormat("'{0}',", g.ToString());
				}
				// A comma is appended after each guid.
				// Remove the last trailing comma
				itemGuidsList.Remove(itemGuidsList.Length-1, 1);

			// For one Guid g, the list is 'g', so the query ends with Guid IN ('g').
			string strSQL="SELECT i.* FROM [vItem] i where i.[ClassGuid] in "+
							" (select [ClassGuid] from [ClassBaseClass] where " + 
							" [BaseClassGuid]='"+Guids.PackageItemBaseClassGuid.ToString().Trim()+"')"+
						"  AND Guid IN ({0})";

				   strSQL = string.Format(strSQL, itemGuidsList.ToString(), SupportedPlatforms);
			
				// Query for adhoc items.
					using (DatabaseContext context = DatabaseContext.GetContext(true))
					{
						IDbCommand cmd = context.CreateCommand(strSQL);
						// ExecuteScalar returns null when no row matches, which marks the action
						// as not applying.
						object valueScalar = cmd.ExecuteScalar();

						if (valueScalar == null)
						{
							result = false;
						}
						context.Rollback();
					}
			}
				catch (Exception ex)
				{
					// Any error is logged and treated as not applying.
					EventLog.ReportError(String.Format("Failed in method SVPackageItemAction | DowsItemActionApply. Error: {0}", ex.Message));
					result = false;
				}

			// The base class's answer is combined with the result of the query check above, so both
			// must hold.
			result = result && base.DoesItemActionApply(itemGuids);
			return result;
		}


	}
}
