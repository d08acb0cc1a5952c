/*
 * Tests rules that need no shared host. It checks the schema string built from the CacheMember
 * properties of a CacheContract class, and ResultProcessor framing, where a leading byte marks
 * plain or gzipped data. It also checks how many of four separately started hosts hold a region
 * under each RAIM mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callevio.Cache.Client;
using Callevio.Cache.Client.Attribute;
using Callevio.Cache.Server.Interface;
using Callevio.Cache.Server.Interface.Contract.ServerResult;
using Xunit;

namespace Callevio.Cache.Tests
{
    [CacheContract]
    public class Typed
    {
        [CacheMember] public bool Flag { get; set; }
        [CacheMember] public DateTime When { get; set; }
        [CacheMember] public decimal? Price { get; set; }
        [CacheMember] public string Text { get; set; }
        [CacheMember] public TimeSpan Span { get; set; }
        [CacheMember] public ulong Big { get; set; }
        /// <summary>
        /// Id is marked as a cache member and Unmarked is not; neither appears in the schema the
        /// test expects.
        /// </summary>
        [CacheMember] public Guid Id { get; set; }
        public int Unmarked { get; set; }
    }

    /// <summary>
    /// Carries a cache member but no contract, for which GetSchema returns null.
    /// </summary>
    public class Uncontracted
    {
        [CacheMember] public int Age { get; set; }
    }

    public class RuleTests
    {
        [Fact]
        public void GetSchemaListsTheCacheMembersOfAContract()
        {
            // decimal? is reported as System.Decimal, and the expected list ends at Big.
            Assert.Equal("Flag;System.Boolean#When;System.DateTime#Price;System.Decimal#Text;System.String#Span;System.TimeSpan#Big;System.UInt64",
                CacheClient.GetSchema(typeof(Typed)));
            Assert.Null(CacheClient.GetSchema(typeof(Uncontracted)));
        }

        [Fact]
        public void ResultProcessorRoundTripsPlainAndGzipped()
        {
            // 200 repeated characters compress well, so the gzipped form is shorter.
            var result = new SchemaServerResult { Schema = new string('a', 200) };

            // Given 1000 the result stays plain with leading byte 0; given 100 it is gzipped and
            // starts with 8.
            byte[] plain = ResultProcessor.SerializeResult(1000, result);
            Assert.Equal(0, plain[0]);
            Assert.Equal(result.Schema, ResultProcessor.DeserializeResult<SchemaServerResult>(plain).Schema);

            byte[] zipped = ResultProcessor.SerializeResult(100, result);
            Assert.Equal(8, zipped[0]);
            Assert.True(zipped.Length < plain.Length);
            Assert.Equal(result.Schema, ResultProcessor.DeserializeResult<SchemaServerResult>(zipped).Schema);

            // Any other leading byte, such as 3, makes DeserializeResult return null.
            plain[0] = 3;
            Assert.Null(ResultProcessor.DeserializeResult<SchemaServerResult>(plain));
        }

        /// <summary>
        /// Each case gives how many of four servers should hold the region for that mode.
        /// </summary>
        [Theory]
        [InlineData(RAIM.Mode1, 4)]
        [InlineData(RAIM.Mode3, 1)]
        [InlineData(RAIM.Mode5, 2)]
        [InlineData(RAIM.Mode5Plus, 3)]
        public void RegionPlacementOverFourServers(RAIM mode, int copies)
        {
            // Ports 48091 to 48094 avoid the fixture's 48088, so these hosts run from their own
            // copies beside it.
            var hosts = Enumerable.Range(48091, 4).Select(port => new Host(port)).ToList();
            try
            {
                var client = new CacheClient(hosts.Select(h => h.Address).ToArray(), mode);
                Assert.False(client.Create("placed", typeof(Person)).HasError);
                Assert.False(client.Add("placed", "ann", new Person { Name = "ann", Age = 30 }, TimeSpan.FromMinutes(5)).HasError);

                var holders = client.Statistics().ServerResults.Where(r => r.Value.Statistics.ContainsKey("placed")).ToList();
                Assert.Equal(copies, holders.Count);
                // Every server holding the region has the one added entry.
                Assert.All(holders, r => Assert.Equal(1L, r.Value.Statistics["placed"].Count));
                Assert.Equal("ann", client.Get<Person>("placed", "ann").Object.Data.Name);
            }
            finally
            {
                // Disposing in finally stops the four processes even when an assertion fails.
                hosts.ForEach(h => h.Dispose());
            }
        }
    }
}
