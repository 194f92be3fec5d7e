using System;
using System.Xml;

namespace Alvovio.Installation.Xml
{
	/// <summary>
	/// Exception that indicates some kind of invalid or corrupted data in the input XML file
	/// </summary>
	public class XmlValidationException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlValidationException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public XmlValidationException(string message)
			:
				base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlValidationException"/> class.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception. If the <paramref name="inner"/> parameter is not a null reference, the 
		/// current exception is raised in a catch block that handles the inner exception.
		/// </param>
		public XmlValidationException(string message, Exception inner)
			:
				base(message, inner)
		{
		}

		/// <summary>
		/// Constructs an exception that indicates that a required node is not an Attribute node.
		/// </summary>
		/// <param name="reader"> The XmlReader that validates the input file. </param>
		/// <returns> An instance of XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException NodeIsNotAnAttribute(XmlReader reader)
		{
			// The message reads reader.NodeType, so a null reader is rejected here rather than
			// failing while the message is built.
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// The exception is returned, not thrown, so callers write "throw
			// XmlValidationException.NodeIsNotAnAttribute(reader)". The reader must still be on
			// the offending node, because its current NodeType goes into the message.
			return new XmlValidationException(String.Format(
				"Invalid node type '{0}' (expected Attribute).", reader.NodeType));
		}

		/// <summary>
		/// Constructs an exception that indicates that a required node is not an Element node.
		/// </summary>
		/// <param name="reader"> The XmlReader that validates the input file. </param>
		/// <returns> An instance of XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException NodeIsNotAnElement(XmlReader reader)
		{
			// The message reads reader.NodeType, so a null reader is rejected before it is used.
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// The reader must still be positioned on the node that failed, since the message
			// reports its current NodeType.
			return new XmlValidationException(String.Format(
				"Invalid node type '{0}' (expected Element or EndElement).", reader.NodeType));
		}

		/// <summary>
		/// Constructs an exception that indicates that current element does not have an attribute that must be present. 
		/// </summary>
		/// <param name="elementName">The name of the element that has missing attribute. Cannot be neither null nor an empty string.</param>
		/// <param name="attributeName">The name of the missing attribute. Cannot be neither null nor an empty string.</param>
		/// <returns> An instance of XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementIsMissingAttribute(
			string elementName,
			string attributeName)
		{
			// The arguments are checked in parameter order, so when both are empty the exception
			// names elementName.
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			if (String.IsNullOrEmpty(attributeName))
			{
				throw new ArgumentException("Required argument: 'attributeName'.", "attributeName");
			}

			// The element name fills the first placeholder and the attribute name the second.
			return new XmlValidationException(String.Format(
				"'{0}' element is missing '{1}' attribute.", elementName, attributeName));
		}

		/// <summary>
		/// Constructs an exception that indicates that current element does not have a child element that must be present. 
		/// </summary>
		/// <param name="elementName">The name of the element that has missing child element. Cannot be neither null nor an empty string.</param>
		/// <param name="childElementName">The name of the missing child element. Cannot be neither null nor an empty string.</param>
		/// <returns> An instance of XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementIsMissingChildElement(
			string elementName,
			string childElementName)
		{
			// The arguments are checked in parameter order, so when both are empty the exception
			// names elementName.
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			if (String.IsNullOrEmpty(childElementName))
			{
				throw new ArgumentException("Required argument: 'childElementName'.", "childElementName");
			}

			return new XmlValidationException(String.Format(
				"'{0}' element is missing '{1}' child element.", elementName, childElementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that current element does not have the required attributes. 
		/// </summary>
		/// <param name="elementName">The name of the element that has no attributes. Cannot be neither null nor an empty string.</param>
		/// <returns> An instance of XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementHasNoAttributes(string elementName)
		{
			// Use this when an element has no attributes at all. ElementIsMissingAttribute is for
			// a single named attribute that is absent.
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			return new XmlValidationException(String.Format(
				"'{0}' element has no attributes.", elementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element contains an attribute which is not supported by the format.
		/// </summary>
		/// <param name="elementName">The element that contains the unexpected attribute. Cannot be either null or an empty string.</param>
		/// <param name="attributeName">The name of the unexpected attribute. Cannot be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException UnexpectedAttribute(
			string elementName,
			string attributeName)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			// The arguments are checked in parameter order, so when both are empty the exception
			// names elementName.
			if (String.IsNullOrEmpty(attributeName))
			{
				throw new ArgumentException("Required argument: 'attributeName'.", "attributeName");
			}

			return new XmlValidationException(String.Format(
				"'{0}' element has unexpected attribute '{1}'.", elementName, attributeName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element contains a child element which is not supported by the format.
		/// </summary>
		/// <param name="elementName">The element that contains the unexpected child element. Cannot be either null or an empty string.</param>
		/// <param name="parentElementName">The name of the parent element. Cannot be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException UnexpectedElement(
			string parentElementName,
			string elementName)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'parentElementName'.", "parentElementName");
			}

			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			// The parent name fills the first placeholder and the child name the second, matching
			// the parameter order.
			return new XmlValidationException(String.Format(
				"'{0}' element has unexpected child element '{1}'.", parentElementName, elementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element is empty (has no text or markup).
		/// </summary>
		/// <param name="elementName"> The empty element. Cannot be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementIsEmpty(string elementName)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			// This one is about missing child elements. ElementHasNoContent is the one to use for
			// missing text.
			return new XmlValidationException(String.Format(
				"Element '{0}' is empty (has no child elements).",
				elementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element's text content is empty.
		/// </summary>
		/// <param name="elementName"> The empty element. Cannot be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementHasNoContent(string elementName)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			// This one is about empty text content. ElementIsEmpty is the one to use for missing
			// child elements.
			return new XmlValidationException(String.Format(
				"Element '{0}' has no content.",
				elementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element content is wrapped in the unexpected CDATA element.
		/// </summary>
		/// <param name="elementName">The element that contains unexpected CDATA. Can not be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementContentIsCData(string elementName)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			// Use this when CDATA is present but the element only accepts plain text.
			return new XmlValidationException(String.Format(
				"Content of element '{0}' is wrapped in an unsupported CDATA element.", 
				elementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element content is not wrapped in the required CDATA element.
		/// </summary>
		/// <param name="elementName">The element that lacks the required CDATA. Can not be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementContentIsNotCData(string elementName)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			// Use this when the element accepts only CDATA and plain text was found.
			return new XmlValidationException(String.Format(
				"Content of element '{0}' is not wrapped in the required CDATA element.", 
				elementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element content is neither plain text nor the CDATA container.
		/// </summary>
		/// <param name="elementName">The element in question. Can not be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementContentIsNotCDataOrText(string elementName)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			// Use this when the content is neither text nor CDATA, such as a nested element inside
			// a text-only element.
			return new XmlValidationException(String.Format(
				"Content of element '{0}' is neither text, nor text wrapped in a CDATA element (this element cannot contain other elements).", 
				elementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element contains an attribute which value cannot be empty string.
		/// </summary>
		/// <param name="elementName">The element that contains the empty attribute. Cannot be either null or an empty string.</param>
		/// <param name="attributeName">The name of the empty attribute. Cannot be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException AttributeIsEmpty(
			string elementName,
			string attributeName)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			if (String.IsNullOrEmpty(attributeName))
			{
				throw new ArgumentException("Required argument: 'attributeName'.", "attributeName");
			}

			// Unlike ElementIsMissingAttribute, the attribute name comes first in this message and
			// the element name second.
			return new XmlValidationException(String.Format(
				"Required attribute '{0}' of element '{1}' is empty (has no value).",
				attributeName, elementName));
		}

		/// <summary>
		/// Constructs an exception that indicates that the element contains an attribute which has unexpected value.
		/// </summary>
		/// <param name="attributeName">The name of the attribute. Cannot be either null or an empty string.</param>
		/// <param name="attributeValue"> The value of the attribute. Cannot be either null or an empty string.</param>
		/// <param name="reason"> The reason why the value is unexpected. Cannot be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException AttributeHasInvalidValue(
			string attributeName,
			string attributeValue,
			string reason)
		{
			// A null inner exception gives the same message as the four-argument overload.
			return AttributeHasInvalidValue(attributeName, attributeValue, reason, null);
		}

		/// <summary>
		/// Constructs an exception that indicates that the element contains an attribute which has unexpected value.
		/// </summary>
		/// <param name="attributeName">The name of the attribute. Cannot be either null or an empty string.</param>
		/// <param name="attributeValue"> The value of the attribute. Cannot be either null or an empty string.</param>
		/// <param name="reason"> The reason why the value is unexpected. Cannot be either null or an empty string.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a 
		/// null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException AttributeHasInvalidValue(
			string attributeName,
			string attributeValue,
			string reason,
			Exception innerException)
		{
			// The reason argument is not checked. A null reason formats as empty text, so the
			// message ends with "('')".
			if (String.IsNullOrEmpty(attributeName))
			{
				throw new ArgumentException("Required argument: 'attributeName'.", "attributeName");
			}

			// An empty value throws here. Report an empty attribute with AttributeIsEmpty instead.
			if (String.IsNullOrEmpty(attributeValue))
			{
				throw new ArgumentException("Required argument: 'attributeValue'.", "attributeValue");
			}

			return new XmlValidationException(String.Format(
				"'{0}' attribute has invalid value '{1}' ('{2}').",
				attributeName, attributeValue, reason), innerException);
		}

		/// <summary>
		/// Constructs an exception that indicates that the element has unexpected content.
		/// </summary>
		/// <param name="elementName">The name of the element. Cannot be either null or an empty string.</param>
		/// <param name="elementValue"> The content of the element. Cannot be either null or an empty string.</param>
		/// <param name="reason"> The reason why the content is unexpected. Cannot be either null or an empty string.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementHasUnexpectedContent(
			string elementName,
			string elementValue,
			string reason)
		{
			// A null inner exception gives the same message as the four-argument overload.
			return ElementHasUnexpectedContent(elementName, elementValue, reason, null);
		}

		/// <summary>
		/// Constructs an exception that indicates that the element has unexpected content.
		/// </summary>
		/// <param name="elementName">The name of the element. Cannot be either null or an empty string.</param>
		/// <param name="elementValue"> The content of the element. Cannot be either null or an empty string.</param>
		/// <param name="reason"> The reason why the content is unexpected. Cannot be either null or an empty string.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a 
		/// null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementHasUnexpectedContent(
			string elementName,
			string elementValue,
			string reason,
			Exception innerException)
		{
			if (String.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Required argument: 'elementName'.", "elementName");
			}

			// An empty value throws here. Report empty content with ElementHasNoContent instead.
			// The reason argument is not checked, and a null reason formats as empty text.
			if (String.IsNullOrEmpty(elementValue))
			{
				throw new ArgumentException("Required argument: 'elementValue'.", "elementValue");
			}

			return new XmlValidationException(String.Format(
				"'{0}' element has invalid value '{1}' ('{2}').",
				elementName, elementValue, reason), innerException);
		}

		/// <summary>
		/// Constructs an exception that indicates that the element uses an unexpected namespace URI.
		/// </summary>
		/// <param name="reader">The reader that contains the actual element's data. Cannot be null.</param>
		/// <param name="expectedNamespaceUri">The expected namespace URI that is not the one used by the actual element. Cannot be null.</param>
		/// <returns> An instance of the XmlValidationException class. Cannot be null. </returns>
		public static XmlValidationException ElementHasUnexpectedNamespace(
			XmlReader reader, 
			string expectedNamespaceUri)
		{
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Only null is rejected. An empty string is accepted and stands for the no-namespace
            // case.
            if (expectedNamespaceUri == null)
            {
                throw new ArgumentNullException("expectedNamespaceUri");
            }

			// reader.Name is the qualified name, prefix included, and reader.NamespaceURI is the
			// namespace actually found, so the reader must still be on the element.
			return new XmlValidationException(
				String.Format(
					"Element '{0}' has unexpected namespace '{1}' (should be '{2}').",
					reader.Name,
					reader.NamespaceURI,
					expectedNamespaceUri));
		}
	}
}
