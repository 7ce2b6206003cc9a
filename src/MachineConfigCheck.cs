/*
 * Checks before a build that suite versions were found, that a version is selected, and that
 * MSBuild and sn exist. Each problem is logged and clears ApplicationWorkflow.IsBuildPossible.
 */
using Microsoft.Build.Utilities;
using Microsoft.Win32;
using System;
using System.IO;

namespace SourceBuilderTool {
    public static class MachineConfigCheck {
        public static string CheckAllBuildToolsAvailable(SystemSettings settings) {
            // Empty on success; otherwise holds one line per missing tool. The MSBuild line ends
            // with a newline, so the two lines can be split apart later.
            string Result = "";
            if (!File.Exists(settings.BuildSettings.MsBuildPath))
                Result += "MSBuild tool is not found. Tools version: " + ToolLocationHelper.CurrentToolsVersion + Environment.NewLine;

            if (!File.Exists(settings.BuildSettings.SNPath))
                Result += "Sn tool is not found. Tools version: " + ToolLocationHelper.CurrentToolsVersion;

            return Result;
        }
        public static bool CheckSystemErrorInfo(SystemSettings settings) {
            // The checks do not stop at the first failure, so every problem is logged in one pass.
            bool errorFound = false;
            if (settings.DXVersionsInstalled.Count == 0) {
                Logger.Instance.AddText("Error reading registry, please make sure that you are running this tool under admin rights", TextItemStatus.Error);
                ApplicationWorkflow.Instance.IsBuildPossible = false;
                errorFound = true;
            }

            if(ApplicationSettings.Instance.DXVersionToBuild == null){
                Logger.Instance.AddText("Incorrect version of the suite is selected", TextItemStatus.Error);
                ApplicationWorkflow.Instance.IsBuildPossible = false;
                errorFound = true;
            }

            string res = CheckAllBuildToolsAvailable(SystemSettings.Instance);
            if (!string.IsNullOrEmpty(res)) {
                Logger.Instance.AddText(res, TextItemStatus.Error);
                ApplicationWorkflow.Instance.IsBuildPossible = false;
                errorFound = true;
            }
            // Tool problems appear twice in the log: once as a single error entry, then each line
            // as a separate warning.
            if (!string.IsNullOrEmpty(res)) {
                foreach (string str in res.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)) {
                    Logger.Instance.AddText(str, TextItemStatus.Warning);
                   
                }
                errorFound = true;
            }
            return errorFound;
        }
        public static bool IsAssemblyExist(string s) {
            // Delegates the lookup to GacUtil.
            return GacUtil.IsAssemblyInGAC(s);
        }
    }
}
