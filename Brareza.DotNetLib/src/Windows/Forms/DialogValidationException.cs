/*
 * An exception that carries the control that failed validation, so a handler can show the message
 * and then call Focus to take the user there. The control may be null, and then Focus does
 * nothing.
 */
using System;

namespace Brareza.DotNetLib.Windows.Forms
{
	/// <summary>
	/// Exception Class for reporting validation errors
	/// derived from Exception Class
	/// </summary>
	///
	[Serializable]
	public class DialogValidationException : Exception
	{
		protected System.Windows.Forms.Control m_Control = null;

		public System.Windows.Forms.Control Control
		{
			get
			{
				return m_Control;
			}
		}

		public DialogValidationException(string Description, System.Windows.Forms.Control InvalidControl) : base(Description)
		{
			m_Control = InvalidControl;
		}

        public DialogValidationException(string Description, Exception setInnerException, System.Windows.Forms.Control InvalidControl)
            : base(Description, setInnerException)
        {
            m_Control = InvalidControl;
        }

        public void Focus()
		{
			if (m_Control != null)
			{
				m_Control.Focus();
				// Compares exact types, so text is selected only for a plain TextBox and not for a
				// class derived from it.
				if (typeof(System.Windows.Forms.TextBox) == Control.GetType())
				{
					(m_Control as System.Windows.Forms.TextBox).SelectAll();
				}
			}
		}
	}
}
