using System;

namespace Brareza.Database
{
    /// <summary>
    /// Provides event data for DatabaseContext class.
    /// </summary>
    public class DatabaseContextEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DatabaseContextEventArgs class using the specified parameters.
        /// </summary>
        /// <param name="context">Current <see cref="IDatabaseContext"/> interface.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public DatabaseContextEventArgs(IDatabaseContext context)
        {
            // The context is stored as given and may be null. Handlers receive it through
            // CurrentContext.
            _currentContext = context;
        }

        /// <summary>
        /// Gets the current database context.
        /// </summary>
        public IDatabaseContext CurrentContext
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _currentContext; }
        }

        /// <summary>
        /// Readonly, so the context cannot be replaced after construction. The args always refer to
        /// the context they were raised for.
        /// </summary>
        private readonly IDatabaseContext _currentContext;
    }
}
