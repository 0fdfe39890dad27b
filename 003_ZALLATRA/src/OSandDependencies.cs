using System;
using Microsoft.Win32;

namespace ZALLATRA
{
    /// <summary>
    /// Operating system facts sent with the registration (os_name, os_version, platform). On
    /// Windows they come from the registry key of the Windows NT version, elsewhere from
    /// Environment.OSVersion.
    /// </summary>
    static class OSandDependencies
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "OSandDependencies";

        private const string WINDOWS_NT_CURRENT_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Windows 11 still names itself "Windows 10" in ProductName; its builds start at 22000.
        /// </summary>
        private const int FIRST_WINDOWS_11_BUILD = 22000;

        /// <summary>
        /// For example "Windows 11 Pro". Returns null when it cannot be read; the registration
        /// then sends "Windows".
        /// </summary>
        public static string GetOSName()
        {
            string methodName = className + ".GetOSName";
            logger.Entry(methodName);
            try
            {
                if (!IsWindows())
                {
                    return Environment.OSVersion.VersionString;
                }
                string productName = ReadCurrentVersionValue("ProductName");
                int build;
                if (productName != null && productName.StartsWith("Windows 10")
                    && int.TryParse(ReadCurrentVersionValue("CurrentBuildNumber"), out build) && build >= FIRST_WINDOWS_11_BUILD)
                {
                    productName = "Windows 11" + productName.Substring("Windows 10".Length);
                }
                return productName;
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return null;
        }

        /// <summary>
        /// The edition, for example "Professional"; outside Windows the kernel version.
        /// </summary>
        public static string GetOSEdition()
        {
            string methodName = className + ".GetOSEdition";
            logger.Entry(methodName);
            try
            {
                if (!IsWindows())
                {
                    return Environment.OSVersion.Version.ToString();
                }
                return ReadCurrentVersionValue("EditionID");
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return null;
        }

        /// <summary>
        /// "Windows" on Windows, otherwise the platform as .NET names it (for example "Unix").
        /// </summary>
        public static string GetPlatformName()
        {
            string methodName = className + ".GetPlatformName";
            logger.Entry(methodName);
            if (IsWindows())
            {
                return "Windows";
            }
            return Environment.OSVersion.Platform.ToString();
        }

        private static bool IsWindows()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        private static string ReadCurrentVersionValue(string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WINDOWS_NT_CURRENT_VERSION_KEY))
            {
                return key?.GetValue(valueName)?.ToString();
            }
        }
    }
}
