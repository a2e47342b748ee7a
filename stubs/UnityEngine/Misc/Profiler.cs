// Stand-in for the engine's Profiler: reports the managed heap's real sizes.
using System;

namespace UnityEngine
{
    public static class Profiler
    {
        public static uint GetMonoHeapSize()
        {
            return (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().HeapSizeBytes);
        }

        public static uint GetMonoUsedSize()
        {
            return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
        }
    }
}
