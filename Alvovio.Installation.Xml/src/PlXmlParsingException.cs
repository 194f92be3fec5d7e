using System;

namespace Alvovio.Installation.Xml
{
	/// <summary>
	/// Exception thrown when there are problems parsing/writing a product listing
	/// </summary>
    public class PlXmlParsingException : ProductListingException
	{
		/// <summary>
		/// Default ctor
		/// </summary>
        public PlXmlParsingException()
            : base()
        {
        }


		/// <summary>
		/// Constructs a new instance of <see cref="PlXmlParsingException"/> 
		/// with the given message.
		/// </summary>
		/// <param name="message">Exception description text</param>
        public PlXmlParsingException(string message)
            : this(message, null)
        {
        }


		/// <summary>
		/// Constructs a new instance of <see cref="PlXmlParsingException"/> 
		/// with the specified message and inner exception.
		/// </summary>
		/// <param name="message">Exception description text</param>
		/// <param name="inner">An existing exception that gets wrapped by this one.</param>
        public PlXmlParsingException(string message, Exception inner)
            :
                base(message, inner)
        {
        }
	}
}
