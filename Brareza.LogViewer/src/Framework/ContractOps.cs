/*
 * Guard helpers that throw VerifyException with a fixed message when a check fails.
 * VerifyException supplies the usual exception constructors, including the protected serialization
 * one.
 */
using System;
using System.Runtime.Serialization;

namespace Brareza.LogViewer.Framework
{
	public static class Verify
	{
		public static void NotNull<T>( T value ) where T: class
		{
			if ( value == null )
			{
				throw new VerifyException( "Value cannot be null." );
			}
		}

		public static void IsTrue( bool b )
		{
			if ( !b )
			{
				throw new VerifyException( "Value cannot be FALSE" );
			}
		}

		public static void NotEmpty( Guid guid )
		{
			if ( guid == Guid.Empty )
			{
				throw new VerifyException( "Value cannot be Guid.Empty" );
			}
		}

		public static void NotWhitespace( string value )
		{
			// Null is mapped to empty, so null, "" and "   " all throw.
			if ( ( value ?? String.Empty ).Trim().Length == 0 )
			{
				throw new VerifyException( "Value cannot be a null, empty or whitespace only." );
			}
		}

		public static void GreaterThanZero( double value )
		{
			// Zero and negatives throw; NaN passes because NaN <= 0 is false.
			if ( value <= 0 )
			{
				throw new VerifyException( "Value must be greater than zero." );
			}
		}
	}

	[Serializable]
	public class VerifyException : Exception
	{
		public VerifyException()
			: base( "Value is invalid." )
		{ }

		public VerifyException( string message )
			: base( message )
		{ }

		public VerifyException( string message, Exception inner )
			: base( message, inner )
		{ }

		protected VerifyException( 
			SerializationInfo info, 
			StreamingContext context ) : base( info, context )
		{ }
	}
}
