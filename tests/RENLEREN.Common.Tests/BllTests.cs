/*
 * Tests the business-layer base through ContadorBLL, which counts its database reads. The cache
 * test plugs a dictionary into the static Defaults cache events and checks that a cached layer
 * reads once for two equal calls while an uncached one reads twice, and it checks the generated
 * key format. The ticket test checks that reading an unset AuthTicket throws and that a layer
 * built from a caller shares its ticket, options and connection context.
 */
using System;
using System.Collections.Generic;
using RENLEREN.Common.BLL;
using RENLEREN.SecurityCommons;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class BllTests
    {
        public class ContadorBLL : BaseBLLTable<object>
        {
            public int Reads;

            public ContadorBLL() { }

            public ContadorBLL(IBaseBllTable caller) : base(caller) { }

            protected override IEnumerable<Enum> ColumnsToLoad => null;

            /// <summary>
            /// Builds a key with two parameters so the test can check how several values and an
            /// array are written into it.
            /// </summary>
            public string Key(int id) => GenerateCacheKey("Contar", new Dictionary<string, object> { { "id", id }, { "tags", new[] { "a", "b" } } });

            public long Contar(int id)
            {
                return GetValueThroughCache(() =>
                {
                    // Reads counts each time the factory runs, which shows whether the value came
                    // from the database or from the cache.
                    Reads++;
                    using (var db = new DataProvider(ConnectionContext))
                        return Convert.ToInt64(db.ExecuteScalar("SELECT " + id + " * 2"));
                }, "Contar", new Dictionary<string, object> { { "id", id } });
            }
        }

        [Fact]
        public void ValueThroughCache_IsReadOnceAndThenServedByTheCacheEvents()
        {
            TestPostgres.Psql(TestPostgres.Database, "SELECT 1");
            var cache = new Dictionary<string, object>();
            // The handlers store each value under its key and return a value only when the key is
            // present; otherwise e.Value is left unchanged.
            EventHandler<CacheStoringEventArgs> storing = (s, e) => cache[e.Key] = e.Value;
            EventHandler<CacheRetrievingEventArgs> retrieving = (s, e) => { if (cache.ContainsKey(e.Key)) e.Value = cache[e.Key]; };
            Defaults.CacheStoring += storing;
            Defaults.CacheRetrieving += retrieving;
            try
            {
                var bll = new ContadorBLL { CacheEnabled = true };
                Assert.Equal("default", bll.ConnectionContext.Name);
                Assert.Equal(42L, bll.Contar(21));
                Assert.Equal(42L, bll.Contar(21));
                Assert.Equal(1, bll.Reads);
                // The key is the full type name, the method name, name=value pairs separated by
                // ';' with array items joined by commas, and the suffix "__*"; for example, id=7
                // and tags {a, b} give "Contar(id=7;tags=a,b)__*".
                Assert.Contains(typeof(ContadorBLL).FullName + ".Contar(id=21)__*", cache.Keys);
                Assert.Equal(typeof(ContadorBLL).FullName + ".Contar(id=7;tags=a,b)__*", bll.Key(7));

                // CacheEnabled is not set here, so both calls run the factory and Reads reaches 2.
                var uncached = new ContadorBLL();
                uncached.Contar(21);
                uncached.Contar(21);
                Assert.Equal(2, uncached.Reads);
            }
            finally
            {
                // The events are static, so the handlers are removed even when an assertion fails,
                // to keep them from reaching other tests.
                Defaults.CacheStoring -= storing;
                Defaults.CacheRetrieving -= retrieving;
            }
        }

        [Fact]
        public void AuthTicket_IsRequiredWhereItIsRead_AndPassesToLayersBuiltFromACaller()
        {
            var bll = new ContadorBLL { Options = LayerOptions.InsertAllFields };
            // The getter throws FieldAccessException while no ticket has been set.
            Assert.Throws<FieldAccessException>(() => bll.AuthTicket);

            var ticket = new AuthTicket();
            bll.AuthTicket = ticket;
            // The caller constructor carries over the ticket, the options and the connection
            // context, which the asserts below compare.
            var inner = new ContadorBLL(bll);

            Assert.Same(ticket, inner.AuthTicket);
            Assert.True(inner.OptionChecker.InsertAllFields);
            Assert.Same(bll.ConnectionContext, inner.ConnectionContext);
        }
    }
}
