/*
 * Holds the XML-mapped types that NuGetHelper deserializes from its embedded projects.xml and
 * packages.xml, plus two helpers. XmlSerializer maps each public property to an element of the
 * same name, so renaming a property changes the XML it expects. PathHelper builds relative
 * HintPath values, and ToolsFinder finds MSBuild.exe through vswhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SourceBuilderTool.BaseClasses
{
    [Serializable]
    public class NuGetPackageRestoreHelper
    {
        public List<DevExpressProject> DevExpressProjects { get; set; }
    }

    [Serializable]
    public class DevExpressProject
    {
        public string Project { get; set; }
        public string SubFolder { get; set; }
        /// <summary>
        /// Each entry names a Reference item to find and a HintPath under the packages folder to
        /// give it.
        /// </summary>
        public List<ReferencePath> ReferencePath { get; set; }

        /// <summary>
        /// Lets an instance display as its Project name.
        /// </summary>
        public override string ToString()
        {
            return this.Project;
        }
    }

    [Serializable]
    public class ReferencePath
    {
        public string Reference { get; set; }
        public string HintPath { get; set; }
    }

    [Serializable]
    public class NuGetPackages
    {
        public List<NuGetPackage> Packages { get; set; }
    }

    public class NuGetPackage
    {
        public string PackageName { get; set; }
        public string PackageVersion { get; set; }
    }

    public static class PathHelper
    {
    #pragma warning disable CA1054 // URI-like parameters should not be strings
        /// <summary>
        /// Both arguments must be absolute, since constructing a Uri from a relative path throws.
        /// </summary>
        public static string GetRelativePath(string filespec, string folder)
        {
            Uri pathUri = new Uri(filespec);
            // Folders must end in a slash
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            // Without the trailing separator the folder's last segment would be treated as a file
            // and dropped, giving one '..' too few.
            Uri folderUri = new Uri(folder);
            // MakeRelativeUri yields forward slashes and percent escapes such as %20; both are
            // turned back into a native path.
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }
    #pragma warning restore CA1054 // URI-like parameters should not be strings
    }

    public static class ToolsFinder
    {
        public static string GetMSBuildPath()
        {
            // Only this fixed installer location is tried; if vswhere is not there, an empty
            // string is returned.
            string vsWherePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft Visual Studio", "Installer", "vswhere.exe");
            if (!File.Exists(vsWherePath))
            {
                Logger.Instance.AddText("vswhere.exe not found at '" + vsWherePath + "'", TextItemStatus.Error);
                return string.Empty;
            }
            Logger.Instance.AddText("vswhere.exe found at '" + vsWherePath + "'", TextItemStatus.Success);
            // Asks for the latest install below version 16.0 that has the MSBuild component,
            // printing each matching MSBuild.exe path on its own line.
            System.Diagnostics.Process pProcess = new System.Diagnostics.Process()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = vsWherePath,
                    Arguments = "-version [,16.0) -requires Microsoft.Component.MSBuild -find MSBuild\\**\\Bin\\MSBuild.exe -latest",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            string result = string.Empty;
            pProcess.Start();
            // Each line read overwrites result, so the last line printed is returned.
            while (!pProcess.StandardOutput.EndOfStream)
            {
                result = pProcess.StandardOutput.ReadLine();
            }
            pProcess.Close();
            if (string.IsNullOrEmpty(result))
            {
                Logger.Instance.AddText("vswhere: msbuild.exe not found", TextItemStatus.Error);
                return string.Empty;
            }
            Logger.Instance.AddText("msbuild.exe found at '" + result + "'", TextItemStatus.Success);
            return result;
        }
    }
}
