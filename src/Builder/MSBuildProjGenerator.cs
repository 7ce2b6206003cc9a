using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SourceBuilderTool.Builder {
    public static class MSBuildProjGenerator {
        static readonly XNamespace MSBuildNamespace = "http://schemas.microsoft.com/developer/msbuild/2003";
        static readonly string ProjectFileName = "build.proj";

        /// <summary>
        /// Writes build.proj to the working directory, beside build.log. Its one target rebuilds
        /// every project that can be compiled. The sorted list puts a project before what it
        /// references, so it is read from its end.
        /// </summary>
        public static void ProcessProjects(IList<Project> projects) {
            var target = new XElement(MSBuildNamespace + "Target", new XAttribute("Name", "Build"));
            for (int i = projects.Count - 1; i >= 0; i--) {
                if (projects[i].IsProjectCouldBeCompiled)
                    target.Add(new XElement(MSBuildNamespace + "MSBuild",
                        new XAttribute("Projects", projects[i].FullPath),
                        new XAttribute("Targets", "Rebuild"),
                        new XAttribute("Properties", "Configuration=" + ApplicationSettings.Instance.BuildConfiguration)));
            }
            new XDocument(new XElement(MSBuildNamespace + "Project",
                new XAttribute("DefaultTargets", "Build"), new XAttribute("ToolsVersion", "4.0"), target)).Save(ProjectFileName);
            Logger.Instance.AddText("MSBuild project file was saved to " + Path.GetFullPath(ProjectFileName), TextItemStatus.Info);
        }
    }
}
