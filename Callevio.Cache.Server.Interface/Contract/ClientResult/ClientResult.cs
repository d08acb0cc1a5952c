/*
 * Result shapes that gather outcomes from several servers. Each has a HasError flag and a
 * ServerResults dictionary keyed by string, and the subclasses add counts or fetched CacheObject
 * values. The constructors create the dictionaries, so a new result holds empty collections rather
 * than null.
 */
using System.Collections.Generic;

namespace Callevio.Cache.Server.Interface.Contract.ClientResult
{
    public class ClientResult<T>
    {
        public ClientResult()
        {
            HasError = false;

            ServerResults = new Dictionary<string, T>();
        }

        public bool HasError { get; set; }

        public Dictionary<string, T> ServerResults { get; set; }
    }

    public class Count2ClientResult<T> : ClientResult<T>
    {
        public long Count { get; set; }
    }

    public class CountClientResult<T> : ClientResult<T>
    {
        public CountClientResult()
        {
            Counts = new Dictionary<string, long>();
        }

        public Dictionary<string, long> Counts { get; set; }
    }

    /// <summary>
    /// T is the type of the cached data and R the type of each entry stored in ServerResults.
    /// </summary>
    public class GetClientResult<T, R> : ClientResult<R>
    {
        public CacheObject<T> Object { get; set; }
    }

    public class GetWithExtensionClientResult<T, R> : ClientResult<R>
    {
        public GetWithExtensionClientResult()
        {
            Objects = new Dictionary<string, CacheObject<T>>();
        }

        public Dictionary<string, CacheObject<T>> Objects { get; set; }
    }

    public class GetWithFilterClientResult<T, R> : ClientResult<R>
    {
        public GetWithFilterClientResult()
        {
            Objects = new Dictionary<string, CacheObject<T>>();
        }

        public Dictionary<string, CacheObject<T>> Objects { get; set; }
    }
}
