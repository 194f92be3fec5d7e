// Keep using deprecated apis incase we ever go back to supporting 
// net4.0 scc, visual studio was refusing to compile the obsolete
// tags when specifying the targeted framework to version 4.0
#pragma warning disable 618

using System;
using System.Resources;
using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI.Attributes;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.UI.Exceptions;

namespace Brareza.TaskManagement.UI.ParamControls
{
	[Guid("1978b43f-8674-43e6-8930-02fd10ed7fb4")]
	public class TextParamEditCtrl : TextBox, ITaskParameterEditCtrl
	{
        /// <summary>
        /// Source of the localized "inbetween" message used by Validate.
        /// </summary>
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TextParamEditCtrl));
        protected TaskPropertyInfo m_info = null;
        /// <summary>
        /// A default instance lets Validate read limits before InitializeParameterEdit replaces it.
        /// </summary>
        protected TextParamPresentationAttribute m_attribute = new TextParamPresentationAttribute();

        public TextParamEditCtrl()
        {

        }

        protected override void  OnInit ( EventArgs e )
        {
            base.OnInit (e);
            // The handlers are attached at Init, so they run on the Load and PreRender of every
            // request.
            PreRender += new EventHandler(TextParamEditCtrl_PreRender);
            Load += new EventHandler(TextParamEditCtrl_Load);
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls ();
        }
        private void TextParamEditCtrl_PreRender(object sender, EventArgs e)
        {
            // Marks the page dirty on the client whenever the text changes.
            this.Attributes.Add("onchange", "m_basePageDirtyCtrl.setDirty();");

        }
        private void TextParamEditCtrl_Load(object sender, EventArgs e)
        {
            // Applies 90% only when no width has been set, so an explicit width wins.
            if(this.Width.IsEmpty)
                this.Width = Unit.Percentage(90);
        }

        protected override void LoadViewState ( object savedState )
        {
            base.LoadViewState (savedState);
        }

        protected override object SaveViewState ()
        {
            return base.SaveViewState ();
        }

        public virtual Object ParameterValue
        {
            get 
            {
                return Text;
            }
            set
            {
                // A non-string value throws InvalidCastException.
                Text = (string)value;
            }
        }

        public virtual void InitializeParameterEdit(
			System.Attribute paramEditAttr,           
			TaskPropertyInfo               info)
        {
            // A null attribute fails the type test as well and throws.
            if(!(paramEditAttr is TextParamPresentationAttribute))
            {
                throw new Exception("Please specify a TextParamPresentationAttribute to use this control");
            }

            m_info = info;
            m_attribute = paramEditAttr as TextParamPresentationAttribute;
        }

        public virtual void Validate()
        {
            string name = m_attribute.Name;
            // Falls back to the property's name when the attribute gives no display name.
            if(null == name)
            {
                name = m_info.Name;
            }

            // min and max feed only the message: values of zero or less mean no bound, so
            // MinLength 3 with MaxLength 0 is reported as 3 and 2147483647.
            int min = 0;
            int max = int.MaxValue;
            if(m_attribute.MinLength > 0)
                min = m_attribute.MinLength;
            if(m_attribute.MaxLength > 0)
                max = m_attribute.MaxLength;

            // The length check runs only when the text box's own MaxLength is positive, and
            // compares the text against the attribute's MinLength and that MaxLength.
            if(MaxLength > 0)
            {
                if(Text.Length < m_attribute.MinLength || Text.Length > MaxLength)
                {
                    throw new ParameterValidationException(String.Format(_rm.GetString("inbetween"), name, min, max));
                }
            }
        }
    }
}
