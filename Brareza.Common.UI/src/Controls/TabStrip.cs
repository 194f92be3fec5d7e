using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using Brareza.Common.UI;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// A tab strip that shows only the child control mapped to the selected tab.
	/// </summary>
	[
		ParseChildren(false),
		PersistChildren(true),
		DefaultProperty("Mappings"),
		DefaultEvent("SelectedTabChanged"),
		ProvideProperty("TabName", typeof(System.Web.UI.Control)),
		Obsolete("Brareza.NS.UI.Controls.TabStripCtrl is obsolete: Please use the tab containers available in Brareza.WebControls.")
	]
	public class TabStrip : WebControl, IExtenderProvider, IPostBackDataHandler
	{
		#region Constants
		// By default, we serialize no properties.  This keeps the designer source
		// from just filling up with the same things over and over
		private class DefaultPropertyValues
		{
			public static readonly Unit TabHeight = Unit.Pixel(32);
		}

		// The prefix used for the LinkButton/Label controls we create to represent each tab
		private const string TabLinkButtonPrefix = "__TAB__:";
		private const string EventTargetKey = "__EVENTTARGET";
		#endregion

		#region Public Classes
		// Represents a control to tab mapping
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public class TabControlMapping
		{
			private System.Web.UI.Control _control = null;
			private string _tabName = null;

			public TabControlMapping(System.Web.UI.Control control, string tabName)
			{
				_control = control;
				_tabName = tabName;
			}

			public System.Web.UI.Control Control
			{
				get { return _control; }
				set { _control = value; }
			}

			public string TabName
			{
				get { return _tabName; }
				set { _tabName = value; }
			}
		}
		#endregion

		#region Fields

		private ArrayList _mappings;
		private IStringLocalizationService _localizer = null;
		private string _selectedTabName = null;
		private Unit _tabHeight;

		#endregion

		#region Construction/Destruction
		public TabStrip():base()
		{
			_mappings = new ArrayList();
			InitDefaultValues();
		}
		/// <summary>
		/// Initialize control's data members with the corresponding default values.
		/// </summary>
		protected virtual void InitDefaultValues()
		{
			_localizer = null;
			TabHeight = DefaultPropertyValues.TabHeight;
		}
		#endregion
		#region Overridden Methods
		protected override void AddedControl(System.Web.UI.Control control, int index)
		{
			if (DesignMode)
			{
				SetTabName(control, control.ID);
			}

			base.AddedControl (control, index);
		}

		protected override void RemovedControl(System.Web.UI.Control control)
		{
			if (DesignMode)
			{
				TabStrip.TabControlMapping mapping = LookupMapping(control);
				if (mapping != null)
				{
					_mappings.Remove(mapping);
				}
			}

			base.RemovedControl (control);
		}

		/// <summary>
		/// OnInit 
		/// </summary>
		/// <param name="args"></param>
		protected override void OnInit(EventArgs args)
		{
			EnsureChildControls();

			Page.RegisterRequiresPostBack(this);
			
			base.OnInit (args);
		}

		/// <summary>
		/// OnPreRender 
		/// </summary>
		/// <param name="args"></param>
		protected override void OnPreRender(EventArgs args)
		{
			EnsureChildControls();

			// Make only the child control corresponding to the selected tab visible
			foreach (System.Web.UI.Control control in this.Controls)
			{
				TabControlMapping mapping = LookupMapping(control);
				if (mapping != null)
				{
					control.Visible = (mapping.TabName == SelectedTab);
				}
				else
				{
					control.Visible = false;
				}
			}

			base.OnPreRender (args);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair state = (Pair)savedState;
			base.LoadViewState(state.Second);

			_selectedTabName = (string)state.First;
		}

		protected override object SaveViewState()
		{
			object baseState = base.SaveViewState();
			return new Pair(_selectedTabName, baseState);
		}

		/// <summary>
		/// Ger HTML representation of this control.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			if (_mappings.Count == 0)
			{
				// no tabs defined.  Render as normal.
				base.Render(writer);
				return;
			}
			
			// Render the table that represents the tabs
			Table tabTable = new Table();
			tabTable.Width = Width;
			tabTable.CellPadding = 0;
			tabTable.CellSpacing = 0;

			// represent last part of tab (remainder of screen) override by expanding
			// the active tab to the full height by default.

			TableRow row = new TableRow();
			tabTable.Rows.Add(row);

			string[] tabNames = GetTabNames();
			Unit tabWidth = Unit.Percentage(100 / tabNames.Length);

			TableCell cell = GenerateFirstSpacerTab();
			row.Cells.Add(cell);
			
			foreach (string tabName in tabNames)
			{
				bool selected = (tabName == SelectedTab);

				cell = GenerateTab(tabName, selected, tabWidth);
				row.Cells.Add(cell);
			}
			cell = GenerateLastSpacerTab(tabNames.Length);
			row.Cells.Add(cell);

			// Copy the list of mapped tabs to a new array
			System.Web.UI.Control[] tabControls = 
				new System.Web.UI.Control[Controls.Count];
			Controls.CopyTo(tabControls, 0);

			// Clear the tab strip control's control list
			Controls.Clear();

			Panel workspace = new Panel();
			workspace.Width = this.Width;
			workspace.CssClass = "pageActive";

			// Move the tab controls into the new workspace panel
			foreach (System.Web.UI.Control control in tabControls)
			{
				workspace.Controls.Add(control);
			}


			// Add the tabs table and the workspace back as child controls
			Controls.Add(tabTable);
			Controls.Add(workspace);

			// Now the contro list directly represents the rendered output 
			// and can generate the HTML normally.
			base.Render(writer);
		}

		#endregion
		#region Public Properties

		[Category("Behaviour"),
		Description("The string localization service used to localize tab names."),
		TypeConverter(typeof(StringLocalizationServiceConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(true)]
		public IStringLocalizationService Localizer
		{
			get { return _localizer; }
			set { _localizer = value; }
		}

		private bool ShouldSerializeLocalizer()
		{
			return (_localizer != null);
		}
		
		private void ResetLocalizer()
		{
			_localizer = null;
		}

		/// <summary>
		/// Gets or Sets the name of the selected tab.
		/// </summary>
		[Category("TabStrip"),
		Browsable(true)]
		public string SelectedTab
		{
			get { return _selectedTabName; }

			set	{ _selectedTabName = value;	}
		}

		[Browsable(false)]
		public System.Web.UI.Control SelectedTabControl
		{
			get
			{
				if (SelectedTab == null)
				{
					return null;
				}

				// If the selected tab name is not listed in ControlMappings, return null.
				TabStrip.TabControlMapping mapping = LookupMapping(SelectedTab);
				if (mapping == null)
				{
					return null;
				}

				return mapping.Control;
			}
		}

		[
			Category("TabStrip"),
			Browsable(true),
			Description("Maps controls to tabs."),
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
			NotifyParentProperty(true),
		]
		public TabStrip.TabControlMapping[] Mappings
		{
			get
			{
				return (TabControlMapping[])_mappings.ToArray(typeof(TabStrip.TabControlMapping));
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Mappings");
				}

				_mappings.Clear();
				_mappings.Capacity = value.Length;
				for (int i = 0; i < value.Length; i++)
				{
					_mappings.Insert(i, value[i]);
				}
			}
		}

		[
			Category("TabStrip - Formatting"),
			Browsable(true),
			Description("Cell height to use when rendering tabs."),
			TypeConverter(typeof(System.Web.UI.WebControls.UnitConverter))
		]
		public Unit TabHeight
		{
			get
			{
				return _tabHeight;
			}
			set
			{
				_tabHeight = value;
			}
		}
		
		private bool ShouldSerializeTabHeight()
		{
			return (_tabHeight != DefaultPropertyValues.TabHeight);
		}

		/// <summary>
		/// background color for selected tab.  Always matches the forecolor for the
		/// rest of the tab content (simulate 'active' tab)
		/// </summary>
		[Category("TabStrip - Formatting"),
		Browsable(true),
		Description("The foreground color for the selected tab.")]
		public Color SelectedTabForeColor
		{
			get
			{
				// Not used.
				return Color.Empty;
			}
			set
			{
				// Not used.
			}
		}

		/// <summary>
		/// should never serialize
		/// </summary>
		/// <returns></returns>
		private bool ShouldSerializeSelectedTabForeColor()
		{
			return false;
		}

		[Category("TabStrip - Formatting"),
		Browsable(false),
		Description("The background color for the selected tab."),
		Obsolete("The SelectedTabBackColor property has been deprecated as this control now uses CSS styles.")]
		public Color SelectedTabBackColor
		{
			get
			{
				// Not used.
				return Color.Empty;
			}
			set
			{
				// Not used.
			}
		}

		/// <summary>
		/// should never serialize
		/// </summary>
		/// <returns></returns>
		private bool ShouldSerializeSelectedTabBackColor()
		{
			return false;
		}
		
		[Category("TabStrip - Formatting"),
		Browsable(false),
		Description("The foreground color for non-selected tabs."),
		Obsolete("The TabForeColor property has been deprecated as this control now uses CSS styles.")]
		public Color TabForeColor
		{
			get
			{
				// Not used.
				return Color.Empty;
			}
			set
			{
				// Not used.
			}
		}

		/// <summary>
		/// never serialize
		/// </summary>
		/// <returns></returns>
		private bool ShouldSerializeTabForeColor()
		{
			return false;
		}
		
		[Category("TabStrip - Formatting"),
		Browsable(false),
		Description("The background color for non-selected tabs."),
		Obsolete("The TabBackColor property has been deprecated as this control now uses CSS styles.")]
		public Color TabBackColor
		{
			get
			{
				// Not used.
				return Color.Empty;
			}
			set
			{
				// Not used.
			}
		}

		/// <summary>
		/// never serialize
		/// </summary>
		/// <returns></returns>
		private bool ShouldSerializeTabBackColor()
		{
			return false;
		}
		#endregion
		#region Events
		[Category("TabStrip"),
		Description("Fired when the selected tab has changed.")]
		public event EventHandler SelectedTabChanged;
		#endregion
		#region Interface Implementations
		// Support IExtender Methods
		public bool CanExtend(object extendee)
		{
			if (extendee is TabStrip)
			{
				return false;
			}

			if (extendee is System.Web.UI.Control &&
					Controls.Contains((System.Web.UI.Control)extendee))
			{
				return true;
			}

			return false;
		}
				
		[Category("TabStrip"),
		Description("The name of the tab this control will appear on.")]
		public string GetTabName(System.Web.UI.Control control)
		{
			foreach (TabStrip.TabControlMapping mapping in _mappings)
			{
				if (mapping.Control == control)
				{
					return mapping.TabName;
				}
			}

			// If no mapping file has been specified, return the ID
			return control.ID;
		}

		[Description("The name of the tab this control will appear on."),
		Category("TabStrip")]
		public void SetTabName(System.Web.UI.Control control, string tabName)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			if (tabName == null)
			{
				throw new ArgumentNullException("tabName");
			}
			
			TabStrip.TabControlMapping mapping = LookupMapping(control);
			if (mapping == null)
			{
				mapping = new TabStrip.TabControlMapping(control, tabName);
				_mappings.Add(mapping);
			}

			mapping.TabName = tabName;	
		}

		public bool ShouldSerializeTabName(System.Web.UI.Control control)
		{
			if (control == null) {
				throw new ArgumentNullException("control");
			}

			return (LookupMapping(control) != null);
		}

		public void RaisePostDataChangedEvent()
		{
			if (SelectedTabChanged != null)
			{
				SelectedTabChanged(this, new EventArgs());
			}
		}

		public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
		{
			if (postDataKey == this.UniqueID)
			{
				string eventTarget = postCollection[EventTargetKey];
				string tabPrefix = UniqueID.Substring(0, UniqueID.LastIndexOf(IdSeparator) + 1) + TabLinkButtonPrefix;
				
				if ((eventTarget != null) && (eventTarget.StartsWith(tabPrefix)))
				{
					string tabName = eventTarget.Substring(tabPrefix.Length);
					if (SelectedTab != tabName)
					{
						SelectedTab = tabName;
						return true;
					}
				}
			}

			return false;
		}

		#endregion
		#region Private Methods

		private TableCell GenerateTab(string tabName, bool selected, System.Web.UI.WebControls.Unit width)
		{
			TableCell cell = new TableCell();

			cell.Width = width;
			cell.Height = TabHeight;
			
			if (selected)
			{
				cell.CssClass = "tabActive1";
				Label textBox = new Label();
				textBox.ID = TabLinkButtonPrefix + tabName;
				textBox.Text = GetLocalizedName(tabName);
				textBox.ForeColor = SelectedTabForeColor;
				cell.Controls.Add(textBox);
			}
			else
			{
				cell.CssClass = "tabInactive1";
				LinkButton linkButton = new LinkButton();
				linkButton.ID = TabLinkButtonPrefix + tabName;
				linkButton.Text = GetLocalizedName(tabName);
				cell.Controls.Add(linkButton);
			}
			return cell;
		}

		private TableCell GenerateFirstSpacerTab()
		{
			System.Web.UI.WebControls.Image image = new System.Web.UI.WebControls.Image();
			image.ImageUrl = "/Brareza/images/s.gif";
			image.Height = Unit.Pixel(1);
			image.Width = Unit.Pixel(10);

			TableCell cell = new TableCell();
			cell.CssClass = "borderBottom";
			cell.Width = Unit.Percentage(1);
			cell.Wrap = false;
			cell.Controls.Add(image);
			return cell;
		}
		private string GetLocalizedName(string name)
		{
			if (_localizer == null)
				return name;
			return _localizer[name, System.Globalization.CultureInfo.CurrentUICulture];
		}
		private TableCell GenerateLastSpacerTab(int tabCount)
		{
			System.Web.UI.WebControls.Image image = new System.Web.UI.WebControls.Image();


			image.ImageUrl = "/Brareza/images/s.gif";
			image.Height = Unit.Pixel(1);
			image.Width = Unit.Pixel(10);

			TableCell cell = new TableCell();
			cell.CssClass = "borderBottom";
			cell.Width = Unit.Percentage(100 - tabCount - 1);
			cell.Wrap = false;
			cell.Controls.Add(image);
			return cell;
		}

		private TabStrip.TabControlMapping LookupMapping(string tabName)
		{
			foreach (TabStrip.TabControlMapping mapping in _mappings)
			{
				if (mapping.TabName == tabName)
				{
					return (TabControlMapping) mapping;
				}
			}

			return null;
		}

		private TabStrip.TabControlMapping LookupMapping(System.Web.UI.Control control)
		{
			foreach (TabStrip.TabControlMapping mapping in _mappings)
			{
				if (mapping.Control == control)
				{
					return (TabStrip.TabControlMapping) mapping;
				}
			}

			return null;
		}
		#endregion
		#region Internal Methods
		/// <summary>
		/// Return an aray containing the tab name for all mapped tabs.
		/// </summary>
		/// <returns>An array containing the set of tab names.</returns>
		internal string[] GetTabNames()
		{
			string[] tabNames = new string[_mappings.Count];

			for (int i = 0; i < tabNames.Length; i++)
			{
				TabStrip.TabControlMapping mapping = 
					(TabStrip.TabControlMapping)_mappings[i];

				tabNames[i] = mapping.TabName;
			}
			
			return tabNames;
		}
		#endregion
	}
}
