/*
 * Tests server-side filter extensions on the shared host. The constructor creates a region with
 * five C# sources keyed by name, two of which are not valid code, and then adds three Person
 * entries. The tests check which extensions the server lists, what filtering, counting and locking
 * through an extension return, and the schema string the server reports for the region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callevio.Cache.Client;
using Callevio.Cache.Server.Interface;
using Xunit;

namespace Callevio.Cache.Tests
{
    [Collection("host")]
    public class ExtensionTests
    {
        /// <summary>
        /// Keeps rows whose Age is greater than the parsed value; with "35", bob (50) and cid (40)
        /// pass and ann (30) does not.
        /// </summary>
        const string Older =
            "using System;\n" +
            "using System.Data;\n" +
            "using Callevio.Cache.Extension;\n" +
            "// entries older than the value\n" +
            "public class Older : IExtension\n" +
            "{\n" +
            "    public bool Filter(DataRow row, string value)\n" +
            "    {\n" +
            "        return (int)row[\"Age\"] > int.Parse(value);\n" +
            "    }\n" +
            "}\n";

        /// <summary>
        /// Declared inside a namespace and matches Name exactly, so "ann" finds only ann.
        /// </summary>
        const string Named =
            "using System.Data;\n" +
            "using Callevio.Cache.Extension;\n" +
            "namespace Filters\n" +
            "{\n" +
            "    public class Named : IExtension\n" +
            "    {\n" +
            "        public bool Filter(DataRow row, string value) { return (string)row[\"Name\"] == value; }\n" +
            "    }\n" +
            "}\n";

        // A comment after code, and a using statement, are kept in place as code.
        const string Careful =
            "using System.Data;\n" +
            "using System.IO;\n" +
            "using Callevio.Cache.Extension;\n" +
            "public class Careful : IExtension\n" +
            "{\n" +
            "    public bool Filter(DataRow row, string value) // the name on the first line\n" +
            "    {\n" +
            "        using (var reader = new StringReader(value)) { return (string)row[\"Name\"] == reader.ReadLine(); }\n" +
            "    }\n" +
            "}\n";

        readonly CacheClient _client;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a region named "x" plus 32
        /// hex digits and cannot collide with others on the shared host.
        /// </summary>
        readonly string _region = "x" + Guid.NewGuid().ToString("N");

        public ExtensionTests(Host host)
        {
            _client = new CacheClient(new[] { host.Address }, RAIM.Mode1);
            // "broken" and "unfinished" are not valid C#; the rest of the tests expect them to be
            // left out without failing the Create.
            var extensions = new Dictionary<string, string> { { "older", Older }, { "named", Named }, { "broken", "public class Broken : IExtension { nonsense }" }, { "careful", Careful }, { "unfinished", "public class Unfinished : IExtension { nonsense using }" } };
            Assert.False(_client.Create(_region, typeof(Person), null, extensions).HasError);
            // Ages 30, 50 and 40 are what the "older" thresholds below are chosen against; each
            // entry is keyed by its name.
            foreach (var p in new[] { new Person { Name = "ann", Age = 30 }, new Person { Name = "bob", Age = 50 }, new Person { Name = "cid", Age = 40 } })
                _client.Add(_region, p.Name, p, TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void CompiledExtensionsAreListedAndTheBrokenOneLeftOut()
        {
            // The one server's statistics list the extensions joined by '#' in the order given,
            // with both invalid sources missing.
            Assert.Equal("older#named#careful", _client.Statistics().ServerResults.Values.Single().Statistics[_region].Extensions);
            // Asking by the name of an extension that did not compile gives an empty set of
            // objects.
            Assert.Empty(_client.GetWithExtension<Person>(_region, "broken", "x").Objects);
            // Careful compares only the first line of "bob\nann", so bob matches and ann does not.
            Assert.Equal(new[] { "bob" }, _client.GetWithExtension<Person>(_region, "careful", "bob\nann").Objects.Keys);
        }

        [Fact]
        public void GetAndCountWithExtension()
        {
            Assert.Equal(new[] { "bob", "cid" }, _client.GetWithExtension<Person>(_region, "older", "35").Objects.Keys.OrderBy(k => k));
            Assert.Equal("ann", _client.GetWithExtension<Person>(_region, "named", "ann").Objects["ann"].Data.Name);
            // Counting through an extension agrees with the get: two entries are older than 35,
            // and a name with no match counts 0.
            Assert.Equal(2L, _client.Count2WithExtension(_region, "older", "35").Count);
            Assert.Equal(0L, _client.Count2WithExtension(_region, "named", "nobody").Count);

            // With 45 only bob (50) passes, and he is also locked under "session1" for 30.
            Assert.Equal(new[] { "bob" }, _client.GetWithExtensionAndLock<Person>(_region, "older", "45", "session1", 30).Objects.Keys);
            Assert.Equal(CacheCode.HadBeenLocked, CacheClientTests.Code(_client.Get<Person>(_region, "bob")));
            // With bob locked, the same filter at 35 now returns only cid, so locked entries are
            // left out of extension queries.
            Assert.Equal(new[] { "cid" }, _client.GetWithExtension<Person>(_region, "older", "35").Objects.Keys);
        }

        [Fact]
        public void SchemaOfARegion()
        {
            var schema = _client.Schema(_region);
            Assert.False(schema.HasError);
            // Fields are given as name;type pairs joined by '#'.
            Assert.Equal("Name;System.String#Age;System.Int32", schema.ServerResults.Values.Single().Schema);

            // A region that was never created reports an error whose code is RegionNotExist.
            var unknown = _client.Schema("nowhere");
            Assert.True(unknown.HasError);
            Assert.Equal(CacheCode.RegionNotExist, CacheClientTests.Code(unknown));
        }
    }
}
