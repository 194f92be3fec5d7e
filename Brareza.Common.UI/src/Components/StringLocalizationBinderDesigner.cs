/*
 * Designer for a StringLocalizationBinder that adds three context-menu verbs and keeps the
 * component in step with designer edits. Initialize subscribes to the component change service and
 * Dispose(true) unsubscribes. The handler copies a new Name into the component and, when
 * LocalizationBindings changes, writes each bound string into its target property. The verbs scan
 * the root component's container for IStringLocalizationService components and read their keys as
 * "Control.Property": one edits bindings in a dialog, one creates the missing bindings, and one
 * loads values into controls that are already bound. Each verb first requires the active document
 * to be saved.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using EnvDTE;

namespace Brareza.Common.UI.Components
{
    /// <summary>
    /// Design-time helper class for the StringLocalizationBinder
    /// component.
    /// </summary>
    [Guid("3B01C23C-3A22-408d-8DE3-B53D6612DEE6")]
    public class StringLocalizationBinderDesigner
        : ComponentDesigner
    {
        /// <summary>
        /// Created once in the constructor; Verbs wraps this same array in a new collection on
        /// every read, so menu order follows this array.
        /// </summary>
        private DesignerVerb[]  _supportedVerbs;
        
        public StringLocalizationBinderDesigner() : base()
        {
            // Add designer verb menu entries
            _supportedVerbs = new DesignerVerb[] { 
                new DesignerVerb("&Edit localized properties...", new EventHandler(this.OnEditLocalizedPropertiesVerb)), 
                new DesignerVerb("&Bind localized properties from ResX...", new EventHandler(this.OnBindLocalizedPropertiesVerb)), 
                new DesignerVerb("&Load localized properties from ResX...", new EventHandler(this.OnLoadLocalizedPropertiesVerb)) };
        }
        
        #region Dispose
        private bool _disposed;

        /// <summary>
        /// The finalizer passes false, so it never touches the change service; only an explicit
        /// Dispose unsubscribes the handler.
        /// </summary>
        ~StringLocalizationBinderDesigner() 
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing) 
        { 
            lock (this) 
            {
                // The unsubscribe runs at most once because _disposed guards repeat calls, while
                // base.Dispose still runs on every call.
                if (disposing && !_disposed) 
                {
                    // Unsubscribe the component change handler, if any...

                    IComponentChangeService changeService = (IComponentChangeService)
                        GetService(typeof(IComponentChangeService));; 

                    // With no change service available there is nothing to unsubscribe from.
                    if (changeService != null)
                        changeService.ComponentChanged -= new ComponentChangedEventHandler(this.changeService_ComponentChanged);

                    _disposed = true;
                }	

                base.Dispose(disposing); 
            }	
        }
        
        /// <summary>
        /// Throws ObjectDisposedException, named after the runtime type, once Dispose(true) has
        /// run.
        /// </summary>
        protected void CheckDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);
        }

        #endregion

        #region Initialize
        /// <summary>
        /// base.Initialize must run first: it records the component, and both GetComponent and
        /// GetService depend on that component and its site.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            // Always call base class Initialize
            base.Initialize(component);

            //
            // Register event handlers
            //

            IComponentChangeService changeService = (IComponentChangeService)
                GetService(typeof(IComponentChangeService));

            // Initialize needs a host that offers IComponentChangeService; the handler stays
            // attached until Dispose(true) removes it.
            changeService.ComponentChanged += new ComponentChangedEventHandler(
                this.changeService_ComponentChanged);

            // Initialize the Name component property.
            StringLocalizationBinder sloc = GetComponent();
            // Only a null Name is filled in, from the design-time Name property or else the site
            // name through ComponentUtilities; an existing Name, even an empty one, is kept.
            if (sloc.Name == null)
            {
                string componentName = ComponentUtilities.GetComponentName(sloc);
                this.UpdateComponentName(componentName);
            }
        }
        #endregion Initialize

        // This designer exposes its own custom verbs.
        public override DesignerVerbCollection Verbs
        {
            get
            {
                // A fresh collection on each read, built over the same three verbs in the order
                // Edit, Bind, Load.
                return new DesignerVerbCollection(_supportedVerbs);
            }
        }

        #region Private utility methods
        // This method is called by the verbs table to edit the simple
        // localized properties.
        public void OnEditLocalizedPropertiesVerb(object sender, EventArgs args) 
        {
            IDesignerHost 
                designerHost = (IDesignerHost)this.GetService(typeof(IDesignerHost));
            
            IUIService 
                uiService = (IUIService)designerHost.GetService(typeof(IUIService));

            try 
            {
                // CheckDirty returns true when the user declines to save, and the verb then stops
                // without changing anything.
                if (this.CheckDirty("Edit localized properties"))
                    return;

                IDesigner rootDesigner = designerHost.GetDesigner(designerHost.RootComponent);
                // Every IStringLocalizationService in the root's container, copied into an array
                // because the form takes one.
                ICollection serviceProviders = GetLocalizationServiceProviders(rootDesigner);
                IStringLocalizationService[] services = new IStringLocalizationService[serviceProviders.Count];
                serviceProviders.CopyTo(services, 0);

                using (Brareza.Common.UI.UITypeEditors.LocalizationBindingCollectionForm form = 
                   new Brareza.Common.UI.UITypeEditors.LocalizationBindingCollectionForm(rootDesigner, services))
                {
                    // The form starts from the current bindings; they are assigned back only when
                    // the dialog returns OK, so Cancel leaves the component as it was.
                    form.Bindings = GetComponent().LocalizationBindings;
                    
                    if (uiService.ShowDialog(form) == DialogResult.OK) 
                    {
                        GetComponent().LocalizationBindings = form.Bindings;
                    }
                }
            }
            catch (Exception e) 
            {
                // Any exception thrown inside the try is shown as its full text instead of
                // escaping to the designer.
                uiService.ShowError(e.ToString());
            }
        }
        
        public void OnLoadLocalizedPropertiesVerb(object sender, EventArgs args) 
        {
            IDesignerHost designerHost = (IDesignerHost)this.GetService(typeof(IDesignerHost));
            IUIService uiService = (IUIService)designerHost.GetService(typeof(IUIService));

            try 
            {
                if (this.CheckDirty("Load localized properties from ResX"))
                    return;

                IWin32Window owner = uiService.GetDialogOwnerWindow();
                // Answering No ends the verb before any property is touched.
                if (MessageBox.Show(owner, "This will load localized property values for controls which have bindings.\nDo you wish to continue?", "Load localized properties from ResX", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                    return;

                IDesigner rootDesigner = designerHost.GetDesigner(designerHost.RootComponent);
                // The key lookup below calls FindControl on this, so the root component is
                // expected to be a System.Web.UI.Control.
                System.Web.UI.Control root = designerHost.RootComponent as System.Web.UI.Control;

                ArrayList updated = new ArrayList();
                
                StringLocalizationBinder stringLocalizationBinder = GetComponent();
                ICollection serviceProviders = GetLocalizationServiceProviders(rootDesigner);
                
                // For each localization service in our localization binder...
                foreach (IStringLocalizationService stringLocalizationService in serviceProviders)
                {
                    foreach (string key in stringLocalizationService.GetStringDictionary().Keys) 
                    {
                        // Keys must have exactly two dot-separated parts: "lblTitle.Text" gives
                        // control "lblTitle" and property "Text", while "Title" or "a.b.c" is
                        // skipped.
                        string[] parts = key.Split('.');
                        
                        if (parts.Length == 2) 
                        {
                            System.Web.UI.Control control = root.FindControl(parts[0]);
                            
                            if (control != null) 
                            {
                                // Find ignores case, so a key ending in ".text" still matches the
                                // Text property.
                                PropertyDescriptor propertyDescriptor =
                                    TypeDescriptor.GetProperties(control).Find(parts[1], true);
                                    
                                if (propertyDescriptor != null) 
                                {
                                    // Only control and property pairs that already have a binding
                                    // are loaded; keys with no binding are left to the Bind verb.
                                    LocalizationBinding binding = 
                                        stringLocalizationBinder.LocalizationBindings[control, propertyDescriptor];
                                    
                                    if (binding != null) 
                                    {
                                        // The value comes from the service's indexer for the full
                                        // key; when several services hold the same key, they are
                                        // applied in container order and the last one wins.
                                        propertyDescriptor.SetValue(control, stringLocalizationService[key]);
                                        updated.Add(binding.ComponentName + "." + binding.PropertyName);
                                    }
                                }
                            }
                        }
                    }
                }

                if (updated.Count == 0)
                {
                    uiService.ShowMessage("No items were updated.", "Load localized properties from ResX", MessageBoxButtons.OK);
                }
                else 
                {
                    // With two updates the text reads "Updated 2 bindings:", a blank line, then
                    // one tab-indented "Component.Property" line for each.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("Updated {0} bindings:\n\n", updated.Count);
                    foreach (string s in updated)
                    {
                        sb.Append('\t');
                        sb.Append(s);
                        sb.Append('\n');
                    }
                    
                    uiService.ShowMessage(sb.ToString(), "Load localized properties from ResX", MessageBoxButtons.OK);
                }
            }
            catch (Exception e) 
            {
                uiService.ShowError(e.ToString());
            }
        }

        public void OnBindLocalizedPropertiesVerb(object sender, EventArgs args) 
        {
            IDesignerHost designerHost = (IDesignerHost)this.GetService(typeof(IDesignerHost));
            IUIService uiService = (IUIService)designerHost.GetService(typeof(IUIService));
            // Used to announce the new bindings so that the designer host registers the change to
            // LocalizationBindings.
            IComponentChangeService changeService = (IComponentChangeService)designerHost.GetService(typeof(IComponentChangeService));

            try 
            {
                if (this.CheckDirty("Bind localized properties from ResX"))
                    return;

                IWin32Window owner = uiService.GetDialogOwnerWindow();
                if (MessageBox.Show("This will create bindings for controls which are specified in the ResX file, but for which no bindings currently exist.\nDo you wish to continue?", "Bind localized properties from ResX", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                    return;

                IDesigner rootDesigner = designerHost.GetDesigner(designerHost.RootComponent);
                System.Web.UI.Control root = designerHost.RootComponent as System.Web.UI.Control;

                ArrayList updated = new ArrayList();
                
                StringLocalizationBinder stringLocalizationBinder = GetComponent();
                ICollection serviceProviders = GetLocalizationServiceProviders(rootDesigner);
                
                // For each localization service in our localization binder...
                foreach (IStringLocalizationService stringLocalizationService in serviceProviders)
                {
                    // Set after the first binding is added for this service and cleared only when
                    // the next service begins.
                    bool needChange = false;
                    foreach (string key in stringLocalizationService.GetStringDictionary().Keys) 
                    {
                        string[] parts = key.Split('.');
                        
                        if (parts.Length == 2) 
                        {
                            System.Web.UI.Control control = root.FindControl(parts[0]);
                            
                            if (control == null)
                                continue;

                            PropertyDescriptor propertyDescriptor =
                                TypeDescriptor.GetProperties(control).Find(parts[1], true);

                            if (propertyDescriptor != null) 
                            {
                                // An existing binding for this control and property is left
                                // untouched, so running the verb a second time adds nothing.
                                if (stringLocalizationBinder.LocalizationBindings[control, propertyDescriptor] != null) 
                                {
                                    continue;
                                }

                                // Pairs the control's ID and the property's own name with the
                                // service's component name and the full key, for example control
                                // "lblTitle", property "Text", key "lblTitle.Text".
                                LocalizationBinding binding = 
                                    new LocalizationBinding(
                                        control.ID,
                                        propertyDescriptor.Name,
                                        ComponentUtilities.GetComponentName((IComponent)stringLocalizationService),
                                        key);


                                stringLocalizationBinder.LocalizationBindings.Add(binding);
                                updated.Add(binding.ComponentName + "." + binding.PropertyName);
                                needChange = true;
                            }
                        }
                        
                        if (needChange) 
                        {
                            // Raising ComponentChanged for LocalizationBindings also reaches
                            // changeService_ComponentChanged in this designer, which writes the
                            // bound strings into the controls; once needChange is set, this runs
                            // after every later key of the same service.
                            changeService.OnComponentChanged(this.Component, TypeDescriptor.GetProperties(this.Component)["LocalizationBindings"], null, stringLocalizationBinder.LocalizationBindings);
                        }
                    }
                }

                if (updated.Count == 0)
                {
                    // Reached when the services have no usable keys or when every matching pair
                    // was already bound.
                    uiService.ShowMessage("No bindings were updated.", "Bind localized properties from ResX", MessageBoxButtons.OK);
                }
                else 
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("Updated {0} bindings:\n\n", updated.Count);
                    foreach (string s in updated)
                    {
                        sb.Append('\t');
                        sb.Append(s);
                        sb.Append('\n');
                    }
                    
                    uiService.ShowMessage(sb.ToString(), "Bind localized properties from ResX", MessageBoxButtons.OK);
                }
            }
            catch (Exception e) 
            {
                uiService.ShowError(e.ToString());
            }
        }

        /// <summary>
        /// Reacts only to changes on this designer's own component; a null Member, meaning a change
        /// to the whole component, is ignored, as are members other than the two below.
        /// </summary>
        private void changeService_ComponentChanged(object sender, System.ComponentModel.Design.ComponentChangedEventArgs args) 
        {
            if (args.Component == this.Component)
            {
                if (args.Member == null)
                    return;
                
                switch (args.Member.Name)
                {
                    case "Name":
                        string componentName;
                        // A non-string new value becomes null through the as-cast.
                        componentName = args.NewValue as string;
                        UpdateComponentName(componentName);
                        break;
                    case "LocalizationBindings":
                        // Also reached through OnBindLocalizedPropertiesVerb's own change
                        // notification.
                        UpdateControlsFromBindings((LocalizationBindingCollection)args.NewValue);
                        break;
                }
            }
        }
        
        private void UpdateComponentName(string componentName)
        {
            GetComponent().Name = componentName;
        }
        #endregion

        #region Private helpers
        /// <summary>
        /// Null when the designed component is not a StringLocalizationBinder.
        /// </summary>
        private StringLocalizationBinder GetComponent()
        {
            return (Component as StringLocalizationBinder);
        }

        /// <summary>
        /// Returns the localization services in container order; when the container holds none, the
        /// list is empty and the verbs find nothing to do.
        /// </summary>
        private ICollection GetLocalizationServiceProviders(IDesigner rootDesigner) 
        {
            ArrayList arr = new ArrayList();
            
            foreach (IComponent component in rootDesigner.Component.Site.Container.Components) 
            {
                IStringLocalizationService iloc = component as IStringLocalizationService;
                if (iloc != null) 
                {
                    arr.Add(iloc);
                }
            }
            
            return arr;
        }

        /// <summary>
        /// Gathers the Control components that are not themselves localization services.
        /// </summary>
        private ICollection GetControls(IDesigner rootDesigner) 
        {
            ArrayList arr = new ArrayList();
            
            foreach (IComponent component in rootDesigner.Component.Site.Container.Components) 
            {
                if (component is Control && (!(component is IStringLocalizationService))) 
                {
                    arr.Add(component);
                }
            }
            
            return arr;
        }

        /// <summary>
        /// For each binding, looks up the service and the target component by name in the root's
        /// container, reads the string for LocalizationKey and assigns it to PropertyName. A
        /// binding (lblTitle, Text, service "res1", key "lblTitle.Text") sets lblTitle.Text to
        /// res1["lblTitle.Text"]. A missing service, a null string, a missing component or an
        /// unknown property each skip that binding.
        /// </summary>
        private void UpdateControlsFromBindings(LocalizationBindingCollection bindings) 
        {
            IDesignerHost host = (IDesignerHost)this.GetService(typeof(IDesignerHost));
            IContainer cont = host.RootComponent.Site.Container;

            foreach (LocalizationBinding binding in bindings) 
            {
                // Matches by component name, which the Bind verb stores as ServiceProviderName.
                IStringLocalizationService iloc = cont.Components[binding.ServiceProviderName] as IStringLocalizationService;
                
                if (iloc != null) 
                {
                    string text = iloc[binding.LocalizationKey];
                    
                    if (text != null) 
                    {
                        IComponent component = cont.Components[binding.ComponentName];
                        
                        if (component != null) 
                        {
                            PropertyDescriptor site = TypeDescriptor.GetProperties(component)[binding.PropertyName];
                        
                            if (site != null) 
                                site.SetValue(component, text);
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// Returns false when the command may go on, because the active document is already saved
        /// or the user agreed and it was saved, and true when the user declines to save. The saved
        /// state comes from the EnvDTE automation object offered as a host service.
        /// </summary>
        private bool CheckDirty(string messageCaption)
        {
            IDesignerHost host = (IDesignerHost)this.GetService(typeof(IDesignerHost));
            IUIService ui = (IUIService)host.GetService(typeof(IUIService));
            DTE dte = (DTE)host.GetService(typeof(DTE));
            EnvDTE.Document doc = dte.ActiveDocument;

            if (doc.Saved)
                return false;

            IWin32Window owner = ui.GetDialogOwnerWindow();
            DialogResult saveDoc = MessageBox.Show(owner, "The document you are working on must be saved before this command can continue.\n\nSave now?", messageCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

            if (saveDoc == DialogResult.Yes)
            {
                doc.Save(null);
                return false;
            }
            
            return true;
        }
        #endregion
    }
}
