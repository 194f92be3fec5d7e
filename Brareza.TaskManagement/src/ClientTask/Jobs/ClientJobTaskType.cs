using System;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web.UI;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;

namespace Brareza.TaskManagement.ClientTask.Jobs
{
    /// <summary>
    /// Defines task type of ClientJob.
    /// </summary>
    [Guid("73a0bde4-b94c-4d2d-86e9-13a2c382cca8")]
    public class ClientJobTaskType : BaseClientTaskType, IClientJobTaskType
    {
        /// <summary>
        /// Returs <see cref="NSItemGuid"/> for built-in task type
        /// </summary>
        public static NSItemGuid TaskTypeItemGuid
        {
            // A new instance is built on each call; the guid identifies the built-in client job
            // task type and must stay the same.
            get { return new NSItemGuid("b6cc8ba8-9a6d-489b-856d-3e90711cb476"); }
        }

        public ClientJobTaskType()
        {
        }

        /// <summary>
        /// Return a new instance of <see cref="ClientJob"/>.
        /// </summary>
        public override BaseTask OnCreateNew()
        {
            // Every new task created through this type is a ClientJob.
            return new ClientJob();
        }


        /// <summary>
        /// Returns icon for this type.
        /// </summary>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            // The same small icon is returned for every requested image size.
            return "/Brareza/TaskManagement/ClientTask/images/clientjob.gif";
        }
        
        /// <summary>
        /// Returns a large icon for client job.
        /// </summary>
        public override string LargeIconUrl
        {
            get { return "/Brareza/TaskManagement/ClientTask/images/clientjob32.gif"; }
        }
    }
}
