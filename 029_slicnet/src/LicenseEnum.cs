using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Collections;

namespace slic_net
{
    public partial class LicenseEnum : ILicenseEnum
    {
        /// <summary>
        /// Enumerator state lives natively behind this handle; the object is its own enumerable and
        /// enumerator.
        /// </summary>
        private readonly LicenseEnumHandle _penum;
        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }
        /// <summary>
        /// Returns this same object, so every enumeration shares one cursor position.
        /// </summary>
        public virtual IEnumerator<ILicenseInfo> GetEnumerator()
        {
            return this;
        }
        public virtual IEnumerator GetObjectEnumerator()
        {
            return this;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetObjectEnumerator();
        }
        /// <summary>
        /// Does nothing, so the cursor is not moved back to the start.
        /// </summary>
        public virtual void Reset()
        {
        }

        public void ReservedSlotB()
        {
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
            {
                // Releases this wrapper's share of the native enumerator.
                _penum.Dispose();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
