/*
 * String status codes for the Code field of every ServerResult, which starts as OK; the other
 * values report lock, key, region, memory, type and unfilled-value conditions.
 */
namespace Callevio.Cache.Server.Interface
{
    public class CacheCode
    {
        public const string OK = "#_ok";

        public const string HadBeenLocked = "#_had_been_locked";

        public const string KeyNotExist = "#_key_not_exist";

        public const string KeyHadExist = "#_key_had_exist";

        public const string RegionNotExist = "#_region_not_exist";

        public const string RegionHadExist = "#_region_had_exist";

        public const string MemoryLimitReached = "#_memory_limit_reached";

        public const string CacheTypeUndefined = "#_cache_type_undefined";

        public const string CacheValueUnfilled = "#_cache_value_unfilled";
    }
}
