/*
 * Deletes or reads the reparse point on a file or directory, and creates symbolic links. The
 * reparse methods open the object with GetSafeFileHandle, copy a REPARSE_DATA_BUFFER into
 * unmanaged memory and pass it to DeviceIoControl. The using blocks release the handle and the
 * buffer as each call returns.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using static Torritix.Obviria.Interop.Global;
using static Torritix.Obviria.Interop.Kernel;

namespace Torritix.Obviria.FrameworkCore.IO;

internal static class FileSystemOperations
{
    internal static bool DeleteReparsePoint(FileSystemInfo fileSystemObject, uint tag)
    {
        using (SafeHandle SafeHandle = GetSafeFileHandle(fileSystemObject))
        {
            var ReparseInfo = new REPARSE_DATA_BUFFER
            {
                ReparseTag        = tag,
                ReparseDataLength = 0x00,
                PathBuffer        = new byte[0x400]
            };

            using (var UnmanagedReparseInfo = new HGlobalStructure<REPARSE_DATA_BUFFER>(ref ReparseInfo))
            {
                // Only the eight-byte header is sent: the tag plus a zero data length, which is
                // all the delete request reads.
                return DeviceIoControl(SafeHandle.DangerousGetHandle(), FSCTL_DELETE_REPARSE_POINT, UnmanagedReparseInfo,
                    0x08, IntPtr.Zero, 0x00, out int BytesReturned, IntPtr.Zero);
            }
        }
    }

    internal static uint GetReparsePointTag(FileSystemInfo fileSystemObject)
    {
        using (SafeHandle SafeHandle = GetSafeFileHandle(fileSystemObject))
        {
            REPARSE_DATA_BUFFER ReparseInfo = default;

            using (var UnmanagedReparseInfo = new HGlobalStructure<REPARSE_DATA_BUFFER>(ref ReparseInfo))
            {
                // Returns 0 when the control call fails, for example when the object carries no
                // reparse point. Otherwise the tag is read back from the unmanaged copy.
                return DeviceIoControl(SafeHandle.DangerousGetHandle(), FSCTL_GET_REPARSE_POINT, IntPtr.Zero, 0,
                    UnmanagedReparseInfo, Marshal.SizeOf(typeof(REPARSE_DATA_BUFFER)), out int BytesReturned, IntPtr.Zero)
                    ? (uint)UnmanagedReparseInfo.AsStructure().ReparseTag
                    : 0x00;
            }
        }
    }

    internal static bool CreateSymbolicLink(FileSystemInfo target, FileSystemInfo source)
    {
        // A DirectoryInfo source selects the directory link flag, and anything else is linked as a
        // file.
        SymbolicLink LinkMode = source is DirectoryInfo ? SymbolicLink.Directory : SymbolicLink.File;

        return CreateSymbolicLink(target.FullName, source.FullName, LinkMode);
    }

    private static SafeHandle GetSafeFileHandle(FileSystemInfo fileSystemObject)
    {
        // OpenReparsePoint opens the link itself rather than what it points to. BackupSemantics
        // allows directories to be opened. The true argument makes disposal close the handle.
        return new SafeFileHandle(CreateFile(fileSystemObject.FullName, EDesiredAccess.GenericWrite,
            EShareMode.All, IntPtr.Zero, ECreationDisposition.OpenExisting,
            EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint, IntPtr.Zero), 
            true);
    }
}
