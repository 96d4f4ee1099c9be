/*
 * Turns a version string into a Version, and also accepts a bare integer, which Version.Parse
 * rejects.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    public static class VersionEx
    {
        public static Version Parse(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentException();
            }

            if (!version.Contains("."))
            {
                int versionInt = 0;
                // A dotless integer becomes major.0, e.g. "7" gives 7.0; any other dotless text,
                // like "7a", throws.
                if (int.TryParse(version, out versionInt))
                {
                    return new Version(versionInt, 0);
                }

                throw new ArgumentException();
            }
            else
            {
                return Version.Parse(version);
            }
        }
    }
}
