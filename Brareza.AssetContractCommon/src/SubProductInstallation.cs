using System;
using System.Runtime.InteropServices;
using System.Resources;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Installation;
using Brareza.NS.Logging;

namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// Base installation for a sub-product.
	/// </summary>
	[Guid("d5848aec-8fde-4d82-9b4b-09b3e199c2a0")]
	public abstract class SubProductInstallation : AssetContractCommonBaseInstallation
	{
        /// <summary>
        /// Left empty on purpose so a sub-product does not register itself as a product; only the
        /// parent product registers.
        /// </summary>
        protected override void RegisterProductInstallation(bool bRegister)
        {
            //doesn't register for a sub-product
        }

	}
}
