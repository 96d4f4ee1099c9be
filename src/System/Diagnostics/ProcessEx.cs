/*
 * Extends Process with a query that narrows the system-wide file handle list to handles owned by
 * that process.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.FrameworkCore.Diagnostics;

namespace System.Diagnostics
{
    public static class ProcessEx
    {
        public static IEnumerable<FileHandle> EnumerateFileHandles(this Process process)
        {
            // Where is deferred, so handles are matched against process.Id only when the result is
            // iterated.
            return SystemResources.EnumerateFileHandles().Where(handle => handle.ProcessId == process.Id);
        }
    }
    
}
