using System;
using System.Web.UI;
using System.Collections;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Brareza.Common.UI.Controls
{
	[DefaultProperty("Buttons") ]
	[ToolboxData("<{0}:ButtonArrayControl runat=server Width=400px Height=20px></{0}:ButtonArrayControl>")]
	[ParseChildren(true, "Buttons")]
	[PersistChildren(false)]
	[DefaultEvent("Click")]
	[Designer(typeof(ButtonControlDesigner)) ]
	[Guid("547675B3-E708-416e-9DE3-63F83D89E606")]	// VS.NET Guid
		
	public class ButtonArrayControl : System.Web.UI.WebControls.WebControl, INamingContainer
	{
		// Private Member Variables
		private bool autoResize;
		private Unit minButtonWidth;
		private Unit maxButtonWidth;
		/// <summary>
		/// For example, with Min 20px and Max 400px, a requested 500px is stored as 400px.
		/// </summary>
		private Unit actualButtonWidth;
		private Unit btnSpacing;
		private string text;
		private ButtonCol m_Buttons;

		//The CommandEvent Handler to handle all the buttons Click Events.This handles the event thrown by its contained button controls.
		private CommandEventHandler ClickEvent; 		

		[Description("Raised when the Control's Buttons are clicked")]
		public event CommandEventHandler Click
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// The add and remove accessors are synchronized so concurrent handler changes do
				// not lose a delegate.
				ClickEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ClickEvent -= value;
			}
		}

		/// <summary>
		/// Creates a collection of buttons controls
		/// </summary>
		//Constructor
		public ButtonArrayControl ()
		{
			m_Buttons = new ButtonCol ();
			autoResize = true;
			minButtonWidth = new System.Web.UI.WebControls.Unit("20px");
			maxButtonWidth = new System.Web.UI.WebControls.Unit("400px");
		}

		//Text Property
		[Category("Appearance") ]
		[RefreshProperties (RefreshProperties.Repaint)]
		[DefaultValue("ButtonArrayControl")]
		
		/// <summary>
		/// Gets or sets the text of the ButtonArrayControl
		/// </summary>
		public string Text
		{
			get
			{
				EnsureChildControls ();
				return (text);
			}
			set
			{
				EnsureChildControls ();
				text = value;
				// Marking the children stale makes the next EnsureChildControls rebuild them with
				// the new value.
				ChildControlsCreated = false;
			}
		}
		
		//AutoResize Property
		
		/// <summary>
		///Property to turn on or off the AutoResize property of all the buttons. If this property is true all the buttons in the Array are resized to the same width. 
		///Also the default width of the buttons is set. All the child button controls will have the same width.If the property is false the  Min\Max button width properties can be changed 
		///and some property of the buttons can be changed individually.  
		/// </summary>
		[Category("Layout") ]
		[RefreshProperties (RefreshProperties.Repaint)]
		[
		Description("Boolean " +
			" AutoResize " +
			"property for resizing " +
			"each button in the array " +
			"as the same width " +
			"depending upon the longest " +
			"text property of any of the buttons." +
			"This property will allow the user " +
			"to turn off this feature.")
		]
		
		public bool AutoResize
		{
			get
			{	
				EnsureChildControls ();
				return autoResize;
			}
			set
			{	
				EnsureChildControls ();
				autoResize = value;
     
				// Min and Max are shown in the property grid only while AutoResize is off.
				this.MakePropertyBrowsable(this, "MinButtonWidth", !value);
				this.MakePropertyBrowsable(this, "MaxButtonWidth", !value);
				
				// Width is recomputed at once: measured from captions when on, kept at the current
				// value when off.
				ActualButtonWidth =CheckWidth ();
				
				ChildControlsCreated = false;				
			}
		}
		
		//     
		// Property for setting the minimum Width of the button in the ButtonArray
		//

		/// <summary>
		/// If the longest text property of any of the buttons makes 
		/// all the buttons width very small (say 1 char), 
		/// this property will allow user to specify the minimum 
		/// width of all the buttons.
		///	So this will be the max of the longest text property of 
		///	any of the buttons and MinButtonWidth
		/// </summary>
		[Category("Layout") ]
		[RefreshProperties (RefreshProperties.Repaint)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description ("If the longest text property of any of the buttons makes " +
			"all the buttons width very small (say 1 char), " +
			"this property will allow user to specify the minimum " +
			"width of all the buttons.\t" +
			"So this will be the max of the longest text property of " +
			"any of the buttons and MinButtonWidth")]
		public Unit MinButtonWidth
		{
			get
			{
				EnsureChildControls ();
				return minButtonWidth;
			}
			set
			{
				EnsureChildControls ();
				// Only Value is compared, so the unit type, pixels or percent, is ignored in these
				// checks.
				if (value.Value <= 0)
					throw new Exception("Min: " + "Invalid Property value: Value cannot be negative or zero");
				// An unset maximum takes the new minimum, so the order check below passes.
				if (MaxButtonWidth.Value == 0)
					MaxButtonWidth = value;
				if (value.Value <= MaxButtonWidth.Value)
					minButtonWidth = value;
				else
				{
					throw new Exception("Minimum button width value should not be greater than Maximum button width value.");
				}

				ChildControlsCreated = false;
			}
		}

		//Property to set the Max Button width in the ButtonArrayControl

		/// <summary>
		/// This property will limit 
		/// the longest text property of any of the buttons. 
		/// So this will be minimum of the longest text 
		/// property of any of the buttons and
		///	MaxButtonWidth
		/// </summary>
		[Category("Layout") ]
		[RefreshProperties (RefreshProperties.Repaint)]
		[System.ComponentModel.Description("This property will limit " +
			"the longest text property of any of the buttons. " +
			"So this will be minimum of the longest text " +
			"property of any of the buttons and" +
			"MaxButtonWidth")]
		[System.ComponentModel.Browsable(true)]
		public Unit MaxButtonWidth
		{
			get
			{
				EnsureChildControls ();
				return maxButtonWidth;
			}
			set
			{	EnsureChildControls ();
				if (value.Value <= 0)
					throw new Exception("Max: " + "Invalid Property value: : Value cannot be negative or zero");
				if (value.Value >= MinButtonWidth.Value)
					maxButtonWidth = value;
				else
				{
					throw new Exception("Maximum button width value should not be less than Minimum button width value.");
				}
				ChildControlsCreated = false;
			}


		}
	

		/// <summary>
		///	When autoresize property is set to false, using this property 
		///	user can specify either a fixed width or the minimum or maximum width 
		///	specified using MinButtonWidth or MaxButtonWitdth properties.
		/// </summary>
		//ActualButtonWidth 
		[Bindable(true)]
		[Category("Layout") ]
		[
		Description("This property will have " +
			"the actual width of " +
			"all the buttons after rendering. " +
			"Also the user can specify any fixed width" +
			" to all the buttons through " +
			"this property after turning off the AutoResize property.")
		]
		[RefreshProperties (RefreshProperties.Repaint)]
		public Unit ActualButtonWidth
		{
			get
			{
				EnsureChildControls ();
				
				return (actualButtonWidth);
			}
			set
			{
				EnsureChildControls ();
				
				// With AutoResize on, the given value is ignored and the measured width is used
				// instead.
				if (!AutoResize)
				{
					// The value is clamped to the Min and Max range. For example, with Min 20 and
					// Max 400, 10 becomes 20.
					if (value.Value < MinButtonWidth.Value)
						actualButtonWidth = MinButtonWidth;
					else if (value.Value > MaxButtonWidth.Value)
						actualButtonWidth = MaxButtonWidth;
					else
						actualButtonWidth = value;
					btnWidth(m_Buttons);
				}
				else
				{
					actualButtonWidth = CheckWidth ();
				}
				ChildControlsCreated = false;
			}
		}

		//     
		//     
		// Property for setting spaces between the buttons 
		// in the Button Array Control
		//

		[Category("Layout") ]
		[RefreshProperties (RefreshProperties.Repaint)]
		[Description("Property for setting spaces " +
			"between the buttons in the " +
			"Button Array Control")]
		public Unit ButtonSpacing
		{
			get
			{
				EnsureChildControls ();
				return btnSpacing;
			}
			set
			{	EnsureChildControls ();
				if (value.Value < 0)
					throw new Exception("Invalid Property value: : Value cannot be negative or zero");
				btnSpacing = value;
				ChildControlsCreated =false;	
			}			
		}
		

		// Buttons Property.
		
		/// <summary>
		/// Using this property user can get the Collection 
		/// of Buttons in the ButtonArrayControl
		/// </summary>
		
		[Category("Misc")]
		[MergableProperty(false)]
		[PersistenceMode (PersistenceMode.InnerDefaultProperty)]
		[Bindable(false) ]
		[Description("Using this property user can get the Collection " +
			"of Buttons in the ButtonArrayControl")]
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Content)]
		public ButtonCol Buttons
		{	
			get
			{
				return m_Buttons;
			}
		}
		

		// Reaction on Bubbled Events.Invokes any button click event delegate that is stored in the ButtonArrayCollection.
		protected virtual void OnClick(object sender, CommandEventArgs e)
		{		
			if (ClickEvent != null)
				ClickEvent (this, e);				
		}
		// End

		protected override bool OnBubbleEvent(object sender, EventArgs e) 
		{ 
			// Every bubbled event is treated as a command event. Returning false lets it keep
			// bubbling to the parent.
			OnClick(sender, (CommandEventArgs) e);				
			return false; 		
		}	

		/// <summary>
		/// Create the child controls
		/// </summary>
		protected override void CreateChildControls()
		{
			// Measured once, then applied to every button so they share one width.
			Unit width =CheckWidth ();
			
			foreach (Button btn in m_Buttons)
			{
				btn.Width = width;
				ActualButtonWidth = btn.Width;
				this.Controls.Add(btn);
				// A spacer follows each button, including the last.
				this.Controls.Add(new LiteralControl(getBtnSpaces()));
			}
		}

		protected override void Render(System.Web.UI.HtmlTextWriter output)
		{
			EnsureChildControls ();
			base.Render (output);
		}

		protected override void OnInit(EventArgs e)
		{       
			base.OnInit(e);
		}

		protected override object SaveViewState ()
		{
			object baseState = base.SaveViewState ();
			ArrayList allButtonStates = new ArrayList(Buttons.Count);
			foreach (Button button in Buttons)
				allButtonStates.Add(button.Text);
			// Only button captions are kept. Other button properties come from markup on every
			// request.
			return new object [2] {baseState, allButtonStates};
		}

		protected override void LoadViewState (object savedState)
		{
			object [] allStates = (object []) savedState;
			
			base.LoadViewState (allStates[0]);
			ArrayList allButtonStates = (ArrayList) allStates[1];
			int i = 0;
			// Captions are matched by position, so the Buttons collection must have at least as
			// many entries as were saved.
			foreach (string text in allButtonStates)
				Buttons[i++].Text = text;
		}
		// End
		
		//Private method to set the width of the Buttons in the ButtonArrayControl

        private void btnWidth(ButtonCol btnCol)	
		{
			double maxButtonWidth = 0;
			foreach (Button btn in btnCol)
			{						
				// The widest button is clamped to the Min to Max range. For example, widths 30 and
				// 500 with Max 400 give 400.
				if (btn.Width.Value > maxButtonWidth)
					maxButtonWidth = btn.Width.Value;
				if (maxButtonWidth < MinButtonWidth.Value)
					maxButtonWidth = MinButtonWidth.Value;
				if (maxButtonWidth > MaxButtonWidth.Value)
					maxButtonWidth = MaxButtonWidth.Value;
			}
			foreach(Button btn in btnCol)
			{	
				//To keep properties consistent
				if(!AutoResize)
					btn.Width = ActualButtonWidth;
					//To get equal Widths on all Buttons inside ButtonArray
				if(AutoResize)
					btn.Width = new Unit((int) maxButtonWidth);
			}
		}
		//private method to check for the Width to the Buttons to be resized.
		private Unit CheckWidth ()
		{	
			Unit a = new Unit(0);
			Unit colHeight = new Unit(0);
			Unit actualWidth = new Unit(0);	
			Unit actH	 = new Unit(0);		
			//Get the longest and heighest button in the Invoke

			if(AutoResize)
			{
				// A 1x1 bitmap gives a Graphics object to measure text without drawing to screen.
				Bitmap bitmap = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
				Graphics graphics = System.Drawing.Graphics.FromImage (bitmap);							

				//font-Style
				System.Drawing.FontStyle  wrkFont = FontStyle.Regular;

				foreach(Button btn in m_Buttons)
				{
					wrkFont = FontStyle.Regular;
					System.Drawing.Font myForFont;
					if(btn.Font.Underline) {wrkFont = wrkFont | FontStyle.Underline;}
					if(btn.Font.Bold) {wrkFont = wrkFont | FontStyle.Bold;}
					if(btn.Font.Italic) {wrkFont = wrkFont | FontStyle.Italic;}
					if(btn.Font.Strikeout) {wrkFont = wrkFont | FontStyle.Strikeout;}

					//FontSize property:
										
					float fontsize = 0 ;				

					UnitType xtype=(UnitType)Enum.Parse(typeof(UnitType), "Em");

					// Default size when the button has no font size set.
					Unit unitsize = new Unit(14);

					//conversion for the FontUnit Type to Unit.
					if(btn.Font.Size.GetHashCode() !=0)
					{
						FontUnit fntUnit 	  = btn.Font.Size;
						unitsize = new Unit(fntUnit.Type == FontSize.AsUnit ? fntUnit.Unit.Value : unitsize.Value, xtype);

						FontUnit fntUnit3 	  = btn.Font.Size;
						if(fntUnit3.Type != FontSize.AsUnit && fntUnit3.GetHashCode() == 8)
						{unitsize = new Unit(Convert.ToDouble(20), xtype);}

						FontUnit fntUnit4 	  = btn.Font.Size;
						if(fntUnit4.Type != FontSize.AsUnit && fntUnit4.GetHashCode() == 12)
						{unitsize = new Unit(Convert.ToDouble(28), xtype);}
					}					
					fontsize =(float) unitsize.Value;						
						
					if(btn.Font.Name == "")
										
						myForFont = new System.Drawing.Font("Arial" , fontsize, wrkFont, System.Drawing.GraphicsUnit.Point);
					else
						myForFont = new System.Drawing.Font(btn.Font.Name , fontsize, wrkFont, System.Drawing.GraphicsUnit.Point);
										
					System.Drawing.StringFormat format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);					 
					// Trailing spaces are counted so captions ending in spaces are not measured
					// too narrow.
					format.FormatFlags |= System.Drawing.StringFormatFlags.MeasureTrailingSpaces;
					System.Drawing.RectangleF layoutRect = new System.Drawing.RectangleF(0, 0, float.MaxValue, float.MaxValue); 
					System.Drawing.CharacterRange[] characterRanges = {new System.Drawing.CharacterRange (0, btn.Text.Length) };
					System.Drawing.Region[] stringRegions = new System.Drawing.Region [1];
					format.SetMeasurableCharacterRanges (characterRanges);
					stringRegions = graphics.MeasureCharacterRanges(btn.Text, myForFont, layoutRect, format);
					layoutRect = stringRegions[0].GetBounds(graphics);
					foreach (System.Drawing.Region rgn in stringRegions) rgn.Dispose();
					myForFont.Dispose();
					format.Dispose();
					/*This is a hack to make up for the difference in diameter between the left 
					 *end and right end of the dynamically rendered button text.
					 */
					actualWidth = Unit.Parse(((int)layoutRect.Width).ToString());
					if(btn.Font.Bold || btn.Font.Italic || btn.Font.Underline || btn.Font.Strikeout)
					{
						if(btn.Font.Size.GetHashCode() > 7)
						{
							if(btn.Font.Size.GetHashCode() < 41)
								actualWidth = Unit.Parse(((int)(layoutRect.Width - 10)).ToString());							
						}
					}
					else
						actualWidth = Unit.Parse(((int)(layoutRect.Width - 2)).ToString());
					if(actualWidth.Value < minButtonWidth.Value)
						actualWidth = minButtonWidth;
					else if(actualWidth.Value > maxButtonWidth.Value)
						actualWidth = maxButtonWidth;
					// Keeps the widest caption. With no buttons the result stays 0.
					if(a.Value < actualWidth.Value)
						a = actualWidth;							
				}
				graphics.Dispose();
				bitmap.Dispose();
				//In the Final Decision of the width radeering, set all of them the same size
				foreach(Button btn in m_Buttons)
				{
					btn.Width = a;	
				}
				return a;
			}			
			// With AutoResize off, the stored width is kept as is.
			return ActualButtonWidth;
		}
		// End of checkWidth

		//returns the space between two buttons
		public string getBtnSpaces() 
		{
			string strBtnSpace= "";			
			// One &nbsp; for each unit of ButtonSpacing, truncated. For example, 3 gives three
			// spaces and 2.7 gives two.
			for(int i= (int)ButtonSpacing.Value ; i > 0 ; i-- ) strBtnSpace += "&nbsp;";
			return strBtnSpace;
		}
	
		private void MakePropertyBrowsable(object selectedObject, 
			string propertyName, bool browsableFlag) 
		{ 
		
			PropertyDescriptorCollection pdc = null; 
			System.ComponentModel.AttributeCollection orgAttrs = null;
			Type attrType = null;
			BrowsableAttribute browsableAttr = null;
			FieldInfo fldInfo = null;
            
			pdc = TypeDescriptor.GetProperties(selectedObject);
			// Throws if the property has no BrowsableAttribute in its descriptor.
			orgAttrs = pdc[propertyName].Attributes;
			browsableAttr = (BrowsableAttribute) orgAttrs[typeof(BrowsableAttribute)];
            attrType = browsableAttr.GetType();
			fldInfo = attrType.GetField("browsable", 
				BindingFlags.NonPublic | BindingFlags.Instance);
			// Changes a private field of the attribute instance held by the descriptor, affecting
			// what the property grid shows.
			fldInfo.SetValue(browsableAttr, browsableFlag); 
			return; 
		} 
		// End
	}
}
