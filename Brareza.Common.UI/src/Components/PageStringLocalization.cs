/*
 * Supplies a page's localized strings from resource entries whose keys begin with the component's
 * site name plus ".ls.", lowercased. A LoadResources overload must run first, since it sets both
 * the key prefix and the resource manager that the overridden ResourceManager property returns. At
 * run time that manager is built from a type or passed in. At design time it wraps a dictionary of
 * already-filtered strings, which LocalizedStrings can read and replace.
 */
namespace Brareza.Common.UI.Components
{
	using System;
	using System.Globalization;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Resources;
	using System.Web;
	using System.Runtime.InteropServices;
	using System.Drawing.Design;
	using System.ComponentModel.Design.Serialization;
	using System.ComponentModel.Design;

	[
	Guid("D5206F0A-16B6-4b6b-A6F4-D9F17B95ED10"),
	Designer("Brareza.VSIntegration.Design.PageStringLocalizationDesigner, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f"),
	DesignerSerializer("Brareza.VSIntegration.Design.PageStringLocalizationSerializer, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f", typeof(CodeDomSerializer)),
	DefaultProperty("LocalizedStrings")
	]
	public class PageStringLocalization : StringLocalizationBase
	{
		private System.ComponentModel.Container components;
		/// <summary>
		/// Stays null until a LoadResources overload runs, so ResourceManager returns null before
		/// then.
		/// </summary>
		private ResourceManager m_resourceManager = null;
		/// <summary>
		/// Lowercased "&lt;site name&gt;.ls." prefix that FilterResource matches against, so it
		/// must be set before any filtering.
		/// </summary>
		private string m_Prefix;

		[Description("The String Resource Suffix used in .resx files."),
		Category("Localization")]
		public string StringResourceSuffix
		{
			// Fixed suffix, so a component sited as "Header" gets the prefix "header.ls.".
			get { return ".ls."; }
		}

		protected override ResourceManager ResourceManager
		{
			get { return m_resourceManager; }
		}


		public PageStringLocalization()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		[
		DesignOnly(true),
		Category("Localization"),
		Editor("Brareza.VSIntegration.Design.UITypeEditors.StringDictionaryEditor, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f", typeof(UITypeEditor)),
		Description("The localized strings for this page."),
		ParenthesizePropertyName(true),
		DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)
		]
		public StringDictionary LocalizedStrings
		{
			get
			{
				// The cast relies on LoadResources(StringDictionary) having stored a
				// DesignTimeResourceManager; any other stored manager makes it fail.
				if(DesignMode)
					return ((DesignTimeResourceManager)m_resourceManager).LocalizedStrings;
				else
					return GetLocalizedStrings();
			}
			set
			{
				if(DesignMode)
				{
					((DesignTimeResourceManager)m_resourceManager).LocalizedStrings = value;
					Refresh();
				}
				else
					throw new InvalidOperationException("The LocalizedStrings property can only be set at design time.");
			}
		}
        
		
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
		

		#region Methods for localization of pages

		public void LoadResources(Type type)
		{
			if(type == null)
				throw new ArgumentNullException("type");

			// Defaults the culture to the current UI culture.
			LoadResources(type, CultureInfo.CurrentUICulture);
		}

		public void LoadResources(Type type, CultureInfo culture)
		{
			if(type == null)
				throw new ArgumentNullException("type");

			// Needs the component to be sited, because the prefix is built from Site.Name.
			m_Prefix = this.Site.Name + StringResourceSuffix;
			// Lowercases with the invariant culture so the prefix is the same under every culture
			// and matches StringDictionary keys, which it stores in lowercase.
			m_Prefix = m_Prefix.ToLower(CultureInfo.InvariantCulture);

			// Looks up resources by the given type's name and assembly.
			m_resourceManager = new ResourceManager(type);
		}
		
		public void LoadResources(ResourceManager resourceManager)
		{
			if(resourceManager == null)
				throw new ArgumentNullException("resourceManager");

			m_Prefix = this.Site.Name + StringResourceSuffix;
			m_Prefix = m_Prefix.ToLower(CultureInfo.InvariantCulture);

			m_resourceManager = resourceManager;
		}

		public void LoadResources(StringDictionary designTimeResources)
		{
			if(designTimeResources == null)
				throw new ArgumentNullException("designTimeResources");

			m_Prefix = this.Site.Name + StringResourceSuffix;
			m_Prefix = m_Prefix.ToLower(CultureInfo.InvariantCulture);

			StringDictionary localizedResources = new StringDictionary();

			string resourceKey;
			// filter all the keys to only those pertaining to this component
			foreach(string key in designTimeResources.Keys)
			{
				resourceKey = key;
				// The key is copied first because FilterResource rewrites it in place, while the
				// original key is still needed to read the value.
				if(this.FilterResource(ref resourceKey))
				{
					localizedResources.Add(resourceKey, designTimeResources[key]);
				}
			}

			m_resourceManager = new DesignTimeResourceManager(localizedResources);
		}

		protected override bool FilterResource(ref string resourceKey)
		{
			if(resourceKey.StartsWith(m_Prefix))
			{
				// For example, with prefix "header.ls.", the key "header.ls.title" becomes "title"
				// and the method returns true; "footer.ls.title" is left unchanged and the method
				// returns false.
				resourceKey = resourceKey.Substring(m_Prefix.Length);
				return true;
			}

			return false;
		}

		#endregion


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
