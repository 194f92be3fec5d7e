namespace Brareza.NS.UI.Controls.SelectorWrappers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using Brareza.NS.Utilities;
    using Brareza.Common;
    using Brareza.WebControls;

    /// <summary>
    /// Encapsulates a selector that can be used to select items using a popup picker as a selection interface
    /// </summary>
    /// <typeparam name="TSelectorWrapper">Wrapper around the selector for a specific item</typeparam>
    /// <remarks>
    /// Consists of:
    /// Description Label
    /// Selector link
    /// Hidden Selector
    /// </remarks>
    [Guid("490FD287-9D26-47F5-A9DA-90F3BE814FF1")]
    public class GenericItemPicker<TSelectorWrapper> where TSelectorWrapper: SelectorWrapperBase, new()
    {
        private string m_selectorOkClicked = String.Empty;
        private string m_selectorCancelClicked = String.Empty;
        private bool m_useLabel = true;
        private string m_selectorLabelText = String.Empty;
        private string m_nothingSelectedLinkText = String.Empty;
        private string m_selectionLinkTextPrefix = String.Empty;
        private int m_maxItemsInLink = 3;
        private int m_maxLinkTextLength = 100;
        private bool m_selectorLinkEnabled = true;
        private bool m_enabled = true;
        private string m_clientIdPrefix = String.Empty;

        private BrarezaResourceManager m_resourceManager;
        private BrarezaResourceManager ResourceManager
        {
            get
            {
                if( m_resourceManager == null )
                    m_resourceManager = new BrarezaResourceManager( typeof(GenericItemPickerResources) );

                return m_resourceManager;
            }
        }

        private TSelectorWrapper m_selector; // hidden, its purpose is to launch the picker that provides the UI for manipulating items

        private bool m_allowMultiSelect;

        #region Support for nice description about the items
        /// <summary>
        /// Associated label, empty unless <see cref="UseLabel"/> is <c>true</c>
        /// </summary>
        private Label m_label;

        /// <summary>
        /// If <c>true</c> then the description label is added and kept up to date
        /// </summary>
        public bool UseLabel
        {
            get { return m_useLabel; }
            set { m_useLabel = value; }
        }

        /// <summary>
        /// Description on the label, usually a name of the thing that we are selecting
        /// and a number of currently selected items, indicates number of selected items
        /// As usual, {0} stands for placeholder.
        /// </summary>
        public string SelectorLabelText
        {
            get 
            { 
                if( !string.IsNullOrEmpty( m_selectorLabelText ) )
                    return m_selectorLabelText;

                // Default shows only the count, e.g. "(2):" for two items.
                return "({0}):";
            }
            set
            {
                m_selectorLabelText = value;
                // Assigns the raw text, with "{0}" unformatted, until UpdateComponents or the
                // client script replaces it with the count.
                SelectorLabel.Text = m_selectorLabelText;
            }
        }

        /// <summary>
        /// Associated label, empty unless <see cref="UseLabel"/> is <c>true</c>
        /// </summary>
        public Label SelectorLabel
        {
            get { return m_label; }
        }

        public string NonReadableItemLabel
        {
            get { return m_selector.NonReadableItemLabel; }
            set { m_selector.NonReadableItemLabel = value; }
        }

        public string NonReadableItemsWarning
        {
            get { return m_selector.NonReadableItemsWarning; }
            set { m_selector.NonReadableItemsWarning = value; }
        }
        #endregion

        #region Support for nice description about the items in a form of link
      
        /// <summary>
        /// Hyperlink to the selector that uses <see cref="m_selector"/> for selection purposes
        /// </summary>
        private HyperLink m_link;

        /// <summary>
        /// Hyperlink that shows the currently selected items and opens the selector when clicked
        /// </summary>
        public HyperLink SelectorLink
        {
            get { return m_link; }
        }

        /// <summary>
        /// Sets one fixed text for all the link texts; item names are then left out of the link.
        /// Setting <c>null</c> restores the default texts.
        /// As usual, {0} stands for placeholder.
        /// </summary>
        public string CustomLinkText
        {
            set
            {
                // The same text goes to the prefix, both selection texts and the nothing-selected
                // text, so "{0}" in it shows the selected count everywhere.
                SelectionLinkTextPrefix = value;
                ChangeSelectionLinkText = value;
                ViewSelectionLinkText = value;
                NothingSelectedLinkText = value;

                // A custom text leaves names out by using zero items. Null restores the default of
                // 3 names. Zero items sends both the server and client code to the generic change
                // or view text.
                MaxItemsInSelectionLink = value == null ? 3 : 0;
            }
        }

        public string NothingSelectedLinkText
        {
            get
            { 
                if( !string.IsNullOrEmpty( m_nothingSelectedLinkText ) )
                    return m_nothingSelectedLinkText;

                return ResourceManager.GetString( "DefaultNothingSelectedLinkText" );
            }
            set
            {
                m_nothingSelectedLinkText = value;
                // Writes the raw resolved text immediately. UpdateComponents later replaces it
                // with a formatted, HTML-escaped version.
                SelectorLink.Text = NothingSelectedLinkText;
            }
        }

        /// <summary>
        /// Label text that appears on the link that shows the currently selected items and
        /// opens selector when clicked if the selection is editable (<see cref="AllowModifySelection"/>)
        /// Shouldn't contain any new line characters as those will be replaced with 'Space' character
        /// </summary>
        public string ViewSelectionLinkText
        {
            get 
            {
                if( !string.IsNullOrEmpty( m_viewSelectionLinkText ) )
                    return m_viewSelectionLinkText;

                return ResourceManager.GetString( "DefaultViewSelectionLinkText" );
            }
            set
            {
                m_viewSelectionLinkText = value;
            }
        }
        private string m_viewSelectionLinkText;

        /// <summary>
        /// Label text that appears on the link that shows the currently selected items and
        /// opens selector when clicked if the selection is editable (<see cref="AllowModifySelection"/>)
        /// Shouldn't contain any new line characters as those will be replaced with 'Space' character
        /// </summary>
        public string ChangeSelectionLinkText
        {
            get 
            {
                if( !string.IsNullOrEmpty( m_changeSelectionLinkText ) )
                    return m_changeSelectionLinkText;

                return ResourceManager.GetString( "DefaultChangeSelectionLinkText" );
            }
            set
            {
                m_changeSelectionLinkText = value;
            }
        }
        private string m_changeSelectionLinkText;

        /// <summary>
        /// Text that is prepended to the list of item names that adds up to the link text.
        /// </summary>
        /// <remarks>
        /// Apears only if some items are selected and if the link text can incorporate them
        /// with <see cref="MaxItemsInSelectionLink"/> and <see cref="MaxSelectionLinkTextLength"/>.
        /// </remarks>
        public string SelectionLinkTextPrefix
        {
            get { return m_selectionLinkTextPrefix; }
            set 
            {
                // Null is stored as empty so the insert and the client-side replace never see
                // null. An empty prefix adds nothing.
                if( value == null )
                {
                    m_selectionLinkTextPrefix = String.Empty;
                }
                else
                {
                    m_selectionLinkTextPrefix = value;
                }
            }
        }

        /// <summary>
        /// Controls maximum number of item names that can be included in the link text
        /// </summary>
        public int MaxItemsInSelectionLink
        {
            get { return m_maxItemsInLink; }
            set { m_maxItemsInLink = value; }
        }

        /// <summary>
        /// Controls maximum number of characters in the link text
        /// </summary>
        public int MaxSelectionLinkTextLength
        {
            get { return m_maxLinkTextLength; }
            set { m_maxLinkTextLength = value; }
        }

        /// <summary>
        /// If <c>true</c> then the selector is shown when the link is clicked.
        /// </summary>
        public bool SelectorLinkEnabled
        {
            get { return m_selectorLinkEnabled; }
            set { m_selectorLinkEnabled = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                m_enabled = value;
                // The selector, label and link must already exist. The constructor creates them
                // before assigning Enabled.
                m_selector.Enabled = m_enabled;
                m_label.Enabled = m_enabled;
                m_link.Enabled = m_enabled;
            }
        }

        /// <summary>
        /// Sets selection mode which can be:
        /// - single item
        /// - multiple items
        /// </summary>
        public bool AllowMultiSelect
        {
            get { return m_allowMultiSelect; }
            set 
            {
                m_allowMultiSelect = value;

                // Multiple selection and the picklist UI are switched together. Single selection
                // uses neither.
                m_selector.AllowMultipleSelect = m_allowMultiSelect;
                m_selector.UsePicklist         = m_allowMultiSelect;
            }
        }

        public string ClientSideSelectorOnOkClick
        {
            get { return m_selectorOkClicked; }
            set 
            {
                // Null is rejected because the value is escaped and embedded into the script. Use
                // an empty string for no action, which the script skips.
                if (value == null)
                {
                    throw new ArgumentNullException("ClientSideSelectorOnOkClick");
                }

                m_selectorOkClicked = value;
            }
        }

        public string ClientSideSelectorOnCancelClick
        {
            get { return m_selectorCancelClicked; }
            set 
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ClientSideSelectorOnCancelClick");
                }

                m_selectorCancelClicked = value; 
            }
        }

        #endregion

        /// <summary>
        /// Base container for selector stuff which includes:
        /// - picklist
        /// - status messages
        /// by default invisible and its only purpose is to proivde UI for item selection
        /// </summary>
        public TSelectorWrapper Selector
        {
            get { return m_selector; }
        }

        /// <summary>
        /// Allows one to modify currently selected items, otherwise the selector can only display
        /// currently selected items
        /// </summary>
        public bool AllowModifySelection
        {
            get { return m_canModify; }
            set
            {
                m_canModify = value;
                // Read-only is the inverse. It also decides between the change and view texts in
                // the link.
                m_selector.ReadOnly = !m_canModify;
            }
        }
        private bool m_canModify;

        /// <summary>
        /// Unique prefix needed when putting multiple pickers on the same page
        /// to prevent ID clashing.
        /// </summary>
        public string ClientIdPrefix
        {
            get { return m_clientIdPrefix; }
        }

        /// <summary>
        /// Simple constructor of <see cref="GenericItemPicker{TSelectorWrapper}"/> that provides a UI to pick items
        /// <para>
        /// The construtor itself prepares all the client-side and server-side parts of controls
        /// needed for item selection displayed as a single clickable link, such as:
        /// "Nothing selected" or
        /// "GRG1, grg2, and 1 more items..." or
        /// "3 items are selected"
        /// When the user clicks on the link the picker for specified selector opens to
        /// allow modification of selected items)
        /// </para>
        /// At the end of the constructor call something like this applies:
        /// Selected: <link_to_picker>Nothing selected</link_to_picker> (<- example ->)
        /// </summary>
        /// <seealso cref="AddToControl"/>
        public GenericItemPicker() : this( "" )
        {
        }

        public GenericItemPicker(string clientIdPrefix)
        {            
            // Use a default if not provided
            m_clientIdPrefix = clientIdPrefix != null ? clientIdPrefix : String.Empty;

            // set up the items picker 
            m_selector            = new TSelectorWrapper();
            m_selector.ID         = clientIdPrefix + "pickerItems";

            m_label               = new Label();
            m_label.ID            = clientIdPrefix + "pickerLabel";

            m_link                = new HyperLink();
            m_link.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            m_link.ID             = clientIdPrefix + "pickerLink";

            // Set through the properties so the selector's multi-select, picklist and read-only
            // flags start in a consistent state.
            AllowMultiSelect      = false;
            AllowModifySelection  = false;
            Enabled               = true;
        }

        /// <summary>
        /// Attaches label and link controls to the specified parent control
        /// The single responsibility of the parent control is to provide controls collection.
        /// </summary>
        /// <param name="parentControl">
        /// Parent control that provides collection of controls (e.g. a <see cref="Control"/>
        /// </param>
        public void AddToControl(Control parentControl)
        {
            if (parentControl == null)
            {
                throw new ArgumentNullException("parentControl");
            }

            if( UseLabel == true )
            {
                // The label is only added when UseLabel is set. Its text is still updated
                // elsewhere.
                parentControl.Controls.Add(m_label);
            }
            parentControl.Controls.Add(m_link);
            // The hidden selector is always added, whether or not the label is used.
            AddInvisiblesToControl( parentControl );
        }

        /// <summary>
        /// Attaches the hidden selector to the specified parent control
        /// The single responsibility of the parent control is to provide controls collection.
        /// </summary>
        /// <param name="parentControl">
        /// Parent control that provides collection of controls (e.g. a <see cref="Control"/>
        /// </param>
        public void AddInvisiblesToControl(Control parentControl)
        {
            if (parentControl == null)
            {
                throw new ArgumentNullException("parentControl");
            }

            parentControl.Controls.Add(m_selector);
            // Hooked to the parent's PreRender so the client IDs are final when the script is
            // built. Calling this twice for one parent adds the handler twice.
            parentControl.PreRender += OnPreRender;
        }

        /// <summary>
        /// Handles hierarchy control by setting it up for read-only
        /// (except initial construction purposes when the hierarchy control is set up for "makeEditable")
        /// </summary>
        /// <param name="parentHierarchyControl">Hierarchy control that contains the selector items</param>
        /// <param name="makeEditable">Whether to set up the control for initial construction (used from templates
        /// purposes only)</param>
        public void HandleHierarchyControl( HierarchyControl parentHierarchyControl, bool makeEditable )
        {
            // Excluded so the hierarchy control does not manage these controls itself. The picker
            // drives their state.
            parentHierarchyControl.ExcludedControls.Add( m_label    );
            parentHierarchyControl.ExcludedControls.Add( m_link     );
            parentHierarchyControl.ExcludedControls.Add( m_selector );

            // Outside template construction, the selection is editable only when the data provider
            // does not manage the hierarchy.
            if( !makeEditable )
                AllowModifySelection = !parentHierarchyControl.DataProvider.IsHierarchyManaged;
            else
                AllowModifySelection = true;
        }

        #region Post-load
        /// <summary>
        /// This method does all the dirty magic that is required to link up JavaScript selectior callbacks with
        /// our generic picker and make all the stuff work.
        /// </summary>
        private void OnPreRender(object sender, EventArgs eventArgs)
        {
            Control parent = sender as Control;

            // Only update the control values inside postback
            // This ensures that no values are removed from the control
            // when new initialization parameters are provided.
            if (parent != null && parent.Page.IsPostBack)
            {
                // On postback the selection may have changed in the browser, so the label and link
                // are rebuilt from the selector's current rows.
                UpdateComponents();
            }

            // "#" gives the anchor an href so it renders as a link. The click itself is handled by
            // the onclick script.
            m_link.NavigateUrl = "#";

            // Hook up the link to show the picker only if the selector link is enabled
            if (SelectorLinkEnabled)
            {   
                // "return false" stops the browser from following the "#" URL, so the page does
                // not jump to its top when the picker opens.
                m_link.Attributes.Add("onclick", string.Format("{0}.show( ); return false;", m_selector.ClientID));
            }
            else
            {
                // Removed explicitly because Attributes keeps values across requests through view
                // state, and an earlier enabled render could have left the handler in place.
                m_link.Attributes.Remove("onclick");
            }

            // Callback names follow the function names defined in the script below, e.g.
            // "pickerItems_OnItemsSelected" when the selector's client ID is "pickerItems".
            // Renaming either side alone breaks the link.
            m_selector.ClientSideOnOkClick     = string.Format( "{0}_OnItemsSelected",              m_selector.ClientID );
            m_selector.ClientSideOnCancelClick = string.Format( "{0}_OnItemsSelectionCancelled",    m_selector.ClientID );

            Page page      = m_selector.Page;
            Type pageType  = m_selector.GetType();
            string key     = m_selector.ClientID + "_GenericPickerItemsSelection_Script";
            // Format template for the client script. Doubled braces are literal JavaScript braces,
            // and '{{0}}' becomes the text '{0}' that the browser-side code replaces with a count.
            // Indexes {0} to {15} match the argument order of the string.Format call below, so
            // keep both in step.
            string script  = @"<script language='javascript'>
								
								function {0}_IsReadableItem(name)
								{{
									if (name.length <= 0)
										return false;
									return '{8}' != name;
								}}

								function {0}_OnItemsSelected( )
								{{
									var lbPickerDesc = {10} ? document.getElementById('{2}') : null;
									var descriptionTemplate = '{7}';
									var selectorControl = {0};
									var lnkResPicker = document.getElementById('{1}');
									var nonReadableCount = 0;

									if (lbPickerDesc)
									{{
										if ( ( selectorControl.selectedNames.length == 1 ) && ( selectorControl.selectedNames[ 0 ] == '' ) )
										{{
											lbPickerDesc.innerText = descriptionTemplate.replace('{{0}}', '0');
										}}
										else
										{{
											lbPickerDesc.innerText = descriptionTemplate.replace('{{0}}', selectorControl.selectedGuids.length);
										}}
									}}
					                
									// Form up a nice picker link label so that it contains names of some of the items.
									if ( ( selectorControl.selectedNames.length == 0 ) )
									{{
										lnkResPicker.innerText = '{4}';
									}}
									else
									{{
										// We want some restrictions on label size.
										var maxlen = {14};  // maximum length for the label text
										var maxitems = {13};  // maximum number of items to include in the link text
										var counter = 0;   // number of items already included in the link text
										var label = '';    // current link text
										// Whether we want to place an ellipse at the end of the link text
										var needEllipse = selectorControl.selectedNames.length > maxitems;

										for (i = 0; i < selectorControl.selectedNames.length; ++i)
										{{
											var name = selectorControl.selectedNames[i];

											// Skip non-readable items
											if (!{0}_IsReadableItem(name))
											{{
												needEllipse = true;
                                                ++nonReadableCount;
												continue;
											}}

											// Avoid too many item names in the link text
											if (maxitems <= counter)
											{{
												// do not break here as we want to count
												// all non-readable items
												continue;
											}}

											// Skip items with too long or zero-length names
											if (0 >= name.length || maxlen < label.length + name.length)
											{{
												needEllipse = true;
												continue;
											}}

											// Add item name to the link text
											if (0 < label.length)
												label += ', ';
											label += name;

											++counter;
										}}

										// No suitable names were found, put a generic text
										if (label.length <= 0 || 0 >= maxitems)
										{{
											label = {3} ? '{5}' : '{6}';
											label = label.replace('{{0}}', selectorControl.selectedGuids.length);
										}}
										else
										{{
											// Add the link text prefix if necessary
											label = '{15}'.replace('{{0}}', selectorControl.selectedGuids.length) + label;
											// Got some item names in the text, but not all; add an ellipse
											if (needEllipse)
												label += ', ...';
										}}

										// Include the number of selected items in the link text (if necessary)
										lnkResPicker.innerText = label;
									}}

									// Update the warning message on the picker
									if (selectorControl.statusPanel)
									{{
										selectorControl.statusPanel.removeAllMessages();
										if (0 < nonReadableCount)
											selectorControl.statusPanel.addMessage('{9}'.replace('{{0}}', nonReadableCount), 'warning');
									}}

									// run custom action
									if (0 < '{11}'.length)
										eval('{11}');
								}}

								function {0}_OnItemsSelectionCancelled( )
								{{
									// run custom action
									if (0 < '{12}'.length)
										eval('{12}');
								}}
							</script>";


            // Registered under the selector's type and a key built from its client ID, so each
            // picker on a page gets its own script block. A second registration with the same type
            // and key within one request is ignored.
            page.ClientScript.RegisterClientScriptBlock( pageType, key,
				string.Format(
					script,
					m_selector.ClientID,
					m_link.ClientID,
					m_label.ClientID, 
					AllowModifySelection ? "true" : "false",
					Escaping.Escape(TryFormatString(NothingSelectedLinkText, 0),  EscapeFor.EcmaScriptStringLiteral),
					Escaping.Escape(ChangeSelectionLinkText,                     EscapeFor.EcmaScriptStringLiteral),
					Escaping.Escape(ViewSelectionLinkText,                       EscapeFor.EcmaScriptStringLiteral),
					Escaping.Escape(SelectorLabelText,                           EscapeFor.EcmaScriptStringLiteral),
					Escaping.Escape(NonReadableItemLabel,                        EscapeFor.EcmaScriptStringLiteral),
					Escaping.Escape(NonReadableItemsWarning,                     EscapeFor.EcmaScriptStringLiteral),
					UseLabel == true ? "true" : "false",
					Escaping.Escape(ClientSideSelectorOnOkClick,                 EscapeFor.EcmaScriptStringLiteral),
					Escaping.Escape(ClientSideSelectorOnCancelClick,             EscapeFor.EcmaScriptStringLiteral),
					MaxItemsInSelectionLink,
					MaxSelectionLinkTextLength,
					Escaping.Escape(SelectionLinkTextPrefix,                     EscapeFor.EcmaScriptStringLiteral)
				)
			);
        }


        /// <summary>
        /// Makes sure we can output invisible controls to hidden fields on page
        /// after we are done with this thang
        /// </summary>
        /// <param name="writer">HTML text writer for page hidden fields</param>
        public void RenderInvisibleControls( HtmlTextWriter writer )
        {
            TSelectorWrapper selectorControl = this.Selector;
            selectorControl.RenderControl( writer );
        }
        #endregion

        #region View
        /// <summary>
        /// Updates Description for link and number of currently selected items
        /// Think about text like:
        /// Selected:
        /// <link_to_picker>Nothing selected</link_to_picker> ( when there are no selected items to display )
        /// or
        /// ( Selected: <link_to_picker>Smth like 'GRG1, grg2 and 2 more items...'</link_to_picker> )
        /// </summary>
        public void UpdateComponents()
        {
            // Update the label if we're using one
            if( UseLabel ) 
            {
			    // The count is the number of selected rows, e.g. "(2):" for two rows. No rows or
			    // no table gives "(0):".
			    string selectedItemsLabel = null;

                if (m_selector.SelectedItems != null && m_selector.SelectedItems.Rows != null)
                {
				    selectedItemsLabel = TryFormatString(SelectorLabelText, m_selector.SelectedItems.Rows.Count.ToString());
                }
                else
                {
				    selectedItemsLabel = TryFormatString( SelectorLabelText, "0" );
                }
                // Label text is HTML-escaped because a custom template may hold markup characters.
                m_label.Text = Escaping.Escape(selectedItemsLabel, EscapeFor.Html);
            }

            // Update the selection link content
            if (m_selector.SelectedItems != null && m_selector.SelectedItems.Rows != null &&
                m_selector.SelectedItems.Rows.Count > 0)
            {
                int maxLinkLength = MaxSelectionLinkTextLength;
                int maxItemsInName = MaxItemsInSelectionLink;
                int counter = 0;
                // The ellipse is already due when more rows exist than names may be shown.
                bool needEllipse = m_selector.SelectedItems.Rows.Count > maxItemsInName;
                StringBuilder accumulator = new StringBuilder();

                string nonReadableString = NonReadableItemLabel;

                foreach(DataRow row in m_selector.SelectedItems.Rows)
                {
                    // Stops once the item limit is reached. Rows beyond it are not examined, and
                    // needEllipse was set above for that case.
                    if (counter >= maxItemsInName)
                    {
                        break;
                    }

                    // A name equal to the non-readable marker counts toward the ellipse but never
                    // appears in the link.
                    string val = row["Name"] == null ? String.Empty : row["Name"].ToString();

                    if (val == nonReadableString)
                    {
                        needEllipse = true;
                    }
                    else if (0 >= val.Length ||
                        accumulator.Length + val.Length > maxLinkLength)
                    {
                        needEllipse = true;
                    }
                    else
                    {
                        if (accumulator.Length > 0)
                        {
                            accumulator.Append( ", " );
                        }

                        accumulator.Append(val);
                        counter++;
                    }
                }

                // No name fitted, or names are turned off. The generic text is used with the total
                // row count, e.g. "3 items are selected".
                if (accumulator.Length <= 0 || 0 >= MaxItemsInSelectionLink)
                {
                    accumulator.Append(TryFormatString(
                        AllowModifySelection ? ChangeSelectionLinkText : ViewSelectionLinkText,
                        m_selector.SelectedItems.Rows.Count));
                }
                else
                {
                    // The prefix is formatted with the total row count and placed before the
                    // names. For rows "A", "B", "C", "D" with a limit of 3 and an empty prefix,
                    // the link reads "A, B, C, ...".
                    accumulator.Insert(0, TryFormatString(SelectionLinkTextPrefix,
                        m_selector.SelectedItems.Rows.Count));

                    if (needEllipse)
                    {
                        accumulator.Append(", ...");
                    }
                }

                // Escaped after all assembly so item names containing markup characters render as
                // text.
                m_link.Text = Escaping.Escape(accumulator.ToString(), EscapeFor.Html);
            }
            else
            {
				// Formatted with 0 so a "{0}" in the text shows zero.
				m_link.Text = Escaping.Escape(TryFormatString(NothingSelectedLinkText, 0), EscapeFor.Html);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Allows one to select single item
        /// </summary>
        /// <param name="itemGuid"></param>
        public void SetSelectedItem(Guid itemGuid)
        {
            // Wraps the single GUID so single and multiple selection share one path that also
            // refreshes the text.
            List<Guid> guids = new List<Guid>(1);
            guids.Add(itemGuid);

            SetSelectedItems(guids);
        }

        public void SetSelectedItems(IEnumerable<Guid> itemGuids)
        {
            m_selector.SetSelectedItems(itemGuids);
            UpdateComponents();
        }

        public void ClearSelectedItems()
        {
            // An empty list clears the selection and resets the link to the nothing-selected text.
            SetSelectedItems(new List<Guid>());
        }

        public string SelectedItemGuidsString
        {
            get
            {
                // Produces a comma-separated list with no spaces, e.g. "guid1,guid2". No items
                // gives an empty string.
                bool firstIteration = true;
                StringBuilder builder = new StringBuilder();

                foreach (Guid guid in SelectedItemGuids)
                {
                    if (firstIteration)
                    {
                        firstIteration = false;
                    }
                    else
                    {
                        builder.Append(",");
                    }

                    builder.Append(guid.ToString());
                }

                return builder.ToString();
            }
        }

        public ICollection<Guid> SelectedItemGuids
        {
            get
            {
                return this.m_selector.SelectedItemGuids;
            }
        }

        /// <summary>
        /// If allows one to have selected item GUID
        /// </summary>
        public Guid SelectedItemGuid
        {
            get
            {
                // Guid.Empty stands for no selection. Callers cannot tell it apart from a selected
                // item whose GUID is empty.
                if (!HasSelectedItems)
                {
                    return Guid.Empty;
                }

                // Takes the first row only. With multi-select on, the other rows are ignored. The
                // row must hold an "ItemGuid" value in a form the Guid constructor accepts.
                return new Guid(m_selector.SelectedItems.Rows[0]["ItemGuid"].ToString());
            }
        }

        /// <summary>
        /// Allows to check whether selector contains selected items
        /// </summary>
        public bool HasSelectedItems
        {
            get
            {
                if (m_selector.SelectedItems == null)
                {
                    return false;
                }

                if (m_selector.SelectedItems.Rows == null)
                {
                    return false;
                }

                if (m_selector.SelectedItems.Rows.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Allows to check whether selected items in the selector contains specified <paramref name="itemGuid"/>
        /// </summary>
        /// <param name="itemGuid">Searched item GUID</param>
        /// <returns>
        /// <c>TRUE</c> - selected items in the selector contain <paramref name="itemGuid"/> or
        /// <c>FALSE</c> - selector does not contain specified <paramref name="itemGuid"/> or does not have selected items at all
        /// </returns>
        public bool SelectionContains(Guid itemGuid)
        {
            // The presence check comes first so the GUID collection is not consulted when there
            // are no rows.
            return HasSelectedItems && m_selector.SelectedItemGuids.Contains(itemGuid);
        }

        /// <summary>
        /// Formats one value into a template, and returns the template unchanged if its braces are
        /// malformed. "{x} items" is returned as is, while "{0} items" with 3 gives "3 items". A
        /// template without placeholders returns unchanged as well.
        /// </summary>
        private static string TryFormatString(string format, object value)
        {
            try
            {
                return string.Format(format, value);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        #endregion
    }
}
