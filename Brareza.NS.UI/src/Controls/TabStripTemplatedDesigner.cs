using System;
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
    [Obsolete("Please use the tab containers available in Brareza.WebControls.")]
    public class TabStripTemplatedDesigner : System.Web.UI.Design.TemplatedControlDesigner
    {
        #region Public Methods
        /// <summary>
        /// Returns placeholder markup to be displayed on the designer surface,
        /// showing the number of tabs in the collection.
        /// </summary>
        /// <returns>The design-time markup that the designer displays.</returns>
        public override string GetDesignTimeHtml()
        {
            // The design surface shows only the tab count, for example "Tabs: 3".
            TabStripCtrl tabstrip = (TabStripCtrl)Component;
            return CreatePlaceHolderDesignTimeHtml("Tabs: " + tabstrip.Tabs.Count);
        }

        /// <summary>
        /// Obtains the template content for a control template.
        /// </summary>
        /// <param name="frame">An ITemplateEditingFrame that the designer uses to host the template.</param>
        /// <param name="templateName">The name of the template to modify.</param>
        /// <param name="allowEditing">true to allow the modification of the template; otherwise, false.</param>
        /// <returns>The control template, as a string.</returns>
        [Obsolete("Please use the tab containers available in Brareza.WebControls.")]
        public override string GetTemplateContent(System.Web.UI.Design.ITemplateEditingFrame frame, string templateName, out bool allowEditing)
        {
            TabStripCtrl tabstrip = (TabStripCtrl)Component;

            ITemplate template;
            // Template names are compared trimmed and lower-cased. They must match the names
            // listed in CreateTemplateEditingFrame. Any other name throws.
            if (templateName.Trim().ToLower() == "tabunselectedtemplate")
                template = tabstrip.Templates.UnselectedTab;
            else if (templateName.Trim().ToLower() == "tabselectedtemplate")
                template = tabstrip.Templates.SelectedTab;
            else
                throw new ArgumentException("Unknown template", "templateName");

            // Editing is always allowed. A template that has not been set is shown as an empty
            // string, not null.
            allowEditing = true;
            if (template != null)
                return this.GetTextFromTemplate(template);
            else
                return "";
        }

        /// <summary>
        /// Stores a control template.
        /// </summary>
        /// <param name="frame">An ITemplateEditingFrame that the designer uses to host the template.</param>
        /// <param name="templateName">The name of the template to modify.</param>
        /// <param name="templateContent">The control template, as a string.</param>
        [Obsolete("Please use the tab containers available in Brareza.WebControls.")]
        public override void SetTemplateContent(System.Web.UI.Design.ITemplateEditingFrame frame, string templateName, string templateContent)
        {
            TabStripCtrl tabstrip = (TabStripCtrl)this.Component;

            // Content is trimmed before it is parsed, so surrounding whitespace from the editor is
            // not stored in the template.
            ITemplate template = this.GetTemplateFromText(templateContent.Trim());

            if (templateName.Trim().ToLower() == "tabunselectedtemplate")
                tabstrip.Templates.UnselectedTab = template;
            else if (templateName.Trim().ToLower() == "tabselectedtemplate")
                tabstrip.Templates.SelectedTab = template;
            else
                throw new ArgumentException("Unknown template", "templateName");
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Creates an ITemplateEditingFrame that contains a series of related templates that can be
        /// edited together in a designer.
        /// </summary>
        /// <param name="verb">The designer verb that the designer uses to create a frame.</param>
        /// <returns>An ITemplateEditingFrame that supports the editing of control templates.</returns>
        [Obsolete("Please use the tab containers available in Brareza.WebControls.")]
        protected override System.Web.UI.Design.ITemplateEditingFrame CreateTemplateEditingFrame(System.Web.UI.Design.TemplateEditingVerb verb)
        {
            // EditTabTemplatesCommand is the only verb that is recognised. Its text selects the
            // two tab templates, and any other verb throws.
            string[] templateNames = new string[] {};
            if (verb.Text == EditTabTemplatesCommand)
                templateNames = new string[] { "TabUnselectedTemplate", "TabSelectedTemplate" };
            else
                throw new ArgumentException("Invalid or unknown verb", "verb");

            System.Web.UI.Design.ITemplateEditingService templateEditingService = (System.Web.UI.Design.ITemplateEditingService)GetService(typeof(System.Web.UI.Design.ITemplateEditingService));
            // The verb text also serves as the frame name shown in the designer.
            System.Web.UI.Design.ITemplateEditingFrame frame = templateEditingService.CreateFrame(this, verb.Text, templateNames);

            return frame;
        }

        /// <summary>
        /// Gets the list of the designer verbs that are supported by the control.
        /// </summary>
        /// <returns>The collection of TemplateEditingVerb objects.</returns>
        [Obsolete("Please use the tab containers available in Brareza.WebControls.")]
        protected override System.Web.UI.Design.TemplateEditingVerb[] GetCachedTemplateEditingVerbs()
        {
            // There is a single verb at index 0, and it must carry the same text that
            // CreateTemplateEditingFrame checks for.
            System.Web.UI.Design.TemplateEditingVerb[] verbs = new System.Web.UI.Design.TemplateEditingVerb[] {
				new System.Web.UI.Design.TemplateEditingVerb(EditTabTemplatesCommand, 0, this)};

            return verbs;
        }

        /// <summary>
        /// Returns content to be displayed on the designer surface for an empty control.
        /// </summary>
        /// <returns>The design-time markup that the designer displays for an empty control.</returns>
        protected override string GetEmptyDesignTimeHtml()
        {
            return CreatePlaceHolderDesignTimeHtml();
        }

        /// <summary>
        /// Returns content to display on a designer surface when an exception is thrown while the control renders.
        /// </summary>
        /// <param name="e">The exception that is thrown while the control renders.</param>
        /// <returns>The design-time markup that the designer displays.</returns>
        protected override string GetErrorDesignTimeHtml(Exception e)
        {
            return CreatePlaceHolderDesignTimeHtml("Error rendering control: " + e.Message);
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// This text is shared by the verb and the frame, so changing it changes both.
        /// </summary>
        private const string EditTabTemplatesCommand = "Tab Templates";
        #endregion
    }
}
