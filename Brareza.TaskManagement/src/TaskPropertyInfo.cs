/*
 * Describes one named task property: its display type, whether it is required, a default value and
 * a set of attributes, of which a PresentationAttribute supplies localized text and display order.
 * Create builds an instance whose attribute array begins with that PresentationAttribute. The
 * attribute queries match by exact type or subclass, and CanConvertTo resolves display types
 * through Item.GetItem to decide whether one property's value can feed another.
 * TaskPropertyInfoCollection keys these objects by name and keeps a second, key-sorted copy in
 * step with every insert, change and remove.
 */
using System;
using System.Collections;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement
{
	/// <summary>
	/// This class represents a task property.
	/// </summary>
	[Serializable]
	public class TaskPropertyInfo
	{
        #region Data Members

        /// <summary>
        /// Because the field is NonSerialized, the default value is not carried through
        /// serialization and reads as null on a deserialized instance.
        /// </summary>
        [NonSerialized]
		protected object m_defaultValue;		// this attribute will not serialize
        protected Guid m_displayTypeGuid;
        /// <summary>
        /// Holds TaskVersionGuid.EmptyTask until a caller assigns the owning task version.
        /// </summary>
        protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;
        protected bool m_required;
		protected Attribute[] m_attributes;
        protected string m_name;

        #endregion Data Members

        #region Properties

        public TaskVersionGuid TaskVersionGuid
        {
            get
            {
                return m_taskVersionGuid;
            }
            set
            {
                m_taskVersionGuid = value;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Returns the first non-empty presentation name that differs from Name, otherwise Name
        /// itself; Attributes must be non-null, since a foreach over null throws.
        /// </summary>
        public string GetLocalizedName()
        {
            foreach (Attribute attr in this.Attributes)
            {
                PresentationAttribute pAttr = attr as PresentationAttribute;
                if (pAttr != null)
                {
                    string localizedName = pAttr.GetName(this.Name);
                    if (!String.IsNullOrEmpty(localizedName) && localizedName != this.Name)
                    {
                        return localizedName;
                    }
                }
            }
            return this.Name;
        }

        /// <summary>
        /// Unlike GetLocalizedName, any non-empty description is accepted, and null rather than
        /// Name is returned when none is found.
        /// </summary>
        public string GetLocalizedDescription()
        {
            foreach (Attribute attr in this.Attributes)
            {
                PresentationAttribute pAttr = attr as PresentationAttribute;
                if (pAttr != null)
                {
                    string localizedName = pAttr.GetDescription(this.Name);
                    if (!String.IsNullOrEmpty(localizedName))
                    {
                        return localizedName;
                    }
                }
            }
            return null;
        }

        public Type Type
        {
            get
            {
                // The display type item is loaded on every read, and the cast throws
                // InvalidCastException if the item is not a BasePropertyDisplayType.
                BasePropertyDisplayType displayType = (BasePropertyDisplayType)Item.GetItem(m_displayTypeGuid, ItemLoadFlags.Default);
                return displayType.FrameworkType;
            }
        }

        public Attribute[] Attributes
        {
            get
            {
                return m_attributes;
            }
            set
            {
                m_attributes = value;
            }
        }

        public bool Required
        {
            get
            {
                return m_required;
            }
            set
            {
                m_required = value;
            }
        }

        public object DefaultValue
        {
            get
            {
                return m_defaultValue;
            }
            set
            {
                m_defaultValue = value;
            }
        }

		/// <summary>
		/// This property returns the name portion (after the period)
		/// from a property fo type JobNodeGuid.Name
		/// </summary>
		public string BaseName
		{
			get
			{
				// For example "abc.Out" gives "Out" and "Out" is returned unchanged; with more
				// than one period only the second segment is returned, so "a.b.c" gives "b".
				if (-1 == Name.IndexOf('.'))
					return Name;
				else
					return Name.Split('.')[1];
			}
		}


		public Guid DisplayTypeGuid
		{
			get
			{
				return m_displayTypeGuid;
			}
			set
			{
				m_displayTypeGuid = value;
			}
		}


		#endregion Properties

		/// <summary>
		/// Properties built through this constructor are required and have no default value.
		/// </summary>
		public TaskPropertyInfo(string name, Guid displayTypeGuid, params Attribute[] attributes)
		{
            m_name = name;
			m_attributes = attributes;
			this.m_required = true;
			m_defaultValue = null;
            this.m_displayTypeGuid = displayTypeGuid;
		}

		public TaskPropertyInfo(string name, bool required, object defaultValue, Guid displayTypeGuid, Attribute[] attributes)
		{
            m_name = name;
			m_attributes = attributes;
			this.m_required = required;
			this.m_defaultValue = defaultValue;
            this.m_displayTypeGuid = displayTypeGuid;
		}

		/// <summary>
		/// Leaves Attributes null, so the attribute-scanning methods throw until Attributes is
		/// assigned.
		/// </summary>
		public TaskPropertyInfo()
		{
            m_name = "";
			m_attributes = null;
			m_required = false;
			m_defaultValue = null;
            m_displayTypeGuid = Guid.Empty;
		}

		public static TaskPropertyInfo Create(string name, Guid nameAndDescriptionGuid, Guid editControlClassGuid, Guid displayTypeGuid, int displayOrder, params Attribute[] additionalAttributes)
		{
			// For example, two additional attributes give an array of three, with the
			// PresentationAttribute at index 0 followed by the others in the order they were
			// given.
			int numAttributes = 1;	// 1 for the PresentationAttribute
			if (additionalAttributes != null)
			{
				numAttributes += additionalAttributes.Length;
			}

			Attribute[] theseAttributes = new Attribute[numAttributes];

			PresentationAttribute presentationAttribute = new PresentationAttribute(nameAndDescriptionGuid, editControlClassGuid, displayOrder);
			theseAttributes[0] = presentationAttribute;
			if (additionalAttributes != null)
			{
				for (int i = 0; i < additionalAttributes.Length; i++)
				{
					theseAttributes[i+1] = additionalAttributes[i];
				}
			}

            // Uses the constructor that marks the property as required.
            return new TaskPropertyInfo(name, displayTypeGuid, theseAttributes);
		}

		public int GetDisplayOrder()
		{
			// 1000 is the order used when no PresentationAttribute is present; if there are
			// several, the first one found wins.
			int displayOrder = 1000;
			foreach(Attribute attribute in m_attributes)
			{
				if (attribute is PresentationAttribute)
				{
					PresentationAttribute pAttribute = (PresentationAttribute)attribute;
					displayOrder = pAttribute.DisplayOrder;
					break;
				}
			}
			return displayOrder;
		}

		public Attribute FindAttribute(Type attributeBaseType)
		{
			foreach(Attribute attr in this.Attributes)
			{
				// IsSubclassOf matches derived classes only, so passing an interface type never
				// finds an attribute.
				if (attr.GetType() == attributeBaseType || attr.GetType().IsSubclassOf(attributeBaseType))
				{
					return attr;
				}
			}
			return null;
		}

		public bool HasAttribute(Type attributeBaseType)
		{
			foreach(Attribute attr in this.Attributes)
			{
				if (attr.GetType() == attributeBaseType || attr.GetType().IsSubclassOf(attributeBaseType))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the array without the matching attributes and keeps the order of the rest; for
		/// example, three attributes with one match leave an array of two and return 1.
		/// </summary>
		public int RemoveAttributes(Type attributeBaseType)
		{
			ArrayList tmpList = new ArrayList();
			int nRemoved = 0;
			foreach(Attribute attr in this.Attributes)
			{
				if (attr.GetType() == attributeBaseType || attr.GetType().IsSubclassOf(attributeBaseType))
				{
					nRemoved++;
				}
				else
				{
					tmpList.Add(attr);
				}
			}
			m_attributes = new Attribute[tmpList.Count];

			for (int i=0; i<tmpList.Count; i++)
			{
				m_attributes[i] = (Attribute)tmpList[i];
			}
			
			return nRemoved;
		}


		/// <summary>
		/// Can this property be converted into toInfo
		/// </summary>
		/// <param name="toInfo"></param>
		/// <returns></returns>
        public bool CanConvertTo(TaskPropertyInfo toInfo)
        {
            // Checks run from cheapest to costliest: identical framework type, then subtype, then
            // the target display type's CanConvertFrom list; each Type read loads an item.
            if (toInfo.Type == this.Type)
                return true;

            if (this.Type.IsSubclassOf(toInfo.Type))
                return true;

            BasePropertyDisplayType outputType = (BasePropertyDisplayType)Item.GetItem(this.DisplayTypeGuid, ItemLoadFlags.Default);
            BasePropertyDisplayType toType = (BasePropertyDisplayType)Item.GetItem(toInfo.DisplayTypeGuid, ItemLoadFlags.Default);
            // A target display type with no CanConvertFrom list accepts any source.
            if (toType.CanConvertFrom == null)
                return true;

            // Each listed type accepts a source of the same type or of a subclass.
            foreach (Type t in toType.CanConvertFrom)
            {
                if (t == this.Type)
                    return true;

                if (this.Type.IsSubclassOf(t))
                    return true;
            }

            return false;
        }
    }

	[Serializable]
	public class TaskPropertyInfoCollection :Brareza.DotNetLib.Collections.GenericDictionaryBase<string, TaskPropertyInfo>
	{
        #region Data Members

        /// <summary>
        /// Holds the same entries as the dictionary, sorted by key, kept in step only through the
        /// hooks below; changes made directly to OrderedList are not reflected in the dictionary.
        /// </summary>
        protected System.Collections.Generic.SortedList<string, TaskPropertyInfo> m_orderedList = new System.Collections.Generic.SortedList<string, TaskPropertyInfo>();

        #endregion Data Members

        #region Properties

        public System.Collections.Generic.SortedList<string, TaskPropertyInfo> OrderedList
        {
            get
            {
                return m_orderedList;
            }
        }

        #endregion

        /// <summary>
        /// Instantiates a new TaskPropertyInfo collection
        /// </summary>
        public TaskPropertyInfoCollection() : base()
        {
        }

        /// <summary>
        /// The property is keyed by its Name.
        /// </summary>
        public void Add(TaskPropertyInfo value)
        {
            this.Add(value.Name, value);
        }

        /// <summary>
        /// Keys already present are skipped when ignoreDuplicates is true; otherwise the first
        /// duplicate throws, and any keys added before it remain.
        /// </summary>
        public void Add(TaskPropertyInfoCollection items, bool ignoreDuplicates)
        {
            foreach (string key in items.Keys)
            {
                if (this.ContainsKey(key))
                {
                    if (!ignoreDuplicates)
                    {
                        throw new InvalidOperationException(String.Format("Cannot add duplicate key \"{0}\"", key));
                    }
                }
                else
                {
                    this.Add(key, items[key]);
                }
            }
        }

        protected override void OnInsert(string key, TaskPropertyInfo value)
        {
            base.OnInsert(key, value);
            // SortedList.Add throws ArgumentException on a duplicate key.
            m_orderedList.Add(key, value);
        }

        protected override void OnChange(string key, TaskPropertyInfo value)
        {
            base.OnChange(key, value);
            m_orderedList[key] = value;
        }

        protected override bool OnRemove(string key)
        {
            // The entry is removed from the sorted copy before the base removal, whatever value
            // the base returns.
            m_orderedList.Remove(key);
            return base.OnRemove(key);
        }
    }
}
