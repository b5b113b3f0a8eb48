/*
 * Wraps the service control manager calls so a caller gets one bool per task. Each task opens the
 * manager on the local machine, creates or opens the service, then closes every handle it opened;
 * the closes sit in finally blocks, so a failed step still releases the manager.
 */
using System;
using System.Runtime.InteropServices;

namespace zaldatix.RalviRio.ServiceInstaller
{
    /// <summary>
    /// Creates and deletes services through the service control manager in advapi32.dll.
    /// </summary>
    internal static class Win32
    {
        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        private const uint DELETE = 0x10000;
        private const uint SERVICE_WIN32_OWN_PROCESS = 0x10;
        private const uint SERVICE_AUTO_START = 2;
        private const uint SERVICE_ERROR_NORMAL = 1;

        /// <summary>
        /// Registers an auto-start service that runs in its own process. Returns false if the
        /// manager cannot be opened or the service cannot be created, for example when the name
        /// already exists.
        /// </summary>
        public static bool CreateServiceHelper(string serviceName, string displayName, string path, string[] dependencies)
        {
            // Null machine and database names select the local machine and its active services
            // database.
            IntPtr scm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scm == IntPtr.Zero)
                return false;

            try
            {
                // Each name ends with a null and the list with one more; a null account is LocalSystem.
                IntPtr service = CreateService(scm, serviceName, displayName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
                    SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, path, null, IntPtr.Zero,
                    string.Join("\0", dependencies) + "\0\0", null, null);
                if (service == IntPtr.Zero)
                    return false;

                // Only success is reported, so the new service handle is closed at once.
                CloseServiceHandle(service);
                return true;
            }
            finally
            {
                CloseServiceHandle(scm);
            }
        }

        public static bool DeleteServiceHelper(string serviceName)
        {
            IntPtr scm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scm == IntPtr.Zero)
                return false;

            try
            {
                // Only DELETE access is asked for, which is all DeleteService needs; an unknown
                // name yields a zero handle and false.
                IntPtr service = OpenService(scm, serviceName, DELETE);
                if (service == IntPtr.Zero)
                    return false;

                try
                {
                    // DeleteService marks the service for deletion, and the service is removed
                    // once every handle to it is closed, so closing this handle below matters.
                    return DeleteService(service);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scm);
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateService(IntPtr scm, string serviceName, string displayName, uint desiredAccess,
            uint serviceType, uint startType, uint errorControl, string binaryPathName, string loadOrderGroup,
            IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr scm, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll")]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll")]
        private static extern bool CloseServiceHandle(IntPtr handle);
    }
}
