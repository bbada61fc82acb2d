/*
 * Wraps ConcurrentDictionary access in strict add, remove and get calls, plus an
 * insert-or-overwrite helper. Add, Remove and Get each check the key first and throw
 * ArgumentException when it is present for Add, or missing for Remove and Get. They then retry the
 * underlying Try method until a shared limit runs out. A retry loop that never succeeds ends in a
 * plain Exception.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

namespace Infinity.Shared.Helpers
{
    public static class ConcurrentDictionaryExtensions
    {
        /// <summary>
        /// 5 * 1000 ms is five seconds. Add, Remove and Get all use this same limit.
        /// </summary>
        private static readonly TimeSpan CONCURRENT_DICTIONARY_ADD_TIMEOUT = TimeSpan.FromMilliseconds(5 * 1000);
        
        public static void AddOrUpdate<Key, Value>(this ConcurrentDictionary<Key, Value> dictionary, Key key, Value value)
        {
            // Both branches write through the indexer, which inserts a missing key or overwrites
            // an existing one.
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary[key] = value;
            }
        }

        public static bool Add<T1, T2>(this ConcurrentDictionary<T1, T2> dictionary, T1 key, T2 value)
        {
            ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));
            
            if (dictionary.ContainsKey(key))
            {
                throw new ArgumentException($"dictionary already contains key {key}");
            }
            
            var timeElapsed = Stopwatch.StartNew();
            // TryAdd fails only when the key exists, so each failure rechecks and throws
            // ArgumentException. The loop repeats only if the key vanished between the two calls,
            // and it spins without sleeping.
            while (!dictionary.TryAdd(key, value))
            {
                if (timeElapsed.Elapsed > CONCURRENT_DICTIONARY_ADD_TIMEOUT)
                {
                    throw new Exception("timed out trying to add value to dictionary");
                }
            
                if (dictionary.ContainsKey(key))
                {
                    throw new ArgumentException($"dictionary already contains key {key}");
                }
            }
            
            return true;
        }

        public static bool Remove<T1, T2>(this ConcurrentDictionary<T1, T2> dictionary, T1 key)
        {
            ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));
            
            if (!dictionary.ContainsKey(key))
            {
                throw new ArgumentException($"dictionary doesn't contain key {key}");
            }
            
            var timeElapsed = Stopwatch.StartNew();
            // If another thread removes the key after the check, TryRemove keeps returning false,
            // with a 1 ms sleep between tries. The call then ends in the timeout Exception after
            // about five seconds. Get behaves the same way.
            while (!dictionary.TryRemove(key, out _))
            {
                Thread.Sleep(1);
                
                if (timeElapsed.Elapsed > CONCURRENT_DICTIONARY_ADD_TIMEOUT)
                {
                    throw new Exception("timed out trying to remove value from dictionary");
                }
            }
            
            return true;
        }

        public static T2 Get<T1, T2>(this ConcurrentDictionary<T1, T2> dictionary, T1 key)
        {
            ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));
            
            if (!dictionary.ContainsKey(key))
            {
                throw new ArgumentException($"dictionary doesn't contain key {key}");
            }
            
            T2 value;
            var timeOutChecker = Stopwatch.StartNew();
            while (!dictionary.TryGetValue(key, out value))
            {
                Thread.Sleep(1);
                
                if (timeOutChecker.Elapsed > CONCURRENT_DICTIONARY_ADD_TIMEOUT)
                {
                    throw new Exception("timed out trying to get value from dictionary");
                }
            }
            
            return value;
        }
    }
}
