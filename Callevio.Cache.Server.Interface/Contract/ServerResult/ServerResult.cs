/*
 * Server reply shapes that ResultProcessor turns into bytes. Every reply derives from ServerResult
 * and carries a CacheCode string in Code. The base constructor sets Code to OK, so only failing
 * paths need to set it. Subclasses add the payload of one kind of operation, such as a count, a
 * JSON entry, memory figures or statistics.
 */
using System.Collections.Generic;

namespace Callevio.Cache.Server.Interface.Contract.ServerResult
{
    public class ServerResult
    {
        public ServerResult()
        {
            Code = CacheCode.OK;
        }

        public string Code { get; set; }
    }

    public class Count2ServerResult : ServerResult
    {
        public List<string> AllCacheJsons { get; set; }
    }

    public class CountServerResult : ServerResult
    {
        public long? Count { get; set; }
    }

    public class CountWithFilterServerResult : ServerResult
    {
        public Dictionary<string, long> Counts { get; set; }
    }

    public class GetServerResult : ServerResult
    {
        public CacheJson Json { get; set; }
    }

    /// <summary>
    /// Holds one GetServerResult per string key, so each entry carries its own Code beside its
    /// JSON.
    /// </summary>
    public class GetWithExtensionServerResult : ServerResult
    {
        public Dictionary<string, GetServerResult> Jsons { get; set; }
    }

    public class GetWithFilterServerResult : ServerResult
    {
        public Dictionary<string, GetServerResult> Jsons { get; set; }
    }

    public class MemoryServerResult : ServerResult
    {
        public long? Used { get; set; }

        public long? Limit { get; set; }
    }

    public class SchemaServerResult : ServerResult
    {
        public string Schema { get; set; }
    }

    public class StatisticsServerResult : ServerResult
    {
        public StatisticsServerResult()
        {
            Statistics = new Dictionary<string, CacheStatistics>();
        }

        public Dictionary<string, CacheStatistics> Statistics { get; set; }
    }
}
