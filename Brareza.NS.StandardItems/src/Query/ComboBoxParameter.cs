using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.Query
{
    /// <summary>
    /// A parameter which lets users choose from a list of values
    /// </summary>
    [Obsolete("6.0 reporting will be removed at some future date.")]
    [Serializable]
    [Guid("F4A08AD7-96FD-4999-A98A-04346C4CF72B")]
    public class ComboBoxParameter : DropdownParameter
    {
        /// <summary>
        /// This constructor initializes the name ,prompt, and fixedlist/sql query for the ComboBoxParameter
        /// </summary>
        /// <param name="name">The name of the Combo Box Parameter</param>
        /// <param name="prompt">The prompt to display to the user</param>
        /// <param name="type">Represents the type of combo box parameter. (eg. SqlQuery or FixedList)</param>
        /// <param name="fixedlist">A collection of the parameter's values</param>
        /// <param name="sqlquery">Alternative to fixedList. A series of DB entries describing each of the options</param>
        public ComboBoxParameter(string name, string prompt, DropdownType type, string fixedlist, string sqlQuery)
            : base(name, prompt, type, fixedlist, sqlQuery)
        {
        }

        /// <summary>
        /// This constructor initializes the name ,prompt, fixedlist, and defaultValue for the ComboBoxParameter.
        /// </summary>
        /// <param name="name">The name of the Combo Box Parameter</param>
        /// <param name="prompt">The prompt to display to the user</param>
        /// <param name="type">Represents the type of combo box parameter. (eg. SqlQuery or FixedList)</param>
        /// <param name="fixedlist">A collection of the parameter's values</param>
        /// <param name="sqlquery">Alternative to fixedList. A series of DB entries describing each of the options</param>
        /// <param name="defaultValue">If the user makes no selection, the default value will be used. Must be a value from the fixed list or query</param>
        public ComboBoxParameter(string name, string prompt, DropdownType type, string fixedlist, string sqlQuery, string defaultValue)
            : base(name, prompt, type, fixedlist, sqlQuery, defaultValue)
        {
        }

        /// <summary>
        /// Parameterless Constructor
        /// </summary>
        public ComboBoxParameter()
        {
        }

        /// <summary>
        /// Gets the type of the parameter as a string
        /// </summary>
        public override string ParameterType
        {
            get
            {
                // Key for this parameter kind; the display label lives apart in
                // ParameterTypeDescription, so either can change without the other.
                return "comboBox";
            }
        }

        /// <summary>
        /// Gets the description of a specific parameter type
        /// </summary>
        public override string ParameterTypeDescription
        {
            get
            {
                // Display text only; rewording it leaves the key returned by ParameterType
                // untouched.
                return "Combo-Box";
            }

        }

        /// <summary>
        /// Returns the class used to present the control.
        /// </summary>
        /// <remarks>
        /// If a FullyQualifiedTypeName or PresentationAssembly is not defined, the system will try to find
        /// the Brareza.NS.Presentation.BrireRenParamControl requesting a control named: $Parameter.PresentationControl$ using reflection.
        /// If it is not found, then a message will be presented.
        /// </remarks>
        public override string PresentationControl
        {
            get
            {
                // The full type name is plain text, so renaming or moving ComboBoxParamCtrl gives
                // no compile-time error here; this string must be changed by hand to keep naming
                // the control class.
                return "Brareza.NS.UI.Controls.ParamControls.ComboBoxParamCtrl";
            }

        }
    }
}
