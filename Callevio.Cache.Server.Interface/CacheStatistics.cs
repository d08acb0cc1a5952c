namespace Callevio.Cache.Server.Interface
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class contains the count of objects, and operations on a single schema
    /// </summary>
    [DataContract]
    public class CacheStatistics
    {
        [DataMember]
        public string Schema { get; set; }
        /// <summary>
        /// Count and Operation are nullable, so a schema can report neither figure.
        /// </summary>
        [DataMember]
        public long? Count { get; set; }
        [DataMember]
        public long? Operation { get; set; }
    }
}
