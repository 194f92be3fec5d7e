using System;
using System.Runtime.CompilerServices;
using System.Runtime;

namespace Brareza.TaskManagement.Common.Security
{
    /// <summary>
    /// Permission guids used for tasks.
    /// </summary>    
    public static class TaskPermission
    {
        /// <summary>
        /// Fixed identifiers that callers compare against when checking authorization, so changing
        /// either value breaks existing permission grants.
        /// </summary>
        static readonly Guid CreateGuid = Guid.Parse("C27CDC0E-67AA-415A-9288-C47B9A8E7CC0");
        static readonly Guid RunGuid = Guid.Parse("fbce1052-3bcf-4734-9701-d5bdb08fe64c");

        public static Guid Create
        {
            get
            {
                return CreateGuid;                
            }
        }

        public static Guid Run
        {
            get
            {
                return RunGuid;                
            }
        }


        /// <summary>
        /// This permission should be allowed if Task.Run is allowed.  Use this permission to perform an operation that would be
        /// prohibited for the client's role.
        /// </summary>
        [Obsolete("This permission is no longer valid.  There are now several specific permissions for tasks that are considered \"Privileged\"")]
        public static Guid RunTaskOnComputer
        {
            get
            {
                // A new Guid is built on each read, but it always has the same value.
                return new Guid("865d51e7-95e7-4580-a35e-502090451b34");
            }
        }
    }
}
