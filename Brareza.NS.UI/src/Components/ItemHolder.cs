/*
 * Holds one IItem on a page and carries it across postbacks through view state, while writing no
 * markup of its own. SaveViewState packs the base control's state and the item into a two-slot
 * array, and LoadViewState reads the same slots back, so both methods must keep that slot layout
 * in step.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Runtime.InteropServices;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Components
{
    [Guid("b1d80082-64be-41e7-9330-d46729614388")]
    [Designer(typeof(ItemHolderDesigner))]
    [DesignerSerializer(typeof(ItemHolderSerializer), typeof(CodeDomSerializer))]
    [ToolboxData("<{0}:ItemHolder id='m_itemHolder' runat=server></{0}:ItemHolder>")]
    public class ItemHolder : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        private IItem m_item;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IItem Item
        {
            get
            {
                return m_item;
            }

            set
            {
                m_item = value;
            }
        }

		public ItemHolder()
		{

			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		public override void Dispose()
		{
			if( components != null )
				components.Dispose();
			base.Dispose();
		}

        protected override object SaveViewState()
        {
            object[] state = new object[2];
            state[0] = base.SaveViewState();
            // The item is placed in view state as it is, so it must be an object that view state
            // can serialize.
            state[1] = m_item;

            return state;
        }

        protected override void LoadViewState(object savedState)
        {
            if (savedState != null)
            {
                object[] state = (object[])savedState;
                
                // A null slot leaves any item already set unchanged, while a non-null slot that is
                // not an IItem sets m_item to null through the as cast.
                if (state[1] != null)
                    m_item = state[1] as IItem;

                base.LoadViewState(state[0]);
            }
        }


		/// <summary>
		/// Renders nothing, so the control is only a carrier for the item.
		/// </summary>
		protected override void Render(HtmlTextWriter writer){}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		public override void DataBind()
		{
			base.DataBind();
		}

        
    }
}
