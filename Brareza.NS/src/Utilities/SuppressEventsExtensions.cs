/*
 * Marks an ISuppressEvents object as suppressing events for the span of a using block:
 * SuppressEvents sets the flag, and the returned scope clears it again on Dispose.
 */
using System;
using System.Runtime.CompilerServices;

namespace Brareza.NS.Utilities {
    internal static class SuppressEventsExtensions {
        private sealed class SuppressEventsEntry : IDisposable {
            private readonly ISuppressEvents _me;

            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            public SuppressEventsEntry(ISuppressEvents me) {
                _me = me;
                me.EventsSuppressed = true;
            }

            void IDisposable.Dispose() {
                _me.EventsSuppressed = false;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static IDisposable SuppressEvents(this ISuppressEvents me) {
            // Returns null when the target is null or already suppressed, so a nested scope never
            // clears the outer scope's flag early; a using statement accepts null.
            return me == null || me.EventsSuppressed ? null : new SuppressEventsEntry(me);
        }
    }
}
