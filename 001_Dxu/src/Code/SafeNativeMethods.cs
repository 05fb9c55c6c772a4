using System;
using System.Runtime.InteropServices;

namespace Dxu.Code
{
    /// <summary>
    /// The user32 calls that bring a running instance's window to the front.
    /// </summary>
    internal static class SafeNativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
