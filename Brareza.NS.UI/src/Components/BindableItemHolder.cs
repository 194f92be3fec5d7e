using System;
using System.Collections;
using System.Resources;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.CodeDom;
using System.Drawing.Design;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.UITypeEditors;
using Brareza.Common.UI.Components;

namespace Brareza.NS.UI.Components
{
    /// <summary>
    /// This component holds an Item which can be used for data binding.
    /// </summary>
    [Designer(typeof(ItemComponentDesigner))]
    [DesignerSerializer(typeof(BindableItemHolderSerializer), typeof(CodeDomSerializer))]
    public class BindableItemHolder : Component, IEnumerable, ITypedList
    {
        /// <summary>
        /// Enumerator for a single item.
        /// </summary>
        private class SingleItemEnumerator : IEnumerator
        {
            /// <summary>
            /// Whether the enumerator has not yet stepped forward to the element.
            /// </summary>
            private bool _fresh;   

            /// <summary>
            ///	The wrapped item.
            /// </summary>
            private IItem _item;
            
            /// <summary>
            /// Starts in the fresh state, so Current throws until MoveNext has been called once.
            /// </summary>
            public SingleItemEnumerator(IItem item)
            {
                _item = item;
                Reset();
            }

            /// <summary>
            /// Reset enumerator back to initial state.
            /// </summary>
            public void Reset()
            {
                _fresh = true;
            }

            /// <summary>
            /// Current Item.
            /// </summary>
            public object Current 
            {
                get
                {
                    if (_fresh) throw new InvalidOperationException("No current item.");
                    return _item;
                }
            }

            /// <summary>
            /// Move to next. 
            /// </summary>
            /// <returns>Whether more items are available to enumerate.</returns>
            public bool MoveNext()
            {
                // A null item yields an empty sequence, so binding to an unbound holder shows no
                // rows instead of one null row.
                if (_item == null) return false;
                // Only the first call succeeds. Later calls return false until Reset puts the
                // enumerator back to fresh.
                if (_fresh) 
                { 
                    _fresh = false; 
                    return true; 
                }
                else return false;
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Container overload lets the designer site the component; the container argument is not
        /// used here.
        /// </summary>
        public BindableItemHolder(System.ComponentModel.IContainer container) : this()
        {}

        /// <summary>
        /// Returns the Item's complete GUID
        /// </summary>
        private Guid _itemGuid = Guid.Empty;

        /// <summary>
        /// The underlying Item Element.
        /// </summary>
        private IItem _item;

        /// <summary>
        /// Constructor
        /// </summary>
        public BindableItemHolder()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The wrapped item is disposed only when the designer container exists, which
            // InitializeComponent always creates.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                    if (_item is IDisposable) 
                        ((IDisposable)_item).Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets and sets the Item to be wrapped within the adapter.
        /// </summary>
        [Editor(typeof(ItemGuidEditor), typeof(UITypeEditor)), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid ItemGuid
        {
            get { return _itemGuid; }
            set 
            { 
                // Clearing the cached item makes the next DataItem read load the item for the new
                // GUID.
                _itemGuid = value;
                _item = null;
            }
        }

        /// <summary>
        /// Gets and sets the Item to be wrapped within the adapter.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IItem DataItem
        {
            get
            {
                // Lazy load: the item is fetched by GUID on first access and cached until ItemGuid
                // or DataItem is set again.
                if (_item == null && _itemGuid != Guid.Empty)
                    _item = Item.GetItem(_itemGuid);
                return _item;
            }
            set 
            { 
                // Keeps the GUID in step with the item, so a null item also resets the GUID to
                // Guid.Empty.
                _item = value;
                if (_item != null)
                    _itemGuid = _item.Guid;
                else 
                    _itemGuid = Guid.Empty;
            }
        }

        /// <summary>
        /// Gets the type of subscribed object exposed by this collection.
        /// </summary>
        [Browsable(false)]
        public Type ItemType
        {
            get
            {
                // Null while nothing is bound; this also triggers the lazy load.
                if (DataItem == null)
                    return null;
                return DataItem.GetType();
            }
        }

        /// <summary>
        /// Override indexer for single index.
        /// </summary>
        public IItem this[int index] 
        {
            get 
            {
                // The holder acts as a one-element list, so only index 0 is valid.
                if (index != 0)
                    throw new ArgumentOutOfRangeException("index");
                return DataItem;
            }
        }



        #region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
        #endregion

        #region IEnumerable Members
        /// <summary>
        /// Get an enumerator for this wrapper.
        /// </summary>
        /// <returns>Item enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            // Yields zero or one element, depending on whether DataItem resolves.
            return new SingleItemEnumerator(DataItem);
        }

        #endregion
        #region ITypedList Members

        /// <summary>
        /// Return the list of properties associated with the wrapped item.
        /// </summary>
        /// <param name="listAccessors"></param>
        /// <returns></returns>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // An empty descriptor collection lets a binding with no item show no columns instead
            // of throwing.
            if (DataItem == null)
                return new PropertyDescriptorCollection(null);
            
            return TypeDescriptor.GetProperties(DataItem);
        }

        /// <summary>
        /// Returns name of list,
        /// </summary>
        /// <param name="listAccessors"></param>
        /// <returns></returns>
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            // A placeholder name is used while no item is bound.
            if (DataItem == null)
                return "Unbound";

            return DataItem.Name;
        }

        #endregion


    }
}
