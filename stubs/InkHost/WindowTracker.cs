// Stand-in for the ink host application's native window calls: user32, as the host makes them.
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace SMARTInkWindowTracker
{
    public static class NativeInteropMethods
    {
        public const int GWL_EXSTYLE = -20;

        public enum GetWindow_Cmd : uint
        {
            GW_HWNDPREV = 3
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOACTIVATE = 0x0010
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, GetWindow_Cmd uCmd);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }

    public class NativeInterop
    {
        private static readonly NativeInterop s_instance = new NativeInterop();

        [DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
        private static extern IntPtr NativeWindowFromPoint(System.Drawing.Point point);

        public static NativeInterop GetInstance()
        {
            return s_instance;
        }

        public IntPtr WindowFromPoint(System.Drawing.Point point)
        {
            return NativeWindowFromPoint(point);
        }
    }

    public static class NativeInteropHelpers
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// The window's bounds in screen pixels; empty when it has none.
        /// </summary>
        public static Rect GetWindowRectEx(IntPtr hWnd)
        {
            RECT r;
            if (!GetWindowRect(hWnd, out r))
            {
                return Rect.Empty;
            }
            return new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
        }
    }
}
