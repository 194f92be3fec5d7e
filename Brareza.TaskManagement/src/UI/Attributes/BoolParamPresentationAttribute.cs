/*
 * A presentation attribute for a boolean input: its check box caption is looked up through
 * StringManager from m_stringGuid under the key "presentationCheck" each time the property is
 * read.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.Attributes
{
	[ Serializable ]
	[ Guid( "46D0D6D3-2D0D-4d99-8A34-2B13733E280A" )]
	public class BoolParamPresentationAttribute : InputParamPresentationAttribute
	{
		public BoolParamPresentationAttribute()
		{
		}
		public BoolParamPresentationAttribute(Guid stringGuid, Guid controlGuid)
			: base(stringGuid,controlGuid)
		{
		}
		public virtual string CheckBoxText
		{
			get
			{
				return StringManager.GetString(m_stringGuid, "presentationCheck");
			}
		}
    }
}
