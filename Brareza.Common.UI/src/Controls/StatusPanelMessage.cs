/*
 * Holds one status message with its StatusType, compares messages by value, and converts to and
 * from a two-element object array for view state.
 */
using System;

namespace Brareza.Common.UI.Controls
{
	internal class StatusPanelMessage
	{
		private string m_message;
		private StatusType m_msgType;

		public StatusPanelMessage(string message, StatusType type)
		{
			// Null is refused here and by the Message setter; GetHashCode calls
			// Message.GetHashCode, which needs a non-null string.
			if (message == null) 
			{
				throw new ArgumentNullException(
					"message", 
					"The argument 'message' cannot be null. Use 'String.Empty' instead."
					);
			}

			m_message = message;
			m_msgType = type;
		}
		/// <summary>
		/// Rebuilds a message from ToViewState's output, with slot 0 as the text and slot 1 as the
		/// type; any other length is rejected, and elements of the wrong type fail the casts.
		/// </summary>
		public StatusPanelMessage(object[] viewstate) 
		{
			if (viewstate == null) 
			{
				throw new ArgumentNullException("viewstate", "The argument 'viewstate' cannot be null.");
			}
			if (viewstate.Length != 2) 
			{
				throw new ArgumentException(
					"The array argument 'viewstate' is not of correct length. The array must have a length of 2.",
					"viewstate"
					);
			}

			m_message = (string)viewstate[0];
			m_msgType = (StatusType)viewstate[1];
		}

		public string Message
		{
			get { return m_message; }
			set 
			{
				if (value == null) 
				{
					throw new ArgumentNullException(
						"Message", 
						"The property 'Message' cannot be null. Use 'String.Empty' instead."
						);
				}
				m_message = value; 
			}
		}

		public StatusType Type
		{
			get { return m_msgType; }
			set { m_msgType = value; }
		}

		public bool Equals(StatusPanelMessage msg)
		{
			return (this.Message == msg.Message && this.Type == msg.Type);
		}
		public override bool Equals(object obj)
		{
			StatusPanelMessage msg = obj as StatusPanelMessage;
			if (msg == null)
				return false;
			else
				return Equals(msg);
		}
		/// <summary>
		/// Combines the same two fields that Equals compares, so equal messages share a hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCodeCombiner.Combine(Message.GetHashCode(), Type.GetHashCode());
		}
		/// <summary>
		/// The slot order here must match the array constructor above.
		/// </summary>
		public object[] ToViewState() 
		{
			object[] viewstate = new object[2];
			viewstate[0] = Message;
			viewstate[1] = Type;
			return viewstate;
		}
	}
}
