using System;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    /// <summary>
    /// The parameter of a grid callback, whole and split into its parts.
    /// </summary>
    public class GridControlCallbackEventArgs : EventArgs
    {
        public string Parameter;
        public string[] Parameters;

        public GridControlCallbackEventArgs(string parameter)
        {
            Parameter = parameter;
            Parameters = parameter == null ? new string[0] : parameter.Split(new string[] { CallBackEventArgs.ParameterSeparator }, StringSplitOptions.None);
        }
    }
}
