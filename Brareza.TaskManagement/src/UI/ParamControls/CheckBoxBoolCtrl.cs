using System;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.ParamControls
{
    /// <summary>
    /// Edits a boolean task parameter as a check box.
    /// </summary>
    public class CheckBoxBoolCtrl : CheckBox, ITaskParameterEditCtrl
    {
        protected Attribute m_ParamAttribute;

        public CheckBoxBoolCtrl()
        {
            InputAttributes.Add("onclick", "m_basePageDirtyCtrl.setDirty();");
        }

        public virtual object ParameterValue
        {
            get { return Checked; }
            set { Checked = value is bool && (bool)value; }
        }

        public virtual void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            m_ParamAttribute = paramEditAttr;
        }

        public virtual void Validate()
        {
        }
    }
}
