/*
 * Declares argument types for search-select events carrying a selected value/text or a typed text.
 * ClientSearchSelectControls collects SearchSelectControl instances so their client IDs can be
 * emitted as a quoted, comma-separated list and a filter type can be applied to all of them at
 * once.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using System.Resources;

namespace Brareza.WebControls
{
	/// <summary>
	/// Used for firing events in the AJAX call.
	/// </summary>
	public class SearchSelectEventArgs : EventArgs
	{
		public string selectedValue;
		public string selectedText;
	}

	public class SearchSelectTypeEventArgs : EventArgs
	{
		public string Text;
	}

	/// <summary>
	/// Wrapper for searchselectcontrols being added to the client side.
	/// </summary>
	public class ClientSearchSelectControls
	{
		private IList<SearchSelectControl> controls = new List<SearchSelectControl>();

		public int Count
		{
			get
			{
				return this.controls.Count;
			}
		}

		public void Add( SearchSelectControl control )
		{
			this.controls.Add( control );
		}

		/// <summary>
		/// Each ClientID is wrapped in single quotes and the final comma is trimmed. For example,
		/// IDs a and b give "'a','b'", and an empty collection gives an empty string.
		/// </summary>
		public string GetIDString()
		{
            string ids = string.Empty;
            foreach (SearchSelectControl control in this.controls)
            {
                ids += "'" + control.ClientID + "',";
            }

		    ids = ids.TrimEnd(new char[]{','});
			return ids;
		}

	    public void SetType(string filterType)
	    {
	        foreach (SearchSelectControl control in this.controls)
	        {
	            // Sets the same ItemType on every collected control, in the order they were added.
	            control.ItemType = filterType;
	        }
	    }
	}
}
