/*
 * A text box that edits an integer task parameter. ParameterValue converts between its text and an
 * int. Validate checks that the text parses and, when the attribute given to
 * InitializeParameterEdit is an IntParamPresentationAttribute, that the value lies within that
 * attribute's range.
 */
using System;
using System.Web.UI.WebControls;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.Exceptions;

namespace Brareza.TaskManagement.UI.ParamControls
{
    [System.Runtime.InteropServices.Guid("18e4e322-31f1-4d7e-8540-ce83b925ae4b")]
    public class IntParamEditCtrl : TextBox, ITaskParameterEditCtrl
    {
        protected Attribute m_ParamAttribute;

        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(IntParamEditCtrl));

        public IntParamEditCtrl()
        {
            // The handler is on the client's change event, so it runs after the user edits the box
            // and commits the value.
            Attributes.Add("onchange", "m_basePageDirtyCtrl.setDirty();");
        }

        public virtual object ParameterValue
        {
            // Any text that int.Parse rejects, such as empty, "abc" or the overflowing
            // "9999999999", reads as 0 instead of throwing. Validate is where such text gets
            // reported.
            get
            {
                try
                {
                    return int.Parse(Text);
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                // The unboxing cast needs a boxed int exactly. Null or another boxed type, such as
                // a long, throws and the text becomes "0".
                try
                {
                    int intValue = (int)value;
                    Text = intValue.ToString();
                }
                catch
                {
                    Text = "0";
                }
            }
        }

        public virtual void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            // Only the attribute is kept, for Validate's range check; the property info is not
            // stored.
            m_ParamAttribute = paramEditAttr;
        }

        public virtual void Validate()
        {
            try
            {
                if (m_ParamAttribute is IntParamPresentationAttribute)
                {
                    int intValue = int.Parse(Text);
                    IntParamPresentationAttribute presentation = m_ParamAttribute as IntParamPresentationAttribute;
                    // The range is inclusive: with MinValue 1 and MaxValue 10, "10" passes and
                    // "11" fails.
                    if (intValue > presentation.MaxValue || intValue < presentation.MinValue)
                    {
                        throw new ParameterValidationException(string.Format(_rm.GetString("intvaluebetween"), presentation.MinValue, presentation.MaxValue, Text));
                    }
                }
                else
                {
                    int.Parse(Text);
                }
            }
            catch (ParameterValidationException)
            {
                // Rethrown unchanged so the range message is not rewrapped by the general catch
                // below.
                throw;
            }
            catch (Exception ex)
            {
                // Parse failures such as bad format, overflow or null text are reported with the
                // "enterint" message, keeping the original exception as the inner one.
                throw new ParameterValidationException(string.Format(_rm.GetString("enterint"), Text), ex);
            }
        }
    }
}
