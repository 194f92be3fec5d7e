/*
 * Copies values between pairs of named objects on an ASP.NET page, in either direction. Each
 * PropertyBinding names a component and property plus a data source and member, and Load or Save
 * drives the shared Bind loop. Bind resolves both names through FindComponent, then
 * CopyPropertyValue moves the value, converting it with TypeConverters when the types differ. A
 * Page must be set before Load or Save, because every lookup starts from it. The class also acts
 * as a design-time extender whose PropertyBindings property on every extended control is the one
 * shared collection.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Web.UI;

namespace Brareza.Common.UI.Components {
    [
    Obsolete("To be made internal to the platform."),
    Designer("Brareza.VSIntegration.Design.PropertyBinderDesigner, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f"),
    DesignerSerializer("Brareza.VSIntegration.Design.PropertyBinderSerializer, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f", typeof(CodeDomSerializer)),
    ProvideProperty("PropertyBindings", typeof(Control)),
    ]
    public class PropertyBinder : Component, IExtenderProvider {
        private Page _page;
        /// <summary>
        /// Second place FindComponent searches by name. It is set by the IContainer constructor, or
        /// by the Page setter when the class one level above the page's runtime type has a
        /// components field.
        /// </summary>
        private IContainer _pageComponents;
        /// <summary>
        /// Only one collection exists, and it is shared by every extended control.
        /// SetPropertyBindings replaces it wholesale.
        /// </summary>
        private PropertyBindingCollection _bindings = new PropertyBindingCollection();

        public PropertyBinder() {
            Page = null;
        }

        public PropertyBinder(IContainer container) {
            if (container == null) {
                throw new ArgumentNullException("container");
            }
            Page = null;
            _pageComponents = container;
            // Adding the binder to the container also makes this the container that FindComponent
            // searches.
            _pageComponents.Add(this);
        }

        public PropertyBinder(Page page) {
            Page = page;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Page Page {
            get { return _page; }
            set {
                _page = value;
                if (_page != null) {
                    // Try to access the base page container if the Page doesn't have
                    // one already
                    FieldInfo @field = _page.GetType().BaseType
                        .GetField("components", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    // The field is used only if its declared type is an IContainer. Otherwise
                    // _pageComponents keeps its earlier value, so assigning null or such a page
                    // leaves a container from the constructor in place.
                    if (@field != null && typeof(IContainer).IsAssignableFrom(@field.FieldType)) {
                        _pageComponents = (IContainer)@field.GetValue(_page);
                    }
                }
            }
        }
        public PropertyBindingCollection Bindings { get { return _bindings; } }

        /// <summary>
        /// Read direction: each data-side value is written onto its component property.
        /// </summary>
        public void Load() {
            Bind(BindDirection.Read);
        }

        /// <summary>
        /// Write direction: each component property value is pushed back to the data side.
        /// </summary>
        public void Save() {
            Bind(BindDirection.Write);
        }

#pragma warning disable 168
        /// <summary>
        /// Works through the bindings in order and throws on the first one that cannot be resolved
        /// or written. Bindings earlier in the collection have already been copied by then.
        /// </summary>
        private void Bind(BindDirection direction) {
            if (Page == null) {
                throw new InvalidOperationException("Page has not been set.");
            }

            foreach (PropertyBinding binding in Bindings) {
                IComponent component = FindComponent(binding.ComponentName);
                if (component == null) {
                    throw new InvalidOperationException(string.Format("Cannot find a component called '{0}'.", binding.ComponentName));
                }
                PropertyDescriptor componentProperty = TypeDescriptor.GetProperties(component)[binding.PropertyName];
                if (componentProperty == null) {
                    throw new InvalidOperationException(string.Format("Cannot find a property called '{0}' on the component '{1}'.", binding.PropertyName, binding.ComponentName));
                }

                IComponent dataSource = FindComponent(binding.DataSource);
                if (dataSource == null) {
                    throw new InvalidOperationException(string.Format("Cannot find a component called '{0}'.", binding.DataSource));
                }
                // With IsRowSource the member is looked up on the source's row 0, not on the
                // source component itself.
                object dataTarget = binding.IsRowSource ? GetFirstRow(dataSource) : (object)dataSource;
                PropertyDescriptor dataProperty = TypeDescriptor.GetProperties(dataTarget)[binding.DataMember];
                if (dataProperty == null) {
                    throw new InvalidOperationException(string.Format("Cannot find a property called '{0}' on the component '{1}'.", binding.DataMember, binding.DataSource));
                }

                // The side being written must be settable: the component for Read, the data target
                // for Write.
                if (direction == BindDirection.Read) {
                    if (componentProperty.IsReadOnly) {
                        throw new InvalidOperationException(string.Format("Property '{0}' cannot be set as it is read-only.", componentProperty.Name));
                    }
                    CopyPropertyValue(dataTarget, dataProperty, component, componentProperty);
                } else {
                    if (dataProperty.IsReadOnly) {
                        throw new InvalidOperationException(string.Format("Property '{0}' cannot be set as it is read-only.", dataProperty.Name));
                    }
                    CopyPropertyValue(component, componentProperty, dataTarget, dataProperty);
                }
            }
        }
#pragma warning restore 168

        /// <summary>
        /// Lookup order is page controls, then the component container, then a field of that name
        /// on the page's runtime type. The first non-null hit wins.
        /// </summary>
        private IComponent FindComponent(string name) {
            // We can first check whether the control is available
            IComponent control = Page.FindControl(name);
            if (control != null) {
                return control;
            }

            // Note: PageComponents is set either by us when we create our container, or
            // by getting the Component member if it has inherited from a base class.
            // the Page Object's Find method does not search Component types.
            if (_pageComponents != null) {
                control = _pageComponents.Components[name];
                if (control != null) {
                    return control;
                }
            }

            // This final check helps protect against unusual initializations of the page.
            FieldInfo field = Page.GetType().GetField(name,
                         BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // A matching field that currently holds null yields null, which Bind reports as a
            // missing component.
            if (field != null && typeof(IComponent).IsAssignableFrom(field.FieldType)) {
                return (IComponent)field.GetValue(Page);
            }

            return null;
        }

        /// <summary>
        /// Assigns directly when the declared target type accepts the source type, for example int
        /// into object. Otherwise it asks the source converter to convert to the target type, then
        /// the target converter to convert from the source type, and throws NotSupportedException
        /// if neither can.
        /// </summary>
        private void CopyPropertyValue(object sourceObject, PropertyDescriptor sourceProperty,
                                object targetObject, PropertyDescriptor targetProperty) {
            object val = sourceProperty.GetValue(sourceObject);

            // Are we directly assignable?
            if (targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType)) {
                targetProperty.SetValue(targetObject, val);
                return;
            }

            // Do we have convertible types?
            object newVal = null;
            // Example: an int property of 42 into a string property is handled by the int
            // converter, giving "42". A string "42" into an int property falls to the target's int
            // converter, which gives 42.
            TypeConverter converter = sourceProperty.Converter;
            if (!converter.CanConvertTo(targetProperty.PropertyType)) {
                converter = targetProperty.Converter;
                if (!converter.CanConvertFrom(sourceProperty.PropertyType)) {
                    throw new NotSupportedException(string.Format("Cannot convert value of property {0} ({1} to {2}).",
                        sourceProperty.Name, sourceProperty.PropertyType.FullName, targetProperty.PropertyType.FullName));
                }
                newVal = converter.ConvertFrom(val);
            } else {
                newVal = converter.ConvertTo(val, targetProperty.PropertyType);
            }

            // Assign the converted value
            targetProperty.SetValue(targetObject, newVal);
        }

        /// <summary>
        /// Calls the public int indexer (reflected as Item) with index 0. A source with more rows
        /// contributes only its first.
        /// </summary>
        private object GetFirstRow(IComponent rowSource) {
            // Use reflection to access the first row.
            PropertyInfo item = rowSource.GetType().GetProperty("Item", new Type[] { typeof(int) });
            return item.GetValue(rowSource, new object[] { 0 });
        }

        // IExtenderProvider implementation

        public bool CanExtend(object extendee) {
            // Any component can be extended except another PropertyBinder.
            return extendee is IComponent && !(extendee is PropertyBinder);
        }

        [
        Category("Data"),
        ParenthesizePropertyName(true),
        Editor("Brareza.VSIntegration.Design.PropertyBindingsEditor, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f", typeof(System.Drawing.Design.UITypeEditor)),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        ]
        public PropertyBindingCollection GetPropertyBindings(Control control) {
            // The control argument is not consulted, so every control sees the same bindings.
            return _bindings;
        }

        public void SetPropertyBindings(Control control, PropertyBindingCollection bindings) {
            _bindings = bindings;
        }

        /// <summary>
        /// Follows the ShouldSerialize naming convention, telling design-time serialization never
        /// to persist this extender property.
        /// </summary>
        private bool ShouldSerializePropertyBindings() {
            return false;
        }
    }
}
