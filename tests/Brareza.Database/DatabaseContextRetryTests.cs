using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Database;
using Xunit;

namespace Brareza.Tests
{
    public class DatabaseContextRetryTests
    {
        public class OpenContext : DatabaseContext<OpenContext>
        {
            protected override int DbCommandTimeout => 5;
            protected override IDbConnection OpenDbConnection() => new OpenConnection();
            protected override void CloseDbConnection(IDbConnection connection) { }
        }

        // An open connection no statement reaches: contexts without a transaction run no SQL.
        private class OpenConnection : IDbConnection
        {
            public string ConnectionString { get; set; }
            public int ConnectionTimeout => 1;
            public string Database => "";
            public ConnectionState State => ConnectionState.Open;
            public IDbTransaction BeginTransaction() => throw new NotSupportedException();
            public IDbTransaction BeginTransaction(IsolationLevel il) => throw new NotSupportedException();
            public void ChangeDatabase(string databaseName) => throw new NotSupportedException();
            public void Close() { }
            public IDbCommand CreateCommand() => throw new NotSupportedException();
            public void Open() { }
            public void Dispose() { }
        }

        private static Exception Deadlock() => new DatabaseContextTypedException("deadlock victim", DatabaseExceptionType.Deadlock);

        [Fact]
        public void DeadlockIsRetriedInANewContextUntilTheActionSucceeds()
        {
            var retries = new List<int>();
            var contexts = new List<IDatabaseContext>();
            DatabaseContext<OpenContext>.PerformWithDeadlockRetry(3, ctx =>
            {
                contexts.Add(ctx);
                if (contexts.Count == 1) throw Deadlock();
            }, re => retries.Add(re.RetryCount));

            Assert.Equal(new[] { 1 }, retries);
            Assert.Equal(2, contexts.Count);
            Assert.NotSame(contexts[0], contexts[1]);
            Assert.False(DatabaseContext<OpenContext>.ContextExists);
        }

        [Fact]
        public void RetriesEndInFailureAndOtherErrorsAreNotRetried()
        {
            int attempts = 0;
            var failure = Assert.Throws<DeadlockRetryFailureException>(() =>
                DatabaseContext<OpenContext>.PerformWithDeadlockRetry(3, ctx => { attempts++; throw Deadlock(); }));
            Assert.Equal(3, attempts);
            Assert.IsType<DatabaseContextTypedException>(failure.InnerException);

            attempts = 0;
            Assert.Throws<ArgumentException>(() =>
                DatabaseContext<OpenContext>.PerformWithDeadlockRetry(3, ctx => { attempts++; throw new ArgumentException("not a deadlock"); }));
            Assert.Equal(1, attempts);
            Assert.False(DatabaseContext<OpenContext>.ContextExists);
        }
    }
}
