 /*
  * Walks a ToolBarButtonCollection by index for foreach-style iteration. The index starts before
  * the first item and moves one step per MoveNext. Reset returns it to that starting point.
  */
 using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.UI;
using ComponentArt.Web.UI;
using Brareza.NS.UI.Controls;

namespace Brareza.NS.UI.Controls
{
	//
	//	Collection Enumerator for ToolBarButtons
	//

	[Serializable]
	public class ToolBarButtonEnumerator : IEnumerator
	{
		private int m_index;
		private ToolBarButtonCollection m_collection;

		public ToolBarButtonEnumerator(ToolBarButtonCollection collection)
		{
			m_collection = collection;
			// An index of -1 means no item is current until MoveNext is called.
			m_index = -1;
		}

		public object Current 
		{ 
			get 
			{
				return m_collection[m_index];
			} 
		}

		public bool MoveNext ()
		{
			// Count is read on every call. Example: with 3 buttons the index goes 0, 1, 2, and the
			// fourth call returns false without moving.
			if (m_index < (m_collection.Count - 1))
			{
				m_index++;
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Reset()
		{
			m_index = -1;
		}
	}
	
}
