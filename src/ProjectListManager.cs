/*
 * Links the loaded projects to each other and groups them before building.
 * InitializeProjectReferences must run first, because it turns reference names into
 * DXProjectReferences and then fills DXChildProjectReferences with the projects that reference
 * each one. CategorizeProjects reads those child lists, and SortItems passes the reference
 * relation through ProjectComparer to Algorithms.TopologicalSort.
 */
using DevExpress.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SourceBuilderTool
{
    public static class ProjectListManager
    {
        internal static void CategorizeProjects(IList<Project> loadedProjects)
        {
            // The checks run in this order with case-sensitive Contains, so an OutputPath
            // containing WinRT wins over the name, and an assembly whose name holds both Web and
            // Xpf becomes Asp.
            foreach (var project in loadedProjects)
            {
                if (project.OutputPath.Contains("WinRT"))
                {
                    project.Category = ProjectCategory.WinRT;
                }
                else
                    if (project.AssemblyName.Contains("Web"))
                    {
                        project.Category = ProjectCategory.Asp;
                    }
                    else
                        if (project.AssemblyName.Contains("Xpf"))
                        {
                            project.Category = ProjectCategory.Wpf;
                        }
                        else
                            project.Category = ProjectCategory.WinForms;
            }

            // A project becomes Common as soon as one project that references it has a different
            // category; a child already turned Common earlier in this loop also counts as
            // different.
            foreach (var project in loadedProjects)
            {
                var currentCategory = project.Category;
                foreach (var child in project.DXChildProjectReferences)
                {
                    if (child.Category != currentCategory)
                    {
                        project.Category = ProjectCategory.Common;
                        break;
                    }
                }
            }
        }


        internal static void InitializeProjectReferences(IList<Project> loadedProjects)
        {
            foreach (var project in loadedProjects)
            {                
                // Excluded names are skipped, and an unmatched name is reported only when it
                // contains DevExpress, so framework references pass without a message.
                foreach (var assemblyName in project.ProjectReferences)
                {
                    if (!Exclusions.IsAssemblyToRemoveFromReferencesList(assemblyName))
                    {
                        Project foundProject = FindProjectByNameAndTargetPlatform(loadedProjects, assemblyName, project.TargetFrameworkIdentifier);
                        if (foundProject != null)
                        {
                            project.DXProjectReferences.Add(foundProject);
                        }
                        else
                        {
                            if (assemblyName.Contains("DevExpress"))
                            {
                                project.IsSomeReferencesMissing = true;
                                Logger.Instance.AddText(string.Format("Reference not found. Project: {0} Reference: {1} {2}",project.AssemblyName, assemblyName, project.TargetFrameworkIdentifier), TextItemStatus.Error);
                            }
                        }
                    }
                }
            }
            // This is a second pass because the child lists are the reverse of
            // DXProjectReferences, and every project's references must be filled first.
            foreach (var project in loadedProjects)
            {
                project.DXChildProjectReferences = FindProjectInReferences(loadedProjects, project);
            }
        }

        public static IList<Project> SortItems(IList<Project> loadedProjects)
        {
            IComparer<Project> comparer = new ProjectComparer();
            return Algorithms.TopologicalSort<Project>(loadedProjects, comparer); 
        }

        static Project FindProjectByNameAndTargetPlatform(IList<Project> loadedProjects, string assemblyName, string targetFrameworkIdentifier)
        {
            foreach (var item in loadedProjects)
            {
                // A name containing DevExpress.Design. matches on the name alone, whatever the
                // framework identifier; other names also need an equal identifier. Names compare
                // case-insensitively, and the first match in list order wins.
                if (assemblyName.Contains("DevExpress.Design.") && 
                    item.AssemblyName.ToUpperInvariant() == assemblyName.ToUpperInvariant())
                    return item;
                if (item.AssemblyName.ToUpperInvariant() == assemblyName.ToUpperInvariant() &&
                    item.TargetFrameworkIdentifier == targetFrameworkIdentifier)
                {
                    return item;
                }
            }
            return null;
        }

        static List<Project> FindProjectInReferences(IList<Project> loadedProjects, Project parentProject)
        {
            var references = new List<Project>();
            // The whole list is scanned for each parent, so building all child lists costs n
            // squared checks; a project that nobody references gets an empty list.
            foreach (var item in loadedProjects)
            {
                if (item.DXProjectReferences.Contains(parentProject))
                {
                    references.Add(item);
                }
            }
            return references;
        }
    }
}
