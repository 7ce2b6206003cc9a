/*
 * Answers yes/no questions that decide how the build treats a project or assembly. It tells
 * whether an item is left out of the build, stripped from references, kept in the GAC or not
 * registered there, and which project family it belongs to. The four name lists are checked by
 * substring through StringContainsAnElementFromArray. The project tests look at the project file
 * path, the assembly name, or, for UWP, the text of the project file.
 */
using System;
using System.IO;
using System.Linq;

namespace SourceBuilderTool {
    public static class Exclusions {
        /// <summary>
        /// Exact ProjectTypeGuids element that IsUWPProject searches for in a project file's text.
        /// </summary>
        static readonly string UWPProjectGUID = "<ProjectTypeGuids>{A5A43C5B-DE2A-4C0C-9213-0A381AF9435A};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}</ProjectTypeGuids>";
        static readonly string DxSampleEmbeddedProjectName = "DxSample";
        static string[] IsAssemblyNotToDeleteFromGacArray = new []{ "Build.XamlResourceProcessing", "DevExpress.ExpressApp.DesignCore", "DevExpress.EasyTest"};
        static string[] IsAssemblyToRemoveFromBuildListArray = new[] { "DevExpress.Mvvm.UI.ApplicationJumpTaskLauncher" ,
            "DevExpress.Xpf.DemoBase" , "DBUpdater" ,"DevExpress.ExpressApp.EasyTest.WebAdapter",
            "DevExpress.ExpressApp.EasyTest.WinAdapter","DevExpress.ExpressApp.Design.ModelEditor.Protocol",
            "DevExpress.Win.FunctionalTests", "ExpressApp.Updater", "Web.DemoData" };
        static string[] IsAssemblyToRemoveFromReferencesListArray = new[] { "DevExpress.EasyTest", "DevExpress.WinRTPresenter.BackgroundTasks" };
        static string[] IsProjectDoNotRegisterInGacArray = new[] { "DevExpress.ExpressApp.ModelEditor" };
        public static bool IsProjectDoNotRegisterInGac(string projectName) {
            return StringContainsAnElementFromArray(IsProjectDoNotRegisterInGacArray, projectName);
        }
        public static bool IsAssemblyNotToDeleteFromGac(string assemblyName) {
            return StringContainsAnElementFromArray(IsAssemblyNotToDeleteFromGacArray, assemblyName);
        }
        public static bool IsAssemblyToRemoveFromBuildList(string assemblyName) {
            return StringContainsAnElementFromArray(IsAssemblyToRemoveFromBuildListArray, assemblyName);
        }
        public static bool IsAssemblyToRemoveFromReferencesList(string assemblyName) {
            return StringContainsAnElementFromArray(IsAssemblyToRemoveFromReferencesListArray, assemblyName);
        }
        
        public static bool IsEmbeddedTemplateProject(Project project) {
            // Either test is enough. The assembly name must equal DxSample exactly, but the path
            // only has to contain DxSample somewhere, including in a folder name.
            return project.AssemblyName.Equals(DxSampleEmbeddedProjectName) || project.FullPath.Contains("DxSample");
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true for the four listed suffixes, or for
        /// any .DesignTools.csproj except Xpf.Core.DesignTools.csproj. The path is upper-cased
        /// first, so case does not matter.
        /// </summary>
        public static bool IsNetStandardProject(Project project) {
            return (
                project.FullPath.ToUpper().EndsWith("NETCORE.CSPROJ") ||
                project.FullPath.ToUpper().EndsWith("NETSTANDARD.CSPROJ") ||
                project.FullPath.ToUpper().EndsWith("NETCORE.2019.CSPROJ") ||
                project.FullPath.ToUpper().EndsWith("NETCORE.DESKTOP.CSPROJ")
            ) 
            || 
            project.FullPath.ToUpper().EndsWith(".DESIGNTOOLS.CSPROJ")
            &&
            !project.FullPath.ToUpper().EndsWith("XPF.CORE.DESIGNTOOLS.CSPROJ");
        }

        public static bool IsASPNETCoreProject(Project project) {
            return project.AssemblyName.ToUpper().StartsWith("DEVEXPRESS.ASPNETCORE.");
        }


        /// <summary>
        /// Reads the whole project file. Any failure to open or read it, such as a missing path, is
        /// swallowed and reported as false.
        /// </summary>
        public static bool IsUWPProject(Project project) {
            try {
                using (StreamReader sr = new StreamReader(project.FullPath)) {
                    string content = sr.ReadToEnd();
                    if (content.Contains(UWPProjectGUID) || IsUWPProject(project, content) ||
                        project.AssemblyName.StartsWith("DevExpress.Core") && project.AssemblyName.EndsWith("Design")) {
                        return true;
                    }
                }
            } catch (Exception) {
            }
            return false;
        }

        /// <summary>
        /// Checks the already-read file text for an output path under Bin\UAP or Bin\UWP, or checks
        /// the assembly name prefix.
        /// </summary>
        static bool IsUWPProject(Project project, string content) {
            return content.Contains(@"<OutputPath>..\..\Bin\UAP\") ||
                content.Contains(@"<OutputPath>..\..\Bin\UWP\") || 
                project.AssemblyName.StartsWith("DevExpress.UI.XAML");
        }

        static bool StringContainsAnElementFromArray(string[] array, string str) {
            // Uses a substring match, not equality, so the entry "DevExpress.EasyTest" also
            // matches "DevExpress.EasyTest.Something". An empty array gives false.
            return array.Any(s => str.Contains(s));
        }
    }
}
