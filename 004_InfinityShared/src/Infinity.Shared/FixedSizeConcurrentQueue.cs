/*
 * Keeps only the most recent items up to a fixed limit and discards the oldest as new ones arrive.
 * With maxSize 3, enqueuing 1, 2, 3, 4 leaves 2, 3, 4.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Infinity.Shared
{
    public class FixedSizeConcurrentQueue<T>
    {
        private readonly int maxSize;
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private readonly object syncObject = new object();

        public FixedSizeConcurrentQueue(int maxSize)
        {
            if (maxSize <= 0)
            {
                throw new ArgumentException("maxSize must be positive", nameof(maxSize));
            }

            this.maxSize = maxSize;
        }

        public void Enqueue(T item)
        {
            queue.Enqueue(item);

            // The item is added before the lock is taken, so the count can briefly exceed maxSize.
            // The lock serializes trimming, and each caller trims until the count is back at or
            // below the limit.
            lock (syncObject)
            {
                while (queue.Count > maxSize)
                {
                    T dequeuedItem;
                    queue.TryDequeue(out dequeuedItem);
                }
            }
        }

        /// <summary>
        /// Gets all items in the queue and clones them to a new list.
        /// </summary>
        /// <returns></returns>
        public List<T> GetItems()
        {
            // ToArray takes a point-in-time snapshot, so later enqueues do not change the returned
            // list.
            var deList = queue.ToArray();

            int count = deList.Length;
            var list = new List<T>(count);
            // SetCount is needed before AsSpan because the span covers only Count elements, not
            // the list's capacity.
            CollectionsMarshal.SetCount(list, count);

            var span = CollectionsMarshal.AsSpan(list);
            int i = 0;
            foreach (var item in deList)
            {
                span[i] = item;
                i++;
            }

            return list;
        }
    }
}
