/*
 * Prepares NuGet dependencies for a build. RestorePackages makes sure nuget.exe is in nugetPath,
 * then runs a package restore for each loaded project that has a packages config. It then installs
 * the fixed package list embedded as packages.xml into the packages folder. Last, it rewrites
 * HintPath metadata in the project files listed in the embedded projects.xml so their references
 * point into that folder. Both restore steps share nugetLog.txt in the current directory: the
 * first writes it and the second reads it back, appends to it and rewrites it, so they must run in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Build.Evaluation;

namespace SourceBuilderTool.BaseClasses
{
    internal static class NuGetHelper
    {
        #region Fields
        /// <summary>
        /// Embedded resource names are this prefix plus a file name, e.g.
        /// SourceBuilderTool.Resources.packages.xml.
        /// </summary>
        static readonly string ManifestResourcePrefix = "SourceBuilderTool.Resources.";
        static readonly string PackagesXmlResource = "packages.xml";
        static readonly string ProjectsConfigurationXmlResource = "projects.xml";
        #endregion Fields

        #region Public methods

        /// <summary>
        /// Returns false only when nuget.exe cannot be obtained; failures in later steps are logged
        /// and the method still returns true. packages is the install folder for the embedded
        /// package list; nugetPath holds nuget.exe and the Sources tree whose projects get patched.
        /// </summary>
        public static bool RestorePackages(string packages, string nugetPath)
        {
            // Root under which the projects named in projects.xml are looked up.
            string dxPath = Path.Combine(nugetPath, "Sources");
            var nugetExecutablePath = DownloadNuget(nugetPath);
            if (string.IsNullOrEmpty(nugetExecutablePath))
            {
                Logger.Instance.AddText("Error downloading nuget.exe", TextItemStatus.Error);
                return false;
            }
            var sb = new StringBuilder();
            sb.AppendLine("=== NuGet Packages restoration log ===");
            // Only loaded projects with a non-empty PackagesConfig are restored, each into a
            // "packages" folder beside its project file.
            foreach (Project item in ApplicationWorkflow.Instance.LoadedProjects)
            {
                if (!string.IsNullOrEmpty(item.PackagesConfig))
                {
                    string dir = Path.Combine(Path.GetDirectoryName(item.FullPath), "packages");
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    Logger.Instance.AddText("Restoring NuGet packages for " + item.AssemblyName, TextItemStatus.Info);
                    // The command names nuget.exe without a path and passes nugetPath, the folder
                    // DownloadNuget put it in; each command's output is added to the log.
                    var result = CommandPromptOperationHelper.ExecuteCommand(string.Format("nuget.exe restore \"{0}\" /NonInteractive /Verbosity \"detailed\" /PackagesDirectory \"{1}\"", item.PackagesConfig, dir), nugetPath);
                    sb.AppendLine(result);
                }
            }
            try
            {
                // The path is relative, so the log lands in the process's current directory;
                // RestoreNuGetPackages reads it back, so it must be written first.
                File.WriteAllText("nugetLog.txt", sb.ToString());
            }
            catch (Exception ex)
            {
                Logger.Instance.AddText(string.Format("Error saving NuGet restoration log file: {0}", ex.Message), TextItemStatus.Error);
            }
            // Installs run before patching because the new HintPath values point into the packages
            // folder.
            RestoreNuGetPackages(packages, nugetPath, nugetExecutablePath);
            PatchDevExpressProjectsReferences(packages, dxPath);
            return true;
        }

        #endregion Public methods

        #region Internals

        /// <summary>
        /// root holds the listed projects; HintPath values are built from paths under packages,
        /// made relative to each project's folder.
        /// </summary>
        internal static void PatchDevExpressProjectsReferences(string packages, string root)
        {
            var projectsToPatch = new NuGetPackageRestoreHelper();
            projectsToPatch.DevExpressProjects = new List<DevExpressProject>();
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ManifestResourcePrefix + ProjectsConfigurationXmlResource))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                XmlSerializer s = new XmlSerializer(projectsToPatch.GetType());
                // The deserialized object replaces the placeholder list set up above.
                projectsToPatch = s.Deserialize(reader) as NuGetPackageRestoreHelper;
            }
            foreach (var devExpressProject in projectsToPatch.DevExpressProjects)
            {
                // A null SubFolder becomes empty, which Path.Combine skips: root C:\s with Project
                // Foo gives C:\s\Foo\Foo.csproj.
                string projectFile = Path.Combine(root, devExpressProject.SubFolder ?? string.Empty, devExpressProject.Project, devExpressProject.Project + ".csproj");
                if (File.Exists(projectFile))
                {
                    try
                    {
                        // The global collection rejects a second load of the same file with the
                        // same global properties, so any earlier load is unloaded before a fresh
                        // Project is built.
                        var loadedProjects = Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.GetLoadedProjects(projectFile);
                        if (loadedProjects.Count > 0)
                        {
                            Logger.Instance.AddText(string.Format("The project with the following path is already loaded: {0}", projectFile), TextItemStatus.Info);
                            Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.UnloadProject(loadedProjects.First());
                        }
                        Microsoft.Build.Evaluation.Project project = new Microsoft.Build.Evaluation.Project(projectFile);
                        foreach (var refPath in devExpressProject.ReferencePath)
                        {
                            // The match is a substring test on the evaluated Include, so several
                            // items may match; only the first gets the new HintPath.
                            var reference = project.Items.Where(x => x.ItemType == "Reference").Where(x => x.EvaluatedInclude.Contains(refPath.Reference)).ToArray();
                            if (reference.Count() > 0)
                            {
                                string devExpressPath = Path.Combine(root, devExpressProject.SubFolder ?? string.Empty, devExpressProject.Project);
                                // Relative to the project folder: packages C:\p and HintPath
                                // X\lib\a.dll seen from C:\s\Foo give ..\..\p\X\lib\a.dll.
                                string relativeFilePath = PathHelper.GetRelativePath(Path.Combine(packages, refPath.HintPath), devExpressPath);
                                reference[0].SetMetadataValue("HintPath", relativeFilePath);
                            }
                            else
                            {
                                Logger.Instance.AddText("Project " + projectFile + " does not contain reference: " + refPath.Reference, TextItemStatus.Error);
                            }
                        }
                        // Saves even when some references were not found, so the ones that were
                        // found are still updated.
                        project.Save();
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.AddText("Error processing project: " + projectFile + " Error: " + ex.Message, TextItemStatus.Error);
                        // The failing project is logged and skipped; the remaining entries are
                        // still processed.
                        continue;
                    }
                }
                else
                {
                    Logger.Instance.AddText(string.Format("Project does not exist: {0}", devExpressProject.Project), TextItemStatus.Info);
                }
            }
        }

        internal static void RestoreNuGetPackages(string packages, string nugetPath, string nuget)
        {
            NuGetPackages packagesToInstall = new NuGetPackages() { Packages = new List<NuGetPackage>() };
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ManifestResourcePrefix + PackagesXmlResource))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                XmlSerializer s = new XmlSerializer(packagesToInstall.GetType());
                packagesToInstall = s.Deserialize(reader) as NuGetPackages;
            }
            var sb = new StringBuilder();
            // Keeps the restore section written by RestorePackages, so the rewritten file holds
            // both sections.
            if (File.Exists("nugetLog.txt"))
            {
                sb.Append(File.ReadAllText("nugetLog.txt"));
            }
            sb.AppendLine("=== NuGet Packages install log ===");
            foreach (var package in packagesToInstall.Packages)
            {
                Logger.Instance.AddText("Restoring NuGet packages: " + package.PackageName + ", version: " + package.PackageVersion, TextItemStatus.Info);
                // One nuget.exe call per entry, installing the exact listed version into the
                // packages folder.
                string result = CommandPromptOperationHelper.ExecuteCommand(string.Format("nuget.exe install {0} /NonInteractive /Version {1} /Verbosity \"detailed\" /OutPutDirectory \"{2}\"",
                    package.PackageName,
                    package.PackageVersion,
                    packages
                ), nugetPath);
                sb.AppendLine(result);
                // Mono.Cecil assemblies are also copied from a fixed versioned lib folder into
                // nugetPath\Bin\Framework, overwriting existing files.
                if (package.PackageName == "Mono.Cecil")
                {
                    string monoCecilLocation = "Mono.Cecil.0.11.3\\lib\\net40";
                    // A missing source or target folder makes GetFiles or Copy throw; the error is
                    // logged and the remaining packages are still installed.
                    try
                    {
                        var files = Directory.GetFiles(Path.Combine(packages, monoCecilLocation), "*.dll");
                        string targetPath = Path.Combine(nugetPath, "Bin", "Framework");
                        foreach (var file in files)
                        {
                            File.Copy(file, Path.Combine(targetPath, Path.GetFileName(file)), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.AddText("Error copying file. Error: " + ex.Message + " ", TextItemStatus.Error);
                    }
                }
            }
            try
            {
                File.WriteAllText("nugetLog.txt", sb.ToString());
            }
            catch (Exception ex)
            {
                Logger.Instance.AddText(string.Format("Error saving NuGet restoration log file: {0}", ex.Message), TextItemStatus.Error);
            }
        }
        #endregion Internals

        /// <summary>
        /// Returns the full path of nuget.exe in path and downloads it only when absent; an empty
        /// string signals failure, which RestorePackages checks for.
        /// </summary>
        static string DownloadNuget(string path)
        {

            string target = Path.Combine(path, "nuget.exe");
            if (File.Exists(target))
                return target;


            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile("https://dist.nuget.org/win-x86-commandline/latest/nuget.exe", target);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.AddText("Error downloading NuGet.exe " + ex.Message, TextItemStatus.Warning);
                return string.Empty;
            }
            // Checked again so a download that finishes without producing the file still counts as
            // a failure.
            if (File.Exists(target))
            {
                return target;
            }
            return string.Empty;
        }


        /// <summary>
        /// Starts fileName with the runas verb, in dir when one is given, and blocks until the
        /// process exits.
        /// </summary>
        private static void ExecuteCommand(string fileName, string arguments, string dir)
        {
            var proc = new System.Diagnostics.Process();
            var processInfo = new System.Diagnostics.ProcessStartInfo();
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;
            processInfo.Arguments = arguments;
            if (!string.IsNullOrEmpty(dir))
            {
                processInfo.WorkingDirectory = dir;
            }
            proc.StartInfo = processInfo;
            proc.Start();
            proc.WaitForExit();
        }
    }
}
