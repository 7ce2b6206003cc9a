// Stand-in for the part of Microsoft.Build's evaluation API that SourceBuilderTool calls
// (ProjectsLoader.FixDesignerProjectVS10References, NuGetHelper.PatchDevExpressProjectsReferences).
// The NuGet package does not run under Mono, so where the OS is not Windows the build compiles
// this file into the program instead. It reads and writes the project file's XML as it stands:
// items are the children of ItemGroup elements, nothing is evaluated, and what it does not
// touch is written back unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.Build.Evaluation {
    public class ProjectCollection {
        readonly List<Project> loadedProjects = new List<Project>();

        public static ProjectCollection GlobalProjectCollection { get; } = new ProjectCollection();

        public ICollection<Project> GetLoadedProjects(string fullPath) {
            return loadedProjects.Where(x => x.FullPath == Path.GetFullPath(fullPath)).ToList();
        }

        public void UnloadProject(Project project) {
            loadedProjects.Remove(project);
        }

        internal void LoadProject(Project project) {
            if (GetLoadedProjects(project.FullPath).Count > 0)
                throw new InvalidOperationException("An equivalent project is already present in the project collection: " + project.FullPath);
            loadedProjects.Add(project);
        }
    }

    /// <summary>
    /// Stays in the global collection from its creation until UnloadProject.
    /// </summary>
    public class Project {
        readonly XmlDocument document = new XmlDocument() { PreserveWhitespace = true };

        public Project(string projectFile) {
            FullPath = Path.GetFullPath(projectFile);
            document.Load(FullPath);
            Items = document.DocumentElement.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == "ItemGroup")
                .SelectMany(x => x.ChildNodes.OfType<XmlElement>()).Select(x => new ProjectItem(x)).ToList();
            ProjectCollection.GlobalProjectCollection.LoadProject(this);
        }

        public string FullPath { get; }
        public ICollection<ProjectItem> Items { get; }

        public void Save() {
            document.Save(FullPath);
        }
    }

    public class ProjectItem {
        readonly XmlElement element;

        internal ProjectItem(XmlElement element) {
            this.element = element;
        }

        public string ItemType {
            get { return element.LocalName; }
        }

        public string EvaluatedInclude {
            get { return Uri.UnescapeDataString(element.GetAttribute("Include")); }
        }

        /// <summary>
        /// Sets the text of the metadata element of that name, adding the element when the item
        /// has none.
        /// </summary>
        public void SetMetadataValue(string name, string unevaluatedValue) {
            XmlElement metadata = element.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == name);
            if (metadata == null)
                metadata = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(name, element.NamespaceURI));
            metadata.InnerText = unevaluatedValue;
        }
    }
}
