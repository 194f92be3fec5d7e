using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Reflection;

namespace Brareza.NS.Exceptions
{
	/// <summary>
	/// The exception that is thrown in response to an item import error. The Message property always contains an english version of the error message.
	/// </summary>
	[Serializable()]
	public class BrireRenItemImportException : BrireRenException
	{
		/// <summary>
		/// Instantiates an instance of BrireRenItemImportException.
		/// </summary>
		public BrireRenItemImportException() : base() { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.String)']/*" />
		public BrireRenItemImportException(String message) : base(message) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.String,System.Exception)']/*" />
		public BrireRenItemImportException(String message, Exception inner) : base(message, inner) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.String,System.Object[])']/*" />
		public BrireRenItemImportException(String message, object[] messageParms) : base(message, messageParms) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.String,System.Object[],System.Exception)']/*" />
		public BrireRenItemImportException(string message, object[] messageParms, Exception inner) : base(message, messageParms, inner) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.String,System.Object[],System.String)']/*" />
		public BrireRenItemImportException(string messageRef, object[] messageParms, string resBaseName) : base(messageRef, messageParms, resBaseName) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.String,System.Object[],System.String,System.Exception)']/*" />
		public BrireRenItemImportException(string messageRef, object[] messageParms, string resBaseName, Exception inner) : base(messageRef, messageParms, resBaseName, inner) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.String,System.Object[],System.String,System.Reflection.Assembly)']/*" />
		public BrireRenItemImportException(string messageRef, object[] messageParms, string resBaseName, Assembly resAssembly) : base(messageRef, messageParms, resBaseName, resAssembly) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.String,System.Object[],System.String,System.Reflection.Assembly,System.Exception)']/*" />
		public BrireRenItemImportException(string messageRef, object[] messageParms, string resBaseName, Assembly resAssembly, Exception inner) : base(messageRef, messageParms, resBaseName, resAssembly, inner) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenItemImportException.#ctor(System.Runtime.Serialization.SerializationInfo,System.Runtime.Serialization.StreamingContext)']/*" />
		protected BrireRenItemImportException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
