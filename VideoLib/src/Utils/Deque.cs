/*
 * Double-ended queue on a LinkedList, with pushes at both ends and pops only from the front, so a
 * PushFront item comes out before everything already queued.
 */
using System.Collections.Generic;

namespace VideoLib.Utils
{
    /// <summary>
    /// A double-ended queue. Not thread-safe: callers lock it themselves.
    /// </summary>
    public class Deque<T>
    {
        private readonly LinkedList<T> items = new LinkedList<T>();

        public int Count { get { return items.Count; } }

        public void PushFront(T item) { items.AddFirst(item); }

        public void PushBack(T item) { items.AddLast(item); }

        public T PopFront()
        {
            // When the deque is empty, First is null and this throws, so callers check Count
            // first.
            T item = items.First.Value;
            items.RemoveFirst();
            return item;
        }
    }
}
