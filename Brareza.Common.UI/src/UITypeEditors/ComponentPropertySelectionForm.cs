/*
 * Shows a dialog that lets a user bind writable string properties of web controls to localization
 * keys. It builds a two-level checkable tree: one node for each direct child control of the root
 * designer's component, and beneath it one node for each writable string property. Checking a node
 * stores a provider name on it, and selecting a node loads its values into the right-hand panel.
 * Edits to the provider or key in that panel are written back to the selected node. The Bindings
 * getter gathers checked property nodes into LocalizationBinding objects, and its setter applies
 * existing bindings to matching nodes, so it only has effect after the tree is built.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Web.UI;
using Brareza.SV.Resources;
#endregion

namespace Brareza.Common.UI.UITypeEditors
{
	public class ComponentPropertySelectionForm : System.Windows.Forms.Form
	{ 
		#region Local Variables
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.TreeView _cpTreeView;
		private System.Windows.Forms.GroupBox _bindingsGroupBox;
		private System.Windows.Forms.TextBox _componentTextBox;
		private System.Windows.Forms.TextBox _propertyTextBox;
		private System.Windows.Forms.ComboBox _serviceProviderComboBox;
		private System.Windows.Forms.ComboBox _localizationKeyComboBox;
		private System.Windows.Forms.Label _labelComponent;
		private System.Windows.Forms.Label _labelProperty;
		private System.Windows.Forms.Label _labelServiceProvider;
		private System.Windows.Forms.Label _labelLocalizationKey;
		private System.ComponentModel.Container components = null;

		private IDesigner _rootDesigner;
		/// <summary>
		/// The same array fills the provider combo box, and element 0 is the default provider given
		/// to newly checked nodes.
		/// </summary>
		private IStringLocalizationService[] _serviceProviders;
		#endregion

		#region Constructors		
		public ComponentPropertySelectionForm(IDesigner rootDesigner, IStringLocalizationService[] serviceProviders)
		{
			if (rootDesigner == null) 
				throw new ArgumentNullException("rootDesigner");
			if (serviceProviders == null) 
				throw new ArgumentNullException("serviceProviders");

			// Windows Form Designer support		
			InitializeComponent();

			// Hook up services
			this._rootDesigner = rootDesigner;
			// This runs after InitializeComponent because the setter fills the combo box created
			// there. It also runs before the tree is built, so the providers are loaded when the
			// tree's first selection refreshes the panel.
			this.ServiceProviders = serviceProviders;
	
			// Initialize
			this.BuildComponentAndPropertyTree();
		}
		#endregion

		#region Overridden methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ResourceManagerEx resources = new ResourceManagerEx(typeof(ComponentPropertySelectionForm));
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
			this._bindingsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _cpTreeView
			// 
			this._cpTreeView.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left);
			this._cpTreeView.CheckBoxes = true;
			this._cpTreeView.HideSelection = false;
			this._cpTreeView.ImageIndex = -1;
			this._cpTreeView.Location = new System.Drawing.Point(8, 16);
			this._cpTreeView.Name = "_cpTreeView";
			this._cpTreeView.PathSeparator = ".";
			this._cpTreeView.SelectedImageIndex = -1;
			this._cpTreeView.Size = new System.Drawing.Size(218, 304);
			this._cpTreeView.TabIndex = 3;
			this._cpTreeView.AfterCheck+=new TreeViewEventHandler(cpTreeView_AfterCheck);
			this._cpTreeView.AfterSelect+=new TreeViewEventHandler(cpTreeView_AfterSelect);
			// 
			// _okButton
			// 
			this._okButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point(496, 296);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(104, 24);
			this._okButton.TabIndex = 0;
			this._okButton.Text = "&Ok";
			// 
			// _cancelButton
			// 
			this._cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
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
			this._serviceProviderComboBox.TextChanged+=new EventHandler(serviceProviderComboBox_TextChanged);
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
			this._localizationKeyComboBox.TabIndex = 2;
			this._localizationKeyComboBox.TextChanged+=new EventHandler(localizationKeyComboBox_TextChanged);
			// 
			// ComponentPropertySelectionForm
			// 
			this.AcceptButton = this._okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(618, 335);
			this.Controls.Add(this._bindingsGroupBox);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cpTreeView);
			this.Controls.Add(this._cancelButton);
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.Name = "ComponentPropertySelectionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Components and Properties";
			this.Load+=new EventHandler(ComponentPropertySelectionForm_Load);
			this._bindingsGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
		#region Public properties
		/// <summary>
		/// The setter replaces every combo box item with the new providers, which appear by their
		/// Name member because of the combo's DisplayMember.
		/// </summary>
		public IStringLocalizationService[] ServiceProviders
		{
			get { return _serviceProviders; }
			set { 
				_serviceProviders = value; 
				_serviceProviderComboBox.Items.Clear();
				_serviceProviderComboBox.Items.AddRange(_serviceProviders);
			}
		}

		/// <summary>
		/// Only the two tree levels are walked, and component nodes never become bindings
		/// themselves. For example, a control "Title" with Text checked and ToolTip unchecked
		/// yields exactly one binding for Title.Text.
		/// </summary>
		public LocalizationBinding[] Bindings
		{
			get { 
				ArrayList list = new ArrayList();
	
				// Loop through component nodes
				foreach (LocalizationBindingNode componentNode in _cpTreeView.Nodes)
				{
					// Loop through property nodes
					foreach (LocalizationBindingNode propertyNode in componentNode.Nodes)
					{
						if (propertyNode.Checked)
							list.Add(NodeToBinding(propertyNode));
					} // for each(_Property)
				} // for each(_Component)
				
				return (LocalizationBinding[])list.ToArray(typeof(LocalizationBinding));
			}
			// Each binding is compared against every property node. A binding that matches no node
			// is ignored, and when two bindings match the same node, the later one wins. A null
			// value leaves the tree as it is.
			set 
			{ 
				_cpTreeView.SuspendLayout();
				if (value != null)
				{
					// For each binding, find the corresponding tree node
					foreach (LocalizationBinding binding in value)
					{
						// Loop through component nodes
						foreach (LocalizationBindingNode componentNode in _cpTreeView.Nodes)
						{
							// Loop through property nodes
							foreach (LocalizationBindingNode propertyNode in componentNode.Nodes)
							{
								if (propertyNode.ComponentName == binding.ComponentName &&
									propertyNode.PropertyName == binding.PropertyName)
								{
									// Assigning Checked inside this call raises AfterCheck, so the
									// selection moves to this node and the panel is refreshed.
									UpdateNodeFromBinding(binding, propertyNode);
								}
							} // for each(_Property)
						} // for each(_Component)
					} // for each(binding)
				} // if
				_cpTreeView.ResumeLayout();
			}
		}
		#endregion

		#region Private methods
		private void ComponentPropertySelectionForm_Load(object sender, EventArgs args)
		{
		}

		/// <summary>
		/// A checked node receives a provider name, and an unchecked node has it cleared. A
		/// component node takes the default provider. A property node takes its parent's provider
		/// when set, and otherwise the default.
		/// </summary>
		private void cpTreeView_AfterCheck(object sender, TreeViewEventArgs args)
		{
			LocalizationBindingNode node = args.Node as LocalizationBindingNode;
			if (node != null)
			{
				if (node.Checked)
				{
					// If we are a component then use the default
					// localization service provider
					if (node.Parent == null)
					{
						// This is null when no providers were supplied, so the node stays without
						// a provider.
						node.ServiceProviderName = GetDefaultServiceProviderName();
					}
					else
					{
						LocalizationBindingNode parentNode = (LocalizationBindingNode)node.Parent;
						if (parentNode.ServiceProviderName != null)
						{
							node.ServiceProviderName = parentNode.ServiceProviderName;
						}
						else
						{
							node.ServiceProviderName = GetDefaultServiceProviderName();
						}
					}
					// ENDIF
				}
				else
				{
					// If node (or its parent) are unchecked, ensure that service provider is set
					// to null
					node.ServiceProviderName = null;
				} // ENDIF

				// If this node is a component, then toggle the children 
				if (args.Node.Parent == null)
				{
					// Each child assignment raises AfterCheck again for that child. Because the
					// parent's provider was stored above, checked children inherit it. The
					// selection and panel refresh at the end of the outer call run last, so the
					// component node ends up selected.
					foreach (TreeNode childNode in args.Node.Nodes)
					{
						childNode.Checked = node.Checked;
					}
				} // if
			}

			// Update the right-hand panel items to reflect current node and selection
			this.UpdateBindingDetails();
			
			// Ensure that the checked node is selected
			_cpTreeView.SelectedNode = args.Node;
		}

		private void cpTreeView_AfterSelect(object sender, TreeViewEventArgs args)
		{
			this.UpdateBindingDetails();
		}

		/// <summary>
		/// This also fires when UpdateBindingDetails assigns the combo's Text, so changing the
		/// selection also reloads the key list.
		/// </summary>
		private void serviceProviderComboBox_TextChanged(object sender, EventArgs args)
		{
			UpdateLocalizationKeys();
		}

		/// <summary>
		/// Whatever text is typed or picked goes straight into the selected node, without checking
		/// it against the provider's keys.
		/// </summary>
		private void localizationKeyComboBox_TextChanged(object sender, EventArgs args)
		{
			LocalizationBindingNode bindingNode = _cpTreeView.SelectedNode as LocalizationBindingNode;
			if (bindingNode != null)
			{
				bindingNode.LocalizationKey = _localizationKeyComboBox.Text;
			}
		}

		/// <summary>
		/// The panel is disabled for component nodes, so a provider and key can only be edited on
		/// property nodes.
		/// </summary>
		private void UpdateBindingDetails()
		{
			LocalizationBindingNode node = _cpTreeView.SelectedNode as LocalizationBindingNode;
			if (node != null)
			{
				_bindingsGroupBox.Enabled = true;

				// Adjust UI based on property/component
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

				// Update screen controls				
				_componentTextBox.Text	= node.ComponentName;
				_propertyTextBox.Text = node.PropertyName;
				// The provider is assigned before the key because the provider change refills the
				// key list through UpdateLocalizationKeys.
				_serviceProviderComboBox.Text = node.ServiceProviderName;
				_localizationKeyComboBox.Text = node.LocalizationKey;

				// Update localization keys
				UpdateLocalizationKeys();
			}
		}

		/// <summary>
		/// When a provider is selected, its site name overwrites the node's provider, so picking a
		/// provider in the combo changes the binding. The key list is then refilled from that
		/// provider's dictionary keys. With no provider selected, the node and the key list are
		/// left unchanged.
		/// </summary>
		private void UpdateLocalizationKeys()
		{			
			LocalizationBindingNode node = _cpTreeView.SelectedNode as LocalizationBindingNode;
			if (node != null)
			{
				IStringLocalizationService selectedServiceProvider = (IStringLocalizationService)_serviceProviderComboBox.SelectedItem;
				if (_serviceProviderComboBox.SelectedItem != null)
				{
					// The provider's name is read from its site, so each provider is cast to
					// IComponent here.
					node.ServiceProviderName = ((IComponent)selectedServiceProvider).Site.Name;
					_localizationKeyComboBox.Items.Clear();
					
					// Retrieve the list of keys
					StringDictionary dictionary = selectedServiceProvider.GetStringDictionary();
					if (dictionary != null)
					{
						foreach (string key in dictionary.Keys)
						{
							_localizationKeyComboBox.Items.Add(key);
						}
					} // ENDIF
				} // ENDIF
			}
		}

		/// <summary>
		/// The binding copies the node's four values as they are, including a null provider or key.
		/// </summary>
		private LocalizationBinding NodeToBinding(LocalizationBindingNode node)
		{
			if (node == null) 
				throw new ArgumentNullException("node");

			return new LocalizationBinding(node.ComponentName, 
										   node.PropertyName, 
										   node.ServiceProviderName, 
										   node.LocalizationKey);
		}

		private void UpdateNodeFromBinding(LocalizationBinding binding, LocalizationBindingNode bindingNode)
		{
			if (binding == null) 
				throw new ArgumentNullException("binding");

			bindingNode.ComponentName = binding.ComponentName;
			bindingNode.PropertyName = binding.PropertyName;
			// The check state follows the binding, so a binding with a null provider leaves its
			// node unchecked. Assigning Checked raises AfterCheck, which resets the provider, so
			// the binding's provider and key are stored after it.
			bindingNode.Checked = (binding.ServiceProviderName != null);
			bindingNode.ServiceProviderName = binding.ServiceProviderName;
			bindingNode.LocalizationKey = binding.LocalizationKey;
		}

		/// <summary>
		/// Only direct children of the root control are listed, with no deeper nesting. A control
		/// with no qualifying properties still gets a node, just without children.
		/// </summary>
		private void BuildComponentAndPropertyTree()
		{
			this._cpTreeView.SuspendLayout();

			// Ensure that the root component is a Control object
			System.Web.UI.Control rootComponent = _rootDesigner.Component as System.Web.UI.Control;
			TreeNodeCollection nodes = _cpTreeView.Nodes;
			nodes.Clear();
				
			// Iterate through the controls, adding each as an item in the tree
			foreach (System.Web.UI.Control childComponent in rootComponent.Controls)
			{
				LocalizationBindingNode componentNode = new LocalizationBindingNode(childComponent.ID, null, null, null);
				
				// Properties on the childComponent, excluding read-only ones
				foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(childComponent, new Attribute[] {new DesignOnlyAttribute(false), new ParenthesizePropertyNameAttribute(false)}))
				{
					// If the property is a writable string then support this property
					if (propertyDescriptor.PropertyType == typeof(string) && !propertyDescriptor.IsReadOnly)
					{
						componentNode.Nodes.Add(new LocalizationBindingNode(childComponent.ID, propertyDescriptor.Name, null, null));
					} // ENDIF
				} // foreach

				nodes.Add(componentNode);
			} // foreach

			// Set first node in components list as active
			if (nodes.Count > 0) _cpTreeView.SelectedNode = nodes[0];

			this._cpTreeView.ResumeLayout();
		}

		/// <summary>
		/// This returns the site name of the first provider, or null when the array is empty.
		/// </summary>
		private string GetDefaultServiceProviderName()
		{
			if (ServiceProviders.Length > 0)
			{
				return ((IComponent)ServiceProviders[0]).Site.Name;
			}
			return null;
		}
		#endregion Private methods

		#region LocalizationBindingNode
		/// <summary>
		/// A tree node that carries one binding's state. Component nodes have a null PropertyName,
		/// which is how they differ from property nodes apart from their position in the tree.
		/// </summary>
		private class LocalizationBindingNode : TreeNode 
		{
			#region Local variables
			private string _componentName;
			private string _propertyName;
			private string _serviceProviderName;
			private string _localizationKey;
			#endregion Local variables

			#region Constructor(s)
			public LocalizationBindingNode(string componentName, string propertyName, string serviceProviderName, string localizationKey) 
				: base(GetNodeDisplayName(componentName, propertyName))
			{
				_componentName = componentName;
				_propertyName = propertyName;
				_serviceProviderName = serviceProviderName;
				_localizationKey = localizationKey;
			}
			#endregion Constructor(s)

			#region Public properties
			public string ComponentName
			{
				get { return _componentName; }
				set { _componentName = value; }
			}

			public string PropertyName
			{
				get { return _propertyName; }
				set { _propertyName = value; }
			}

			public string ServiceProviderName
			{
				get { return _serviceProviderName; }
				set { _serviceProviderName = value; }
			}

			public string LocalizationKey
			{
				get { return _localizationKey; }
				set { _localizationKey = value; }
			}
			#endregion Public properties

			#region Private methods
			/// <summary>
			/// For example, ("Title", "Text") displays "Text", and ("Title", null) displays
			/// "Title".
			/// </summary>
			private static string GetNodeDisplayName(string componentName, string propertyName)
			{
				if (propertyName != null) return propertyName;
				return componentName;
			}
			#endregion Private methods
		}
		#endregion
	}
}
