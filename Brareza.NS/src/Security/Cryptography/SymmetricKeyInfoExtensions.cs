/*
 * Bit-mask tests on SymmetricKeyInfo.SKIEncryptionLogic values, written as extension methods. The
 * four named helpers each pass one enum member to Is, so each is true only when all bits of that
 * member are set.
 */
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.NS.Security.Cryptography
{
	internal static class SymmetricKeyInfoExtensions
	{
		/// <summary>
		/// True only when every bit of t is set in me: for me = 0b0101, t = 0b0001 gives true and t
		/// = 0b0011 gives false. A zero t always gives true.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool Is( this SymmetricKeyInfo.SKIEncryptionLogic me, SymmetricKeyInfo.SKIEncryptionLogic t )
		{
			return ( me & t ) == t;
		}
		/// <summary>
		/// True when me and t share at least one bit, so me = 0b0101 with t = 0b0011 gives true. A
		/// zero t always gives false.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsAny( this SymmetricKeyInfo.SKIEncryptionLogic me, SymmetricKeyInfo.SKIEncryptionLogic t )
		{
			return ( me & t ) != 0;
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsRandomIV( this SymmetricKeyInfo.SKIEncryptionLogic me )
		{
			return me.Is( SymmetricKeyInfo.SKIEncryptionLogic.kRandomIV );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsLegacyKey( this SymmetricKeyInfo.SKIEncryptionLogic me )
		{
			return me.Is( SymmetricKeyInfo.SKIEncryptionLogic.kLegacyKey );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsFIPS( this SymmetricKeyInfo.SKIEncryptionLogic me )
		{
			return me.Is( SymmetricKeyInfo.SKIEncryptionLogic.kFIPS );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsHardcodedKey( this SymmetricKeyInfo.SKIEncryptionLogic me )
		{
			return me.Is( SymmetricKeyInfo.SKIEncryptionLogic.kHardcodedKey );
		}
	}
}
