/*
 * Supplies byte arrays through three MemoryAllocator implementations. BuiltinAllocator allocates
 * anew each time and leaves freeing to the garbage collector. The two pool allocators keep freed
 * arrays by length behind weak references, so the collector may still reclaim them. Their
 * AllocArray hands back the first one still alive before allocating fresh. MemoryPoolAllocator
 * guards one dictionary with one lock, while MultiMemoryPoolAllocator locks only to find the
 * per-size pool and lets each pool lock itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace VideoLib.Utils
{
    public class BuiltinAllocator : MemoryAllocator
    {
        #region MemoryAllocator Members

        public byte[] AllocArray(int size)
        {
            return new byte[size];
        }

        /// <summary>
        /// Nothing is kept; arrays are reclaimed by the garbage collector once unreferenced.
        /// </summary>
        public void FreeArray(byte[] array)
        {
        }

        public void FreeAll()
        {
        }

        #endregion
    }

    public class MemoryPoolAllocator : MemoryAllocator
    {
        private Dictionary<int, LinkedList<System.WeakReference>> pool = new Dictionary<int, LinkedList<System.WeakReference>>();
        private object lockobj = new object();

        public byte[] AllocArray(int size)
        {
            byte[] array = null;
            // Blocks until pending finalizers have run before the pool is searched.
            System.GC.WaitForPendingFinalizers();
            lock (lockobj)
            {
                if (!pool.ContainsKey(size))
                {
                    pool[size] = new LinkedList<System.WeakReference>();
                }
                
                var lst = pool[size];
                // Entries whose array was collected yield null and are removed as the loop passes
                // them, so dead references are pruned here. A reused array keeps the bytes it held
                // when freed; nothing clears it.
                while (lst.Count > 0 && array == null)
                {
                    array = (byte[]) lst.First().Target;
                    lst.RemoveFirst();
                }

                if (array == null)
                {
                    array = new byte[size];
                }
            }
            return array;
        }

        public void FreeArray(byte[] array)
        {
            lock (lockobj)
            {
                // Arrays are filed by their own length, so an array freed here is returned only by
                // a request for exactly that size.
                if (!pool.ContainsKey(array.Length))
                {
                    pool[array.Length] = new LinkedList<System.WeakReference>();
                }
                pool[array.Length].AddLast(new System.WeakReference(array));
            }
        }

        /// <summary>
        /// Drops only the pool's references; arrays already handed out stay usable.
        /// </summary>
        public void FreeAll()
        {
            lock (lockobj)
            {
                foreach (var lst in pool)
                {
                    lst.Value.Clear();
                }
                pool.Clear();
            }
        }

        ~MemoryPoolAllocator()
        {
            FreeAll();
        }

    }

    public class MultiMemoryPoolAllocator : MemoryAllocator
    {
        private Dictionary<int, SingleSizePool> pools = new Dictionary<int, SingleSizePool>();
        private object mutex = new object();

        /// <summary>
        /// Pool for a single array length with its own lock, so callers needing different sizes do
        /// not contend.
        /// </summary>
        private class SingleSizePool
        {
            public int Size { get; private set; }
            private LinkedList<System.WeakReference> pool = new LinkedList<System.WeakReference>();
            private object mutex = new object();

            public SingleSizePool(int size)
            {
                Size = size;
            }

            public byte[] AllocArray()
            {
                byte[] array = null;
                System.GC.WaitForPendingFinalizers();
                lock (mutex)
                {
                    while (pool.Count > 0 && array == null)
                    {
                        array = (byte[])pool.First().Target;
                        pool.RemoveFirst();
                    }

                    if (array == null)
                    {
                        array = new byte[Size];
                    }
                }
                return array;
            }

            public void FreeArray(byte[] array)
            {
                lock (mutex)
                {
                    pool.AddLast(new System.WeakReference(array));
                }
            }

            public void FreeAll()
            {
                lock (mutex)
                    pool.Clear();
            }

            ~SingleSizePool()
            {
                FreeAll();
            }
        }

        /// <summary>
        /// The outer lock covers only the dictionary lookup; it is released before pool.AllocArray,
        /// which takes the pool's own lock.
        /// </summary>
        public byte[] AllocArray(int size)
        {
            SingleSizePool pool;
            lock (mutex)
            {
                if (!pools.ContainsKey(size))
                    pools[size] = new SingleSizePool(size);
                pool = pools[size];
            }
			return pool.AllocArray();
        }

        public void FreeArray(byte[] array)
        {
            SingleSizePool pool;
            lock (mutex)
            {
                if (!pools.ContainsKey(array.Length))
	                pools[array.Length] = new SingleSizePool(array.Length);
                pool = pools[array.Length];
            }
            pool.FreeArray(array);
        }

        public void FreeAll()
        {
            lock (mutex)
            {
                foreach (var pool in pools)
                {
                    pool.Value.FreeAll();
                }
                pools.Clear();
            }
        }

        ~MultiMemoryPoolAllocator()
        {
            FreeAll();
        }
    }
}
