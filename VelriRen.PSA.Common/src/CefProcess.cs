/*
 * Starts the login browser executable through Win32 CreateProcess with the command line from
 * CefArguments, placing its first window at the given left/top corner at a fixed 1024x768 size.
 * After a successful launch it blocks the calling thread until the new process is idle for input.
 * It then polls for up to 60 seconds until the process reports a main window handle. A launch
 * failure, or the process no longer being found while polling, shows a message box and returns
 * without throwing.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace VelriRen.PSA.Common
{
    public class CefProcess
    {
        /// <summary>
        /// Upper bound, in milliseconds, for the main-window polling loop; on timeout Start returns
        /// silently.
        /// </summary>
        private const int TotalWaitTime = 60000;
        private readonly string executable;
        private readonly CefArguments arguments;
        private readonly int left;
        private readonly int top;

        // edit these constants to adjust the CEF display size
        private const int CEF_X_SIZE = 1024;
        private const int CEF_Y_SIZE = 768;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CreateProcess(string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, [In] ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("user32.dll")]
        static extern uint WaitForInputIdle(IntPtr hProcess, uint dwMilliseconds);

        /// <summary>
        /// These flags tell CreateProcess to honor dwX/dwY and dwXSize/dwYSize in STARTUPINFO;
        /// without them the window position and size are ignored.
        /// </summary>
        private readonly int STARTF_USEPOSITION = 0x00000004;
        private readonly int STARTF_USESIZE = 0x00000002;
        /// <summary>
        /// Passed to WaitForInputIdle so that it waits with no timeout.
        /// </summary>
        private const uint INFINITE = 0xFFFFFFFF;

        public CefProcess(string executable, CefArguments arguments, int left, int top)
        {
            this.executable = executable;
            this.arguments = arguments;
            this.top = top;
            this.left = left;
        }

        public void Start()
        {
            STARTUPINFO si = new STARTUPINFO();
            si.dwFlags = this.STARTF_USEPOSITION | this.STARTF_USESIZE;
            si.dwX = this.left;
            si.dwY = this.top;
            si.dwXSize = CEF_X_SIZE;
            si.dwYSize = CEF_Y_SIZE;

            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
            // With a null application name, Windows takes the program from the first token of the
            // command line. The executable path therefore leads the string, followed by one space
            // and the switches.
            bool status = CreateProcess(null, $"{this.executable} {this.arguments.getCommandLineParameterString()}", IntPtr.Zero,
            IntPtr.Zero, false, 0, IntPtr.Zero, null, ref si, out pi);
            if (!status)
            {
                MessageBox.Show("Manage failed to launch.");
                return;
            }

            WaitForInputIdle(pi.hProcess, INFINITE);
            this.waitForMainWindow(pi);
        }

        private void waitForMainWindow(PROCESS_INFORMATION processInformation)
        {
            var hWnd = 0;

            Stopwatch watch = new Stopwatch();
            watch.Start();

            // Stops once a nonzero handle is seen or 60000 ms have passed; at 100 ms per pass that
            // is roughly 600 checks.
            while (hWnd == 0 && watch.ElapsedMilliseconds < TotalWaitTime)
            {
                try
                {
                    // MainWindowHandle is zero until the process has a visible main window.
                    // GetProcessById throws ArgumentException when no process with that id is
                    // running.
                    hWnd = (int)Process.GetProcessById((int)processInformation.dwProcessId).MainWindowHandle;
                }
                catch (ArgumentException e)
                {
                    Debug.Print(e.Message);
                    MessageBox.Show("Manage failed to launch.");
                    return;
                }

                Thread.Sleep(100);
            }
        }

        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        public struct SECURITY_ATTRIBUTES
        {
            public int length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        /// <summary>
        /// Field order and sizes mirror the Win32 STARTUPINFO layout and must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwYSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }
    }
}
