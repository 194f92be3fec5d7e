/*
 * Resolves an imported software resource row to an existing resource GUID by looking its name up
 * through a KnownAs container. FindResource is the only working member; the rest of the interface
 * throws NotImplementedException, so callers can rely on single-row lookup alone.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Resource;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement.Messaging
{
     /// <summary>
     /// The SMFResourceTypeKey class is used to put a imported software resource
     ///  in to the associated resource type container.
     /// Currently this class can be use only for the following resource types:
     ///  CompanyResourceType, SoftwareComponentResourceType.
     /// </summary>
     [Guid( "2b123b18-eb1c-43dd-af02-7645f2c60f60" )]
     public class SMFResourceTypeKey : Item, IResourceTypeKey
     {

          /// <summary>
          /// Shared containers, built once when the type is first used and reused by every instance
          /// and call.
          /// </summary>
          private static KnownAs.CompanyKnownAs s_CompanyKnownAs = new KnownAs.CompanyKnownAs();
          private static KnownAs.SoftwareComponentKnownAs s_SoftwareComponentKnownAs = new KnownAs.SoftwareComponentKnownAs();


          #region IResourceTypeKey Members
          public Guid FindResource(DataRow row, Guid resourceType, bool matchDerivedTypes)
          {
               // A null row or a row with no columns skips the lookup and goes straight to the
               // warning and Guid.Empty.
               if (row != null && row.ItemArray.Length > 0)
               {
                    try
                    {
                         string rName = row["Name"] as string;
                         KnownAsBase knownAsContainer = null;
                         // Only these two types pick a container; any other type leaves it null,
                         // so the Lookup call throws and ends in the catch below.
                         if (resourceType == Constants.ResourceTypes.SoftwareComponent)
                              knownAsContainer = s_SoftwareComponentKnownAs;
                         else if (resourceType == Constants.ResourceTypes.Company)
                              knownAsContainer = s_CompanyKnownAs;

                         return knownAsContainer.Lookup(rName);

                    }
                    catch (Exception e)
                    {
                         // Catches a missing Name column and any lookup failure alike; control
                         // then falls through to the warning and Guid.Empty, so one bad row is
                         // logged twice.
                         EventLog.ReportException("Column 'Name' is not exist in passed row object", e);
                    }
               }

               EventLog.ReportWarning("SMFResourceTypeKey::FindResource called with wrong parameters.");
               return Guid.Empty;
          }

          public void FindResources( DataRowCollection rows, Guid resourceType, bool matchDerivedTypes )
          {
               throw new NotImplementedException();
          }

          public GuidCollection FindResources( DataRow row, Guid resourceType, bool matchDerivedTypes )
          {
               throw new NotImplementedException();
          }

          public DataColumnCollection KeyColumns
          {
               get { 
                    throw new NotImplementedException();
               }
          }

          public GuidCollection ResourceTypes
          {
               get { 
                    throw new NotImplementedException();
               }
          }
          #endregion
     }
}
