using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using Brareza.DotNetLib.Constructs;

namespace Brareza.DotNetLib.Profiling
{
    /// <remarks>If disposed more than once -- the second and next calls are ignored.</remarks>
    internal sealed class SellarixCodeProfiler : IDisposable
    {
        /// <summary>
        /// The profiler type is loaded by name at most once. When its assembly is missing, the
        /// value is null and every call here does nothing.
        /// </summary>
        internal static SellarixOneTimeValueSource<Type> CodeProfilerType = new SellarixOneTimeValueSource<Type>(
            () => Type.GetType( "Brareza.Profiling.CodeProfiling.CodeProfiler, Brareza", false ) );

        /// <summary>
        /// Each delegate is bound to a method of the optional profiler type. A Value of null means
        /// the method or the type was not found.
        /// </summary>
        private static readonly SellarixReflectedMethodDelegate<Func<IDisposable>> SuppressFlowMethod = new SellarixReflectedMethodDelegate<Func<IDisposable>>(
            CodeProfilerType, "SuppressFlow" );

        private static readonly SellarixReflectedMethodDelegate<Func<string, string, IDisposable>> StartProfilingMethod = new SellarixReflectedMethodDelegate<Func<string, string, IDisposable>>(
            CodeProfilerType, "StartProfiling", typeof( string ), typeof( string ) );
        private static readonly SellarixReflectedMethodDelegate<Func<string, string, IDisposable>> StartProfilingTopCategoryMethod = new SellarixReflectedMethodDelegate<Func<string, string, IDisposable>>(
            CodeProfilerType, "StartProfilingTopCategory", typeof( string ), typeof( string ) );
        private static readonly SellarixReflectedMethodDelegate<Func<string, string, bool, IDisposable>> StartProfilingNamedSubOperationMethod = new SellarixReflectedMethodDelegate<Func<string, string, bool, IDisposable>>(
            CodeProfilerType, "StartProfilingNamedSubOperation", typeof( string ), typeof( string ), typeof( bool ) );

        /// <summary>
        /// The parameter types depend on the profiler type itself, so they are built lazily. They
        /// are null when that type is absent.
        /// </summary>
        private static readonly SellarixReflectedMethodInfo AttachMethod = new SellarixReflectedMethodInfo(
            CodeProfilerType, "Attach", () =>
                {
                    Type t = CodeProfilerType.Value;
                    return ( t != null ) ?
                        new [] { t, typeof( string ), typeof( object ) } :
                        null;
                } );

        private IDisposable _cp;

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        private SellarixCodeProfiler( IDisposable cp )
        {
            this._cp = cp;
        }

        /// <summary>
        /// Disposal goes through SafeDispose on the field, so a second Dispose finds nothing to
        /// release.
        /// </summary>
        void IDisposable.Dispose()
        {
            Threading.SafeOps.SafeDispose( ref this._cp );
        }

        /// <summary>
        /// Returns null when the profiler returned null, so callers can write "using
        /// (StartProfiling(...))" without a separate check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        static
        SellarixCodeProfiler Wrap( IDisposable cp )
        {
            if ( cp == null )
            {
                return null;
            }

            return new SellarixCodeProfiler( cp );
        }

        /// <summary>
        /// Returns null when the profiler is absent. A using block accepts a null resource.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        public static
            IDisposable SuppressFlow()
        {
            Func<IDisposable> method = SuppressFlowMethod.Value;
            if ( method == null )
            {
                return null;
            }

            return method();
        }

        /// <summary>
        /// Returns null when the profiler is absent or gave no scope. Callers must allow for a null
        /// result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        public static
            SellarixCodeProfiler StartProfiling( string category, string subcategory )
        {
            Func<string, string, IDisposable> method = StartProfilingMethod.Value;
            if ( method == null )
            {
                return null;
            }

            return Wrap( method( category, subcategory ) );
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        public static
            SellarixCodeProfiler StartProfilingTopCategory( string category, string subcategory )
        {
            Func<string, string, IDisposable> method = StartProfilingTopCategoryMethod.Value;
            if ( method == null )
            {
                return null;
            }

            return Wrap( method( category, subcategory ) );
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        public static
            SellarixCodeProfiler StartProfilingNamedSubOperation( string category, string subcategory, bool local )
        {
            Func<string, string, bool, IDisposable> method = StartProfilingNamedSubOperationMethod.Value;
            if ( method == null )
            {
                return null;
            }

            return Wrap( method( category, subcategory, local ) );
        }

        /// <summary>
        /// Values of zero or less are skipped, so only positive counts are recorded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        public static
            void AttachPositive( SellarixCodeProfiler cp, string name, int value )
        {
            // AttachMethod.Value is looked up only when there is something to attach.
            var method = (cp != null && value > 0) ? AttachMethod.Value : null;
            if ( method != null )
            {
                // The call goes through reflection, so arguments are boxed and the first parameter
                // receives the wrapped profiler object.
                method.Invoke( null, new object[] { cp._cp, name, value } );
            }
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        public static
            void AttachCountOf<T>( SellarixCodeProfiler cp, string name, System.Collections.Generic.ICollection<T> co )
        {
            // Only the Count is sent, never the collection. A null collection is skipped, while an
            // empty one is sent as 0.
            var method = (cp != null && co != null) ? AttachMethod.Value : null;
            if ( method != null )
            {
                method.Invoke( null, new object[] { cp._cp, name, co.Count } );
            }
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        public static
            void AttachNotEmpty( SellarixCodeProfiler cp, string name, string value )
        {
            // Null and empty strings are both skipped.
            var method = (cp != null && !string.IsNullOrEmpty( value )) ? AttachMethod.Value : null;
            if ( method != null )
            {
                method.Invoke( null, new object[] { cp._cp, name, value } );
            }
        }

        public void Attach( string name, object value )
        {
            Attach( this, name, value );
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
        public static
            void Attach( SellarixCodeProfiler cp, string name, object value )
        {
            // Only null values are skipped. Any other object goes to the profiler as it is.
            var method = (cp != null && (value != null)) ? AttachMethod.Value : null;
            if ( method != null )
            {
                method.Invoke( null, new object[] { cp._cp, name, value } );
            }
        }
    }
}
