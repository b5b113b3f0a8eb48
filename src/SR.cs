/*
 * Holds the progress texts the installer window shows for each step, and two messages for a
 * service that did not start in time. The two messages differ only in whether .NET Framework 2.0
 * Service Pack 1 is reported as installed.
 */
namespace zaldatix.RalviRio.ServiceInstaller
{
    /// <summary>
    /// The texts that the status window and its dialogs show.
    /// </summary>
    internal static class SR
    {
        /// <summary>
        /// The tests match failure dialogs against these exact step texts.
        /// </summary>
        public const string ServiceStop = "Stopping service...";
        public const string ServiceStart = "Starting service...";
        public const string ServiceCreate = "Creating service...";
        public const string ServiceDelete = "Deleting service...";

        public static string ServiceStartFailedDotNetSP1NotInstalled(string serviceName)
        {
            return "The service " + serviceName + " did not start in time. The .NET Framework 2.0 Service Pack 1 "
                + "is not installed; install it, then start the service again.";
        }

        public static string ServiceStartFailedDotNetSP1Installed(string serviceName)
        {
            return "The service " + serviceName + " did not start in time. The .NET Framework 2.0 Service Pack 1 "
                + "is installed, so the cause lies with the service itself.";
        }
    }
}
