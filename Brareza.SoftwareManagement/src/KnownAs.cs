/*
 * Resolves vendor, product and software-component names to a resource Guid by testing them against
 * regular expressions stored per kind, and manages those expressions. KnownAsBase keeps one
 * process-wide cache per concrete subclass: the list of expressions, the time it was last loaded
 * and a named event that marks it stale. Insert, update and delete go through the subclass's
 * data-access calls and then signal that event, so the next Lookup or Insert on that kind reloads
 * the list. The three nested subclasses of the KnownAs item each supply the data-access calls for
 * one kind. The KnownAs item itself adds only its tree icon and page URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using System.Runtime.InteropServices;


using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.SoftwareManagement.Constants;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.UI;
using System.Text.RegularExpressions;
using Brareza.NS.ResourceManagement;
using Brareza.Resource;


namespace Brareza.SoftwareManagement
{
    /// <summary>
    /// Base for each kind of alias resolver. A subclass supplies the storage calls, and this class
    /// supplies caching, regex matching and conflict checks. The caches are static and keyed by the
    /// runtime type, so every instance of the same subclass shares one cached list.
    /// </summary>
    public abstract class KnownAsBase
    {
        /// <summary>
        /// One named event per concrete type. It is created in the constructor and signalled
        /// whenever that kind's table changes. Locking on this dictionary also guards the other two
        /// dictionaries.
        /// </summary>
        private static Dictionary<Type, Brareza.Common.NamedEvent> s_evtsTableUpdated = new Dictionary<Type, Brareza.Common.NamedEvent>();
        /// <summary>
        /// Cached expression list per concrete type. It is filled only by RefreshKnownAsList and
        /// may hold null if the data layer returned null.
        /// </summary>
        private static Dictionary<Type, List<KnownAsLookup>> s_kaLists = new Dictionary<Type, List<KnownAsLookup>>();
        /// <summary>
        /// Time of the last reload per type. It is used to force a reload after five minutes even
        /// when the event was never signalled.
        /// </summary>
        private static Dictionary<Type, DateTime> s_LastUpdateTimes = new Dictionary<Type, DateTime>(); 

        #region protected(abstract)
        public abstract string GetKnownAsType();
        public abstract string GetKnownAsKeyName();
        public abstract List<KnownAsKeyMapping> KnownAsGetList();
        public abstract List<KnownAsLookup> KnownAsRegExGetList();
        public abstract KnownAsLookup KnownAsRegExTableLookup(string sLookupVal);
        protected abstract void KnownAsRegExTableInsert(string sLookup, Guid sKnownAsResourceGuid);
        protected abstract void KnownAsRegExTableUpdate(string sLookup, Guid sKnownAsResourceGuid);
        protected abstract void KnownAsRegExTableDelete(string sLookup);
        #endregion 

        /// <summary>
        /// Registers this type's event and a start time on first construction. The 1900 start time
        /// makes the first RefreshKnownAsList see far more than five minutes and load at once.
        /// RefreshKnownAsList indexes both dictionaries without checking, so it depends on this
        /// having run for the type.
        /// </summary>
        protected KnownAsBase()
        {
            lock (s_evtsTableUpdated)
            {
                if (!s_evtsTableUpdated.ContainsKey(GetType()))
                    s_evtsTableUpdated[GetType()] = new Brareza.Common.NamedEvent("SMF:KnownAsRegExp:" + GetType().ToString(), false, false);
                if (!s_LastUpdateTimes.ContainsKey(GetType()))
                    s_LastUpdateTimes[GetType()] = new DateTime(1900, 1, 1);

            }
        }

        public void SetKnownAsTableUpdated()
        {
            SetKnownAsTableUpdated(GetType());
        }
        /// <summary>
        /// Signals the event for the given type so its cached list is reloaded on next use. If no
        /// instance of that type has been constructed in this process, there is no entry and
        /// nothing happens.
        /// </summary>
        public static void SetKnownAsTableUpdated(Type type)
        {
            lock (s_evtsTableUpdated)
            {
                if (s_evtsTableUpdated.ContainsKey(type))
                    s_evtsTableUpdated[type].Set();
            }
        }
        /// <summary>
        /// Reloads the list when the event is signalled, when nothing is cached yet, or when more
        /// than five minutes have passed. Otherwise it serves the cache. It returns an array copy,
        /// so callers can loop over it after the lock is released. It returns null when the loaded
        /// list is null.
        /// </summary>
        private KnownAsLookup[] RefreshKnownAsList()
        {
            lock (s_evtsTableUpdated)
            {
                TimeSpan span = DateTime.Now - s_LastUpdateTimes[GetType()];
                // WaitOne(0) tests the event without blocking. For example, a list loaded at 10:00
                // is reloaded on the first call after 10:05 even with no signal.
                if (s_evtsTableUpdated[GetType()].WaitOne(0) || !s_kaLists.ContainsKey(GetType()) || span.TotalMinutes > 5)
                {
                    s_kaLists[GetType()] = KnownAsRegExGetList();
                    s_LastUpdateTimes[GetType()] = DateTime.Now;
                }
                if (s_kaLists.ContainsKey(GetType()) && s_kaLists[GetType()] != null)
                    return s_kaLists[GetType()].ToArray();
                else
                    return null;
            }
            
        }
        //====================================================================
        //This will remove the regular expression from the XML item itself.
        public static void Delete(string sLookupVal, Guid gResourceGuid)
        {
            try
            {
                // A null lookup is treated as the empty string, so it can only match a key whose
                // value is empty.
                if (string.IsNullOrEmpty(sLookupVal)) sLookupVal = String.Empty;

                Resource.ResourceItem ri = (Resource.ResourceItem)Brareza.NS.ItemManagement.Item.GetItem(gResourceGuid, ItemLoadFlags.Default);
                // now remove the key value . . . 
                int index = -1;
                int removeIndex = -1;

                // The index is counted by hand because the keys are enumerated. The loop stops at
                // the first match, so duplicate values after it stay in place.
                foreach (Brareza.NS.ResourceManagement.ResourceKey rkLookup in ri.Keys)
                {
                    index++;
                    if (String.Compare(rkLookup.Value, sLookupVal, true) == 0)
                    {
                        removeIndex = index;
                        break;
                    }
                }

                if (removeIndex != -1)
                {
                    ri.Keys.RemoveAt(removeIndex);
                    ri.Save();
                }


            }
            catch (Exception ex)
            {
                EventLog.ReportError(String.Format("Problem deleting Resource Key from resource with Guid {0}. Errror: {1}", gResourceGuid, ex.Message));
            }

        }
        //====================================================================
        public Guid Lookup(string sLookupVal)
        {
            Guid returnguid = Guid.Empty;

            if (string.IsNullOrEmpty(sLookupVal)) sLookupVal = String.Empty;

            // May reload from the database; see RefreshKnownAsList for when.
            KnownAsLookup[] arrKnownAslist = RefreshKnownAsList();
            if (arrKnownAslist!=null) //If null, then there are no known as regex's defined
            {
                foreach (KnownAsLookup kaLookup in arrKnownAslist)
                {
                    try
                    {
                        // Each pattern is compiled on every call. A pattern that fails to parse is
                        // logged and skipped, and the remaining patterns are still tried.
                        Regex r = new Regex(kaLookup.Lookup);
                        if (r.IsMatch(sLookupVal))
                        {
                            return kaLookup.KnownAsResourceGuid;
                        }

                    }
                    catch (Exception ex)
                    {
                        EventLog.ReportError(String.Format("Error processing Regular Expression: \"{0}\" - {1}", kaLookup.Lookup, ex.Message));
                    }
                }

            }
            return Guid.Empty;

        }
        /// <summary>
        /// Refuses the new pattern if it overlaps any stored one, filling conflictlist with every
        /// clashing entry rather than stopping at the first. conflictlist must not be null, and it
        /// is emptied first. An invalid new pattern throws from the Regex constructor before any
        /// check, and so does a stored pattern that fails to parse in the third test.
        /// </summary>
        public bool InsertKnownAsRegEx(string sLookup, Guid sKnownAsResourceGuid, ref List<KnownAsLookup> conflictlist)
        {
            bool bSuccess = true;
            conflictlist.Clear();

            Regex ceInsertRegEx = new Regex(sLookup); 

            KnownAsLookup[] arrKnownAslist = RefreshKnownAsList();
            if (arrKnownAslist!=null) //If null, then there are no known as regex's defined
            {
                foreach (KnownAsLookup kaLookup in arrKnownAslist)
                {

                    // Regex.ToString returns the pattern text, so this catches the same pattern
                    // differing only in case.
                    if (String.Compare(ceInsertRegEx.ToString(), kaLookup.Lookup, true)==0)
                    {
                        conflictlist.Add(kaLookup);

                        bSuccess = false;
                    }
                    else if (ceInsertRegEx.IsMatch(kaLookup.Lookup))
                    {
                        conflictlist.Add(kaLookup);

                        bSuccess = false;
                    }
                    else
                    {
                        Regex r = new Regex(kaLookup.Lookup);
                        // Third test: the stored pattern matches the new pattern's text. For
                        // example, stored "Micro" against new "Microsoft Corp".
                        if (r.IsMatch(sLookup))
                        {
                            conflictlist.Add(kaLookup);

                            bSuccess = false;
                        }
                    }

                }
            }

            // Writes only when there were no conflicts. A failed write returns false with an empty
            // conflict list, so callers can tell it apart from a conflict.
            if (bSuccess)
            {
                try
                {
                    KnownAsRegExTableInsert(sLookup, sKnownAsResourceGuid);
                    // set the dirty bit of the KnownAsLookups.
                    SetKnownAsTableUpdated();
                }
                catch (Exception)
                {
                    bSuccess = false;
                }
            }
            return bSuccess;
        }
        //===================================
        public bool InsertKnownAsRegEx(KnownAsLookup insertknownas, ref List<KnownAsLookup> conflictlist)
        {
            if (insertknownas == null)
            {
                EventLog.ReportError("Failed to insert KnownAsRegEx: insertknownas was null");
                return false;
            }
            return InsertKnownAsRegEx(insertknownas.Lookup, insertknownas.KnownAsResourceGuid, ref conflictlist);
        }
        //====================================
        public bool UpdateKnownAsRegEx(string sLookup, Guid sKnownAsResourceGuid)
        {
            bool bSuccess = true;

            try
            {
                KnownAsRegExTableUpdate(sLookup, sKnownAsResourceGuid);
                // set the dirty bit of the KnownAsLookups.
                SetKnownAsTableUpdated();
            }
            catch (Exception ex)
            {
                EventLog.ReportInfo("Error updating known as: {0}",ex.Message);
                bSuccess = false;
            }

            return bSuccess;
        }
        //===================================
        public bool UpdateKnownAsRegEx(KnownAsLookup updateknownas)
        {
            if (updateknownas == null)
            {
                EventLog.ReportError("Failed to update KnownAsRegEx: KnownAsLookup was null");
                return false;
            }
            return UpdateKnownAsRegEx(updateknownas.Lookup, updateknownas.KnownAsResourceGuid);
        }
        //===================================
        public bool DeleteKnownAsRegEx(string sLookup)
        {
            bool bSuccess = true;

            try
            {
                KnownAsRegExTableDelete(sLookup);
                // set the dirty bit of the KnownAsLookups.
                SetKnownAsTableUpdated();
            }
            catch (Exception)
            {
                bSuccess = false;
            }

            return bSuccess;
        }
        //===================================
        public bool DeleteKnownAsRegEx(KnownAsLookup deleteknownas)
        {
            if (deleteknownas == null)
            {
                EventLog.ReportError("Failed to delete KnownAsRegEx: KnownAsLookup was null");
                return false;
            }
            return DeleteKnownAsRegEx(deleteknownas.Lookup);
        }

    }

    //============================================================================================================
    //============================================================================================================
    //============================================================================================================
    [Guid("9C104473-1DCD-46d5-AE8E-C9875A6F1EC6")]
    public class KnownAs : Item, IItemPresentation
    {
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
        }
        //------------------------------------------------------------
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
        }
        //=================================
        public override String GetTreeNodeImage(TreeNodeImage image)
        {
            return string.Format("{0}{1}", PathService.GetBaseSWDVirtualDir(), "/images/knownas20.gif");
        }
        //------------------------------------------------------------
        public override String GetUrl(System.Collections.Hashtable args)
        {
            // Builds /Brareza/SoftwareManagement/KnownAs.aspx?ItemGuid= followed by this item's
            // Guid in its default "D" format.
            return String.Format("{0}{1}{2}", PathService.GetBaseSWDVirtualDir(), "/KnownAs.aspx?ItemGuid=", Guid.ToString());
        }

        //===============================================================================
        public class CompanyKnownAs : KnownAsBase
        {
            public override string GetKnownAsType()
            {
                return "Company";
            }

            public override string GetKnownAsKeyName()
            {
                return "vendor";
            }

            public override List<KnownAsKeyMapping> KnownAsGetList()
            {
                // Passes the resource type name and the current user's memberships joined with
                // commas.
                return DataAccessLayer<CompanyKnownAsDataAccessLayer>.Instance.spSMS_KnownAsGetList(ResourceTypes.Company.ToString(), string.Join(",", NS.Security.SecurityTrusteeManager.GetCurrentUserMemberships()));
            }

            public override List<KnownAsLookup> KnownAsRegExGetList()
            {
                return DataAccessLayer<CompanyKnownAsDataAccessLayer>.Instance.spSMS_CompanyKnownAsRegExGetList();
            }

            public override KnownAsLookup KnownAsRegExTableLookup(string sLookupVal)
            {
                return DataAccessLayer<CompanyKnownAsDataAccessLayer>.Instance.spSMS_CompanyKnownAsRegExGet(sLookupVal);
            }

            protected override void KnownAsRegExTableInsert(string sLookup, Guid sKnownAsResourceGuid)
            {
                DataAccessLayer<CompanyKnownAsDataAccessLayer>.Instance.spSMS_CompanyKnownAsRegExInsert(sLookup, sKnownAsResourceGuid);
            }

            protected override void KnownAsRegExTableUpdate(string sLookup, Guid sKnownAsResourceGuid)
            {
                DataAccessLayer<CompanyKnownAsDataAccessLayer>.Instance.spSMS_CompanyKnownAsRegExUpdate(sLookup, sKnownAsResourceGuid);
            }

            protected override void KnownAsRegExTableDelete(string sLookup)
            {
                DataAccessLayer<CompanyKnownAsDataAccessLayer>.Instance.spSMS_CompanyKnownAsRegExDelete(sLookup);
            }
        }
        //===============================================================================
        public class ProductKnownAs : KnownAsBase
        {
            public override string GetKnownAsType()
            {
                return "Product";
            }

            public override string GetKnownAsKeyName()
            {
                return "vendor|product";
            }


            public override List<KnownAsKeyMapping> KnownAsGetList()
            {
                return DataAccessLayer<ProductKnownAsDataAccessLayer>.Instance.spSMS_KnownAsGetList(ResourceTypes.SoftwareProduct.ToString(), string.Join(",", NS.Security.SecurityTrusteeManager.GetCurrentUserMemberships()));
            }

            public override List<KnownAsLookup> KnownAsRegExGetList()
            {
                return DataAccessLayer<ProductKnownAsDataAccessLayer>.Instance.spSMS_ProductKnownAsRegExGetList();
            }

            public override KnownAsLookup KnownAsRegExTableLookup(string sLookupVal)
            {
                return DataAccessLayer<ProductKnownAsDataAccessLayer>.Instance.spSMS_ProductKnownAsRegExGet(sLookupVal);
            }

            protected override void KnownAsRegExTableInsert(string sLookup, Guid sKnownAsResourceGuid)
            {
                DataAccessLayer<ProductKnownAsDataAccessLayer>.Instance.spSMS_ProductKnownAsRegExInsert(sLookup, sKnownAsResourceGuid);
            }

            protected override void KnownAsRegExTableUpdate(string sLookup, Guid sKnownAsResourceGuid)
            {
                DataAccessLayer<ProductKnownAsDataAccessLayer>.Instance.spSMS_ProductKnownAsRegExUpdate(sLookup, sKnownAsResourceGuid);
            }

            protected override void KnownAsRegExTableDelete(string sLookup)
            {
                DataAccessLayer<ProductKnownAsDataAccessLayer>.Instance.spSMS_ProductKnownAsRegExDelete(sLookup);
            }
        }
        //===============================================================================
        public class SoftwareComponentKnownAs : KnownAsBase
        {
            public override string GetKnownAsType()
            {
                return "Software Component";
            }

            public override string GetKnownAsKeyName()
            {
                // The pipe-joined value is returned as it stands, and nothing in this class splits
                // it.
                return "vendor|name|ver";
            }


            public override List<KnownAsKeyMapping> KnownAsGetList()
            {
                return DataAccessLayer<SoftwareComponentKnownAsDataAccessLayer>.Instance.spSMS_KnownAsGetList(ResourceTypes.SoftwareComponent.ToString(), string.Join(",", NS.Security.SecurityTrusteeManager.GetCurrentUserMemberships()));
            }

            public override List<KnownAsLookup> KnownAsRegExGetList()
            {
                return DataAccessLayer<SoftwareComponentKnownAsDataAccessLayer>.Instance.spSMS_SoftwareComponentKnownAsRegExGetList();
            }

            public override KnownAsLookup KnownAsRegExTableLookup(string sLookupVal)
            {
                return DataAccessLayer<SoftwareComponentKnownAsDataAccessLayer>.Instance.spSMS_SoftwareComponentKnownAsRegExGet(sLookupVal);
            }

            protected override void KnownAsRegExTableInsert(string sLookup, Guid sKnownAsResourceGuid)
            {
                DataAccessLayer<SoftwareComponentKnownAsDataAccessLayer>.Instance.spSMS_SoftwareComponentKnownAsRegExInsert(sLookup, sKnownAsResourceGuid);
            }

            protected override void KnownAsRegExTableUpdate(string sLookup, Guid sKnownAsResourceGuid)
            {
                DataAccessLayer<SoftwareComponentKnownAsDataAccessLayer>.Instance.spSMS_SoftwareComponentKnownAsRegExUpdate(sLookup, sKnownAsResourceGuid);
            }

            protected override void KnownAsRegExTableDelete(string sLookup)
            {
                DataAccessLayer<SoftwareComponentKnownAsDataAccessLayer>.Instance.spSMS_SoftwareComponentKnownAsRegExDelete(sLookup);
            }

        }
    }
}
