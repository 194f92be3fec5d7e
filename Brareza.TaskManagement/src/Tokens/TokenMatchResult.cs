/*
 * Records the outcome of matching a source token name, either a plain name match or a resolved
 * BaseToken, together with a UTC expiry time. Both constructors call Touch, so every result starts
 * out valid for eight hours. Touch renews that window and Expire pushes it into the past. The
 * match fields are readonly after construction, and Expires changes only through those two
 * methods.
 */
using System;
using Brareza.NS.ItemManagement;

namespace Brareza.TaskManagement.Tokens
{
    internal sealed class TokenMatchResult
    {
        internal static readonly TimeSpan DefaultMatchExpiration = TimeSpan.FromHours(8);

        /// <summary>
        /// Omitting matchName records a non-match, and the matched name then falls back to the
        /// source name.
        /// </summary>
        public TokenMatchResult(string sourceName, string matchName = null)
        {
            this.SourceTokenName = sourceName;
            this.MatchedTokenName = matchName ?? sourceName;
            this.IsMatch = matchName != null;

            Touch();
        }

        public TokenMatchResult(string sourceName, BaseToken token)
        {
            this.SourceTokenName = sourceName;
            // Always counts as a match, even when token is null; in that case MatchedTokenGuid
            // stays Guid.Empty and the name falls back to the source name.
            this.MatchedTokenName = token != null ? token.BaseTokenName : sourceName;
            if (token != null)
            {
                this.MatchedTokenGuid = token.Guid;   
            }
            this.IsMatch = true;

            Touch();
        }

        public readonly string SourceTokenName;
        public readonly string MatchedTokenName;
        public readonly bool IsMatch;
        public readonly Guid MatchedTokenGuid;

        private DateTime expires;

        internal DateTime Expires
        {
            [System.Runtime.TargetedPatchingOptOut("Performance critical"), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return this.expires; }

            private set { this.expires = value; }
        }

        [System.Runtime.TargetedPatchingOptOut("Performance critical"), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Touch()
        {
            // For example, a result touched at 10:00 UTC expires at 18:00 UTC the same day.
            this.Expires = DateTime.UtcNow + DefaultMatchExpiration;
        }

        [System.Runtime.TargetedPatchingOptOut("Performance critical"), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Expire()
        {
            // Sets the expiry one day in the past, so any comparison with the current time treats
            // the result as expired.
            this.Expires = DateTime.UtcNow.AddDays(-1);
        }

        public override string ToString()
        {
            // The Guid part is appended only when it is non-empty; otherwise the null contributes
            // nothing to the string.
            return 
                "source: '" + this.SourceTokenName + 
                "', matched: '" + this.MatchedTokenName + "' " + (this.MatchedTokenGuid != Guid.Empty ? " (" + this.MatchedTokenGuid + ")" : null) +
                ", expiration: " + this.Expires + " (UTC)";
        }

    }
}
