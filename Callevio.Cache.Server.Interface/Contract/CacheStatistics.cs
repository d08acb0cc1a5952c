/*
 * One statistics record, stored under a string key in StatisticsServerResult, with nullable
 * counts.
 */
namespace Callevio.Cache.Server.Interface.Contract
{
    public class CacheStatistics
    {
        public string Schema { get; set; }

        public long? Count { get; set; }

        public long? Operation { get; set; }

        public string Views { get; set; }

        public string Extensions { get; set; }
    }
}
