using System.Text.RegularExpressions;
using SourceBuilderTool.BaseClasses;

namespace SourceBuilderTool {
    public static class GacUtil {
        /// <summary>
        /// Asks gacutil to list the assemblies of that name. Its "Number of items = N" line tells
        /// whether any is installed.
        /// </summary>
        public static bool IsAssemblyInGAC(string name) {
            string output;
            ProjectsBuilder.RunTool(SystemSettings.Instance.BuildSettings.GacUtilPath, string.Format("/l \"{0}\"", name), out output);
            Match match = Regex.Match(output, @"Number of items = (\d+)");
            return match.Success && match.Groups[1].Value != "0";
        }
    }
}
