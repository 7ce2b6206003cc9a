using System;
using System.Diagnostics;
using System.IO;

namespace SourceBuilderTool.BaseClasses {
    /// <summary>
    /// Runs on the builder's worker threads, so it logs nothing itself: BackgroundBuilder reports
    /// what it returns.
    /// </summary>
    public static class ProjectsBuilder {
        /// <summary>
        /// Rebuilds the project with MSBuild. An error names the assembly on its first line, and
        /// MSBuild's output follows on the next lines. On success AssemblyFullPathAfterBuild is the
        /// built file, or null when the file is missing or the project is not registered in the GAC.
        /// </summary>
        public static TextItem BuildProject(Project project) {
            project.AssemblyFullPathAfterBuild = null;
            string output;
            int exitCode = RunTool(SystemSettings.Instance.BuildSettings.MsBuildPath,
                string.Format("\"{0}\" /t:Rebuild /p:Configuration={1}", project.FullPath, ApplicationSettings.Instance.BuildConfiguration), out output);
            if (exitCode != 0)
                return new TextItem() { Text = "Build failed: " + project.AssemblyName + Environment.NewLine + output, Status = TextItemStatus.Error };

            string extension = project.ProjectOutputType == "Exe" || project.ProjectOutputType == "WinExe" ? ".exe" : ".dll";
            string assemblyPath = Path.Combine(Path.GetDirectoryName(project.FullPath), project.OutputPath, project.AssemblyName + extension);
            if (File.Exists(assemblyPath) && !Exclusions.IsProjectDoNotRegisterInGac(project.AssemblyName))
                project.AssemblyFullPathAfterBuild = assemblyPath;
            return new TextItem() { Text = project.AssemblyName + " has been built successfully", Status = TextItemStatus.Success };
        }

        public static bool RegisterInGAC(string path) {
            string output;
            return RunTool(SystemSettings.Instance.BuildSettings.GacUtilPath, string.Format("/i \"{0}\" /f", path), out output) == 0;
        }

        /// <summary>
        /// Starts the tool without a window, waits for it and returns its exit code; output holds
        /// what it wrote to standard output.
        /// </summary>
        internal static int RunTool(string fileName, string arguments, out string output) {
            var startInfo = new ProcessStartInfo(fileName, arguments) {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo)) {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
