/*
 * Finds the task types that act as conditions and filters them by base class.
 * GetConditionTaskTypes queries the item-class tables on every call. The ConditionTaskTypes
 * property runs that query once, loads each returned item and caches the list in a static field
 * under a lock. FilterConditionTaskTypes reads the cached list and keeps the entries whose runtime
 * type has the requested base-class GUID among its ancestors.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.TaskTypes;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ContextManagement;
using System.Data.SqlClient;
using System.Data;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    public static class ConditionTaskUtil
    {
        #region Methods

        /// <summary>
        /// Matching starts at the base type of each item's runtime type, so the runtime type's own
        /// GUID is never tested. Example: for an item of type C that derives from B, which derives
        /// from A, the GUIDs of B, A and System.Object are compared in that order. A match on B
        /// adds the item once and stops the walk. The result is an empty list when nothing matches.
        /// </summary>
        public static List<BrarezaTaskType> FilterConditionTaskTypes(Guid baseClassFilter)
        {
            List<BrarezaTaskType> conds = new List<BrarezaTaskType>();

            List<BrarezaTaskType> list = ConditionTaskTypes;

            foreach (BrarezaTaskType item in list)
            {
                Type baseType = item.GetType();

                while (null != baseType.BaseType)
                {
                    baseType = baseType.BaseType;

                    if (baseType.GUID == baseClassFilter)
                    {
                        conds.Add(item);
                        break;
                    }
                }
            }
            return conds;
        }
        #endregion

        #region Properites

        private static object m_conditionTaskTypesLock = new object();
        private static List<BrarezaTaskType> m_conditionTaskTypes = null;
        public static List<BrarezaTaskType> ConditionTaskTypes
        {
            get
            {
                // The first read runs the database query and loads every returned GUID as an item,
                // cast to BrarezaTaskType. Later reads return the same list object without
                // querying again, and nothing here clears it, so types registered afterwards are
                // not picked up by this property.
                lock (m_conditionTaskTypesLock)
                {
                    if (null == m_conditionTaskTypes)
                    {
                        m_conditionTaskTypes = new List<BrarezaTaskType>();
                        UniqueGuidCollection colGuids = GetConditionTaskTypes();
                        foreach (Guid guid in colGuids.Keys)
                        {
                            m_conditionTaskTypes.Add((BrarezaTaskType)Item.GetItem(guid));
                        }
                    }
                }
                return m_conditionTaskTypes;
            }
        }

        #endregion

        /// <summary>
        /// Queries the item classes that both derive from BrarezaTaskType and implement
        /// IConditionTask, matching on the type GUIDs of those .NET types. Opens its own database
        /// context on every call and does not use the cache.
        /// </summary>
        public static UniqueGuidCollection GetConditionTaskTypes()
        {
            UniqueGuidCollection cols = new UniqueGuidCollection();

            using (DatabaseContext dc = DatabaseContext.GetContext())
            {
                using (SqlCommand cmd = (SqlCommand)dc.CreateCommand())
                {
                    cmd.CommandText = @"
                    select ic.[Guid]
	                    from [dbo].[ItemClass] ic
	                    where ic.[ClassGuid] in (
		                    select cbc.[ClassGuid] 
			                    from [dbo].[ClassBaseClass] cbc
			                    where cbc.[BaseClassGuid] = @BaseTaskTypeGuid ) and
		                    ic.[ClassGuid] in (
			                    select cli.[ClassGuid] 
				                    from [dbo].[ClassInterface] cli 
				                    where cli.[InterfaceGuid] = @ConditionTaskTypeInterfaceGuid )";

                    // Both parameters are the Type.GUID values of the .NET types, which is what
                    // the ClassBaseClass and ClassInterface rows are matched against here. The
                    // interface GUID is taken from IConditionTaskType.
                    cmd.Parameters.Add("@BaseTaskTypeGuid", SqlDbType.UniqueIdentifier).Value = typeof(BrarezaTaskType).GUID;
                    cmd.Parameters.Add("@ConditionTaskTypeInterfaceGuid", SqlDbType.UniqueIdentifier).Value = typeof(IConditionTaskType).GUID;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            cols.Add(reader.GetGuid(0));
                        }
                    }
                }
            }

            return cols;
        }

        private static Dictionary<Guid, Type> m_conditionTypeObjects = new Dictionary<Guid, Type>();
    }
}
