using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Resources;
using System.Reflection;
using System.Text.RegularExpressions;

using Brareza.NS.Logging;

using Brareza.Common;
using Brareza.WebControls;
using Brareza.WebControls.Secure;

using Brareza.Profiling.CodeProfiling;
using WizardStep = Brareza.WebControls.WizardStep;
using ResourceManager = System.Resources.ResourceManager;

namespace Brareza.NS.UI.Helpers 
{
	/// <summary>
	/// This is an interface to assist localization of web apps.
	/// </summary>
	public abstract class LocalizationHelper 
	{
        #region List Controls
        /// <summary>
        ///  This is used to populate the drop down list with localized
        /// strings.
        /// </summary>
        /// <param name="oCtl">The drop down list control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeDropDownList(ListControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate each item in the DDList
            //--------------
            string sLocalized;
            // Only try if there's something there.
            if (oCtl.Items.Count > 0)
            {
                // for each list item, try to resolve the string.
                // Added a new lookup key using ID+Value. ID is used to key the whole list, and then
                // Value for each item
                foreach (ListItem oItem in oCtl.Items)
                {
                    // Lookup order is ID plus Value, then prefix plus Value, then ID plus Text,
                    // then prefix plus Text; the first non-empty entry wins. With prefix WC_, ID
                    // lst and Value 1, the first key is WC_lst_1.
                    sLocalized = ChooseString(
                        oResMgr.GetString(sPrefix + oCtl.ID + "_" + oItem.Value),
                        oResMgr.GetString(sPrefix + "_" + oItem.Value),
                        oResMgr.GetString(sPrefix + oCtl.ID + "_" + oItem.Text),
                        oResMgr.GetString(sPrefix + "_" + oItem.Text));
                    // When no resource is found, the item keeps the text set in markup.
                    if (!string.IsNullOrEmpty(sLocalized))
                    {
                        oItem.Text = sLocalized;
                    }
                }
            }
            // The tooltip key uses a dot, as in lst.ToolTip, unlike the underscore used for item
            // keys.
            sLocalized = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sLocalized))
            {
                // Runs of whitespace, including line breaks from the resource file, collapse to
                // single spaces so the tooltip shows on one line.
                oCtl.ToolTip = Regex.Replace(sLocalized, @"\s+", " ");
            }
        }
        #endregion List Controls

        #region CheckBox List
        /// <summary>
        ///  This is used to populate the check box list list with localized
        /// strings.
        /// </summary>
        /// <param name="oCtl">The check box list control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeCheckBoxList(ListControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate each item in the checkbox list
            //--------------
            // Only try if there's something there.
            if (oCtl.Items.Count > 0)
            {
                // for each list item, try to resolve the string.
                string sLocalized;
                foreach (ListItem oItem in oCtl.Items)
                {
                    // Only the prefixed ID plus Text key is tried. Since Text is replaced on
                    // success, a second pass on the same control looks up the already localized
                    // text.
                    sLocalized = oResMgr.GetString(sPrefix + oCtl.ID + "_" + oItem.Text);
                    if (!string.IsNullOrEmpty(sLocalized))
                    {
                        oItem.Text = sLocalized;
                        //-- Apply a shortcut key that is the first letter of the first underlined character in the label (if any)
                        oItem.Attributes["ACCESSKEY"] = UIUtilities.GetAccessKey(sLocalized);
                    }
                }
            }
        }
        #endregion CheckBox List

        #region RadioButtonList
        /// <summary>
        ///  This is used to populate the radio button list with localized
        /// strings.
        /// </summary>
        /// <param name="oCtl">The radio button list control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeRadioButtonList(ListControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //-------------
            // Populate each item in the radiobutton list
            //-------------
            // Only try if there's something there.
            if (oCtl.Items.Count > 0)
            {
                // for each list item, try to resolve the string.
                string sLocalized;
                foreach (ListItem oItem in oCtl.Items)
                {
                    // Same single key as for check box lists; once Text has been replaced, running
                    // this again will not find the original key.
                    sLocalized = oResMgr.GetString(sPrefix + oCtl.ID + "_" + oItem.Text);
                    if (!string.IsNullOrEmpty(sLocalized))
                    {
                        oItem.Text = sLocalized;
                        //-- Apply a shortcut key that is the first letter of the first underlined character in the label (if any).
                        //-- Note that the 'ACCESSKEY' attribute (that is applied to the multi-choice HTML INPUT element) will not 
                        //-- handle RadioButtonList controls correctly since there is only one INPUT in the collection.
                        oItem.Attributes["ACCESSKEY"] = UIUtilities.GetAccessKey(sLocalized);
                    }
                }
            }
        }
        #endregion RadioButtonList

        /// <summary>
        /// Localizes all the items of the <see cref="Brareza.WebControls.ButtonListControl"/>.
        /// </summary>
        public static void LocalizeButtonListControl(ButtonListControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }

            //--------------
            // Populate each button in the ButtonListControl
            //--------------
            // Only try if there's something there.
            if (oCtl.Buttons.Count > 0)
            {
                // for each list item, try to resolve the string.
                string sId, sLocalized;
                foreach (ButtonState oButtonState in oCtl.Buttons)
                {
                    // A null button ID becomes empty so the keys still concatenate. The last
                    // fallback then looks up an empty resource name.
                    sId = (oButtonState.ID == null) ? "" : oButtonState.ID;

                    // Four keys are tried, from most to least specific: prefix plus list ID, list
                    // ID, prefix alone, bare button ID.
                    sLocalized = ChooseString(
                        oResMgr.GetString(sPrefix + oCtl.ID + "_" + sId),
                        oResMgr.GetString(oCtl.ID + "_" + sId),
                        oResMgr.GetString(sPrefix + "_" + sId),
                        oResMgr.GetString(sId));

                    if (!string.IsNullOrEmpty(sLocalized))
                    {
                        // Apply a shortcut key that is the first letter of the first underlined character in the label (if any).
                        // If we have a character that is prefixed with <u> assume that this should be the accesskey character.
                        oButtonState.AccessKey = UIUtilities.GetAccessKey(sLocalized);

                        // Remove all <u> and </u> (case insensitive) markup since this tend to break the rendering of the <button> elements.
                        sLocalized = Regex.Replace(sLocalized, @"<u>", "", RegexOptions.IgnoreCase);
                        // Both tags are stripped case-insensitively so that every form of the
                        // underline markup is removed.
                        sLocalized = Regex.Replace(sLocalized, @"</u>", "", RegexOptions.IgnoreCase);
                        oButtonState.Text = sLocalized;
                    }
                }
            }
        }

        #region Html Controls
        /// <summary>
        ///  This is used to populate a <span> generic control with localized
        ///  HTML.  Since the <span> may have HTML entities already prepended in the .aspx
        ///  page, those formats are preserved, and the rest of the tag is inserted.
        /// </summary>
        /// <param name="oCtl">The generic control (<span>, <div>, etc) </param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name</param>
        public static void LocalizeHtmlGenericControl(HtmlContainerControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //---------------
            // Populate the control with exactly one HTML string.
            //---------------
            string sLocalized = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sLocalized))
            {
                // The resource text goes in as raw HTML, so any markup in the resource file is
                // rendered as markup.
                oCtl.InnerHtml = sLocalized;
                // The access key is set on every match, even when the text has no underlined
                // character.
                oCtl.Attributes["ACCESSKEY"] = UIUtilities.GetAccessKey(sLocalized);
            }
        }
        #endregion Html Controls

        /// <summary>
        /// This is used to populate the label with localized strings.
        /// </summary>
        /// <param name="oCtl">The label control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeLabel(Label oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the label with text.
            //--------------
            string sValue = GetString(oCtl.ID + ".Text", oResMgr, sPrefix);
            // The ID plus .Text key wins over the plain control ID lookup.
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = GetString(oCtl, oResMgr, sPrefix);
            }
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
                //-- Apply a shortcut key that is the first letter of the first underlined character in the label (if any).
                oCtl.AccessKey = UIUtilities.GetAccessKey(sValue);
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }
        }

        /// <summary>
        /// This is used to populate the label with localized strings.
        /// </summary>
        /// <param name="oCtl">The label control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeLabelControl(Label oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the label with text.
            //--------------
            string sValue = GetString(oCtl.ID + ".Text", oResMgr, sPrefix);
            // Same as LocalizeLabel: the .Text key is tried first, then the control ID keys.
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = GetString(oCtl, oResMgr, sPrefix);
            }
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
                //-- Apply a shortcut key that is the first letter of the first underlined character in the label (if any).
                oCtl.AccessKey = UIUtilities.GetAccessKey(sValue);
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }
        }

        /// <summary>
        /// This is used to populate the button with localized strings.
        /// </summary>
        /// <param name="oCtl">The Button control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeButton(Button oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the button with text.
            //--------------
            string sValue = GetString(oCtl.ID + ".Text", oResMgr, sPrefix);
            if (string.IsNullOrEmpty(sValue))
            {
                // Buttons get text and a tooltip but no access key.
                sValue = GetString(oCtl, oResMgr, sPrefix);
            }
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }
        }

        /// <summary>
        /// This is used to populate the text of ToolbarButtonControls
        /// </summary>
        /// <param name="oCtl">The <see cref="ToolbarButtonControl"/>></param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeToolbarButtonControl(ToolbarButtonControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the toolbar button with text.
            //--------------
            string sValue = GetString(oCtl.ID + ".Text", oResMgr, sPrefix);
            // The .Text key is tried first, then the control ID lookups.
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = GetString(oCtl, oResMgr, sPrefix);
            }
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }
        }


        /// <summary>
        ///  This is used to populate a <span> generic control with localized
        ///  HTML.  Since the <span> may have HTML entities already prepended in the .aspx
        ///  page, those formats are preserved, and the rest of the tag is inserted.
        /// </summary>
        /// <param name="oCtl">The generic control (<span>, <div>, etc) </param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name</param>
        public static void LocalizeHtmlContainerControl(HtmlContainerControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the container with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                // InnerText HTML-encodes the value, unlike LocalizeHtmlGenericControl, which
                // writes InnerHtml.
                oCtl.InnerText = sValue;
            }
        }

        /// <summary>
        /// This is used to populate the checkbox with localized strings.
        /// </summary>
        /// <param name="oCtl">The checkbox control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeCheckBox(CheckBox oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the checkbox with text.
            //--------------
            string sValue = GetString(oCtl.ID + ".Text", oResMgr, sPrefix);
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = GetString(oCtl, oResMgr, sPrefix);
            }
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
                //-- Apply a shortcut key that is the first letter of the first underlined character in the label (if any).
                oCtl.AccessKey = UIUtilities.GetAccessKey(sValue);
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }
        }

        /// <summary>
        /// This is used to populate the radio button with localized strings.
        /// </summary>
        /// <param name="oCtl">The radio button control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeRadioButton(CheckBox oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the radio button with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            // Unlike LocalizeCheckBox, there is no .Text key lookup here; only the control ID keys
            // are used.
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
                //-- Apply a shortcut key that is the first letter of the first underlined character in the label (if any).
                oCtl.AccessKey = UIUtilities.GetAccessKey(sValue);
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }
        }

        /// <summary>
        /// This is used to populate the text box with localized strings.
        /// </summary>
        /// <param name="oCtl">The text box control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeTextBox(TextBox oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the textbox with text if defined and an initial value exists.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            // Text is replaced only when the box already has text from markup, so empty boxes stay
            // empty.
            if (!string.IsNullOrEmpty(sValue) && !String.IsNullOrEmpty(oCtl.Text))
            {
                oCtl.Text = sValue;
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }

        }

        /// <summary>
        /// This is used to populate the hyperlink with localized strings.
        /// </summary>
        /// <param name="oCtl">The hyperlink control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeHyperLink(HyperLink oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the hyperlink with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
            }
        }

        /// <summary>
        /// This is used to populate the image with localized strings.
        /// </summary>
        /// <param name="oCtl">The image control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeImage(Image oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the image with alt text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.AlternateText = sValue;
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }

        }

        /// <summary>
        /// This is used to populate the Link Button with localized strings.
        /// </summary>
        /// <param name="oCtl">The Link Button control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeLinkButton(LinkButton oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the link button with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
            }
        }

        /// <summary>
        /// This is used to populate the table cell with localized strings.
        /// </summary>
        /// <param name="oCtl">The TableCell control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeTableCell(TableCell oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the table cell with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
            }
        }

        /// <summary>
        /// This is used to populate the BaseValidator with localized strings.
        /// </summary>
        /// <param name="oCtl">The Validator control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeBaseValidator(BaseValidator oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //-------------
            // Populate the validator with its error message.
            //-------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ErrorMessage = sValue;
            }
        }


        //-- Html Controls ----------------------------------------------
        /// <summary>
        /// This is used to populate the HTML form controls with localized strings.
        /// </summary>
        /// <param name="oCtl">The HtmlInputControl control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeHtmlInputControl(HtmlInputControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the input with text.
            //--------------
            string sValue = GetString(oCtl.ID + ".Value", oResMgr, sPrefix);
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = GetString(oCtl, oResMgr, sPrefix);
            }
            // As with text boxes, only an input that already has a value gets localized.
            if (!string.IsNullOrEmpty(sValue) && !string.IsNullOrEmpty(oCtl.Value))
            {
                // Only clickable input types get an access key and have underline tags removed.
                // Other types keep the text unchanged.
                if (string.Compare(oCtl.Type, "button", StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(oCtl.Type, "submit", StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(oCtl.Type, "reset", StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(oCtl.Type, "radio", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    //-- Apply a shortcut key that is the first letter of the first underlined character in the label (if any).
                    oCtl.Attributes["accesskey"] = UIUtilities.GetAccessKey(sValue);

                    // Remove all <u> and </u> (case insensitive) markup since this tend to break the rendering of the <button> elements.
                    sValue = Regex.Replace(sValue, @"<u>", "", RegexOptions.IgnoreCase);
                    sValue = Regex.Replace(sValue, @"</u>", "", RegexOptions.IgnoreCase);

                }
                //-- Apply the localized value of the control.
                oCtl.Value = sValue;
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                // HtmlInputControl has no ToolTip property, so the tooltip is written to the title
                // attribute.
                oCtl.Attributes["title"] = Regex.Replace(sValue, @"\s+", " ");
            }

        }

        /// <summary>
        /// This is used to populate the HTML hidden controls with localized strings.
        /// </summary>
        /// <param name="oCtl">The HtmlInputControl control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeHtmlInputHidden(HtmlInputControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the hidden with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            // Unlike visible inputs, a hidden input's value is set even when it starts out empty.
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Value = sValue;
            }
        }

        /// <summary>
        /// This is used to populate the HTML image controls with localized strings.
        /// </summary>
        /// <param name="oCtl">The HtmlImage control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeHtmlImage(HtmlImage oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the image with alt text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Alt = sValue;
            }
        }

        //-- WebControls ------------------------------------------------
        /// <summary>
        /// Localize the text of the section heading. 
        /// </summary>
        /// <param name="oCtl">Control itself</param>
        /// <param name="oResMgr">current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeSectionHeadingControl(SectionHeadingControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the SectionHeadingControl with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
            }
        }

        /// <summary>
        /// Localizes the ExpandableSectionControl.
        /// </summary>
        /// <param name="oCtl">Control itself.</param>
        /// <param name="oResMgr">current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeExpandableSectionControl(ExpandableSectionControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the control with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.HeaderText = sValue;
            }
            //--------------
            // Apply endline trimming to tool tip.
            //--------------
            sValue = GetString(oCtl.ID + ".ToolTip", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.ToolTip = Regex.Replace(sValue, @"\s+", " ");
            }
        }

        /// <summary>
        /// Localizes the GridControl
        /// </summary>
        /// <param name="oCtl">Control itself.</param>
        /// <param name="oResMgr">current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeGridControl(GridControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate each visible column in the Grid with Heading Text.
            //--------------
            // for each column grid , try to resolve the string.
            string sField, sValue;
            foreach (GridControlColumn oColumn in oCtl.GridControlColumns)
            {
                if (oColumn.Visible)
                {
                    //-- Apply caption localization.
                    sField = oColumn.DataField;
                    // Resource keys come from the column DataField joined with underscores, for
                    // example WC_grid_Name, then grid_Name, WC__Name and Name.
                    sValue = ChooseString(
                        oResMgr.GetString(sPrefix + oCtl.ID + "_" + sField),
                        oResMgr.GetString(oCtl.ID + "_" + sField),
                        oResMgr.GetString(sPrefix + "_" + sField),
                        oResMgr.GetString(sField)
                    );
                    // Must EXPLICITLY check if the column Heading already has text.
                    if (string.IsNullOrEmpty(sValue) && string.IsNullOrEmpty(oColumn.HeadingText))
                    {
                        // If neither a resource nor existing heading text is found, the raw field
                        // name is used so the column never shows a blank heading.
                        sValue = sField;
                    }
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        oColumn.HeadingText = sValue;
                    }
                }
            }
            //-- Apply localization of the EmptyGridText property.
            string EmptyGridText = ChooseString(
                oResMgr.GetString(sPrefix + oCtl.ID + "_EmptyGridText"),
                oResMgr.GetString(oCtl.ID + "_EmptyGridText"),
                oResMgr.GetString(sPrefix + "_EmptyGridText"),
                oResMgr.GetString("EmptyGridText")
            );
            // This is assigned only when a resource is found, so any markup value is kept
            // otherwise.
            if (!string.IsNullOrEmpty(EmptyGridText))
            {
                oCtl.EmptyGridText = EmptyGridText;
            }
        }

        /// <summary>
        /// Localizes the Wizard Control.
        /// </summary>
        /// <param name="oCtl">Control itself.</param>
        /// <param name="oResMgr">current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeWizardControl(WizardControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            string sValue;
            // Wizard keys use the wizard ID with a dot suffix, such as wiz.Title.
            sValue = GetString(oCtl.ID + ".Title", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Title = sValue;
            }
            sValue = GetString(oCtl.ID + ".Description", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Description = sValue;
            }
            sValue = GetString(oCtl.ID + ".FinishButtonText", oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.FinishButtonText = sValue;
            }
            //-- for each step, localize the title and controls.
            int iStep = 0;
            // Step titles are keyed by their zero-based position, as in wiz_Step0 and wiz_Step1,
            // so reordering steps changes which title each one gets.
            foreach (WizardStep oStep in oCtl.Steps)
            {
                //-- localize the title
                sValue = GetString(oCtl.ID + "_Step" + iStep, oResMgr, sPrefix);
                if (!string.IsNullOrEmpty(sValue))
                {
                    oStep.Title = sValue;
                }
                //-- localize the controls
                foreach (Control oControl in oStep.Controls)
                {
                    // Skip user controls since these will be localized in their OnInit methods.
                    if (!(oControl is UserControl))
                    {
                        // Each control inside a step is localized recursively, with the same
                        // user-control skip that Localize applies to children.
                        Localize(oControl, oResMgr, sPrefix);
                    }
                }
                // The counter goes up for every step, even when that step has no title resource.
                iStep++;
            }
        }

        /// <summary>
        /// This is used to populate the tab control with localized strings.
        /// </summary>
        /// <param name="oCtl">The tab control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeTabControl(TabControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the tab with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
            } 
        }

        /// <summary>
        /// This is used to populate the link button with localized strings.
        /// </summary>
        /// <param name="oCtl">The LinkButtonControl control itself</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        public static void LocalizeLinkButtonControl(LinkButtonControl oCtl, ResourceManager oResMgr, string sPrefix)
        {
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }
            //--------------
            // Populate the link button with text.
            //--------------
            string sValue = GetString(oCtl, oResMgr, sPrefix);
            if (!string.IsNullOrEmpty(sValue))
            {
                oCtl.Text = sValue;
            }
        }

        /// <summary>
        /// Recursive function which localizes a control and all its supported children.
        /// </summary>
		public static void Localize(Control oCtl, ResourceManager oResMgr, string sPrefix)
		{
            if (oCtl == null)
            {
                throw new ArgumentNullException("oCtl");
            }
            if (oResMgr == null)
            {
                throw new ArgumentNullException("oResMgr");
            }

            // only control with non-null identifiers are considered
            if (!string.IsNullOrEmpty(oCtl.ID))
            {
                // walk up the inheritance tree
                for (Type type = oCtl.GetType(); type != null; type = type.BaseType)
                {
                    // get method name for the runtime type; the FullName contains the assembly and
                    // version part as well so we can't use that name
                    string sLocalizeMethodName = string.Format("Localize{0}", type.Name.Replace(".", "_"));

                    // A method is looked up by the type's simple name, such as LocalizeLabel,
                    // moving up through base types until one matches. A subclass with no method of
                    // its own uses its nearest base type's method.
                    try
                    {
                        // get the generic Localize() method for the type
                        MethodInfo oLocalizeMethod = typeof(LocalizationHelper).GetMethod(sLocalizeMethodName);
                        // Only the first match is invoked. If a method throws, the warning is
                        // logged and the loop continues to base types, so a base method may still
                        // run.
                        if (oLocalizeMethod != null)
                        {
                            // call the method
                            oLocalizeMethod.Invoke(null, new object[] { oCtl, oResMgr, sPrefix });
                            // break on success
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // log the problem
                        EventLog.ReportWarning(e.Message, typeof(LocalizationHelper).Name);
                    }
                }
            }

            // recurse the call into child controls
            if (oCtl.HasControls())
            {
                // Children are localized even when the parent has no ID or no matching method.
                foreach (Control oChildCtl in oCtl.Controls)
                {
                    // SKIP USER CONTROLS:
                    // We must skip UserControls since these will localize themselves in their own OnInit methods
                    // (unless the methods are overridden and/or these constructors don't call the overridden methods in the base class...).
                    if (!(oChildCtl is UserControl))
                    {
                        // User controls are skipped here and expected to localize themselves.
                        Localize(oChildCtl, oResMgr, sPrefix);
                    }
                }
            }
        }

        /// <summary>
        /// Localizes a control and its children without a prefix, under code profiling.
        /// </summary>
        /// <param name="oCtl">Control to localize</param>
        /// <param name="oResMgr">The current resource manager</param>
        public static void Localize(Control oCtl, ResourceManager oResMgr)
        {
            // This overload skips the null checks; a null control or resource manager makes the
            // call below throw ArgumentNullException.
            using (CodeProfiler oProfiler = CodeProfiler.StartProfiling("LocalizeHelper", "Localize"))
            {
                // The profiler may be null when profiling is off, so parameters are attached only
                // when it exists.
                if (oProfiler != null)
                {
                    //-- get data about the control we are localizing
                    CodeProfiler.AttachFunctionParameter(oProfiler, "ctl", oCtl != null ? oCtl.ID : "<null>");
                    CodeProfiler.AttachFunctionParameter(oProfiler, "resMgr", oResMgr != null ? oResMgr.BaseName : "<null>");
                }
                LocalizationHelper.Localize(oCtl, oResMgr, "");
            }
        }

        #region Private methods
        /// <summary>
        /// Retrieves a localized string: either the prefixed control ID or the control ID (unprefixed).
        /// </summary>
        /// <param name="sId">Name under whcih localization will be looked up</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        /// <returns>The localized form of the string, or an empty string if none can be found</returns>
        private static string GetString(string sId, ResourceManager oResMgr, string sPrefix)
        {
            // The prefixed key wins. A missing resource gives an empty string, never null.
            return ChooseString(oResMgr.GetString(sPrefix + sId), oResMgr.GetString(sId));
        }

        /// <summary>
        /// Retrieves a localized string: either the prefixed control ID or the control ID (unprefixed).
        /// </summary>
        /// <param name="oCtl">Control to localize</param>
        /// <param name="oResMgr">The current resource manager</param>
        /// <param name="sPrefix">The prefix to the controls name (e.g. WC_) if any</param>
        /// <returns>The localized form of the string, or an empty string if none can be found</returns>
        private static string GetString(Control oCtl, ResourceManager oResMgr, string sPrefix)
        {
            // Order is prefix plus ID, prefix plus ClientID, ID, then ClientID. ClientID lets a
            // key match one specific instance inside naming containers.
            return ChooseString(
                oResMgr.GetString(sPrefix + oCtl.ID),
                oResMgr.GetString(sPrefix + oCtl.ClientID),
                oResMgr.GetString(oCtl.ID),
                oResMgr.GetString(oCtl.ClientID)
            );
        }

        /// <summary>
        /// Enumerates an array of string values to find
        /// one that is not null or empty.
        /// </summary>
        /// <param name="ar">String array to examine</param>
        /// <returns>first non-null or empty string found, or an empty string if none found</returns>
        private static string ChooseString(params string[] ar)
        {
            // Returns an empty string, never null, so callers can test with IsNullOrEmpty.
            string sNonNull = string.Empty;
            // no strings -> default
            if (ar != null && ar.Length > 0)
            {
                foreach (string oValue in ar)
                {
                    // An empty resource value is treated as missing, so the search goes on to the
                    // next key.
                    if (!string.IsNullOrEmpty(oValue))
                    {
                        sNonNull = oValue;
                        break;
                    }
                }
            }
            return sNonNull;
        }

        #endregion Private methods
    }
}
