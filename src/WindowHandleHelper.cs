/*
 * Declares Win32 functions from user32 and shell32 for enumerating, finding, showing and
 * activating top-level windows and for opening files through the shell. It also adds a helper that
 * gets the native handle of a WPF window. WindowWrapper wraps such a handle so it can be passed
 * where Windows Forms expects an IWin32Window, for example as a dialog owner.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace RalleRa
{
    public class WindowHandleHelper
    {

        /// <summary>
        /// Matches the callback that EnumWindows calls once for each top-level window; returning
        /// false stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowCallback(int hwnd, int lParam);

        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowCallback callback, int lParam);

        [DllImport("user32.dll")]
        public static extern int GetParent(int hWnd);

        [DllImport("user32.dll")]
        public static extern int GetWindowText(int hWnd, StringBuilder text, int count);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(int hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("Shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// WPF 창의 핸들을 가져옵니다.
        /// </summary>
        /// <param name="window">WPF 창</param>
        /// <returns>WPF 창의 핸들</returns>
        public IntPtr GetWindowHandle(Window window)
        {
            // Handle is IntPtr.Zero until the window's native window exists, for example before
            // the window has been shown.
            var interop = new WindowInteropHelper(window);
            return interop.Handle;
        }
    }

    /// <summary>
    /// IWin32Window 인터페이스의 구현.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Holds the handle exactly as given; the wrapper neither checks it nor releases it.
        /// </summary>
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }

}
