/*
 * Declares stored-procedure bindings for inventory software data and exposes them through
 * IInvDataAccess. InvDataAccess is abstract, and its methods carry only ProcedureName and
 * calling-convention attributes, reached through the Instance singleton. InventoryDataAccessImp
 * forwards to that singleton and turns sequences into lists. Three of its queries run inside
 * AdminDatabaseContext.PerformWithDeadlockRetry, with Core.DBDeadlockMaxRetries as the limit and a
 * callback that logs each deadlock in verbose mode and sleeps before the next attempt.
 */
#region using are located here

using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using System.Linq;

#endregion

namespace Brareza.SoftwareManagement.DataAccess
{
    public abstract class InvDataAccess : DataAccessLayer<InvDataAccess>
    {
        #region Procedures declaration.

        /// <summary>
        /// The attribute sets a comma delimiter and an Int32.MaxValue bound for passing the Guid
        /// collection to the procedure.
        /// </summary>
        [CallingConventionByDelimitedList(Int32.MaxValue, Delimiter = ",")]
        [ProcedureName("spInvGetSoftwareComponentsAssociations")]
        public abstract IEnumerable<SoftwareProductAssociation> GetSoftwareProductAssociations(ICollection<Guid> resourceList);

        [ProcedureName("spInvGetCurrentComponentsAssociations")]
        public abstract IEnumerable<SoftwareProductAssociation> GetCurrentSoftwareProductAssociations(string filter);

        [ProcedureName("spInvGetAllSoftwareComponentsAssociations")]
        public abstract IEnumerable<SoftwareProductAssociation> GetAllSoftwareProductAssociations(string filter);

        [CallingConventionByDelimitedList(Int32.MaxValue, Delimiter = ",")]
        [ProcedureName("spGetSoftwareComponentsAssociationsByProduct")]
        public abstract IEnumerable<SoftwareProductAssociation> GetSoftwareProductAssociationsByProduct(ICollection<Guid> productsList);


        /// <summary>
        /// Takes an int argument and returns an int; the only caller shown passes Int32.MinValue.
        /// </summary>
        [ProcedureName("spInvGetCountOfSoftwareComponentsApplicableForAssociation")]
        public abstract int CountOfSoftwareComponentsApplicableForAssociation(int count);


        #region spGetSoftwareComponentsWithInconsistentState
        /// <summary>
        /// Returns a concrete List, so the wrapper below receives rows already read.
        /// </summary>
        [ProcedureName("spGetSoftwareComponentsWithInconsistentState")]
        public abstract List<SoftwareComponentState> GetSoftwareComponentsWithInconsistentState();

        #endregion

        /// <summary>
        /// Run spInvKeyExecutable
        /// </summary>
        [ProcedureName("spInvKeyExecutable")]
        public abstract IEnumerable<KeyExecutable> spInvKeyExecutable();

        [ProcedureName("sp_Inv_GetUnassociatedExecutables")]
        public abstract List<Guid> GetUnassociatedExecutables();

        [ProcedureName("spGetSoftwareComponentsWithStateToBeRemoved")]
        public abstract List<Guid> GetSoftwareComponentsWithStateToBeRemoved();
        #endregion
    }


    /// <summary>
    /// Implementation of IInvDataAccess.
    /// </summary>
    public sealed class InventoryDataAccessImp : IInvDataAccess
    {
        #region IInvDataAccess Members

        /// <summary>
        /// Hands back the top admin database context as an IDisposable so callers can scope it with
        /// using.
        /// </summary>
        public IDisposable GeAdminDatabaseTopContext()
        {
            return AdminDatabaseContext.GetTopContext();
        }

        public IEnumerable<SoftwareProductAssociation> GetSoftwareProductAssociations(IEnumerable<Guid> softwareComponentsList)
        {
            // ToList enumerates the caller's sequence once to satisfy the ICollection parameter;
            // this call has no deadlock retry.
            return InvDataAccess.Instance.GetSoftwareProductAssociations(softwareComponentsList.ToList());
        }

        public IEnumerable<SoftwareProductAssociation> GetSoftwareProductAssociationsByProduct(IEnumerable<Guid> softwareProductsList)
        {
            return InvDataAccess.Instance.GetSoftwareProductAssociationsByProduct(softwareProductsList.ToList());
        }
        public IEnumerable<SoftwareProductAssociation> GetAllSoftwareProductAssociations(string filter)
        {
            IEnumerable<SoftwareProductAssociation> retEnumerable = null;
            // ToList inside the delegate forces all rows to be read while the retry is active, so
            // a deadlock while reading triggers another attempt instead of surfacing later when
            // the caller enumerates.
            AdminDatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, ac
                => retEnumerable = InvDataAccess.Instance.GetAllSoftwareProductAssociations(filter).ToList(), ar =>
                    {
                        if (EventLog.IsVerbose)
                        {
                            EventLog.ReportVerbose(String.Format("Inventory: Deadlock #{0} occured getting software to product association.", ar.RetryCount));
                        }
                        // Each deadlock logs its retry count from ar, then waits
                        // Core.DBDeadlockDelayMSecs before the next attempt.
                        ar.SleepBeforeRetry(Core.DBDeadlockDelayMSecs);
                    });

            // If the delegate never completed an assignment, an empty list is returned instead of
            // null.
            return (retEnumerable == null) ? new List<SoftwareProductAssociation>() : retEnumerable;
        }
        public IEnumerable<SoftwareProductAssociation> GetCurrentSoftwareProductAssociations(string filter)
        {
            // Unlike the all-associations query, this runs without deadlock retry and returns the
            // procedure result without materialising it.
            return InvDataAccess.Instance.GetCurrentSoftwareProductAssociations(filter);
        }
        public long CountOfSoftwareComponentsApplicableForAssociation()
        {
            var lRetValue = 0L;

            // Int32.MinValue is passed as the count argument. The int result widens to long, and
            // lRetValue stays 0 unless the delegate completes an assignment.
            AdminDatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, ac
                => lRetValue = InvDataAccess.Instance.CountOfSoftwareComponentsApplicableForAssociation(Int32.MinValue), ar =>
                    {
                        if (EventLog.IsVerbose)
                        {
                            EventLog.ReportVerbose(String.Format("Inventory: Deadlock #{0} occured getting count of software to product to associate.", ar.RetryCount));
                        }
                        ar.SleepBeforeRetry(Core.DBDeadlockDelayMSecs);
                    });

            return lRetValue;
        }

        public IEnumerable<SoftwareComponentState> GetSoftwareComponentsWithInconsistentState()
        {
            IEnumerable<SoftwareComponentState> retEnumerable = null;
            // The procedure already returns a List, so its rows are read inside the retry without
            // an extra ToList.
            AdminDatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, ac
                => retEnumerable = InvDataAccess.Instance.GetSoftwareComponentsWithInconsistentState(), ar =>
                    {
                        if (EventLog.IsVerbose)
                        {
                            EventLog.ReportVerbose(String.Format("Inventory: Deadlock #{0} occured getting software unassociated components.", ar.RetryCount));
                        }
                        ar.SleepBeforeRetry(Core.DBDeadlockDelayMSecs);
                    });

            return (retEnumerable == null) ? new List<SoftwareComponentState>() : retEnumerable;

        }

        #endregion
    }
}
