/*
 * Exposes one native license entry as ILicenseInfo. Every property reads through the handle's
 * pointer, and each access makes a fresh Module1 call. Disposing releases this object's share of
 * the LicenseInfoHandle.
 */
using System;
using System.Runtime.ExceptionServices;

namespace slic_net
{
    public partial class LicenseInfo : ILicenseInfo
    {
        private readonly LicenseInfoHandle _plic;

        public LicenseInfo(LicenseInfoHandle plic)
        {
            _plic = plic;
        }
        public unsafe virtual string FeatureName
        {
            get { return Module1.LicenseInfo_GetFeatureName(_plic.op_MemberSelection()); }
        }
        public unsafe virtual string Version
        {
            get { return Module1.LicenseInfo_GetVersion(_plic.op_MemberSelection()); }
        }
        public unsafe virtual DateTime StartDate
        {
            get { return Module1.LicenseInfo_GetStartDate(_plic.op_MemberSelection()); }
        }
        public unsafe virtual DateTime EndDate
        {
            get { return Module1.LicenseInfo_GetEndDate(_plic.op_MemberSelection()); }
        }
        /// <summary>
        /// slic_constants.SlicDaysUndefined when the license has no end date.
        /// </summary>
        public unsafe virtual int ExpirationDays
        {
            get { return Module1.LicenseInfo_GetExpirationDays(_plic.op_MemberSelection()); }
        }
        public unsafe virtual bool IsTrialware
        {
            // Only a native value equal to slic_constants.IsTrialWare (1) gives true; 0, or any
            // other value, gives false.
            get { return Module1.LicenseInfo_GetTrialware(_plic.op_MemberSelection()) == slic_constants.IsTrialWare; }
        }
        public unsafe virtual string GetNamedOption(string name)
        {
            string value;
            // The native call fills value through an out parameter. A non-success return code
            // becomes a SlicException before value is returned.
            SlicException.Check(Module1.LicenseInfo_GetNamedOption(_plic.op_MemberSelection(), name, out value));
            return value;
        }

        public unsafe virtual bool IsExpired
        {
            get 
            {
                // The result comes straight from Module1.brireren with no extra checks;
                // IsFutureStart, IsValidHost and MeterCount forward to their own Module1 calls in
                // the same way.
                return Module1.brireren(_plic.op_MemberSelection());
            }
        }
        public unsafe virtual bool IsFutureStart
        {
            get 
            {
                return Module1.aew(_plic.op_MemberSelection());
            }
        }
        public unsafe virtual bool IsValidHost
        {
            get 
            {
                return Module1.aev(_plic.op_MemberSelection());
            }
        }
        public unsafe virtual uint MeterCount
        {
            get 
            {
                return Module1.aeu(_plic.op_MemberSelection());
            }
        }
        public virtual String SerialId
        {
            // Looks up the option named by SlicStringValues.slic_serial_id, so it throws
            // SlicException whenever that GetNamedOption call fails.
            get { return GetNamedOption(slic_net.SlicStringValues.slic_serial_id); }
        }


        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
            {
                _plic.Dispose();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void ReservedSlotA()
        {
        }
    }
}
