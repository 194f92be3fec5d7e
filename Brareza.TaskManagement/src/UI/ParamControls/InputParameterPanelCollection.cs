/*
 * Keeps one InputParameterPanel per job node, keyed by JobNodeGuid, and shows only the panel of
 * the selected node. UpdateFromJob brings the panels in line with a JobInputParameterMap: it
 * removes panels whose node has left the map, refreshes the ones that remain, and creates panels
 * for new nodes whose UseAvailableOutput is set. The GUIDs of created panels are kept in a list
 * held by a PageInstanceCache child. CreateChildControls rebuilds one panel per GUID in that list,
 * using the same ID. InputParameterMap reads the values back, and the PreRender handler writes a
 * script that lists each displayed panel's node GUID and client ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.TaskManagement.UI.ParamControls
{
    [System.Runtime.InteropServices.Guid("6ae56f14-88f2-4717-8560-c9e473b4df4b")]
    public class InputParameterPanelCollection : Panel, INamingContainer
    {
        protected bool m_filterInternalParameters;

        /// <summary>
        /// Maps each node GUID to its panel. Every value is an InputParameterPanel, which the casts
        /// in this class depend on. CreateChildControls, UpdateFromJob and RemoveNodeControl keep
        /// it in step with CachedControlList.
        /// </summary>
        protected Dictionary<JobNodeGuid, WebControl> m_controlMap = new Dictionary<JobNodeGuid, WebControl>();

        [Obsolete("Do not use.  Use CachedControlList property instead.")]
        protected List<JobNodeGuid> m_controlList = new List<JobNodeGuid>();

        /// <summary>
        /// Receives the script text set by the PreRender handler and is added as a child in
        /// CreateChildControls.
        /// </summary>
        protected RawHtmlControl m_script = new RawHtmlControl();

        protected PageInstanceCache m_cache = new PageInstanceCache();

        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(InputParameterPanelCollection));

        public InputParameterPanelCollection(bool filterInternalParameters)
        {
            m_filterInternalParameters = filterInternalParameters;
            CssClass = "AFullWidthRelativeDiv";
        }

        public JobInputParameterMap InputParameterMap
        {
            get
            {
                EnsureChildControls();
                // Builds a new map with one entry per panel. A panel whose ParameterValues is null
                // contributes an empty collection, so no value in the map is null.
                JobInputParameterMap map = new JobInputParameterMap();
                foreach (JobNodeGuid nodeGuid in m_controlMap.Keys)
                {
                    InputParameterPanel panel = (InputParameterPanel)m_controlMap[nodeGuid];
                    ParameterValueCollection values = panel.ParameterValues;
                    if (values != null)
                    {
                        map.Add(nodeGuid, values);
                    }
                    else
                    {
                        map.Add(nodeGuid, new ParameterValueCollection());
                    }
                }
                return map;
            }
        }

        public string ClientSideNodeClick
        {
            get { return string.Format("{0}_nodeSelected", ClientID); }
        }

        /// <summary>
        /// Node GUIDs of the created panels, in creation order, stored in m_cache under the key
        /// "m_controlList". A read with no entry stores a new empty list first, so the result is a
        /// list even when nothing was stored. CreateChildControls rebuilds panels from this list,
        /// so a GUID must be added or removed here whenever a panel is.
        /// </summary>
        protected virtual List<JobNodeGuid> CachedControlList
        {
            get
            {
                EnsureChildControls();
                if (!m_cache.Cache.ContainsKey("m_controlList"))
                {
                    m_cache["m_controlList"] = new List<JobNodeGuid>();
                }
                return (List<JobNodeGuid>)m_cache["m_controlList"];
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Wiring the handler here means the script is built at PreRender and reflects the
            // panels as they stand at that point.
            PreRender += new EventHandler(InputParameterPanelCollection_PreRender);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // The cache is added before the loop below reads CachedControlList from it.
            m_cache.ID = "m_cache";
            Controls.Add(m_cache);
            m_script.ID = "m_script";
            Controls.Add(m_script);
            for (int index = 0; index < CachedControlList.Count; index++)
            {
                JobNodeGuid nodeGuid = new JobNodeGuid(CachedControlList[index].ToString());
                InputParameterPanel panel = new InputParameterPanel(m_filterInternalParameters);
                // The ID follows the same pattern as in UpdateFromJob, so a rebuilt panel gets the
                // ID of the panel first created for that GUID.
                panel.ID = string.Format("InputPanel{0}", GetIDFromGuid(nodeGuid.Guid));
                panel.Enabled = Enabled;
                Controls.Add(panel);
                m_controlMap[nodeGuid] = panel;
            }
        }

        /// <summary>
        /// Turns a GUID into an ID fragment by prefixing "G" and replacing each hyphen with an
        /// underscore. For example, 01234567-89ab-cdef-0123-456789abcdef becomes
        /// G01234567_89ab_cdef_0123_456789abcdef.
        /// </summary>
        protected string GetIDFromGuid(Guid g)
        {
            return "G" + g.ToString().Replace('-', '_');
        }

        public void UpdateFromJob(BaseJobRoot jobDocument, JobInputParameterMap inputMap, JobNodeGuid selectedItemGuid, bool forceResetValues)
        {
            EnsureChildControls();
            // The keys are copied first because RemoveNodeControl removes from m_controlMap, and
            // changing a Dictionary while enumerating it throws.
            List<JobNodeGuid> existingNodes = new List<JobNodeGuid>();
            foreach (JobNodeGuid nodeGuid in m_controlMap.Keys)
            {
                existingNodes.Add(nodeGuid);
            }

            foreach (JobNodeGuid nodeGuid in existingNodes)
            {
                if (!inputMap.ContainsKey(nodeGuid))
                {
                    RemoveNodeControl(nodeGuid);
                }
                else
                {
                    InputParameterPanel panel = (InputParameterPanel)m_controlMap[nodeGuid];
                    ParameterValueCollection values = inputMap[nodeGuid];
                    if (values == null)
                    {
                        values = new ParameterValueCollection();
                    }
                    panel.UpdateFromJob(jobDocument, nodeGuid, values, forceResetValues);
                    // Only the selected node's panel is visible, and only when it reports
                    // ShouldDisplay; every other panel is hidden.
                    panel.RenderVisible = selectedItemGuid == nodeGuid && panel.ShouldDisplay;
                }
            }

            foreach (JobNodeGuid nodeGuid in inputMap.Keys)
            {
                if (!m_controlMap.ContainsKey(nodeGuid))
                {
                    // A node in the map without a panel gets one only when UseAvailableOutput is
                    // set; other nodes stay without a panel. The GUID must resolve to a node,
                    // because its property is read with no null check.
                    IBaseTaskJobNode node = (IBaseTaskJobNode)jobDocument.FindNode(nodeGuid);
                    if (node.UseAvailableOutput)
                    {
                        InputParameterPanel panel = new InputParameterPanel(m_filterInternalParameters);
                        panel.ID = string.Format("InputPanel{0}", GetIDFromGuid(nodeGuid.Guid));
                        panel.Enabled = Enabled;
                        Controls.Add(panel);
                        m_controlMap.Add(nodeGuid, panel);
                        // Recording the GUID lets CreateChildControls recreate this panel with the
                        // same ID.
                        CachedControlList.Add(nodeGuid);
                        ParameterValueCollection values = inputMap[nodeGuid];
                        if (values == null)
                        {
                            values = new ParameterValueCollection();
                        }
                        panel.UpdateFromJob(jobDocument, nodeGuid, values, forceResetValues);
                        panel.RenderVisible = selectedItemGuid == nodeGuid && panel.ShouldDisplay;
                    }
                }
            }
        }

        /// <summary>
        /// The GUID must be in m_controlMap, or the indexer throws. Only the first matching entry
        /// of CachedControlList is removed.
        /// </summary>
        protected void RemoveNodeControl(JobNodeGuid nodeGuid)
        {
            WebControl control = m_controlMap[nodeGuid];
            Controls.Remove(control);
            m_controlMap.Remove(nodeGuid);
            for (int index = 0; index < CachedControlList.Count; index++)
            {
                if (nodeGuid == CachedControlList[index])
                {
                    CachedControlList.RemoveAt(index);
                    return;
                }
            }
        }

        private void InputParameterPanelCollection_PreRender(object sender, EventArgs e)
        {
            // Builds a script array of [node GUID, panel client ID] pairs for panels whose
            // ShouldDisplay is true, for example [ [ 'g1', 'c1' ], [ 'g2', 'c2' ] ]. With no such
            // panel the array is "[  ]". This control's ClientID and the array fill {0} and {1} of
            // the "pagescript_nonlocalized" resource string.
            StringWriter writer = new StringWriter();
            writer.Write("[ ");
            bool first = true;
            foreach (JobNodeGuid nodeGuid in m_controlMap.Keys)
            {
                if (((InputParameterPanel)m_controlMap[nodeGuid]).ShouldDisplay)
                {
                    if (!first)
                    {
                        writer.Write(", ");
                    }
                    first = false;
                    writer.Write("[ '{0}', '{1}' ]", nodeGuid, m_controlMap[nodeGuid].ClientID);
                }
            }
            writer.Write(" ]");
            m_script.Text = string.Format(_rm.GetString("pagescript_nonlocalized"), ClientID, writer.ToString());
        }
    }
}
