using System;
using System.Threading;
using System.Windows.Forms;

namespace SourceBuilderTool {
    static class Program {
        /// <summary>
        /// With no arguments the main window opens; any argument selects command-prompt mode (see
        /// ApplicationSettings.InitializeParameters).
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            ApplicationWorkflow.ProcessInputParameter(args);
            if (ApplicationSettings.Instance.CommandPromptMode) {
                NativeMethods.AttachConsole(NativeMethods.ATTACH_PARENT_PROCESS);
                // As the window does, so that the builder's workers report to this thread, which
                // pumps while it waits (BackgroundBuilder.BuildProjects).
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            // MachineConfigCheck only clears this flag, so every start begins with it set.
            ApplicationWorkflow.Instance.IsBuildPossible = true;
            ApplicationWorkflow.Instance.Run();
        }
    }
}
