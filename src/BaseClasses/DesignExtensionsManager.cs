/*
 * Removes design-time extensions by running external installers through
 * CommandPromptOperationHelper.ExecuteCommand, with rootFolder as the working directory. One path
 * runs InstallUtil in uninstall mode on a versioned installer DLL. The other runs VSIXInstaller
 * quietly for each Visual Studio folder found under Program Files.
 */
using Microsoft.Build.Utilities;
using System.IO;

namespace SourceBuilderTool.BaseClasses {
    class DesignExtensionsManager {
        public static void UninstallWinExtensions(string rootFolder, string version) {
            var designExtensionDllName = string.Format(@"DevExpress.Win.Projects.{0}.Installers.dll", version);
            var designExtensionDllPath = Path.Combine(rootFolder, @"System\Components", designExtensionDllName);
            // File.Exists is false for a missing file and for a null path alike, so in either case
            // the error branch logs and nothing runs.
            var installUtilFile = ToolLocationHelper.GetPathToDotNetFrameworkFile("InstallUtil.exe", TargetDotNetFrameworkVersion.Version462);
            if(!File.Exists(installUtilFile)) {
                Logger.Instance.AddText(installUtilFile + " does not exist", TextItemStatus.Error);
            } else {
                // The DLL path is quoted so a root folder with spaces stays one argument.
                string installCommandText = @"{0} /u /LogToConsole=false ""{1}""";
                var command = string.Format(installCommandText, installUtilFile, designExtensionDllPath);
                CommandPromptOperationHelper.ExecuteCommand(command, rootFolder);
            }
        }

        public static void UninstallXafExtensions(string programFilesFolder, string rootFolder, string dxversion) {
            // Every listed folder is tried in turn, newest first, so an extension registered in
            // several installed versions is removed from each.
            var versionToFind = new string[] { "14.0", "12.0", "11.0", "10.0" };
            foreach(var version in versionToFind) {
                // Reset on each pass, so one version's output is not logged again for a version
                // without an installer.
                string resultLog = string.Empty;
                var vsixInstallerPath = Path.Combine(programFilesFolder, string.Format("Microsoft Visual Studio {0}", version), @"Common7\IDE\VSIXInstaller.exe");
                if (File.Exists(vsixInstallerPath)) {
                    string commandString = string.Format(
                        "\"{0}\" /uninstall:DevExpress.ExpressApp.Design.DynamicPackage.{1} /q", vsixInstallerPath, dxversion);
                    resultLog = CommandPromptOperationHelper.ExecuteCommand(commandString, rootFolder);
                }


                if (!string.IsNullOrEmpty(resultLog)) {
                    Logger.Instance.AddText(string.Format("VSIXInstaller: {0}", resultLog), TextItemStatus.Info);
                }
            }
        }
    }
}
