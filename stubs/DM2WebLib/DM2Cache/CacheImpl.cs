// Stand-in for the product's web-server cache: an in-process cache of entries with expiry.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace DM2WebLib.DM2Cache
{
    public static partial class CacheImpl
    {
        private class Entry
        {
            public object Value;
            public DateTime Created;
            public DateTime? Expires;
        }

        /// <summary>Kinds of cached data; each keeps its entries apart from the others.</summary>
        public enum CacheEntity
        {
            CLIENT_DATA_SIZE,
            GLOBALPARAM
        }

        private static readonly TimeSpan DefaultExpiry = TimeSpan.FromMinutes(30);
        private static readonly ConcurrentDictionary<string, Entry> entries = new ConcurrentDictionary<string, Entry>();

        public static void Add(string key, object value)
        {
            entries[key] = new Entry { Value = value, Created = DateTime.Now, Expires = DateTime.Now.Add(DefaultExpiry) };
        }

        public static void AddWithNoExpiration(string key, object value)
        {
            entries[key] = new Entry { Value = value, Created = DateTime.Now };
        }

        public static object Get(string key)
        {
            if (!entries.TryGetValue(key, out Entry entry))
            {
                return null;
            }
            if (entry.Expires < DateTime.Now)
            {
                entries.TryRemove(key, out _);
                return null;
            }
            return entry.Value;
        }

        /// <summary>The entry of the key kept apart for one owner (a user, an entity kind).</summary>
        public static object Get(string key, string owner)
        {
            return Get(key + "|" + owner);
        }

        public static object Get(string key, CacheEntity entity)
        {
            return Get(key, entity.ToString());
        }

        public static void AddWithExpiry(string key, object value, CacheEntity entity)
        {
            Add(key + "|" + entity, value);
        }

        public static int Remove(List<string> keys)
        {
            return keys.Count(key => entries.TryRemove(key.Trim(), out _));
        }

        public static int EmptyCache()
        {
            int count = entries.Count;
            entries.Clear();
            return count;
        }

        public static Dictionary<string, object> GetCacheMetaInfo()
        {
            return Live().ToDictionary(e => e.Key, e => (object)new Dictionary<string, object>
            {
                { "type", e.Value.Value?.GetType().FullName },
                { "created", e.Value.Created },
                { "expires", e.Value.Expires }
            });
        }

        public static void DumpAllCachedData(string focus)
        {
            string folder = Path.Combine(Directory.GetCurrentDirectory(), "Log Files");
            Directory.CreateDirectory(folder);
            Dictionary<string, object> dump = Live().ToDictionary(e => e.Key, e => e.Value.Value);
            File.WriteAllText(Path.Combine(folder, $"CacheDump_{focus}_{DateTime.Now:yyyyMMddHHmmss}.json"),
                JsonConvert.SerializeObject(dump, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }

        private static Dictionary<string, Entry> Live()
        {
            foreach (var expired in entries.Where(e => e.Value.Expires < DateTime.Now).ToList())
            {
                entries.TryRemove(expired.Key, out _);
            }
            return entries.ToDictionary(e => e.Key, e => e.Value);
        }
    }
}
