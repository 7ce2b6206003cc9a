/*
 * Holds one project's build settings, its links to other projects and its scheduling state.
 * DXProjectReferences lists the projects it depends on, and the compile checks walk that list. A
 * project can be compiled only when neither it nor any project reachable through its references
 * has a missing reference or is excluded from building. IsRebuilt and Building are the flags the
 * builder sets as builds start and finish.
 */
using System.Collections.Generic;

namespace SourceBuilderTool
{
    public class Project
    {
        public Project() {
            DXProjectReferences = new List<Project>();
            DXChildProjectReferences = new List<Project>();
            IsSomeReferencesMissing = false;
            BuildThisProject = true;
            IsRebuilt = false;
            Building = false;
        }

        public string AssemblyName { get; set; }
        /// <summary>
        /// Gives the path of a packages.config beside the project file, or an empty string when
        /// none exists. FullPath must be set before this is read.
        /// </summary>
        public string PackagesConfig
        {
            get {
                var packagesConfig = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FullPath), "packages.config");
                if (System.IO.File.Exists(packagesConfig)) { return packagesConfig; }
                else return string.Empty;
            }
        }
        public string ProjectOutputType {get; set;}
        public string OutputPath { get; set; }
        public string TargetFrameworkVersion { get; set; }
        public string TargetFrameworkIdentifier { get; set; }
        public List<string> ProjectReferences { get; set; }
        public List<Project> DXProjectReferences { get; set; }
        public List<Project> DXChildProjectReferences { get; set; }
        public ProjectCategory Category { get; set; }
        public bool IsSomeReferencesMissing { get; set; }
        public bool BuildThisProject { get; set; }
        public bool IsRebuilt { get; set; }
        public bool Building { get; set; }
        public string FullPath { get; set; }
        public string AssemblyFullPathAfterBuild { get; set; }
        public string AssemblyFullPathBeforeBuild { get; set; }
        public bool IsProjectCouldBeCompiled {
            get
            {
                return (!IsSomeReferencesMissing && IsAllPredecessorCouldBeCompiled(this) && BuildThisProject);
            }
        }

       

        /// <summary>
        /// Recurses through the whole reference chain with no memory of visited projects, so a
        /// shared dependency is checked once per path. It expects the references to form no cycle.
        /// </summary>
        public bool IsAllPredecessorCouldBeCompiled(Project proj) {
            if (proj.IsSomeReferencesMissing || !proj.BuildThisProject) return false;
            else
            {
                foreach (var p in proj.DXProjectReferences) {
                    if (!IsAllPredecessorCouldBeCompiled(p)) return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Looks only at direct references, not the whole chain, and returns true for a project
        /// that has no references.
        /// </summary>
        public bool IsAllPredecessorsAlreadyReBuilt() {
            foreach (var p in DXProjectReferences)
                if (!p.IsRebuilt) return false;
            return true;
        }
        public override string ToString()
        {
            return AssemblyName;
        }
    }

}
