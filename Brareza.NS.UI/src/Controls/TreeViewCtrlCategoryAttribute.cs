using System;
using System.ComponentModel;


using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Category attribute that looks up its name in product resources before the framework's own.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    [System.Runtime.InteropServices.Guid( "a3836a73-a634-4cc5-9f5e-8776c0f91fc2" )]
    public class TreeViewCtrlCategoryAttribute : CategoryAttribute
    {
		#region " Private members "
		/// <summary>
		/// Not serialized; fetched again on first use after deserialization.
		/// </summary>
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;
		#endregion

		#region " Constructor "
		public TreeViewCtrlCategoryAttribute()
        :
        base()
        {
        }

        public TreeViewCtrlCategoryAttribute( string category )
        :
        base( category )
        {
        }
		#endregion

		#region " Properties "

		/// <summary>
		/// A new instance each time means resources reloaded later are used.
		/// </summary>
		public static TreeViewCtrlCategoryAttribute ClientSideEvents
		{
			get
			{
				// We don't cache this, because if the resources DLL gets re-delay loaded then we need to use new resources
				return new TreeViewCtrlCategoryAttribute("Client-Side Events");
			}
		}

		/// <summary>
        /// Get the localized category name by passing the resource ID.
        /// </summary>
        /// <param name="category">Resource ID </param>
        /// <returns>Localized String</returns>
        protected override String GetLocalizedString(String category)
        {
			// Product resources are tried first; an empty string falls back to the framework
			// category names.
			String str = ResourceMgr.GetString(category);
            if ( str == "" )
            {
                str = base.GetLocalizedString( category );
                if ( str == "" )
                {
                    // Unknown or untranslated categories fail at once instead of showing a blank
                    // category.
                    throw new ArgumentException("Category '" + category + "' is not a valid category or has not been localized for the current culture.");
                }
            }
            return str;
        }

		/// <summary>
		/// Locates and returns the current ResourceMgr to use
		/// </summary>
		private BrarezaResourceManager ResourceMgr
		{
			get
			{
	            // The lock keeps two threads from creating the manager at the same moment.
	            lock (this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = BrarezaResourceManager.GetResourceManager();
					}
				}
				return m_resMgr;
			}
		}
		#endregion
    } 
}
