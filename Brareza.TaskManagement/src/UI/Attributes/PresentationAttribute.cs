/*
 * Attaches presentation details to a field, property or input parameter. These are a Guid that
 * keys localized strings, a Guid for a custom input control, and a display order. The order
 * defaults to 1000 unless the three-argument constructor sets it. Name, Description and the
 * subclass's DisplayType look up strings under the string Guid and return null when it is
 * Guid.Empty. GetName and GetDescription fall back to strings keyed by a parameter name under the
 * fixed TokenLocalizationGuid.
 */
using System;
using Brareza.NS.Utilities;
using System.Runtime.InteropServices;


namespace Brareza.TaskManagement.UI.Attributes
{
	///<summary>Attribute to describe optional presentation characteristics of a field or property.</summary>
	[Serializable,Guid("88BDF3D0-2DEE-41a4-85C8-30F5431B8CDC")]
	public class PresentationAttribute : Attribute
	{
		/// <summary>
		/// A shared key for the fallback lookups, used when an attribute yields no name or
		/// description of its own.
		/// </summary>
		public static readonly Guid TokenLocalizationGuid = new Guid("f44d3809-d1d5-47bc-bd9d-eefb45f1a7dc");

		protected Guid m_stringGuid;
		public Guid StringGuid 
		{
			get { return m_stringGuid; }
			set { m_stringGuid = value; }
		}
		protected Guid m_controlGuid;
		public Guid ControlGuid 
		{
			get { return m_controlGuid; }
			set { m_controlGuid = value; }
		}
		protected int m_displayOrder = 1000;
		public int DisplayOrder 
		{
			get { return m_displayOrder; }
			set { m_displayOrder = value; }
		}

        ///<summary>Creates an attribute.</summary>
		/// <param name="stringGuid">String guid for Presentation type.</param>
		/// <param name="controlGuid">String guid for custom input control</param>
		public PresentationAttribute( Guid stringGuid, Guid controlGuid)
		{
			this.m_stringGuid = stringGuid;
			this.m_controlGuid = controlGuid;
		}

		public PresentationAttribute( Guid stringGuid, Guid controlGuid, int displayOrder )
		{
			this.m_stringGuid = stringGuid;
			this.m_controlGuid = controlGuid;
			this.m_displayOrder = displayOrder;
		}

		public PresentationAttribute()
		{
		}

		public virtual string Name 
		{
			get 
			{
				if( Guid.Empty == this.m_stringGuid )
				{
					return null;
				}
				return StringManager.GetString(this.m_stringGuid, "presentationName");
			}
		}

        public virtual string GetName(string paramName)
        {
            string s = this.Name;
            if (string.IsNullOrEmpty(s))
            {
                // In the fallback the parameter name itself is the key. For "Timeout" this reads
                // the "Timeout" string under TokenLocalizationGuid, and an empty result becomes
                // null.
                s = StringManager.GetString(TokenLocalizationGuid, paramName);
                if (s.Length == 0)
                    s = null;
            }
            return s;
        }

		public virtual string Description 
		{
			get 
			{
				if( Guid.Empty == this.m_stringGuid )
				{
					return null;
				}
				return StringManager.GetString(this.m_stringGuid, "presentationDesc");
			}
		}

        public virtual string GetDescription(string paramName)
        {
            string s = this.Description;
            if (string.IsNullOrEmpty(s))
            {
                // The key is the parameter name plus ".desc", so for "Timeout" it is
                // "Timeout.desc". An empty result, or any result ending in ".desc", counts as no
                // description and becomes null.
                s = StringManager.GetString(TokenLocalizationGuid, paramName + ".desc");
                if (s.Length == 0 || s.EndsWith(".desc"))
                    s = null;
            }
            return s;
        }
	}

	///<summary>Attribute to describe optional presentation characteristics of an input param.</summary>
	[Serializable,Guid("5478A0BF-9F83-4619-BF39-75D6D23A52E5")]
	public class InputParamPresentationAttribute: PresentationAttribute
	{
        ///<summary>Creates an attribute.</summary>
		/// <param name="stringGuid">String guid for Presentation type.</param>
		/// <param name="controlGuid">String guid for custom input control</param>
	    public InputParamPresentationAttribute( Guid stringGuid, Guid controlGuid)
            : base(stringGuid, controlGuid)
		{
		}

        public InputParamPresentationAttribute(Guid stringGuid, Guid controlGuid, int displayOrder)
            : base(stringGuid, controlGuid, displayOrder)
        {
        }

        public InputParamPresentationAttribute()
            : base()
        {
        }

        public virtual string DisplayType
        {
            get
            {
                if (Guid.Empty == this.m_stringGuid)
                {
                    return null;
                }
                // This follows the same lookup pattern as Name and Description, using the
                // "presentationType" key.
                return StringManager.GetString(this.m_stringGuid, "presentationType");
            }
        }
	}
}
