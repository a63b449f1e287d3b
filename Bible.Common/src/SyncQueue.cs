/*
 * Wraps Queue<T> so that every count, enqueue and dequeue runs under a lock on the inner queue,
 * with items kept in first-in first-out order.
 */
#region

using System.Collections.Generic;

#endregion

namespace Bible.Common
{
    /// <summary>
    /// First-in first-out queue that several threads may use at once.
    /// </summary>
    public class SyncQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();

        public int Count
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
            }
        }

        public T Dequeue()
        {
            lock (_queue)
            {
                // An empty queue makes Queue<T> throw InvalidOperationException.
                return _queue.Dequeue();
            }
        }
    }
}
