/*
 * Wraps a native license enumeration as both the IEnumerable and the IEnumerator over
 * ILicenseInfo. Cursor moves and reads go to Module1 through the shared LicenseEnumHandle. Every
 * GetEnumerator variant returns this same object, so all enumerations share one native cursor.
 * Dispose releases this object's share of the handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Collections;

namespace slic_net
{
    public partial class LicenseEnum : ILicenseEnum
    {
        /// <summary>
        /// Reference-counted handle; the native cursor pointer is read from it again on every
        /// MoveNext and Current call.
        /// </summary>
        private readonly LicenseEnumHandle _penum;

        public LicenseEnum(LicenseEnumHandle penum)
        {
            _penum = penum;
        }
        /// <summary>
        /// A new license object for the entry under the cursor, or null off the ends.
        /// </summary>
        public unsafe virtual ILicenseInfo Current
        {
            get
            {
                slic_cpp.LicenseInfo* lic = Module1.LicenseEnum_Current(_penum.op_MemberSelection());
                // Each read builds a fresh LicenseInfo whose handle starts its own count at 1, so
                // every object returned here has to be disposed separately.
                return lic == null ? null : new LicenseInfo(new LicenseInfoHandle(lic));
            }
        }
        public unsafe virtual bool MoveNext()
        {
            return Module1.LicenseEnum_MoveNext(_penum.op_MemberSelection());
        }
        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }
        public virtual IEnumerator<ILicenseInfo> GetEnumerator()
        {
            // A foreach over this object calls Dispose on it when the loop ends, which releases
            // its share of the native enumeration.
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
