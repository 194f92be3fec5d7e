using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Brareza.NS.UI.Controls.ParamControls
{
	/// <summary>
	/// An abstract base control for parameter UI Controls.
	/// </summary>
    [System.Obsolete("6.0 reporting will be removed at some future point.")]
    public abstract class BaseParameterCtrl : WebControl, IParameterCtrl
	{
		#region Private Data Members
		/// <summary>
		/// Stays hidden but is created before the prompt, so the child control order is the same
		/// whether or not the control sits in a table.
		/// </summary>
		private Label Name;
		private Label Prompt;
		private bool m_IsInTable;

        protected Panel RHSPanel;
        protected Brareza.NS.StandardItems.Query.Parameter m_DataSource;

		#endregion

	    #region Readonly variables
        public static readonly string LocalizationPrefix = "parameter.";

        public static readonly string ListItemPrefix = "listitem.";

        private Guid m_baseGuid=Brareza.NS.Configuration.Core.NSLocalizationFallbackGuid;		
        #endregion

        /// <summary>
        /// Updates the given parameter with the values entered in this control.
        /// </summary>
        /// <param name="outParam">The parameter to update.</param>
        public abstract void DataUpdate(Brareza.NS.StandardItems.Query.Parameter outParam);

        public bool IsInTable
		{
			get
			{
				return m_IsInTable;
			}
			set	
			{
				m_IsInTable = value;
			}
		}
	

		#region Control Created Method
		/// <summary>
		/// Accepts a value from the containing control (i.e. the row in the parament control table) to allow it to
		/// control what is created in this control.  Namely, should there be a label and RHS panel?  Lay them out as a table,
		/// or simple span tags? 
		/// </summary>
		protected override void CreateChildControls()
		{
			// clean over
			Controls.Clear();

			// create initial controls
			Name = new Label();
			Name.ID = "name";
			Name.Visible = false;
			Name.Text = "Hidden Name";
			Controls.Add(Name);

			Literal spacerOne = new Literal();
			Controls.Add(spacerOne);
			// In table mode the three literals wrap prompt and panel in one row, opening here and
			// closing after the panel; the parent is expected to supply the surrounding table
			// tags.
			spacerOne.Text = (m_IsInTable) ? "<tr><td nowrap>" : "";

			Prompt = new Label();
			Prompt.ID = "prompt";
			Prompt.Text = "Prompt";
			Prompt.CssClass = "txtFldLabel";
			Controls.Add(Prompt);

			Literal spacerTwo = new Literal();
			Controls.Add(spacerTwo);
			spacerTwo.Text = (m_IsInTable) ? "</td><td nowrap>" : "&nbsp;";

			RHSPanel = new Panel();
			Controls.Add(RHSPanel);

			// close out table
			Literal spacerThree = new Literal();
			Controls.Add(spacerThree);
			spacerThree.Text = (m_IsInTable) ? "</td></tr>" : "";
			
			// this allows us to define our width, all to 20% by default.
			if (!m_IsInTable)
			{
				// These widths are set only outside a table, where the cells cannot size the
				// label, prompt and panel.
				Name.Width = Unit.Percentage(20);
				Prompt.Width = Unit.Percentage(20);
				RHSPanel.Width = Unit.Percentage(20);
			}

			// Marked as created before the base call so that EnsureChildControls inside the base
			// does not rebuild these children.
			ChildControlsCreated = true;
			base.CreateChildControls ();
		}
		#endregion

		#region Data Source and Data Bind Methods
		public virtual Brareza.NS.StandardItems.Query.Parameter DataSource
		{
			set
			{
				// Children must exist before Prompt.Text is written below.
				EnsureChildControls();

				// assign
				m_DataSource = value;
				
				// This setter tests the IPromptableParameter interface, while DataBind tests the
				// PromptableParameter class, so the two can differ for a type that implements only
				// the interface.
				if (m_DataSource is Brareza.NS.StandardItems.Query.IPromptableParameter)
				{
					string promptKey = ((Brareza.NS.StandardItems.Query.IPromptableParameter) m_DataSource).PromptValue;
					Prompt.Text = BaseParameterCtrl.GetLocalisedPrompt(BaseGuid, promptKey);
				}
			}
		}

        public Guid BaseGuid
        {
            get
            {
                return m_baseGuid;
            }
            set
            {
                m_baseGuid = value;
            }
        }

        [Obsolete]
        public string BaseName
        {
            get
            {
                return m_baseGuid.ToString();
            }
            set
            {
                // Throws on a string that is not a valid GUID, and on null.
                m_baseGuid = new Guid(value);
            }
        }

		public override void DataBind ()
		{
			EnsureChildControls();

			if (m_DataSource != null)
			{	
                Name.Text = m_DataSource.Name;
			    // The description is the default prompt; a promptable parameter overrides it with
			    // the localised text below.
			    Prompt.Text = m_DataSource.Description;

				if (m_DataSource is Brareza.NS.StandardItems.Query.PromptableParameter)
				{
					string promptKey = ((Brareza.NS.StandardItems.Query.IPromptableParameter) m_DataSource).PromptValue;
					Prompt.Text = BaseParameterCtrl.GetLocalisedPrompt(BaseGuid, promptKey);
				}
			}

			base.DataBind ();
		}

        /// <summary>
        /// Throws on a null or malformed baseName before any lookup.
        /// </summary>
        public static string GetLocalisedPrompt(string baseName, string stringRef)
        {
            return GetLocalisedPrompt(new Guid(baseName), stringRef);
        }

        public static string GetLocalisedPrompt(Guid baseGuid, string stringRef)
        {
            return GetLocalisedValue(baseGuid, LocalizationPrefix, stringRef);
        }

        public static string GetLocalisedValue(Guid baseGuid, string prefix, string stringRef)
        {
            Brareza.Common.GuidCollection guidCollection = new Brareza.Common.GuidCollection();

            // If nothing is passed in... return an empty string
            if(stringRef == null)
            {
                return string.Empty;
            }

            // if base guid was not empty, add it to the guid collection
            if (baseGuid != Guid.Empty && baseGuid != Brareza.NS.Configuration.Core.NSLocalizationFallbackGuid)
            {
                guidCollection.Add(baseGuid);
            }

            // always add ns fallback guid
            guidCollection.Add(Brareza.NS.Configuration.Core.NSLocalizationFallbackGuid);
            // For example, prefix "parameter." with stringRef "x" makes the lookup work on
            // "parameter." and "x" against the base guid, then the fallback guid.
            string result = Brareza.NS.Utilities.StringManager.GetString(guidCollection, prefix, stringRef);


            return result;
        }
		#endregion
	}
}
