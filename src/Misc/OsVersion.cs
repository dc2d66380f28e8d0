/*
 * Reads the OS major version and build number from WMI's Win32_OperatingSystem, and tests a
 * version against the build threshold in IsIsolationOsVersion. Failures are logged, and any out
 * value not yet parsed is left at 0.
 */
using System;
using System.Linq;
using System.Management;
using MiteRia.Logger;

namespace MiteRia.Misc
{
    public class OsVersion
    {
        /// <summary>
        /// Service registry state keys (registry isolation) exist from Windows 10 build 19041 on.
        /// </summary>
        public static bool IsIsolationOsVersion(int _major, int _build)
        {
            // Example: (10, 19041) and (11, 0) give true; (10, 18363) gives false.
            return _major > 10 || (_major == 10 && _build >= 19041);
        }

        public static void GetOsVersion(out int _major, out int _build)
        {
            _major = 0;
            _build = 0;

            try
            {
                var query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                var os = query.Get().Cast<ManagementObject>().FirstOrDefault();

                // Version is a dotted string such as "10.0.19045"; the first part is the major
                // version and the third is the build.
                var version = os.Properties["Version"].Value.ToString().Split('.');

                // Major is assigned before build is parsed, so a version string with fewer than
                // three parts leaves a parsed major with build 0.
                _major = int.Parse(version[0]);
                _build = int.Parse(version[2]);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage(
                    $"Unable to determine os version:\n{e}", System.Diagnostics.EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
            }
        }
    }
}
