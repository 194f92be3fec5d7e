/*
 * Web control for editing an item picker query parameter, made of a prompt text box and a
 * drop-down of filter classes read from the database. A parameter set through DataSource is copied
 * into the child controls during data binding, and CreateParameter reads those controls back to
 * build a new parameter. The child controls are built lazily, so Controls, LoadViewState,
 * OnDataBinding and CreateParameter each call EnsureChildControls before they touch tbPrompt or
 * filterList.
 */
using System;
using System.Data;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Web.UI;  
using System.Web.UI.WebControls;

using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems.Query;
using System.Globalization;

using Brareza.NS.UI.Controls.ParamControls;
using Parameter = Brareza.NS.StandardItems.Query.Parameter;

namespace Brareza.NS.UI.Controls.ParamControls
{
    [GuidAttribute("77c6b443-83e3-409c-8e45-d0021c372876")]
    [Obsolete("This class will be removed or made internal to the platform.")]
    public class ItemPickerParamEditCtrl : WebControl, IParamEditCtrl, INamingContainer
    {
        #region instance members
        /// <summary>
        /// Stays null until DataSource is set, and while it is null OnDataBinding leaves the child
        /// controls unchanged.
        /// </summary>
        ItemPickerParameter m_DataSource;
        BrarezaResourceManager rm;

        #endregion

        #region ctor

        public ItemPickerParamEditCtrl()
        {
            // Resource strings are looked up against ItemPickerParamCtrl's resources, not this
            // class's.
            rm = new BrarezaResourceManager(typeof(ItemPickerParamCtrl));
        }

        #endregion


        #region ViewState

        protected override void LoadViewState(object savedState)
        {
            // Creating the children first lets the restored state reach tbPrompt and filterList,
            // which are matched by ID.
            this.EnsureChildControls();

            base.LoadViewState(savedState);
        }
        #endregion

        #region child controls
        private Label lbPrompt;
        private TextBox tbPrompt;

        private Label lbFilter;
        private DropDownList filterList;

        protected override void CreateChildControls()
        {
            // Clearing first keeps a rebuild from adding a second set of children.
            this.Controls.Clear();

            // The layout is a two-row HTML table written by literals around the controls, with the
            // prompt in the first row and the filter in the second.
            Literal l = new Literal();
            l.ID = "l1";
            l.Text = "\n<!-------------- START ItemPickerParamEditCtrl --------------------------------->\n";
            l.Text = l.Text + "<table><tr valign='middle'><td>";
            Controls.Add(l);

            // prompt
            lbPrompt = new Label();
            lbPrompt.Text = rm.GetString("lbPrompt");
            lbPrompt.CssClass = "txtFldLabel";
            Controls.Add(lbPrompt);

            Literal l2 = new Literal();
            l2.ID = "l1011";
            l2.Text = "</td><td>";
            Controls.Add(l2);

            // prompt
            tbPrompt = new Brareza.Common.UI.Controls.FilteredTextBox();
            tbPrompt.ID = "tbPrompt";
            tbPrompt.ToolTip = rm.GetString("tbPromptTT");
            tbPrompt.Text = String.Empty;
            Controls.Add(tbPrompt);
            
            Literal l3 = new Literal();
            l3.ID = "l102";
            l3.Text = "</td></tr><tr><td valign='middle'>";
            Controls.Add(l3);

            // Filter
            lbFilter = new Label();
            lbFilter.ID = "lbFilter";
            lbFilter.CssClass = "txtFldLabel";
            lbFilter.Text = rm.GetString("lbFilter");
            Controls.Add(lbFilter);

            Literal l5 = new Literal();
            l5.ID = "l22";
            l5.Text = "</td><td>";
            Controls.Add(l5);

            // filter list
            filterList = new DropDownList();
            filterList.ID = "filterList";
            Controls.Add(filterList);

            Literal l6 = new Literal();
            l6.ID = "l6";
            l6.Text = "</td></tr></table><!---------------------END ItemPickerParamEditCtrl ----------------->\n\n";
            Controls.Add(l6);

            // The database query runs every time the children are created.
            FillDropDown();
        }

        public override ControlCollection Controls
        {
            get
            {
                this.EnsureChildControls();
                return base.Controls;
            }
        }

        #endregion

        #region IParameterCtrl members

        public Parameter DataSource
        {
            set
            {
                // A null value or any other Parameter type fails the cast and throws.
                m_DataSource = value as ItemPickerParameter;
                if (m_DataSource == null)
                    throw new BrireRenException("DataTimeParamEditCtrl can only be bound to a ItemPickerParameter.");
            }
        }

        protected override void OnDataBinding(EventArgs e)
        {
            this.EnsureChildControls();

            if( m_DataSource != null )
            {
                // Clearing the selection means no old choice survives when no item matches the
                // parameter's filter.
                filterList.SelectedIndex = -1;

                for( int i = 0; i < filterList.Items.Count; i++ )
                {
                    // Item values are GUID strings written by FillDropDown, so a parameter whose
                    // FilterClassGuid is Guid.Empty selects the placeholder row.
                    if (new Guid(filterList.Items[i].Value) == m_DataSource.FilterClassGuid)
                    {
                        filterList.SelectedIndex = i;
                        filterList.Items[i].Selected = true;
                        break;
                    }
                }
                tbPrompt.Text = m_DataSource.PromptValue;
            }
            base.OnDataBinding(e);
        }
        
        /// <summary>
        /// The query returns a placeholder row holding the localized no-filter text and Guid.Empty,
        /// unioned with the names of resource types referenced with the 'pickerreport' hint and of
        /// one fixed collection GUID. Names come from StringCache for the current culture, so a
        /// type with no name in that culture is dropped by the join. UNION removes duplicate rows,
        /// and without an ORDER BY the list order is whatever the database returns.
        /// </summary>
        void FillDropDown()
        {
            // This SQL acts against ResourceType, ItemReference, and StringCache directly.
            string sql = 
@"
				select @emptyName as 'Name', @emptyGuid as 'Guid'
				union
				select distinct sc.String as 'Name', rt.Guid as 'Guid'
				from
					(
					-- picker reports
					select Guid from ResourceType t1 inner 
						join ItemReference t2 on t2.ParentItemGuid = t1.Guid where t2.Hint = 'pickerreport'
					union
					-- add the inheritable collection guid
					select 'A725FB57-09E1-4E9F-BB13-B4600094CF61' as Guid) rt 
				join StringCache sc 
				on BaseGuid = rt.Guid 
				where StringRef = 'item.name' and Culture=@culture";

            DataTable dts = new DataTable();
            using (DatabaseContext dbContext = DatabaseContext.GetContext(ContextIdentity.SystemContext))
            {
                // The cast to SqlDataAdapter gives access to AddWithValue for the named
                // parameters.
                System.Data.SqlClient.SqlDataAdapter sqlAdapter = (System.Data.SqlClient.SqlDataAdapter)dbContext.CreateDataAdapter(sql);
                sqlAdapter.SelectCommand.Parameters.AddWithValue("@culture", CultureInfo.CurrentCulture.Name);
                sqlAdapter.SelectCommand.Parameters.AddWithValue("@emptyName", rm.GetString("-- No filter --"));
                sqlAdapter.SelectCommand.Parameters.AddWithValue("@emptyGuid", Guid.Empty);
                sqlAdapter.Fill(dts);
            }

            filterList.Items.Clear();
            foreach (System.Data.DataRow row in dts.Rows)
            {
                // The text is the name and the value is the GUID string, which OnDataBinding and
                // CreateParameter parse back.
                filterList.Items.Add(
                    new ListItem(row["Name"].ToString(),
                                  row["Guid"].ToString()));
            }

        }

        public Parameter CreateParameter(string name)
        {
            this.EnsureChildControls();

            ItemPickerParameter param = new ItemPickerParameter(name);
            // Every parameter built here prompts the user.
            param.Prompt = true;
            param.PromptValue = tbPrompt.Text;

            // No selection maps to Guid.Empty, the same value as the placeholder row.
            Guid guid = filterList.SelectedIndex != -1 ?
                new Guid(filterList.SelectedValue) : Guid.Empty;
            param.FilterClassGuid = guid;

            return param;
        }

        #endregion

        #region IParamEditCtrl Members

        public string ListDisplayName
        {
            get 
            {
                return rm.GetString("Item picker");
            }
        }

        public Type CreatedParameterType
        {
            get 
            {
                // Matches the only type the DataSource setter accepts.
                return typeof(ItemPickerParameter);
            }
        }

        public string Description
        {
            get 
            {
                return rm.GetString("Description");
            }
        }


        #endregion

    }

}
