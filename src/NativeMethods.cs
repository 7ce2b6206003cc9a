using System.Runtime.InteropServices;

namespace SourceBuilderTool {
    /// <summary>
    /// P/Invoke methods not exposed by managed classes
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Passed to AttachConsole to mean the parent process.
        /// </summary>
        internal const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// Lets a GUI process write to the console of the process that started it.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool AttachConsole(int dwProcessId);
    }
}
