namespace Callevio.Cache.Server.Interface
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class that contains the memory usage and limit for a CacheServer
    /// </summary>
    [DataContract]
    public class CacheMemory
    {
        /// <summary>
        /// Both values are 64-bit, so sizes above two gigabytes fit; nothing here keeps Used below
        /// Limit.
        /// </summary>
        [DataMember]
        public long Used { get; set; }
        [DataMember]
        public long Limit { get; set; }
    }
}
