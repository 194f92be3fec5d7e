/*
 * A presentation attribute for a text input that carries a minimum and maximum length alongside
 * the string and control guids passed to its base.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.TaskManagement.UI.Attributes
{
	[ Serializable ]
	[ Guid( "45CDA7AA-3763-4bc1-8446-85F13E16387B" )]
	public class TextParamPresentationAttribute : InputParamPresentationAttribute
	{
		protected int m_maxLength;
		protected int m_minLength;

	    public int MinLength
	    {
	        get { return m_minLength; }
	        set { m_minLength = value; }
	    }


	    public int MaxLength
	    {
	        get { return m_maxLength; }
	        set { m_maxLength = value; }
	    }

	    public TextParamPresentationAttribute()
	    {
	    	// -1 stands for an unset length, the same value TaskInputToken.Parse uses for a length
	    	// that is missing or cannot be parsed.
	    	m_minLength = -1;
	    	m_maxLength = -1;
	    }
		public TextParamPresentationAttribute(Guid stringGuid, Guid controlGuid, int minLength, int maxLength)
			: base(stringGuid, controlGuid)
		{
			m_minLength = minLength;
			m_maxLength = maxLength;
		}
	}
}
