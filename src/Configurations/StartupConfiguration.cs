/*
 * Reports whether the process was started with the "-developer" switch.
 */
using System;
using System.Linq;
namespace Lantevan.LocalSignTray.Configurations
{
    public class StartupConfiguration
    {
        private static readonly string[] commandLineArgs = Environment.GetCommandLineArgs();
        private const string DeveloperModeKey = "-developer";
        public bool IsDeveloperMode()
        {
            return HasCommandLineKey(DeveloperModeKey);
        }
        private static bool HasCommandLineKey(string key)
        {
            // Compares whole arguments ignoring case, so "-Developer" matches while "-developer=1"
            // does not.
            return commandLineArgs.Contains(key, StringComparer.OrdinalIgnoreCase);
        }
    }
}
