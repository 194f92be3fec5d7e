/*
 * Applies localized strings to the string properties of controls in an ASP.NET page or control at
 * render time, and serves design-time strings from an in-memory dictionary.
 * StringLocalizationBinder stores a collection of bindings and acts once SetRootComponent has
 * hooked the root control's PreRender event. The handler matches each binding to a named child
 * control and its string properties, finds the provider among sibling components by site name, and
 * assigns the string for the current UI culture, HTML-encoding it for Labels.
 * DesignTimeResourceManager and DesignTimeResourceSet answer every request from one
 * StringDictionary regardless of culture. The property setters notify the designer's change
 * service only in design mode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.Web.UI;
using System.Globalization;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using Brareza.SV.Resources;

namespace Brareza.Common.UI.Components
{
	/// <summary>
	/// Summary description for Localizer.
	/// </summary>
    [DesignerAttribute( "Brareza.VSIntegration.Design.StringLocalizationBinderDesigner, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f" ), ]
    [DesignerSerializerAttribute( "Brareza.VSIntegration.Design.StringLocalizationBinderSerializer, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f", typeof(CodeDomSerializer)) ]
    [ToolboxBitmapAttribute( typeof( StringLocalizationBinder ), "StringLocalizationBinder.ico" )]
    [GuidAttribute("6D38FF2A-BBAE-4605-BFB7-9928E0718A8E")]

    public class StringLocalizationBinder : Component
    {
        #region Static

        /// <summary>
        /// The reset value here is the invariant culture, while a new instance starts on the
        /// current UI culture, so a fresh binder normally reports Culture as changed and has it
        /// serialized.
        /// </summary>
        static readonly CultureInfo DefaultCulture = CultureInfo.InvariantCulture;

        #endregion

        #region Constructors

        public StringLocalizationBinder()
        {
            _localizedStringCache = new StringDictionary();
            _currentCulture = CultureInfo.CurrentUICulture;

            // Cached once; the setters index it by the *_PropertyName constants, which must match
            // the real property names or the lookup yields null.
            _propertyCache = TypeDescriptor.GetProperties( this, null, false );
        }

        public StringLocalizationBinder(IContainer container)
            : this()
        {
            // Adding to the container sites the binder, and GetLocalizationServiceProvider reaches
            // sibling components through that site.
            container.Add( this );
        }

        #endregion

        #region Deconstructors

        ~StringLocalizationBinder()
        {
            // Dispose below only unhooks events when disposing is true, so finalization reaches
            // only the base cleanup.
            Dispose( false );
        }

        #endregion

        #region Fields

        public const string Name_PropertyName = "Name";
        /// <summary>
        /// Holds the name of the LocalizationBindings property, not "Bindings", because it is used
        /// to index the descriptor cache.
        /// </summary>
        public const string Bindings_PropertyName = "LocalizationBindings";
        public const string Culture_PropertyName = "Culture";

        private IComponent _rootComponent;
        private string _name;
        /// <summary>
        /// Starts as an empty collection, so PreRender iterates nothing until bindings are added;
        /// the setter can still replace it with null.
        /// </summary>
        private LocalizationBindingCollection _bindings = new LocalizationBindingCollection();
        private PropertyDescriptorCollection _propertyCache;
        private CultureInfo _currentCulture;
        private StringDictionary _localizedStringCache;
        private bool _disposed;

        #endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            // The lock keeps two concurrent Dispose calls from both getting past the _disposed
            // check.
            lock ( this )
            {
                if (disposing && !_disposed)
                {
                    Control rootControl = _rootComponent as Control;
                    if (rootControl != null)
                    {
                        // A new delegate for the same instance method compares equal to the one
                        // added in SetRootComponent, so this removes that subscription.
                        rootControl.PreRender -= new EventHandler( rootControl_PreRender );
                    }

                    _disposed = true;
                }

                base.Dispose (disposing);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Can guard a member against use after Dispose(true) has run, by throwing
        /// ObjectDisposedException.
        /// </summary>
        protected void CheckDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException( "LocalizerDesigner" );
            }
        }

        #endregion

        #region Properties

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        public string Name
        {
            get { return _name; }
            set
            {
                // Null is rejected; an empty string is accepted.
                if (value == null)
                {
                    throw new ArgumentNullException( "value" );
                }
                _name = value;
            }
        }

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        public LocalizationBindingCollection LocalizationBindings
        {
            get
            {
                return _bindings;
            }
            set
            {
                // Reports the pending edit before the field changes, then the old and new
                // collections after; outside design mode both calls do nothing.
                NotifyComponentChanging( _propertyCache[Bindings_PropertyName] );

                LocalizationBindingCollection oldValue = _bindings;
                _bindings = value;

                NotifyComponentChanged( _propertyCache[Bindings_PropertyName], oldValue, value );
            }
        }

        private void ResetBindings()
        {
            // Resets to a fresh empty collection rather than null, and goes through the setter so
            // the design-time notifications fire.
            LocalizationBindings = new LocalizationBindingCollection();
        }

        private bool ShouldSerializeBindings()
        {
            // True only for a non-null collection with at least one binding, so an empty
            // collection is treated like a reset one.
            return LocalizationBindings != null && LocalizationBindings.Count > 0;
        }

        [Category( "Localization" )]
        [Description( "The culture currently being targeted by this StringLocalization." )]
        public CultureInfo Culture
        {
            get { return _currentCulture; }
            set
            {
                NotifyComponentChanging( _propertyCache[Culture_PropertyName] );

                CultureInfo oldValue = _currentCulture;
                _currentCulture = value;

                NotifyComponentChanged( _propertyCache[Culture_PropertyName], oldValue, value );
            }
        }

        private void ResetCulture()
        {
            Culture = DefaultCulture;
        }

        private bool ShouldSerializeCulture()
        {
            // CultureInfo defines no equality operator, so this compares references with
            // CultureInfo.InvariantCulture.
            return Culture != DefaultCulture; 
        }

        public void SetRootComponent( IComponent rootComponent )
        {
            // Both arguments are checked before anything is stored, so a rejected call leaves any
            // earlier root and subscription as they were.
            if (rootComponent == null)
            {
                throw new ArgumentNullException( "rootComponent" );
            }

            Control rootControl = rootComponent as Control;
            if (rootControl == null)
            {
                throw new ArgumentException( string.Format( "The root component must derive from '{0}'.", typeof( Control ).FullName ), "rootComponent" );
            }

            _rootComponent = rootComponent;
            // The bindings are applied only from this PreRender hook, so a binder whose root was
            // never set does nothing at render time.
            rootControl.PreRender += new EventHandler( rootControl_PreRender );
        }

        private void NotifyComponentChanging( MemberDescriptor memberChanging )
        {
            // DesignMode is false when there is no site or the site is not in design mode, so at
            // run time the setters just assign.
            if (DesignMode)
            {
                IComponentChangeService componentChanging = (IComponentChangeService)GetService( typeof( IComponentChangeService ) );
                componentChanging.OnComponentChanging( this, memberChanging );
            }
        }

        private void NotifyComponentChanged( MemberDescriptor memberChanged, object oldValue, object newValue )
        {
            if (DesignMode)
            {
                IComponentChangeService componentChanged = (IComponentChangeService)GetService( typeof( IComponentChangeService ) );
                componentChanged.OnComponentChanged( this, memberChanged, oldValue, newValue );
            }
        }

        private IStringLocalizationService GetLocalizationServiceProvider( string serviceProviderName )
        {
            IStringLocalizationService provider = null;
            // Needs the binder to be sited, since it reaches sibling components through
            // Site.Container.
            foreach ( IComponent component in Site.Container.Components) 
            {
                provider = component as IStringLocalizationService;
                if (provider != null)
                {
                    // The first provider whose site name matches is returned; components that are
                    // not providers are passed over, and null comes back when no name matches.
                    if (component.Site.Name == serviceProviderName)
                    {
                        return provider;
                    }
                }
            }

            return null;
        }
        #endregion

        #region Event handlers

        private void rootControl_PreRender(object sender, EventArgs args)
        {
            if (_bindings != null)
            {
                Control control = _rootComponent as Control;
                // The collection is enumerated by hand, and the finally block below disposes the
                // enumerator as foreach would.
                IEnumerator enumerator = _bindings.GetEnumerator();
                try
                {

                    while (enumerator.MoveNext() )
                    {
                        LocalizationBinding item = (LocalizationBinding)enumerator.Current;
                        // FindControl resolves the name within the root control's naming
                        // container; a binding whose control is not found is skipped.
                        Control boundControl = control.FindControl(item.ComponentName);
                        if (boundControl != null)
                        {
                            // Every string-typed property that the binding's RefersTo accepts
                            // receives the value, so one binding may set more than one property.
                            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(boundControl))
                            {
                                if (property.PropertyType == typeof(string) && item.RefersTo(property))
                                {
                                    // The provider is looked up again for each matching property;
                                    // when no provider has the binding's name, the property keeps
                                    // its current value.
                                    IStringLocalizationService enumeratorSource = GetLocalizationServiceProvider(item.ServiceProviderName );
                                    if (enumeratorSource != null)
                                    {
                                        // Uses the thread's current UI culture, not the Culture
                                        // property.
                                        string localizedString = enumeratorSource[item.LocalizationKey, CultureInfo.CurrentUICulture];

                                        // A Label writes its text to the page without encoding, so
                                        // only Labels get the HTML-encoded string, for example "a
                                        // < b" becomes "a &lt; b"; other controls receive the raw
                                        // string.
                                        if (boundControl is System.Web.UI.WebControls.Label)
                                        {
                                            localizedString = System.Web.HttpUtility.HtmlEncode(localizedString);
                                        }

                                        property.SetValue(boundControl, localizedString);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Explicit call to Dispose of enumerator is required because the enumerator is iered as IEnmerator from an IColllection
                    IDisposable disposeable = enumerator as IDisposable;
                    if (disposeable != null)
                    {
                        disposeable.Dispose();
                    }
                }
            }
        }

        #endregion
    }

    #region DesignTimeResource Managers

    /// <summary>
    /// Resource manager that answers every lookup from an in-memory StringDictionary and ignores
    /// the requested culture.
    /// </summary>
    public class DesignTimeResourceManager : ResourceManagerEx
    {
        private StringDictionary _designTimeResources;

        /// <summary>
        /// Rejects null; the dictionary is held by reference, so later changes to it show up in
        /// lookups.
        /// </summary>
        public DesignTimeResourceManager( StringDictionary designTimeResources )
            : base()
        {
            if (designTimeResources == null )
            {
                throw new ArgumentNullException( "designTimeResources" );
            }
            _designTimeResources = designTimeResources;
        }


        public StringDictionary LocalizedStrings
        {
            get { return _designTimeResources; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException( "value" );
                }
                _designTimeResources = value;
            }
        }

        # region Overrides
        public override System.Resources.ResourceSet GetResourceSet( System.Globalization.CultureInfo culture, bool createIfNotExists, bool tryParents )
        {
            // A new set wrapping the same dictionary is returned on each call; culture,
            // createIfNotExists and tryParents are not consulted.
            return new DesignTimeResourceSet (_designTimeResources );
        }

        public override object GetObject( string name, System.Globalization.CultureInfo culture )
        {
            if (name == null)
            {
                throw new ArgumentNullException( "name" );
            }

            // StringDictionary lookups are case-insensitive, and a missing key yields null rather
            // than an exception.
            return _designTimeResources[name];
        }


        public override string GetString( string name, System.Globalization.CultureInfo culture )
        {
            if (name == null)
            {
                throw new ArgumentNullException( "name" );
            }

            // Same lookup as GetObject; the culture argument plays no part.
            return _designTimeResources[name];
        }

        # endregion
    }

    # region Design Time Support

    /// <summary>
    /// Resource set view over the same dictionary, which DesignTimeResourceManager.GetResourceSet
    /// hands out.
    /// </summary>
    public class DesignTimeResourceSet : System.Resources.ResourceSet
    {
        private StringDictionary _designTimeResources;

        public DesignTimeResourceSet( StringDictionary designTimeResources )
            : base()
        {
            if (designTimeResources == null )
            {
                throw new ArgumentNullException( "designTimeResources" );
            }
            _designTimeResources = designTimeResources;
        }

        # region Overrides
        public override System.Collections.IDictionaryEnumerator GetEnumerator()
        {
            // The entries are copied into a Hashtable because StringDictionary's own enumerator is
            // typed only as IEnumerator; StringDictionary stores keys lower-cased, so the copied
            // keys are lower-case too.
            IDictionary hashTable = new Hashtable();

            foreach ( string key in _designTimeResources.Keys)
            {
                hashTable.Add(key, _designTimeResources[key] );
            }

            return hashTable.GetEnumerator();
        }

        public override object GetObject( string name, bool ignoreCase )
        {
            if (name == null)
            {
                throw new ArgumentNullException( "name" );
            }

            // ignoreCase is not consulted, since StringDictionary lookups are case-insensitive
            // either way.
            return _designTimeResources[name];
        }


        public override string GetString( string name, bool ignoreCase )
        {
            if (name == null)
            {
                throw new ArgumentNullException( "name" );
            }

            return _designTimeResources[name];
        }

        # endregion
    }
    # endregion

    #endregion

}
