/*
 * Trims the working set of every process it can open, then its own, and finally forces full
 * garbage collections in this process. The per-process Win32 calls run inside Task.Run so the
 * caller's thread is not held. A process that has exited or denies access is skipped silently.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace QuaroTia.WPF.Service;

public static class MemoryOptimizationService
{
    [DllImport("psapi.dll")]
    private static extern bool EmptyWorkingSet(IntPtr hProcess);

    [DllImport("kernel32.dll")]
    private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, nint minimumWorkingSetSize, nint maximumWorkingSetSize);

    public static async Task OptimizeAsync()
    {
        await Task.Run(() =>
        {
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        if (!process.HasExited)
                        {
                            EmptyWorkingSet(process.Handle);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            using var currentProcess = Process.GetCurrentProcess();
            try
            {
                // Passing -1 for both sizes asks Windows to remove as many pages as possible from
                // this process's working set.
                SetProcessWorkingSetSize(currentProcess.Handle, -1, -1);
            }
            catch
            {
            }
        });

        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);
        // Waiting for finalizers between the two collections lets the second one reclaim objects
        // that finalizers released.
        GC.WaitForPendingFinalizers();
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);
        await Task.Delay(500);
    }
}
