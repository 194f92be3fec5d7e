using System;
using System.Runtime.InteropServices;
using System.Web.SessionState;
using System.Text;
using Brareza.Resource;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;

namespace Brareza.ResourcePlatform.UI.Controls.Exceptions
{
    /// <summary>
    /// DataClassDuplicateResourceKeyException - Class to capture an exception
    /// for the case of a collision within a managed object with multiple keys
    /// </summary>
    [Guid("BFEAC205-588F-407c-AA5C-E168B04A0AB2")]
    public class DataClassDuplicateResourceKeyException : BrireRenDuplicatedKeyValueException
    {
        /// <summary>
        /// Wraps a duplicate-key failure with the data class and property names so the message can
        /// name them.
        /// </summary>
        private BrireRenDuplicatedKeyValueException OriginalException;
        private string DataClassName;
        private string DataClassProperty;

        BrarezaResourceManager rm = new BrarezaResourceManager(typeof(DataClassDuplicateResourceKeyException));

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataClassName">Name of the data class</param>
        /// <param name="dataClassProperty">Name of the data class property</param>
        /// <param name="ex">Original exception object</param>
        public DataClassDuplicateResourceKeyException(string dataClassName, string dataClassProperty, BrireRenDuplicatedKeyValueException ex)
        {
            this.DataClassName = dataClassName;
            this.DataClassProperty = dataClassProperty;
            this.OriginalException = ex;
        }

        /// <summary>
        /// Error message
        /// </summary>
        public override string Message
        {
            get
            {
                // Generate message
                return string.Format(string.Format(rm.GetString("Message"), this.DataClassName, this.DataClassProperty));
            }
        }
    }
}
