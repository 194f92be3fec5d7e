using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace Brareza.NS.UI.Components
{
	/// <summary>
	/// Summary description for ItemComponentDesigner.
	/// </summary>
	public class ItemComponentDesigner : ComponentDesigner
	{
        /// <summary>
        /// Text ID of the DataBindings property value.
        /// </summary>
        private const string DataBindingsPropertyGuid = "496B0ABE-CDEE-11d3-88E8-00902754C43A";

        /// <summary>
        /// Has the component been disposed of?
        /// </summary>
        bool _disposed;
        
        /// <summary>
        /// Dispose of all held resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The flag only records disposal; there are no other resources to release.
            if (disposing && !_disposed)
            {
                _disposed = true;
            }
            base.Dispose(disposing);
        }

        #region Implementation

        /// <summary>
        /// Spool in what is necessary.
        /// </summary>
        /// <param name="component"></param>
        public override void Initialize(IComponent component)
        {
            // Defers entirely to the base designer.
            base.Initialize(component);
        }

        #endregion
    }
}
