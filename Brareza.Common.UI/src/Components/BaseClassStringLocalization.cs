using System;
using System.Resources;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Brareza.SV.Resources;

namespace Brareza.Common.UI.Components
{
    /// <summary>
    /// Base string localization class
    /// </summary>
    [Obsolete( "To be made internal to the platform." )]
	public abstract class BaseClassStringLocalization : StringLocalizationBase, IStringLocalizationService
	{
		# region Fields
		/// <summary>
		/// Created on first use and dropped by Refresh, so the next access builds a fresh manager.
		/// </summary>
		private ResourceManagerEx _resourceManager = null;

		# endregion

		# region Virtual Methods
		/// <summary>
		/// Method to return the ResourceType of the derived string localizer
		/// </summary>
		/// <returns>Type of the ResourceManager</returns>
		protected abstract Type GetResourceType();

		# endregion

		# region Overrides
		/// <summary>
		/// Resources come from the type returned by GetResourceType in the derived class.
		/// </summary>
		protected override System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new ResourceManagerEx( GetResourceType() );
				}

				return _resourceManager;
			}
		}

		public override void Refresh()
		{
			// Cleared before the base refresh so any lookups during it build a new manager.
			_resourceManager = null;
			base.Refresh ();
		}

		# endregion
	}
}
