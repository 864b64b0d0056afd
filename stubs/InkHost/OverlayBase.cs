// Stand-in for the ink host application: the overlay contracts that it hands to an overlay
// plug-in, and the plain helper, process info and window tracker that the example passes in.
using System;
using System.Collections.Generic;

namespace SMARTInkOverlayBase
{
    /// <summary>
    /// DisabledMode and Office_Write leave the ink to Office; Office_NonWrite and
    /// SmartInkPrintFriendlyMode ink on the overlay. OverlayHide and OverlayShow, last, are
    /// show and hide requests.
    /// </summary>
    public enum OverlayMode
    {
        DisabledMode,
        Office_Write,
        Office_NonWrite,
        SmartInkPrintFriendlyMode,
        OverlayHide,
        OverlayShow
    }

    /// <summary>
    /// Collapsed shows the whole toolbar; Minimized shows its title bar only.
    /// </summary>
    public enum ToolbarState
    {
        Collapsed,
        Minimized
    }

    /// <summary>
    /// What the host calls on an overlay plug-in: an instance made with no arguments creates the
    /// overlay for a process, or null when the process gets none.
    /// </summary>
    public interface IOverlay
    {
        IOverlay CreateOverlay(IOverlayHelper helper, IProcessInfo processInfo, IWindowTracker windowTracker);
        void Initialize();
        void Close();
    }

    public interface IOverlayHelper
    {
        void SendAddinMessage(IntPtr hWnd, Dictionary<string, string> message);
        object GetPrivilegedAccessClient();
    }

    public interface IProcessInfo
    {
        string ProcessName { get; }
    }

    public interface IWindowTracker
    {
    }

    /// <summary>
    /// Writes each message for the add-in to the console: this host has no channel to Office.
    /// </summary>
    public class OverlayHelper : IOverlayHelper
    {
        public void SendAddinMessage(IntPtr hWnd, Dictionary<string, string> message)
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> pair in message)
            {
                pairs.Add(pair.Key + "=" + pair.Value);
            }
            Console.WriteLine("to the add-in of window " + hWnd + ": " + string.Join(" ", pairs));
        }

        /// <summary>
        /// This host runs no privileged service, so there is no client.
        /// </summary>
        public object GetPrivilegedAccessClient()
        {
            return null;
        }
    }

    public class ProcessInfo : IProcessInfo
    {
        public ProcessInfo(string processName)
        {
            ProcessName = processName;
        }

        public string ProcessName { get; private set; }
    }

    public class WindowTracker : IWindowTracker
    {
    }
}

namespace SMARTInkSBSDKConnector
{
    /// <summary>
    /// Stand-in for the board connector: no board device is attached to this host.
    /// </summary>
    public class BoardInfo
    {
        private static readonly BoardInfo s_instance = new BoardInfo();

        public static BoardInfo GetInstance()
        {
            return s_instance;
        }

        public bool HasAttachedBoard()
        {
            return false;
        }
    }
}
