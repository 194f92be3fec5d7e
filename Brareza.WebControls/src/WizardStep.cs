/*
 * Models one wizard page as a Panel whose Controls and CssClass are redirected to an inner panel,
 * so child controls declared inside a step are stored there. The other members are plain settings:
 * a title, icon URLs, two summary strings, and flags for the Next and Finish buttons and for
 * whether the step was visited. By default Next is shown and enabled, Finish is hidden and
 * disabled, and the title is "Untitled".
 */
namespace Brareza.WebControls
{
	using System.Web.UI.WebControls;
	using System.Drawing;
	using System.Web.UI;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a "page" within a WizardControl. Use this exactly like a Panel.
	/// </summary>
	[ToolboxBitmap(typeof(WizardStep), "WizardControl.WizardStep.bmp")]
	public class WizardStep : Panel
	{
		/// <summary>
		/// Created with the step; ControlsPanel exposes it inside the assembly.
		/// </summary>
		private Panel _ControlsPanel = new Panel();

		internal Panel ControlsPanel
		{
			get
			{
				return _ControlsPanel;
			}
		}

		internal bool HasBeenVisited
		{
			get
			{
				return _HasBeenVisited;
			}
			set
			{
				_HasBeenVisited = value;
			}
		}

		public bool ShowFinishButton
		{
			get
			{
				return _ShowFinishButton;
			}
			set
			{
				_ShowFinishButton = value;
			}
		}

		public bool ShowNextButton
		{
			get
			{
				return _ShowNextButton;
			}
			set
			{
				_ShowNextButton = value;
			}
		}


		public bool DisableFinishButton
		{
			get
			{
				return _DisableFinishButton;
			}
			set
			{
				_DisableFinishButton = value;
			}
		}


		public bool DisableNextButton
		{
			get
			{
				return _DisableNextButton;
			}
			set
			{
				_DisableNextButton = value;
			}
		}

		/// <summary>
		/// Stored on the inner panel only; the step's own base CssClass is never set here.
		/// </summary>
		public override string CssClass
		{
			get
			{
				return _ControlsPanel.CssClass;
			}
			set
			{
				_ControlsPanel.CssClass = value;
			}
		}


		/// <summary>
		/// Returns the inner panel's collection, so anything added through this property goes there
		/// and not into the step's own base collection.
		/// </summary>
		public override ControlCollection Controls
		{
			get
			{
				return _ControlsPanel.Controls;
			}
		}

		public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				_Title = value;
			}
		}

		public string IconUrl
		{
			get
			{
				return _IconUrl;
			}
			set
			{
				_IconUrl = value;
			}
		}

		public string DisabledIconUrl
		{
			get
			{
				return _DisabledIconUrl;
			}
			set
			{
				_DisabledIconUrl = value;
			}
		}

		public string UserSelectionSummary1
		{
			get
			{
				return _UserSelectionSummary1;
			}
			set
			{
				_UserSelectionSummary1 = value;
			}
		}

		public string UserSelectionSummary2
		{
			get
			{
				return _UserSelectionSummary2;
			}
			set
			{
				_UserSelectionSummary2 = value;
			}
		}

		private string _Title = "";
		private string _IconUrl = "";
		private string _DisabledIconUrl = "";
		private string _UserSelectionSummary1 = "";
		private string _UserSelectionSummary2 = "";

		private bool _ShowNextButton = true;

		private bool _ShowFinishButton = false;

		private bool _DisableFinishButton = true;

		private bool _DisableNextButton = false;

		private bool _HasBeenVisited = false;

		private List<int> _RequiredSteps = new List<int>();

		public WizardStep() : base()
		{
			// Replaces the empty-string initializer of the field.
			this._Title = "Untitled";
		}

		/// <summary>
		/// The title is stored exactly as given, including null or an empty string.
		/// </summary>
		public WizardStep(string title) : base()
		{
			this._Title = title;
		}
	}
}
