using System;
using System.Runtime.InteropServices;
using System.Data;

using Brareza.WebControls;
using Brareza.Resource.StandardResources.DigitalCertificate;
using Brareza.NS.Security;
using Brareza.NS.DataAccessLayer;
using Brareza.Resource.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;


namespace Brareza.NS.UI.DataProviders
{
	[Guid("133B057D-DCD7-415C-ACE8-46965EA0218A")]
	public class CertificateSelectorProvider : ResourceSelectorProviderBase, IActivatable
	{

		#region Private Members
		
		// The activation state variables remembered between calls and required to get the grid data.
		// The default values prevent junk data or errors when stuff blows up.
		private string						_selectedId				= "91c68fcb-1822-e793-b59c-2684e99a64cd";
		private CertificatePurposes			_eCertificatePurpose		= CertificatePurposes.KeyEncipherment;
		private bool						_requirePrivateKeys		= true;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Brareza.NS.UI.DataProviders.CertificateSelectorProvider"/> class.
		/// </summary>
		public CertificateSelectorProvider()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Brareza.NS.UI.DataProviders.CertificateSelectorProvider"/> class.
		/// </summary>
		/// <param name="itemGuid">The item GUID.</param>
		public CertificateSelectorProvider(Guid itemGuid)
			: base(itemGuid)
		{
		}

		#endregion

		#region Properties
		/// <summary>
		/// Gets the tree data provider.
		/// </summary>
		public override ITreeViewProvider TreeDataProvider
		{
			// Throws if the selected id is not a valid GUID string.
			get { return new NSScopedTreeViewProvider(new Guid(_selectedId)); }
		}

		/// <summary>
		/// Gets the grid data provider.
		/// </summary>
		public override IGridProvider GridDataProvider
		{
			get
			{
				var provider = new GridProvider(this);
				provider.SelectedId = _selectedId;
				return provider;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the grid data.
		/// </summary>
		public override DataTable GetGridData(Guid currentGroup)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("CertificateSelectorProvider", "GetGridData"))
			{
				if (null != profiler)
				{
					CodeProfiler.AttachFunctionParameter(profiler, "group", currentGroup);
				}
				try
				{
					// The current user's memberships are joined into one comma-separated list for
					// the query; an empty membership set yields an empty string.
					string userMemberships = string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());

					// The purpose is passed as its integer value, so a bit mask of several
					// purposes passes through unchanged.
					return DataAccessLayer<DigitalCertificateDal>.Instance.CertificatesByPurposeAndTrustee((int)_eCertificatePurpose, userMemberships, _requirePrivateKeys);
				}
				catch (Exception e)
				{
					const string logMsg = @"CertificateSelectorProvider failed for group: ";
					EventLog.ReportException(logMsg + currentGroup, e);
					// The failure is logged and then rethrown wrapped, so callers still see the
					// error.
					throw new BrireRenException(logMsg + currentGroup, e);
				}
			}
		}
		#endregion

		#region ContextMenuDataProvider
		/// <summary>
		/// Gets the context menu data provider.
		/// </summary>
		public override IMenuProvider ContextMenuDataProvider
		{
			get { return ReflectedProviders.CreateXmlMenuProvider(); }
		}
		#endregion

		#region Activation

		/// <summary>
		/// Initiaize this instance with the given state
		/// </summary>
		/// <param name="stateString"></param>
		public void InitializeWithState(string stateString)
		{

			object[] stateArray;
			try
			{
				//Deserialize before passing to InitializeWithState
				stateArray = (object[])ActivationHelper.DeserializeStateDataFromBase64String(stateString);
			}
			catch (InvalidCastException e)
			{
				throw new BrireRenException("Could not cast state data to an object array.", e);
			}

			// Populate local members with values from the state string. Only take the values that are there, leave the others as they are.
			// for example: the requirePrivateKeys is added after some widgets are already in use, so we need the rest of the widget to function exactly as before.

			try
			{
				if (stateArray.Length > 0)
				{
					// Each value is cast straight to its expected type; a mismatch raises
					// InvalidCastException, which is wrapped below.
					_eCertificatePurpose = (CertificatePurposes)stateArray[0];
				}
				// The private-key flag is only read when exactly two values are present; a
				// one-value state keeps the default of true.
				if (stateArray.Length == 2)
				{
					_requirePrivateKeys = (bool)stateArray[1];
				}
			}
			catch (InvalidCastException ice)
			{
				throw new BrireRenException("Unable to cast a state string value to its expected type.", ice);
			}

		}
		#endregion

		#region State Management

		/// <summary>
		/// Maps the state variable values into a base 64 encoded string.
		/// </summary>
		/// <param name="eCertificatePurpose">The certificate purpose <see cref="CertificatePurposes"/> (or bit mask of certificate purposes) for the certificates being selected.</param>
		/// <param name="bRequirePrivateKey">True if only certificates with the private key stored in the NS should be returned.</param>
		/// <returns>The converted state data.</returns>
		public static string GetStateString(Brareza.Resource.StandardResources.DigitalCertificate.CertificatePurposes eCertificatePurpose, bool bRequirePrivateKey)
		{
			// The order here must match the indexes read in InitializeWithState: purpose first,
			// private-key flag second.
			object[] stateArray = new object[] { eCertificatePurpose, bRequirePrivateKey };
			return ActivationHelper.SerializeStateDataToBase64String(stateArray);
		}
		#endregion

	}
}
