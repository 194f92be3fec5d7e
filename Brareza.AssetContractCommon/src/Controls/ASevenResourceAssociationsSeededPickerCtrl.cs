using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;
using Brareza.AssetContractCommon.Interfaces;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.WebControls;


namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// Special input/display control to handle resource association edit cases.
    /// 
    /// Used in conjunction with ResourceInstanceFormEditor or derivatives.
    /// </summary>
    [
    Guid("c82ab0bf-eefd-4241-8af9-452e09708a43"),
	ToolboxData("<{0}:ASevenResourceAssociationsSeededPickerCtrl runat=\"server\">" +
		"<{0}:ASevenResourceAssociationsSeededPickerCtrl>")
	]
    public class ASevenResourceAssociationsSeededPickerCtrl : AssetSevenResourceAssociationPicker, INamingContainer
    {

        /// <summary>
        /// Kept for parity with the base control's fields; nothing in this class reads or writes
        /// it.
        /// </summary>
        private string m_callingScript;

        /// <summary>
        /// Null until a caller assigns AssociationTypes; the setter stores the given set itself,
        /// not a copy.
        /// </summary>
        private Set<Guid> m_resourceAssociations;

        #region Properties

        /// <summary>
        /// Gets or sets the collection of resource association types this 
        /// control is able to handle.
        /// </summary>
        public Set<Guid> AssociationTypes
        {
            // Returns null when no set has been assigned, so callers must check before
            // enumerating.
            get
            {
                return (m_resourceAssociations);
            }
            set
            {
                m_resourceAssociations = value;
            }
        }

        #endregion
    }
}
