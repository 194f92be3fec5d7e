/*
 * A serializable description of one panel button: an ID, caption, enabled and visible flags, and a
 * string dictionary of extra attributes. Changing any of the four main properties raises Changed,
 * while attribute changes do not. Handlers are not serialized, so a deserialized instance starts
 * with none.
 */
using System;
using System.Web.UI;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Brareza.Common.UI.Controls {
    [Serializable]
    [ParseChildren(ChildrenAsProperties=true)]
    public class PanelButton : IAttributeAccessor {
        public const string CancelButtonID = "cancelButton";
        public const string ApplyButtonID = "applyButton";
        public const string OkButtonID = "okButton";
        /// <summary>
        /// Markup for the default Cancel, Apply and Ok buttons, built from the three ID constants
        /// above.
        /// </summary>
        public const string DefaultButtonsTag = @"<Button ID=""" + CancelButtonID + @""" Text=""Cancel""/>"
            + @"<Button ID=""" + ApplyButtonID + @""" Text=""Apply""/>"
            + @"<Button ID=""" + OkButtonID + @""" Text=""Ok""/>";
        public const bool DefaultEnabled = true;
        public const bool DefaultVisible = true;

        private string _text = "PanelButton";
        private string _id = null;
        private bool _enabled = DefaultEnabled;
        private bool _visible = DefaultVisible;
        private StringDictionary _attributes = new StringDictionary();
        /// <summary>
        /// Kept out of serialization, and OnChanged tolerates the null it leaves after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private EventHandler ChangedEvent;

        public PanelButton() {
        }
        /// <summary>
        /// With only an ID, the ID also becomes the caption.
        /// </summary>
        public PanelButton(string id) : this(id, id) { }
        public PanelButton(string id, string text) : this(id, text, PanelButton.DefaultEnabled) { }
        public PanelButton(string id, string text, bool enabled) : this(id, text, enabled, PanelButton.DefaultVisible) { }
        public PanelButton(string id, string text, bool enabled, bool visible) : this() {
            _id = id;
            _text = text;
            _enabled = enabled;
            _visible = visible;
            ChangedEvent = null;
        }

        public event EventHandler Changed {
            add { ChangedEvent += value; }
            remove { ChangedEvent -= value; }
        }
        private void OnChanged() {
            if (ChangedEvent != null) {
                ChangedEvent(this, EventArgs.Empty);
            }
        }

        [NotifyParentProperty(true)]
        public string ID {
            get { return _id; }
            set {
                _id = value;
                OnChanged();
            }
        }
        [NotifyParentProperty(true)]
        public string Text {
            get { return _text; }
            set {
                _text = value;
                OnChanged();
            }
        }
        [NotifyParentProperty(true)]
        public bool Enabled {
            get { return _enabled; }
            set {
                _enabled = value;
                OnChanged();
            }
        }
        [NotifyParentProperty(true)]
        public bool Visible {
            get { return _visible; }
            set {
                _visible = value;
                OnChanged();
            }
        }

        /// <summary>
        /// StringDictionary keys are case-insensitive, so "Class" and "class" name the same
        /// attribute.
        /// </summary>
        [Browsable(false)]
        public StringDictionary Attributes { get { return _attributes; } }

        /// <summary>
        /// Returns null for an attribute that was never set.
        /// </summary>
        public string GetAttribute(string name) {
            return Attributes[name];
        }
        public void SetAttribute(string name, string value) {
            Attributes[name] = value;
        }
    }
}
