using System;
using System.Web ;

namespace Brareza.NS.UI.Controls.ParamControls
{
    /// <summary>
    /// Interface for the Database server Query Item Editing.
    /// </summary>
    [Obsolete("6.0 reporting will be removed at some future point.")]
    public interface IParameterCtrl
    {
        Brareza.NS.StandardItems.Query.Parameter DataSource { set; }

        Guid BaseGuid { get; set; }

        /// <summary>
        /// Takes an existing parameter to update instead of returning a new one.
        /// </summary>
        void DataUpdate(Brareza.NS.StandardItems.Query.Parameter parameter);

        bool IsInTable { get; set; }
    }
}
