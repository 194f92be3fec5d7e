/*
 * Stores the nine templates that draw a tab strip: selected and unselected tab bodies, their left
 * and right ends, and the overlap pieces between tabs. Because of ParseChildren(true), each nested
 * markup element with a matching name is assigned to the property of that name instead of becoming
 * a child control. Each property's TemplateContainer attribute sets the container type that
 * binding expressions inside that template are typed against. The class only holds the templates
 * and never instantiates them.
 */
using System.ComponentModel;
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	///		This class is a container for TabBuilder typeded elements	
	///     Ex. SelectedTab, Overlap, SelectedLeftEnd, UnSelectedRightEnd etc
	/// </summary>
	[ParseChildren(true)]
    [System.Obsolete("This class will be removed or made internal to the platform.")]
    public class TemplateContainer
	{
        /// <summary>
        /// Internal, so only code in this assembly can create an instance.
        /// </summary>
        internal TemplateContainer()
        {
        }

        /// <summary>
        /// Each field stays null until markup or code assigns it, so callers must cope with a null
        /// template for any piece the markup leaves out.
        /// </summary>
        private ITemplate overlap;
		private ITemplate selectedLeftEnd; 
		private ITemplate selectedLeftOverlap;
		private ITemplate selectedRightEnd;
		private ITemplate selectedRightOverlap;
		private ITemplate selectedTab;
		private ITemplate unselectedLeftEnd;
		private ITemplate unselectedRightEnd;
		private ITemplate unselectedTab;

		/// <summary>
		/// The three overlap templates use SeparatorContainer, the four end templates use
		/// EdgeContainer, and the two tab templates use TabContainer. Changing one of these types
		/// changes what binding expressions in existing markup can reference.
		/// </summary>
		[
		TemplateContainer(typeof(SeparatorContainer)),
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate Overlap
		{
			get { return overlap; }
			set { overlap = value; }
		}

		[
		TemplateContainer(typeof(EdgeContainer)),
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate SelectedLeftEnd
		{
			get { return selectedLeftEnd; }
			set { selectedLeftEnd = value; }
		}

		[
		TemplateContainer(typeof(SeparatorContainer)),
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate SelectedLeftOverlap
		{
			get { return selectedLeftOverlap; }
			set { selectedLeftOverlap = value; }
		}

		[
		TemplateContainer(typeof(EdgeContainer)),	
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate SelectedRightEnd
		{
			get { return selectedRightEnd; }
			set { selectedRightEnd = value; }
		}

		[
		TemplateContainer(typeof(SeparatorContainer)),	
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate SelectedRightOverlap
		{
			get { return selectedRightOverlap; }
			set { selectedRightOverlap = value; }
		}

		[
		TemplateContainer(typeof(TabContainer)),
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate SelectedTab
		{
			get { return selectedTab; }
			set { selectedTab = value; }
		}

		[
		TemplateContainer(typeof(EdgeContainer)),
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate UnselectedLeftEnd
		{
			get { return unselectedLeftEnd; }
			set { unselectedLeftEnd = value; }
		}

		[
		TemplateContainer(typeof(EdgeContainer)),
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate UnselectedRightEnd
		{
			get { return unselectedRightEnd; }
			set { unselectedRightEnd = value; }
		}

		[
		TemplateContainer(typeof(TabContainer)),
		PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(false),
		Bindable(false)
		]
		public ITemplate UnselectedTab
		{
			get { return unselectedTab; }
			set { unselectedTab = value; }
		}
	}
}
