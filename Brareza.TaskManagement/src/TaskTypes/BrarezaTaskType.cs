using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib.Data;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Security;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.TaskTypes
{
    /// <summary>
    /// Base class for all task types.
    /// </summary>
    [Guid("a0be8254-8b5f-4c8c-b1b0-55323ec1178a")]
    public abstract class BrarezaTaskType : ManagementItem, IBaseTaskType
    {
        #region Constructor(s)
        public BrarezaTaskType()
            : base()
        {}
        #endregion

        /// <summary>
        /// Creates the task this task type is associated with.
        /// </summary>
        public abstract BaseTask OnCreateNew();

        /// <summary>
        /// Returns the type name of the job node used for this task type.
        /// </summary>
        public abstract string JobNodeType
        {
            get;
        }

        /// <summary>
        /// Returns a URL to a large icon for this task type.
        /// </summary>
        public abstract string LargeIconUrl
        {
            get;
        }

        /// <summary>
        /// Returns the tool tip shown when creating a new task of this type.
        /// </summary>
        public virtual string CreateNewToolTip
        {
            get
            {
                // Falls back to the item description unless a subclass overrides it.
                return this.Description;
            }
        }

        /// <summary>
        /// Returns the folder new tasks of this type go to by default.
        /// </summary>
        public virtual Guid DefaultFolderGuid
        {
            get
            {
                return new Guid("39eac72c-1887-4e31-b54b-fc760357cdca");
            }
        }

        /// <summary>
        /// Creates a new task after checking that the user may do so.
        /// </summary>
        public virtual BaseTask CreateNew()
        {
            // Checked before OnCreateNew so no task object is built for a user without create
            // rights.
            if (!SecurityCache.Demand(this.Guid, TaskPermission.Create))
            {
                throw new BrireRenSecurityException("The user doesn't have permission to create a new instance of this task type");
            }
            return OnCreateNew();
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {
            return "/Brareza/TaskManagement/BrarezaTaskTypeInfo.aspx";
        }

        public override bool IsCacheable
        {
            get
            {
                // Task type items can be cached since each type's data is fixed.
                return true;
            }
        }

        /// <summary>
        /// Returns the guids of all items derived from this task type.
        /// </summary>
        public static Set<Guid> GetAllTaskTypes()
        {
            Set<Guid> taskTypes = new Set<Guid>();
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                using (SqlCommand command = (SqlCommand)context.CreateCommand())
                {
                    // Finds every item whose base class Guid is this abstract type's Guid.
                    using (SqlDataReader reader = DbHelper.ExecuteStoredProcReader(command, "tmSelectAllItemsByBaseClassGuid",
                        new object[] { "@BaseClassGuid", SqlDbType.UniqueIdentifier, typeof(BrarezaTaskType).GUID }))
                    {
                        while (reader.Read())
                        {
                            // A Set, so a Guid returned twice is kept once; no rows gives an empty
                            // set.
                            taskTypes.Add(reader.GetGuid(0));
                        }
                    }
                }
            }
            return taskTypes;
        }
    }
}
