/*
 * Security exception for a refused task run. It carries the sets of required permission GUIDs,
 * computer GUIDs and trustee membership strings along with a message, and reports that message
 * through its own Message override rather than the base class's. The constructors that take only a
 * message start with empty sets, while the full constructor keeps the caller's sets as given.
 */
using System;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Exceptions;


namespace Brareza.TaskManagement.ClientTask.Exceptions
{
    public class RunTaskSecurityException : BrireRenSecurityException, TaskManagement.UI.Exceptions.IUIValidationException
    {
        #region Member Variables

        protected ISet<Guid> m_requiredPermissions;
        protected ISet<Guid> m_computerList;
        protected ISet<string> m_trusteeMemberships;

        #endregion

        #region Properties
        public ISet<Guid> RequiredPermissions
        {
            get { return m_requiredPermissions; }
        }
        public ISet<Guid> ComputerList
        {
            get { return m_computerList; }
        }
        public ISet<string> TrusteeMemberships
        {
            get { return m_trusteeMemberships; }
        }

        /// <summary>
        /// Message returns this field. The parameterless constructor therefore yields an empty
        /// message, and the full constructor's text is returned even though it never passes that
        /// text to the base constructor.
        /// </summary>
        protected string m_message = string.Empty;
        #endregion

        #region Constructors

        public RunTaskSecurityException()
        {
            m_computerList = new Set<Guid>();
            m_requiredPermissions = new Set<Guid>();
            m_trusteeMemberships = new Set<string>();
        }

        #region Message

        public override string Message
        {
            get { return m_message; }
        }

        [Obsolete("You shouldn't use this constructor.")]
        public RunTaskSecurityException(string message) : base(message)
        {
            m_computerList = new Set<Guid>();
            m_requiredPermissions = new Set<Guid>();
            m_trusteeMemberships = new Set<string>();
                m_message = message;
        }

        [Obsolete("You shouldn't use this constructor.")]
        public RunTaskSecurityException(string message, Exception inner) : base(message, inner)
        {
            m_computerList = new Set<Guid>();
            m_requiredPermissions = new Set<Guid>();
            m_trusteeMemberships = new Set<string>();
                m_message = message;
        }

        #endregion

        /// <summary>
        /// The sets are assigned by reference, so a null argument leaves the matching property null
        /// and later changes to the caller's sets show through these properties.
        /// </summary>
        public RunTaskSecurityException(string message, ISet<Guid> requiredPermissions, ISet<Guid> computerList,
                                        ISet<string> trusteeMemberships)
        {
            m_computerList = computerList;
            m_requiredPermissions = requiredPermissions;
            m_trusteeMemberships = trusteeMemberships;
            m_message = message;
        }
        #endregion
    }
}
