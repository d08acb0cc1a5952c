/*
 * Tests CacheClient against one server reached through the shared "host" collection fixture. Each
 * test creates a uniquely named Person region with a byAge view, fills it, and checks the returned
 * data and status codes. Helpers handle region setup, reading one entry as null or data, and
 * pulling the code from the single server result. Poll waits on time-driven changes such as a lock
 * lapsing or an entry expiring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Callevio.Cache.Client;
using Callevio.Cache.Client.Attribute;
using Callevio.Cache.Server.Interface;
using Xunit;

namespace Callevio.Cache.Tests
{
    /// <summary>
    /// The two marked properties, in declaration order, are expected to form the schema string that
    /// CreateThenDrop checks.
    /// </summary>
    [CacheContract]
    public class Person
    {
        [CacheMember]
        public string Name { get; set; }

        [CacheMember]
        public int Age { get; set; }
    }

    /// <summary>
    /// Each job of the client library against the started host; every test has a region of its
    /// own.
    /// </summary>
    [Collection("host")]
    public class CacheClientTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so each test gets its own
        /// client.
        /// </summary>
        readonly CacheClient _client;

        public CacheClientTests(Host host)
        {
            // Connects to the one address the fixture gives; Code and the Single() calls below
            // depend on there being exactly one server result.
            _client = new CacheClient(new[] { host.Address }, RAIM.Mode1);
        }

        string Region(params Person[] people)
        {
            // GUID format "N" is 32 hex digits without dashes, so each call gets a fresh name and
            // no two tests share a region.
            string region = "r" + Guid.NewGuid().ToString("N");
            // Every region gets the view byAge, sorted by Age descending, which the view tests
            // rely on.
            Assert.False(_client.Create(region, typeof(Person), new Dictionary<string, string> { { "byAge", "Age desc" } }).HasError);
            foreach (Person p in people)
                Assert.False(_client.Add(region, p.Name, p, TimeSpan.FromMinutes(5)).HasError);
            return region;
        }

        static Person P(string name, int age)
        {
            return new Person { Name = name, Age = age };
        }

        Person Read(string region, string key)
        {
            var result = _client.Get<Person>(region, key);
            // Gives null when the result carries no object, as it does for missing, expired or
            // locked keys.
            return result.Object == null ? null : result.Object.Data;
        }

        internal static string Code<T>(Server.Interface.Contract.ClientResult.ClientResult<T> result) where T : Server.Interface.Contract.ServerResult.ServerResult
        {
            // Single throws unless exactly one server answered.
            return result.ServerResults.Values.Single().Code;
        }

        [Fact]
        public void CreateThenDrop()
        {
            string region = Region();
            var stat = _client.Statistics().ServerResults.Values.Single().Statistics[region];
            // The schema is name;type pairs joined by '#', and each view is name;sort.
            Assert.Equal("Name;System.String#Age;System.Int32", stat.Schema);
            Assert.Equal("byAge;Age desc", stat.Views);
            // Creating a region that already exists is refused with RegionHadExist.
            Assert.Equal(CacheCode.RegionHadExist, Code(_client.Create(region, typeof(Person))));

            Assert.False(_client.Drop(region).HasError);
            Assert.False(_client.Statistics().ServerResults.Values.Single().Statistics.ContainsKey(region));
        }

        [Fact]
        public void ViewOnAColumnWhoseNameHoldsASortWord()
        {
            string region = "r" + Guid.NewGuid().ToString("N");
            var views = new Dictionary<string, string> { { "byDescription", "Description desc, Name" } };
            // "Description" starts with "desc", so the sort text must keep it as a column name;
            // Views has to echo it back unchanged.
            Assert.False(_client.Create(region, "Name;System.String#Description;System.String", views, null).HasError);
            Assert.Equal("byDescription;Description desc, Name", _client.Statistics().ServerResults.Values.Single().Statistics[region].Views);
        }

        [Fact]
        public void AddKeepsTheFirstEntry()
        {
            string region = Region(P("ann", 30));
            // Adding to a key that already exists reports KeyHadExist and keeps the first entry,
            // Age 30.
            var again = _client.Add(region, "ann", P("ann", 99), TimeSpan.FromMinutes(5));
            Assert.True(again.HasError);
            Assert.Equal(CacheCode.KeyHadExist, Code(again));
            Assert.Equal(30, Read(region, "ann").Age);
            // A plain object is not the region's contract type, so Add reports an error.
            Assert.True(_client.Add(region, "x", new object(), TimeSpan.FromMinutes(5)).HasError);
        }

        [Fact]
        public void SetReplacesAndAddsOnlyWhenAsked()
        {
            string region = Region(P("ann", 30));
            Assert.False(_client.Set(region, "ann", P("ann", 31), TimeSpan.FromMinutes(5), false).HasError);
            Assert.Equal(31, Read(region, "ann").Age);
            // With the last argument false, Set on a missing key adds nothing; with true it adds
            // the entry.
            _client.Set(region, "bob", P("bob", 40), TimeSpan.FromMinutes(5), false);
            Assert.Null(Read(region, "bob"));
            _client.Set(region, "bob", P("bob", 40), TimeSpan.FromMinutes(5), true);
            Assert.Equal(40, Read(region, "bob").Age);
        }

        [Fact]
        public void SetWithLockWritesOnlyForTheLockHolder()
        {
            string region = Region(P("ann", 30));
            // Reads ann and locks her for the owner "holder".
            Assert.Equal(30, _client.Get<Person>(region, "ann", "holder", 30).Object.Data.Age);
            // While the lock holds, a Set from another owner and a Set with no owner both leave
            // Age at 30.
            _client.Set(region, "ann", P("ann", 50), TimeSpan.FromMinutes(5), "other", false);
            _client.Set(region, "ann", P("ann", 50), TimeSpan.FromMinutes(5), false);
            Assert.Equal(1L, _client.Count2WithFilter(region, "Age = 30").Count);
            // Only the owner that holds the lock can write.
            Assert.False(_client.Set(region, "ann", P("ann", 41), TimeSpan.FromMinutes(5), "holder", false).HasError);
            Assert.Equal(1L, _client.Count2WithFilter(region, "Age = 41").Count);
        }

        [Fact]
        public void GetWithLockBlocksOthersUntilTheLockLapses()
        {
            string region = Region(P("ann", 30));
            Assert.Equal("ann", Read(region, "ann").Name);
            Assert.Equal(CacheCode.KeyNotExist, Code(_client.Get<Person>(region, "nobody")));

            // The second session is refused with HadBeenLocked and gets no object, and so is a Get
            // with no lock.
            var locked = _client.Get<Person>(region, "ann", "session1", 1);
            Assert.Equal(30, locked.Object.Data.Age);
            var other = _client.Get<Person>(region, "ann", "session2", 1);
            Assert.Null(other.Object);
            Assert.Equal(CacheCode.HadBeenLocked, Code(other));
            Assert.Equal(CacheCode.HadBeenLocked, Code(_client.Get<Person>(region, "ann")));

            // Once the short lock lapses, a plain Get sees the entry again.
            Assert.True(Poll(() => Read(region, "ann") != null));
        }

        [Fact]
        public void GetWithFilterInItsForms()
        {
            string region = Region(P("ann", 30), P("bob", 50), P("cid", 40));
            // The order of plain filter results is not fixed, so the keys are sorted before
            // comparing.
            Assert.Equal(new[] { "bob", "cid" }, _client.GetWithFilter<Person>(region, "Age > 35").Objects.Keys.OrderBy(k => k));

            // Among ann 30, bob 50 and cid 40, the top 2 by Age ascending are ann and cid.
            var top = _client.GetWithFilterAndTop<Person>(region, "Age > 0", 2, "Age asc");
            Assert.Equal(new[] { "ann", "cid" }, top.Objects.Keys);

            // "Age < 45" leaves ann 30 and cid 40, and byAge sorts descending, so cid comes first.
            // An unknown view gives an empty result.
            var view = _client.GetWithFilterUsingView<Person>(region, "Age < 45", "byAge");
            Assert.Equal(new[] { "cid", "ann" }, view.Objects.Keys);
            Assert.Empty(_client.GetWithFilterUsingView<Person>(region, "Age < 45", "noView").Objects);

            // The top 1 by Age descending is bob, at 50.
            var topView = _client.GetWithFilterAndTopUsingView<Person>(region, "Age > 0", "byAge", 1, "Age desc");
            Assert.Equal(new[] { "bob" }, topView.Objects.Keys);

            // A filter with a lock locks every entry it returns, so bob is then refused to a Get
            // with no lock.
            Assert.Equal(new[] { "bob" }, _client.GetWithFilter<Person>(region, "Age > 45", "session1", 30).Objects.Keys);
            Assert.Equal(CacheCode.HadBeenLocked, Code(_client.Get<Person>(region, "bob")));
            // With bob held by session1, the top 1 for "Age < 45" ascending is ann. After that,
            // session2 locks cid through the view.
            Assert.Equal(new[] { "ann" }, _client.GetWithFilterAndTop<Person>(region, "Age < 45", 1, "Age asc", "session1", 30).Objects.Keys);
            Assert.Equal(new[] { "cid" }, _client.GetWithFilterUsingView<Person>(region, "Age < 45 AND Age > 35", "byAge", "session2", 30).Objects.Keys);
            Assert.Equal(CacheCode.HadBeenLocked, Code(_client.Get<Person>(region, "cid")));

            // A broken filter only has to give some code other than OK.
            var badFilter = _client.GetWithFilter<Person>(region, "Age >");
            Assert.NotEqual(CacheCode.OK, Code(badFilter));
        }

        [Fact]
        public void FilterLeavesOutARowLockedByAnotherSession()
        {
            string region = Region(P("ann", 30), P("bob", 50));
            // bob is locked by session1, so a filter with no lock leaves him out without reporting
            // an error.
            Assert.NotNull(_client.Get<Person>(region, "bob", "session1", 60).Object);
            var result = _client.GetWithFilter<Person>(region, "Age > 0");
            Assert.False(result.HasError);
            Assert.Equal(new[] { "ann" }, result.Objects.Keys);
        }

        [Fact]
        public void CountAndCount2()
        {
            string region = Region(P("ann", 30), P("bob", 50));
            // Count gives one count per server, Count2 gives a single total, and Count2WithFilter
            // counts only matches; here only bob, at 50, is over 40.
            var count = _client.Count(region);
            Assert.False(count.HasError);
            Assert.Equal(2L, count.Counts.Values.Single());
            Assert.Equal(2L, _client.Count2(region).Count);
            Assert.Equal(1L, _client.Count2WithFilter(region, "Age > 40").Count);
        }

        [Fact]
        public void RemoveHonoursTheLock()
        {
            string region = Region(P("ann", 30), P("bob", 50));
            Assert.False(_client.Remove(region, "ann").HasError);
            Assert.Null(Read(region, "ann"));

            _client.Get<Person>(region, "bob", "holder", 30);
            // Removing with no owner or with the wrong owner leaves the locked bob in place, so
            // the count stays at 1.
            _client.Remove(region, "bob");
            _client.Remove(region, "bob", "other");
            Assert.Equal(1L, _client.Count2(region).Count);
            Assert.False(_client.Remove(region, "bob", "holder").HasError);
            Assert.Equal(0L, _client.Count2(region).Count);
        }

        [Fact]
        public void StatisticsCountsEntriesAndOperations()
        {
            string region = Region(P("ann", 30));
            var stat = _client.Statistics().ServerResults.Values.Single().Statistics[region];
            Assert.Equal(1L, stat.Count);
            // At least the Add counts as an operation.
            Assert.True(stat.Operation >= 1);
        }

        [Fact]
        public void MemoryReportsUsageAndNoLimit()
        {
            var memory = _client.Memory();
            Assert.False(memory.HasError);
            Assert.True(memory.ServerResults.Values.Single().Used > 0);
            // The test host is expected to report a limit of 0.
            Assert.Equal(0L, memory.ServerResults.Values.Single().Limit);
        }

        [Fact]
        public void UnknownRegion()
        {
            // Each kind of call on a region that was never created returns RegionNotExist.
            Assert.Equal(CacheCode.RegionNotExist, Code(_client.Get<Person>("nowhere", "ann")));
            Assert.Equal(CacheCode.RegionNotExist, Code(_client.Add("nowhere", "ann", P("ann", 1), TimeSpan.FromMinutes(1))));
            Assert.Equal(CacheCode.RegionNotExist, Code(_client.GetWithFilter<Person>("nowhere", "Age > 0")));
            Assert.Equal(CacheCode.RegionNotExist, Code(_client.Count("nowhere")));
        }

        [Fact]
        public void EntryPastItsExpiryIsGone()
        {
            string region = Region(P("ann", 30));
            // This entry has a one-second expiry; ann's five minutes keep her in place while
            // "short" expires.
            _client.Add(region, "short", P("short", 1), TimeSpan.FromSeconds(1));
            Assert.True(Poll(() => Read(region, "short") == null));
            Assert.NotNull(Read(region, "ann"));
        }

        /// <summary>
        /// Makes up to 30 checks with a 500 ms sleep after each miss, about 15 seconds at most.
        /// Returns true at the first success and false if the condition never holds.
        /// </summary>
        internal static bool Poll(Func<bool> condition)
        {
            for (int i = 0; i < 30; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(500);
            }
            return false;
        }
    }
}
