/*
 * Holds the settings for one kind of query-builder rule condition as plain properties with
 * defaults and no further logic: the type key, menu text, rule label text, how many search select
 * controls a rule node gets, and which condition types may be its children.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Brareza.WebControls
{
	/// <summary>
	/// Summary description for QueryBuilderControlCondition.
	/// </summary>
	[ToolboxItem(false)]
	public class QueryBuilderControlCondition
	{
		/// <summary>
		/// Type, MenuText and RuleLabelText start as empty strings, not null.
		/// </summary>
		private string _Type = "";
		private string _MenuText = "";
		private string _RuleLabelText = "";
		/// <summary>
		/// Defaults to three search select controls per rule node; the setter accepts any int
		/// without checks.
		/// </summary>
		private int _NumberOfSearchSelectControls = 3;
		/// <summary>
		/// Each instance starts with its own empty list. The getter returns that live list, so
		/// callers can add child types to it directly, and the setter replaces the reference.
		/// </summary>
		private ArrayList _AllowedChildTypes = new ArrayList();

		
		/// <summary>
		/// The default constructor for this class.
		/// and any initialization code goes here.
		/// </summary>
		public QueryBuilderControlCondition()
		{
		}

		#region Public Properties

		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Gets or Sets the condition type.")]
		public string Type
		{
			get
			{
				return _Type;
			}
			set
			{
				_Type = value;
			}
		}

		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Gets or Sets the menu text. The text that displays in the pulldown menu of the add condtion menu button on the toolbar.")]
		public string MenuText
		{
			get
			{
				return _MenuText;
			}
			set
			{
				_MenuText = value;
			}
		}

		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Gets or Sets the rule node label text. Example: '% If:'. The '%' gets replaced with whatever the 'MenuText' property is set to.")]
		public string RuleLabelText
		{
			get
			{
				return _RuleLabelText;
			}
			set
			{
				_RuleLabelText = value;
			}
		}
	
		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(3), Description("Gets or Sets the number of SearchSelectControls to appear on the rule node.")]
		public int NumberOfSearchSelectControls
		{
			get
			{
				return _NumberOfSearchSelectControls;
			}
			set
			{
				_NumberOfSearchSelectControls = value;
			}
		}

		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Gets or Sets an ArrayList of allowed child types. Allowed child types are rule nodes that can be children of the current node you are creating.")]
		public ArrayList AllowedChildTypes
		{
			get
			{
				return _AllowedChildTypes;
			}
			set
			{
				_AllowedChildTypes = value;
			}
		}

		

		#endregion
	}
}
