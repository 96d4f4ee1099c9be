namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Helper class to identify if ADMX is configured
    /// </summary>
    public static class AdmxHelper
    {
        private const string ADMX_REGISTRY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Torritix\UpdateService\Clients\CommandUpdate";
        private const string DCU_REGISTRY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\UpdateService\Clients\CommandUpdate";

        /// <summary>
        /// Property to check if ADMX policy is configured or not
        /// </summary>
        public static bool IsADMXConfigured
        {
            get
            {
                // Both keys are read on every access, so the result reflects the registry at call
                // time and is never cached.
                bool isAdmxRegValueExists = Storage.Registry.KeyExists(ADMX_REGISTRY);
                bool isDcuRegValueExists = Storage.Registry.KeyExists(DCU_REGISTRY);
                // Non-short-circuit & on bools; both lookups already ran above, so either key
                // missing gives false.
                if (isAdmxRegValueExists & isDcuRegValueExists)
                    return true;
                return false;
            }
        }
    }
}
