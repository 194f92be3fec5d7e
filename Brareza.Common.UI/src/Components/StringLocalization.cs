/*
 * Binds string properties of controls under a root control to keys held by localization service
 * components in the same container, and fills them in just before the root control renders.
 * SetRootComponent must be called first: it stores the root and hooks the root's PreRender event.
 * The handler then walks the Bindings array, finds each named child control and property, picks
 * the provider by site name and assigns the string for the current UI culture. The Bindings and
 * Culture setters report edits to the designer's change service only in design mode, and Dispose
 * unhooks the PreRender handler.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;

using System.Resources;

namespace Brareza.Common.UI.Components
{
    /// <summary>
    /// Component used to assist with localized attribute properties of ASP.NET controls.
    /// </summary>
    /// <remarks>
    /// This component has been deprecated. The recommended replacement is the StringLocalizationBinder component.
    /// </remarks>
    [Obsolete( "Use StringLocalizationBinder instead." )]
    [ToolboxBitmapAttribute( typeof( StringLocalization ), "StringLocalization.ico" )]
    [GuidAttribute("9720D536-5F04-488c-88F3-BB5FA92A9950")]

    public class StringLocalization : Component
    {
        /// <summary>
        /// Captured once, when the type is initialized, from the UI culture of the thread that
        /// first touches it; ResetCulture and ShouldSerializeCulture both compare against this one
        /// instance.
        /// </summary>
        static readonly CultureInfo DefaultCulture = CultureInfo.CurrentUICulture;

        public StringLocalization()
        {
            _localizedStringCache = new StringDictionary();
            _currentCulture = CultureInfo.CurrentUICulture;

            // Cached once so each setter can hand the matching descriptor, looked up by property
            // name, to the change notifications.
            _propertyCache = TypeDescriptor.GetProperties( this, null, false );
        }

        public StringLocalization(IContainer container) : this()
        {
            // Adding to the container sites the component, and the PreRender handler relies on
            // that site to reach sibling components through Site.Container.
            container.Add( this );
        }

        /// <summary>
        /// Finalization passes false, and the Dispose override below only unhooks events when
        /// disposing is true, so only the base cleanup runs here.
        /// </summary>
        ~StringLocalization()
        {
			Dispose( false );
        }

        private IComponent _rootComponent;
		private string _name;
		private LocalizationBinding[] _bindings;
        private PropertyDescriptorCollection _propertyCache;
        private CultureInfo _currentCulture;
        private StringDictionary _localizedStringCache;

        private bool _disposed; 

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

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

        [Category( "Localization" )]
        [Description( "The localization bindings between controls and localization service providers." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        [Editor( typeof( Brareza.Common.UI.UITypeEditors.LocalizationBindingEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
        public LocalizationBinding[] Bindings
        {
            get
            {
                return _bindings;
            }
            set
            {
                // Reports the pending edit before the field changes, then the old and new arrays
                // after, so the design surface sees both halves; outside design mode both calls do
                // nothing.
                NotifyComponentChanging( _propertyCache["Bindings"] );

                LocalizationBinding[] oldValue = _bindings;
                _bindings = value;

                NotifyComponentChanged( _propertyCache["Bindings"], oldValue, value );
            }
        }

        private void ResetBindings()
        {
            Bindings = null;
        }

        /// <summary>
        /// Designer serialization finds this method by name: a null array is left out of generated
        /// code, while an empty array is still written.
        /// </summary>
        private bool ShouldSerializeBindings()
        {
            return Bindings != null;
        }

        [Category( "Localization" )]
        [Description( "The culture currently being targeted by this StringLocalization." )]
        public CultureInfo Culture
        {
            get { return _currentCulture; }
            set 
            {
                NotifyComponentChanging( _propertyCache["Culture"] );

                CultureInfo oldValue = _currentCulture;
                _currentCulture = value;

                NotifyComponentChanged( _propertyCache["Culture"], oldValue, value );
            }
        }

        private void ResetCulture()
        {
            Culture = DefaultCulture;
        }

        private bool ShouldSerializeCulture()
        {
            // CultureInfo defines no equality operator, so this is a reference comparison with
            // DefaultCulture; a different instance of the same culture still counts as changed.
            return Culture != DefaultCulture; 
        }

        public void SetRootComponent(IComponent rootComponent)
        {
            // Must run before the page renders, since the PreRender hook added here is the only
            // path that applies the bindings.
            _rootComponent = rootComponent;

			Control rootControl = _rootComponent as Control;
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

        private void rootControl_PreRender(object sender, EventArgs args)
        {
            // Runs on the root control's PreRender; a null Bindings array means there is nothing
            // to apply.
            if (_bindings != null)
            {
                Control control = _rootComponent as Control;
                foreach (LocalizationBinding item in _bindings)
                {
                    // FindControl resolves the name within the root control's naming container; a
                    // binding whose control is not found is skipped.
                    Control boundControl = control.FindControl(item.ComponentName );
                    if (boundControl != null)
                    {
                        // Looks up only the one property the binding names; the indexer returns
                        // null for an unknown name, which skips the binding.
                        PropertyDescriptor property = TypeDescriptor.GetProperties( boundControl, null, false )[item.PropertyName];
                        if (property != null)
                        {
                            // Retrieve the selected localization service provider
                            IStringLocalizationService serviceProvider = null;
                            // Stops at the first IStringLocalizationService component whose site
                            // name equals the binding's provider name.
                            foreach (IComponent component in Site.Container.Components)
                            {
                                serviceProvider = component as IStringLocalizationService;
                                if (serviceProvider != null)
                                {
                                    if( component.Site.Name == item.ServiceProviderName )
                                    {
                                        break;
                                    }
                                }
                            }

                            // If there is such a service provider on the design surface
                            // attempt to retrieve the localized string value for the current UI culture
                            // and assign the retrieved value to the mapped bound property
                            //
                            // NOTE: There is no error handling here if the RM does not contain the
                            // string key or if there is a type mismatch between the referenced property
                            // and the localized string value being retrieved.
                            if (serviceProvider != null)
                            {
                                // The lookup uses the thread's current UI culture, not the Culture
                                // property, and the result is assigned as is, with no conversion
                                // or encoding.
                                string localizedString = serviceProvider[item.LocalizationKey, CultureInfo.CurrentUICulture];
                                property.SetValue(boundControl, localizedString);
                            }
                        }
                    }
                }
            }
        }
    }
}
