using System;
using System.Web ;

namespace Brareza.NS.UI.Controls.ParamControls
{
    [Obsolete("This class will be removed or made internal to the platform.")]
    public interface IParamEditCtrl
    {
        //set or create data source
        Brareza.NS.StandardItems.Query.Parameter DataSource { set; }
        /// <summary>
        /// Call after setting DataSource so the control shows that parameter's values.
        /// </summary>
        void DataBind();

        /// <summary>
        /// Builds a new parameter of CreatedParameterType from the control's current input.
        /// </summary>
        Brareza.NS.StandardItems.Query.Parameter CreateParameter(string name);

        //display name of the parameter type
        string ListDisplayName { get;}
        // type of the derived parameter
        Type CreatedParameterType { get; }
        //description of the parameter type
        string Description { get; }

    }
}
