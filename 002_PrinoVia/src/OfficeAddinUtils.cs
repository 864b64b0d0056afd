using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PrinoVia
{
    /// <summary>
    /// Finds and removes the Office add-in's registration: its key under an Office application's
    /// Addins key, for the current user or for the machine.
    /// </summary>
    public static class OfficeAddinUtils
    {
        // The name that the add-in is registered under in each application's Addins key.
        private const string AddinProgId = "PrinoVia.OfficeAddin";

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// Tells whether the add-in is registered for the Office application that owns hWnd; false
        /// for a window of any other process. Reading the registration needs no privilege, so the
        /// host's privileged access client is not used.
        /// </summary>
        public static bool HasInstalledAddin(object privilegedAccessClient, IntPtr hWnd)
        {
            uint processId;
            if (hWnd == IntPtr.Zero || GetWindowThreadProcessId(hWnd, out processId) == 0)
            {
                return false;
            }
            string processName;
            try
            {
                using (Process process = Process.GetProcessById((int)processId))
                {
                    processName = process.ProcessName.ToLower();
                }
            }
            catch (ArgumentException)//the process has ended
            {
                return false;
            }
            OfficeApps app;
            switch (processName)
            {
                case "winword":
                    app = OfficeApps.OFFICE_WORD;
                    break;
                case "excel":
                    app = OfficeApps.OFFICE_EXCEL;
                    break;
                case "powerpnt":
                    app = OfficeApps.OFFICE_PPT;
                    break;
                default:
                    return false;
            }
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey key = hive.OpenSubKey(AddinKey(app)))
                {
                    if (key != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the add-in's registration for the application: the current user's, and also the
        /// machine's unless bCurrentUserOnly.
        /// </summary>
        public static void UninstallOfficeAddin(OfficeApps app, bool bCurrentUserOnly)
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey(app), false);
            if (!bCurrentUserOnly)
            {
                Registry.LocalMachine.DeleteSubKeyTree(AddinKey(app), false);
            }
        }

        private static string AddinKey(OfficeApps app)
        {
            string appName = app == OfficeApps.OFFICE_WORD ? "Word" : app == OfficeApps.OFFICE_EXCEL ? "Excel" : "PowerPoint";
            return "Software\\Microsoft\\Office\\" + appName + "\\Addins\\" + AddinProgId;
        }
    }
}
