/*
 * A Windows Forms dialog that lists the web controls under a designer's root component as a
 * checkable two-level tree and binds checked string properties to a localization service and key.
 * Each top-level node is a control with an ID, and its children are the control's writable string
 * properties. Construction builds the tree. Assigning Bindings then checks and fills matching
 * property nodes, and reading Bindings collects the checked property nodes back into a new
 * collection. Check and select events keep the selected node and the right-hand detail panel in
 * step: selecting copies node fields into the panel, and editing the combo boxes writes them back.
 * The first entry of the provider array supplies the default provider for newly checked nodes.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.SV.Resources;
using Control = System.Web.UI.Control;
using UserControl = System.Web.UI.UserControl;


namespace Brareza.Common.UI.UITypeEditors
{
	/// <summary>
	/// Dialog for selecting localization bindings of components and properties.
	/// </summary>
    public class LocalizationBindingCollectionForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        /// <summary>
        /// Stays two levels deep: component nodes sit at the top with a null PropertyName, and
        /// property nodes sit beneath them. Only the check state of property nodes feeds Bindings.
        /// </summary>
        private System.Windows.Forms.TreeView _cpTreeView;

        private System.Windows.Forms.GroupBox _bindingsGroupBox;
        private System.Windows.Forms.TextBox _componentTextBox;
        private System.Windows.Forms.TextBox _propertyTextBox;
        /// <summary>
        /// Its items are the IStringLocalizationService objects themselves, shown through their
        /// Name member. UpdateLocalizationKeys and the key tooltip read the selected item back as a
        /// provider.
        /// </summary>
        private System.Windows.Forms.ComboBox _serviceProviderComboBox;
        private System.Windows.Forms.ComboBox _localizationKeyComboBox;
        private System.Windows.Forms.Label _labelComponent;
        private System.Windows.Forms.Label _labelProperty;
        private System.Windows.Forms.Label _labelServiceProvider;
        private System.Windows.Forms.Label _labelLocalizationKey;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Its Component must be a System.Web.UI.Control, or GetRootControl throws.
        /// </summary>
        private System.ComponentModel.Design.IDesigner _rootDesigner;
        private System.Windows.Forms.ToolTip _toolTipProvider;
        /// <summary>
        /// Written only through the ServiceProviders setter, so the provider combo box always
        /// mirrors this array.
        /// </summary>
        private IStringLocalizationService[] _serviceProviders;

        public LocalizationBindingCollectionForm(IDesigner rootDesigner, IStringLocalizationService[] serviceProviders)
        {
            if (rootDesigner == null)
            {
                throw new ArgumentNullException("rootDesigner");
            }
            if (serviceProviders == null)
            {
                throw new ArgumentNullException("serviceProviders");
            }

            // InitializeComponent must run before ServiceProviders is assigned, because the setter
            // fills the provider combo box and would otherwise hit a null field.
            InitializeComponent();
            _rootDesigner = rootDesigner;
            ServiceProviders = serviceProviders;

            // Throws InvalidOperationException when the root component is not a web control, so a
            // failed construction leaves no usable form.
            BuildComponentAndPropertyTree();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip provider. The child controls are disposed by the base
            // Form.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
			ResourceManagerEx resources = new ResourceManagerEx(typeof(LocalizationBindingCollectionForm));
			this._cpTreeView = new System.Windows.Forms.TreeView();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._bindingsGroupBox = new System.Windows.Forms.GroupBox();
			this._serviceProviderComboBox = new System.Windows.Forms.ComboBox();
			this._componentTextBox = new System.Windows.Forms.TextBox();
			this._labelComponent = new System.Windows.Forms.Label();
			this._labelServiceProvider = new System.Windows.Forms.Label();
			this._labelProperty = new System.Windows.Forms.Label();
			this._propertyTextBox = new System.Windows.Forms.TextBox();
			this._labelLocalizationKey = new System.Windows.Forms.Label();
			this._localizationKeyComboBox = new System.Windows.Forms.ComboBox();
            this._toolTipProvider = new System.Windows.Forms.ToolTip(this.components);
			this._bindingsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _cpTreeView
			// 
			this._cpTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left));
			this._cpTreeView.CheckBoxes = true;
			this._cpTreeView.HideSelection = false;
			this._cpTreeView.ImageIndex = -1;
			this._cpTreeView.Location = new System.Drawing.Point(8, 16);
			this._cpTreeView.Name = "_cpTreeView";
			this._cpTreeView.PathSeparator = ".";
			this._cpTreeView.SelectedImageIndex = -1;
			this._cpTreeView.Size = new System.Drawing.Size(218, 304);
			this._cpTreeView.TabIndex = 3;
            this._cpTreeView.AfterCheck += new TreeViewEventHandler(cpTreeView_AfterCheck);
            this._cpTreeView.AfterSelect += new TreeViewEventHandler(cpTreeView_AfterSelect);
			// 
			// _okButton
			// 
			this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point(496, 296);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(104, 24);
			this._okButton.TabIndex = 0;
			this._okButton.Text = "&Ok";
			// 
			// _cancelButton
			// 
			this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(384, 296);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size(104, 24);
			this._cancelButton.TabIndex = 1;
			this._cancelButton.Text = "&Cancel";
			// 
			// _bindingsGroupBox
			// 
			this._bindingsGroupBox.Controls.Add(this._serviceProviderComboBox);
			this._bindingsGroupBox.Controls.Add(this._componentTextBox);
			this._bindingsGroupBox.Controls.Add(this._labelComponent);
			this._bindingsGroupBox.Controls.Add(this._labelServiceProvider);
			this._bindingsGroupBox.Controls.Add(this._labelProperty);
			this._bindingsGroupBox.Controls.Add(this._propertyTextBox);
			this._bindingsGroupBox.Controls.Add(this._labelLocalizationKey);
			this._bindingsGroupBox.Controls.Add(this._localizationKeyComboBox);
			this._bindingsGroupBox.Enabled = false;
			this._bindingsGroupBox.Location = new System.Drawing.Point(248, 16);
			this._bindingsGroupBox.Name = "_bindingsGroupBox";
			this._bindingsGroupBox.Size = new System.Drawing.Size(352, 264);
			this._bindingsGroupBox.TabIndex = 4;
			this._bindingsGroupBox.TabStop = false;
			this._bindingsGroupBox.Text = "&Localization Bindings";
			// 
			// _serviceProviderComboBox
			// 
            this._serviceProviderComboBox.DisplayMember = "Name";
            this._serviceProviderComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._serviceProviderComboBox.Location = new System.Drawing.Point(16, 168);
			this._serviceProviderComboBox.Name = "_serviceProviderComboBox";
			this._serviceProviderComboBox.Size = new System.Drawing.Size(312, 21);
			this._serviceProviderComboBox.TabIndex = 2;
            this._serviceProviderComboBox.TextChanged += new System.EventHandler(this.serviceProviderComboBox_TextChanged);
			// 
			// _componentTextBox
			// 
			this._componentTextBox.Location = new System.Drawing.Point(16, 56);
			this._componentTextBox.Name = "_componentTextBox";
			this._componentTextBox.ReadOnly = true;
			this._componentTextBox.Size = new System.Drawing.Size(312, 20);
			this._componentTextBox.TabIndex = 1;
			this._componentTextBox.Text = "";
			// 
			// _labelComponent
			// 
			this._labelComponent.Location = new System.Drawing.Point(16, 32);
			this._labelComponent.Name = "_labelComponent";
			this._labelComponent.Size = new System.Drawing.Size(72, 23);
			this._labelComponent.TabIndex = 0;
			this._labelComponent.Text = "&Component:";
			// 
			// _labelServiceProvider
			// 
			this._labelServiceProvider.Location = new System.Drawing.Point(16, 144);
			this._labelServiceProvider.Name = "_labelServiceProvider";
			this._labelServiceProvider.Size = new System.Drawing.Size(160, 23);
			this._labelServiceProvider.TabIndex = 0;
			this._labelServiceProvider.Text = "&Localization Service Provider:";
			// 
			// _labelProperty
			// 
			this._labelProperty.Location = new System.Drawing.Point(16, 88);
			this._labelProperty.Name = "_labelProperty";
			this._labelProperty.Size = new System.Drawing.Size(48, 23);
			this._labelProperty.TabIndex = 0;
			this._labelProperty.Text = "&Property:";
			// 
			// _propertyTextBox
			// 
			this._propertyTextBox.Location = new System.Drawing.Point(16, 112);
			this._propertyTextBox.Name = "_propertyTextBox";
			this._propertyTextBox.ReadOnly = true;
			this._propertyTextBox.Size = new System.Drawing.Size(312, 20);
			this._propertyTextBox.TabIndex = 1;
			this._propertyTextBox.Text = "";
			// 
			// _labelLocalizationKey
			// 
			this._labelLocalizationKey.Location = new System.Drawing.Point(16, 200);
			this._labelLocalizationKey.Name = "_labelLocalizationKey";
			this._labelLocalizationKey.Size = new System.Drawing.Size(160, 23);
			this._labelLocalizationKey.TabIndex = 0;
			this._labelLocalizationKey.Text = "Localization &Key:";
			// 
			// _localizationKeyComboBox
			// 
			this._localizationKeyComboBox.Location = new System.Drawing.Point(16, 224);
			this._localizationKeyComboBox.Name = "_localizationKeyComboBox";
			this._localizationKeyComboBox.Size = new System.Drawing.Size(312, 21);
			this._localizationKeyComboBox.Sorted = true;
			this._localizationKeyComboBox.TabIndex = 2;
			this._localizationKeyComboBox.TextChanged += new System.EventHandler(this.localizationKeyComboBox_TextChanged);
			// 
			// LocalizationBindingCollectionForm
			// 
			this.AcceptButton = this._okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(618, 335);
			this.Controls.Add(this._bindingsGroupBox);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cpTreeView);
			this.Controls.Add(this._cancelButton);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "LocalizationBindingCollectionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Components and Properties";
			this.Load += new System.EventHandler(this.ComponentPropertySelectionForm_Load);
			this._bindingsGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #endregion


        public IStringLocalizationService[] ServiceProviders
        {
            get { return _serviceProviders; }
            set 
            {
                // A null array is rejected, while an empty one is allowed and makes
                // GetDefaultServiceProviderName return null.
                if (value == null)
                {
                    throw new ArgumentNullException("ServiceProviders");
                }
                _serviceProviders = value; 

                // Items are cleared before the add so that providers from an earlier assignment do
                // not linger in the list.
                _serviceProviderComboBox.Items.Clear();
                _serviceProviderComboBox.Items.AddRange(_serviceProviders);
            }
        }

        public LocalizationBindingCollection Bindings
        {
            get
            {
                // A fresh collection is built on every read. Checked component nodes are not added
                // themselves, only their checked children; for example, a component with checked
                // Text and unchecked ToolTip yields one binding.
                LocalizationBindingCollection bindings = new LocalizationBindingCollection();
                foreach (LocalizationBindingNode cpNode in _cpTreeView.Nodes)
                {
                    foreach (LocalizationBindingNode propNode in cpNode.Nodes)
                    {
                        if (propNode.Checked)
                        {
                            bindings.Add(NodeToBinding(propNode));
                        }
                    }
                }
                return bindings;
            }
            set
            {
                // Each binding scans every property node, and all nodes with the same component
                // and property name are updated. A binding that names no node is ignored, nodes
                // that no binding names keep their state, and a null value changes nothing.
                _cpTreeView.SuspendLayout();
                if (value != null)
                {
                    foreach (LocalizationBinding binding in value)
                    {
                        foreach (LocalizationBindingNode cpNode in _cpTreeView.Nodes)
                        {
                            foreach (LocalizationBindingNode propNode in cpNode.Nodes)
                            {
                                if (propNode.ComponentName == binding.ComponentName &&
                                    propNode.PropertyName == binding.PropertyName)
                                {
                                    // Assigning Checked inside this call raises
                                    // cpTreeView_AfterCheck, which also refreshes the detail
                                    // panel.
                                    UpdateNodeFromBinding(binding, propNode);
                                }
                            }
                        }
                    }
                }

                _cpTreeView.ResumeLayout();
            }
        }

        private void ComponentPropertySelectionForm_Load(object sender, EventArgs args)
        {
        }

        private void cpTreeView_AfterCheck(object sender, TreeViewEventArgs args)
        {
            // A checked node gets a provider name and an unchecked one loses it. The localization
            // key is kept in both cases, so re-checking a node restores its earlier key.
            LocalizationBindingNode node = args.Node as LocalizationBindingNode;
            if (node != null)
            {
                if (node.Checked)
                {
                    if (node.Parent == null)
                    {
                        // Component nodes take the default provider, which is null when the
                        // provider array is empty.
                        node.ServiceProviderName = GetDefaultServiceProviderName();
                    }
                    else
                    {
                        LocalizationBindingNode parentNode = (LocalizationBindingNode)node.Parent;
                        // A property node inherits its parent's provider when the parent has one,
                        // so checking a whole component gives every child the same provider.
                        if (parentNode.ServiceProviderName != null)
                        {
                            node.ServiceProviderName = parentNode.ServiceProviderName;
                        }
                        else
                        {
                            node.ServiceProviderName = GetDefaultServiceProviderName();
                        }
                    }
                }
                else
                {
                    node.ServiceProviderName = null;
                }

                // The cascade runs only from component nodes. Each child assignment raises this
                // handler again, so checking a component with three properties fires four events
                // in all. Checking a child never changes its parent.
                if (args.Node.Parent == null)
                {
                    foreach (System.Windows.Forms.TreeNode childNode in args.Node.Nodes)
                    {
                        childNode.Checked = node.Checked;
                    }
                }
            }
            // The panel is refreshed for the current selection first. Moving the selection to the
            // checked node then raises AfterSelect, which refreshes the panel again for the new
            // node.
            UpdateBindingDetails();
            _cpTreeView.SelectedNode = args.Node;
        }

        private void cpTreeView_AfterSelect(object sender, TreeViewEventArgs args)
        {
            UpdateBindingDetails();
        }

        /// <summary>
        /// This also fires when UpdateBindingDetails assigns the combo text, so selecting a node
        /// reloads its key list.
        /// </summary>
        private void serviceProviderComboBox_TextChanged(object sender, EventArgs args)
        {
            UpdateLocalizationKeys();
        }

        private void localizationKeyComboBox_TextChanged(object sender, EventArgs args)
        {
            // Empty text only clears the tooltip and does not write to the node, so clearing the
            // box keeps the node's previous key.
            if (_localizationKeyComboBox.Text == String.Empty)
            {
                _toolTipProvider.SetToolTip(_localizationKeyComboBox, null);
                return;
            }

            LocalizationBindingNode node = _cpTreeView.SelectedNode as LocalizationBindingNode;
            if (node != null)
            {
                // Assigning the combo text in UpdateBindingDetails lands here too, writing the
                // node's own key back to it.
                node.LocalizationKey = _localizationKeyComboBox.Text;
                IStringLocalizationService serviceProvider = (IStringLocalizationService)_serviceProviderComboBox.SelectedItem;
                // The tooltip shows the selected provider's string for the key. With no provider
                // selected, the tooltip is left as it was.
                if (_serviceProviderComboBox.SelectedItem != null)
                {
                    string localizedString = serviceProvider[_localizationKeyComboBox.Text];
                    _toolTipProvider.SetToolTip(_localizationKeyComboBox, localizedString);
                }
            }
        }

        private void UpdateBindingDetails()
        {
            LocalizationBindingNode node = _cpTreeView.SelectedNode as LocalizationBindingNode;
            if (node != null)
            {
                // The group box is enabled only for property nodes, because component nodes carry
                // no binding of their own.
                _bindingsGroupBox.Enabled = true;
                if (node.Parent == null)
                {
                    _bindingsGroupBox.Text = "Localization Bindings (Component)";
                    _bindingsGroupBox.Enabled = false;
                }
                else
                {
                    _bindingsGroupBox.Text = "Localization Bindings (Property)";
                    _bindingsGroupBox.Enabled = true;
                }
                _componentTextBox.Text = node.ComponentName;
                _propertyTextBox.Text = node.PropertyName;
                // Assigning this text raises serviceProviderComboBox_TextChanged, which can
                // overwrite node.ServiceProviderName from whatever item ends up selected.
                _serviceProviderComboBox.Text = node.ServiceProviderName;
                _localizationKeyComboBox.Text = node.LocalizationKey;

                // Try to get current property value for tooltip
                if (node.PropertyName != null)
                {
                    // FindControl searches only the root's naming scope. The recursive search
                    // covers controls nested inside other naming containers.
                    Control rootControl = _rootDesigner.Component as Control;                    
                    Control component = rootControl.FindControl(node.ComponentName) ?? FindControlRecursive(rootControl, node.ComponentName);
                    PropertyDescriptor property = TypeDescriptor.GetProperties(component)[node.PropertyName];
                    string value = null;
                    try
                    {
                        // Any exception from the getter becomes the tooltip text instead of
                        // escaping the selection event.
                        value = (string)property.GetValue(component);
                    }
                    catch (Exception e)
                    {
                        value = String.Format("Could not get current property value ({0}).", e.Message);
                    }
                    _toolTipProvider.SetToolTip(_propertyTextBox, value);
                }
                else
                {
                    _toolTipProvider.SetToolTip(_propertyTextBox, null);
                }

                // Runs after the fields are copied, so the key list matches the provider now
                // shown.
                UpdateLocalizationKeys();
            }
        }

        private void UpdateLocalizationKeys()
        {
            LocalizationBindingNode node = _cpTreeView.SelectedNode as LocalizationBindingNode;
            if (node != null)
            {
                // With no provider selected, the node and the key list are left untouched.
                IStringLocalizationService serviceProvider = (IStringLocalizationService)_serviceProviderComboBox.SelectedItem;
                if (serviceProvider != null)
                {
                    // Each provider must be a sited IComponent. The site name, not the object, is
                    // what the node and the binding store.
                    node.ServiceProviderName = ((IComponent)serviceProvider).Site.Name;
                    _localizationKeyComboBox.Items.Clear();
                    // StringDictionary holds its keys lower-cased, and the key combo box is
                    // sorted, so keys are listed alphabetically in lower case. A null dictionary
                    // leaves the list empty.
                    StringDictionary dictionary = serviceProvider.GetStringDictionary();
                    if (dictionary != null)
                    {
                        foreach (string key in dictionary.Keys)
                        {
                            _localizationKeyComboBox.Items.Add(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a node to a binding.
        /// </summary>
        /// <param name="node">The node to map.</param>
        /// <returns>A LocalizationBinding object containing metadata mapped from node.</returns>
        private LocalizationBinding NodeToBinding(LocalizationBindingNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // The provider name and key may be null when a node was checked with no providers or
            // no key chosen.
            return new LocalizationBinding(node.ComponentName, node.PropertyName, node.ServiceProviderName, node.LocalizationKey);
        }


        /// <summary>
        /// Updates a node in the tree with the given binding.
        /// </summary>
        /// <param name="binding">The binding to map to the node in the tree.</param>
        /// <param name="bindingNode">The node to update.</param>
        private void UpdateNodeFromBinding(LocalizationBinding binding, LocalizationBindingNode bindingNode)
        {
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }
            bindingNode.ComponentName = binding.ComponentName;
            bindingNode.PropertyName = binding.PropertyName;
            // Checked follows whether a provider name is set, so a binding with a null provider
            // comes back unchecked and is left out of Bindings. Assigning Checked raises
            // AfterCheck, which resets the provider, so the provider and key are stored after it.
            bindingNode.Checked = (binding.ServiceProviderName != null);
            bindingNode.ServiceProviderName = binding.ServiceProviderName;
            bindingNode.LocalizationKey = binding.LocalizationKey;
        }

        /// <summary>
        /// Populates the tree view with localizable components and properties.
        /// </summary>
        private void BuildComponentAndPropertyTree()
        {
            _cpTreeView.SuspendLayout();
            System.Windows.Forms.TreeNodeCollection cpNodes = _cpTreeView.Nodes;
            // Clearing first lets a rebuild run without duplicating nodes.
            cpNodes.Clear();

            Control rootControl = GetRootControl();
            // The root control gets no node of its own, only its descendants.
            foreach (Control childControl in rootControl.Controls)
            {
                AddControlToTreeRecursive(childControl);
            }

            if (cpNodes.Count > 0)
            {
                // Selecting the first node raises AfterSelect. Since it is a component node, the
                // detail panel starts disabled.
                _cpTreeView.SelectedNode = cpNodes[0];
            }

            _cpTreeView.ResumeLayout();
        }

        /// <summary>
        /// This method is used to add a control to the tree of components and properties.
        /// </summary>
        /// <param name="control">The control to add.</param>
        private void AddControlToTreeRecursive(Control control)
        {
            // The return comes before the recursion, so a skipped control's whole subtree is
            // skipped too.
            if (control.ID == null ||
                control is UserControl ||
                control is Repeater)
            {
                return;
            }

            LocalizationBindingNode cpNode = new LocalizationBindingNode(control.ID, null, null, null);            
            // The attribute filter keeps properties whose DesignOnly and ParenthesizePropertyName
            // values are false, which includes properties that lack either attribute.
            PropertyDescriptorCollection properties = 
                TypeDescriptor.GetProperties(control, new Attribute[] {new DesignOnlyAttribute(false), new ParenthesizePropertyNameAttribute(false)});
            foreach (PropertyDescriptor property in properties)
            {
                // Only writable string properties can receive a localized string, so only those
                // get child nodes.
                if (property.PropertyType == typeof(string) && !property.IsReadOnly)
                {
                    cpNode.Nodes.Add(new LocalizationBindingNode(control.ID, property.Name, null, null));
                }
            }

            // Every component node goes to the top level whatever its nesting. For example, a
            // Panel p1 holding a Label l1 yields sibling nodes p1 then l1. A control with no
            // qualifying properties still gets an empty node.
            _cpTreeView.Nodes.Add(cpNode);

            foreach (Control childControl in control.Controls)
            {
                AddControlToTreeRecursive(childControl);
            }
        }

        /// <summary>
        /// Utility function to get the name of the default service provider from the list of service providers.
        /// </summary>
        /// <returns>Name of the default service provider, or null if there is none.</returns>
        private string GetDefaultServiceProviderName()
        {
            // Uses the site name of the first provider, so the provider order decides the default.
            if (ServiceProviders.Length > 0)
            {
                return ((IComponent)ServiceProviders[0]).Site.Name;
            }

            return null;
        }

        /// <summary>
        /// Utility function to upcast the current component into a Control.
        /// </summary>
        /// <returns>Current component as a Control.</returns>
        private Control GetRootControl()
        {
            Control rootControl = _rootDesigner.Component as System.Web.UI.Control;
            // Bindings are resolved against web control IDs, so any other root component is
            // rejected.
            if (rootControl == null)
            {
                throw new InvalidOperationException("Root component is not a System.Web.UI.Control");
            }		
            return rootControl;
        }

        /// <summary>
        /// Searches the control tree below parent for a control with the given ID.
        /// </summary>
        private static Control FindControlRecursive(Control parent, string id)
        {
            // A depth-first, pre-order search in which the first match wins, with null returned
            // when no control matches.
            foreach (Control child in parent.Controls)
            {
                // IDs are compared with ==, which is ordinal and case-sensitive.
                if (child.ID == id)
                {
                    return child;
                }
                Control found = FindControlRecursive(child, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        //
        //	Internal Class
        //
        private class LocalizationBindingNode : System.Windows.Forms.TreeNode
        {
            /// <summary>
            /// A null _propertyName marks a component node. Both node kinds carry the component
            /// name so that Bindings and the panel can read it directly.
            /// </summary>
            private string _componentName;
            private string _propertyName;
            private string _serviceProviderName;
            private string _localizationKey;

            #region Constructors
            /// <summary>
            /// The node text is the property name for property nodes and the control ID for
            /// component nodes.
            /// </summary>
            public LocalizationBindingNode(string componentName, string propertyName, string serviceProviderName, string localizationKey)
                : base(GetNodeDisplayName(componentName, propertyName))
            {
                _componentName = componentName;
                _propertyName = propertyName;
                _serviceProviderName = serviceProviderName;
                _localizationKey = localizationKey;
            }
            #endregion


            #region Properties
            public string ComponentName{ get {return _componentName;} set {_componentName = value;}}
            public string PropertyName{ get {return _propertyName;} set {_propertyName = value;}}
            public string ServiceProviderName{ get {return _serviceProviderName;} set {_serviceProviderName = value;}}
            public string LocalizationKey{ get {return _localizationKey;} set {_localizationKey = value;}}
            #endregion
			
            #region Helpers
            private static string GetNodeDisplayName(string componentName, string propertyName)
            {
                // A non-null property name takes precedence, so property nodes never show their
                // component's ID.
                if (propertyName != null)
                {
                    return propertyName;
                }
                return componentName;
            }
            #endregion
        }
    }

}
