using System;
using Microsoft.Win32;

namespace Torritix.Obviria.FrameworkCore.Storage
{
    /// <summary>
    /// Provides registry look-ups by full key path.
    /// </summary>
    public static class Registry
    {
        /// <summary>
        /// Determines whether a registry key exists.
        /// </summary>
        /// <param name="strKeyPath">The full path of the key, starting with its hive, e.g. "HKEY_LOCAL_MACHINE\SOFTWARE\Vendor".</param>
        /// <returns>True when the key exists; otherwise, false.</returns>
        /// <exception cref="System.ArgumentException">The path does not start with a known hive.</exception>
        public static bool KeyExists(string strKeyPath)
        {
            int iSeparator = strKeyPath.IndexOf('\\');
            string strHive = (iSeparator < 0) ? strKeyPath : strKeyPath.Substring(0, iSeparator);
            RegistryKey objHive = GetHive(strHive);
            if (iSeparator < 0)
            {
                return true;
            }

            using (RegistryKey objKey = objHive.OpenSubKey(strKeyPath.Substring(iSeparator + 1)))
            {
                return null != objKey;
            }
        }

        private static RegistryKey GetHive(string strHive)
        {
            switch (strHive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                    return Microsoft.Win32.Registry.LocalMachine;
                case "HKEY_CURRENT_USER":
                    return Microsoft.Win32.Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT":
                    return Microsoft.Win32.Registry.ClassesRoot;
                case "HKEY_USERS":
                    return Microsoft.Win32.Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                    return Microsoft.Win32.Registry.CurrentConfig;
                default:
                    throw new ArgumentException("Unknown registry hive '" + strHive + "'", nameof(strHive));
            }
        }
    }
}
