using System;
using System.Collections.Concurrent;

namespace Minecolony.Utils
{
    /// <summary>
    /// A pool of reusable objects. GetObject and PutObject may be called from any thread,
    /// including thread-pool threads.
    /// </summary>
    public class ObjectPool<T>
    {
        private readonly ConcurrentBag<T> objects;
        private readonly Func<T> generator;

        /// <param name="generator">Creates a new object when the pool is empty.</param>
        public ObjectPool(Func<T> generator)
        {
            if (generator == null)
            {
                throw new ArgumentNullException(nameof(generator));
            }

            this.objects = new ConcurrentBag<T>();
            this.generator = generator;
        }

        /// <summary>
        /// Takes an object from the pool, or creates a new one when the pool is empty.
        /// </summary>
        public T GetObject()
        {
            T item;
            if (objects.TryTake(out item))
            {
                return item;
            }

            return generator();
        }

        /// <summary>
        /// Returns an object to the pool so a later GetObject can hand it out again. Null is
        /// ignored.
        /// </summary>
        public void PutObject(T item)
        {
            if (item == null)
            {
                return;
            }

            objects.Add(item);
        }
    }
}
