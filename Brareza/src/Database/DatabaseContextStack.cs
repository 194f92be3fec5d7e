using System;
using System.Data;
using System.Runtime.CompilerServices;
using Brareza.Database.BatchInsertion;

namespace Brareza.Database
{
    public partial class DatabaseContext<T>
    {
        /// <summary>
        /// ReadCommitted is the level a context without a parent is assumed to run at, so no SET is
        /// issued for it.
        /// </summary>
        internal const IsolationLevel DefaultIsolationLevel = IsolationLevel.ReadCommitted;


        #region instance instantiation
        /// <summary> Stores the stack trace when this object is created </summary>
        private string _callStack;
        /// <summary> The context stack this object belongs to. </summary>
        private DatabaseContextStack _stack;
        /// <summary> Command timeout in seconds. </summary>
        private int _commandTimeout;
        /// <summary> Tells whether this object has been disposed. </summary>
        private bool _disposed;
        /// <summary> InTranscation </summary>
        private bool _inTransaction;
        /// <summary> isConnectionOwner </summary>
        private bool _isConnectionOwner;
        /// <summary> isNestedTransaction </summary>
        private bool _isNestedTransaction;
        /// <summary> isTransactionOwner </summary>
        private bool _isTransactionOwner;
        /// <summary> tranCount </summary>
        private int _tranCount;
        /// <summary> Transaction name. </summary>
        private string _transactionName;
        /// <summary> Private variable for reference counting. For rare cases only. </summary>
        private volatile int _refs;
        /// <summary> Parent context handle. </summary>
        private DatabaseContext<T> _parentContext;
        /// <summary> Batch inserter. Lazily initialized. </summary>
        private BatchInserter _batchInserter;
        /// <summary> invalid </summary>
        private bool _invalid;
        /// <summary> invalidCause </summary>
        private Exception _invalidCause;
        /// <summary> Transaction State </summary>
        private TransactionState _transactionState;
        /// <summary> Connection </summary>
        private IDbConnection _connection;

        #endregion instance instantiation
    }
}
