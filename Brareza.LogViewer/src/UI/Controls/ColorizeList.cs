using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;


using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Utility;
using Drw = System.Drawing;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Controls
{
    /// <summary>
    /// the colorization list maintains a list of ColorizationSpec entries
    /// used to colorize the log rows according to their content. 
    /// </summary>
    public class ColorizeList : List<ColorizeEntry>
    {
        /// <summary>
        /// Set once any checked entry goes through Add and reset only by Clear. When it is false,
        /// Colorize returns at once without walking the list.
        /// </summary>
        public bool IsColorized;
        /// <summary>
        /// Counts checked entries added through Add. These members hide the List methods rather
        /// than override them, so calls through a List&lt;ColorizeEntry&gt; reference, or through
        /// Insert, AddRange or Remove, leave both fields unchanged.
        /// </summary>
        public int Checked;

        /// <summary>
        /// constructs a instance with capacity creates a empty list
        /// </summary>
        /// <param name="cap">initial capacity</param>
        public ColorizeList(int cap) : base(cap)
        {
        }


        /// <summary>
        /// perform a override of the list.clear behaviour 
        /// by clearing out the property values as well as
        /// the list items
        /// </summary>
        public new void Clear()
        {
            IsColorized = false;
            Checked = 0;
            base.Clear();
        }

        /// <summary>
        /// perform a override of the list.add behaviour
        /// </summary>
        /// <param name="e">the entry to add</param>
        public new void Add(ColorizeEntry e)
        {
            if (e.Checked)
            {
                Checked++;
                IsColorized = true; // one colorized row is enough
            }
            base.Add(e);
        }


        /// <summary>
        /// Colorize... given a logdata row
        /// </summary>
        /// <param name="data">the user data to inspect</param>
        /// <param name="fore">the origin fore color that is to be adjusted</param>
        /// <param name="back">the origin back color that is to be adjusted</param>
        /// <returns>true if either colors was adjusted, false otherwise</returns>
        public bool Colorize(Constructs.LogData data, ref Drw.Color fore, ref Drw.Color back)
        {
            if (!IsColorized)
                return false;
            // List order is priority: the first checked entry that adjusts the colours stops the
            // search, so later entries never apply to that row.
            foreach (ColorizeEntry e in this)
            {
                if (!e.Checked)
                    continue;
                if (e.Colorize(data, ref fore, ref back))
                    return true; // the first matching entry wins
            }
            return false;
        }

        /// <summary>
        /// save the content of the colorization list to the settings
        /// </summary>
        /// <param name="set">the settings access helper instance to put it all there</param>
        /// <param name="dsp">the safe markup name of the publisher</param>
        public void SaveSettings(SettingsAccessHelper set, string dsp)
        {
            XmlNode val = set.ValueNode(dsp, true);
            // RemoveAll drops child nodes and attributes, so entries removed from the list do not
            // survive in the settings.
            val.RemoveAll(); // wipe out any existing settings
            foreach (ColorizeEntry e in this)
            {
                XmlNode n = XmlHelper.AppendChild(val.OwnerDocument, val, "value", string.Empty);
                e.SaveSettings(n);
            }
        }


        #region default values
        /// <summary>
        /// Built-in rules, read only when the settings hold no value nodes.
        /// </summary>
        private static readonly string DefaultColorizationXml =
@"<values>
    <value active='True' col='4' f='False' fore='0000' b='True' back='FEECED'>w3wp</value>
    <value active='True' col='4' f='False' fore='0000' b='True' back='FEFBD4'>aexsvc</value>
    <value active='True' col='4' f='False' fore='0000' b='True' back='BDFDD5'>event</value>
    <value active='True' col='4' f='False' fore='0000' b='True' back='E9EBFD'>aexmetric</value>
    <value active='True' col='3' f='False' fore='0000' b='True' back='C5CFF8'>ctdataload</value>
    <value active='True' col='4' f='False' fore='0000' b='True' back='DBE2FD'>atrshost</value>
</values>";
        #endregion

        /// <summary>
        /// extract the default colorization list from the built-in defaults into an Xml docuement
        /// </summary>
        private static XmlNodeList LoadDefaults()
        {
            try
            {
                XmlDocument x = new XmlDocument();
                x.LoadXml(DefaultColorizationXml);
                // This yields null when the text has no root element; a parse failure also ends in
                // null, through the catch.
                return x.DocumentElement?.SelectNodes("value");
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// load the content of the colorization list from the settings
        /// </summary>
        /// <param name="set">the settings access helper instance to get it from there</param>
        /// <param name="dsp">the safe markup name of the publisher <paramref name="dsp"/></param>
        public void LoadSettings(SettingsAccessHelper set, string dsp)
        {
            // Trailing slashes are trimmed, so "x" and "x/" both read from "x/values".
            XmlNode val = set.ValueNode(dsp.TrimEnd(new char[]{'/'}) + "/values", true);
            // get rid of anything we had there
            Clear();
            // update the individual items
            XmlNodeList nodes = val.SelectNodes("value");
            // A missing or empty saved list falls back to the defaults, so an empty list saved
            // earlier reloads as the built-in rules.
            if (nodes == null || nodes.Count == 0)
                nodes = LoadDefaults();
            // LoadDefaults can return null; the list then stays empty and IsColorized stays false.
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlNode n in nodes)
                {
                    ColorizeEntry ce = ColorizeEntry.LoadSettings(n);
                    Add(ce);
                }
            }
        }
    }
}
