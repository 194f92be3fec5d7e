using System;
using System.Resources;
using System.Web.UI;
using System.Runtime.InteropServices;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// Binds the Generic List <see cref="ListResourceAssociationEditControlReplacement"/> and the
    /// Bulk Edit Engine.
    /// </summary>
	[Guid("E6A6ECCF-3461-4a0c-A3A5-4BA2F1F56332")]
    public class BulkEditListResourceAssociationControl : 
                ListResourceAssociationEditControlReplacement, AssetContractCommon.BulkEditRules.IBulkEdit
    {
        /// <summary>
        /// The flag is only stored here; the base control's rendering does not read it.
        /// </summary>
        private bool m_bulkEditMode;

        private BulkEditListResourceAssociationControlStrings rm = new BulkEditListResourceAssociationControlStrings();

        /// <summary>
        /// Sets and reads whether or not the edit control is in 'Bulk Edit Mode'.
        /// </summary>
        public bool BulkEditMode
        {
            get
            {
                return m_bulkEditMode;
            }
            set
            {
                m_bulkEditMode = value;
            }
        }

        /// <summary>
        /// Provides a specific name for this control.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // This shadows the base display name through a separate resource manager, so the
                // resource key is looked up against this type.
                return rm.GetString("displayname");
            }
        }

        private class BulkEditListResourceAssociationControlStrings : BrarezaResourceManager
        {
            public BulkEditListResourceAssociationControlStrings() : base(typeof(BulkEditListResourceAssociationControl))
            {
            }
        }
    }
}
