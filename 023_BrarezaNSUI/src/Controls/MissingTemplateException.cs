using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// A templated control was rendered without one of the templates it requires.
	/// </summary>
	[Serializable]
	public class MissingTemplateException : BrireRenException
	{
		private readonly string m_templateName;

		public MissingTemplateException(string message, string templateName) : base(message)
		{
			m_templateName = templateName;
		}

		protected MissingTemplateException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public string TemplateName
		{
			get { return m_templateName; }
		}
	}
}
