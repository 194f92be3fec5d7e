/*
 * Holds PanelButtons in order, with lookup by index or ID, and raises Cleared, ButtonAdded and
 * ButtonRemoved through CollectionBase's completion hooks. Add treats ID as the identity: a button
 * whose ID is already present is not added, and a button without an ID gets a generated one.
 * Replacing an element by index throws NotSupportedException. The event argument classes carry the
 * affected button, or for a replacement the index plus old and new button.
 */
using System;
using System.Collections;

namespace Brareza.Common.UI.Controls {
    public class PanelButtonCollection : CollectionBase {
        public event EventHandler Cleared;
        public event PanelButtonEventHandler ButtonAdded;
        public event PanelButtonEventHandler ButtonRemoved;

        public PanelButtonCollection() { }
        public PanelButtonCollection(PanelButton[] buttons) {
            // Goes straight to InnerList, so no events fire, duplicates are not checked and null
            // IDs are not filled in.
            InnerList.AddRange(buttons);
        }

        public PanelButton this[int index] {
            get { return (PanelButton)List[index]; }
            set { List[index] = value; }
        }
        /// <summary>
        /// Linear scan that returns the first button with an equal ID, or null.
        /// </summary>
        public PanelButton this[string id] {
            get {
                foreach (PanelButton b in InnerList) {
                    if (b.ID == id) { return b; }
                }
                return null;
            }
        }

        /// <summary>
        /// A button whose ID matches an existing one is not inserted; the existing index is
        /// returned instead.
        /// </summary>
        public int Add(PanelButton panelButton) {
            if (panelButton == null) { throw new ArgumentNullException("panelButton"); }
            for (int i = 0; i < List.Count; i++) {
                PanelButton b = (PanelButton)List[i];
                if (b.ID == panelButton.ID) {
                    return i;
                }
            }
            int num = List.Add(panelButton);
            // The ID is assigned after insertion, so ButtonAdded handlers see a null ID. Example:
            // a button landing at index 2 becomes "panelButton3".
            if (panelButton.ID == null) {
                panelButton.ID = "panelButton" + (num + 1);
            }
            return num;
        }
        public void AddRange(ICollection panelButtons) {
            if (panelButtons == null) { throw new ArgumentNullException("panelButtons"); }
            foreach (PanelButton b in panelButtons) {
                Add(b);
            }
        }
        public void Remove(PanelButton panelButton) {
            if (panelButton == null) { throw new ArgumentNullException("panelButton"); }
            List.Remove(panelButton);
        }

        public PanelButton[] ToArray() {
            return (PanelButton[])InnerList.ToArray(typeof(PanelButton));
        }

        public bool Contains(PanelButton panelButton) {
            return InnerList.Contains(panelButton);
        }

        public bool Contains(string id) {
            return this[id] != null;
        }

        protected override void OnClearComplete() {
            base.OnClearComplete();
            if (Cleared != null) {
                Cleared(this, EventArgs.Empty);
            }
        }
        protected override void OnInsertComplete(int index, object value) {
            base.OnInsertComplete(index, value);
            if (ButtonAdded != null) {
                ButtonAdded(this, new PanelButtonEventArgs((PanelButton)value));
            }
        }
        protected override void OnRemoveComplete(int index, object value) {
            base.OnRemoveComplete(index, value);
            if (ButtonRemoved != null) {
                ButtonRemoved(this, new PanelButtonEventArgs((PanelButton)value));
            }
        }
        /// <summary>
        /// CollectionBase puts the old element back when this hook throws, so the indexer setter
        /// always fails and leaves the list unchanged.
        /// </summary>
        protected override void OnSetComplete(int index, object oldValue, object newValue) {
            throw new NotSupportedException();
        }
    }

    public class PanelButtonEventArgs : EventArgs {
        private PanelButton _button;

        public PanelButtonEventArgs(PanelButton button) {
            if (button == null) { throw new ArgumentNullException("button"); }
            _button = button;
        }

        public PanelButton Button { get { return _button; } }
    }
    /// <summary>
    /// Describes a replacement at one index, carrying both the button that was there and its
    /// successor.
    /// </summary>
    public class PanelButtonSetEventArgs : EventArgs {
        private int _index;
        private PanelButton _oldButton;
        private PanelButton _newButton;

        public PanelButtonSetEventArgs(int index, PanelButton oldButton, PanelButton newButton) {
            _index = index;
            _oldButton = oldButton;
            _newButton = newButton;
        }

        public int Index { get { return _index; } }
        public PanelButton OldButton { get { return _oldButton; } }
        public PanelButton NewButton { get { return _newButton; } }
    }
}
