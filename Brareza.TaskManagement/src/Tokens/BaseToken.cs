using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Text;
using Brareza.NS;
using static Brareza.NS.Configuration.Core;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.GroupCommunications;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Tokens;
using TextParsing = Brareza.Diagnostics.Utility.TextParsing;


namespace Brareza.TaskManagement.Tokens
{
	/// <summary>
	/// Abstract base for token definitions. It also owns the process-wide caches that map token
	/// names (including numbered variants) to their definitions and resolve token values.
	/// </summary>
	[Guid("94a0b37f-9d3c-424d-b846-ed818c2df169")]
	public abstract class BaseToken : ManagementItem 
	{
		#region Static constants

		private const string LogCategory = "BaseToken";

		internal const string SettingsRegistryKey = "SOFTWARE\\Brareza\\TaskManagement\\Settings\\Tokens";
		internal const string NameMatchedTokenCacheSize = "MatchedTokenCacheSize";
		internal const int DefaultMatchedTokenCacheSize = 10000;
		/// <summary>
		/// Numbered parts of a name are either a brace-wrapped index such as {3} or a bare run of
		/// digits. Splitting on this pattern leaves only the text around them, so DRIVE2 and
		/// DRIVE{0} both split to "DRIVE" and "".
		/// </summary>
		internal const string CompositeNamePatern = @"(\{[\d]+\})|([\d]+)";

		#endregion


		#region Static data members

		/// <summary>
		/// The registry value is re-read at most every 5 seconds, so a changed limit takes effect
		/// without a restart.
		/// </summary>
		private static readonly Brareza.NS.Licensing.LicenseUtil.TimedValue<int> MatchedTokenCacheSizeInstance =
			new Brareza.NS.Licensing.LicenseUtil.TimedValue<int>(
				TimeSpan.FromSeconds(5.0),
				() => RegistryHelper.GetValue(SettingsRegistryKey, NameMatchedTokenCacheSize, DefaultMatchedTokenCacheSize));

		/// <summary>
		/// ExplicitCapture makes the unnamed groups non-capturing. Without it, Split would insert
		/// the matched digits into its result, and numbered names would never compare equal.
		/// </summary>
		private static readonly Regex CompositeNamePaternRegex =
			new Regex(CompositeNamePatern, RegexOptions.Compiled | RegexOptions.ExplicitCapture);

		/// <summary>
		/// Stores both tokens by name and matched tokens
		/// </summary>
		private static readonly NSSharedCache<string, object> TokenCache =
			new NSSharedCache<string, object>(5, "TsTokenCache")
				{
					AbsoluteExpiryInterval = TimeSpan.FromMinutes(10.0)
				};

		#endregion


		#region TokenCacheKeys class

		/// <summary>
		/// One cache holds all three entries, so ClearTokenCache can drop them together through
		/// AllKeys.
		/// </summary>
		private static class TokenCacheKeys
		{
			public const string TokensByName    = "TokensByName";
			public const string TokensByGuid    = "TokensByGuid";
			public const string MatchedTokens   = "MatchedTokens";

			public static readonly string[] AllKeys =
				{
					TokensByName,
					TokensByGuid,
					MatchedTokens
				};
		}

		#endregion


		#region Member data

		protected string m_baseTokenName = string.Empty;

		#endregion


		#region Construction

		public BaseToken()
		{
		}

		#endregion


		public abstract string Parse(string tokenText);


		/// <summary>
		/// Base token name cannot be null.
		/// </summary>
		public string BaseTokenName
		{
			get { return m_baseTokenName; }
			set
			{
				if( !base.ItemLoadFlags.IsWriteable() )
				{
					throw new ReadOnlyException();
				}

				// Stored upper-cased because lookups in the name map are case-sensitive. GetToken
				// upper-cases its argument to match.
				m_baseTokenName = (value ?? string.Empty).ToUpper();
			}
		}


		#region MatchedTokensCacheEntry

		/// <summary>
		/// Created on first use while the lock is held, so two threads cannot each install their
		/// own dictionary. Callers must hold the same lock while reading or changing it.
		/// </summary>
		private static IDictionary<string, TokenMatchResult> MatchedTokensCacheEntry
		{
			get
			{
				lock( TokenCache.InternalSyncObject )
				{
					object objectValue;
					if( TokenCache.TryGetValue(TokenCacheKeys.MatchedTokens, out objectValue) )
					{
						return (IDictionary<string, TokenMatchResult>)objectValue;
					}

					var tokenMatchCache = new NullableDictionary<string, TokenMatchResult>(5);
					TokenCache[TokenCacheKeys.MatchedTokens] = tokenMatchCache;

					return tokenMatchCache;
				}
			}
		}

		#endregion


		#region TokensByNameCacheEntry

		/// <summary>
		/// Gets all tokens, indexed by their base names (not token names, since these include version numbers, etc.)
		/// </summary>
		private static IDictionary<string, BaseToken> TokensByNameCacheEntry
		{
			get
			{
				lock( TokenCache.InternalSyncObject )
				{
					object objectValue;
					// On a cache miss the list is loaded from the database while the lock is held.
					// LoadTokenList stores the map in the cache before it returns.
					IDictionary<string, BaseToken> tokens =
						TokenCache.TryGetValue(TokenCacheKeys.TokensByName, out objectValue)
							? (IDictionary<string, BaseToken>)objectValue
							: LoadTokenList();

					return tokens;
				}
			}
		}

		#endregion


		#region GetTokensByName

		/// <summary>
		/// For read-access to the token map; don't write to this dictionary; use issue an invalidate and load the tokens again.
		/// </summary>
		public static IDictionary<string, BaseToken> GetTokensByName() { return TokensByNameCacheEntry; }

		#endregion


		#region ClearTokenCache

		/// <summary>
		/// Clears the token cache(s).
		/// </summary>
		/// <remarks>Constantly having to recall or retrieve this list would kill performance.
		/// This list needs to be cached against the Model Synchronization Stamp so that it will fetch the
		/// list again when someone changes a token definition.</remarks>
		public static void ClearTokenCache()
		{
			lock( TokenCache.InternalSyncObject )
			{
				// Invalidate all of the cache entries
				TokenCache.InvalidateMultiple(TokenCacheKeys.AllKeys);
				// Forces the next size read to go back to the registry instead of waiting out the
				// 5 second window.
				MatchedTokenCacheSizeInstance.Reset();
			}

			if( EventLog.IsProfile && LogHelper.Tokens > 0 )
			{
				EventLog.ReportProfile("(Cache reset) all token caches cleared.", LogCategory);
			}
		}

		#endregion


		#region RemoveExcessCachedTokenMatches

		internal static void RemoveExcessCachedTokenMatches()
		{
			int maxSize = MatchedTokenCacheSize;
			int count = MatchedTokensCacheEntry.Count;
			// A limit of zero or less turns trimming off.
			if( maxSize <= 0 || count <= maxSize )
			{
				return;
			}

			ICollection<KeyValuePair<string, TokenMatchResult>> pairs = RemoveExcess(maxSize);

			if( IsLoggableCacheChange(pairs) )
			{
				ReportVerbose(string.Format("(Cache remove) token match results excess ({0} / {1}):", maxSize, count), pairs);
			}
		}

		private static ICollection<KeyValuePair<string, TokenMatchResult>> RemoveExcess(int maxSize)
		{
			lock( TokenCache.InternalSyncObject )
			{
				// The count is checked again under the lock, because another thread may have
				// trimmed the cache since the caller's unlocked check.
				int overflow = MatchedTokensCacheEntry.Count - maxSize;
				if( overflow <= 0 )
				{
					return null;
				}

				// Removes the first entries in the dictionary's enumeration order, not the least
				// recently touched ones. The result is copied to a list before removal because the
				// dictionary cannot change while it is being enumerated.
				List<KeyValuePair<string, TokenMatchResult>> toRemove = MatchedTokensCacheEntry.Take(overflow).ToList();

				foreach( var entry in toRemove )
				{
					MatchedTokensCacheEntry.Remove(entry.Key);
				}

				return toRemove;
			}
		}

		#endregion


		#region RemoveOldCachedTokenMatches

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static void RemoveOldCachedTokenMatches()
		{
			CleanupExpired(GetTokensByName());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void CleanupExpired(IDictionary<string, BaseToken> cache)
		{
			IDictionary<string, TokenMatchResult> pairs = RemoveExpired(cache);

			if( IsLoggableCacheChange(pairs) )
			{
				ReportVerbose("(Cache remove) token match results expired:", pairs);
			}
		}

		private static IDictionary<string, TokenMatchResult> RemoveExpired(IDictionary<string, BaseToken> cache)
		{
			lock( TokenCache.InternalSyncObject )
			{
				DateTime now = DateTime.UtcNow;
				IDictionary<string, TokenMatchResult> entriesToRemove = null;

				foreach( var entry in MatchedTokensCacheEntry )
				{
					// An entry stays only if it has not expired and its matched name still exists
					// in the current map. Otherwise it is collected for removal, including entries
					// whose matched name is null.
					if( entry.Value.Expires > now )
					{
						if( cache.ContainsKey(entry.Value.MatchedTokenName) )
						{
							continue;
						}
					}
					if( entriesToRemove == null )
					{
						entriesToRemove = new Dictionary<string, TokenMatchResult>(3);
					}
					entriesToRemove.Add(entry);
				}

				if( entriesToRemove == null || entriesToRemove.Count <= 0 )
				{
					return null;
				}

				foreach( string key in entriesToRemove.Keys )
				{
					MatchedTokensCacheEntry.Remove(key);
				}

				return entriesToRemove;
			}
		}

		#endregion


		private static void ReportVerbose(string message, ICollection<KeyValuePair<string, TokenMatchResult>> pairs)
		{
			StringBuilder sb = StringBuilderOps.Get(message).AppendLine();
			foreach( var entry in pairs )
			{
				sb.Append(' ').AppendLine(entry.Value.ToString());
			}
			EventLog.ReportVerbose(StringBuilderOps.Exit(ref sb), LogCategory);
		}

		/// <summary>
		/// Logs only when there is something to report and the token log level is above logLevel,
		/// which defaults to 1.
		/// </summary>
		private static bool IsLoggableCacheChange<T>(ICollection<T> pairs, int logLevel = 1)
		{
			return pairs != null
			       && pairs.Count > 0
			       && LogHelper.Tokens > logLevel
			       && EventLog.IsVerbose;
		}


		/// <summary>
		/// Forces a re-evaluation of a specified token's match to the token map.
		/// </summary>
		/// <param name="tokenName"></param>
		/// <remarks>
		/// This is used, for example, when a new version of a token is created, so that any old token match will not be used any more.
		/// </remarks>
		internal static void InvalidateCachedTokenMatch(string tokenName)
		{
			lock( TokenCache.InternalSyncObject )
			{
				MatchedTokensCacheEntry.Remove(tokenName);
			}
		}

		
		#region AddMatchedTokenResult

		private static TokenMatchResult AddMatchedTokenResult(string sourceTokenName, string matchedTokenName)
		{
			var match = new TokenMatchResult(sourceTokenName, matchedTokenName);

			lock( TokenCache.InternalSyncObject )
			{
				MatchedTokensCacheEntry[sourceTokenName] = match;
			}

			if( EventLog.IsVerbose && LogHelper.Tokens > 1 )
			{
				EventLog.ReportVerbose("(Cache add) token match result: " + match, LogCategory);
			}

			return match;
		}

		#endregion


		#region AddMatchedTokenResult

		/// <summary>
		/// Same as the name overload, but the match is built from the token object itself.
		/// </summary>
		private static TokenMatchResult AddMatchedTokenResult(string sourceTokenName, BaseToken token)
		{
			var match = new TokenMatchResult(sourceTokenName, token);

			lock( TokenCache.InternalSyncObject )
			{
				MatchedTokensCacheEntry[sourceTokenName] = match;
			}

			if( EventLog.IsVerbose && LogHelper.Tokens > 1 )
			{
				EventLog.ReportVerbose("(Cache add) token match result: " + match, LogCategory);
			}

			return match;
		}

		#endregion


		/// <summary>
		/// A clone is returned to protect the internal collection from side-effects.
		/// </summary>
		/// <returns></returns>
		internal static Dictionary<string, TokenMatchResult> GetMatchedTokens()
		{
			lock( TokenCache.InternalSyncObject )
			{
				return MatchedTokensCacheEntry.ToDictionary(entry => entry.Key, entry => entry.Value);
			}
		}


		/// <summary>
		/// Attempts to perform a direct match on the token name, resulting in null if not found.
		/// </summary>
		/// <param name="tokenName">Name of the token.</param>
		/// <param name="touch"></param>
		/// <returns>Null if not found.</returns>
		private static TokenMatchResult TryMatchToken(string tokenName, bool touch = true)
		{
			// Touching a hit refreshes its entry, presumably its expiry time, so names in regular
			// use are not dropped by RemoveExpired.
			lock( TokenCache.InternalSyncObject )
			{
				TokenMatchResult match;
				if( !MatchedTokensCacheEntry.TryGetValue(tokenName, out match) )
				{
					return null;
				}

				if( touch )
				{
					match.Touch();
				}

				return match;
			}
		}

		/// <summary>
		/// Finds the specified token matching, adds it to the cache, and returns the result.
		/// </summary>
		/// <param name="tokenName">Name of the token.</param>
		/// <param name="nullWhenMissing"></param>
		/// <returns></returns>
		internal static TokenMatchResult MatchToken(string tokenName, bool nullWhenMissing = false)
		{
			TokenMatchResult match = TryMatchToken(tokenName);
			if( match != null )
			{
				if( EventLog.IsProfile && LogHelper.Tokens > 2 )
				{
					EventLog.ReportProfile("(Cache hit) token match result: " + match, LogCategory);
				}

				return match;
			}

			try
			{
				// Exceptions from matching, such as a failed token load, are logged and then
				// treated as a miss.
				match = ReMatchToken(tokenName);
				if( match != null )
				{
					return match;
				}
			}
			catch( Exception ose )
			{
				if( EventLog.IsVerbose )
				{
					EventLog.ReportException(EventLog.SEVERITY_VERBOSE,
											 "Failed to match token: '" + tokenName + (nullWhenMissing ? "', null will be returned" : "', token name will be returned"),
											 ose);
				}
			}

			// This fallback result is not cached, so every later call for the same name tries to
			// match again.
			return nullWhenMissing ? null : new TokenMatchResult(tokenName, (string)null);
		}


		private static bool InTokenMap(string tokenName, out BaseToken token)
		{
			if( GetTokensByName() is IDictionary<string, BaseToken> map
				&& map.TryGetValue(tokenName, out token) )
			{
				return true;
			}

			token = null;
			return false;
		}

		private static IList<KeyValuePair<string, BaseToken>> GetCompositeTokens()
		{
			if( !(GetTokensByName() is IDictionary<string, BaseToken> map) )
			{
				return EmptyList<KeyValuePair<string, BaseToken>>.Instance;
			}

			// Only names containing '{' serve as templates for numbered variants.
			return map.Where(t => t.Key.IndexOf('{') >= 0).ToList();
		}

		private static TokenMatchResult ReMatchToken(string tokenName)
		{
			BaseToken token;
			if( InTokenMap(tokenName, out token) )
			{
				return AddMatchedTokenResult(tokenName, token);
			}

			string[] sourceNameParts = CompositeNamePaternRegex.Split(tokenName);
			if( sourceNameParts.Length == 1 )
			{
				// A name with no digits cannot match a template. The result is returned without
				// being cached, so the map is consulted again next time.
				return new TokenMatchResult(tokenName, (string)null);
			}

			foreach( var pair in GetCompositeTokens() )
			{
				string[] existingNameParts = CompositeNamePaternRegex.Split(pair.Key);
				if( existingNameParts.Length != sourceNameParts.Length )
				{
					continue;
				}

				// Every part of the requested name must equal some part of the template, ignoring
				// case and position, and both must have the same number of parts. For example,
				// DISK7 matches DISK{0} because both split to "DISK" and "".
				bool nameMatchesTmpl = sourceNameParts.All(
					sourceNamePart => existingNameParts.Any(
						existingNamePart => String.Compare(existingNamePart, sourceNamePart, StringComparison.OrdinalIgnoreCase) == 0
					)
				);

				if( nameMatchesTmpl )
				{
					// Match: Found a composite match!

					return pair.Value != null
							   ? AddMatchedTokenResult(tokenName, pair.Value)
							   : AddMatchedTokenResult(tokenName, pair.Key);
				}
			}

			// No match for composite found
			return null;
		}


		/// <summary>
		/// Loads the tokens.
		/// </summary>
		/// <param name="tokens"></param>
		internal static void LoadTokens(Dictionary<string, BaseToken> tokens)
		{
			lock( TokenCache.InternalSyncObject )
			{
				IDictionary<string, BaseToken> map =
					tokens != null && tokens.Count > 0
						? new Dictionary<string, BaseToken>(tokens)
						: EmptyDictionary<string, BaseToken>.Instance;

				SetTokenMap(map);
			}
		}


		/// <summary>
		/// Sets the token map, after ensuring that it is read only.
		/// </summary>
		/// <param name="tokens"></param>
		private static IDictionary<string, BaseToken> SetTokenMap(IDictionary<string, BaseToken> tokens)
		{
			// A map that is already read-only is stored as it is. An empty or null map is replaced
			// by the shared empty instance, and any other map is wrapped read-only so readers
			// cannot change it.
			tokens =
				tokens != null && tokens.IsReadOnly
					? tokens
					: tokens != null && tokens.Count > 0
						  ? new ReadOnlyDictionary<string, BaseToken>(tokens)
						  : EmptyDictionary<string, BaseToken>.Instance;
			TokenCache[TokenCacheKeys.TokensByName] = tokens;
			return tokens;
		}


		/// <summary>
		/// Loads the token list.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// Cleans the cache (that is, removes the entries that are logically "stale"; it doesn't clear the cache completely).
		/// </remarks>
		protected internal static IDictionary<string, BaseToken> LoadTokenList()
		{
			using( EventLog.IMeasureOperation measurer = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.Tokens > 0,
			                                     "Retrieving tokens from database", LogCategory, "LoadTokenList") )
			using( AdminDatabaseContext.GetTopContext() )
			{
				try
				{
					// Pull the tokens from the database

					Set<Guid> guids = DatabaseAbilities.ExecuteGuidSet("exec tmSelectAllItemsByBaseClassGuid @BaseClassGuid", 
																				23, "@BaseClassGuid", typeof(BaseToken).GUID);
					if( measurer != null )
					{
						measurer.AttachResult("tokens", guids.Count);
					}

					IDictionary<string, BaseToken> tokenMap;

					lock( TokenCache.InternalSyncObject )
					{
						tokenMap = new Dictionary<string, BaseToken>(guids.Count);
						bool logVerbose = LogHelper.Tokens > 0 && EventLog.IsVerbose;

						foreach( Guid guid in guids )
						{
							BaseToken token;
							// Items that cannot be loaded are skipped. NoCache makes each
							// definition come fresh from the database.
							if( !Item.TryGetItem(guid, null, ItemLoadFlags.NoCache, out token) )
							{
								continue;
							}

							string baseTokenName = token.BaseTokenName;

							// When two tokens share a base name, the first one enumerated wins and
							// the rest are only warned about.
							if( !tokenMap.ContainsKey(baseTokenName) )
							{
								tokenMap.Add(baseTokenName, token);
							}
							else
							{
								EventLog.ReportWarning("There is more than one token with the base name '" + baseTokenName
												  + "', token " + token + " will not be used.", LogCategory);
							}

							if( logVerbose )
							{
								EventLog.ReportVerbose("(Cache add) token is added: " + Item.ToString(token) + ", base name='" + baseTokenName + "'", LogCategory);
							}
						}

						// Tell the cache to reference by Name
						tokenMap = SetTokenMap(tokenMap);
					}

					// Old matches may point at tokens that were just renamed or deleted. These two
					// calls drop those matches and trim the cache to its size limit.
					RemoveOldCachedTokenMatches();

					RemoveExcessCachedTokenMatches();

					return tokenMap;
				}
				catch( Exception ose )
				{
					EventLog.ReportException("Failed to load tokens.", ose);
					// The empty result is not stored in the cache, so the next access tries the
					// database again.
					return EmptyDictionary<string, BaseToken>.Instance;
				}
			}
		}


		#region ReplaceServerTokenCallback

		/// <summary>
		/// Replaces the specified token with the appropriate values.
		/// </summary>
		/// <param name="tokenText">The token text.</param>
		/// <param name="tokenName">The name of the token.</param>
		/// <param name="state">The state object passed to TextParsing.ReplaceTokens.  Should be a TokenDefinitionCollection object.</param>
		/// <returns>The string to use to replace the specified token with.</returns>
		protected static string ReplaceServerTokenCallback(string tokenText, string tokenName, object state)
		{
			using( CodeProfiler profiling = CodeProfiler.StartProfiling(LogCategory, "ReplaceServerTokenCallback") )
			{
				if( profiling != null )
				{
					CodeProfiler.Attach(profiling, "tokenText", tokenText);
					CodeProfiler.Attach(profiling, "tokenName", tokenName);
				}

				// Names starting with '!' are resolved on the client, so the server substitutes an
				// empty string.
				if( '!' == tokenName[0] )
				{
					// This token means that it is replaced by the client
					return string.Empty;
				}

				string retVal = string.Empty;
				
				TokenDefinitionCollection tempTokens = ((TokenDefinitionCollection)state);
			
				// Only names listed in the supplied collection are looked up as defined tokens.
				// Any other name is tried as a built-in value.
				if( tempTokens.Contains(tokenName) )
				{
					// Look for the token definition.
					BaseToken token = FindToken(tokenName);

					if( token != null )
					{
						string sqlStatement = token.Parse(tokenText);

						if( !string.IsNullOrEmpty(sqlStatement) )
						{
							// The token's SQL statement is run and its first value becomes the
							// replacement. Built-in tokens inside the statement are expanded
							// first.
							retVal = GetSqlTokenValue(sqlStatement);
						}
					}
				}
				else 
				{
					// Look for an environment variable macro
					string value = GetBuiltInTokenValue(tokenName);
					if( string.Empty != value )
					{
						retVal = value;
					}
				}

				if( profiling != null )
				{
					CodeProfiler.Attach(profiling, "retVal", retVal);
				}

				return retVal;
			}
		}

		#endregion

		#region ReplaceBuiltInTokens

		/// <summary>
		/// Replaces any builtin tokens with their appropriate values already present.
		/// </summary>
		/// <param name="baseString">String to replace.</param>
		/// <returns>
		/// String with current tokens replaced.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string ReplaceBuiltInTokens(string baseString)
		{
			return TextParsing.ReplaceTokens(baseString, "%", ReplaceBuiltInTokenCallback, null);
		}

		#endregion

		#region ReplaceBuiltInTokenCallback

		/// <summary>
		/// Replaces the specified token with the appropriate built in value.
		/// </summary>
		/// <param name="tokenText">The token text.</param>
		/// <param name="tokenName">The name of the token.</param>
		/// <param name="state">The state.</param>
		/// <remarks>This is just a wrapper to adapt a DotNetLib TokenValueCallback to our call.</remarks>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected static string ReplaceBuiltInTokenCallback(string tokenText, string tokenName, object state)
		{
			return GetBuiltInTokenValue(tokenName);
		}

		#endregion

		internal static string GetBuiltInTokenValue(string tokenName)
		{
			if( string.Compare(tokenName, "COMPUTERID", StringComparison.OrdinalIgnoreCase) == 0 )
			{
				// COMPUTERID is replaced by the resource GUID of the computer this code runs on.
				return NSResourceGuid.ToString();
			}

			// An unset or empty environment variable yields an empty string, and the token is
			// replaced with nothing.
			if( string.IsNullOrEmpty(Environment.GetEnvironmentVariable(tokenName)) )
			{
				// There was no environment variable by that name.
				return string.Empty;
			}

			// We don't use environment variable's real value, to keep case value the same.
			return "%" + tokenName + "%";
		}

		#region GetSqlTokenValue

		/// <summary>
		/// Get the value from the query, which is assumed to be the first value.
		/// </summary>
		/// <param name="sqlStatement">The SQL statement.</param>
		/// <returns>The result from the query in string format.</returns>
		protected static string GetSqlTokenValue(string sqlStatement)
		{
			sqlStatement = ReplaceBuiltInTokens(sqlStatement);
			object value = DatabaseAbilities.ExecuteScalar(sqlStatement);
			// A null result from the query gives null rather than an empty string.
			if( value == null )
			{
				return null;
			}

			return value.ToString();
		}

		#endregion

		/// <summary>
		/// Replaces the tokens contained in a string with the provided values.
		/// </summary>
		/// <param name="baseString">String to replace.</param>
		/// <param name="tokens">Token to values.</param>
		/// <returns>
		/// String with the token replaced the values specified.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string ReplaceServerTokenValues(string baseString, TokenDefinitionCollection tokens)
		{
			return TextParsing.ReplaceTokens(baseString, "%", ReplaceServerTokenCallback, tokens);
		}

		/// <summary>
		/// Replaces the tokens contained in a string with the provided values.
		/// </summary>
		/// <param name="baseString">String to replace.</param>
		/// <param name="tokens">Token to values.</param>
		/// <param name="bPassThroughUnresolved"></param>
		/// <returns>
		/// String with the token replaced the values specified.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string ReplaceServerTokenValues(string baseString, TokenDefinitionCollection tokens, bool bPassThroughUnresolved)
		{
			// bPassThroughUnresolved is passed straight to TextParsing.ReplaceTokens.
			return TextParsing.ReplaceTokens(baseString, "%", ReplaceServerTokenCallback, tokens, bPassThroughUnresolved);
		}

		
		#region FindToken

		/// <summary>
		/// Finds the respective token, first searching for a mapped token, then for an exact match, and finally for a composite match.
		/// </summary>
		/// <param name="tokenName">Name of the token.</param>
		/// <returns>Null if not found.</returns>
		public static BaseToken FindToken(string tokenName)
		{
			// nullWhenMissing is true here, so a failed match never produces a result with a null
			// name.
			TokenMatchResult match = MatchToken(tokenName, true);
			if( match == null || !match.IsMatch )
			{
				return null;
			}

			var tokensByName = GetTokensByName();

			BaseToken token;
			if( tokensByName.TryGetValue(match.MatchedTokenName, out token) )
			{
				return token;
			}

			// The cached match points at a name that is no longer in the map, so it is dropped and
			// the next lookup matches again.
			InvalidateCachedTokenMatch(tokenName);
			return null;
		}
		
		#endregion


		#region GetToken

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static BaseToken GetToken(string tokenText)
		{
			return FindToken(tokenText.ToUpper());
		}

		#endregion

		/// <summary>
		/// Parses the token.
		/// </summary>
		/// <param name="tokenText">The token text.</param>
		/// <returns>The token value.</returns>
		public static string ParseToken(string tokenText)
		{
			string retVal = null;

			// Remove any wrapping percents... since we don't get the whole full token.
			tokenText = tokenText.Trim( new char[] { '%' } );

			// first occurrence of a : (which means we've got some parameters)
			int iIndex = tokenText.IndexOf(':');
			string baseText = tokenText;
			if( -1 != iIndex ) 
			{	
				// Only the text before the first ':' names the token. The full text, including any
				// parameters, goes to Parse.
				baseText = tokenText.Substring(0, iIndex);
			}
			
			// now just parse
			BaseToken token = GetToken(baseText);
			if( token != null) 
			{
				retVal = token.Parse(tokenText);
			}

			return retVal;
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("baseTokenName", m_baseTokenName);
		}

		protected override void OnFromXml(System.Xml.XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			XmlNode baseTokenNode = itemNode.SelectSingleNode("baseTokenName");
			if( baseTokenNode != null )
			{
				m_baseTokenName = baseTokenNode.InnerText;
			}
		}

		protected override void OnSaveCommit()
		{
			base.OnSaveCommit();

			// A saved or deleted definition can change any name match, so all token caches are
			// dropped and rebuilt on the next use.
			ClearTokenCache();
		}

		protected override void OnDeleteCommit()
		{
			base.OnDeleteCommit ();

			ClearTokenCache();
		}

		#region MatchedTokenCacheSize

		/// <summary>
		/// Gets the matched token cache size.
		/// </summary>
		internal static int MatchedTokenCacheSize
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return MatchedTokenCacheSizeInstance.Value; }
		}

		#endregion

		/// <summary>
		/// Gets the image for the token
		/// </summary>
		/// <param name="image">WHere the image is located</param>
		/// <returns>The name of the image for the tree node....could be a .gif or .png </returns>
		public override string GetTreeNodeImage(TreeNodeImage image)
		{
			return "/Brareza/images/icn20Run.gif";

		}

		#region SyncRoot

		private static object SyncRoot
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return TokenCache.InternalSyncObject; }
		}

		#endregion

		#region OnGetBaseURL

		protected override string OnGetBaseUrl(Hashtable args)
		{
			return "Brareza/TaskManagement/TokenView.aspx";
		}

		#endregion
	}
}
