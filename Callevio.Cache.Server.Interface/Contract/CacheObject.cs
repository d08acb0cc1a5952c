/*
 * Pairs a cached value, typed or as raw JSON text, with an optional time.
 */
using System;

namespace Callevio.Cache.Server.Interface.Contract
{
    public class CacheObject<T>
    {
        public T Data { get; set; }

        public DateTime? Time { get; set; }
    }

    public class CacheJson
    {
        public string Data { get; set; }

        public DateTime? Time { get; set; }
    }
}
