using System;
using RENLEREN.Common.DAL;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    /// <summary>Scopes and the Dispose pattern of ConnectionContext, against the PostgreSQL that .ci/run starts.</summary>
    public class ConnectionScopeTests
    {
        private readonly string _table = "scope_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ConnectionScopeTests()
        {
            TestPostgres.Psql(TestPostgres.Database, "CREATE TABLE " + _table + " (id int)");
        }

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
                new DataProvider().ExecuteNonQuery("INSERT INTO " + _table + " VALUES (1)");
                Assert.Equal("0", Count());
                scope.Complete();
            }

            Assert.Equal("1", Count());
            Assert.False(context.InTransaction);
        }

        [Fact]
        public void TransactionScope_RollsBackWithoutComplete()
        {
            var context = ConnectionContext.GetDefaultConnection();
            using (context.BeginTransactionScope())
            {
                new DataProvider(context).ExecuteNonQuery("INSERT INTO " + _table + " VALUES (1)");
            }

            Assert.Equal("0", Count());
            Assert.False(context.InTransaction);
        }

        [Fact]
        public void NestedScopes_ShareOneConnection_AndAutoCloseClosesIt()
        {
            var context = ConnectionContext.GetDefaultConnection();
            object outerPid, innerPid;
            using (context.BeginScope(ConnectionScopeOptions.AutoClose))
            {
                outerPid = new DataProvider().ExecuteScalar("SELECT pg_backend_pid()");
                using (context.BeginScope())
                {
                    Assert.Same(context, new DataProvider().ConnectionContext);
                    innerPid = new DataProvider().ExecuteScalar("SELECT pg_backend_pid()");
                }
                Assert.Equal(outerPid, new DataProvider().ExecuteScalar("SELECT pg_backend_pid()"));
                Assert.NotNull(context.DbConnection);
            }

            Assert.Equal(outerPid, innerPid);
            Assert.Null(context.DbConnection);
            Assert.Null(ConnectionScope.Current);
        }

        [Fact]
        public void Dispose_RollsBackAnOpenTransactionAndClosesTheConnection()
        {
            var context = ConnectionContext.GetDefaultConnection();
            context.BeginTransaction();
            new DataProvider(context).ExecuteNonQuery("INSERT INTO " + _table + " VALUES (1)");

            context.Dispose();

            Assert.False(context.InTransaction);
            Assert.Null(context.DbConnection);
            Assert.Equal("0", Count());
        }
    }
}
