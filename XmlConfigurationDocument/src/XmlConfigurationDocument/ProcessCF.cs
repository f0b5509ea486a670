/*
 * Starts a native process through coredll.dll and tracks it by the handles and IDs that
 * CreateProcess writes into the shared pi field. Call LaunchApp first. Wait and ExitCode then read
 * the process handle from that same object, and ReleaseHandles closes the thread and process
 * handles once they are no longer needed.
 */
using System;
using System.Runtime.InteropServices;

namespace XmlConfigurationDocument
{
    public class ProcessCF
    {
        public const uint INFINITE = 0xFFFFFFFF;   // Infinite timeout
        public const int INVALID_HANDLE_VALUE = -1;   // Invalid Handle Value

        /// <summary>
        /// The ProcessInfo object passed last is where the native call puts the new process and
        /// thread handles and IDs; the Int32 result is nonzero on success.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern Int32 CreateProcess(
            String strImageName,
            String strCmdLine,
            IntPtr pProcessAttributes,
            IntPtr pThreadAttributes,
            Int32 bInheritsHandle,
            Int32 dwCreationFlags,
            IntPtr pEnvironment,
            IntPtr pCurrentDir,
            Byte[] bArray,
            ProcessInfo pi);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern Int32 CloseHandle(Int32 hObject);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern Int32 WaitForSingleObject(Int32 hObject, UInt32 timeout);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern Int32 GetExitCodeProcess(Int32 hObject, ref UInt32 code);

        /// <summary>
        /// Sequential layout keeps the four Int32 fields in declaration order, so the native side
        /// sees process handle, thread handle, process ID and thread ID at consecutive offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ProcessInfo
        {
            public Int32 hProcess;
            public Int32 hThread;
            public Int32 processID;
            public Int32 threadID;
        }
        public ProcessInfo pi;

        public ProcessCF()
        {
            pi = new ProcessInfo();
        }

        public Int32 LaunchApp(String appName, String cmdLine)
        {
            // The zero pointers and flags ask for default security attributes, no handle
            // inheritance, no creation flags, the caller's environment and the default directory;
            // the 128-byte array fills the startup-information argument.
            return CreateProcess(appName, cmdLine,
                IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero,
                new Byte[128], pi);
        }

        public void ReleaseHandles()
        {
            if (pi.hThread != INVALID_HANDLE_VALUE)
            {
                CloseHandle(pi.hThread);
            }

            if (pi.hProcess != INVALID_HANDLE_VALUE)
            {
                CloseHandle(pi.hProcess);
            }
        }

        /// <summary>
        /// Returns WaitForSingleObject's status code unchanged; passing INFINITE blocks until the
        /// process ends.
        /// </summary>
        public Int32 Wait(UInt32 timeout)
        {
            if (pi.hProcess != INVALID_HANDLE_VALUE)
            {
                return (WaitForSingleObject(pi.hProcess, timeout));
            }
            else
                return (0);
        }

        public UInt32 ExitCode()
        {
            // Starts at 0 and stays 0 when the handle test fails or the native call does not write
            // it.
            UInt32 exitCode = 0;
            if (pi.hProcess != INVALID_HANDLE_VALUE)
                GetExitCodeProcess(pi.hProcess, ref exitCode);
            return exitCode;
        }

    }

}
