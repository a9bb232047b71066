/*
 * Wraps the process-wide MemoryCache.Default. Entries are stored by name with an absolute expiry,
 * 480 minutes by default, and read back as object, which is null when the entry is missing or
 * expired.
 */
using System;
using System.Runtime.Caching;

namespace GALVATRA.CompetitionSystem.BLL.Util
{
    public static class CacheService
    {
        private const int CacheTime = 480;

        public static void SetCacheData(string name, object value, int minutes = CacheTime)
        {
            var policy = new CacheItemPolicy()
            {
                AbsoluteExpiration = DateTime.Now.AddMinutes(minutes)
            };
            var cache = MemoryCache.Default;
            // Set replaces any entry with the same name and starts its expiry again from now.
            cache.Set(name, value, policy);
        }
        public static object GetCachedData(string name)
        {
            var cache = MemoryCache.Default;
            return cache.Get(name);
        }
    }
}
