using System.Runtime.CompilerServices;

namespace SyleVia.App
{
    /// <summary>
    /// The fragment map of a storage: references laid straight over the mapped view at fPointer, so
    /// that writes through them land in the map. The header fields sit at their byte offsets and
    /// fragment i at cFragmentsOffset + i * cFragmentSize.
    /// </summary>
    partial class TNCStorage
    {
        unsafe ref T GetMapRef<T>(int offset) where T : unmanaged
        {
            return ref Unsafe.AsRef<T>((void*)(fPointer + (ulong)offset));
        }

        ref TNCFileFragment GetFragmentRef(uint index)
        {
            return ref GetMapRef<TNCFileFragment>(cFragmentsOffset + (int)index * cFragmentSize);
        }
    }
}
