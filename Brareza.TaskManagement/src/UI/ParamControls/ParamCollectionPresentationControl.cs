/*
 * Shows one ParamPresentationControl per input parameter of a task version and collects their
 * values. Update looks up the task and filters its input parameters by required and excluded
 * attribute types. It then drops internal and name-filtered parameters and orders the rest by
 * display order. Finally it removes controls for parameters no longer present, adds controls for
 * new ones and, if asked, resets existing values. OnPreRender stores the parameter list from the
 * last change in a PageInstanceCache child, and CreateChildControls reads it back to rebuild
 * controls with the same IDs. Subclasses hook in through CreateParamControl and OnNewParamControl.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.TaskManagement.UI.ParamControls
{
    [System.Runtime.InteropServices.Guid("957ede06-9d52-487e-bd3c-75f9b52bc2af")]
    public class ParamCollectionPresentationControl : Panel, INamingContainer
    {
        protected bool m_filterInternalParameters;

        /// <summary>
        /// Maps parameter name to its control. Stays null until Update runs or CreateChildControls
        /// finds a cached list.
        /// </summary>
        protected Dictionary<string, ParamPresentationControl> m_paramList;

        /// <summary>
        /// Ordered, filtered parameter list from the last Update that changed the controls;
        /// OnPreRender writes it to m_cache.
        /// </summary>
        protected List<TaskPropertyInfo> m_savedParameterList;

        /// <summary>
        /// Attribute types passed to the task's GetFilteredInputParameters; empty by default.
        /// </summary>
        protected Type[] m_requiredPresentAttributes = new Type[0];

        protected Type[] m_requiredNotPresentAttributes = new Type[0];

        /// <summary>
        /// Substrings: a parameter whose name contains any of them is left out.
        /// </summary>
        protected List<string> m_parameterNameFilter = new List<string>();

        private PageInstanceCache m_cache = new PageInstanceCache();

        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ParamCollectionPresentationControl));

        public ParamCollectionPresentationControl(bool filterInternalParameters)
        {
            CssClass = "TaskInputPropertyContainer";
            m_filterInternalParameters = filterInternalParameters;
        }

        public ParamCollectionPresentationControl(bool filterInternalParameters, Type[] requiredPresentAttributes, Type[] requiredNotPresentAttributes)
        {
            CssClass = "TaskInputPropertyContainer";
            m_filterInternalParameters = filterInternalParameters;
            m_requiredPresentAttributes = requiredPresentAttributes;
            m_requiredNotPresentAttributes = requiredNotPresentAttributes;
        }

        public ParamCollectionPresentationControl(bool filterInternalParameters, Type[] requiredPresentAttributes, Type[] requiredNotPresentAttributes, List<string> parameterNameFilter)
        {
            CssClass = "TaskInputPropertyContainer";
            m_filterInternalParameters = filterInternalParameters;
            m_requiredPresentAttributes = requiredPresentAttributes;
            m_requiredNotPresentAttributes = requiredNotPresentAttributes;
            m_parameterNameFilter = parameterNameFilter;
        }

        public List<string> ParameterNameFilter
        {
            get { return m_parameterNameFilter; }
        }

        protected string SavedParametersSessionVar
        {
            get { return ClientID + "_SavedParameters"; }
        }

        public ParameterValueCollection ParameterValues
        {
            // Reads the values with validation turned on.
            get { return GetParameterValues(true); }
        }

        protected override void CreateChildControls()
        {
            m_cache.ID = "m_cache";
            Controls.Add(m_cache);
            // Reads the list stored by OnPreRender, if there is one; the cache is added to
            // Controls just before this.
            if (m_cache.Cache.ContainsKey("m_savedParameterList"))
            {
                m_savedParameterList = (List<TaskPropertyInfo>)m_cache.Cache["m_savedParameterList"];
            }
            base.CreateChildControls();
            if (m_savedParameterList != null)
            {
                // Controls rebuilt here get only their ID and Enabled, without a TaskPropertyInfo
                // or a value.
                BuildParameterControls(m_savedParameterList);
            }
        }

        /// <summary>
        /// Override point for the control type; both BuildParameterControls and AddParamControl
        /// create their controls through it.
        /// </summary>
        protected virtual ParamPresentationControl CreateParamControl()
        {
            ParamPresentationControl control = new ParamPresentationControl();
            return control;
        }

        /// <summary>
        /// Hook called by AddParamControl after the control is in the tree and has its
        /// TaskPropertyInfo, but before its value is set.
        /// </summary>
        protected virtual void OnNewParamControl(ParamPresentationControl ctrl)
        {
        }

        protected virtual void AddParamControl(TaskPropertyInfo propInfo, ParameterValueCollection parameterValues)
        {
            ParamPresentationControl control = CreateParamControl();
            control.ID = EncodeParamName(propInfo.Name);
            control.Enabled = Enabled;
            // A name already present in m_paramList makes Dictionary.Add throw.
            m_paramList.Add(propInfo.Name, control);
            Controls.Add(control);
            control.TaskPropertyInfo = propInfo;
            OnNewParamControl(control);
            // A name missing from parameterValues leaves the control's value set to null.
            if (parameterValues.ContainsKey(propInfo.Name))
            {
                control.ParameterValue = parameterValues[propInfo.Name];
                return;
            }
            control.ParameterValue = null;
        }

        /// <summary>
        /// Building and adding both take IDs from this helper, so a rebuilt control gets the same
        /// ID as the control it replaces.
        /// </summary>
        protected string EncodeParamName(string name)
        {
            return JavascriptHelper.FixControlName(name);
        }

        protected void BuildParameterControls(List<TaskPropertyInfo> paramList)
        {
            // Replaces any existing map, and the new controls are appended to Controls after any
            // already present.
            m_paramList = new Dictionary<string, ParamPresentationControl>();
            for (int index = 0; index < paramList.Count; index++)
            {
                TaskPropertyInfo propInfo = paramList[index];
                ParamPresentationControl control = CreateParamControl();
                control.ID = EncodeParamName(propInfo.Name);
                control.Enabled = Enabled;
                Controls.Add(control);
                m_paramList.Add(propInfo.Name, control);
            }
        }

        protected bool ShouldFilterParam(TaskPropertyInfo info)
        {
            bool filter = false;
            // With internal filtering on, a name starting with "@" is dropped. Any other name is
            // dropped if it contains one of the name filters; for example, the filter "Pass" drops
            // "UserPassword". An empty string in the filter list matches every name, because
            // IndexOf of an empty string returns 0.
            if (m_filterInternalParameters && info.Name.IndexOf("@") == 0)
            {
                filter = true;
            }
            else
            {
                foreach (string nameFilter in m_parameterNameFilter)
                {
                    if (-1 != info.Name.IndexOf(nameFilter))
                    {
                        filter = true;
                        break;
                    }
                }
            }
            return filter;
        }

        protected List<TaskPropertyInfo> GetFilteredParameterList(TaskPropertyInfoCollection propCollection)
        {
            List<TaskPropertyInfo> result = new List<TaskPropertyInfo>();
            foreach (TaskPropertyInfo propInfo in propCollection.Values)
            {
                if (!ShouldFilterParam(propInfo))
                {
                    bool inserted = false;
                    // Keeps the result ordered by GetDisplayOrder. The scan stops at the first
                    // entry whose order is equal or greater, inserts the new entry there only when
                    // that order is greater, and otherwise appends it. For example, orders 1 and 5
                    // followed by a 3 give 1, 3, 5.
                    for (int index = 0; index < result.Count; index++)
                    {
                        if (result[index].GetDisplayOrder() == propInfo.GetDisplayOrder())
                        {
                            break;
                        }
                        if (result[index].GetDisplayOrder() > propInfo.GetDisplayOrder())
                        {
                            result.Insert(index, propInfo);
                            inserted = true;
                            break;
                        }
                    }
                    if (!inserted)
                    {
                        result.Add(propInfo);
                    }
                }
            }
            return result;
        }

        public void Update(TaskVersionGuid taskVersionGuid, ParameterValueCollection parameterValues, bool forceResetValues)
        {
            EnsureChildControls();
            bool changed = false;
            // The version GUID must resolve to a BaseTask, or the cast throws.
            BaseTask task = (BaseTask)VersionItem.GetVersion(taskVersionGuid);
            List<TaskPropertyInfo> parameters = GetFilteredParameterList(task.GetFilteredInputParameters(m_requiredPresentAttributes, m_requiredNotPresentAttributes));
            if (m_paramList != null)
            {
                // The keys are copied so entries can be removed from m_paramList during the loop.
                Dictionary<string, ParamPresentationControl> existing = new Dictionary<string, ParamPresentationControl>();
                foreach (string name in m_paramList.Keys)
                {
                    existing.Add(name, m_paramList[name]);
                }
                foreach (string name in existing.Keys)
                {
                    bool found = false;
                    foreach (TaskPropertyInfo propInfo in parameters)
                    {
                        // Names are matched with string.Compare's default comparison, which is
                        // culture-based and case-sensitive.
                        if (string.Compare(propInfo.Name, name) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (m_paramList.ContainsKey(name))
                        {
                            Controls.Remove(m_paramList[name]);
                            m_paramList.Remove(name);
                        }
                        changed = true;
                    }
                }
            }
            else
            {
                m_paramList = new Dictionary<string, ParamPresentationControl>();
            }

            // A new parameter gets a control with its value. An existing control keeps its value
            // unless forceResetValues is set, in which case it is reassigned from parameterValues,
            // or to null if the name is missing.
            foreach (TaskPropertyInfo propInfo in parameters)
            {
                if (!m_paramList.ContainsKey(propInfo.Name))
                {
                    AddParamControl(propInfo, parameterValues);
                    changed = true;
                }
                else if (forceResetValues)
                {
                    ParamPresentationControl control = m_paramList[propInfo.Name];
                    if (parameterValues.ContainsKey(propInfo.Name))
                    {
                        control.ParameterValue = parameterValues[propInfo.Name];
                    }
                    else
                    {
                        control.ParameterValue = null;
                    }
                }
            }

            // The saved list is replaced only when a control was removed or added.
            if (changed)
            {
                m_savedParameterList = parameters;
            }
        }

        /// <summary>
        /// Returns one entry per control, keyed by parameter name, or an empty collection when
        /// there are no controls; each control's GetParameterValue decides what validate does.
        /// </summary>
        public ParameterValueCollection GetParameterValues(bool validate)
        {
            EnsureChildControls();
            ParameterValueCollection values = new ParameterValueCollection();
            if (m_paramList != null)
            {
                foreach (string name in m_paramList.Keys)
                {
                    ParamPresentationControl control = m_paramList[name];
                    values.Add(name, control.GetParameterValue(validate));
                }
            }
            return values;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Makes sure the controls, including those rebuilt from the cache, exist by the Load
            // phase.
            EnsureChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Storing the list at PreRender means it includes any changes Update made earlier in
            // the request.
            m_cache.Cache["m_savedParameterList"] = m_savedParameterList;
            if (m_paramList != null)
            {
                foreach (ParamPresentationControl control in m_paramList.Values)
                {
                    // Enabled is applied again because it may have changed after the controls were
                    // created.
                    control.Enabled = Enabled;
                }
            }
        }
    }
}
