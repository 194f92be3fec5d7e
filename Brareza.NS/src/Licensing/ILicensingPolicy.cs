using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Ok is zero, so a default-initialized status reads as acceptable.
	/// </summary>
	public enum LicensePolicyStatus
	{
		Ok = 0,
		Invalid = 1,
		Expired = 2,
		Exceeded = 3
	}

	/// <summary>
	/// Summary description for ILicensingPolicy.
	/// </summary>
	[Guid("DF9CB41C-A031-4d4e-86C2-8C46C77E2C2E")]
	public interface ILicensingPolicy : IDisposable
	{
		/// <summary>
		/// Gets the LicensingPolicy guid for this respective Licensing Policy
		/// </summary>
		Guid LicensingPolicyGuid { get; }

		/// <summary>
		/// Gets the guid for the license.
		/// </summary>
		Guid LicenseGuid { get; }

		/// <summary>
		/// Returns the number of instances of the product in-use in the framework
		/// </summary>
		int ProductInUseCount { get; }

		/// <summary>
		/// Returns the status of the license as it applies to this licensing policy object.
		/// Products are responsible for examining this property to determine whether the
		/// current license + policy configuration is acceptable for maintaining product
		/// access.
		/// </summary>
		LicensePolicyStatus Status { get; }

		/// <summary>
		/// Returns true if the license is expired.  
		/// <para>
		/// If this returns true, then the Status of this license policy object will be marked
		/// expired.  
		/// </para>
		/// <para>
		/// The only way for this to return true is if the current policy using the license
		/// does not support licenses with expiration dates.
		/// </para>
		/// </summary>
		bool Expired { get; }

		/// <summary>
		/// Returns true if this license supports upgrade.  If true then upgrade is
		/// available for the current license.  False means this license cannot
		/// be upgraded.
		/// </summary>
		bool AllowUpgrade { get; }
		
		/// <summary>
		/// Returns the number of trial days for a trial license
		/// </summary>
		int AllowedTrialDays { get; }

		/// <summary>
		/// Returns the number of trial licenses for a trial license
		/// </summary>
		int AllowedTrialLicenses { get; }

		/// <summary>
		/// Gets the concrete license object
		/// </summary>
		ILicense License { get; }

		#region Methods

		/// <summary>
		/// This method adds a resource instance to the license.  
		/// <para><b>NOTE:</b>It is important to  call the ReclaimLicense() method when
		/// a resource is no longer using the Product that provides this licensing policy.
		/// </para>
		/// </summary>
		/// <remarks>
		/// A context maintains a PerResourceLicensingPolicy object
		/// while it is loaded. In-order for the number of instances in the license to
		/// reflect the number of resources in the framework, RequestLicense() is called on
		/// the PerResourceLicensingPolicy objects whenever the context is loaded.
		/// </remarks>
		/// <param name="resourceGuid">
		/// The Guid of the resource where the product is installed
		/// </param>
		void RequestLicense(Guid resourceGuid);

		/// <summary>
		/// This method releases a resource instance from the license. 
		/// <para><b>NOTE:</b>{
		/// This method MUST be called when the resource that uses the Licensing Policy
		/// is no longer in-use.  Failure to do so will result in inconsistent counting.
		/// </para>
		/// </summary>
		/// <remarks>
		/// A context maintains a PerResourceLicensingPolicy object while it is loaded. In-order
		/// for the number of instances in the license to reflect the number of resources in
		/// the framework, RequestLicense is called on the PerResourceLicensingPolicy objects
		/// whenever the context is loaded.
		/// </remarks>
		/// <param name="resourceGuid">
		/// The Guid of the resource that we no longer need a license for.
		/// </param>
		void ReclaimLicense(Guid resourceGuid);
		
		/// <summary>
		/// Use this to determine if a particular resource is already counted as
		/// 'in use' in terms of the license with which it is associated.
		/// </summary>
		/// <remarks>
		/// This is useful in cases where a resource might already have an attached
		/// licensing policy object and it would want to know if it needs to reclain
		/// a license should it be deleted.  Otherwise, the licensing policy object
		/// count could become inaccurate.
		/// </remarks>
		/// <param name="resourceGuid">
		/// The Guid of the resource you want to know about
		/// </param>
		/// <returns></returns>
		bool IsInUseLicense(Guid resourceGuid);

		/// <summary>
		/// Returns the resource GUIDs currently counted against this license.
		/// </summary>
		IList< Guid > InUseLicenses();

		#endregion

		#region Product Configure / UnConfigure

		/// <summary>
		/// Hooks for when the owning product is configured or unconfigured; together with
		/// Synchronize they keep the cached counts in line with the license.
		/// </summary>
		void OnProductConfigure();
		void OnProductUnConfigure();

		#endregion

		/// <summary>
		/// Called whenever a configuration event occurs and the product needs to force a synchronization
		/// to guarantee the consistency of information in the cache with the current state of the license and policy.
		/// </summary>
		void Synchronize( );
		
		/// <summary>
		/// Returns the licensing policy's underlying ILicenseProvider interface, which is a reference to the
		/// License class instance associated with this object.
		/// </summary>
		ILicenseProvider LicenseProvider { get; }

	}
}
