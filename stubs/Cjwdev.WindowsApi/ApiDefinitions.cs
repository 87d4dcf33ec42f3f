// Stand-in for Cjwdev.WindowsApi, an outside library (no registry serves it) that wraps the Windows
// session API, which this machine lacks: the active session is this process's, the user's token is
// a handle of this process, CreateProcessAsUser starts the application with Process.Start.
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Cjwdev.WindowsApi
{
    public static class ApiDefinitions
    {
        public struct STARTUPINFO
        {
            public uint cb;
        }

        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        public static uint WTSGetActiveConsoleSessionId()
        {
            return (uint)Process.GetCurrentProcess().SessionId;
        }

        public static bool WTSQueryUserToken(uint sessionId, ref IntPtr token)
        {
            token = Process.GetCurrentProcess().Handle;
            return true;
        }

        public static bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation)
        {
            processInformation = new PROCESS_INFORMATION();
            ProcessStartInfo info = new ProcessStartInfo(applicationName, commandLine);
            info.UseShellExecute = false;
            if (currentDirectory != null)
            {
                info.WorkingDirectory = currentDirectory;
            }
            try
            {
                Process process = Process.Start(info);
                processInformation.hProcess = process.Handle;
                processInformation.dwProcessId = (uint)process.Id;
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        public static bool CloseHandle(IntPtr handle)
        {
            return true;
        }
    }
}
