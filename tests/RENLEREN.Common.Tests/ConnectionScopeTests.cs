/*
 * Runs ConnectionContext scopes and transactions against a live PostgreSQL database, using
 * DataProvider for the work and psql for checks. The constructor gives each test instance its own
 * table. Count reads that table from a separate psql session, so it sees only committed rows. The
 * tests cover commit on Complete, rollback when a scope ends without Complete, and cleanup after a
 * failed commit or a failed connection start. They also cover nested scopes sharing one
 * connection, AutoClose dropping it, and Dispose undoing an open transaction.
 */
using System;
using RENLEREN.Common.DAL;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    /// <summary>Scopes and the Dispose pattern of ConnectionContext, against the PostgreSQL that .ci/run starts.</summary>
    public class ConnectionScopeTests
    {
        /// <summary>
        /// Eight random hex characters keep each instance's table distinct, because xUnit builds a
        /// new instance for each test. The name is concatenated straight into SQL, so it must stay
        /// a plain identifier.
        /// </summary>
        private readonly string _table = "scope_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ConnectionScopeTests()
        {
            // Created through psql outside any ConnectionContext, so the table already exists,
            // committed, before the test's own connection touches it.
            TestPostgres.Psql(TestPostgres.Database, "CREATE TABLE " + _table + " (id int)");
        }

        /// <summary>
        /// Returns psql's text output, so counts are compared as strings such as "0". Because psql
        /// is its own session, rows still inside the test's transaction are not counted.
        /// </summary>
        private string Count()
        {
            return TestPostgres.Psql(TestPostgres.Database, "SELECT count(*) FROM " + _table);
        }

        [Fact]
        public void TransactionScope_CommitsOnComplete()
        {
            var context = ConnectionContext.GetDefaultConnection();
            using (var scope = context.BeginTransactionScope())
            {
                // The parameterless DataProvider is not handed the context. The assertions around
                // it only hold if it runs inside the scope's open transaction.
                new DataProvider().ExecuteNonQuery("INSERT INTO " + _table + " VALUES (1)");
                // Still zero here: the insert is not yet committed, and psql reads from another
                // session.
                Assert.Equal("0", Count());
                scope.Complete();
            }

            Assert.Equal("1", Count());
            // Ending the scope after Complete must also clear the context's transaction state.
            Assert.False(context.InTransaction);
        }

        [Fact]
        public void TransactionScope_RollsBackWithoutComplete()
        {
            var context = ConnectionContext.GetDefaultConnection();
            // The scope is disposed without calling Complete, which must roll the insert back.
            using (context.BeginTransactionScope())
            {
                new DataProvider(context).ExecuteNonQuery("INSERT INTO " + _table + " VALUES (1)");
            }

            Assert.Equal("0", Count());
            Assert.False(context.InTransaction);
        }

        [Fact]
        public void Scopes_EndCleanlyWhenTheCommitOrTheStartFails()
        {
            // A deferred unique constraint lets the duplicate insert succeed and moves the failure
            // to the commit itself, which is the case this test needs.
            TestPostgres.Psql(TestPostgres.Database, "ALTER TABLE " + _table + " ADD UNIQUE (id) DEFERRABLE INITIALLY DEFERRED");
            var context = ConnectionContext.GetDefaultConnection();
            var scope = context.BeginTransactionScope();
            new DataProvider(context).ExecuteNonQuery("INSERT INTO " + _table + " VALUES (1), (1)");
            // Complete throws because the constraint is only checked at commit. Dispose afterwards
            // must still leave the context out of its transaction.
            Assert.ThrowsAny<Exception>(() => scope.Complete());
            scope.Dispose();
            Assert.False(context.InTransaction);

            // Changing the password in the connection text makes the connection fail to open, so
            // starting a scope throws.
            var wrong = new ConnectionContext("Npgsql", TestPostgres.ConnectionString().Replace("Password=renleren", "Password=errada"));
            Assert.ThrowsAny<Exception>(() => wrong.BeginTransactionScope());
            Assert.Throws<ArgumentNullException>(() => new ConnectionScope(null, ConnectionScopeOptions.Default));
            // After these failures no scope may be left registered as current, and the failed
            // context is not left preserved.
            Assert.Null(ConnectionScope.Current);
            Assert.False(wrong.IsPreserved);
        }

        [Fact]
        public void StateChange_ReachesASubscriberAddedAfterTheConnectionOpened()
        {
            var context = new ConnectionContext("Npgsql", TestPostgres.ConnectionString());
            var states = new System.Collections.Generic.List<System.Data.ConnectionState>();
            using (context.BeginScope(ConnectionScopeOptions.AutoClose))
            {
                new DataProvider(context).ExecuteScalar("SELECT 1");
                // The handler is added only after the query has opened the connection. The
                // assertion checks that it still receives the Closed state when the AutoClose
                // scope ends.
                context.DbConnectionStateChange += (s, e) => states.Add(e.CurrentState);
            }

            Assert.Contains(System.Data.ConnectionState.Closed, states);
        }

        [Fact]
        public void NestedScopes_ShareOneConnection_AndAutoCloseClosesIt()
        {
            var context = ConnectionContext.GetDefaultConnection();
            // pg_backend_pid names the server process of a session, so equal values prove both
            // scopes used the same physical connection.
            object outerPid, innerPid;
            using (context.BeginScope(ConnectionScopeOptions.AutoClose))
            {
                outerPid = new DataProvider().ExecuteScalar("SELECT pg_backend_pid()");
                using (context.BeginScope())
                {
                    // Inside a scope, a DataProvider built without arguments takes the scope's
                    // context.
                    Assert.Same(context, new DataProvider().ConnectionContext);
                    innerPid = new DataProvider().ExecuteScalar("SELECT pg_backend_pid()");
                }
                Assert.Equal(outerPid, new DataProvider().ExecuteScalar("SELECT pg_backend_pid()"));
                // The inner scope was opened without AutoClose, so its end leaves the connection
                // open for the outer scope.
                Assert.NotNull(context.DbConnection);
            }

            Assert.Equal(outerPid, innerPid);
            // Only the end of the outer AutoClose scope drops the connection, and afterwards no
            // scope stays current.
            Assert.Null(context.DbConnection);
            Assert.Null(ConnectionScope.Current);
        }

        [Fact]
        public void Dispose_RollsBackAnOpenTransactionAndClosesTheConnection()
        {
            var context = ConnectionContext.GetDefaultConnection();
            // The transaction is opened directly on the context, with no scope, to check that
            // Dispose alone undoes it.
            context.BeginTransaction();
            new DataProvider(context).ExecuteNonQuery("INSERT INTO " + _table + " VALUES (1)");

            // Dispose must roll back the pending insert and drop the connection, as the three
            // assertions below check.
            context.Dispose();

            Assert.False(context.InTransaction);
            Assert.Null(context.DbConnection);
            Assert.Equal("0", Count());
        }
    }
}
