/*
 * Takes a snapshot of this machine's total and available physical and virtual memory through the
 * Visual Basic ComputerInfo class. The values change only when GetMemoryStatus runs again.
 */
using Microsoft.VisualBasic.Devices;

namespace SystemInfo
{
    /// <summary>
    /// This machine's memory status in bytes, as of the last GetMemoryStatus call; 0 before it.
    /// </summary>
    public class MemoryInfo
    {
        public ulong TotalPhysicalMemory { get; private set; }

        public ulong AvailablePhysicalMemory { get; private set; }

        public ulong TotalVirtualMemory { get; private set; }

        public ulong AvailableVirtualMemory { get; private set; }

        public void GetMemoryStatus()
        {
            // Each call builds a new ComputerInfo and overwrites all four values with its current
            // figures.
            ComputerInfo computerInfo = new ComputerInfo();
            TotalPhysicalMemory = computerInfo.TotalPhysicalMemory;
            AvailablePhysicalMemory = computerInfo.AvailablePhysicalMemory;
            TotalVirtualMemory = computerInfo.TotalVirtualMemory;
            AvailableVirtualMemory = computerInfo.AvailableVirtualMemory;
        }
    }
}
