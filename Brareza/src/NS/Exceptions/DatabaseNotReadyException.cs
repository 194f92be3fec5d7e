using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Brareza.NS.Exceptions
{
	/// <summary>
	/// The exception that is thrown in response to an database not ready error. The Message property always contains an english version of the error message.
	/// </summary>
	[Serializable()]
	public class DatabaseNotReadyException : BrireRenException
	{
		/// <summary>
		/// Instantiates a instance of DatabaseNotReadyException.
		/// </summary>
		public DatabaseNotReadyException() : base() { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenException.#ctor(System.String)']/*" />
		public DatabaseNotReadyException(String message) : base(message) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenException.#ctor(System.String,System.Exception)']/*" />
		public DatabaseNotReadyException(String message, Exception inner) : base(message, inner) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenException.#ctor(System.String,System.Object[])']/*" />
		public DatabaseNotReadyException(String message, object[] messageParms) : base(message, messageParms) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenException.#ctor(System.String,System.Object[],System.Exception)']/*" />
		public DatabaseNotReadyException(string message, object[] messageParms, Exception inner) : base(message, messageParms, inner) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenDatabaseNotReadyException.#ctor(System.String,System.Object[],System.String)']/*" />
		public DatabaseNotReadyException(string messageRef, object[] messageParms, string resBaseName) : base(messageRef, messageParms, resBaseName) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenDatabaseNotReadyException.#ctor(System.String,System.Object[],System.String,System.Exception)']/*" />
		public DatabaseNotReadyException(string messageRef, object[] messageParms, string resBaseName, Exception inner) : base(messageRef, messageParms, resBaseName, inner) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenDatabaseNotReadyException.#ctor(System.String,System.Object[],System.String,System.Reflection.Assembly)']/*" />
		public DatabaseNotReadyException(string messageRef, object[] messageParms, string resBaseName, Assembly resAssembly) : base(messageRef, messageParms, resBaseName, resAssembly) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenDatabaseNotReadyException.#ctor(System.String,System.Object[],System.String,System.Reflection.Assembly,System.Exception)']/*" />
		public DatabaseNotReadyException(string messageRef, object[] messageParms, string resBaseName, Assembly resAssembly, Exception inner) : base(messageRef, messageParms, resBaseName, resAssembly, inner) { }
		/// <include file="DocumentationSnippets.xml" path="doc/exception/member[@name='M:BrireRenDatabaseNotReadyException.#ctor(System.Runtime.Serialization.SerializationInfo,System.Runtime.Serialization.StreamingContext)']/*" />
		protected DatabaseNotReadyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
