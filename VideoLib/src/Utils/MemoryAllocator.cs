/*
 * Allocator contract for byte arrays: allocate by size, free one array, or free all.
 */
namespace VideoLib.Utils
{
    public interface MemoryAllocator
    {
        byte[] AllocArray(int size);

        void FreeArray(byte[] array);

        void FreeAll();
    }
}
