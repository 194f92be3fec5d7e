using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Brareza.NS.UI.UITypeEditors
{
	/// <summary>
	/// Edits an item Guid property at design time by picking the item's class and then the item in ItemGuidSelectionForm.
	/// </summary>
	public class ItemGuidEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService editorService = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (editorService == null)
				return value;
			using (ItemGuidSelectionForm form = new ItemGuidSelectionForm())
			{
				form.ItemGuid = value is Guid ? (Guid)value : Guid.Empty;
				if (editorService.ShowDialog(form) == DialogResult.OK)
					return form.ItemGuid;
			}
			return value;
		}
	}
}
