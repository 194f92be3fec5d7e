using System;
using Brareza.NS.UI.Controls;

namespace Brareza.SoftwareManagement.UI
{
	#region ISoftwareWebCache interface definition

	/// <summary>
	///     Interface for all cacheing Software Management pages (includes PageBase, UserControlBase and
	///     CompositeControlBase ).  Returns wrappers for read/write access to local and global page &amp;
	///     session caches.
	///     Inherit from  SoftwareCompositeControlBase, SoftwarePageBase and SoftwareUserControlBase.
	/// </summary>
	public interface ISoftwareWebCache
    {
        /// <summary>
        /// Setting this id resets any page-scoped cache that is keyed by it.
        /// </summary>
        Guid PageInstanceId { get; set; }

	    #region LocalCacheImp Members

	    /// <summary>
	    /// Page caches are scoped to a page instance within a session. Session caches are shared by
	    /// every page in the session.
	    /// </summary>
	    LocalCacheImp LocalPageCache { get; }
        LocalCacheImp LocalSessionCache { get; }
        #endregion

	    #region GlobalCacheImp Members

	    GlobalCacheImp GlobalPageCache { get; }
        GlobalCacheImp GlobalSessionCache { get; }
        #endregion

	    #region ReportCacheImp Members
	    ReportCacheImp ReportPageCache { get; }
        ReportCacheImp ReportSessionCache { get; }
        #endregion

	}
	#endregion
}
