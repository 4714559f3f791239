using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;

using System.Threading;

namespace VideoLib.Scheduling
{
    static class SchedulerHelper
    {
        // We only use kernel32.dll because there is no managed API that is
        // simpler to use for setting the affinity of a single thread.
        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr SetThreadAffinityMask(IntPtr hThread, IntPtr dwThreadAffinityMask);

        public static void PinCurrentThreadToCore(int coreId)
        {
            // kernel32 exists on Windows only; elsewhere threads are left to the OS.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            IntPtr processMask = Process.GetCurrentProcess().ProcessorAffinity;
            long desiredMask = (1L << coreId);

            // If there's no overlap between desiredMask and processMask, we use the
            // entire process mask. In other words: when core binding is not possible,
            // we simply allow Windows to schedule the thread on any core it wants.
            if (coreId < 0 || (processMask.ToInt64() & desiredMask) == 0)
                desiredMask = processMask.ToInt64();

            // If we don't call BeginThreadAffinity(), .NET might want to move this
            // thread to a different Windows thread, causing our thread affinity
            // setting to have no meaning.
            Thread.BeginThreadAffinity();
            var res = SetThreadAffinityMask(GetCurrentThread(), new IntPtr(desiredMask));
            if (res == new IntPtr(0))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public static void UnpinCurrentThread()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            // Recover process affinity into thread:
            SetThreadAffinityMask(GetCurrentThread(), Process.GetCurrentProcess().ProcessorAffinity);

            // Stop using a fixed Windows thread:
            Thread.EndThreadAffinity();
        }
    }
}
