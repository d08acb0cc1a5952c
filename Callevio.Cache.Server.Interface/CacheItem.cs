/*
 * Serializable data contract pairing a cached string value with an optional time.
 */
namespace Callevio.Cache.Server.Interface
{
    using System.Runtime.Serialization;
    using System;

    [DataContract]
    public class CacheItem
    {
        [DataMember]
        public string Item { get; set; }
        /// <summary>
        /// Nullable, so an item can be sent without any time.
        /// </summary>
        [DataMember]
        public DateTime? Time { get; set; }
    }
}
