using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.NS.StandardItems;
using Brareza.NS;
using Brareza.Common.Collections;
using Brareza.NS.UI.Controls;
using Brareza.WebControls;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Jobs
{
    /// <summary>
    /// Job item action whose name, tooltip and dialog are given on construction.
    /// </summary>
    public class GenericJobAction : AddJobScriptItemAction
    {
        #region Vars
        /// <summary>
        /// Protected so derived actions can change the values after construction.
        /// </summary>
        protected string m_name;
        protected string m_toolTip;
        protected string m_dialogUrl;
        protected int m_dialogWidth;
        protected int m_dialogHeight;

        #endregion

        #region Props
       /// <summary>
        /// Gets the name of the item action.  This name will appear in the right-hand service panel,
        /// task listing, and menus.  
        /// </summary>
        /// <value>The name of the item action.</value>
        public override string Name 
        { 
            get { return m_name; } 
        }

        /// <summary>
        /// Gets the tooltip text of the item action.  This appears when the mouse hovers over an items action.
        /// </summary>
        /// <value>The tooltip text of the item action.</value>
        public override string ToolTipText 
        { 
            get { return m_toolTip; }
        }
            
        /// <summary>
        /// Gets the URL of the dialog that will open when the item action is selected.
        /// If the item-action is not needed, a value of null should be returned.
        /// </summary>
        /// <value>The URL of the dialog.</value>
        public override string DialogUrl 
        { 
            get { return m_dialogUrl; } 
        }

        /// <summary>
        /// Gets the width of the item action dialog.
        /// </summary>
        /// <value>The width in pixels of the item action dialog.</value>
        public override int DialogWidth 
        { 
            get { return m_dialogWidth; } 
        }

        /// <summary>
        /// Gets the height of the item action dialog.
        /// </summary>
        /// <value>The height in pixels of the item action dialog.</value>
        public override int DialogHeight 
        { 
            get { return m_dialogHeight; } 
        }
        #endregion

        #region Constr
        /// <summary>
        /// Width and height are passed straight through in pixels. Zero or negative values are not
        /// checked.
        /// </summary>
        public GenericJobAction(string name, string toolTip, string dialogUrl, int dialogWidth, int dialogHeight)
        {
            m_name = name;
            m_toolTip = toolTip;
            m_dialogUrl = dialogUrl;
            m_dialogWidth = dialogWidth;
            m_dialogHeight = dialogHeight;
        }
        #endregion

    }
}
