using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.NS.UI
{
	/// <summary>
	/// List box that renders and preserves custom attributes of its list items.
	/// </summary>
	[Obsolete("This class will be removed or made internal.")]
	public class AttributedListBox : ListBox
	{
		/// <summary>
		/// Writes option tags by hand so each item's custom attributes are rendered, which the base
		/// list box leaves out.
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			for (int itemIndex = 0;itemIndex < Items.Count;itemIndex++)
			{
				ListItem item = Items[itemIndex];
				writer.WriteBeginTag("option");
				if (item.Selected)
				{
					writer.WriteAttribute("selected", "selected", false);
				}
				writer.WriteAttribute("value", item.Value, true);
				System.Collections.IEnumerator i2 = Items[itemIndex].Attributes.Keys.GetEnumerator();
				while(i2.MoveNext())
				{
					// Attribute values are written with HTML encoding, like the value
					// attribute above.
					writer.WriteAttribute(i2.Current.ToString(), Items[itemIndex].Attributes[i2.Current.ToString()], true);
				} 
				writer.Write('>');
				writer.WriteEncodedText(item.Text);
				writer.WriteEndTag("option");
				writer.WriteLine();
			}
      
		}
    
		protected override void LoadViewState(object savedState)
		{
			// The base state restores the items first; attributes can only be reattached once the
			// items exist.
			base.LoadViewState (savedState);

			// Add the list items back in the attribute collection.
			if (Items != null)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					// Attributes are keyed by text joined to value, so two items with the same
					// pair share one entry, and "ab"+"c" collides with "a"+"bc".
					if (ViewState[Items[i].Text + Items[i].Value] != null)
					{
						NameValueCollection nvc = (NameValueCollection) ViewState[Items[i].Text + Items[i].Value];

						for (int x = 0; x < nvc.Count; x++)
						{
							Items[i].Attributes.Add(nvc.Keys[x], nvc[x]);
						}
					}
				}
			}
		}

		protected override object SaveViewState()
		{         
			// Copy list item attributes to the ViewState if they exist.
			int i;

			if (Items != null)
			{
				for (i = 0; i < Items.Count; i++)
				{
					System.Collections.IEnumerator enumerator = Items[i].Attributes.Keys.GetEnumerator();
					NameValueCollection attributes = new NameValueCollection();

					while(enumerator.MoveNext())
					{
						attributes.Add(
							enumerator.Current.ToString(),
							Items[i].Attributes[enumerator.Current.ToString()]);
					} 

					// Stored before the base saves its state, so the entries are included in what
					// the base returns.
					ViewState[Items[i].Text + Items[i].Value] = attributes;
				}
			}
			
			return base.SaveViewState();
		}



	}
}
